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
            Assert.Equal("Data Source=s;Initial Catalog=d;User ID=u;Password=\"p;x\";Persist Security Info=True",
                DataAccess.UpdateConnectionString("s", "d", "u", "p;x", false, null));
            Assert.Equal("Data Source=s;Initial Catalog=d;Trusted_Connection=True", DataAccess.UpdateConnectionString("s", "d", "", "", false, null));
            Assert.Equal("Data Source=s;Initial Catalog=d;Trusted_Connection=True", DataAccess.ConnectionString);
        }

        [Fact]
        public void GlobalDataUpdateConnectionString_DirectLoginOrTrustedAndReplacesTheMarker()
        {
            GlobalData1.IsDirectConnectionString = true;
            GlobalData1.DirectConnectionString = "Server=x;Password=pejv@k";
            GlobalData1.UpdateConnectionString();
            Assert.Equal("Server=x;Password=<password>", GlobalData1.ConnectionString);

            GlobalData1.IsDirectConnectionString = false;
            GlobalData1.DataServer = "s"; GlobalData1.DatabaseName = "d"; GlobalData1.UserID = "u"; GlobalData1.Password = "p";
            GlobalData1.UpdateConnectionString();
            Assert.Equal("Data Source=s;Initial Catalog=d;User ID=u;Password=p;Persist Security Info=True", GlobalData1.ConnectionString);

            GlobalData1.UserID = ""; GlobalData1.Password = "";
            GlobalData1.UpdateConnectionString();
            Assert.Equal("Data Source=s;Initial Catalog=d;Trusted_Connection=True", GlobalData1.ConnectionString);
        }
    }
}
