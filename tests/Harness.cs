using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Microsoft.Dynamics.Ax.Xpp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs the example host on a tables file in a temporary folder, and the bank API server replacement.</summary>
    public sealed class Harness : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("dlwic").FullName;
        public string Tables => Path.Combine(Folder, "tables.json");
        private IbanityServer.ConnectServer server;
        public string ApiUrl;

        public Harness(string tablesJson) { File.WriteAllText(Tables, tablesJson); }

        /// <summary>Runs a command; returns what it printed (infolog included).</summary>
        public string Run(string company, params string[] command)
        {
            TextWriter original = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try { DLWICExample.Program.Main(new[] { "--tables", Tables, "--company", company }.Concat(command).ToArray()); }
            finally { Console.SetOut(original); }
            return output.ToString();
        }

        public JsonArray Rows(string table) => JsonNode.Parse(File.ReadAllText(Tables))[table]?.AsArray() ?? new JsonArray();

        public static string Label(string id, string value = "") => PredefinedFunctions.strfmt(LabelHelper.GetLabel("DLWIC", id), value);

        /// <summary>Starts the server on a free port with the reports given as (id, format, content).</summary>
        public void StartServer(params (string Id, string Format, string Content)[] reports)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Folder, "reports")).FullName;
            JsonArray list = new JsonArray();
            foreach (var (id, format, content) in reports)
            {
                File.WriteAllText(Path.Combine(folder, id + ".txt"), content);
                list.Add(new JsonObject { ["id"] = id, ["fileName"] = id + ".txt", ["fileFormat"] = format, ["accountReferencesAndCurrencies"] = new JsonArray(new JsonObject { ["accountReference"] = "BE68539007547034EUR", ["currency"] = "EUR" }, new JsonObject { ["accountReference"] = "BE71096123456769" }) });
            }
            File.WriteAllText(Path.Combine(folder, "reports.json"), list.ToJsonString());
            TcpListener probe = new TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new IbanityServer.ConnectServer(port, "client-1", "secret-1", folder);
            server.Start();
            ApiUrl = server.Url;
        }

        /// <summary>Asks the server for an authorization code for the company's redirect URL; returns the URL the bank sends the user back to.</summary>
        public string SignIn(string company, string clientId = "client-1")
        {
            using HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            string redirect = Uri.EscapeDataString("https://erp.test/?cmp=" + company + "&mi=DLWICConnection");
            return http.GetAsync(ApiUrl + "oauth2/authorize?client_id=" + clientId + "&redirect_uri=" + redirect).Result.Headers.Location.ToString();
        }

        /// <summary>Writes the tables with "API" replaced by the server's URL, then signs the company's connection in through the form.</summary>
        public string Connect(string tablesJson, string company)
        {
            File.WriteAllText(Tables, tablesJson.Replace("API", ApiUrl));
            return Run(company, "open-connection", SignIn(company));
        }

        /// <summary>Tables with connection MAIN (client-1, page size 2) for company be01, and format CODA to import; open, so callers add tables and the closing brace.</summary>
        public const string ConnectedTables = @"{
  ""CompanyInfo"": [ { ""dataAreaId"": ""be01"", ""DLWICConnectionId"": ""MAIN"" }, { ""dataAreaId"": ""be02"" } ],
  ""DLWICAdvBankReconciliationFormat"": [ { ""dataAreaId"": ""be01"", ""IsabelConnectFormat"": ""CODA"" } ],
  ""DLWICConnection"": [ { ""dataAreaId"": ""be01"", ""ConnectionId"": ""MAIN"", ""ClientId"": ""client-1"", ""ApiUrl"": ""API"",
      ""RequestPageSize"": 2, ""ErrorRetryCount"": 0, ""ErrorRetrySeconds"": 0, ""KeyVaultDataAreaId"": ""be01"", ""ClientSecretKeyVaultName"": ""S"" } ],
  ""KeyVaultCertificateTable"": [ { ""dataAreaId"": ""be01"", ""Name"": ""S"", ""Secret"": ""secret-1"" } ]";

        public void Dispose()
        {
            server?.Dispose();
            Directory.Delete(Folder, true);
        }

        /// <summary>A CODA statement: records 0, 1 (IBAN at 6, number at 126), 2.1 (date at 116), 8 and 9.</summary>
        public static string Coda(string iban, string number, string ddmmyy)
        {
            static string Record(params (int Position, string Text)[] parts)
            {
                char[] line = new string(' ', 128).ToCharArray();
                foreach (var (position, text) in parts) text.CopyTo(0, line, position - 1, text.Length);
                return new string(line);
            }
            return string.Join("\n", Record((1, "00000")), Record((1, "12001"), (6, iban), (126, number)), Record((1, "21000100000"), (116, ddmmyy)), Record((1, "8001")), Record((1, "9"))) + "\n";
        }
    }
}
