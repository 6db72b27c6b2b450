/*
 * Tests that running import-reports with --process imports only the unprocessed reports of
 * accounts enabled for bank statement integration, in sequence order, and that one failing report
 * is flagged while other accounts still import. Run serves CODA files from a harness server,
 * connects the account fixtures and runs the command; Report reads back one report row as JSON.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    public class ImportServiceTests
    {
        /// <summary>
        /// Begins with a comma because it is appended to Harness.ConnectedTables. KBC and BNP have
        /// integration enabled, and ING does not. The KBC report r2 is listed before r1, so any
        /// import in table order would be out of sequence.
        /// </summary>
        private const string Accounts = @",
  ""BankAccountTable"": [
    { ""dataAreaId"": ""be01"", ""AccountID"": ""KBC"", ""IBAN"": ""BE68539007547034"", ""DLWICEnableBankStatementIntegration"": 1 },
    { ""dataAreaId"": ""be01"", ""AccountID"": ""BNP"", ""IBAN"": ""BE71096123456769"", ""DLWICEnableBankStatementIntegration"": 1 },
    { ""dataAreaId"": ""be01"", ""AccountID"": ""ING"", ""IBAN"": ""BE12363018451492"" } ],
  ""DLWICParameters"": [ { ""dataAreaId"": ""be01"", ""CodaModelMappingId"": 7 } ],
  ""DLWICAccountReport"": [
    { ""dataAreaId"": ""be01"", ""ReportId"": ""r2"", ""BankAccount"": ""BE68539007547034"", ""Sequence"": 2 },
    { ""dataAreaId"": ""be01"", ""ReportId"": ""r1"", ""BankAccount"": ""BE68539007547034"", ""Sequence"": 1 },
    { ""dataAreaId"": ""be01"", ""ReportId"": ""old"", ""BankAccount"": ""BE68539007547034"", ""Sequence"": 0, ""Processed"": 1 },
    { ""dataAreaId"": ""be01"", ""ReportId"": ""cons"", ""BankAccount"": ""BE68539007547034"", ""Sequence"": 3, ""Consolidated"": 1 },
    { ""dataAreaId"": ""be01"", ""ReportId"": ""r3"", ""BankAccount"": ""BE12363018451492"", ""Sequence"": 1 },
    { ""dataAreaId"": ""be01"", ""ReportId"": ""BNP"", ""BankAccount"": ""BE71096123456769"", ""Sequence"": 1 } ] }";

        private static Harness Run(bool bnpReportOnServer, out string output)
        {
            Harness harness = new Harness("{}");
            var reports = new[] { ("r1", "CODA", Harness.Coda("BE68539007547034", "001", "011226")), ("r2", "CODA", Harness.Coda("BE68539007547034", "002", "021226")),
                ("old", "CODA", Harness.Coda("BE68539007547034", "000", "301126")), ("cons", "CODA", Harness.Coda("BE68539007547034", "009", "091226")),
                ("r3", "CODA", Harness.Coda("BE12363018451492", "003", "031226")), ("BNP", "CODA", Harness.Coda("BE71096123456769", "004", "041226")) };
            // With false, the BNP report file is left off the server, so that report's import has
            // nothing to fetch.
            harness.StartServer(reports.Where(r => bnpReportOnServer || r.Item1 != "BNP").ToArray());
            harness.Connect(Harness.ConnectedTables + Accounts, "be01");
            output = harness.Run("be01", "import-reports", "--process");
            return harness;
        }

        private static string Report(Harness harness, string id) => harness.Rows("DLWICAccountReport").Single(r => (string)r["ReportId"] == id).ToJsonString();

        [Fact]
        public void ImportsTheUnprocessedReportsOfEnabledAccountsInSequenceOrder()
        {
            using Harness harness = Run(true, out _);
            var statements = harness.Rows("BankCodaAccountStatement");
            // The old report is skipped because it is already processed, cons because it is
            // consolidated, and r3 because ING is not enabled. That leaves KBC 001 and 002 in
            // sequence order, then BNP.
            Assert.Equal(new[] { "KBC 001 true", "KBC 002 true", "BNP 004 true" }, statements.Select(s => $"{s["AccountId"]} {s["AccountStatementNum"]} {s["Processed"]}"));
            Assert.Contains("\"Processed\":true", Report(harness, "r2"));
            // Checks the Log field of the r2 row, which is the text after "Log":.
            Assert.Contains("r2\"", Report(harness, "r2").Split("\"Log\":")[1]);
            Assert.DoesNotContain("Processed", Report(harness, "cons"));
            Assert.DoesNotContain("Processed", Report(harness, "r3"));
        }

        [Fact]
        public void AFailingReportMarksItsErrorAndTheOtherAccountStillImports()
        {
            using Harness harness = Run(false, out string output);
            Assert.Contains(Harness.Label("DLWIC00088", "BNP"), output);
            Assert.Contains("\"Error\":true", Report(harness, "BNP"));
            // Only KBC's r1 and r2 produce statements.
            Assert.Equal(2, harness.Rows("BankCodaAccountStatement").Count);
        }
    }
}
