/*
 * Buffer over account-report rows: the bank's report id, the IBAN it covers, import flags, a
 * sequence number and the joined messages of the import. setStatus writes the outcome onto a
 * buffer that already holds a stored row and updates that row in place, so a select or insert that
 * filled RecId must come first.
 */
using Microsoft.Dynamics.Ax.Xpp;

namespace Dynamics.AX.Application
{
    /// <summary>
    /// Table DLWICAccountReport: an account report of the bank for a bank account (IBAN), with the
    /// outcome of its import.
    /// </summary>
    [CompilerTypeAttribute(CompilerElementType.@Class)]
    public class DLWICAccountReport : Common
    {
        /// <summary>
        /// Field ids for building where and order clauses. Error and Log have none, so they are
        /// reached only by name.
        /// </summary>
        public static readonly int __k_ReportId_ID = TableStore.Id("ReportId");
        public static readonly int __k_BankAccount_ID = TableStore.Id("BankAccount");
        public static readonly int __k_Processed_ID = TableStore.Id("Processed");
        public static readonly int __k_Consolidated_ID = TableStore.Id("Consolidated");
        public static readonly int __k_Sequence_ID = TableStore.Id("Sequence");

        public string ReportId { get { return GetString("ReportId"); } set { Set("ReportId", value); } }
        public string BankAccount { get { return GetString("BankAccount"); } set { Set("BankAccount", value); } }
        public bool Processed { get { return GetBoolean("Processed"); } set { Set("Processed", value); } }
        public bool Consolidated { get { return GetBoolean("Consolidated"); } set { Set("Consolidated", value); } }
        public int Sequence { get { return GetInt32("Sequence"); } set { Set("Sequence", value); } }
        public bool Error { get { return GetBoolean("Error"); } set { Set("Error", value); } }
        public string Log { get { return GetString("Log"); } set { Set("Log", value); } }

        /// <summary>
        /// Stores the outcome and the messages of the import on the report.
        /// </summary>
        public void setStatus(bool _error, bool _processed, object[] _infologData)
        {
            string log = "";
            // qlen and qpeek count from 1, so the loop reads every message, and element 2 of each
            // message is its text. Messages [Info, "a"] and [Error, "b"] give the log "a", a
            // newline, then "b". An empty container gives "", which still replaces the old log.
            for (int i = 1; i <= PredefinedFunctions.qlen(_infologData); i++)
            {
                object[] message = (object[])PredefinedFunctions.qpeek(_infologData, i);
                log = log + (log == "" ? "" : "\n") + CastHelper.ObjectToString(PredefinedFunctions.qpeek(message, 2));
            }
            this.Error = _error;
            this.Processed = _processed;
            this.Log = log;
            this.Update();
        }
    }
}
