/*
 * Wraps the Ibanity SDK client for one company's bank connection. construct reads the connection
 * record named on the current company, fetches the client secret and both certificates from key
 * vault records in the configured company, and builds the service once. Each API method then waits
 * synchronously on SDK tasks and, apart from getRefreshToken, first exchanges the stored refresh
 * token for a fresh access token, and writes the newly issued refresh token and its expiry back to
 * the connection record before using the token, since the server accepts each refresh token once. Report listing keeps
 * only reports whose file format is in a set taken from reconciliation format rows and the
 * parameters.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Dynamics.Ax.Xpp;
using Microsoft.Dynamics.AX.Framework.Utilities.UrlHelper;
using Ibanity.Apis.Client;
using Ibanity.Apis.Client.Http;
using Ibanity.Apis.Client.Products.IsabelConnect;
using Ibanity.Apis.Client.Products.IsabelConnect.Models;
using Ibanity.Apis.Client.Utils;

namespace Dynamics.AX.Application
{
    public sealed class DLWICConnector : XppObjectBase
    {
        /// <summary>
        /// Replaced in initService by the record found through the company's connection id; token
        /// reads and the refresh-token write-back both key on it.
        /// </summary>
        private DLWICConnection isabelConnection = new DLWICConnection();
        /// <summary>
        /// Built once in initService; each API method casts its IsabelConnect property to the
        /// concrete client type.
        /// </summary>
        private IbanityService  ibanityService;

        protected DLWICConnector()
        {
        }

        /// <summary>
        /// The constructor is protected, so this is the entry point; initService throws when the
        /// company has no connection, so a returned connector has its service built.
        /// </summary>
        public static DLWICConnector construct()
        {
            DLWICConnector connector = new DLWICConnector();
            connector.initService();
            return connector;
        }

        /// <summary>
        /// Exchanges an OAuth2 authorization code for tokens; OAuth2 requires the redirect URL to
        /// equal the one used when the code was issued, so it is rebuilt from the current host,
        /// company and tenant. Returns [refresh token, ValidUntil], or connull when the SDK yields
        /// no token, and stores nothing itself.
        /// </summary>
        public object[] getRefreshToken(string _authorizationCode)
        {
            object[] result = ContainerHelper.connull;
            IsabelConnectClient client = (IsabelConnectClient)ibanityService.IsabelConnect;
            CancellationToken cancellationToken = default(CancellationToken);

            Task<Token> tokenTask = client.TokenService.GetToken(_authorizationCode, getRedirectURL(), cancellationToken);
            // Wait blocks the caller and surfaces SDK failures as an AggregateException.
            tokenTask.Wait();
            Token token = tokenTask.Result;

            if (token != null)
            {
                // The message is formatted with a masked placeholder, so the token value is not
                // shown.
                Global.info(PredefinedFunctions.strfmt(LabelHelper.GetLabel("DLWIC", "DLWIC00043"), new object[] { "********" }));
                result = new object[] { token.RefreshToken, token.ValidUntil };
            }

            return result;
        }

        public object[] uploadPayment(Stream _paymentFile, string _fileName)
        {
            IsabelConnectClient client = (IsabelConnectClient)ibanityService.IsabelConnect;
            // Called with false to read the stored refresh token; updateRefreshToken calls it with
            // true and the new value to store it.
            string refreshToken = isabelConnection.RefreshTokenEdit(false, "");
            CancellationToken cancellationToken = default(CancellationToken);

            Task<Token> tokenTask = ((ITokenProvider)client.TokenService).GetToken(refreshToken, cancellationToken);
            tokenTask.Wait();
            Token token = tokenTask.Result;
            // Persisted before the upload, so the refresh token returned by this exchange is kept
            // even if the upload below throws.
            updateRefreshToken(token);

            Task<BulkPaymentInitiationRequest> requestTask = client.BulkPaymentInitiationRequests.Create(token, _fileName, _paymentFile, null, null, cancellationToken);
            requestTask.Wait();
            BulkPaymentInitiationRequest request = requestTask.Result;

            // The caller keeps the id to poll getPaymentStatus later.
            return new object[] { request.Id, request.Status };
        }

        public List getAccountReportList(string _lastId)
        {
            // Built once before paging and then used to filter every page.
            Set formatsToImport = getFormatsToImportSet();
            List accountReportList = new List(Types.Container);
            IsabelConnectClient client = (IsabelConnectClient)ibanityService.IsabelConnect;
            string refreshToken = isabelConnection.RefreshTokenEdit(false, "");
            CancellationToken cancellationToken = default(CancellationToken);

            Task<Token> tokenTask = ((ITokenProvider)client.TokenService).GetToken(refreshToken, cancellationToken);
            tokenTask.Wait();
            Token token = tokenTask.Result;
            updateRefreshToken(token);

            // The offset advances by the number of items returned, and the loop stops at the first
            // empty page. With pageSize 50 and pages of 50, 50 and 12 items, requests go to
            // offsets 0, 50, 100 and 112. The fourth request returns nothing and ends the loop, so
            // a short page still costs one more request.
            long offset = 0;
            int pageSize = isabelConnection.RequestPageSize;
            int pageCount;

            do
            {
                // The same _lastId is passed with every page request.
                Task<IsabelCollection<AccountReport>> reportsTask = client.AccountReports.List(token, offset, pageSize, _lastId, cancellationToken);
                reportsTask.Wait();
                var accountReports = reportsTask.Result.Items;

                // Reset each pass, so a null or empty Items list ends the loop.
                pageCount = 0;
                if (accountReports != null && accountReports.Count > 0)
                {
                    pageCount = accountReports.Count;

                    foreach (AccountReport accountReport in accountReports)
                    {
                        // Reset per report, so a report without account references is listed with
                        // an empty string.
                        string bankIbans = "";

                        // Reports in other formats are skipped but still count in pageCount, so
                        // the offset moves past them.
                        if (formatsToImport.In(accountReport.FileFormat))
                        {
                            if (accountReport.AccountReferencesAndCurrencies != null)
                            {
                                IEnumerator enumeratorBank = accountReport.AccountReferencesAndCurrencies.GetEnumerator();
                                if (enumeratorBank != null)
                                {
                                    bankIbans = getBankIbans(enumeratorBank);
                                }
                            }

                            // Container layout is [id, file name, comma-separated account
                            // references, file format].
                            accountReportList.addEnd(new object[] { accountReport.Id, accountReport.FileName, bankIbans, accountReport.FileFormat });
                        }
                    }

                    offset += pageCount;
                }
            }
            while (pageCount > 0);

            return accountReportList;
        }

        /// <summary>
        /// Strips each account's currency code out of its reference text and joins the results with
        /// commas. For example, references "BE00111122223333EUR" (currency EUR) and
        /// "BE00444455556666" (no currency) give "BE00111122223333,BE00444455556666".
        /// </summary>
        private string getBankIbans(object _enumeratorBank)
        {
            string bankIbans = "";
            IEnumerator enumerator = (IEnumerator)_enumeratorBank;

            while (enumerator.MoveNext())
            {
                AccountReferencesAndCurrencies bankAccount = (AccountReferencesAndCurrencies)enumerator.Current;
                string accountReference = bankAccount.AccountReference;

                if (!string.IsNullOrEmpty(bankAccount.Currency))
                {
                    // strReplace removes every occurrence of the currency text. A reference that
                    // does not contain it stays unchanged.
                    accountReference = Global.strReplace(accountReference, bankAccount.Currency, "");
                }

                // The comma is added only before the second and later entries.
                if (!string.IsNullOrEmpty(bankIbans))
                {
                    bankIbans = bankIbans + ",";
                }

                bankIbans = bankIbans + accountReference;
            }

            return bankIbans;
        }

        public Set getFormatsToImportSet()
        {
            DLWICAdvBankReconciliationFormat reconciliationFormat = new DLWICAdvBankReconciliationFormat();
            Set formats = new Set(Types.String);
            DLWICParameters parameters = DLWICParameters.find();

            // Grouping by the format field returns one row per distinct format instead of one per
            // reconciliation format record.
            reconciliationFormat.Search(reconciliationFormat.__tablehandle());
            FieldList groupByFields = new FieldList();
            groupByFields.Add(DLWICAdvBankReconciliationFormat.__k_IsabelConnectFormat_ID, 0);
            reconciliationFormat.AggregationList(groupByFields);

            while (reconciliationFormat.NextRec())
            {
                if (!formats.In(reconciliationFormat.IsabelConnectFormat))
                {
                    formats.add(reconciliationFormat.IsabelConnectFormat);
                }
            }

            // The parameter's format is added only when it is set and not already collected from
            // the reconciliation formats.
            if (!string.IsNullOrEmpty(parameters.AccountReportCodaFileFormat) && !formats.In(parameters.AccountReportCodaFileFormat))
            {
                formats.add(parameters.AccountReportCodaFileFormat);
            }

            return formats;
        }

        /// <summary>
        /// Downloads the report content into the caller's stream and rewinds the stream when it is
        /// seekable, so the caller can read it from the start. Returns true once the content is
        /// downloaded.
        /// </summary>
        public bool getAccountReport(string _reportId, Stream _stream)
        {
            bool result = false;

            try
            {
                IsabelConnectClient client = (IsabelConnectClient)ibanityService.IsabelConnect;
                string refreshToken = isabelConnection.RefreshTokenEdit(false, "");
                CancellationToken cancellationToken = default(CancellationToken);

                Task<Token> tokenTask = ((ITokenProvider)client.TokenService).GetToken(refreshToken, cancellationToken);
                tokenTask.Wait();
                Token token = tokenTask.Result;
                updateRefreshToken(token);

                Task reportTask = client.AccountReports.Get(token, _reportId, _stream, cancellationToken);
                reportTask.Wait();

                if (_stream.CanSeek)
                {
                    _stream.Seek(0, SeekOrigin.Begin);
                }
                result = true;
            }
            catch (Exception exception)
            {
                // Wait wraps SDK errors in an AggregateException, so the inner exception carries
                // the meaningful message shown as a warning.
                Exception innerException = exception.InnerException;
                if (innerException != null)
                {
                    Global.warning(innerException.Message);
                }
                // A bare throw rethrows the original exception with its stack trace.
                throw;
            }

            return result;
        }

        /// <summary>
        /// Returns the status string of a request created by uploadPayment, looked up by its id.
        /// </summary>
        public string getPaymentStatus(string _paymentRequestId)
        {
            IsabelConnectClient client = (IsabelConnectClient)ibanityService.IsabelConnect;
            string refreshToken = isabelConnection.RefreshTokenEdit(false, "");
            CancellationToken cancellationToken = default(CancellationToken);

            Task<Token> tokenTask = ((ITokenProvider)client.TokenService).GetToken(refreshToken, cancellationToken);
            tokenTask.Wait();
            Token token = tokenTask.Result;
            updateRefreshToken(token);

            Task<BulkPaymentInitiationRequest> requestTask = client.BulkPaymentInitiationRequests.Get(token, _paymentRequestId, cancellationToken);
            requestTask.Wait();
            BulkPaymentInitiationRequest request = requestTask.Result;

            return request.Status;
        }

        private void initService()
        {
            // A RecId of 0 means no connection record matched the id stored on the current
            // company.
            isabelConnection = DLWICConnection.find((string)CompanyInfo.find().getFieldValue("DLWICConnectionId"));

            if (isabelConnection.RecId == 0)
            {
                // The warning names the current company and is raised as an exception, so
                // construct fails.
                throw XppExceptions.Throw((int)Global.warning(PredefinedFunctions.strfmt(LabelHelper.GetLabel("DLWIC", "DLWIC00104"), new object[] { PredefinedFunctions.curext() })));
            }

            // Each builder step is reached through the SDK interface that declares it, and each
            // result is cast back to the concrete builder. Retry count and delay come from the
            // connection record. The secret and certificates come from the helpers below and can
            // be empty or null when their key vault settings are blank.
            IbanityServiceBuilder builder = new IbanityServiceBuilder();
            builder = (IbanityServiceBuilder)builder.SetEndpoint(isabelConnection.ApiUrl);
            builder = (IbanityServiceBuilder)((IIbanityServiceOptionalPropertiesBuilder)builder).AddIsabelConnectOAuth2Authentication(isabelConnection.ClientId, getClientSecret());
            builder = (IbanityServiceBuilder)((IIbanityServiceOptionalPropertiesBuilder)builder).EnableRetries(isabelConnection.ErrorRetryCount, TimeSpan.FromSeconds(isabelConnection.ErrorRetrySeconds));
            builder = (IbanityServiceBuilder)((IIbanityServiceMutualTlsBuilder)builder).AddClientCertificate(getClientCertificate());
            builder = (IbanityServiceBuilder)((IIbanityServiceOptionalPropertiesBuilder)builder).AddSignatureCertificate(isabelConnection.SignatureCertificateId, getSignatureCertificate());
            ibanityService = (IbanityService)((IIbanityServiceOptionalPropertiesBuilder)builder).Build();
        }

        /// <summary>
        /// Returns "" when the key vault company or entry name is blank, or when no entry matches.
        /// The lookup runs inside changecompany, which switches back when the using block ends.
        /// </summary>
        private string getClientSecret()
        {
            if (string.IsNullOrEmpty(isabelConnection.KeyVaultDataAreaId) || string.IsNullOrEmpty(isabelConnection.ClientSecretKeyVaultName))
            {
                return "";
            }

            string clientSecret = "";

            using (PredefinedFunctions.changecompany(isabelConnection.KeyVaultDataAreaId))
            {
                KeyVaultCertificateTable keyVaultCertificateTable = getKeyVaultCertificateTable(isabelConnection.ClientSecretKeyVaultName);
                if (keyVaultCertificateTable.RecId != 0)
                {
                    clientSecret = KeyVaultCertificateHelper.getManualSecretValue(keyVaultCertificateTable.RecId);
                }
            }

            return clientSecret;
        }

        /// <summary>
        /// Same lookup pattern as getClientSecret, but it returns the certificate or null.
        /// </summary>
        private X509Certificate2 getClientCertificate()
        {
            if (string.IsNullOrEmpty(isabelConnection.KeyVaultDataAreaId) || string.IsNullOrEmpty(isabelConnection.ClientCertificateKeyVaultName))
            {
                return null;
            }

            X509Certificate2 certificate = null;

            using (PredefinedFunctions.changecompany(isabelConnection.KeyVaultDataAreaId))
            {
                KeyVaultCertificateTable keyVaultCertificateTable = getKeyVaultCertificateTable(isabelConnection.ClientCertificateKeyVaultName);
                if (keyVaultCertificateTable.RecId != 0)
                {
                    certificate = KeyVaultCertificateHelper.getDigitalCertificate(keyVaultCertificateTable.RecId);
                }
            }

            return certificate;
        }

        /// <summary>
        /// Same pattern for the signing certificate, which initService registers under the
        /// connection's SignatureCertificateId.
        /// </summary>
        private X509Certificate2 getSignatureCertificate()
        {
            if (string.IsNullOrEmpty(isabelConnection.KeyVaultDataAreaId) || string.IsNullOrEmpty(isabelConnection.SignatureCertificateKeyVaultName))
            {
                return null;
            }

            X509Certificate2 certificate = null;

            using (PredefinedFunctions.changecompany(isabelConnection.KeyVaultDataAreaId))
            {
                KeyVaultCertificateTable keyVaultCertificateTable = getKeyVaultCertificateTable(isabelConnection.SignatureCertificateKeyVaultName);
                if (keyVaultCertificateTable.RecId != 0)
                {
                    certificate = KeyVaultCertificateHelper.getDigitalCertificate(keyVaultCertificateTable.RecId);
                }
            }

            return certificate;
        }

        /// <summary>
        /// Selects the first key vault entry whose Name compares against _certificateName. When
        /// nothing matches, the buffer comes back with RecId 0, which each caller tests.
        /// </summary>
        private KeyVaultCertificateTable getKeyVaultCertificateTable(string _certificateName)
        {
            KeyVaultCertificateTable keyVaultCertificateTable = new KeyVaultCertificateTable();

            keyVaultCertificateTable.Find(keyVaultCertificateTable.__tablehandle());
            keyVaultCertificateTable.FirstOnly();
            PredefinedFunctions.Where(
                PredefinedFunctions.newBinNode(
                    PredefinedFunctions.newFieldExpr(keyVaultCertificateTable, KeyVaultCertificateTable.__k_Name_ID),
                    new valueNode(_certificateName),
                    BinOp.Equal),
                keyVaultCertificateTable);
            keyVaultCertificateTable.EndFind();

            return keyVaultCertificateTable;
        }

        private string getRedirectURL()
        {
            UrlGenerator generator = new UrlGenerator();
            Uri currentUrl = new Uri(URLUtility.getUrl());

            // GetLeftPart(UriPartial.Authority) keeps only the scheme, host and port of the
            // current page URL.
            generator.HostUrl = currentUrl.GetLeftPart(UriPartial.Authority);
            generator.Company = PredefinedFunctions.curext();
            generator.MenuItemName = "DLWICConnection";
            generator.Partition = PredefinedFunctions.getcurrenttenant();

            Uri fullUrl = generator.GenerateFullUrl();

            // Joins the current host with the generated URL's path and query, so any fragment is
            // dropped and the host is the one the user is on.
            return generator.HostUrl + fullUrl.LocalPath + fullUrl.Query;
        }

        private void updateRefreshToken(Token _token)
        {
            // The true flag selects the record for update, which the Update call inside the
            // transaction needs.
            DLWICConnection connection = DLWICConnection.find(isabelConnection.ConnectionId, true);

            PredefinedFunctions.ttsbegin();
            connection.RefreshTokenEdit(true, _token.RefreshToken);
            // ValidUntil is converted to its UTC instant before being stored in the date-time
            // field.
            connection.RefreshTokenValidTo = CastHelper.SysDateTimeToUtcdatetime(_token.ValidUntil.UtcDateTime);
            connection.Update();
            PredefinedFunctions.ttscommit();
        }
    }
}
