// Small working replacement of the bank's connect SDK (the Ibanity.Apis.Client namespaces), written
// from what DLWICConnector calls and nothing more. It sends HTTP/JSON requests to the endpoint it
// is built with (the bank API server replacement in stubs/IbanityServer speaks the same protocol)
// and retries failed requests as configured. Not the bank's SDK.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Ibanity.Apis.Client.Http;
using Ibanity.Apis.Client.Products.IsabelConnect;
using Ibanity.Apis.Client.Products.IsabelConnect.Models;
using Ibanity.Apis.Client.Utils;

namespace Ibanity.Apis.Client
{
    public interface IIbanityServiceEndpointBuilder
    {
        IIbanityServiceMutualTlsBuilder SetEndpoint(string endpoint);
    }

    public interface IIbanityServiceMutualTlsBuilder
    {
        IIbanityServiceOptionalPropertiesBuilder AddClientCertificate(X509Certificate2 certificate);
    }

    public interface IIbanityServiceOptionalPropertiesBuilder
    {
        IIbanityServiceOptionalPropertiesBuilder AddIsabelConnectOAuth2Authentication(string clientId, string clientSecret);
        IIbanityServiceOptionalPropertiesBuilder EnableRetries(int count, TimeSpan delay);
        IIbanityServiceOptionalPropertiesBuilder AddSignatureCertificate(string certificateId, X509Certificate2 certificate);
        IIbanityService Build();
    }

    public interface IIbanityService
    {
        IIsabelConnectClient IsabelConnect { get; }
    }

    public class IbanityServiceBuilder : IIbanityServiceEndpointBuilder, IIbanityServiceMutualTlsBuilder, IIbanityServiceOptionalPropertiesBuilder
    {
        private readonly ApiClient api = new ApiClient();

        public IIbanityServiceMutualTlsBuilder SetEndpoint(string endpoint) { api.Endpoint = new Uri(endpoint.TrimEnd('/') + "/"); return this; }
        public IIbanityServiceOptionalPropertiesBuilder AddClientCertificate(X509Certificate2 certificate) { api.ClientCertificate = certificate; return this; }
        public IIbanityServiceOptionalPropertiesBuilder AddIsabelConnectOAuth2Authentication(string clientId, string clientSecret) { api.ClientId = clientId; api.ClientSecret = clientSecret; return this; }
        public IIbanityServiceOptionalPropertiesBuilder EnableRetries(int count, TimeSpan delay) { api.RetryCount = count; api.RetryDelay = delay; return this; }
        public IIbanityServiceOptionalPropertiesBuilder AddSignatureCertificate(string certificateId, X509Certificate2 certificate) { api.SignatureCertificateId = certificateId; api.SignatureCertificate = certificate; return this; }

        public IIbanityService Build()
        {
            HttpClientHandler handler = new HttpClientHandler { AllowAutoRedirect = false };
            if (api.ClientCertificate != null) handler.ClientCertificates.Add(api.ClientCertificate);
            api.Http = new HttpClient(handler);
            return new IbanityService(new IsabelConnectClient(api));
        }
    }

    public class IbanityService : IIbanityService
    {
        internal IbanityService(IIsabelConnectClient client) { IsabelConnect = client; }
        public IIsabelConnectClient IsabelConnect { get; }
    }

    /// <summary>Sends the requests; a failed request (no answer or a 5xx status) is retried.</summary>
    internal class ApiClient
    {
        internal Uri Endpoint;
        internal string ClientId, ClientSecret, SignatureCertificateId;
        internal X509Certificate2 ClientCertificate, SignatureCertificate;
        internal int RetryCount;
        internal TimeSpan RetryDelay;
        internal HttpClient Http;

        internal async Task<HttpResponseMessage> Send(Func<HttpRequestMessage> create, CancellationToken cancellationToken)
        {
            for (int attempt = 0; ; attempt++)
            {
                HttpRequestMessage request = create();
                request.RequestUri = new Uri(Endpoint, request.RequestUri.OriginalString);
                await Sign(request);
                HttpResponseMessage response = null;
                try
                {
                    response = await Http.SendAsync(request, cancellationToken);
                }
                catch (HttpRequestException) when (attempt < RetryCount)
                {
                }
                if (response != null)
                {
                    if (response.IsSuccessStatusCode) return response;
                    if ((int)response.StatusCode < 500 || attempt >= RetryCount)
                    {
                        throw new HttpRequestException(((int)response.StatusCode) + " " + response.StatusCode + ": " + await response.Content.ReadAsStringAsync(cancellationToken), null, response.StatusCode);
                    }
                }
                await Task.Delay(RetryDelay, cancellationToken);
            }
        }

        /// <summary>With a signature certificate, the body's digest is signed with its RSA key.</summary>
        private async Task Sign(HttpRequestMessage request)
        {
            if (SignatureCertificate == null) return;
            byte[] body = request.Content == null ? new byte[0] : await request.Content.ReadAsByteArrayAsync();
            string digest = "SHA-512=" + Convert.ToBase64String(SHA512.HashData(body));
            using RSA key = SignatureCertificate.GetRSAPrivateKey();
            string signature = Convert.ToBase64String(key.SignData(System.Text.Encoding.UTF8.GetBytes("digest: " + digest), HashAlgorithmName.SHA256, RSASignaturePadding.Pss));
            request.Headers.Add("Digest", digest);
            // Only the digest header is signed here, whereas Ibanity's HTTP signature scheme also
            // covers the request target, the host and the creation time.
            request.Headers.Add("Signature", "keyId=\"" + SignatureCertificateId + "\",algorithm=\"hs2019\",headers=\"digest\",signature=\"" + signature + "\"");
        }

        internal async Task<JsonElement> Json(Func<HttpRequestMessage> create, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await Send(create, cancellationToken);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync(cancellationToken)).RootElement;
        }

        internal static HttpRequestMessage Request(HttpMethod method, string path, Token token, HttpContent content = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, new Uri(path, UriKind.Relative)) { Content = content };
            if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            return request;
        }
    }
}

namespace Ibanity.Apis.Client.Http
{
    public class Token
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTimeOffset ValidUntil { get; set; }
    }

    public interface ITokenProvider
    {
        Task<Token> GetToken(string refreshToken, CancellationToken cancellationToken);
    }
}

namespace Ibanity.Apis.Client.Utils
{
    public class IsabelCollection<T>
    {
        public List<T> Items { get; set; } = new List<T>();
    }
}

namespace Ibanity.Apis.Client.Products.IsabelConnect.Models
{
    public class AccountReferencesAndCurrencies
    {
        public string AccountReference { get; set; }
        public string Currency { get; set; }
    }

    public class AccountReport
    {
        public string Id { get; set; }
        public string FileName { get; set; }
        public string FileFormat { get; set; }
        public List<AccountReferencesAndCurrencies> AccountReferencesAndCurrencies { get; set; }
    }

    public class BulkPaymentInitiationRequest
    {
        public string Id { get; set; }
        public string Status { get; set; }
    }
}

namespace Ibanity.Apis.Client.Products.IsabelConnect
{
    public interface IIsabelConnectClient { }

    public class IsabelConnectClient : IIsabelConnectClient
    {
        internal IsabelConnectClient(ApiClient api)
        {
            TokenService = new TokenService(api);
            AccountReports = new AccountReports(api);
            BulkPaymentInitiationRequests = new BulkPaymentInitiationRequests(api);
        }

        public TokenService TokenService { get; }
        public AccountReports AccountReports { get; }
        public BulkPaymentInitiationRequests BulkPaymentInitiationRequests { get; }
    }

    /// <summary>OAuth2 token endpoint: authorization code or refresh token grants.</summary>
    public class TokenService : ITokenProvider
    {
        private readonly ApiClient api;
        internal TokenService(ApiClient api) { this.api = api; }

        public Task<Token> GetToken(string authorizationCode, string redirectUri, CancellationToken cancellationToken)
        {
            return Post(new Dictionary<string, string> { ["grant_type"] = "authorization_code", ["code"] = authorizationCode, ["redirect_uri"] = redirectUri }, cancellationToken);
        }

        public Task<Token> GetToken(string refreshToken, CancellationToken cancellationToken)
        {
            return Post(new Dictionary<string, string> { ["grant_type"] = "refresh_token", ["refresh_token"] = refreshToken }, cancellationToken);
        }

        private async Task<Token> Post(Dictionary<string, string> form, CancellationToken cancellationToken)
        {
            form["client_id"] = api.ClientId;
            form["client_secret"] = api.ClientSecret;
            JsonElement json = await api.Json(() => ApiClient.Request(HttpMethod.Post, "oauth2/token", null, new FormUrlEncodedContent(form)), cancellationToken);
            return new Token
            {
                AccessToken = json.GetProperty("access_token").GetString(),
                RefreshToken = json.GetProperty("refresh_token").GetString(),
                ValidUntil = DateTimeOffset.UtcNow.AddSeconds(json.GetProperty("refresh_expires_in").GetInt32()),
            };
        }
    }

    public class AccountReports
    {
        private readonly ApiClient api;
        internal AccountReports(ApiClient api) { this.api = api; }

        public async Task<IsabelCollection<AccountReport>> List(Token token, long? offset, int? size, string after, CancellationToken cancellationToken)
        {
            string path = "isabel-connect/account-reports?offset=" + offset + "&size=" + size + (string.IsNullOrEmpty(after) ? "" : "&after=" + Uri.EscapeDataString(after));
            JsonElement json = await api.Json(() => ApiClient.Request(HttpMethod.Get, path, token), cancellationToken);
            IsabelCollection<AccountReport> collection = new IsabelCollection<AccountReport>();
            foreach (JsonElement item in json.GetProperty("data").EnumerateArray())
            {
                AccountReport report = new AccountReport
                {
                    Id = item.GetProperty("id").GetString(),
                    FileName = item.GetProperty("fileName").GetString(),
                    FileFormat = item.GetProperty("fileFormat").GetString(),
                    AccountReferencesAndCurrencies = new List<AccountReferencesAndCurrencies>(),
                };
                foreach (JsonElement account in item.GetProperty("accountReferencesAndCurrencies").EnumerateArray())
                {
                    report.AccountReferencesAndCurrencies.Add(new AccountReferencesAndCurrencies
                    {
                        AccountReference = account.GetProperty("accountReference").GetString(),
                        Currency = account.TryGetProperty("currency", out JsonElement currency) ? currency.GetString() : null,
                    });
                }
                collection.Items.Add(report);
            }
            return collection;
        }

        /// <summary>Copies the report's content into the target stream.</summary>
        public async Task Get(Token token, string id, Stream target, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await api.Send(() => ApiClient.Request(HttpMethod.Get, "isabel-connect/account-reports/" + Uri.EscapeDataString(id), token), cancellationToken);
            await response.Content.CopyToAsync(target, cancellationToken);
        }
    }

    public class BulkPaymentInitiationRequests
    {
        private readonly ApiClient api;
        internal BulkPaymentInitiationRequests(ApiClient api) { this.api = api; }

        public async Task<BulkPaymentInitiationRequest> Create(Token token, string fileName, Stream content, bool? isShared, bool? hideDetails, CancellationToken cancellationToken)
        {
            MemoryStream copy = new MemoryStream();
            await content.CopyToAsync(copy, cancellationToken);
            byte[] bytes = copy.ToArray();
            string path = "isabel-connect/bulk-payment-initiation-requests?fileName=" + Uri.EscapeDataString(fileName)
                + (isShared == null ? "" : "&isShared=" + isShared) + (hideDetails == null ? "" : "&hideDetails=" + hideDetails);
            return Read(await api.Json(() => ApiClient.Request(HttpMethod.Post, path, token, new ByteArrayContent(bytes)), cancellationToken));
        }

        public async Task<BulkPaymentInitiationRequest> Get(Token token, string id, CancellationToken cancellationToken)
        {
            return Read(await api.Json(() => ApiClient.Request(HttpMethod.Get, "isabel-connect/bulk-payment-initiation-requests/" + Uri.EscapeDataString(id), token), cancellationToken));
        }

        private static BulkPaymentInitiationRequest Read(JsonElement json)
        {
            return new BulkPaymentInitiationRequest { Id = json.GetProperty("id").GetString(), Status = json.GetProperty("status").GetString() };
        }
    }
}
