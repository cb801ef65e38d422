/*
 * Checks the two connection-string builders. DataAccess.UpdateConnectionString takes its parts as
 * arguments and also leaves its result in DataAccess.ConnectionString.
 * GlobalData.UpdateConnectionString reads the GlobalData statics and writes
 * GlobalData.ConnectionString.
 */
using Selvaren.Service.Common;
using Xunit;

namespace BrivoRia.Tests
{
    public class ConnectionStringTests
    {
        [Fact]
        public void DataAccessUpdateConnectionString_DirectLoginOrTrusted()
        {
            Assert.Equal("Server=x", DataAccess.UpdateConnectionString("s", "d", "u", "p", true, "Server=x"));
            // A password containing a semicolon comes back wrapped in double quotes, so the
            // semicolon cannot end the key/value pair early.
            Assert.Equal("Data Source=s;Initial Catalog=d;User ID=u;Password=\"p;x\";Persist Security Info=True",
                DataAccess.UpdateConnectionString("s", "d", "u", "p;x", false, null));
            // An empty user and password switch to Trusted_Connection, and both login keys are
            // left out.
            Assert.Equal("Data Source=s;Initial Catalog=d;Trusted_Connection=True", DataAccess.UpdateConnectionString("s", "d", "", "", false, null));
            Assert.Equal("Data Source=s;Initial Catalog=d;Trusted_Connection=True", DataAccess.ConnectionString);
        }

        [Fact]
        public void GlobalDataUpdateConnectionString_DirectLoginOrTrustedAndReplacesTheMarker()
        {
            // With the direct flag set, the direct string is used as given, except that its
            // password value comes back replaced by a <password> marker.
            GlobalData.IsDirectConnectionString = true;
            GlobalData.DirectConnectionString = "Server=x;Password=pejv@k";
            GlobalData.UpdateConnectionString();
            Assert.Equal("Server=x;Password=<password>", GlobalData.ConnectionString);

            // Clearing the flag makes the same call build from the server, database and login
            // fields instead.
            GlobalData.IsDirectConnectionString = false;
            GlobalData.DataServer = "s"; GlobalData.DatabaseName = "d"; GlobalData.UserID = "u"; GlobalData.Password = "p";
            GlobalData.UpdateConnectionString();
            Assert.Equal("Data Source=s;Initial Catalog=d;User ID=u;Password=p;Persist Security Info=True", GlobalData.ConnectionString);

            GlobalData.UserID = ""; GlobalData.Password = "";
            GlobalData.UpdateConnectionString();
            Assert.Equal("Data Source=s;Initial Catalog=d;Trusted_Connection=True", GlobalData.ConnectionString);
        }
    }
}
