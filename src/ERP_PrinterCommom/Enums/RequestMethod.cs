/*
 * Enumerates the HTTP verbs GET, PUT, POST and DELETE.
 */
namespace ERP_PrinterCommom.Enums
{
    public enum RequestMethod
    {
        GET,
        PUT,
        POST,
        DELETE
    }
}
