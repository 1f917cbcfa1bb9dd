using System;
using System.Data.SqlServerCe;

using log4net;

namespace CDP_Database
{
    /// <summary>
    /// -- SINGLETON PATTERN
    /// Database Connection := get Connection
    /// </summary>
    public sealed class cDBConnection
    {
        // Create a logger for use in this class
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Static Access to instance / default instance
        /// </summary>
        private static readonly cDBConnection instance = new cDBConnection();

        /// <summary>
        /// Instantiate a connection
        /// </summary>
        private readonly SqlCeConnection con = new SqlCeConnection();

        /// <summary>
        /// Static ctor - initialize static members on first use
        /// </summary>
        static cDBConnection()
        {
        }

        /// <summary>
        /// Ctor is private - You cannot instantiate this class !
        /// </summary>
        private cDBConnection()
        {
        }

        /// <summary>
        /// Returns the instance
        /// </summary>
        public static cDBConnection Instance {
            get {
                
                if (log.IsInfoEnabled)
                    log.Info("Get cDBConnection.Instance"); 
                
                return instance; 
            } 
        }

        /// <summary>
        /// Returns the SQL connection to database
        /// </summary>
        public SqlCeConnection getConnection()
        {

            string dbPass = string.Empty;
            string connectString = string.Empty;

            try
            {

                // Get Decrypted Password
                dbPass = NorsaLia.cApplicationConfiguration.getDecryptedAppSettings("dbPassword");

                // Get Connection string
                connectString = NorsaLia.cApplicationConfiguration.getConnectionString("dbConnectionString");

                // To connect to database file - add decrypted password to connection string
                connectString += ";Password=" + dbPass;

                // Set connection string
                con.ConnectionString = connectString;

            }
            catch (System.Exception ex)
            {

                // Show user the error                
                NorsaLia.cErrorHandling.fErrorMessage("Error connecting to the database !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error connecting to the database", ex); 

            }

            if (log.IsInfoEnabled)
                log.Info("Get SqlCeConnection"); 
            
            // Return out connection
            return con;

        }

    }

}
