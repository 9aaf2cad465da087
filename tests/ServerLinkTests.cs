using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Scanner.Tests
{
    /// <summary>The link to the management server, and the commands that restart or rearrange the scanner.</summary>
    public class ServerLinkTests
    {
        static string Db(string sql)
        {
            return Sqlite.Query(Path.Combine(ScannerHost.Install, "ScannerDB.sdf"), sql);
        }

        [Fact]
        public void KeepAliveMacClockAndResend()
        {
            using (ScannerHost host = new ScannerHost("ResumeLastState", StartModeTests.Panels, null, StartModeTests.Install()))
            {
                // More than four lines plus a ResendCommands call means the link has made several
                // passes.
                host.WaitFor(() => host.Server("requests.log").Split('\n').Length > 4 && host.Server("requests.log").Contains("ResendCommands"), "the first passes of the link");
                string calls = host.Server("requests.log");
                // fwversion and hwversion are the scanner line's sw=0x21 and hw=0x31 in decimal:
                // 33 and 49.
                Assert.Contains("UpdateScannerState scannerID=12 state=Typical fwversion=33 hwversion=49 swversion=131855", calls);
                Assert.Matches("SendScannerMac scannerID=12 MAC=([0-9A-F]{2}:){5}[0-9A-F]{2}", calls);
                Assert.Contains("GetServerTime", calls);
                Assert.Contains("TIMEZONE bias=0", host.DeviceLog);
                Assert.Contains("CLOCK ", host.DeviceLog);
            }
        }

        [Fact]
        public void ReportsAreArchivedWhileTheServerIsDownAndResentAfter()
        {
            string device = StartModeTests.Install();
            using (ScannerHost host = new ScannerHost("ResumeLastState", StartModeTests.Panels, null, device))
            {
                CommandHostSteps.AttachAndActivate(host);
                // The -f match includes this host's state directory, so only this host's stub
                // server is stopped.
                Process.Start("pkill", "-f \"server.py 8080 " + host.State + "/server\"").WaitForExit();

                // A cord plugged in while the server is down is reported, and the report kept.
                host.Panels(StartModeTests.Panels + "cord PP1:8 CC1:8\n");
                host.WaitFor(() => host.Log.Contains("Scanner has no communication with the server"), "the link to go down");
                // The report type may carry a suffix, hence the prefix match.
                host.WaitFor(() => Db("SELECT count(*) FROM scanner_report_archive WHERE type LIKE 'Scanner.WebService.PatchcordReport%'") != "0\n", "the report to be archived");

                // The stub is restarted on the same port and directory the scanner was using.
                using (Process server = Process.Start("python3", "\"" + Path.Combine(TestHost.RepoDir, "stubs", "server", "server.py") + "\" 8080 \"" + host.State + "/server\""))
                {
                    host.WaitFor(() => host.Server("reports.log").Contains("<m_panelPpPort>8</m_panelPpPort>"), "the archived report to be resent");
                    host.WaitFor(() => Db("SELECT count(*) FROM scanner_report_archive") == "0\n", "the archive to empty");
                    // Disposing the Process does not stop the child, so it is killed before
                    // leaving.
                    server.Kill();
                }
            }
        }

        [Fact]
        public void ThreeRefusedStateUpdatesMakeTheScannerUnauthorized()
        {
            // An empty "refuse" file in the stub server's directory makes it refuse the scanner's
            // state updates.
            using (ScannerHost host = new ScannerHost("Factory", StartModeTests.Panels, h => File.WriteAllText(Path.Combine(h.State, "server", "refuse"), "")))
            {
                host.WaitFor(() => host.Log.Contains("Scanner is not authorized in the server"), "the scanner to see itself refused");
            }
        }

        [Fact]
        public void SetScannerStateSavesTheModeAndRestarts()
        {
            using (ScannerHost host = new ScannerHost("Factory", StartModeTests.Panels))
            {
                host.Queue("1", "<ScannerCommand xsi:type=\"SetScannerStateCommand\"><m_commandID>state</m_commandID><m_state>QuickNewInstallation</m_state></ScannerCommand>");
                host.WaitFor(() => host.DeviceLog.Contains("RESTART"), "the restart");
                // The new mode is saved to the config before the restart.
                Assert.Contains("value=\"QuickNewInstallation\"", host.Config);
                // The host starts the program again, now in the mode the server set.
                host.WaitFor(() => host.DeviceLog.Contains("LCD3 Quick New Install..."), "the program to start again");
            }
        }

        [Fact]
        public void MovePanelFollowsAPanelToAnotherScannerPort()
        {
            // The install leaves PP1 holding this panel. Later, only the same panel on PP2 is
            // offered.
            string device = StartModeTests.Install("panel PP1 hw=0x41 sw=0x12\n");
            using (ScannerHost host = new ScannerHost("ResumeLastState", "panel PP1 hw=0x41 sw=0x12\n", null, device))
            {
                CommandHostSteps.Run(host, "at", "ScannerPortAttachCommand", CommandHost.Port("PP", 1) + "<m_isAttached>true</m_isAttached><m_connectType>CrossConnect</m_connectType><m_numOfPortsInPanel>24</m_numOfPortsInPanel>");
                // The panel is unplugged from PP1 and plugged into PP2, keeping its id.
                host.Panels("panel PP2 hw=0x41 sw=0x12 id=12\n");
                host.WaitFor(() => host.Server("reports.log").Contains("<m_type>PP</m_type><m_number>2</m_number>"), "the panel on PP2 to be found");
                Assert.Equal("Succeeded", CommandHostSteps.Run(host, "mv", "MovePanelCommand", "<m_scannerPortType>PP</m_scannerPortType><m_oldPort>1</m_oldPort><m_newPort>2</m_newPort>"));
                // The moved panel gets the id for its new port: 0x04000c is 262156.
                Assert.Contains("ID PP2 0x04000c", host.DeviceLog);
                // PP2 is stored as scanner_port_num 1.
                Assert.Equal("1|262156|1\n", Db("SELECT scanner_port_num, panel_id, is_attached FROM scanner_port"));
            }
        }
    }

    /// <summary>Commands as a management server sends them: queued, then waited for until their final ack.</summary>
    static class CommandHostSteps
    {
        public static string Run(ScannerHost host, string id, string type, string fields)
        {
            host.Queue(id, "<ScannerCommand xsi:type=\"" + type + "\"><m_commandID>" + id + "</m_commandID>" + fields + "</ScannerCommand>");
            // acks.log holds every ack so far, and "Received" comes before the final status.
            // Skipping it waits for the outcome. Since the log is never cleared, ids must be
            // unique per host. The id goes into the pattern as is.
            Regex ack = new Regex("^" + id + " (?!Received)(\\w+)$", RegexOptions.Multiline);
            host.WaitFor(() => ack.IsMatch(host.Server("acks.log")), "the ack of " + type);
            return ack.Match(host.Server("acks.log")).Groups[1].Value;
        }

        public static void AttachAndActivate(ScannerHost host, int number = 1)
        {
            // PP is done before CC, and each side is attached before it is activated.
            foreach (string side in new[] { "PP", "CC" })
            {
                Assert.Equal("Succeeded", Run(host, "at" + side + number, "ScannerPortAttachCommand", CommandHost.Port(side, number) + "<m_isAttached>true</m_isAttached><m_connectType>CrossConnect</m_connectType><m_numOfPortsInPanel>24</m_numOfPortsInPanel>"));
                // The ports table matches the 24 ports given to the attach command.
                Assert.Equal("Succeeded", Run(host, "ac" + side + number, "ScannerPortActivateCommand", CommandHost.Port(side, number) + "<m_isActive>true</m_isActive>" + CommandHost.PortsTable(24)));
            }
        }
    }
}
