// Replacement of the utility's portal and the ArcGIS services, for local runs: starts the server (used by Main and
// by tests in their own process), the answer envelope, and the files the server hands out (statements, rebate
// images, the tariff PDF).
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace UtilityPortal
{
    public static class Portal
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        /// <summary>
        /// The state in data.json beside the server's assembly.
        /// </summary>
        public static PortalState LoadState()
        {
            return PortalState.Load(Path.Combine(AppContext.BaseDirectory, "data.json"));
        }

        /// <summary>
        /// Builds and starts the server on url (port 0 picks a free port; app.Urls then tells which), on the given
        /// state or on a fresh one from data.json. A stopped server can be started again on the same state.
        /// </summary>
        public static WebApplication Start(string url, PortalState state = null)
        {
            state ??= LoadState();
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(Portal).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            AccountEndpoints.Map(app, state);
            GisEndpoints.Map(app, state);
            MapFiles(app, state);
            app.Start();
            return app;
        }

        /// <summary>
        /// The portal's JSON answer: an MVC JsonResult whose Data the app reads.
        /// </summary>
        public static IResult Envelope(object data, int status = 200)
        {
            var result = new
            {
                ContentEncoding = (string)null,
                ContentType = (string)null,
                Data = data,
                JsonRequestBehavior = 0,
                MaxJsonLength = (int?)null,
                RecursionLimit = (int?)null,
            };
            return Results.Json(result, PortalState.Json, "application/json; charset=utf-8", status);
        }

        public static IResult Refuse(int status, string message)
        {
            return Envelope(new { Success = false, Message = message }, status);
        }

        /// <summary>
        /// A URL-safe random key (hex).
        /// </summary>
        public static string NewKey(int bytes)
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        }

        private static void MapFiles(WebApplication app, PortalState state)
        {
            // The statement file named by GetBillingStatmentPDF, rendered from the ledger.
            app.MapGet("/Statements/{name}", (string name) =>
            {
                lock (state)
                {
                    if (!state.StatementFiles.TryGetValue("Statements/" + name, out var file))
                    {
                        return Results.NotFound();
                    }
                    var inv = CultureInfo.InvariantCulture;
                    var lines = new List<string>
                    {
                        "Natural Gas Service Statement " + file.Bill.StatementID,
                        $"Account {file.Customer.AccountNo} - {file.Customer.FName} {file.Customer.LName}",
                        $"Service address: {file.Location.Address}, {file.Location.City}",
                        "Billing period: " + file.Bill.Period,
                        "Statement date: " + file.Bill.Date.ToString("MM/dd/yyyy", inv),
                        "Amount of this bill: " + PortalState.Money(file.Bill.Amount),
                        "Due date: " + file.Bill.DueDate?.ToString("MM/dd/yyyy", inv),
                        "Account balance today: " + PortalState.Money(file.Location.Balance),
                    };
                    return Results.File(Pdf(lines), "application/pdf");
                }
            });

            // A rebate receipt image (the files uploaded with the rebate applications).
            app.MapGet("/RebateImages/{name}", (string name) =>
            {
                var path = Path.Combine(AppContext.BaseDirectory, "RebateImages", Path.GetFileName(name));
                return File.Exists(path) ? Results.File(File.ReadAllBytes(path), "image/png") : Results.NotFound();
            });

            // The tariff (rate schedule) PDF that the Tariff page shows.
            app.MapGet("/forms/form312.PDF", () => Results.File(Pdf(state.Tariff), "application/pdf"));
        }

        /// <summary>
        /// A one-page PDF showing the lines in Helvetica.
        /// </summary>
        public static byte[] Pdf(IEnumerable<string> lines)
        {
            var text = new StringBuilder("BT /F1 12 Tf 50 760 Td 18 TL\n");
            foreach (var line in lines)
            {
                var escaped = (line ?? "").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
                text.Append('(').Append(escaped).Append(") '\n");
            }
            text.Append("ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                $"<< /Length {Encoding.Latin1.GetByteCount(text.ToString())} >>\nstream\n{text}\nendstream",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                pdf.Append($"{offset:D10} 00000 n \n");
            }
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }

    /// <summary>
    /// The JSON body of a portal POST or PUT, its names matched case-insensitively.
    /// </summary>
    public class Body
    {
        private readonly JsonObject json;

        private Body(JsonObject json)
        {
            this.json = json;
        }

        /// <summary>
        /// Null when the body is not a JSON object.
        /// </summary>
        public static async Task<Body> ReadAsync(HttpRequest request)
        {
            try
            {
                var node = await JsonNode.ParseAsync(request.Body, new JsonNodeOptions { PropertyNameCaseInsensitive = true });
                return node is JsonObject obj ? new Body(obj) : null;
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
        }

        public string Text(string name) => json[name] is JsonValue v && v.TryGetValue(out string s) ? s : null;

        public int Int(string name) => json[name] is JsonValue v && v.TryGetValue(out int i) ? i : 0;

        public decimal Decimal(string name) => json[name] is JsonValue v && v.TryGetValue(out decimal d) ? d : 0;

        public bool Bool(string name) => json[name] is JsonValue v && v.TryGetValue(out bool b) && b;
    }

    internal static class Program
    {
        /// <summary>
        /// Serves on http://127.0.0.1:5080, or on what --urls names, until stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            var urls = new ConfigurationBuilder().AddCommandLine(args).Build()["urls"];
            var app = Portal.Start(urls ?? Portal.DefaultUrl);
            Console.WriteLine("Utility portal replacement listening on " + string.Join(", ", app.Urls));
            app.WaitForShutdown();
        }
    }
}
