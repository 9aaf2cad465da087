using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Scanner.Tests
{
    /// <summary>
    /// One scanner in ResumeLastState on PP1, PP2 and CC1, with PP1 and CC1 attached and activated
    /// through the server stand-in, as a management server would set it up.
    /// </summary>
    public sealed class CommandHost : IDisposable
    {
        /// <summary>
        /// PP2 is added to the shared panel list so that PP2 commands find a panel. The same list
        /// goes to both the device and the install, so the two agree.
        /// </summary>
        public const string Panels = StartModeTests.Panels + "panel PP2 hw=0x41 sw=0x12\n";
        public readonly ScannerHost Host;
        int next;

        public CommandHost()
        {
            Host = new ScannerHost("ResumeLastState", Panels, null, StartModeTests.Install(Panels));
            CommandHostSteps.AttachAndActivate(Host);
        }

        /// <summary>
        /// Port numbers in command fields are one-based, and the database stores them zero-based.
        /// Port("PP", 2) is found at type=0, scanner_port_num=1.
        /// </summary>
        public static string Port(string side, int number)
        {
            return "<m_scannerPortType>" + side + "</m_scannerPortType><m_number>" + number + "</m_number>";
        }

        /// <summary>
        /// Both numbers are one-based. PanelPort("PP", 1, 10) lands in the database as scanner port
        /// 0, panel port 9.
        /// </summary>
        public static string PanelPort(string side, int panel, int port)
        {
            return "<m_scannerPortType>" + side + "</m_scannerPortType><m_scannerPortNum>" + panel + "</m_scannerPortNum><m_panelPortNum>" + port + "</m_panelPortNum>";
        }

        /// <summary>
        /// Cord(1, 3, 1, 5) is stored as panel_pp_port_num=2 and panel_cc_port_num=4, each end one
        /// lower.
        /// </summary>
        public static string Cord(int pp, int ppPort, int cc, int ccPort)
        {
            return "<m_scannerPpPort>" + pp + "</m_scannerPpPort><m_panelPpPort>" + ppPort + "</m_panelPpPort><m_scannerCcPort>" + cc + "</m_scannerCcPort><m_panelCcPort>" + ccPort + "</m_panelCcPort>";
        }

        /// <summary>The activation's ports table: every port scanned for outlets and port use, no PoE.</summary>
        public static string PortsTable(int ports)
        {
            string rows = "";
            // port_num runs from 1 and rowOrder from 0. PortsTable(2) gives rows for ports 1 and 2
            // at rowOrder 0 and 1, which makes two enabled outlets.
            for (int i = 1; i <= ports; i++)
            {
                rows += "<ports diffgr:id=\"ports" + i + "\" msdata:rowOrder=\"" + (i - 1) + "\"><port_num>" + i + "</port_num><outlet_scan>true</outlet_scan><port_use>true</port_use><poe_type>0</poe_type></ports>";
            }
            // The table goes out as a DataSet diffgram with its inline schema, so the element and
            // namespace names must match the schema.
            return "<m_portsTable><xs:schema id=\"NewDataSet\" xmlns=\"\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" xmlns:msdata=\"urn:schemas-microsoft-com:xml-msdata\"><xs:element name=\"NewDataSet\" msdata:IsDataSet=\"true\" msdata:MainDataTable=\"ports\" msdata:UseCurrentLocale=\"true\"><xs:complexType><xs:choice minOccurs=\"0\" maxOccurs=\"unbounded\"><xs:element name=\"ports\"><xs:complexType><xs:sequence><xs:element name=\"port_num\" type=\"xs:int\" minOccurs=\"0\"/><xs:element name=\"outlet_scan\" type=\"xs:boolean\" minOccurs=\"0\"/><xs:element name=\"port_use\" type=\"xs:boolean\" minOccurs=\"0\"/><xs:element name=\"poe_type\" type=\"xs:int\" minOccurs=\"0\"/></xs:sequence></xs:complexType></xs:element></xs:choice></xs:complexType></xs:element></xs:schema>"
                + "<diffgr:diffgram xmlns:msdata=\"urn:schemas-microsoft-com:xml-msdata\" xmlns:diffgr=\"urn:schemas-microsoft-com:xml-diffgram-v1\"><NewDataSet xmlns=\"\">" + rows + "</NewDataSet></diffgr:diffgram></m_portsTable>";
        }

        /// <summary>Queues a command and waits for its final acknowledgement.</summary>
        public string Run(string type, string fields)
        {
            // Each call gets a fresh id, c1, c2 and so on. A repeated command id is executed only
            // once (see ACommandIdIsRunOnce), so reusing an id would leave the command unrun.
            return CommandHostSteps.Run(Host, "c" + (++next), type, fields);
        }

        public string Db(string sql)
        {
            // The file lives in the shared install directory, so this reads the database of the
            // scanner this fixture started.
            return Sqlite.Query(Path.Combine(ScannerHost.Install, "ScannerDB.sdf"), sql);
        }

        public void Dispose()
        {
            Host.Dispose();
        }
    }

    /// <summary>Each server command from the server stand-in's queue to its Execute, the database and the ack.</summary>
    public class CommandTests : IClassFixture<CommandHost>
    {
        /// <summary>
        /// All tests in this class share one scanner and one database, so each test works on ports
        /// no other test touches.
        /// </summary>
        readonly CommandHost s;

        public CommandTests(CommandHost host)
        {
            s = host;
        }

        [Fact]
        public void ScannerPortAttach()
        {
            Assert.Equal("Succeeded", s.Run("ScannerPortAttachCommand", CommandHost.Port("PP", 2) + "<m_isAttached>true</m_isAttached><m_connectType>CrossConnect</m_connectType><m_numOfPortsInPanel>24</m_numOfPortsInPanel>"));
            // PP is type 0 in the database, and the command's port 2 is row 1.
            Assert.Equal("1|262156\n", s.Db("SELECT is_attached, panel_id FROM scanner_port WHERE type=0 AND scanner_port_num=1"));
        }

        [Fact]
        public void ScannerPortActivate()
        {
            Assert.Equal("Succeeded", s.Run("ScannerPortActivateCommand", CommandHost.Port("PP", 2) + "<m_isActive>true</m_isActive>" + CommandHost.PortsTable(2)));
            Assert.Equal("1\n", s.Db("SELECT is_enabled FROM scanner_port WHERE type=0 AND scanner_port_num=1"));
            // Two rows in the ports table give two enabled outlets.
            Assert.Equal("2\n", s.Db("SELECT count(*) FROM outlet WHERE type=0 AND scanner_port_num=1 AND is_enabled=1"));
        }

        [Fact]
        public void ScannerPortScanOnAnEmptyScannerPort()
        {
            // CC3 has no panel, yet a scan command on it succeeds. Contrast this with the attach
            // in CommandForAMissingPanelIsInvalid.
            Assert.Equal("Succeeded", s.Run("ScannerPortScanCommand", CommandHost.Port("CC", 3) + "<m_isEnabled>true</m_isEnabled>"));
            Assert.Contains("WO CC3", s.Host.DeviceLog);
            Assert.Equal("1|2\n", s.Db("SELECT * FROM scanner_port_scan"));
            Assert.Equal("Succeeded", s.Run("ScannerPortScanCommand", CommandHost.Port("CC", 3) + "<m_isEnabled>false</m_isEnabled>"));
            // Turning the scan off removes the row, so an empty result means the disable was
            // applied.
            Assert.Equal("", s.Db("SELECT * FROM scanner_port_scan"));
        }

        [Fact]
        public void PanelScanAndPatchCordScan()
        {
            Assert.Equal("Succeeded", s.Run("PanelScanCommand", ""));
            Assert.Equal("Succeeded", s.Run("PatchCordScanCommand", ""));
            s.Host.WaitFor(() => s.Host.Server("requests.log").Contains("state=PanelScan"), "the panel scan state at the server");
        }

        [Fact]
        public void PanelLed()
        {
            Assert.Equal("Succeeded", s.Run("PanelLedCommand", CommandHost.Port("CC", 1) + "<m_ledState>true</m_ledState>"));
            Assert.Contains("PANEL-LED CC1 on", s.Host.DeviceLog);
        }

        [Fact]
        public void SetScannerPortLed()
        {
            Assert.Equal("Succeeded", s.Run("SetScannerPortLedCommand", CommandHost.Port("PP", 4) + "<m_ledState>true</m_ledState>"));
            Assert.Contains("WO PP4", s.Host.DeviceLog);
        }

        [Fact]
        public void SetPortLed()
        {
            Assert.Equal("Succeeded", s.Run("SetPortLedCommand", CommandHost.PanelPort("PP", 1, 10) + "<m_ledState>true</m_ledState>"));
            Assert.Contains("LED PP1:10 on", s.Host.DeviceLog);
            Assert.Equal("0|0|9\n", s.Db("SELECT * FROM panel_port_led"));
        }

        [Fact]
        public void PoeModeAndPortPoeMode()
        {
            Assert.Equal("Succeeded", s.Run("PoeModeCommand", CommandHost.Port("CC", 1) + "<m_mode>TypeA</m_mode>"));
            // All 24 outlets of CC1, scanner port 0, are switched to PoE.
            Assert.Equal("24|1\n", s.Db("SELECT count(*), min(poe) FROM outlet WHERE type=1 AND scanner_port_num=0 AND poe=1"));
            // A panel in one PoE type takes no port of the other type, and a port may leave PoE.
            Assert.Equal("Failed", s.Run("PortPoeModeCommand", CommandHost.PanelPort("CC", 1, 2) + "<m_mode>TypeB</m_mode>"));
            Assert.Equal("Succeeded", s.Run("PortPoeModeCommand", CommandHost.PanelPort("CC", 1, 2) + "<m_mode>Default</m_mode>"));
            // Panel port 2 is row 1.
            Assert.Equal("0\n", s.Db("SELECT poe FROM outlet WHERE type=1 AND scanner_port_num=0 AND panel_port_num=1"));
        }

        [Fact]
        public void EnableOutlet()
        {
            Assert.Equal("Succeeded", s.Run("EnableOutletCommand", CommandHost.PanelPort("PP", 1, 6) + "<m_isEnabled>false</m_isEnabled>"));
            // Panel port 6 is row 5.
            Assert.Equal("0\n", s.Db("SELECT is_enabled FROM outlet WHERE type=0 AND scanner_port_num=0 AND panel_port_num=5"));
        }

        [Fact]
        public void EnablePatchcordAndEnablePort()
        {
            Assert.Equal("Succeeded", s.Run("EnablePatchcordCommand", CommandHost.PanelPort("PP", 1, 4) + "<m_isEnabled>false</m_isEnabled>"));
            Assert.Equal("0\n", s.Db("SELECT is_enabled FROM patchcord_port WHERE type=0 AND scanner_port_num=0 AND panel_port_num=3"));
            Assert.Equal("Succeeded", s.Run("EnablePortCommand", CommandHost.PanelPort("PP", 1, 4) + "<m_isEnabled>false</m_isEnabled>"));
            Assert.Equal("0\n", s.Db("SELECT is_enabled FROM port_connector WHERE type=0 AND scanner_port_num=0 AND panel_port_num=3"));
        }

        [Fact]
        public void DesignPatchCord()
        {
            Assert.Equal("Succeeded", s.Run("DesignPatchCordCommand", CommandHost.Cord(1, 3, 1, 5) + "<m_isDesigned>true</m_isDesigned>"));
            Assert.Equal("1\n", s.Db("SELECT is_designed FROM patchcord WHERE panel_pp_port_num=2 AND panel_cc_port_num=4"));
        }

        [Fact]
        public void PatchCordWorkOrderAndItsRemoval()
        {
            Assert.Equal("Succeeded", s.Run("PatchCordWorkOrderCommand", CommandHost.Cord(1, 7, 1, 9) + "<m_isConnect>true</m_isConnect><m_id>55</m_id><m_isFullDisconnect>false</m_isFullDisconnect>"));
            // The row keeps the cord's ends zero-based: 1, 7, 1, 9 become 0, 6, 0, 8. Then come
            // the connect flag, the id 55 and the full-disconnect flag.
            Assert.Equal("0|6|0|8|1|55|0\n", s.Db("SELECT * FROM patchcord_workorder"));
            Assert.Contains("LED PP1:7 on", s.Host.DeviceLog);
            Assert.Equal("Succeeded", s.Run("RemovePatchCordWorkOrderCommand", "<m_id>55</m_id>"));
            Assert.Equal("", s.Db("SELECT * FROM patchcord_workorder"));
        }

        [Fact]
        public void RescanOutlet()
        {
            // reports.log keeps growing through the whole class, so the test counts reports before
            // the command and waits for the count to rise.
            int before = Regex.Matches(s.Host.Server("reports.log"), "OutletReport").Count;
            Assert.Equal("Succeeded", s.Run("RescanOutletCommand", CommandHost.PanelPort("PP", 1, 3)));
            // The outlet starts over from Open and the scan finds the device and switch again.
            s.Host.WaitFor(() => Regex.Matches(s.Host.Server("reports.log"), "OutletReport").Count > before, "the outlet to be reported again");
            s.Host.WaitFor(() => s.Db("SELECT outlet_status FROM outlet WHERE type=0 AND scanner_port_num=0 AND panel_port_num=2") == "3\n", "the outlet status");
        }

        [Fact]
        public void RescanPanelAndScannerPatchCords()
        {
            foreach (string command in new[] { "RescanPanelPatchCordsCommand", "RescanScannerPatchCordsCommand" })
            {
                // The count is taken inside the loop, so the second command must bring its own new
                // report.
                int before = Regex.Matches(s.Host.Server("reports.log"), "ScannerReport PatchcordReport").Count;
                Assert.Equal("Succeeded", s.Run(command, CommandHost.Port("PP", 1)));
                // The cords are forgotten and the next scan finds the one still plugged in.
                s.Host.WaitFor(() => Regex.Matches(s.Host.Server("reports.log"), "ScannerReport PatchcordReport").Count > before, "the cord to be found again");
            }
        }

        [Fact]
        public void GetScannerConnectType()
        {
            Assert.Equal("Succeeded", s.Run("GetScannerConnectTypeCommand", ""));
            s.Host.WaitFor(() => s.Host.Server("reports.log").Contains("ScannerReport ScannerConnectTypeReport"), "the connect type report");
        }

        [Fact]
        public void CommandForAMissingPanelIsInvalid()
        {
            // CC4 has no panel, so the attach is refused as Invalid rather than Failed.
            Assert.Equal("Invalid", s.Run("ScannerPortAttachCommand", CommandHost.Port("CC", 4) + "<m_isAttached>true</m_isAttached><m_connectType>CrossConnect</m_connectType><m_numOfPortsInPanel>24</m_numOfPortsInPanel>"));
        }

        [Fact]
        public void ACommandIdIsRunOnce()
        {
            // Queue ids differ, but the command id is the same. Only the first command, for port
            // 20, may reach the device.
            s.Host.Queue("d1", "<ScannerCommand xsi:type=\"SetPortLedCommand\"><m_commandID>dup</m_commandID>" + CommandHost.PanelPort("PP", 1, 20) + "<m_ledState>true</m_ledState></ScannerCommand>");
            s.Host.Queue("d2", "<ScannerCommand xsi:type=\"SetPortLedCommand\"><m_commandID>dup</m_commandID>" + CommandHost.PanelPort("PP", 1, 21) + "<m_ledState>true</m_ledState></ScannerCommand>");
            s.Host.WaitFor(() => s.Host.Server("acks.log").Contains("dup Succeeded"), "the ack");
            Assert.Contains("LED PP1:20 on", s.Host.DeviceLog);
            Assert.DoesNotContain("LED PP1:21 on", s.Host.DeviceLog);
        }
    }
}
