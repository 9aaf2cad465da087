using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Scanner.Tests
{
    /// <summary>
    /// Scanner.exe started as its user starts it: stubs/host/start-scanner with a start mode and a
    /// panel file, a live stdin, the device event log, the server stand-in's folder and the install
    /// folder to watch.
    /// </summary>
    public sealed class ScannerHost : IDisposable
    {
        public const string Install = "/Mounted Volume/Scanner_2_3_15";
        public readonly string State;
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        /// <summary>
        /// Starts the program on the panels given. A state folder of an earlier host stands for the
        /// same device (its panels keep the ids written to them); its logs start anew.
        /// </summary>
        public ScannerHost(string mode, string panels, Action<ScannerHost> beforeStart = null, string state = null)
        {
            State = state ?? Path.Combine(Path.GetTempPath(), "scanner-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(State, "server", "queue"));
            foreach (string log in new[] { "device.log", "server/requests.log", "server/acks.log", "server/reports.log" })
            {
                File.Delete(Path.Combine(State, log));
            }
            File.WriteAllText(PanelFile, panels);
            if (Directory.Exists(Path.Combine(Install, "Log")))
            {
                Directory.Delete(Path.Combine(Install, "Log"), true);
            }
            if (beforeStart != null)
            {
                beforeStart(this);
            }
            ProcessStartInfo start = new ProcessStartInfo("setsid", "\"" + Path.Combine(TestHost.RepoDir, "stubs", "host", "start-scanner") + "\" " + mode + " \"" + PanelFile + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["SCANNER_STATE"] = State;
            start.EnvironmentVariables.Remove("SCANSIM_IN");
            start.EnvironmentVariables.Remove("SCANSIM_OUT");
            start.EnvironmentVariables.Remove("MONO_REGISTRY_PATH");
            process = Process.Start(start);
            new Thread(() =>
            {
                int c;
                while ((c = process.StandardOutput.Read()) >= 0)
                {
                    lock (output)
                    {
                        output.Append((char)c);
                    }
                }
            }) { IsBackground = true }.Start();
            WaitFor(() => DeviceLog.Length > 0, "the program to start");
        }

        public string PanelFile { get { return Path.Combine(State, "panels.txt"); } }

        /// <summary>What the program printed: the keyboard console's prompts and replies.</summary>
        public string Output { get { lock (output) { return output.ToString(); } } }

        public string DeviceLog { get { return Read(Path.Combine(State, "device.log")); } }

        public string Log { get { return Read(Path.Combine(Install, "Log", "log.txt")); } }

        public string Server(string file) { return Read(Path.Combine(State, "server", file)); }

        public string Config { get { return Read(Path.Combine(Install, "CONF.XML")); } }

        public bool HasExited { get { return process.HasExited; } }

        public int ExitCode { get { return process.ExitCode; } }

        /// <summary>
        /// Rewrites the panel file while the program runs, whole: a new file renamed over the old,
        /// so the device never reads it half written.
        /// </summary>
        public void Panels(string panels)
        {
            File.WriteAllText(PanelFile + ".new", panels);
            File.Replace(PanelFile + ".new", PanelFile, null);
        }

        /// <summary>A line for the keyboard console.</summary>
        public void Type(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        /// <summary>Drops a command into the server stand-in's queue.</summary>
        public void Queue(string name, string command)
        {
            File.WriteAllText(Path.Combine(State, "server", "queue", name + ".tmp"), command);
            File.Move(Path.Combine(State, "server", "queue", name + ".tmp"), Path.Combine(State, "server", "queue", name + ".xml"));
        }

        static string Read(string path)
        {
            try
            {
                using (FileStream f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (StreamReader r = new StreamReader(f))
                {
                    return r.ReadToEnd();
                }
            }
            catch (IOException)
            {
                return "";
            }
        }

        /// <summary>Waits until the condition holds, at most the given seconds.</summary>
        public void WaitFor(Func<bool> condition, string what, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "Timed out waiting for " + what + "\nlog:\n" + Log + "\ndevice:\n" + DeviceLog + "\nscreen:\n" + Output);
                Thread.Sleep(200);
            }
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                Process.Start("kill", "-KILL -- -" + process.Id).WaitForExit();
            }
            process.WaitForExit();
        }
    }
}
