using System.IO;
using Xunit;

namespace Tests
{
    public class ConnectorTests
    {
        private static Harness Connected(params (string, string, string)[] reports)
        {
            Harness harness = new Harness("{}");
            harness.StartServer(reports);
            harness.Connect(Harness.ConnectedTables + " }", "be01");
            return harness;
        }

        [Fact]
        public void ListsReportsOfTheWantedFormatsAcrossPagesAndStoresTheNewToken()
        {
            using Harness harness = Connected(("r1", "CODA", "a"), ("r2", "CAMT53", "b"), ("r3", "CODA", "c"));
            string token = (string)harness.Rows("DLWICConnection")[0]["RefreshToken"];

            string output = harness.Run("be01", "list-reports");
            Assert.Equal("r1\tr1.txt\tBE68539007547034,BE71096123456769\tCODA\nr3\tr3.txt\tBE68539007547034,BE71096123456769\tCODA\n", output.Replace("\r", ""));
            Assert.NotEqual(token, (string)harness.Rows("DLWICConnection")[0]["RefreshToken"]);
        }

        [Fact]
        public void DownloadsAReport()
        {
            using Harness harness = Connected(("r1", "CODA", "content of r1"));
            string file = Path.Combine(harness.Folder, "out.cod");
            Assert.Contains("Report r1 written to", harness.Run("be01", "download-report", "r1", file));
            Assert.Equal("content of r1", File.ReadAllText(file));
        }

        [Fact]
        public void UploadsAPaymentAndReadsItsStatus()
        {
            using Harness harness = Connected();
            string file = Path.Combine(harness.Folder, "pay.xml");
            File.WriteAllText(file, "<Document/>");
            string upload = harness.Run("be01", "upload-payment", file);
            string id = upload.Split(' ')[2].TrimEnd(':');
            Assert.EndsWith(": processing", upload.Trim());
            Assert.Equal($"Payment request {id}: processing", harness.Run("be01", "payment-status", id).Trim());
        }

        [Fact]
        public void WarnsWhenTheCompanyHasNoConnection()
        {
            using Harness harness = Connected(("r1", "CODA", "a"));
            Assert.Contains(Harness.Label("DLWIC00104", "be02"), harness.Run("be02", "list-reports"));
        }
    }
}
