using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Scanner.Tests
{
    /// <summary>The folder scanner (Program.cs) run as its user runs it: FileScanner.exe on a tree made here.</summary>
    public class FileScannerTests
    {
        /// <summary>
        /// UTC, so the expected millisecond times below do not depend on the local time zone.
        /// </summary>
        static readonly DateTime Jan2020 = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        /// <summary>
        /// One record is 4 + 1 + 8 + 8 = 21 bytes: parent index, kind, size, modification time.
        /// </summary>
        struct Record { public int Parent; public byte Kind; public double Size, Mtime; }

        static string NewTree()
        {
            // A fresh folder per test, so runs never share a tree or output files.
            string root = Path.Combine(Path.GetTempPath(), "fs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return root;
        }

        static void WriteFile(string path, int size, DateTime time)
        {
            File.WriteAllBytes(path, new byte[size]);
            File.SetLastWriteTimeUtc(path, time);
        }

        static int Run(string user, out string stdout, params string[] args)
        {
            string exe = Path.Combine(TestHost.RepoDir, "Scanner", "bin", "FileScanner", "FileScanner.exe");
            string line = "\"" + exe + "\" " + string.Join(" ", args);
            ProcessStartInfo start = user == null
                ? new ProcessStartInfo("mono", line)
                : new ProcessStartInfo("runuser", "-u " + user + " -- mono " + line);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process p = Process.Start(start))
            {
                // Standard error is appended after standard output, so text is found in whichever
                // stream carries it.
                stdout = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        static List<Record> Records(string outPath)
        {
            List<Record> records = new List<Record>();
            using (BinaryReader r = new BinaryReader(File.OpenRead(outPath + ".bin")))
            {
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    records.Add(new Record { Parent = r.ReadInt32(), Kind = r.ReadByte(), Size = r.ReadDouble(), Mtime = r.ReadDouble() });
                }
            }
            return records;
        }

        static string[] Names(string outPath)
        {
            // One name per line, in record order. The trailing newline is trimmed so no empty last
            // name appears.
            return File.ReadAllText(outPath + ".names").TrimEnd('\n').Split('\n');
        }

        [Fact]
        public void ScansTreeInPreOrderWithSizesTimesAndProgress()
        {
            string root = NewTree();
            WriteFile(Path.Combine(root, "a.txt"), 5, Jan2020);
            Directory.CreateDirectory(Path.Combine(root, "sub", "deep"));
            WriteFile(Path.Combine(root, "sub", "b.bin"), 70000, Jan2020.AddDays(1));
            WriteFile(Path.Combine(root, "sub", "deep", "c"), 0, Jan2020);
            // Set after the children are written, since writing into the folder changes its time.
            Directory.SetLastWriteTimeUtc(Path.Combine(root, "sub"), Jan2020);
            string outPath = root + "-out";

            string stdout;
            Assert.Equal(0, Run(null, out stdout, root, outPath));

            // The root is written as given, every other entry by its bare name, in pre-order.
            Assert.Equal(new[] { root, "a.txt", "sub", "b.bin", "deep", "c" }, Names(outPath));
            List<Record> rec = Records(outPath);
            // Parent is the index of the parent's record and -1 for the root. For example, c's 4
            // is deep.
            Assert.Equal(new[] { -1, 0, 0, 2, 2, 4 }, rec.ConvertAll(x => x.Parent).ToArray());
            // 1 for a folder, 0 for a file.
            Assert.Equal(new byte[] { 1, 0, 1, 0, 1, 0 }, rec.ConvertAll(x => x.Kind).ToArray());
            Assert.Equal(5, rec[1].Size);
            Assert.Equal(70000, rec[3].Size);
            // Times are milliseconds since the Unix epoch; a day later adds 86400000.
            double ms = (Jan2020 - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            Assert.Equal(ms, rec[1].Mtime);
            Assert.Equal(ms, rec[2].Mtime);
            Assert.Equal(ms + 86400000, rec[3].Mtime);
            Assert.Equal("", File.ReadAllText(outPath + ".denied"));
            // Progress lines start with "P " and the last line gives the entry count, 6 here.
            Assert.StartsWith("P ", stdout);
            Assert.EndsWith("DONE 6\n", stdout);
        }

        [Fact]
        public void HiddenEntriesSymlinkedFoldersAndOldTimes()
        {
            string root = NewTree();
            Directory.CreateDirectory(Path.Combine(root, ".hidden"));
            WriteFile(Path.Combine(root, ".hidden", "h"), 1, Jan2020);
            WriteFile(Path.Combine(root, "old"), 3, new DateTime(1960, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            Process.Start("ln", "-s \"" + Path.Combine(root, ".hidden") + "\" \"" + Path.Combine(root, "link") + "\"").WaitForExit();
            string stdout;

            Assert.Equal(0, Run(null, out stdout, root, root + "-all"));
            string[] all = Names(root + "-all");
            // Root, .hidden, h and old. The symlink to a folder is not listed at all.
            Assert.Equal(4, all.Length);
            Assert.Contains(".hidden", all);
            Assert.DoesNotContain("link", all);
            // A time before the epoch is stored as 0.
            Assert.Equal(0, Records(root + "-all")[Array.IndexOf(all, "old")].Mtime);

            Assert.Equal(0, Run(null, out stdout, root, root + "-visible", "--skip-hidden"));
            Assert.Equal(new[] { root, "old" }, Names(root + "-visible"));
        }

        [Fact]
        public void UnreadableFolderIsListedAsDenied()
        {
            string root = NewTree();
            Directory.CreateDirectory(Path.Combine(root, "tree", "locked"));
            // Opened to everyone so "nobody" can write the output files next to the tree.
            Process.Start("chmod", "777 \"" + root + "\"").WaitForExit();
            Process.Start("chmod", "000 \"" + Path.Combine(root, "tree", "locked") + "\"").WaitForExit();
            // root reads every folder, so the scan runs as an ordinary user when the tests run as root.
            string user = Environment.UserName == "root" ? "nobody" : null;
            string stdout;

            Assert.Equal(0, Run(user, out stdout, Path.Combine(root, "tree"), Path.Combine(root, "out")));
            Assert.Equal("1", File.ReadAllText(Path.Combine(root, "out.denied")));
        }

        [Fact]
        public void MissingArgumentPrintsUsage()
        {
            string stdout;
            // With one argument the scanner exits with 2.
            Assert.Equal(2, Run(null, out stdout, "only-one"));
            Assert.Contains("usage: scanner <folder> <out> [--skip-hidden]", stdout);
        }
    }
}
