// STAND-IN for Microsoft SQL Server Compact 4.0 (see SqlServerCe.cs): what SQLite lacks of the T-SQL that
// CDP-Database and its schema send, done for real - string concatenation with +, LEN, REPLICATE, GETDATE,
// CONVERT(nchar(n), date, 12), IDENTITY (1,1) primary keys and their reset.
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeDialect
    {
        /// <summary>
        /// Turn one T-SQL statement into SQLite's SQL
        /// </summary>
        public static string Translate(string sql)
        {
            // Column declared IDENTITY (1,1) PRIMARY KEY: counts from 1, as the SQLite rowid with AUTOINCREMENT
            sql = Regex.Replace(sql, @"\bint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);

            // Identity reset: the table's next identity is 1 again
            sql = Regex.Replace(sql, @"^\s*ALTER\s+TABLE\s+\[?(\w+)\]?\s+ALTER\s+COLUMN\s+\[?\w+\]?\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s*$", "DELETE FROM sqlite_sequence WHERE name = '$1'", RegexOptions.IgnoreCase);

            // CONVERT(nchar(n), ...): the type is passed on as its length
            sql = Regex.Replace(sql, @"\bCONVERT\s*\(\s*nchar\s*\(\s*(\d+)\s*\)\s*,", "CONVERT($1,", RegexOptions.IgnoreCase);

            // + between strings concatenates (the project's SQL adds no numbers with +),
            // outside 'literals' and [names]
            StringBuilder sb = new StringBuilder(sql.Length);
            char close = '\0';
            foreach (char c in sql)
            {
                if (close != '\0')
                {
                    if (c == close)
                        close = '\0';
                }
                else if (c == '\'')
                    close = '\'';
                else if (c == '[')
                    close = ']';
                else if (c == '+')
                {
                    sb.Append("||");
                    continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Make the T-SQL functions known to every SQLite connection opened after
        /// </summary>
        public static void RegisterFunctions()
        {
            SqliteFunction.RegisterFunction(typeof(Len));
            SqliteFunction.RegisterFunction(typeof(Replicate));
            SqliteFunction.RegisterFunction(typeof(GetDate));
            SqliteFunction.RegisterFunction(typeof(Convert12));
        }

        /// <summary>
        /// LEN(s): length without trailing blanks
        /// </summary>
        [SqliteFunction(Name = "LEN", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class Len : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] is DBNull)
                    return DBNull.Value;

                return Convert.ToString(args[0], CultureInfo.InvariantCulture).TrimEnd(' ').Length;
            }
        }

        /// <summary>
        /// REPLICATE(s, n): s n times, NULL for a negative n
        /// </summary>
        [SqliteFunction(Name = "REPLICATE", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class Replicate : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] is DBNull || args[1] is DBNull || Convert.ToInt64(args[1]) < 0)
                    return DBNull.Value;

                StringBuilder sb = new StringBuilder();
                for (long i = Convert.ToInt64(args[1]); i > 0; i--)
                    sb.Append(args[0]);
                return sb.ToString();
            }
        }

        /// <summary>
        /// GETDATE(): the current date and time
        /// </summary>
        [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        private sealed class GetDate : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return DateTime.Now;
            }
        }

        /// <summary>
        /// CONVERT(n, date, 12), from CONVERT(nchar(n), date, 12): style 12 (yymmdd, the one the project uses),
        /// padded with blanks to n characters
        /// </summary>
        [SqliteFunction(Name = "CONVERT", Arguments = 3, FuncType = FunctionType.Scalar)]
        private sealed class Convert12 : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[1] is DBNull)
                    return DBNull.Value;

                int n = Convert.ToInt32(args[0]);
                // SQLite hands dates on as text, GETDATE()'s too
                DateTime date = DateTime.Parse(Convert.ToString(args[1], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                return date.ToString("yyMMdd", CultureInfo.InvariantCulture).PadRight(n).Substring(0, n);
            }
        }
    }
}
