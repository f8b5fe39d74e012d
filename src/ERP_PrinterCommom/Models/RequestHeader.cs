/*
 * Pairs an HttpRequestHeader with a free key and value.
 */
using System.Net;

namespace ERP_PrinterCommom.Models;

public sealed class RequestHeader
{
    public HttpRequestHeader Header { get; set; }
    public string Key { get; set; }
    public string Value { get; set; }
}
