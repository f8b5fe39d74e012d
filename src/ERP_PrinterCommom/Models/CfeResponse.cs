/*
 * Carries the data of a Cfe print request on top of BaseOrderResponse: its Cfe and Sat numbers,
 * tax averages, totals and change, a cancellation flag, Fatura payments, extra info, a delivery
 * address and product lines.
 */
using System.Collections.Generic;

namespace ERP_PrinterCommom.Models
{
    public class CfeResponse : BaseOrderResponse
    {
        public string? CfeId { get; set; }
        public string? NumeroCfe { get; set; }
        public string? NumeroSat { get; set; }
        /// <summary>
        /// DataCfe stays a raw string, unlike the converter-formatted dates of NfceResponse and
        /// SaleResponse.
        /// </summary>
        public string? DataCfe { get; set; }
        public double ValorMedioImpostos { get; set; }
        public double ValorMedioImpostosEstaduais { get; set; }
        public double ValorMedioImpostosMunicipais { get; set; }
        public double ValorTributos { get; set; }
        public string? QrCodeUrl { get; set; }
        public string? BarcodeUrl { get; set; }
        public double ValorFinal { get; set; }
        public double ValorTroco { get; set; }
        public double TotalBruto { get; set; }
        public double TotalDescAcres { get; set; }
        public double TotalDescAcrescSubTotal { get; set; }
        public bool CfeCancelamento { get; set; }
        /// <summary>
        /// Fatura and Produtos have no initializer, so they are null whenever the source omits
        /// them.
        /// </summary>
        public Fatura Fatura { get; set; }
        public InformacoesComplementares? Info { get; set; }
        public Endereco? EnderecoEntrega { get; set; }

        public List<Produto> Produtos { get; set; }
    }
}
