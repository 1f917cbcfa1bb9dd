/*
 * Signs a user in from the command line and reports what the database holds. When the file named
 * by the shared connection is missing, it is created and filled from the schema script first. A
 * user that ValidateUser does not find is inserted and then looked up again, so that the password
 * check has an id. The program then prints the users, backs the database up and prints the
 * backups.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using log4net;

using CDP_Database;

namespace CDP_Example
{
    /// <summary>
    /// Example: signs a user in (adding the user first when unknown), lists the users, backs up the database
    /// and lists the backups. Usage: CDP-Example.exe UserName Password
    /// </summary>
    public class cProgram
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: CDP-Example.exe UserName Password");
                // A wrong argument count ends with exit code 1 before any database work; success
                // returns 0.
                return 1;
            }

            // Database file, key file and backups sit beside the program
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            SqlCeConnection conn = cDBConnection.Instance.getConnection();
            // A relative database path is resolved against the current directory set just above.
            if (File.Exists(conn.Database) == false)
            {
                CreateDatabase(conn);
                Console.WriteLine("Database created: " + conn.Database);
            }

            string UserId;
            if (cDBOperations.ValidateUser(args[0], out UserId) == false)
            {
                // Values are SQL literals
                cDBOperations.AddUser(Literal(args[0]), Literal(args[1]), Literal(DateTime.Today.AddYears(1).ToString("yyyy-MM-dd")), "0", "0", Literal(DateTime.Today.ToString("yyyy-MM-dd")), "NULL");
                // The second lookup is what fills UserId for the row just added; ValidatePassword
                // below needs it.
                cDBOperations.ValidateUser(args[0], out UserId);
                Console.WriteLine("User added: " + args[0]);
            }

            if (cDBOperations.ValidatePassword(UserId, args[1]))
                Console.WriteLine("Password is valid");
            else
                Console.WriteLine("Password is not valid");

            Console.WriteLine("Users:");
            foreach (DataRow row in cDBOperations.GetUsersData().Rows)
                Console.WriteLine("  " + row["UserId"] + " " + row["UserName"]);

            cDBMaintenance.BackupDatabase();
            Console.WriteLine("Backups:");
            foreach (FileInfo file in cDBMaintenance.GetBackups())
                Console.WriteLine("  " + file.Name);

            if (log.IsInfoEnabled)
                log.Info("Example done");

            return 0;
        }

        /// <summary>
        /// Create the database file and run each statement of the shipped schema on it
        /// </summary>
        private static void CreateDatabase(SqlCeConnection conn)
        {
            new SqlCeEngine(conn.ConnectionString).CreateDatabase();

            conn.Open();
            try
            {
                // Every ';' in the schema file cuts a statement, so no statement may contain ';'
                // itself; blank pieces, such as the text after the last ';', are skipped.
                foreach (string statement in File.ReadAllText("Database/CDP-Database.sql").Split(';'))
                {
                    if (statement.Trim().Length > 0)
                        new SqlCeCommand { Connection = conn, CommandText = statement }.ExecuteNonQuery();
                }
            }
            finally
            {
                // The shared connection is left closed even when a statement throws.
                conn.Close();
            }
        }

        private static string Literal(string sValue)
        {
            // Quotes are doubled inside the literal: O'Brien becomes 'O''Brien'.
            return "'" + sValue.Replace("'", "''") + "'";
        }
    }
}
