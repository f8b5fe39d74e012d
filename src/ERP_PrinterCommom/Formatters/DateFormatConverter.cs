/*
 * Lets a JsonConverter attribute pass its own date layout to Newtonsoft's IsoDateTimeConverter.
 */
using Newtonsoft.Json.Converters;

namespace ERP_PrinterCommom.Formatters
{
    public class DateFormatConverter : IsoDateTimeConverter
    {
        public DateFormatConverter(string format)
        {
            DateTimeFormat = format;
        }
    }
}
