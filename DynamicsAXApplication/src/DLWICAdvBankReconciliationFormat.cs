using Microsoft.Dynamics.Ax.Xpp;

namespace Dynamics.AX.Application
{
    /// <summary>
    /// Table DLWICAdvBankReconciliationFormat: the bank's report file format of a reconciliation format.
    /// </summary>
    [CompilerTypeAttribute(CompilerElementType.@Class)]
    public class DLWICAdvBankReconciliationFormat : Common
    {
        public static readonly int __k_IsabelConnectFormat_ID = TableStore.Id("IsabelConnectFormat");

        public string IsabelConnectFormat { get { return GetString("IsabelConnectFormat"); } set { Set("IsabelConnectFormat", value); } }
    }
}
