using Xunit;

namespace Tests
{
    public class ConnectionFormTests
    {
        [Fact]
        public void StoresTheRefreshTokenOfTheSignInAndPositionsOnTheConnection()
        {
            using Harness harness = new Harness("{}");
            harness.StartServer();
            string output = harness.Connect(Harness.ConnectedTables + " }", "be01");

            Assert.Contains(Harness.Label("DLWIC00024"), output);
            Assert.Contains("positioned on MAIN", output);
            var connection = harness.Rows("DLWICConnection")[0];
            Assert.False(string.IsNullOrEmpty((string)connection["RefreshToken"]));
            Assert.NotNull(connection["RefreshTokenValidTo"]);
        }

        [Fact]
        public void RefusesAnUnknownClientIdAndACodeTheBankRefuses()
        {
            using Harness harness = new Harness("{}");
            harness.StartServer();
            Assert.Contains(Harness.Label("DLWIC00063", "client-1"), harness.Connect(Harness.ConnectedTables.Replace("\"client-1\"", "\"other\"") + " }", "be01"));
            Assert.Null(harness.Rows("DLWICConnection")[0]["RefreshToken"]);

            harness.Connect(Harness.ConnectedTables + " }", "be01");
            string url = harness.SignIn("be01");
            harness.Run("be01", "open-connection", url);
            string token = (string)harness.Rows("DLWICConnection")[0]["RefreshToken"];
            Assert.Contains(Harness.Label("DLWIC00065"), harness.Run("be01", "open-connection", url));
            Assert.Equal(token, (string)harness.Rows("DLWICConnection")[0]["RefreshToken"]);
        }
    }
}
