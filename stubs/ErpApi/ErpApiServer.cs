// Stand-in for the ERP server's print API (NovaApiv2Url): answers the calls that the program makes
// from a JSON store file, and serves the images that its documents name from the store's folder.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ErpApi
{
    public class ErpApiServer : IDisposable
    {
        // document routes: the store keeps each user's documents under the route's last segment, by this id
        private static readonly Dictionary<string, string> DocumentIds = new Dictionary<string, string>
        {
            ["PrintOrder/GetSale"] = "saleId",
            ["PrintOrder/GetNfce"] = "saleId",
            ["PrintOrder/GetCfe"] = "saleId",
            ["PrintOrder/GetEntries"] = "saleId",
            ["PrintOrder/GetSaleSitef"] = "saleId",
            ["PrintOrder/GetNfe"] = "nfeId",
            ["PrintOrder/GetOperation"] = "operationId",
            ["PrintProductTag/GetProductTag"] = "entityId",
            ["PrintExpeditionTag/GetExpeditionTag"] = "entityId",
        };

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        /// <summary>users (documents), printers (Uid pairings with a user) and queue (sales to print).</summary>
        public JObject Store { get; }

        public ErpApiServer(string storePath)
        {
            _folder = Path.GetDirectoryName(Path.GetFullPath(storePath));
            Store = JObject.Parse(File.ReadAllText(storePath));
            _listener.Prefixes.Add(ConfigurationManager.AppSettings["NovaApiv2Url"]);
        }

        public void Start()
        {
            _listener.Start();
            _listener.BeginGetContext(OnContext, null);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return; // closed
            }

            int status;
            byte[] body;
            try
            {
                lock (Store)
                {
                    (status, body) = Answer(context.Request);
                }
            }
            catch (Exception ex)
            {
                (status, body) = Json(500, new JObject { ["Message"] = ex.Message });
            }

            context.Response.StatusCode = status;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private (int, byte[]) Answer(HttpListenerRequest request)
        {
            var prefixPath = new Uri(ConfigurationManager.AppSettings["NovaApiv2Url"]).AbsolutePath;
            var route = request.Url.AbsolutePath.Substring(prefixPath.Length).Trim('/');
            var query = request.QueryString;
            var method = request.HttpMethod;

            if (method == "GET" && route.StartsWith("files/"))
            {
                var file = Path.Combine(_folder, Path.GetFileName(route));
                return File.Exists(file) ? (200, File.ReadAllBytes(file)) : NotFound($"Arquivo {route} não encontrado");
            }

            if (method == "GET" && DocumentIds.TryGetValue(route, out var idName))
            {
                var id = query[idName];
                var document = Store["users"]?[query["userId"] ?? string.Empty]?[route.Split('/')[1]]?[id ?? string.Empty];
                return document == null ? NotFound($"Documento {id} do usuário {query["userId"]} não encontrado") : Json(200, document);
            }

            switch (method + " " + route)
            {
                case "GET PrintOrder/GetUserId":
                    var printer = Printers().FirstOrDefault(p => (string)p["PrinterId"] == query["printerId"]);
                    return printer == null ? (200, new byte[0]) : Json(200, printer["UserId"]);

                case "GET PrintOrder/GetSalesToPrint":
                    return Json(200, new JArray(Queue().Where(q => (string)q["UserId"] == query["userId"] && (string)q["PrinterId"] == query["printerId"])));

                case "DELETE PrintOrder/DeletePrintIntegratorQueue":
                    return Remove(Queue().FirstOrDefault(q => (string)q["UserId"] == query["userId"] && (string)q["Id"] == query["entityId"]), query["entityId"]);

                case "DELETE PrintOrder/DeletePrintIntegratorPrinter":
                    return Remove(Printers().FirstOrDefault(p => (string)p["UserId"] == query["userId"] && (string)p["Id"] == query["entityId"]), query["entityId"]);

                case "PUT PrintOrder/UpdateElranexPrinterName":
                    var update = JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
                    var paired = Printers().FirstOrDefault(p => (string)p["UserId"] == query["userId"] && (string)p["PrinterId"] == (string)update["uid"]);
                    if (paired == null)
                        return NotFound($"Impressora {update["uid"]} não associada ao usuário {query["userId"]}");

                    paired["PrinterName"] = update["printerName"];
                    Console.WriteLine($"Impressora {update["uid"]} do usuário {query["userId"]}: {update["printerName"]}");
                    return Json(200, "OK");
            }

            return NotFound($"Rota {method} {route} não encontrada");
        }

        private IEnumerable<JObject> Printers() => ((JArray)Store["printers"]).Cast<JObject>().ToList();

        private IEnumerable<JObject> Queue() => ((JArray)Store["queue"]).Cast<JObject>().ToList();

        private (int, byte[]) Remove(JObject entry, string id)
        {
            if (entry == null)
                return NotFound($"Registro {id} não encontrado");

            entry.Remove();
            return Json(200, "OK");
        }

        private static (int, byte[]) NotFound(string message) => Json(404, new JObject { ["Message"] = message });

        private static (int, byte[]) Json(int status, JToken token) => (status, Encoding.UTF8.GetBytes(token.ToString(Formatting.None)));
    }
}
