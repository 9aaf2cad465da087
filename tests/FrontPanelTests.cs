using System;
using System.IO;
using System.Reflection;
using IOWrapper;
using Scanner.I2C;
using Xunit;

namespace Scanner.Tests
{
    /// <summary>The front LCD, its menu, the status LEDs and the I/O library under them.</summary>
    public class FrontPanelTests
    {
        static string EventLog
        {
            // SCANSIM_OUT names the file the simulated devices log their events to.
            get { return File.ReadAllText(Environment.GetEnvironmentVariable("SCANSIM_OUT")); }
        }

        [Fact]
        public void IOWrapperDriversThroughTheDevice()
        {
            IOWrapper.I2C i2c = new IOWrapper.I2C();
            // -1 is the handle Open gives on failure.
            Assert.NotEqual(new IntPtr(-1), i2c.Open("I2C2:"));
            Assert.True(i2c.SetSlaveAddr(LCDController.LCD_I2C_ADDRESS));
            byte[] idle = new byte[1];
            Assert.True(i2c.Read(idle, 1));
            // With no key pressed the LCD answers NO_COMMAND.
            Assert.Equal(LCDController.NO_COMMAND, idle[0]);
            i2c.Close();

            GPIO gpio = new GPIO();
            Assert.NotEqual(new IntPtr(-1), gpio.Open());
            gpio.SetMode(5, GPIO.GPIO_DIR_INPUT);
            Assert.Equal(GPIO.GPIO_DIR_INPUT, gpio.GetMode(5));
            gpio.SetBit(5);
            Assert.Equal(1u, gpio.GetBit(5));
            gpio.ClrBit(5);
            Assert.Equal(0u, gpio.GetBit(5));
            gpio.Close();
            // Each SetBit and ClrBit is logged as "GPIO <pin> <value>".
            Assert.Contains("GPIO 5 1\nGPIO 5 0", EventLog);

            // A device that is not there gives no handle, and nothing can be written to it.
            IOWrapper.I2C missing = new IOWrapper.I2C();
            Assert.Equal(new IntPtr(-1), missing.Open("NONE:"));
            Assert.False(missing.Write(new byte[] { 1 }, 1));
        }

        [Fact]
        public void LcdFramesArePaddedAndSummed()
        {
            // A frame is the command byte, 20 text characters padded with spaces, then the low
            // byte of the sum of all 21: 22 bytes. For "AB": 0x11 + 65 + 66 + 18 × 32 = 724, and
            // 724 % 256 = 212.
            MethodInfo frame = typeof(LCDController).GetMethod("SetCmdFromString", BindingFlags.NonPublic | BindingFlags.Static);
            byte[] line = (byte[])frame.Invoke(null, new object[] { (byte)0x11, "AB" });
            Assert.Equal(22, line.Length);
            Assert.Equal(new byte[] { 0x11, (byte)'A', (byte)'B', 0x20 }, new[] { line[0], line[1], line[2], line[20] });
            Assert.Equal((0x11 + 'A' + 'B' + 18 * 0x20) % 256, line[21]);
            // Text longer than the line's 20 characters gives no frame.
            Assert.Null(frame.Invoke(null, new object[] { (byte)0x12, new string('x', 21) }));
        }

        static void Key(ScannerHost host, string key)
        {
            // The panels' text is sent again with a key line after it.
            host.Panels(StartModeTests.Panels + "key " + key + "\n");
        }

        [Fact]
        public void MenuItemsShowOnTheLcd()
        {
            using (ScannerHost host = new ScannerHost("Factory", StartModeTests.Panels))
            {
                host.WaitFor(() => host.DeviceLog.Contains("LCD4 FACTORY"), "the factory line");
                Key(host, "0x50");
                host.WaitFor(() => host.DeviceLog.Contains("LCD3 SC12"), "the scanner id");
                Key(host, "0x23");
                host.WaitFor(() => host.DeviceLog.Contains("LCD3 150"), "the panel scan period");
                Key(host, "0x28");
                host.WaitFor(() => host.DeviceLog.Contains("LCD3 127.0.0.1:8080"), "the server address");
                Key(host, "0x77");
                host.WaitFor(() => host.DeviceLog.Contains("LCD3 No such command"), "the unknown item");
                Key(host, "0x2A");
                host.WaitFor(() => host.DeviceLog.Contains("LCD4 Panel Scan..."), "the panel scan");
                // The LCD took every frame: none had a wrong length or checksum.
                Assert.DoesNotContain("rejected", host.DeviceLog);
                // Factory mode lights the second status LED alone.
                Assert.Contains("STATUS LED2 on", host.DeviceLog);
                Assert.DoesNotContain("STATUS LED1 on", host.DeviceLog);
            }
        }

        [Fact]
        public void StartModeChosenOnTheLcdRestartsTheScanner()
        {
            using (ScannerHost host = new ScannerHost("Factory", StartModeTests.Panels))
            {
                host.WaitFor(() => host.DeviceLog.Contains("LCD4 FACTORY"), "the factory line");
                Key(host, "0x30");
                host.WaitFor(() => host.DeviceLog.Contains("RESTART"), "the restart");
                // The chosen mode is written to the configuration before the scanner comes back
                // up.
                Assert.Contains("value=\"QuickNewInstallation\"", host.Config);
                host.WaitFor(() => host.DeviceLog.Contains("LCD3 Quick New Install..."), "the new start");
                // A new installation lights the first status LED.
                host.WaitFor(() => host.DeviceLog.Contains("STATUS LED1 on"), "the installation LED");
            }
        }
    }
}
