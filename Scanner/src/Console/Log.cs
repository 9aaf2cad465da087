/*
 * Process-wide logger created lazily through Instance. It writes severity-tagged, timestamped
 * lines to a log file under the install directory and can also echo them to the console. Trace and
 * Profile lines go only to the console, and only when enabled. Once the file passes about 1000 KB
 * it is moved to a backup file and a new log is started. ReadLine lets callers page through the
 * file from a saved offset and Clear truncates it; these two and the file part of WriteLine lock
 * on the file stream, and if the file cannot be opened every later write, read and Clear is
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;

namespace Scanner.Console
{
    public class Log : IDisposable
    {
        public enum Severity   // 'enum' keyword
        {        // Severity Levels
            Info,     // Info 0
            Warning, // Warning 1
            Error,  // Error 2
            CriticalError, // CriticalError 3
            Trace, // Trace 4
            Profile // Profile 5
        } // Enum Severity

        /// <summary>
        /// logInit creates the Log folder if it is missing, and reInitializeLogFile moves fileName
        /// onto backupFileName.
        /// </summary>
        public readonly string fileName = Util.Configuration.InstallDir + "\\Log\\log.txt";
        public readonly string backupFileName = Util.Configuration.InstallDir + "\\Log\\log_backup.txt";
        /// <summary>
        /// Threshold in kilobytes; WriteLine compares the stream position against m_maxSizeKb *
        /// 1024, so 1000 rolls the file over once the position passes 1,024,000 bytes.
        /// </summary>
        private int m_maxSizeKb = 1000;

        private TextWriter m_output;
        private FileStream m_file;
        private bool m_disposed;
        /// <summary>
        /// Offset for the next write, kept apart from m_file.Position because ReadLine moves the
        /// shared stream; WriteLine restores this offset first so new lines do not land in the
        /// middle of earlier text.
        /// </summary>
        private long m_writefilePosition;
        /// <summary>
        /// Guards only creation of the singleton; file access is serialized by locking m_file
        /// itself.
        /// </summary>
        private static object objSync = new object();
        private bool m_showtrace;
        private bool m_showprofile;
        private bool m_showLog;


        private static Log m_instance = null;

        private Log()
        {
            try
            {
                logInit();
                m_disposed = false;
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                // Marking the instance disposed makes WriteLine, Clear and ReadLine return early,
                // since m_file may never have been assigned.
                m_disposed = true;
                m_output = System.Console.Error;
                m_output.WriteLine("Error opening log file. Error: exception type:" + e.GetType() + "message: " + e.Message + "inner exception: " + e.InnerException);
            }
        }


        public static Log Instance
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each building a
                // Log.
                if (m_instance == null)
                {
                    lock (objSync)
                    {
                        if (m_instance == null)
                        {
                            m_instance = new Log();
                        }
                    }
                }
                return m_instance;
            }
        }
        /// <summary>
        /// This functions used to select whether to log traces
        /// </summary>
        /// <param name="show"></param>
        public void ShowTraces(bool show)
        {
            m_showtrace = show;
        }
        public void ShowProfile(bool show)
        {
            m_showprofile = show;
        }
        public void ShowLog(bool show)
        {
            m_showLog = show;
        }
        public bool IsShowProfile
        {
            get
            {
                return m_showprofile;
            }
        }

        /// <summary>
        /// The body is empty, so calls to this method record nothing.
        /// </summary>
        public void DebugWriteLine(String msg)
        {
        }

        public void WriteLine(String msg, Severity severity)
        {
            try
            {
                // A disposed instance drops everything; Trace and Profile are also dropped unless
                // ShowTraces or ShowProfile enabled them, while Info, Warning, Error and
                // CriticalError always pass.
                if (m_disposed == true ||
                    (severity == Severity.Trace && m_showtrace == false) ||
                    (severity == Severity.Profile && m_showprofile == false))
                    return;

                // combine message string
                StringBuilder sb = new StringBuilder();
                // The line is the first letter of the severity name, two spaces, the local time,
                // two spaces and the message; an Error reading "disk full" becomes "E  <time>
                // disk full", and CriticalError also shows as "C".
                sb.Append(severity.ToString()[0]);
                sb.Append("  ");
                sb.Append(DateTime.Now);
                sb.Append("  ");
                sb.Append(msg);

                // write to console
                if (m_showLog)
                {
                    System.Console.WriteLine(sb.ToString());
                }
                // Trace and Profile lines stop here, so they reach the console when ShowLog is on
                // but never the file.
                if (severity == Severity.Trace ||
                    severity == Severity.Profile)
                    return;

                lock (m_file)
                {
                    // if log file grows bigger then maximum size, 
                    // create new file, and move current log to a backup file
                    if (m_file.Position > m_maxSizeKb * 1024)
                    {
                        // This replaces m_file, m_output and m_writefilePosition, so the lines
                        // below write through the new stream starting at its end.
                        reInitializeLogFile();
                    }

                    m_file.Position = m_writefilePosition;

                    m_output.WriteLine(sb.ToString());
                    // Flushing each line pushes the StreamWriter buffer into the stream, so
                    // m_file.Position afterwards is the true end of this line and can be saved.
                    m_output.Flush();

                    // save this writing position for next time
                    m_writefilePosition = m_file.Position;
                }   // lock
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                // Write failures go to standard error and are swallowed, so WriteLine does not
                // throw to its caller.
                System.Console.Error.WriteLine("Failed to write to scanner log, error:" + e.Message);
            }
        }

        public bool Clear()
        {
            if (m_disposed)
                return false;

            lock (m_file)
            {
                // Truncating in place and rewinding the saved offset makes the next WriteLine
                // start at byte 0.
                m_file.SetLength(0);
                m_writefilePosition = 0;
                m_file.Flush();
            }
            return true;
        }

        /// <summary>
        /// startFilePosition is both input and output: pass 0 for the first line, then pass the
        /// updated value back to get the next one; null means nothing is left at that offset.
        /// </summary>
        public String ReadLine(ref long startFilePosition)
        {
            if (m_disposed)
                return "disposed";

            String buf = null;

            // read line
            lock (m_file)
            {
                // At or past the end of the file this returns null, which tells a reader it has
                // caught up.
                if (m_file.Length <= startFilePosition)
                    return null;

                m_file.Position = startFilePosition;

                // Read byte by byte, so the position after the line is exact.
                List<byte> line = new List<byte>();
                int b;
                // Reading stops at a newline or at end of file, so a last line with no newline is
                // still returned; a trailing carriage return is trimmed, so CRLF and LF lines come
                // back alike.
                while ((b = m_file.ReadByte()) >= 0 && b != '\n')
                {
                    line.Add((byte)b);
                }
                buf = Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');

                // The position now sits just after the newline, so the next call resumes at the
                // following line.
                startFilePosition = m_file.Position;
            }   // lock
            return buf;
        }

        public void Dispose()
        {
            // Only the flag is set: later writes, reads and Clear calls are skipped, and the
            // stream is not closed here.
            m_disposed = true;
        }

        void reInitializeLogFile()
        {
            try
            {
                // The stream is closed first so the file can be moved, and the finally block opens
                // a new log even if the move throws.
                m_file.Close();

                // move current log to backup file
                FileInfo fileInfo = new FileInfo(fileName);
                if (fileInfo.Exists)
                {
                    // delete backup file if needed
                    if (File.Exists(backupFileName))
                    {
                        // MoveTo fails when the target already exists, so the old backup is
                        // deleted first; only one backup generation is kept.
                        File.Delete(backupFileName);
                    }

                    fileInfo.MoveTo(backupFileName);
                }
            }
            finally
            {
                // start new log file
                logInit();
            }
        }

        private void logInit()
        {
            string logDirectory = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }

            // OpenOrCreate keeps any existing content, and FileShare.Read lets other processes
            // read the log while this stream holds it for writing.
            m_file = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            m_output = new StreamWriter(m_file);
            // Writing resumes at the current end, so lines from earlier runs are kept.
            m_writefilePosition = m_file.Length;
        }
    }
}
