/*
 * Carries a sale receipt request on top of BaseOrderResponse: code, quantity and value totals,
 * discount, change, an order flag, the sale date, products, payments, salesman, a product-change
 * deadline and barcode image bytes.
 */
using System;
using System.Collections.Generic;
using ERP_PrinterCommom.Formatters;
using Newtonsoft.Json;

namespace ERP_PrinterCommom.Models
{
    public class SaleResponse : BaseOrderResponse
    {
        public long Codigo { get; set; }
        public bool CodigoInterno { get; set; }
        public double QuantidadeTotal { get; set; }
        public double ValorFinal { get; set; }
        public double ValorTotal { get; set; }
        public double TotalDesconto { get; set; }
        public double ValorTroco { get; set; }
        public bool EhPedido { get; set; }

        /// <summary>
        /// DataVenda uses the "dd/MM/yyyy - HH:mm" layout; MaxDateToChangeProduct has no converter
        /// and uses Newtonsoft's default date handling.
        /// </summary>
        [JsonConverter(typeof(DateFormatConverter), "dd/MM/yyyy - HH:mm")]
        public DateTime DataVenda { get; set; }

        public List<Produto> Produtos { get; set; }
        public List<Pagamento> Pagamentos { get; set; }
        public string SalemanName { get; set; }
        public DateTime MaxDateToChangeProduct { get; set; }
        /// <summary>
        /// Newtonsoft reads and writes a byte[] as a base64 string.
        /// </summary>
        public byte[] BarCodeImage { get; set; }
    }
}
