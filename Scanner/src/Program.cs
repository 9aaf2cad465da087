/*
 * Walks a directory tree with the Win32 find API and streams one record per file or folder into a
 * binary file and a parallel names file, so an entry's position is its id. Main opens both
 * writers, starts a background ticker that prints the shared counters and current path, adds the
 * root with parent -1 and calls Walk. Walk writes a directory's files, then adds each
 * sub-directory's record and recurses with that new id. Folders that cannot be opened go into
 * denied, which is written after the writers close.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;

// Fast filesystem scanner. Emits two files:
//   <prefix>.bin   fixed 21-byte records: int32 parent, u8 kind(1=folder), f64 size, f64 mtime(ms)
//   <prefix>.names one UTF-8 name per line, same order
// Parents are emitted before children (pre-order) and receive int ids in that same order.
// Progress goes to stdout as "P <files> <folders> <bytes> <current dir>".
static class Scanner {
    const uint DIR = 0x10, HIDDEN = 0x2, REPARSE = 0x400;
    const long EPOCH = 116444736000000000L;

    /// <summary>
    /// Sequential Unicode layout must match the native find-data structure field for field, or the
    /// name, attributes and sizes would be read from the wrong offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct WIN32_FIND_DATA {
        public uint attr, createdLow, createdHigh, accessedLow, accessedHigh, writtenLow, writtenHigh;
        public uint sizeHigh, sizeLow, reserved0, reserved1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)] public string alt;
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    static extern IntPtr FindFirstFileExW(string name, int infoLevel, out WIN32_FIND_DATA data, int searchOp, IntPtr filter, int flags);
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    static extern bool FindNextFileW(IntPtr h, out WIN32_FIND_DATA data);
    [DllImport("kernel32.dll")]
    static extern bool FindClose(IntPtr h);
    static readonly IntPtr BAD = new IntPtr(-1);

    static BinaryWriter rec;
    static StreamWriter names;
    static bool skipHidden;
    /// <summary>
    /// The walking thread writes these and the ticker thread reads them for progress; count is also
    /// the next id that Add returns.
    /// </summary>
    static long files, folders, bytes, count;
    static volatile bool finished;
    static volatile string current = "";
    static readonly List<int> denied = new List<int>();

    /// <summary>
    /// Both writers must stay in step, because the n-th record and the n-th name line together
    /// describe entry id n.
    /// </summary>
    static int Add(int parent, byte kind, double size, double mtime, string name) {
        rec.Write(parent); rec.Write(kind); rec.Write(size); rec.Write(mtime);
        names.Write(name); names.Write('\n');
        return (int)count++;
    }

    /// <summary>
    /// EPOCH is the Unix epoch in FILETIME ticks of 100 ns, so subtracting it and dividing by 10000
    /// gives milliseconds; timestamps at or before it map to 0.
    /// </summary>
    static double Ms(long ft) { return ft > EPOCH ? (ft - EPOCH) / 10000.0 : 0; }

    // Lists dir, then recurses into its sub-dirs.
    static void Walk(string path, int self) {
        current = path;
        WIN32_FIND_DATA fd;
        // For example, C:\ becomes C:\* and C:\data becomes C:\data\*.
        string pattern = (path.EndsWith("\\") ? path : path + @"\") + "*";
        // \\?\ form bypasses MAX_PATH for deep paths
        IntPtr h = FindFirstFileExW(@"\\?\" + pattern, 1, out fd, 0, IntPtr.Zero, 2);
        // Retries without the long-path prefix. If both attempts fail, the folder keeps its record
        // but gets no children, and its id is listed as denied.
        if (h == BAD) h = FindFirstFileExW(pattern, 1, out fd, 0, IntPtr.Zero, 2);
        if (h == BAD) { MarkDenied(self); return; }

        // Sub-directories are held back until the handle is closed, so no find handle stays open
        // during recursion and every file here gets an id before any subfolder.
        var subdirs = new List<KeyValuePair<string, double>>();
        try {
            do {
                string name = fd.name;
                if (name == "." || name == "..") continue;
                if (skipHidden && (fd.attr & HIDDEN) != 0) continue;
                if ((fd.attr & REPARSE) != 0 && (fd.attr & DIR) != 0) continue; // skip junctions/symlink dirs: they'd double-count or loop
                if ((fd.attr & DIR) != 0) {
                    subdirs.Add(new KeyValuePair<string, double>(name, Ms(((long)fd.writtenHigh << 32) | fd.writtenLow)));
                } else {
                    // Joins the two 32-bit halves; for example, sizeHigh 1 and sizeLow 0 give
                    // 4294967296 bytes.
                    double size = (double)(((ulong)fd.sizeHigh << 32) | fd.sizeLow);
                    Add(self, 0, size, Ms(((long)fd.writtenHigh << 32) | fd.writtenLow), name);
                    files++;
                    bytes += (long)size;
                }
            } while (FindNextFileW(h, out fd));
        } finally {
            FindClose(h);
        }

        foreach (var kv in subdirs) {
            int id = Add(self, 1, 0, kv.Value, kv.Key);
            folders++;
            Walk((path.EndsWith("\\") ? path : path + "\\") + kv.Key, id);
        }
    }

    static void MarkDenied(int id) { denied.Add(id); }

    static int Main(string[] args) {
        if (args.Length < 2) { Console.Error.WriteLine("usage: scanner <folder> <out> [--skip-hidden]"); return 2; }
        string root = Path.GetFullPath(args[0]), outPath = args[1];
        skipHidden = Array.IndexOf(args, "--skip-hidden") >= 0;
        Console.OutputEncoding = new UTF8Encoding(false);

        rec = new BinaryWriter(new BufferedStream(File.Create(outPath + ".bin"), 1 << 20));
        names = new StreamWriter(new BufferedStream(File.Create(outPath + ".names"), 1 << 20), new UTF8Encoding(false));

        // Prints progress about every 160 ms until finished is set. As a background thread, it
        // does not keep the process alive after Main returns.
        var ticker = new Thread(() => {
            while (!finished) { Console.Out.WriteLine("P " + files + " " + folders + " " + bytes + " " + current); Console.Out.Flush(); Thread.Sleep(160); }
        });
        ticker.IsBackground = true;
        ticker.Start();

        // The root's mtime falls back to 0 if its timestamp cannot be read.
        double mtime = 0; try { mtime = (Directory.GetLastWriteTimeUtc(root) - new DateTime(1970,1,1)).TotalMilliseconds; } catch {}
        int id = Add(-1, 1, 0, mtime, root);
        Walk(root, id);

        // Stops the ticker before the final DONE line; closing the writers pushes the buffered
        // streams out to the files.
        finished = true;
        rec.Flush(); names.Flush();
        rec.Close(); names.Close();
        File.WriteAllText(outPath + ".denied", string.Join("\n", denied));
        Console.Out.WriteLine("DONE " + count);
        Console.Out.Flush();
        return 0;
    }
}
