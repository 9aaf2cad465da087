using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using Scanner.Server;
using Scanner.Util;
using Scanner.WebService;
using Xunit;

namespace Scanner.Tests
{
    /// <summary>The scanner's database on the SqlServerCe replacement, through Database as the program calls it.</summary>
    public class DatabaseTests
    {
        /// <summary>
        /// Short aliases for the two port types, so the many calls below stay on one line.
        /// </summary>
        const ScannerPortType PP = ScannerPortType.PP, CC = ScannerPortType.CC;

        /// <summary>
        /// Checked first, so a missing install folder fails here and not somewhere inside
        /// CreateNew.
        /// </summary>
        static Database NewDatabase()
        {
            Assert.NotNull(TestHost.InstallDir);
            Database db = new Database();
            Assert.True(db.CreateNew());
            return db;
        }

        /// <summary>
        /// Every column is read with GetInt32, so the results compare as boxed ints. The column
        /// count is cut from the query text: "SELECT a, b FROM t" gives the 2 characters-to-" FROM
        /// " span "a, b", so 2 columns. The query must start with "SELECT " and contain " FROM ".
        /// </summary>
        static List<object[]> Rows(Database db, string sql)
        {
            List<object[]> rows = new List<object[]>();
            SqlCeDataReader reader = db.ExecuteQuery(sql);
            Assert.NotNull(reader);
            while (reader.Read())
            {
                string[] columns = sql.Substring(7, sql.IndexOf(" FROM ") - 7).Split(',');
                object[] row = new object[columns.Length];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = reader.GetInt32(i);
                }
                rows.Add(row);
            }
            // With no rows the reader is still closed and an empty list comes back.
            reader.Close();
            return rows;
        }

        /// <summary>Runs the creation with another script, as CreateNew reads it from DATABASE_CREATE_SCRIPT.</summary>
        static bool CreateWithScript(Database db, string script)
        {
            string path = Path.Combine(TestHost.InstallDir, "other.sql");
            File.WriteAllText(path, script);
            string shipped;
            // Keeps the configured script so the finally block can put it back even when CreateNew
            // throws. Later tests then create from the shipped script again.
            Configuration.Instance.TryGetValue(Configuration.KEY_DATABASE_CREATE_SCRIPT, out shipped);
            Configuration.Instance.Set(Configuration.KEY_DATABASE_CREATE_SCRIPT, path);
            try
            {
                return db.CreateNew();
            }
            finally
            {
                Configuration.Instance.Set(Configuration.KEY_DATABASE_CREATE_SCRIPT, shipped);
            }
        }

        [Fact]
        public void CreateNewThenPanelRowReadsBackInLoaderOrder()
        {
            Database db = NewDatabase();
            Assert.True(db.AddPanel(CC, 3, 0x812345, true, false, ConnectType.InterConnect, 0x41, 0x12, PanelHWType.Copper, BoxType.Standard_Copper, 24));

            // Columns are listed in the loader's order. hw_type and box_type (10 and 11) are
            // selected but not checked.
            SqlCeDataReader reader = db.ExecuteQuery("SELECT type, scanner_port_num, panel_id, is_attached, is_enabled, is_connected, connect_type, hardware, firmware, p2P_scan, hw_type, box_type, panel_num_of_ports FROM scanner_port");
            Assert.True(reader.Read());
            // A CC panel is stored with type bit 1.
            Assert.True(reader.GetBoolean(0));
            Assert.Equal(3, reader.GetByte(1));
            Assert.Equal(0x812345, reader.GetInt32(2));
            // The fifth and sixth AddPanel arguments (true, false) must land in is_attached and
            // is_enabled in that order.
            Assert.True(reader.GetBoolean(3));
            Assert.False(reader.GetBoolean(4));
            Assert.False(reader.GetBoolean(5));
            Assert.Equal((byte)ConnectType.InterConnect, reader.GetByte(6));
            Assert.Equal(0x41, reader.GetInt32(7));
            Assert.Equal(0x12, reader.GetInt32(8));
            // The server reset sets p2p_scan for an enabled CC panel. This one is added disabled.
            Assert.False(reader.GetBoolean(9));
            Assert.Equal(24, reader.GetByte(12));
            // AddPanel writes exactly one row.
            Assert.False(reader.Read());
            reader.Close();
        }

        [Fact]
        public void SavedStateLoadsBackIntoTheScanner()
        {
            Database db = NewDatabase();
            Assert.True(db.AddPanel(PP, 0, 12, true, true, ConnectType.CrossConnect, 0x41, 0x12, PanelHWType.Copper, BoxType.Standard_Copper, 24));
            Assert.True(db.AddPanel(CC, 0, 0x80000c, true, true, ConnectType.CrossConnect, 0x41, 0x12, PanelHWType.Copper, BoxType.Standard_Copper, 24));
            Assert.True(db.AddOutlet(PP, 0, 2, OutletStatus.DeviceAndSwitch, true));
            Assert.True(db.AddPortConnector(PP, 0, 2, true));
            // PP port 2 to CC port 4. Both ends are checked after the reload, each with one cord.
            Assert.True(db.AddPatchCord(0, 2, 0, 4, true, false));
            // The fourth argument is the CC port (6) and the last is the order id (77), as checked
            // below.
            Assert.True(db.addPatchCordWorkOrder(0, 5, 0, 6, 1, false, 77));
            Assert.True(db.AddSwitchPortConnection(CC, 0, 4, 5, true));

            ScannerProxy scanner = new ScannerProxy(ScannerState.Typical);
            // Loads every table written above into the proxy in one call.
            Assert.True(db.ResetScannerToLastSavedState(scanner));

            Panel pp = scanner.GetPanel(PP, 0), cc = scanner.GetPanel(CC, 0);
            Assert.Equal(12, pp.ID);
            Assert.Equal(0x80000c, cc.ID);
            Assert.True(pp.IsActivated && pp.IsAttached);
            Assert.Equal(OutletStatus.DeviceAndSwitch, ((IOutletPort)pp.GetPort(2)).Outlet.Status);
            Assert.Equal(1, ((PatchCordSupportPort)pp.GetPort(2)).ConnectedPatchCordsNum);
            Assert.Equal(1, ((PatchCordSupportPort)cc.GetPort(4)).ConnectedPatchCordsNum);
            Assert.Equal(77, scanner.PatchCordWorkOrder.Id);
            Assert.Equal(6, scanner.PatchCordWorkOrder.CcPortNumber);
            Assert.True(((ISwitchPort)cc.GetPort(4)).Switch.IsConnectedToSwitchPorts);
        }

        [Fact]
        public void ResetFromServerDataSetRebuildsTheTables()
        {
            Database db = NewDatabase();
            DataSet server = new DataSet();
            DataTable ports = server.Tables.Add("scanner_port");
            // Columns are typed object so each value keeps the server's own type: strings "1"/"0"
            // for bits, bytes for tinyint columns.
            foreach (string c in new[] { "type", "scanner_port_num", "panel_id", "is_enabled", "is_attached", "is_connected", "connect_type", "hardware", "firmware", "hw_type", "box_type", "panel_num_of_ports" })
            {
                ports.Columns.Add(c, typeof(object));
            }
            // The server's order puts is_enabled before is_attached, unlike the loader's SELECT
            // above.
            ports.Rows.Add("1", (byte)0, 0x80000c, "1", "1", "1", (byte)0, 0x41, 0x12, (byte)0, (byte)0, (byte)24);
            DataTable cords = server.Tables.Add("patchcord");
            foreach (string c in new[] { "scanner_pp_port_num", "panel_pp_port_num", "scanner_cc_port_num", "panel_cc_port_num", "is_connected", "is_designed" })
            {
                cords.Columns.Add(c, typeof(object));
            }
            cords.Rows.Add((byte)0, (byte)2, (byte)0, (byte)4, "1", "0");

            Assert.True(db.ResetScannerFromServer(server));

            // p2p_scan is set for an enabled copper G2 CC panel; hw_type reads the server's column 9.
            Assert.Equal(new[] { new object[] { 1, 0, 0x80000c, 1, 1, 0, 24 } },
                Rows(db, "SELECT type, scanner_port_num, panel_id, is_connected, p2p_scan, hw_type, panel_num_of_ports FROM scanner_port"));
            Assert.Equal(new[] { new object[] { 0, 2, 0, 4, 1, 0 } },
                Rows(db, "SELECT scanner_pp_port_num, panel_pp_port_num, scanner_cc_port_num, panel_cc_port_num, is_connected, is_designed FROM patchcord"));
        }

        [Fact]
        public void ResetFromServerWithAnUnknownTableRollsBack()
        {
            Database db = NewDatabase();
            DataSet server = new DataSet();
            // A valid table comes first, so its row is written before the unknown table fails.
            DataTable ports = server.Tables.Add("scanner_port_scan");
            ports.Columns.Add("type", typeof(object));
            ports.Columns.Add("scanner_port_num", typeof(object));
            ports.Rows.Add("1", (byte)2);
            server.Tables.Add("bogus").Columns.Add("x", typeof(object));
            server.Tables["bogus"].Rows.Add(1);

            Assert.False(db.ResetScannerFromServer(server));
            // The table starts empty after CreateNew, so an empty result shows the row from the
            // valid table was rolled back.
            Assert.Empty(Rows(db, "SELECT type, scanner_port_num FROM scanner_port_scan"));
        }

        [Fact]
        public void ResetFromServerDropsTheCordsOfAnUnattachedCrossConnectPanel()
        {
            Database db = NewDatabase();
            // The server sends every table, with the columns in the order of the scanner's.
            DataSet server = new DataSet();
            // Each string is a table name followed by its columns, split on spaces.
            foreach (string table in new[] { "scanner_port type scanner_port_num panel_id is_enabled is_attached is_connected connect_type hardware firmware hw_type box_type panel_num_of_ports",
                "patchcord scanner_pp_port_num panel_pp_port_num scanner_cc_port_num panel_cc_port_num is_connected is_designed",
                "outlet type scanner_port_num panel_port_num outlet_status is_enabled poe", "port_connector type scanner_port_num panel_port_num is_enabled is_connected" })
            {
                string[] names = table.Split(' ');
                DataTable t = server.Tables.Add(names[0]);
                for (int i = 1; i < names.Length; i++)
                {
                    t.Columns.Add(names[i], typeof(object));
                }
            }
            // The fifth value, is_attached, is "0" on a CrossConnect panel. The cord on its port 4
            // is what gets dropped.
            server.Tables["scanner_port"].Rows.Add("1", (byte)0, 7, "1", "0", "1", (byte)ConnectType.CrossConnect, 0x41, 0x12, (byte)0, (byte)0, (byte)24);
            server.Tables["patchcord"].Rows.Add((byte)0, (byte)2, (byte)0, (byte)4, "1", "0");

            Assert.True(db.ResetScannerFromServer(server));
            Assert.Empty(Rows(db, "SELECT scanner_pp_port_num FROM patchcord"));
        }

        [Fact]
        public void AcksAndReportsAreArchivedAndReadBack()
        {
            Database db = NewDatabase();
            Assert.True(db.ArchiveCommandAck("cmd-1", Status.Succeeded));
            Assert.True(db.ArchiveCommandAck("cmd-2", Status.Invalid));
            // Removes only cmd-1; cmd-2 stays archived.
            Assert.True(db.RemoveCommandAck("cmd-1"));
            Assert.Equal(new[] { new KeyValuePair<string, Status>("cmd-2", Status.Invalid) }, db.GetArchivedCommandAcks());

            LedScannerPortReport old = new LedScannerPortReport(CC, 1, true);
            // Forty minutes back, past the 30-minute limit, so the next archive call drops it.
            old.m_time = DateTime.Now.AddMinutes(-40);
            Assert.True(db.ArchiveScannerReport(old));
            Assert.True(db.ArchiveScannerReport(new LedScannerPortReport(PP, 3, false)));

            // Archiving drops the reports older than 30 minutes.
            List<ScannerReport> reports = db.GetArchivedScannerReports();
            Assert.Single(reports);
            Assert.IsType<LedScannerPortReport>(reports[0]);
            Assert.Equal(PP, ((LedScannerPortReport)reports[0]).m_type);
        }

        [Theory]
        [InlineData(1, 9, 1)]
        [InlineData(2, 3, 15)]
        public void OlderLayoutIsUpgraded(int major, int minor, int build)
        {
            Database db = new Database();
            // Splitting on ';' gives one entry per statement of the shipped script, so no
            // statement may contain a semicolon. Entry 0 is scanner_port.
            string[] current = File.ReadAllText(Path.Combine(TestHost.InstallDir, "CreateDB.sql")).Split(';');
            // The 1.6.163 layout: scanner_port with the poe and false_scan columns, and no report archive.
            current[0] = "CREATE TABLE scanner_port (type bit NOT NULL, scanner_port_num tinyint NOT NULL, panel_id int NOT NULL DEFAULT 0, is_enabled bit NOT NULL DEFAULT 0, is_attached bit NOT NULL DEFAULT 0, is_connected bit NOT NULL DEFAULT 0, connect_type tinyint NOT NULL DEFAULT 0, hardware int NOT NULL DEFAULT 0, firmware int NOT NULL DEFAULT 0, poe tinyint NOT NULL DEFAULT 0, false_scan bit NOT NULL DEFAULT 0, PRIMARY KEY (type, scanner_port_num))";
            // Emptying entry 9 leaves the report archive out of the old layout.
            current[9] = "";
            Assert.True(CreateWithScript(db, string.Join(";", current)));
            // The two rows differ in type, hardware and poe, and the upgrade gives them different
            // p2p_scan and hw_type. Both get 24 ports.
            Assert.True(db.ExecuteNonQueryTransaction("INSERT INTO scanner_port (type, scanner_port_num, panel_id, is_enabled, hardware, firmware, poe) VALUES (1, 0, 7, 1, 65, 18, 1)", out int rows));
            Assert.True(db.ExecuteNonQueryTransaction("INSERT INTO scanner_port (type, scanner_port_num, panel_id, is_enabled, hardware, firmware) VALUES (0, 1, 8, 1, 33, 18)", out rows));

            List<ScannerReport> reports;
            // From 1.6.163 to each target of the theory.
            Assert.True(db.ConvertDatabase(GeneralParams.GenerateVersionNumber(1, 6, 163), GeneralParams.GenerateVersionNumber(major, minor, build), null, out reports));

            Assert.Equal(new[] { new object[] { 1, 0, 7, 1, 0, 24 }, new object[] { 0, 1, 8, 0, 1, 24 } },
                Rows(db, "SELECT type, scanner_port_num, panel_id, p2p_scan, hw_type, panel_num_of_ports FROM scanner_port"));
            // These writes need tables of the upgraded layout. The report archive was not in the
            // old script.
            Assert.True(db.ArchiveScannerReport(new LedScannerPortReport(PP, 1, true)));
            Assert.True(db.AddSwitchPortConnection(CC, 0, 1, 2, false));
        }

        [Fact]
        public void A1_9DatabaseNeedsNoUpgradeFor2_3()
        {
            // A 1.9.x database already has the columns that 2.3 adds.
            Database db = NewDatabase();
            List<ScannerReport> reports;
            Assert.True(db.ConvertDatabase(GeneralParams.GenerateVersionNumber(1, 9, 5), GeneralParams.GenerateVersionNumber(2, 3, 15), null, out reports));
        }

        [Fact]
        public void TransactionRules()
        {
            Database db = NewDatabase();
            Assert.True(db.BeginTransaction());
            // Nesting is refused while one is open.
            Assert.False(db.BeginTransaction());
            // A single-statement write is refused while a transaction is open.
            Assert.False(db.ArchiveCommandAck("cmd", Status.Received));
            Assert.True(db.Rollback());
            // Nothing is open after the rollback, so there is nothing to commit.
            Assert.False(db.Commit());
            Assert.True(db.ArchiveCommandAck("cmd", Status.Received));

            // A failing statement in the creation script rolls back the statements before it.
            Assert.False(CreateWithScript(db, "CREATE TABLE first (a int); CREATE TABLE broken (;"));
            // ExecuteQuery gives null for a table that does not exist.
            Assert.Null(db.ExecuteQuery("SELECT a FROM first"));
        }
    }
}
