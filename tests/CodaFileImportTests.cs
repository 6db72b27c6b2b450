using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class CodaFileImportTests
    {
        private const string Tables = @"{
  ""BankAccountTable"": [
    { ""dataAreaId"": ""be01"", ""AccountID"": ""KBC"", ""IBAN"": ""BE68539007547034"" },
    { ""dataAreaId"": ""be02"", ""AccountID"": ""BNP"", ""IBAN"": ""BE71096123456769"" } ],
  ""DLWICParameters"": [ { ""dataAreaId"": ""be01"", ""CodaModelMappingId"": 7 }, { ""dataAreaId"": ""be02"", ""CodaModelMappingId"": 7 } ] }";

        [Fact]
        public void ImportsEachStatementInItsAccountsCompanyOnce()
        {
            using Harness harness = new Harness(Tables);
            string file = Path.Combine(harness.Folder, "all.cod");
            File.WriteAllText(file, Harness.Coda("BE68539007547034", "012", "011226") + Harness.Coda("BE71096123456769", "007", "021226"));

            harness.Run("be01", "import-coda", file);
            var statements = harness.Rows("BankCodaAccountStatement");
            Assert.Equal(new[] { "be01 KBC 012 2026-12-01", "be02 BNP 007 2026-12-02" },
                statements.Select(s => $"{s["dataAreaId"]} {s["AccountId"]} {s["AccountStatementNum"]} {s["AccountStatementDate"]}"));

            string again = harness.Run("be01", "import-coda", file);
            Assert.Equal(2, again.Split('\n').Count(l => l.Contains(Harness.Label("DLWIC00092"))));
            Assert.Equal(2, harness.Rows("BankCodaAccountStatement").Count);
        }

        [Fact]
        public void ReportsAnUnknownIbanAndAMissingFile()
        {
            using Harness harness = new Harness(Tables);
            string file = Path.Combine(harness.Folder, "unknown.cod");
            File.WriteAllText(file, Harness.Coda("BE00999999999999", "003", "031226"));

            Assert.Contains(Harness.Label("DLWIC00093", "BE00999999999999"), harness.Run("be01", "import-coda", file));
            Assert.Empty(harness.Rows("BankCodaAccountStatement"));
            Assert.Contains(Harness.Label("DLWIC00095"), harness.Run("be01", "import-coda"));
        }
    }
}
