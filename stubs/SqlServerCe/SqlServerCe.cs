// STAND-IN for Microsoft SQL Server Compact 4.0 (System.Data.SqlServerCe), which no registry serves and whose
// engine is native Windows code. It holds only the members that CDP-Database, its example and its tests call,
// and hands the work on to SQLite through Mono.Data.Sqlite: one SQLite database file per "Data Source", as
// SQL Server Compact keeps one .sdf file. SQLite here has no encryption: the "Password" of the connection
// string is taken and not enforced. SqlCeDialect (SqlCeDialect.cs) turns the T-SQL sent into SQLite's SQL.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.IO;

using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Connection to one database file
    /// </summary>
    public sealed class SqlCeConnection
    {
        /// <summary>
        /// Open SQLite connection, null while closed
        /// </summary>
        internal SqliteConnection Sqlite;

        /// <summary>
        /// Functions of SQL CE's T-SQL that SQLite lacks, bound to every connection opened after
        /// </summary>
        static SqlCeConnection()
        {
            SqlCeDialect.RegisterFunctions();
        }

        /// <summary>
        /// Keys: Data Source (the database file), Password (taken, not enforced)
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Path of the database file
        /// </summary>
        public string Database
        {
            get { return (string)new DbConnectionStringBuilder { ConnectionString = ConnectionString }["Data Source"]; }
        }

        public ConnectionState State
        {
            get { return Sqlite == null ? ConnectionState.Closed : Sqlite.State; }
        }

        /// <summary>
        /// Open the database file, which must exist (SqlCeEngine.CreateDatabase makes it)
        /// </summary>
        public void Open()
        {
            Sqlite = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Database, FailIfMissing = true }.ToString());
            Sqlite.Open();
        }

        public void Close()
        {
            if (Sqlite != null)
            {
                Sqlite.Dispose();
                Sqlite = null;
            }
        }
    }

    /// <summary>
    /// One T-SQL statement on an open connection
    /// </summary>
    public sealed class SqlCeCommand : IDisposable
    {
        public SqlCeConnection Connection { get; set; }

        public CommandType CommandType { get; set; }

        public string CommandText { get; set; }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = ToSqlite())
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the query and returns its rows
        /// </summary>
        public SqlCeDataReader ExecuteReader()
        {
            DataTable table = new DataTable();
            using (SqliteCommand command = ToSqlite())
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(command))
            {
                adapter.Fill(table);
            }
            return new SqlCeDataReader(table);
        }

        public void Dispose()
        {
        }

        private SqliteCommand ToSqlite()
        {
            return new SqliteCommand(SqlCeDialect.Translate(CommandText), Connection.Sqlite);
        }
    }

    /// <summary>
    /// Rows that a query returned, read from a copy taken before the connection closes
    /// </summary>
    public sealed class SqlCeDataReader : DbDataReader
    {
        private readonly DataTableReader rows;

        internal SqlCeDataReader(DataTable table)
        {
            rows = table.CreateDataReader();
        }

        public override int Depth => rows.Depth;
        public override int FieldCount => rows.FieldCount;
        public override bool HasRows => rows.HasRows;
        public override bool IsClosed => rows.IsClosed;
        public override int RecordsAffected => rows.RecordsAffected;
        public override object this[int ordinal] => rows[ordinal];
        public override object this[string name] => rows[name];
        public override void Close() => rows.Close();
        public override bool GetBoolean(int ordinal) => rows.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => rows.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => rows.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => rows.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => rows.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => rows.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => rows.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => rows.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => rows.GetDouble(ordinal);
        public override IEnumerator GetEnumerator() => rows.GetEnumerator();
        public override Type GetFieldType(int ordinal) => rows.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => rows.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => rows.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => rows.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => rows.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => rows.GetInt64(ordinal);
        public override string GetName(int ordinal) => rows.GetName(ordinal);
        public override int GetOrdinal(string name) => rows.GetOrdinal(name);
        public override DataTable GetSchemaTable() => rows.GetSchemaTable();
        public override string GetString(int ordinal) => rows.GetString(ordinal);
        public override object GetValue(int ordinal) => rows.GetValue(ordinal);
        public override int GetValues(object[] values) => rows.GetValues(values);
        public override bool IsDBNull(int ordinal) => rows.IsDBNull(ordinal);
        public override bool NextResult() => rows.NextResult();
        public override bool Read() => rows.Read();
    }

    /// <summary>
    /// Database file operations
    /// </summary>
    public sealed class SqlCeEngine
    {
        private readonly SqlCeConnection con = new SqlCeConnection();

        public SqlCeEngine(string connectionString)
        {
            con.ConnectionString = connectionString;
        }

        /// <summary>
        /// Make a new, empty database file
        /// </summary>
        public void CreateDatabase()
        {
            if (File.Exists(con.Database))
                throw new IOException("The database file already exists: " + con.Database);

            SqliteConnection.CreateFile(con.Database);
        }

        /// <summary>
        /// Compact the database file in place (null); a destination is not supported here
        /// </summary>
        public void Compact(string connectionString)
        {
            if (connectionString != null)
                throw new NotSupportedException("Compact to another file");

            con.Open();
            try
            {
                new SqlCeCommand { Connection = con, CommandText = "VACUUM" }.ExecuteNonQuery();
            }
            finally
            {
                con.Close();
            }
        }
    }
}
