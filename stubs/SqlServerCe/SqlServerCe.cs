// Replacement for System.Data.SqlServerCe (SQL Server Compact), which cannot be had here.
// It keeps only the members the scanner calls and hands the real work on to SQLite through
// Mono.Data.Sqlite: the database is a real SQLite file, the SQL is run as sent (after the few
// SQL CE functions SQLite lacks are translated), transactions are real SQLite transactions.
// Readers are filled at once, so a reader outlives the connection that made it, and every call on
// a connection is serialised, since the scanner shares one connection between its threads.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public enum CommitMode { Immediate = 1 }

    [Flags]
    public enum ResultSetOptions { Updatable = 1, Scrollable = 2 }

    public sealed class SqlCeEngine
    {
        private readonly string _file;

        public SqlCeEngine(string connectionString)
        {
            _file = SqlCeConnection.DataSource(connectionString);
        }

        public void CreateDatabase()
        {
            if (File.Exists(_file))
            {
                throw new SqlCeException("The database file already exists: " + _file);
            }
            SqliteConnection.CreateFile(_file);
        }
    }

    public class SqlCeException : DbException
    {
        public SqlCeException(string message) : base(message) { }
    }

    public sealed class SqlCeConnection
    {
        internal readonly object Sync = new object();
        internal readonly SqliteConnection Inner;

        public SqlCeConnection(string connectionString)
        {
            Inner = new SqliteConnection("Data Source=" + DataSource(connectionString) + ";Version=3;Default Timeout=30");
        }

        /// <summary>Takes the file from a SQL CE connection string; SQLite has no use for its other keys.</summary>
        internal static string DataSource(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            object file;
            if (!builder.TryGetValue("data source", out file))
            {
                throw new ArgumentException("No data source in the connection string");
            }
            string path = ((string)file).Trim();
            // A CE path names folders with '\'; SQLite opens the file itself, so it gets this host's separator.
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        public ConnectionState State
        {
            get { lock (Sync) { return Inner.State; } }
        }

        public void Open()
        {
            lock (Sync)
            {
                if (Inner.State != ConnectionState.Open)
                {
                    Inner.Open();
                }
            }
        }

        public void Close()
        {
            lock (Sync) { Inner.Close(); }
        }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand { Connection = this };
        }

        public SqlCeTransaction BeginTransaction()
        {
            return BeginTransaction(IsolationLevel.Serializable);
        }

        public SqlCeTransaction BeginTransaction(IsolationLevel level)
        {
            lock (Sync) { return new SqlCeTransaction(this, Inner.BeginTransaction(level)); }
        }
    }

    public sealed class SqlCeTransaction
    {
        private readonly SqlCeConnection _conn;
        internal readonly SqliteTransaction Inner;

        internal SqlCeTransaction(SqlCeConnection conn, SqliteTransaction inner)
        {
            _conn = conn;
            Inner = inner;
        }

        public void Commit()
        {
            lock (_conn.Sync) { Inner.Commit(); }
        }

        /// <summary>SQLite writes a commit through at once, so both modes are the same here.</summary>
        public void Commit(CommitMode mode)
        {
            Commit();
        }

        public void Rollback()
        {
            lock (_conn.Sync) { Inner.Rollback(); }
        }
    }

    public sealed class SqlCeParameter
    {
        internal readonly SqliteParameter Inner;

        internal SqlCeParameter(SqliteParameter inner)
        {
            Inner = inner;
        }

        public object Value
        {
            get { return Inner.Value; }
            set { Inner.Value = value; }
        }
    }

    public sealed class SqlCeParameterCollection
    {
        internal readonly List<SqlCeParameter> Items = new List<SqlCeParameter>();

        public SqlCeParameter Add(string name, SqlDbType type)
        {
            SqlCeParameter p = new SqlCeParameter(new SqliteParameter(name, ToDbType(type)));
            Items.Add(p);
            return p;
        }

        private static DbType ToDbType(SqlDbType type)
        {
            switch (type)
            {
                case SqlDbType.DateTime: return DbType.DateTime;
                case SqlDbType.Bit: return DbType.Boolean;
                case SqlDbType.TinyInt: return DbType.Byte;
                case SqlDbType.SmallInt: return DbType.Int16;
                case SqlDbType.Int: return DbType.Int32;
                case SqlDbType.BigInt: return DbType.Int64;
                // Every other SqlDbType is bound as text here, where SQL CE binds each type as
                // itself.
                default: return DbType.String;
            }
        }
    }

    public sealed class SqlCeCommand : IDisposable
    {
        /// <summary>
        /// Example: DATEADD(day, -7, GETDATE()) becomes datetime('now','localtime','-7 days'). Only
        /// an offset from GETDATE() is rewritten, and SQLite knows only full unit names, so SQL CE
        /// abbreviations such as dd, which SQL CE accepts, come out as a modifier SQLite cannot
        /// read.
        /// </summary>
        private static readonly Regex DateAdd = new Regex(@"DATEADD\s*\(\s*(\w+?)s?\s*,\s*(-?\d+)\s*,\s*GETDATE\s*\(\s*\)\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex GetDate = new Regex(@"GETDATE\s*\(\s*\)", RegexOptions.IgnoreCase);

        public SqlCeCommand()
        {
            Parameters = new SqlCeParameterCollection();
            CommandType = CommandType.Text;
        }

        public SqlCeConnection Connection { get; set; }
        public string CommandText { get; set; }
        public CommandType CommandType { get; set; }
        public SqlCeTransaction Transaction { get; set; }
        public SqlCeParameterCollection Parameters { get; private set; }

        /// <summary>SQL CE's date functions in SQLite's words; the stored times are local text.</summary>
        internal static string Translate(string sql)
        {
            sql = DateAdd.Replace(sql, "datetime('now','localtime','$2 $1s')");
            return GetDate.Replace(sql, "datetime('now','localtime')");
        }

        internal SqliteCommand Build(string sql)
        {
            SqliteCommand cmd = Connection.Inner.CreateCommand();
            cmd.CommandText = Translate(sql);
            if (Transaction != null)
            {
                cmd.Transaction = Transaction.Inner;
            }
            foreach (SqlCeParameter p in Parameters.Items)
            {
                cmd.Parameters.Add(p.Inner);
            }
            return cmd;
        }

        public int ExecuteNonQuery()
        {
            lock (Connection.Sync)
            {
                using (SqliteCommand cmd = Build(CommandText))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        public SqlCeDataReader ExecuteReader()
        {
            lock (Connection.Sync)
            {
                using (SqliteCommand cmd = Build(CommandText))
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    DataTable table = new DataTable();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        table.Columns.Add(reader.GetName(i), typeof(object));
                    }
                    object[] values = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        table.Rows.Add(values);
                    }
                    return new SqlCeDataReader(table);
                }
            }
        }

        /// <summary>TableDirect: CommandText names a table whose rows are inserted by column position.</summary>
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            // SQL CE also opens result sets over Text queries; this stub throws
            // NotSupportedException for them.
            if (CommandType != CommandType.TableDirect)
            {
                throw new NotSupportedException("Only TableDirect result sets are supported");
            }
            List<string> columns = new List<string>();
            lock (Connection.Sync)
            {
                using (SqliteCommand cmd = Build("PRAGMA table_info(\"" + CommandText.Replace("\"", "\"\"") + "\")"))
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        columns.Add(reader.GetString(1));
                    }
                }
            }
            if (columns.Count == 0)
            {
                throw new SqlCeException("The table does not exist: " + CommandText);
            }
            return new SqlCeResultSet(this, columns);
        }

        /// <summary>
        /// Empty here, unlike SQL CE, whose Dispose frees the command; each SQLite command is made
        /// and disposed inside one execute.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class SqlCeUpdatableRecord
    {
        internal readonly object[] Values;

        internal SqlCeUpdatableRecord(int count)
        {
            Values = new object[count];
        }

        public void SetValue(int ordinal, object value)
        {
            Values[ordinal] = value;
        }
    }

    public sealed class SqlCeResultSet : IDisposable
    {
        private readonly SqlCeCommand _command;
        private readonly List<string> _columns;

        internal SqlCeResultSet(SqlCeCommand command, List<string> columns)
        {
            _command = command;
            _columns = columns;
        }

        public SqlCeUpdatableRecord CreateRecord()
        {
            return new SqlCeUpdatableRecord(_columns.Count);
        }

        /// <summary>Inserts the values that were set; columns left unset take their defaults.</summary>
        public void Insert(SqlCeUpdatableRecord record)
        {
            List<string> names = new List<string>();
            List<string> marks = new List<string>();
            lock (_command.Connection.Sync)
            {
                using (SqliteCommand cmd = _command.Build(""))
                {
                    for (int i = 0; i < _columns.Count; i++)
                    {
                        if (record.Values[i] == null)
                        {
                            continue;
                        }
                        names.Add("\"" + _columns[i] + "\"");
                        marks.Add("@p" + i);
                        cmd.Parameters.Add(new SqliteParameter("@p" + i, record.Values[i]));
                    }
                    cmd.CommandText = "INSERT INTO \"" + _command.CommandText + "\" (" + string.Join(", ", names.ToArray()) + ") VALUES (" + string.Join(", ", marks.ToArray()) + ")";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A reader over rows read in full when the command ran.</summary>
    public sealed class SqlCeDataReader : IDisposable
    {
        private readonly DataTable _table;
        private int _row = -1;

        internal SqlCeDataReader(DataTable table)
        {
            _table = table;
        }

        public bool IsClosed { get; private set; }

        public int FieldCount
        {
            get { return _table.Columns.Count; }
        }

        public bool Read()
        {
            if (IsClosed)
            {
                throw new InvalidOperationException("The reader is closed");
            }
            return ++_row < _table.Rows.Count;
        }

        public object GetValue(int i)
        {
            return _table.Rows[_row][i];
        }

        /// <summary>
        /// Convert accepts any convertible value here, while SQL CE's typed getters expect the
        /// column's own type.
        /// </summary>
        public bool GetBoolean(int i)
        {
            return Convert.ToBoolean(GetValue(i));
        }

        public byte GetByte(int i)
        {
            return Convert.ToByte(GetValue(i));
        }

        public int GetInt32(int i)
        {
            return Convert.ToInt32(GetValue(i));
        }

        public string GetString(int i)
        {
            return Convert.ToString(GetValue(i));
        }

        public void Close()
        {
            IsClosed = true;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public sealed class SqlCeDataAdapter : IDisposable
    {
        private readonly SqlCeCommand _command;

        public SqlCeDataAdapter(SqlCeCommand command)
        {
            _command = command;
        }

        public int Fill(DataSet dataSet)
        {
            lock (_command.Connection.Sync)
            {
                using (SqliteCommand cmd = _command.Build(_command.CommandText))
                using (SqliteDataAdapter adapter = new SqliteDataAdapter(cmd))
                {
                    return adapter.Fill(dataSet);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
