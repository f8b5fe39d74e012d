using ERP_PrinterCommom.Enums;
using ERP_PrinterCommom.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ERP_PrinterCommom.Services
{
    /// <summary>
    /// Synchronous wrapper around HttpWebRequest. Every response is read fully into memory, as text
    /// or as bytes.
    /// </summary>
    public sealed class ApiService
    {
        /// <summary>
        ///     Serializer settings for all requests.
        /// </summary>
        private readonly JsonSerializerSettings _serializerSettings;

        ///<summary>
        /// Costructor of Http Service
        /// </summary>
        public ApiService()
        {
            // The same settings drive both request bodies and response deserialization. Null
            // properties are left out of bodies, and dates use the fixed "dd/MM/yyyy - HH:mm"
            // pattern in both directions.
            _serializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                DateFormatString = "dd/MM/yyyy - HH:mm"
            };
        }

        /// <summary>
        /// Only JsonReaderException is turned into false; any other exception propagates.
        /// </summary>
        private bool IsValidJson(string jsonString)
        {
            try
            {
                JToken.Parse(jsonString);
                return true;
            }
            catch (JsonReaderException) { return false; }
        }

        /// <summary>
        /// Create a request with attribute headers if is not null
        /// </summary>
        /// <param name="url">Url</param>
        /// <param name="method">Request Method</param>
        /// <param name="headers">Headers</param>
        /// <param name="contentType">Content Type (Default: application/json; charset=UTF-8)</param>
        /// <returns>WebRequest</returns>
        private HttpWebRequest CreateRequest(string url, RequestMethod method, RequestHeader[] headers = null, string contentType = null)
        {
            WebRequest request = WebRequest.Create(url);

            // Headers without a Key are added under their Header value, and keyed headers under
            // Key. Unkeyed headers always go first.
            if (headers != null && headers.Any())
            {
                foreach (var header in headers.Where(a => string.IsNullOrEmpty(a.Key)))
                {
                    request.Headers.Add(header.Header, header.Value);
                }

                foreach (var header in headers.Where(a => !string.IsNullOrEmpty(a.Key)))
                {
                    request.Headers.Add(header.Key, header.Value);
                }
            }

            // Content-Type is set on every method, including a GET or DELETE with no body.
            request.ContentType = contentType ?? "application/json; charset=UTF-8";
            request.Method = method.ToString();

            return (HttpWebRequest)request;
        }

        /// <summary>
        /// Method to pass a body argument
        /// </summary>
        /// <param name="request">Http Request</param>
        /// <param name="body">Body</param>
        private void WriteRequestBody(HttpWebRequest request, object body)
        {
            // A null body writes nothing. When a body exists it must be written before
            // GetResponse, which is why SendRequest calls this first.
            if (body == null) return;
            var json = JsonConvert.SerializeObject(body, Formatting.Indented, _serializerSettings);

            var bytes = Encoding.UTF8.GetBytes(json);
            using (var writer = request.GetRequestStream())
            {
                writer.Write(bytes, 0, bytes.Length);
            }
        }

        private T DispatchWithResponse<T>(string url, RequestMethod method, object body = null, params RequestHeader[] headers)
        {
            var response = SendRequest<T>(url, method, body, headers);

            // JSON text is deserialized into T, except when T is string and the JSON is an object
            // or array, which is returned raw. For example, with T = string, "\"abc\"" becomes
            // abc, while "{...}" is returned unchanged. Non-JSON text and byte arrays are cast
            // directly, so a mismatched T throws InvalidCastException.
            if ((response is string) && IsValidJson(response as string) && !(typeof(T) == typeof(string) && JToken.Parse(response as string) is JContainer))
                return JsonConvert.DeserializeObject<T>(response as string, _serializerSettings);

            return (T)response;
        }

        /// <summary>
        /// Send a request to API
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="method">Request Method</param>
        /// <param name="body">Body</param>
        /// <param name="headers">Headers</param>
        /// <returns>Http Response</returns>
        private object SendRequest<T>(string url, RequestMethod method, object body, RequestHeader[] headers)
        {
            var request = CreateRequest(url, method, headers);

            WriteRequestBody(request, body);

            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {

                        // Only T = byte[] reads raw bytes; every other T reads the body as text.
                        if (typeof(T) == typeof(byte[]))
                        {
                            using (MemoryStream memoryStream = new MemoryStream())
                            {
                                stream.CopyTo(memoryStream);
                                return memoryStream.ToArray();
                            }
                        }
                        else
                        {
                            using (var reader = new StreamReader(stream))
                            {
                                return reader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                // The message is built from the error body, and the original WebException is kept
                // as the InnerException.
                throw new Exception(UnwrapWebException(ex), ex);
            }
        }

        /// <summary>
        /// Returns null when there is no HTTP response or the body deserializes to null. A JSON
        /// string body is returned as is, and a JSON object gets a StatusCode property added. Any
        /// failure, such as a non-JSON or array body, falls back to ex.Message.
        /// </summary>
        private string UnwrapWebException(WebException ex)
        {
            try
            {
                using var httpResponse = ex.Response as HttpWebResponse;
                if (httpResponse == null) return null;
                var postData = JsonConvert.DeserializeObject(new StreamReader(httpResponse.GetResponseStream())?.ReadToEnd());
                if (postData == null) return null;
                if (postData is string) return postData as string;

                var result = JObject.Parse(postData.ToString());
                result.Add(new JProperty("StatusCode", httpResponse.StatusCode));
                return result.ToString();
            }
            catch
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Execute Get Request
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="headers">Headers</param>
        /// <returns>String With Json in a POJO on body</returns>
        public T Get<T>(string url, params RequestHeader[] headers)
        {
            return DispatchWithResponse<T>(url, RequestMethod.GET, body: null, headers: headers);
        }

        /// <summary>
        /// Execute a put request
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="body">Object POJO to be serialized in body to send</param>
        /// <param name="headers">Headers</param>
        /// <returns>String With Json in a POJO on body</returns>
        public T Put<T>(string url, object body, params RequestHeader[] headers)
        {
            return DispatchWithResponse<T>(url, RequestMethod.PUT, body, headers);
        }

        /// <summary>
        /// Execute a post request
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="headers">Headers</param>
        /// <returns>String With Json in a POJO on body</returns>
        public T Post<T>(string url, params RequestHeader[] headers)
        {
            // No body is written, but Content-Type is still set.
            return DispatchWithResponse<T>(url, RequestMethod.POST, body: null, headers);
        }

        /// <summary>
        /// Execute a post request
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="body">Object POJO to be serialized in body to send</param>
        /// <param name="headers">Headers</param>
        /// <returns>String With Json in a POJO on body</returns>
        public T Post<T>(string url, object body, params RequestHeader[] headers)
        {
            return DispatchWithResponse<T>(url, RequestMethod.POST, body, headers);
        }

        /// <summary>
        /// Execute a delete request
        /// </summary>
        /// <param name="url">Url Delete Request</param>
        public T Delete<T>(string url)
        {
            // Sends no headers.
            return DispatchWithResponse<T>(url, RequestMethod.DELETE, body: null, headers: null);
        }
    }
}
