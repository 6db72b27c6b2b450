using Microsoft.Dynamics.Ax.Xpp;

namespace Dynamics.AX.Application
{
    /// <summary>
    /// Table DLWICParameters: one row per company with the CODA import mapping and the file format
    /// of the account reports to import.
    /// </summary>
    [CompilerTypeAttribute(CompilerElementType.@Class)]
    public class DLWICParameters : Common
    {
        public static readonly int __k_CodaModelMappingId_ID = TableStore.Id("CodaModelMappingId");
        public static readonly int __k_AccountReportCodaFileFormat_ID = TableStore.Id("AccountReportCodaFileFormat");

        public long CodaModelMappingId { get { return GetInt64("CodaModelMappingId"); } set { Set("CodaModelMappingId", value); } }
        public string AccountReportCodaFileFormat { get { return GetString("AccountReportCodaFileFormat"); } set { Set("AccountReportCodaFileFormat", value); } }

        public static DLWICParameters find()
        {
            DLWICParameters parameters = new DLWICParameters();
            parameters.Find(parameters.__tablehandle());
            parameters.FirstOnly();
            parameters.EndFind();
            return parameters;
        }
    }
}
