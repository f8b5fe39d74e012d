/*
 * Carries an NFC-e print request on top of BaseOrderResponse: number, series, the DataNfe and
 * DataStatus dates, a contingency flag, query and QR code URLs, tax averages, environment,
 * version, protocol, Fatura payments, Totais, extra info, products and NfeId.
 */
using System;
using System.Collections.Generic;
using ERP_PrinterCommom.Formatters;
using Newtonsoft.Json;

namespace ERP_PrinterCommom.Models
{
    public class NfceResponse : BaseOrderResponse
    {
        public int NumeroNfe { get; set; }
        public string SerieNfe { get; set; }

        /// <summary>
        /// DataNfe and DataStatus both use the "dd/MM/yyyy - HH:mm" layout through
        /// DateFormatConverter, so seconds are dropped when serialized.
        /// </summary>
        [JsonConverter(typeof(DateFormatConverter), "dd/MM/yyyy - HH:mm")]
        public DateTime DataNfe { get; set; }

        public bool EmContingencia { get; set; }
        public string UrlConsulta { get; set; }
        public double ValorMedioImpostos { get; set; }
        public double ValorMedioImpostosEstaduais { get; set; }
        public double ValorMedioImpostosMunicipais { get; set; }
        public string AmbienteDeEnvio { get; set; }
        public string Versao { get; set; }
        public string NumeroProtocolo { get; set; }
        public string QrCodeUrl { get; set; }
        
        [JsonConverter(typeof(DateFormatConverter), "dd/MM/yyyy - HH:mm")]
        public DateTime DataStatus { get; set; }
        
        public string NotaPremiadaMs { get; set; }
        /// <summary>
        /// Fatura, Totais and Produtos have no initializer and stay null if the input omits them.
        /// </summary>
        public Fatura Fatura { get; set; }
        public TotaisNFe Totais { get; set; }
        public InformacoesComplementares? Info { get; set; }
        public List<Produto> Produtos { get; set; }
        public string? NfeId { get; set; }
    }
}
