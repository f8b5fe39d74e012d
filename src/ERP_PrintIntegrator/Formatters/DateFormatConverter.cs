/*
 * Lets Newtonsoft.Json read and write dates with a format string chosen per use, given to the
 * constructor.
 */
using Newtonsoft.Json.Converters;

namespace ERP_PrintIntegrator.Formatters
{
    public class DateFormatConverter : IsoDateTimeConverter
    {
        public DateFormatConverter(string format)
        {
            DateTimeFormat = format;
        }
    }
}
