using System;
using System.Net.Sockets;
using System.Text;
using Mono.Data.Sqlite;

namespace Scanner.Tests
{
    /// <summary>Reads a SQLite file as the sqlite3 shell prints it: columns joined by '|', a line a row.</summary>
    static class Sqlite
    {
        public static string Query(string file, string sql)
        {
            StringBuilder text = new StringBuilder();
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + file + ";Version=3"))
            {
                conn.Open();
                using (SqliteCommand cmd = new SqliteCommand(sql, conn))
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Convert.ToString gives an empty string for DBNull, so NULL prints as
                            // nothing, as the shell prints it.
                            text.Append(i > 0 ? "|" : "").Append(Convert.ToString(reader.GetValue(i)));
                        }
                        text.Append('\n');
                    }
                }
            }
            // Every True or False in the output becomes 1 or 0, text values included.
            return text.ToString().Replace("True", "1").Replace("False", "0");
        }
    }

    /// <summary>A client of the remote console: ints big-endian, strings as length (with the 0) and bytes.</summary>
    sealed class RemoteConsole : IDisposable
    {
        readonly TcpClient client;
        readonly NetworkStream stream;

        public RemoteConsole(int method)
        {
            client = new TcpClient("127.0.0.1", 5000);
            // A read waits at most 20 s and then throws; LogIn turns that into -1.
            client.ReceiveTimeout = 20000;
            stream = client.GetStream();
            Int(method);
        }

        public RemoteConsole Int(int value)
        {
            byte[] b = BitConverter.GetBytes(value);
            // BitConverter uses host order; the reverse gives big-endian on a little-endian host,
            // e.g. 1 is sent as 00 00 00 01.
            Array.Reverse(b);
            stream.Write(b, 0, 4);
            return this;
        }

        public RemoteConsole Byte(byte value)
        {
            stream.WriteByte(value);
            return this;
        }

        public RemoteConsole Short(short value)
        {
            stream.Write(new[] { (byte)(value >> 8), (byte)value }, 0, 2);
            return this;
        }

        public RemoteConsole String(string value)
        {
            // The length counts the trailing zero: "ab" is sent as 3, then 61 62 00. Non-ASCII
            // characters become '?'.
            byte[] b = Encoding.ASCII.GetBytes(value + "\0");
            Int(b.Length);
            stream.Write(b, 0, b.Length);
            return this;
        }

        byte[] Read(int n)
        {
            byte[] b = new byte[n];
            // A network read may return fewer bytes than asked, so this loops; 0 means the peer
            // closed.
            for (int got = 0; got < n; )
            {
                int k = stream.Read(b, got, n - got);
                if (k <= 0)
                {
                    throw new System.IO.EndOfStreamException("The console closed the connection");
                }
                got += k;
            }
            return b;
        }

        public int ReadInt()
        {
            byte[] b = Read(4);
            Array.Reverse(b);
            return BitConverter.ToInt32(b, 0);
        }

        public short ReadShort()
        {
            byte[] b = Read(2);
            return (short)(b[0] << 8 | b[1]);
        }

        public byte ReadByte()
        {
            return Read(1)[0];
        }

        public string ReadString()
        {
            byte[] b = Read(ReadInt());
            // Drops the trailing zero; a length of 0 makes the count -1 and throws.
            return Encoding.ASCII.GetString(b, 0, b.Length - 1);
        }

        /// <summary>Logs in as the shipped admin user; -1 when the console does not answer.</summary>
        public static int LogIn(string user = "admin", string password = "admin")
        {
            try
            {
                using (RemoteConsole c = new RemoteConsole(1))
                {
                    c.String(user).String(password);
                    // The session is read only when the status is 0; a refused login returns 0.
                    return c.ReadInt() == 0 ? c.ReadInt() : 0;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>Starts a call that needs a session and checks the session status.</summary>
        public static RemoteConsole Call(int method, int session)
        {
            RemoteConsole c = new RemoteConsole(method);
            c.Int(session);
            int status = c.ReadInt();
            if (status != 0)
            {
                // Disposed here because the caller never receives the object on failure.
                c.Dispose();
                throw new InvalidOperationException("session status " + status);
            }
            return c;
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
