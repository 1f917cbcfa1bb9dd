using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;

using log4net;

using NorsaLia;

namespace CDP_Database
{
    /// <summary>
    /// Database Maintenance Actions :
    /// - Backup
    /// - Restore
    /// - Compact
    /// - Clear
    /// </summary>
    public class cDBMaintenance
    {
        // Create a logger for use in this class
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        #region Methods - Private

        /// <summary>
        /// Close the connection to database
        /// </summary>
        private static bool KillConnections()
        {

            try
            {

                // Get Connection to database file
                SqlCeConnection conn = cDBConnection.Instance.getConnection();

                // If connection is null, return false
                // Error logging happens in cDBConnection.Instance.getConnection()
                if (conn == null)
                    return false;

                // If connection is open - close connection
                if (conn.State == System.Data.ConnectionState.Open)
                    conn.Close();

                // Return true
                return true;

            }
            catch (System.Exception ex)
            {

                // Show user error
                cErrorHandling.fErrorMessage("Error closing connections to database !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error closing connections to database", ex); 
                
                return false;
            }

        }

        /// <summary>
        /// Get database name
        /// </summary>
        private static string GetDatabaseName()
        {

            try
            {

                // Get Connection to database file
                SqlCeConnection conn = cDBConnection.Instance.getConnection();

                // If connection is null, return empty string
                // Error logging happens in cDBConnection.Instance.getConnection()
                if (conn == null)
                    return "";

                // Return out database name
                return conn.Database;

            }
            catch (System.Exception ex)
            {

                // Show user error
                cErrorHandling.fErrorMessage("Error getting database name !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error getting database name", ex); 
                
                return "";
            }

        }

        /// <summary>
        /// Get connection string
        /// </summary>
        private static string GetConnectionString()
        {

            try
            {

                // Get Connection to database file
                SqlCeConnection conn = cDBConnection.Instance.getConnection();

                // If connection is null, return empty string
                // Error logging happens in cDBConnection.Instance.getConnection()
                if (conn == null)
                    return "";

                // Return connection string
                return conn.ConnectionString;

            }
            catch (System.Exception ex)
            {

                // Show user error
                cErrorHandling.fErrorMessage("Error getting connection string !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error getting connection string", ex); 
                
                return "";
            }

        }

        #endregion


        #region Methods - Public

        /// <summary>
        /// Backup database
        /// </summary>
        public static bool BackupDatabase()
        {

            try
            {

                // Get database file
                string sDatabaseFile = GetDatabaseName();

                // If database file not existing, return false
                if (sDatabaseFile == "")
                    return false;

                // Get output folder - stored in configuration file;
                // key = dbBackupFolder
                string sBackupFolder = cApplicationConfiguration.getAppSettings("dbBackupFolder");

                // If backup folder is not existing, return false
                if (sBackupFolder == "")
                    return false;

                // If backup folder not existing, then create it first
                if (Directory.Exists(sBackupFolder) == false)
                    Directory.CreateDirectory(sBackupFolder);

                string sOutputFile;

                if (KillConnections() == true)
                {

                    // Name of backup = Database name + date/time in Binary format for a distinct name
                    sOutputFile = 
                        sBackupFolder + "CDP-DatabaseBackup" + 
                        System.DateTime.Now.ToBinary().ToString() + ".sdf";

                    // Copy Database File
                    File.Copy(sDatabaseFile, sOutputFile);

                    return true;

                }
                else
                {

                    return false;
                }


            }
            catch (System.Exception ex)
            {

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error backing up database", ex); 
                
                return false;
            }
        }

        /// <summary>
        /// Get Database backups
        /// </summary>
        public static System.IO.FileInfo[] GetBackups()
        {

            try
            {

                // Get output folder - stored in configuration file;
                // key = dbBackupFolder
                string sBackupFolder = cApplicationConfiguration.getAppSettings("dbBackupFolder");

                // Get Folder
                DirectoryInfo dir = new DirectoryInfo(sBackupFolder);

                // Return files
                return dir.GetFiles("*.sdf");

            }
            catch (System.Exception ex)
            {

                // Show user error
                cErrorHandling.fErrorMessage("Error getting database backups !");

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error getting database backups", ex); 

                return null;
            }

        }

        /// <summary>
        /// Restore database from file
        /// </summary>
        public static bool RestoreDatabase(string sSourceFile)
        {

            try
            {

                // Get database file
                string sDatabaseFile = GetDatabaseName();

                // If database file not existing, return false
                if (sDatabaseFile == "")
                    return false;

                if (KillConnections() == true)
                {

                    // Copy Backup File to Database File and overwrite
                    File.Copy(sSourceFile, sDatabaseFile, true);

                    return true;
                }
                else
                {
                    return false;

                }

            }
            catch (System.Exception ex)
            {

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error restoring database", ex); 

                return false;
            }

        }

        /// <summary>
        /// Compact database
        /// </summary>
        public static bool CompactDatabase()
        {

            try
            {

                // Get connection string
                string sConnectionString = GetConnectionString();

                // If connection string not found, return false
                if (sConnectionString == "")
                    return false;

                // Get connection to database
                SqlCeEngine engine = new SqlCeEngine(sConnectionString);

                // Compact database
                engine.Compact(null);

                return true;

            }
            catch (System.Exception ex)
            {

                // Log Error
                if (log.IsErrorEnabled)
                    log.Error("Error compacting database", ex); 

                return false;
            }

        }

        /// <summary>
        /// Clear all data from database.
        /// This action removes all data from all tables, and resets all identity fields.
        /// </summary>
        public static bool EmptyDatabase()
        {

            try
            {

                // Clear all data from all tables
                // Table with no identity column gets no identity reset
                if (cDBOperations.TruncateTable("Travels_Flights", "TravelToFlightsId") == false)
                {
                    return false;
                }

                if (cDBOperations.TruncateTable("Flights", "FlighId") == false)
                {
                    return false;
                }

                if (cDBOperations.TruncateTable("Airlines", "AirlineId") == false)
                {
                    return false;
                }

                if (cDBOperations.TruncateTable("Airports", "") == false)
                {
                    return false;
                }

                if (cDBOperations.TruncateTable("TravelClasses", "TravelClassId") == false)
                {
                    return false;
                }

                if (cDBOperations.TruncateTable("Passports", "PassportId") == false)
                {
                    return false;
                }

                if (cDBOperations.TruncateTable("Persons", "PersonId") == false)
                {
                    return false;
                }

                if (cDBOperations.TruncateTable("CivilStatus", "CivilStatusId") == false)
                {
                    return false;
                }

                if (cDBOperations.TruncateTable("Gender", "GenderId") == false)
                {
                    return false;
                }

                if (cDBOperations.TruncateTable("Addresses", "AddressId") == false)
                {
                    return false;
                }

                if (cDBOperations.TruncateTable("PostalCodes", "PostalCodeId") == false)
                {
                    return false;
                }

                if (cDBOperations.TruncateTable("Cities", "CityId") == false)
                {
                    return false;
                }

                if (cDBOperations.TruncateTable("Countries", "CountryId") == false)
                {
                    return false;
                }

                if (cDBOperations.TruncateTable("AdministrativeRegions", "AdministrativeRegionId") == false)
                {
                    return false;
                }

            }
            catch (System.Exception ex)
            {

                // Log errors
                if (log.IsErrorEnabled)
                    log.Error("Error clearing database", ex); 

                return false;

            }

            return true;
        }

        #endregion

    }

}
