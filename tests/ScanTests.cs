using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Scanner.Tests
{
    /// <summary>
    /// A scanner scanning PP1 and CC1 (copper G2) and PP2 and CC2 (fiber), all attached and
    /// activated, whose panel file the tests
    /// change while it runs; each test starts from the base file.
    /// </summary>
    public sealed class ScanHost : IDisposable
    {
        /// <summary>
        /// Base adds fiber panels PP2 and CC2 (hw 0x21, which reports as 33) to the shared copper
        /// panels, and switch ports CC1:7 and CC1:8 linked to each other. Every test's panel file
        /// starts from this text.
        /// </summary>
        public const string Base = StartModeTests.Panels + "p2p CC1:7 CC1:8\npanel PP2 hw=0x21 sw=0x10\npanel CC2 hw=0x21 sw=0x10\n";
        public readonly ScannerHost Host;

        public ScanHost()
        {
            // The install runs on the same panel text, so the database the resumed scanner loads
            // already holds all four panels.
            Host = new ScannerHost("ResumeLastState", Base, null, StartModeTests.Install(Base));
            // Attaches and activates scanner ports PP1 and CC1. The next line does the same for
            // PP2 and CC2, so cords can land on both the copper and the fiber pair.
            CommandHostSteps.AttachAndActivate(Host);
            CommandHostSteps.AttachAndActivate(Host, 2);
        }

        public void Dispose()
        {
            Host.Dispose();
        }
    }

    /// <summary>The scanning cycle on the simulated panels: what each change of the panel file leads to.</summary>
    public class ScanTests : IClassFixture<ScanHost>
    {
        readonly ScannerHost host;

        /// <summary>
        /// xUnit builds a new ScanTests for each test but shares one ScanHost across them all.
        /// Resetting the panel file here stops one test's cords and outlets from leaking into the
        /// next.
        /// </summary>
        public ScanTests(ScanHost scan)
        {
            host = scan.Host;
            Panels("");
        }

        void Panels(string extra)
        {
            host.Panels(ScanHost.Base + extra);
        }

        /// <summary>
        /// reports.log grows over every test on the shared scanner. Callers therefore compare
        /// counts taken before and after a change, instead of only checking that text is present.
        /// </summary>
        int Count(string pattern)
        {
            return Regex.Matches(host.Server("reports.log"), pattern).Count;
        }

        /// <summary>Waits for a report, given as the tail of its XML, to arrive once more.</summary>
        void WaitForReport(string fields, string what)
        {
            // The fields are matched as literal text. Callers that need alternation or \d call
            // Count with their own pattern.
            int before = Count(Regex.Escape(fields));
            host.WaitFor(() => Count(Regex.Escape(fields)) > before, what);
        }

        static string Db(string sql)
        {
            return Sqlite.Query(Path.Combine(ScannerHost.Install, "ScannerDB.sdf"), sql);
        }

        [Fact]
        public void PanelsOfEachGenerationArePluggedAndRemoved()
        {
            // The hw values are the decimal forms of the panel file's hex: 0x11=17, 0x21=33,
            // 0x71=113, 0x91=145.
            const string added = "<m_isConnected>true</m_isConnected><m_fw>16</m_fw><m_hw>(17|33|113|145)</m_hw>";
            int before = Count(added);
            Panels("panel PP3 hw=0x11 sw=0x10\npanel PP4 hw=0x21 sw=0x10\npanel CC3 hw=0x71 sw=0x10\npanel CC4 hw=0x91 sw=0x10 ports=0x04\n");
            // The map has one character per scanner port, and "-" marks an empty port. Adding
            // PP3/PP4 and CC3/CC4 fills all four positions.
            host.WaitFor(() => host.DeviceLog.Contains("LCD3 PP:1234 CC:1234"), "the panel map with the new panels");
            // Waits for at least four new reports, one for each added panel.
            host.WaitFor(() => Count(added) >= before + 4, "the reports of the new panels");
            string reports = host.Server("reports.log");
            Assert.Matches("<m_type>PP</m_type><m_number>3</m_number><m_id>\\d+</m_id><m_isConnected>true</m_isConnected><m_fw>16</m_fw><m_hw>17</m_hw><m_version>G1Smart</m_version><m_hwType>Copper</m_hwType>", reports);
            Assert.Contains("<m_number>4</m_number><m_id>0</m_id><m_isConnected>true</m_isConnected><m_fw>16</m_fw><m_hw>33</m_hw><m_version>G1Smart</m_version><m_hwType>FiberOptics</m_hwType>", reports);
            Assert.Contains("<m_hw>113</m_hw><m_version>G2Contact</m_version>", reports);
            Assert.Contains("<m_hw>145</m_hw><m_version>G3Contact</m_version><m_hwType>Copper</m_hwType><m_numOfPorts>12</m_numOfPorts>", reports);

            const string removed = "<m_type>PP</m_type><m_number>3</m_number><m_id>\\d+</m_id><m_isConnected>false</m_isConnected>";
            before = Count(removed);
            Panels("");
            // With the extras removed, ports 3 and 4 show "-" again.
            host.WaitFor(() => host.DeviceLog.Contains("LCD3 PP:12-- CC:12--"), "the panel map without them");
            host.WaitFor(() => Count(removed) > before, "the report of PP3's removal");
        }

        [Fact]
        public void APanelReplacedOnItsPortIsDroppedAndFoundAgain()
        {
            // id=0x77 is reported as m_id 119, and the replacing id=0x78 as 120.
            Panels("panel PP3 hw=0x11 sw=0x10 id=0x77\n");
            host.WaitFor(() => host.Server("reports.log").Contains("<m_number>3</m_number><m_id>119</m_id><m_isConnected>true</m_isConnected>"), "the first panel");
            Panels("panel PP3 hw=0x11 sw=0x10 id=0x78\n");
            host.WaitFor(() => host.Server("reports.log").Contains("<m_number>3</m_number><m_id>120</m_id><m_isConnected>true</m_isConnected>"), "the panel that replaced it");
            // This check needs no wait, because the old panel's disconnect is reported no later
            // than the new panel's connect.
            Assert.Contains("<m_number>3</m_number><m_id>119</m_id><m_isConnected>false</m_isConnected>", host.Server("reports.log"));
            Panels("");
            host.WaitFor(() => host.Server("reports.log").Contains("<m_number>3</m_number><m_id>120</m_id><m_isConnected>false</m_isConnected>"), "the panel's removal");
        }

        [Fact]
        public void PatchCordConnectedAndDisconnected()
        {
            Panels("cord PP1:10 CC1:12\n");
            WaitForReport("<m_panelPpPort>10</m_panelPpPort><m_scannerCcPort>1</m_scannerCcPort><m_panelCcPort>12</m_panelCcPort><m_isConnected>true</m_isConnected>", "the cord");
            // Ports are stored zero-based: PP1:10 becomes 9 and CC1:12 becomes 11.
            Assert.Equal("1\n", Db("SELECT is_connected FROM patchcord WHERE panel_pp_port_num=9 AND panel_cc_port_num=11"));
            Panels("");
            WaitForReport("<m_panelPpPort>10</m_panelPpPort><m_scannerCcPort>1</m_scannerCcPort><m_panelCcPort>12</m_panelCcPort><m_isConnected>false</m_isConnected>", "the cord's removal");
            // After removal the row is deleted, not just marked disconnected.
            host.WaitFor(() => Db("SELECT count(*) FROM patchcord WHERE panel_pp_port_num=9") == "0\n", "the cord to leave the database");
        }

        [Fact]
        public void FiberPatchCordIsFoundThroughPortUse()
        {
            Panels("cord PP2:4 CC2:6\n");
            WaitForReport("<m_scannerPpPort>2</m_scannerPpPort><m_panelPpPort>4</m_panelPpPort><m_scannerCcPort>2</m_scannerCcPort><m_panelCcPort>6</m_panelCcPort><m_isConnected>true</m_isConnected>", "the fiber cord");
            // Zero-based rows: scanner port 2 becomes 1, PP2:4 becomes 3 (type 0), and CC2:6
            // becomes 5 (type 1).
            Assert.Equal("0|3\n1|5\n", Db("SELECT type, panel_port_num FROM port_connector WHERE scanner_port_num=1 AND is_connected=1 ORDER BY type"));
            Panels("");
            WaitForReport("<m_scannerPpPort>2</m_scannerPpPort><m_panelPpPort>4</m_panelPpPort><m_scannerCcPort>2</m_scannerCcPort><m_panelCcPort>6</m_panelCcPort><m_isConnected>false</m_isConnected>", "the fiber cord's removal");
        }

        [Fact]
        public void ACordOnAnotherPortLeavesTheWorkOrderOpen()
        {
            // The work order asks for PP1:18 to CC1:19.
            Assert.Equal("Succeeded", CommandHostSteps.Run(host, "wo3", "PatchCordWorkOrderCommand", CommandHost.Cord(1, 18, 1, 19) + "<m_isConnect>true</m_isConnect><m_id>73</m_id><m_isFullDisconnect>false</m_isFullDisconnect>"));
            Panels("cord PP1:18 CC1:20\n");
            // A cord that does not match the order reports work order -1, and the order stays in
            // patchcord_workorder.
            WaitForReport("<m_panelPpPort>18</m_panelPpPort><m_scannerCcPort>1</m_scannerCcPort><m_panelCcPort>20</m_panelCcPort><m_isConnected>true</m_isConnected><m_workOrderId>-1</m_workOrderId>", "the cord on the other port");
            Assert.Equal("73\n", Db("SELECT workorderid FROM patchcord_workorder"));
            Panels("cord PP1:18 CC1:19\n");
            WaitForReport("<m_panelPpPort>18</m_panelPpPort><m_scannerCcPort>1</m_scannerCcPort><m_panelCcPort>19</m_panelCcPort><m_isConnected>true</m_isConnected><m_workOrderId>73</m_workOrderId>", "the work order's completion");
            Panels("");
        }

        [Fact]
        public void OutletStatusFollowsTheOutlet()
        {
            // Each entry holds the panel file keyword, then the state the report should carry.
            foreach (string status in new[] { "outlet Outlet", "dev DeviceOrSwitch", "open Open" })
            {
                string[] s = status.Split(' ');
                Panels("outlet PP1:6 " + s[0] + "\n");
                WaitForReport("<m_scannerPortType>PP</m_scannerPortType><m_scannerPortNum>1</m_scannerPortNum><m_panelPortNum>6</m_panelPortNum><m_state>" + s[1] + "</m_state>", "the outlet status " + s[1]);
            }
            // This runs after the loop's last step, "Open", which is stored as 0. PP1:6 becomes
            // port 5 on scanner port 0.
            Assert.Equal("0\n", Db("SELECT outlet_status FROM outlet WHERE type=0 AND scanner_port_num=0 AND panel_port_num=5"));
        }

        [Fact]
        public void APoeOutletIsRetestedAndNeverOpen()
        {
            const string outlet = "<m_scannerPortType>PP</m_scannerPortType><m_scannerPortNum>1</m_scannerPortNum><m_panelPortNum>9</m_panelPortNum><m_state>";
            // In PoE mode, a device on the outlet is reported as DeviceAndSwitch. Losing it falls
            // back to DeviceOrSwitch rather than Open.
            Assert.Equal("Succeeded", CommandHostSteps.Run(host, "poe9", "PortPoeModeCommand", CommandHost.PanelPort("PP", 1, 9) + "<m_mode>TypeA</m_mode>"));
            Panels("outlet PP1:9 dev\n");
            WaitForReport(outlet + "DeviceAndSwitch</m_state>", "the device confirmed by the retests up");
            Panels("");
            WaitForReport(outlet + "DeviceOrSwitch</m_state>", "the drop confirmed by the retests down");
            // PP1:9 becomes port 8, and DeviceOrSwitch is stored as 2.
            Assert.Equal("2\n", Db("SELECT outlet_status FROM outlet WHERE type=0 AND scanner_port_num=0 AND panel_port_num=8"));
            // Puts port 9 back in Default mode, so later tests on the shared scanner see a plain
            // outlet.
            Assert.Equal("Succeeded", CommandHostSteps.Run(host, "poe9off", "PortPoeModeCommand", CommandHost.PanelPort("PP", 1, 9) + "<m_mode>Default</m_mode>"));
        }

        [Fact]
        public void AFlappingOutletIsReportedUnstable()
        {
            const string unstable = "<m_scannerPortType>PP</m_scannerPortType><m_scannerPortNum>1</m_scannerPortNum><m_panelPortNum>7</m_panelPortNum><m_state>Unstable</m_state>";
            int before = Count(unstable);
            Panels("outlet PP1:7 flap\n");
            host.WaitFor(() => Count(unstable) > before, "the outlet reported unstable");
        }

        [Fact]
        public void PortUseIsReportedWhenTakenAndFreed()
        {
            Panels("use CC1:20\n");
            WaitForReport("<m_scannerPortType>CC</m_scannerPortType><m_scannerPortNum>1</m_scannerPortNum><m_panelPortNum>20</m_panelPortNum><m_isConnected>true</m_isConnected>", "the port taken");
            Panels("");
            WaitForReport("<m_scannerPortType>CC</m_scannerPortType><m_scannerPortNum>1</m_scannerPortNum><m_panelPortNum>20</m_panelPortNum><m_isConnected>false</m_isConnected>", "the port freed");
            Assert.Equal("0\n", Db("SELECT is_connected FROM port_connector WHERE type=1 AND scanner_port_num=0 AND panel_port_num=19"));
        }

        [Fact]
        public void AFlappingPortIsDisabled()
        {
            // m_isConnected may hold either value while the port flaps, so only the disabled flag
            // is required.
            const string disabled = "<m_scannerPortNum>1</m_scannerPortNum><m_panelPortNum>21</m_panelPortNum><m_isConnected>\\w+</m_isConnected><m_isEnabled>false</m_isEnabled>";
            int before = Count(disabled);
            Panels("use CC1:21 flap\n");
            host.WaitFor(() => Count(disabled) > before, "the flapping port's disabling");
            // CC1:21 becomes port 20 on scanner port 0, type 1.
            Assert.Equal("0\n", Db("SELECT is_enabled FROM port_connector WHERE type=1 AND scanner_port_num=0 AND panel_port_num=20"));
        }

        [Fact]
        public void SwitchPortsLinkedOnTheCcPanelAreMapped()
        {
            // Base links CC1:7 and CC1:8. Zero-based, these are 6 and 7. Contains allows other
            // rows for the same scanner port.
            host.WaitFor(() => Db("SELECT connected_from, connected_to FROM switch_port_connections WHERE type=1 AND scanner_port_num=0").Contains("6|7"), "the switch map");
            Assert.Equal("0\n", Db("SELECT p2p_scan FROM scanner_port WHERE type=1 AND scanner_port_num=0"));
        }

        [Fact]
        public void WorkOrdersAreGuidedByLedsAndCompleted()
        {
            Assert.Equal("Succeeded", CommandHostSteps.Run(host, "wo1", "PatchCordWorkOrderCommand", CommandHost.Cord(1, 14, 1, 16) + "<m_isConnect>true</m_isConnect><m_id>71</m_id><m_isFullDisconnect>false</m_isFullDisconnect>"));
            // A work order lights the LEDs at both ends of the cord it asks for.
            host.WaitFor(() => host.DeviceLog.Contains("LED PP1:14 on") && host.DeviceLog.Contains("LED CC1:16 on"), "the work order's port LEDs");
            Panels("cord PP1:14 CC1:16\n");
            WaitForReport("<m_panelPpPort>14</m_panelPpPort><m_scannerCcPort>1</m_scannerCcPort><m_panelCcPort>16</m_panelCcPort><m_isConnected>true</m_isConnected><m_workOrderId>71</m_workOrderId>", "the work order's completion");
            // A completed order is removed from patchcord_workorder.
            host.WaitFor(() => Db("SELECT count(*) FROM patchcord_workorder") == "0\n", "the work order to close");

            // The same cord, now to be disconnected under order 72. Removing it from the panel
            // file completes the order.
            Assert.Equal("Succeeded", CommandHostSteps.Run(host, "wo2", "PatchCordWorkOrderCommand", CommandHost.Cord(1, 14, 1, 16) + "<m_isConnect>false</m_isConnect><m_id>72</m_id><m_isFullDisconnect>false</m_isFullDisconnect>"));
            Panels("");
            WaitForReport("<m_panelPpPort>14</m_panelPpPort><m_scannerCcPort>1</m_scannerCcPort><m_panelCcPort>16</m_panelCcPort><m_isConnected>false</m_isConnected><m_workOrderId>72</m_workOrderId>", "the disconnection's completion");
        }
    }
}
