using System.IO;
using Microsoft.Dynamics.Ax.Xpp;

namespace Dynamics.AX.Application
{
    /// <summary>
    /// Imports a CODA statement with the electronic-reporting import mapping of the parameters.
    /// </summary>
    [CompilerTypeAttribute(CompilerElementType.@Class)]
    public class DLWICImportCodaFileWithERFormatConfiguration : XppObjectBase
    {
        /// <summary>
        /// Runs the mapping on the stream, read from its start, for the bank account.
        /// </summary>
        public static void import(BankAccountTable _bankAccountTable, long _modelMappingId, Stream _stream)
        {
            _stream.Seek(0, SeekOrigin.Begin);
            ERObjectsFactory.createMappingDestinationRunByImportFormatMappingId(_modelMappingId, "BankCodaImport")
                .withParameter("BankAccount", _bankAccountTable)
                .withFileStream(_stream)
                .run();
        }
    }
}
