/*
 * Carries one choice to the import service: whether bank statements are processed after the
 * import.
 */
using Microsoft.Dynamics.Ax.Xpp;

namespace Dynamics.AX.Application
{
    /// <summary>
    /// Data contract of DLWICBankCodaImportService.
    /// </summary>
    [CompilerTypeAttribute(CompilerElementType.@Class)]
    public class DLWICBankCodaImportDataContract : XppObjectBase
    {
        private NoYes processBankStatementsAfterImport;

        /// <summary>
        /// Setter form: stores the value and returns it. The overload without an argument only
        /// reads.
        /// </summary>
        public NoYes parmProcessBankStatementsAfterImport(NoYes _processBankStatementsAfterImport)
        {
            processBankStatementsAfterImport = _processBankStatementsAfterImport;
            return processBankStatementsAfterImport;
        }

        public NoYes parmProcessBankStatementsAfterImport()
        {
            return processBankStatementsAfterImport;
        }
    }
}
