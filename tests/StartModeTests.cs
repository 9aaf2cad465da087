using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Scanner.Tests
{
    /// <summary>The five start modes, each from Main through the host start script on a panel file.</summary>
    public class StartModeTests
    {
        /// <summary>
        /// The scanner line supplies the versions the server sees. One panel each on PP1 and CC1, a
        /// cord PP1:3 to CC1:5, and an outlet on PP1:3.
        /// </summary>
        public const string Panels = "scanner sw=0x21 hw=0x31\npanel PP1 hw=0x41 sw=0x12\npanel CC1 hw=0x41 sw=0x12\ncord PP1:3 CC1:5\noutlet PP1:3 devsw\n";

        static string Db(string sql)
        {
            return Sqlite.Query(Path.Combine(ScannerHost.Install, "ScannerDB.sdf"), sql);
        }

        /// <summary>A NewInstallation run to its Typical state, leaving a database for the modes that resume.</summary>
        public static string Install(string panels = Panels)
        {
            using (ScannerHost host = new ScannerHost("NewInstallation", panels))
            {
                // Returns the state directory only after the mode in the config has switched to
                // ResumeLastState. Resuming hosts then find a finished database.
                host.WaitFor(() => host.Config.Contains("value=\"ResumeLastState\""), "the server to take the scanner image");
                return host.State;
            }
        }

        [Fact]
        public void NewInstallationFindsPanelsWritesIdsAndScans()
        {
            using (ScannerHost host = new ScannerHost("NewInstallation", Panels))
            {
                host.WaitFor(() => host.Config.Contains("value=\"ResumeLastState\""), "the server to take the scanner image");
                Assert.Contains("ID PP1 0x00000c", host.DeviceLog);
                // The CC id differs from the PP id only in its top bit: 0x80000c = 8388608 + 12 =
                // 8388620.
                Assert.Contains("ID CC1 0x80000c", host.DeviceLog);
                host.WaitFor(() => host.DeviceLog.Contains("LCD3 PP:1--- CC:1---"), "the panel map");
                Assert.Equal("0|12\n1|8388620\n", Db("SELECT type, panel_id FROM scanner_port ORDER BY type"));
                // Cord PP1:3 to CC1:5 is stored with zero-based ports 2 and 4.
                Assert.Equal("0|2|0|4|1|0\n", Db("SELECT * FROM patchcord"));
                Assert.Equal("3\n", Db("SELECT outlet_status FROM outlet WHERE type=0 AND panel_port_num=2"));
                Assert.Equal("0|2\n1|4\n", Db("SELECT type, panel_port_num FROM port_connector WHERE is_connected=1 ORDER BY type"));
                host.WaitFor(() => host.Server("reports.log").Contains("MultiScannerReport ScannerPortReport"), "the panel reports");
            }
        }

        [Fact]
        public void QuickNewInstallationFindsPanelsOnly()
        {
            using (ScannerHost host = new ScannerHost("QuickNewInstallation", Panels))
            {
                host.WaitFor(() => host.Config.Contains("value=\"ResumeLastState\""), "the server to take the scanner image");
                Assert.Equal("0|12\n1|8388620\n", Db("SELECT type, panel_id FROM scanner_port ORDER BY type"));
                // A quick install records panels but finds no cords.
                Assert.Equal("", Db("SELECT * FROM patchcord"));
            }
        }

        [Fact]
        public void ResumeLastStateReloadsTheDatabase()
        {
            string device = Install();
            using (ScannerHost host = new ScannerHost("ResumeLastState", Panels, null, device))
            {
                // A command for a panel acks Invalid unless the panel was loaded from the database.
                host.Queue("1", "<ScannerCommand xsi:type=\"PanelLedCommand\"><m_commandID>led</m_commandID><m_scannerPortType>CC</m_scannerPortType><m_number>1</m_number><m_ledState>true</m_ledState></ScannerCommand>");
                host.WaitFor(() => host.Server("acks.log").Contains("led Succeeded"), "the command's ack");
                Assert.Contains("START-UP: Resume last saved state", host.Log);
                Assert.Contains("PANEL-LED CC1 on", host.DeviceLog);
                // Resuming reuses the stored ids and writes none to the panels.
                Assert.DoesNotContain("ID CC1", host.DeviceLog);
                host.WaitFor(() => host.DeviceLog.Contains("LCD4 SC12 3.1 2.3.15"), "the steady line: id, hardware and software versions");
            }
        }

        [Fact]
        public void ResumeLastStateUpgradesTheDatabaseOfAnOlderVersion()
        {
            // The database of version 2.2.10 lacks the columns that 2.3 added to scanner_port.
            string old = "/Mounted Volume/Scanner_2_2_10";
            Directory.CreateDirectory(old);
            // Clears a file left by an earlier run, so the old schema below is built from scratch.
            File.Delete(Path.Combine(old, "ScannerDB.sdf"));
            // Empty pieces after the last ";" are skipped below.
            string[] script = File.ReadAllText(Path.Combine(TestHost.RepoDir, "Scanner", "install", "CreateDB.sql")).Split(';');
            // script[0] must be the scanner_port table, and the text must match CreateDB.sql
            // exactly. Otherwise the table keeps the new columns and no upgrade is exercised.
            script[0] = script[0].Replace(", hw_type tinyint NOT NULL DEFAULT 0, box_type tinyint NOT NULL DEFAULT 0, panel_num_of_ports tinyint NOT NULL DEFAULT 24, is_LCD_supported bit NOT NULL DEFAULT 0", ", box_type tinyint NOT NULL DEFAULT 0");
            foreach (string sql in script)
            {
                if (sql.Trim().Length > 0)
                {
                    Sqlite.Query(Path.Combine(old, "ScannerDB.sdf"), sql);
                }
            }
            // hardware 33 and firmware 18 are the panel file's hw=0x21 and sw=0x12.
            Sqlite.Query(Path.Combine(old, "ScannerDB.sdf"), "INSERT INTO scanner_port (type, scanner_port_num, panel_id, hardware, firmware) VALUES (0, 0, 12, 33, 18)");

            using (ScannerHost host = new ScannerHost("ResumeLastState", "panel PP1 hw=0x21 sw=0x12 id=12\n", h =>
            {
                string key = Path.Combine(h.State, "registry", "LocalMachine", "software", "zenmezo");
                Directory.CreateDirectory(key);
                // The registry value gives the old install path in backslash form, pointing at the
                // directory built above.
                File.WriteAllText(Path.Combine(key, "values.xml"), "<values>\n<value name=\"PrevInstallPath\"\ntype=\"string\">\\Mounted Volume\\Scanner_2_2_10</value>\n</values>\n");
            }))
            {
                host.WaitFor(() => host.Log.Contains("Converting DB to version 2.3.x"), "the upgrade");
                host.WaitFor(() => !File.ReadAllText(Path.Combine(host.State, "registry", "LocalMachine", "software", "zenmezo", "values.xml")).Contains("PrevInstallPath"), "the old path to be forgotten");
                // The fiber panel's hardware type is set by the upgrade, and the new columns take their defaults.
                Assert.Equal("0|12|1|24\n", Db("SELECT type, panel_id, hw_type, panel_num_of_ports FROM scanner_port"));
            }
        }

        [Fact]
        public void ResumeFromServerRebuildsTheDatabaseFromTheServer()
        {
            // The server's reset.xml is copied into the stub server's directory before the scanner
            // starts.
            string reset = File.ReadAllText(Path.Combine(TestHost.RepoDir, "tests", "reset.xml"));
            // The server's row: panel 1234 on PP1, attached, hardware and firmware 0x40.
            using (ScannerHost host = new ScannerHost("ResumeFromServer", "panel PP1 hw=0x40 sw=0x40 id=1234\n", h => File.WriteAllText(Path.Combine(h.State, "server", "reset.xml"), reset)))
            {
                host.WaitFor(() => host.Config.Contains("value=\"ResumeLastState\""), "the reset to finish");
                // An attached panel gets the id the scanner generates for its port, written to the panel.
                Assert.Equal("0|12|1\n", Db("SELECT type, panel_id, is_attached FROM scanner_port"));
                // The server's id 1234 is replaced by 12, written as 0x00000c.
                Assert.Contains("ID PP1 0x00000c", host.DeviceLog);
                Assert.Contains("ResetScannerFromServer", host.Server("requests.log"));
            }
        }

        [Fact]
        public void FactoryModeStartsWithoutScanning()
        {
            using (ScannerHost host = new ScannerHost("Factory", Panels))
            {
                host.WaitFor(() => host.DeviceLog.Contains("LCD4 FACTORY"), "the factory line");
                Assert.Contains("WO PP off", host.DeviceLog);
                Assert.Contains("START-UP: Factory", host.Log);
                // Factory mode writes no panel ids.
                Assert.DoesNotContain("ID PP1", host.DeviceLog);
            }
        }

        [Fact]
        public void NewInstallationStopsWithoutADataSource()
        {
            // This file sits in the shared install directory, so the finally block removes it for
            // the tests that follow.
            string conf = Path.Combine(ScannerHost.Install, "CONF.XML");
            try
            {
                using (ScannerHost host = new ScannerHost("NewInstallation", Panels, h =>
                {
                    Directory.CreateDirectory(ScannerHost.Install);
                    // The regex removes every whole line that mentions DATABASE_DATA_SOURCE.
                    File.WriteAllText(conf, Regex.Replace(File.ReadAllText(Path.Combine(TestHost.RepoDir, "Scanner", "install", "CONF.XML")), ".*DATABASE_DATA_SOURCE.*\n", ""));
                }))
                {
                    host.WaitFor(() => host.Log.Contains("Missing datasource in config file, key=DATABASE_DATA_SOURCE"), "the missing data source");
                    Assert.DoesNotContain("START-UP", host.Log);
                    // The consoles still run.
                    host.WaitFor(() => RemoteConsole.LogIn() > 0, "the remote console");
                }
            }
            finally
            {
                File.Delete(conf);
            }
        }

        [Fact]
        public void UnknownStartModeRunsOnlyTheConsoles()
        {
            // "Nothing" matches none of the five start modes.
            using (ScannerHost host = new ScannerHost("Nothing", Panels))
            {
                host.WaitFor(() => RemoteConsole.LogIn() > 0, "the remote console");
                Assert.DoesNotContain("START-UP", host.Log);
            }
        }
    }
}
