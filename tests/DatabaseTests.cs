using System.Data.SqlServerCe;
using Scanner.Server;
using Scanner.WebService;
using Xunit;

namespace Scanner.Tests
{
    public class DatabaseTests
    {
        static Database NewDatabase()
        {
            Assert.NotNull(TestHost.InstallDir);
            Database db = new Database();
            Assert.True(db.CreateNew());
            return db;
        }

        [Fact]
        public void CreateNewThenPanelRowReadsBackInLoaderOrder()
        {
            Database db = NewDatabase();
            Assert.True(db.AddPanel(ScannerPortType.CC, 3, 0x812345, true, false, ConnectType.InterConnect, 0x41, 0x12, PanelHWType.Copper, BoxType.Standard_Copper, 24));

            SqlCeDataReader reader = db.ExecuteQuery("SELECT type, scanner_port_num, panel_id, is_attached, is_enabled, is_connected, connect_type, hardware, firmware, p2P_scan, hw_type, box_type, panel_num_of_ports FROM scanner_port");
            Assert.True(reader.Read());
            Assert.True(reader.GetBoolean(0));
            Assert.Equal(3, reader.GetByte(1));
            Assert.Equal(0x812345, reader.GetInt32(2));
            Assert.True(reader.GetBoolean(3));
            Assert.False(reader.GetBoolean(4));
            Assert.False(reader.GetBoolean(5));
            Assert.Equal((byte)ConnectType.InterConnect, reader.GetByte(6));
            Assert.Equal(0x41, reader.GetInt32(7));
            Assert.Equal(0x12, reader.GetInt32(8));
            Assert.False(reader.GetBoolean(9));
            Assert.Equal(24, reader.GetByte(12));
            Assert.False(reader.Read());
            reader.Close();
        }
    }
}
