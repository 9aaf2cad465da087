using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Scanner.Tests
{
    /// <summary>
    /// A scanner in Factory mode on PP1 and CC1 with a cord, for the remote console, over the
    /// database a new installation left.
    /// </summary>
    public sealed class FactoryHost : IDisposable
    {
        public readonly ScannerHost Host = new ScannerHost("Factory", StartModeTests.Panels + "adc 512\n", null, StartModeTests.Install());

        public void Dispose()
        {
            Host.Dispose();
        }
    }

    /// <summary>The remote console's method groups, called over TCP as a client calls them.</summary>
    public class ConsoleTests : IClassFixture<FactoryHost>
    {
        readonly ScannerHost host;
        int session;

        public ConsoleTests(FactoryHost factory)
        {
            host = factory.Host;
            host.WaitFor(() => (session = RemoteConsole.LogIn()) > 0, "the remote console");
        }

        [Fact]
        public void SessionsLogInAndOut()
        {
            Assert.True(session > 0);
            // A logged-in user's name with a wrong password does not get that user's session.
            using (RemoteConsole c = new RemoteConsole(1).String("admin").String("wrong"))
            {
                Assert.Equal(3, c.ReadInt());
            }
            using (RemoteConsole c = new RemoteConsole(2))
            {
                Assert.Equal(0, c.ReadInt());
            }
            // After logOut no session is known, and a call that needs one is told so.
            using (RemoteConsole c = new RemoteConsole(97).Int(session))
            {
                Assert.Equal(1, c.ReadInt());
            }
            using (RemoteConsole c = new RemoteConsole(1).String("admin").String("wrong"))
            {
                Assert.Equal(3, c.ReadInt());
            }
            using (RemoteConsole c = new RemoteConsole(1).String("nobody").String("admin"))
            {
                Assert.Equal(3, c.ReadInt());
            }
        }

        [Fact]
        public void VersionsAndInfo()
        {
            using (RemoteConsole c = RemoteConsole.Call(97, session))
            {
                Assert.Equal("2.3.15", c.ReadString());
                Assert.Equal(1, c.ReadInt());
            }
            // The device's image and boot loader versions, and a new boot loader version written.
            foreach (int method in new[] { 96, 101 })
            {
                using (RemoteConsole c = RemoteConsole.Call(method, session))
                {
                    Assert.StartsWith("1.0", c.ReadString());
                    Assert.Equal(1, c.ReadInt());
                }
            }
            using (RemoteConsole c = RemoteConsole.Call(102, session).String("1.7"))
            {
                Assert.Equal(1, c.ReadInt());
            }
            using (RemoteConsole c = RemoteConsole.Call(101, session))
            {
                Assert.Equal("1.7", c.ReadString());
            }
            using (RemoteConsole c = RemoteConsole.Call(56, session))
            {
                Assert.Equal("2.1", c.ReadString());
                Assert.Equal("3.1", c.ReadString());
                c.ReadInt();
                Assert.Equal(1, c.ReadInt());
            }
        }

        [Fact]
        public void ConfigurationIsReadAndSet()
        {
            using (RemoteConsole c = RemoteConsole.Call(10, session).String("PORT_DELAY").String("7"))
            {
                Assert.Equal(1, c.ReadInt());
            }
            using (RemoteConsole c = RemoteConsole.Call(11, session))
            {
                int n = c.ReadInt();
                string found = null;
                for (int i = 0; i < n; i++)
                {
                    string key = c.ReadString(), value = c.ReadString();
                    if (key == "PORT_DELAY")
                    {
                        found = value;
                    }
                }
                Assert.Equal("7", found);
                Assert.Equal(1, c.ReadInt());
            }
        }

        [Fact]
        public void RecreateDatabaseEmptiesTheTables()
        {
            string db = Path.Combine(ScannerHost.Install, "ScannerDB.sdf");
            Sqlite.Query(db, "INSERT INTO command_ack_archive VALUES ('x', 1)");
            using (RemoteConsole c = RemoteConsole.Call(8, session))
            {
                Assert.Equal(1, c.ReadInt());
            }
            Assert.Equal("0\n", Sqlite.Query(db, "SELECT count(*) FROM command_ack_archive"));
        }

        [Fact]
        public void ActivateAndDeactivateTheScanner()
        {
            foreach (int method in new[] { 21, 20 })
            {
                using (RemoteConsole c = RemoteConsole.Call(method, session))
                {
                    Assert.Equal(1, c.ReadInt());
                }
            }
        }

        [Fact]
        public void FactoryHardwareCalls()
        {
            using (RemoteConsole c = RemoteConsole.Call(15, session).Byte(0).Byte(1))
            {
                Assert.Equal(1, c.ReadInt());
                Assert.Equal(1, c.ReadInt());
            }
            // The panel id is written to the selected panel and read back.
            using (RemoteConsole c = RemoteConsole.Call(23, session).Byte(1))
            {
                Assert.Equal(1, c.ReadInt());
            }
            using (RemoteConsole c = RemoteConsole.Call(37, session).Int(0x123456))
            {
                Assert.Equal(1, c.ReadInt());
            }
            using (RemoteConsole c = RemoteConsole.Call(39, session))
            {
                Assert.Equal(0x123456, c.ReadInt());
                Assert.Equal(1, c.ReadInt());
            }
            Assert.Contains("ID PP1 0x123456", host.DeviceLog);
            // The PP panel answers, so it is alive.
            using (RemoteConsole c = RemoteConsole.Call(116, session).Byte(0))
            {
                Assert.Equal(1, c.ReadShort());
                Assert.Equal(1, c.ReadInt());
            }
            // Asking whether the scanner is in factory mode keeps the caller's session.
            using (RemoteConsole c = RemoteConsole.Call(91, session))
            {
                Assert.Equal(0, c.ReadInt());
                Assert.Equal(1, c.ReadShort());
            }
            RemoteConsole.Call(97, session).Dispose();
        }

        [Fact]
        public void LedsAndLedTests()
        {
            using (RemoteConsole c = RemoteConsole.Call(18, session).Byte(1).Byte(1).Byte(1).Int(1))
            {
                Assert.Equal(1, c.ReadInt());
            }
            Assert.Contains("PANEL-LED CC1 on", host.DeviceLog);
        }

        [Fact]
        public void ProductionTestPortUse()
        {
            using (RemoteConsole c = RemoteConsole.Call(81, session).Byte(1).Byte(1).Byte(0))
            {
                Assert.Equal(1, c.ReadInt());
                short[] ports = new short[24];
                for (int i = 0; i < ports.Length; i++)
                {
                    ports[i] = c.ReadShort();
                }
                // The cord's end, CC1:5, is the one port in use.
                Assert.Equal(1, ports[4]);
                Assert.Equal(0, ports[5]);
            }
        }

        [Fact]
        public void LogIsReadFilteredAndCleared()
        {
            using (RemoteConsole c = RemoteConsole.Call(4, session).String("START-UP: .*"))
            {
                Assert.Equal(1, c.ReadInt());
                Assert.EndsWith("START-UP: Factory", c.ReadString());
                Assert.Equal(1, c.ReadInt());
            }
            using (RemoteConsole c = RemoteConsole.Call(5, session).Int(3))
            {
                int n = c.ReadInt();
                for (int i = 0; i < n; i++)
                {
                    Assert.StartsWith("C  ", c.ReadString());
                }
                Assert.Equal(1, c.ReadInt());
            }
            using (RemoteConsole c = RemoteConsole.Call(52, session))
            {
                Assert.Equal(1, c.ReadInt());
            }
            using (RemoteConsole c = RemoteConsole.Call(4, session).String("START-UP"))
            {
                Assert.Equal(0, c.ReadInt());
            }
        }

        [Fact]
        public void QueriesOnTheDatabase()
        {
            using (RemoteConsole c = RemoteConsole.Call(13, session).String("INSERT INTO command_ack_archive VALUES ('q1', 2)"))
            {
                Assert.Equal(1, c.ReadInt());
                Assert.Equal(1, c.ReadInt());
            }
            using (RemoteConsole c = RemoteConsole.Call(14, session).String("SELECT command_id, status FROM command_ack_archive WHERE command_id = 'q1'"))
            {
                Assert.Equal(1, c.ReadInt());
                Assert.Equal(2, c.ReadInt());
                Assert.Equal("q1", c.ReadString());
                Assert.Equal("2", c.ReadString());
                Assert.Equal(1, c.ReadInt());
            }
        }

        [Fact]
        public void ScenarioIsUploadedAndRun()
        {
            string file = Path.Combine(host.State, "upload.xml");
            File.WriteAllText(file, "<Scenario><m_commands><ScenarioCommand xsi:type=\"SelectPpPanel\" port=\"0\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /><ScenarioCommand xsi:type=\"GetScanner\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></m_commands></Scenario>");
            using (RemoteConsole c = RemoteConsole.Call(65, session).String(file))
            {
                Assert.Equal("", c.ReadString());
                Assert.Equal(1, c.ReadInt());
            }
            using (RemoteConsole c = RemoteConsole.Call(64, session))
            {
                Assert.NotEqual("", c.ReadString());
                Assert.Equal(1, c.ReadInt());
            }
        }

        [Fact]
        public void FirmwareUpdateReachesTheDevice()
        {
            string file = Path.Combine(host.State, "fw.bin");
            File.WriteAllBytes(file, new byte[300]);
            using (RemoteConsole c = RemoteConsole.Call(48, session).String(file))
            {
                Assert.Equal(1, c.ReadInt());
            }
            host.WaitFor(() => host.DeviceLog.Contains("FIRMWARE scanner 300 bytes"), "the firmware at the device");
            // The front LCD's firmware goes over I2C page by page.
            using (RemoteConsole c = RemoteConsole.Call(83, session).String(file))
            {
                Assert.Equal(1, c.ReadInt());
            }
            host.WaitFor(() => host.DeviceLog.Contains("LCD-FIRMWARE page 4"), "the LCD firmware's last page");
        }

        [Fact]
        public void LicenceGuidAndARefusedLicence()
        {
            using (RemoteConsole c = RemoteConsole.Call(98, session))
            {
                Assert.Equal(Guid.Empty.ToString(), c.ReadString());
                Assert.Equal(1, c.ReadInt());
            }
            using (RemoteConsole c = RemoteConsole.Call(100, session).String("not-the-management-key").String("12").String(Guid.NewGuid().ToString()))
            {
                Assert.Equal(0, c.ReadInt());
            }
        }

        [Fact]
        public void LcdVersionAndTests()
        {
            using (RemoteConsole c = RemoteConsole.Call(84, session))
            {
                Assert.Equal("1.0", c.ReadString());
                Assert.Equal(1, c.ReadInt());
            }
            using (RemoteConsole c = new RemoteConsole(87).Int(1))
            {
                Assert.Equal(0, c.ReadInt());
                Assert.Equal(1, c.ReadShort());
            }
        }

        [Fact]
        public void InductorTestReadsTheAdc()
        {
            using (RemoteConsole c = RemoteConsole.Call(109, session).Byte(0))
            {
                int[] values = new int[48];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = c.ReadInt();
                }
                Assert.Equal(1, c.ReadInt());
                Assert.Equal(512, values[24]);
            }
        }

        [Fact]
        public void RenewIp()
        {
            using (RemoteConsole c = new RemoteConsole(80))
            {
                Assert.Equal(0, c.ReadInt());
            }
            // With DHCP off the address stays; the front LCD tells of the renewal.
            host.WaitFor(() => host.DeviceLog.Contains("LCD4 Renewing IP Address"), "the renewal on the LCD");
        }
    }

    /// <summary>The console outside Factory mode, and the keyboard console.</summary>
    public class ConsoleGateTests
    {
        [Fact]
        public void FactoryCallsAreRefusedOutsideFactoryMode()
        {
            using (ScannerHost host = new ScannerHost("Nothing", StartModeTests.Panels))
            {
                int session = 0;
                host.WaitFor(() => (session = RemoteConsole.LogIn()) > 0, "the remote console");
                using (RemoteConsole c = RemoteConsole.Call(15, session).Byte(0).Byte(1))
                {
                    Assert.Equal(0, c.ReadInt());
                    Assert.Equal(0, c.ReadInt());
                }
            }
        }

        [Fact]
        public void AUserAboveTheRoleLimitGetsNoAnswer()
        {
            string conf = Path.Combine(ScannerHost.Install, "CONF.XML");
            try
            {
                using (ScannerHost host = new ScannerHost("Factory", StartModeTests.Panels, h =>
                {
                    string users = Path.Combine(h.State, "users.xml");
                    File.WriteAllText(users, "<UserTable><User name=\"guest\" password=\"guest\" roll=\"7\" /></UserTable>");
                    Directory.CreateDirectory(ScannerHost.Install);
                    File.WriteAllText(conf, File.ReadAllText(Path.Combine(TestHost.RepoDir, "Scanner", "install", "CONF.XML")).Replace("$(INSTALLDIR)\\USERS.xml", users));
                }))
                {
                    int session = 0;
                    host.WaitFor(() => (session = RemoteConsole.LogIn("guest", "guest")) > 0, "the remote console");
                    using (RemoteConsole c = new RemoteConsole(97).Int(session))
                    {
                        Assert.Equal(0, c.ReadInt());
                        // The session is valid, but the method's role limit is 6: nothing more comes.
                        Assert.Throws<EndOfStreamException>(() => c.ReadString());
                    }
                }
            }
            finally
            {
                File.Delete(conf);
            }
        }

        [Fact]
        public void RestartScannerIfPossible()
        {
            using (ScannerHost host = new ScannerHost("Factory", StartModeTests.Panels))
            {
                host.WaitFor(() => RemoteConsole.LogIn() > 0, "the remote console");
                // A device without the image update key starts as one with no update pending.
                Directory.Delete(Path.Combine(host.State, "registry", "LocalMachine", "software", "hcs"), true);
                using (RemoteConsole c = new RemoteConsole(70).Byte(0).Byte(0).Byte(0))
                {
                    Assert.Equal(0, c.ReadInt());
                    Assert.Equal(1, c.ReadShort());
                }
                host.WaitFor(() => host.DeviceLog.Contains("RESTART"), "the restart");
                host.WaitFor(() => host.Log.Split('\n').Count(line => line.Contains("START-UP: Factory")) == 2, "the next start");
            }
        }

        [Fact]
        public void RestoreToDefaultBringsBackTheShippedSettings()
        {
            using (ScannerHost host = new ScannerHost("Factory", StartModeTests.Panels))
            {
                int session = 0;
                host.WaitFor(() => (session = RemoteConsole.LogIn()) > 0, "the remote console");
                using (RemoteConsole c = RemoteConsole.Call(10, session).String("DISCONNECTION_WO_LED_DELAY").String("9"))
                {
                    Assert.Equal(1, c.ReadInt());
                }
                Assert.Contains("key=\"DISCONNECTION_WO_LED_DELAY\" value=\"9\"", host.Config);
                using (RemoteConsole c = new RemoteConsole(85))
                {
                    Assert.Equal(0, c.ReadInt());
                }
                host.WaitFor(() => host.DeviceLog.Contains("RESTART"), "the restart");
                Assert.DoesNotContain("value=\"9\"", host.Config);
                Assert.Contains("value=\"127.0.0.1:8080\"", host.Config);
            }
        }

        [Fact]
        public void UpdateImageCopiesTheImageAndRunsTheFlasher()
        {
            string image = Path.Combine(Path.GetTempPath(), "image-" + Guid.NewGuid().ToString("N") + ".nb0");
            byte[] bytes = Enumerable.Range(0, 10000).Select(i => (byte)(i % 251 + 1)).ToArray();
            File.WriteAllBytes(image, bytes);
            try
            {
                using (ScannerHost host = new ScannerHost("Factory", StartModeTests.Panels))
                {
                    int session = 0;
                    host.WaitFor(() => (session = RemoteConsole.LogIn()) > 0, "the remote console");
                    RemoteConsole.Call(92, session).String(image).Dispose();
                    // Staged, restart; copied, restart; the flasher runs. It restarts the device
                    // into the clean-up and the restore to default, which this test leaves out:
                    // that restore points the server address at the code's default.
                    string[] steps = { "LCD3 Updating Image", "RESTART", "RESTART", "FLASH 10000 bytes" };
                    host.WaitFor(() => steps.SequenceEqual(host.DeviceLog.Split('\n').Where(line => steps.Contains(line))), "the flasher", 120);
                }
                // The copy drops the first two bytes and pads the first 4096-byte block with two zeros.
                byte[] copied = File.ReadAllBytes("/Mounted Volume/nk.nb0");
                Assert.Equal(bytes.Skip(2).Take(4094).Concat(new byte[2]).Concat(bytes.Skip(4096)), copied);
            }
            finally
            {
                File.Delete("/Mounted Volume/nk.nb0");
                File.Delete("/Mounted Volume/nk2.nb0");
            }
        }

        [Fact]
        public void KeyboardConsole()
        {
            using (ScannerHost host = new ScannerHost("Factory", StartModeTests.Panels))
            {
                host.WaitFor(() => host.Output.Contains(">"), "the prompt");
                host.Type("logon");
                host.Type("traceon");
                host.WaitFor(() => host.Output.Contains("T  "), "traces on the screen");
                host.Type("hal");
                host.Type("pp13010203");
                host.WaitFor(() => host.Output.Contains("Reply: 1312"), "the panel's reply");
                host.Type("exit");
                host.Type("exit");
                host.WaitFor(() => host.DeviceLog.Contains("RESTART"), "the restart");
            }
        }
    }
}
