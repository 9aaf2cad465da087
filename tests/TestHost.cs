using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Scanner.Tests
{
    /// <summary>
    /// Lays out one scanner install folder for the test process, as the start script does for the
    /// program: the shipped install files, and the registry's InstallPath pointing at them.
    /// </summary>
    static class TestHost
    {
        public static readonly string InstallDir = Setup();

        /// <summary>The checkout's top folder, two levels above tests/bin.</summary>
        public static readonly string RepoDir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(TestHost).Assembly.Location), "..", ".."));

        static string Setup()
        {
            string root = Path.Combine(Path.GetTempPath(), "scanner-tests-" + Guid.NewGuid().ToString("N"));
            string dir = Path.Combine(root, "Scanner_2_3_15");
            Directory.CreateDirectory(dir);
            string shipped = Path.Combine(Path.GetDirectoryName(typeof(TestHost).Assembly.Location), "install");
            foreach (string file in Directory.GetFiles(shipped))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            Registry.LocalMachine.CreateSubKey(@"Software\ZENMEZO").SetValue("InstallPath", dir);
            return dir;
        }
    }
}
