/*
 * Buffer over connection rows for the bank API: client id, API address, page size and retry
 * settings, key vault references and a refresh token with its expiry. Both lookups go through one
 * private helper that matches a single string field and returns at most one row. The token itself
 * is reached only through RefreshTokenEdit, which writes before it reads, so a set call returns
 * the new value.
 */
using Microsoft.Dynamics.Ax.Xpp;

namespace Dynamics.AX.Application
{
    /// <summary>
    /// Table DLWICConnection: a connection to the bank's connect API, its OAuth2 client, the key
    /// vault entries of its secret and certificates, and the refresh token it holds.
    /// </summary>
    [CompilerTypeAttribute(CompilerElementType.@Class)]
    public class DLWICConnection : Common
    {
        /// <summary>
        /// Field ids that findBy matches on; only these two fields can be looked up.
        /// </summary>
        public static readonly int __k_ConnectionId_ID = TableStore.Id("ConnectionId");
        public static readonly int __k_ClientId_ID = TableStore.Id("ClientId");

        public string ConnectionId { get { return GetString("ConnectionId"); } set { Set("ConnectionId", value); } }
        public string ClientId { get { return GetString("ClientId"); } set { Set("ClientId", value); } }
        public string ApiUrl { get { return GetString("ApiUrl"); } set { Set("ApiUrl", value); } }
        public int RequestPageSize { get { return GetInt32("RequestPageSize"); } set { Set("RequestPageSize", value); } }
        public int ErrorRetryCount { get { return GetInt32("ErrorRetryCount"); } set { Set("ErrorRetryCount", value); } }
        public int ErrorRetrySeconds { get { return GetInt32("ErrorRetrySeconds"); } set { Set("ErrorRetrySeconds", value); } }
        public string SignatureCertificateId { get { return GetString("SignatureCertificateId"); } set { Set("SignatureCertificateId", value); } }
        public string KeyVaultDataAreaId { get { return GetString("KeyVaultDataAreaId"); } set { Set("KeyVaultDataAreaId", value); } }
        public string ClientSecretKeyVaultName { get { return GetString("ClientSecretKeyVaultName"); } set { Set("ClientSecretKeyVaultName", value); } }
        public string ClientCertificateKeyVaultName { get { return GetString("ClientCertificateKeyVaultName"); } set { Set("ClientCertificateKeyVaultName", value); } }
        public string SignatureCertificateKeyVaultName { get { return GetString("SignatureCertificateKeyVaultName"); } set { Set("SignatureCertificateKeyVaultName", value); } }
        public System.DateTime RefreshTokenValidTo { get { return GetDateTime("RefreshTokenValidTo"); } set { Set("RefreshTokenValidTo", value); } }

        /// <summary>
        /// Edit method of the refresh token: stores the value first when set, then returns the stored token.
        /// </summary>
        public string RefreshTokenEdit(bool _set, string _refreshToken)
        {
            if (_set)
            {
                // RefreshToken has no typed property, so this method is the way to reach it.
                // Setting changes only the buffer; the stored row keeps the old token until Update
                // or Insert.
                Set("RefreshToken", _refreshToken);
            }
            return GetString("RefreshToken");
        }

        public static DLWICConnection find(string _connectionId, bool _forUpdate = false)
        {
            return findBy(__k_ConnectionId_ID, _connectionId);
        }

        public static DLWICConnection findByClientId(string _clientId, bool _forUpdate = false)
        {
            return findBy(__k_ClientId_ID, _clientId);
        }

        private static DLWICConnection findBy(int _fieldId, string _value)
        {
            DLWICConnection connection = new DLWICConnection();
            // A null or empty value skips the select and returns the empty buffer (RecId 0), as
            // does a value that no row has. Otherwise it returns the first matching row, in no set
            // order if several rows share the value.
            if (!string.IsNullOrEmpty(_value))
            {
                connection.Find(connection.__tablehandle());
                connection.FirstOnly();
                PredefinedFunctions.Where(PredefinedFunctions.newBinNode(PredefinedFunctions.newFieldExpr(connection, _fieldId), new valueNode(_value), BinOp.Equal), connection);
                connection.EndFind();
            }
            return connection;
        }
    }
}
