/*
 * Reads values from the executable's configuration file: connection strings, plain app settings,
 * and app settings decrypted through cCrypto. Each method reopens the configuration on every call,
 * shows an error message and logs on failure, and returns an empty string instead of throwing.
 */
using System;
using System.Configuration;
using System.Reflection;
using log4net;

namespace NorsaLia
{
    public class cApplicationConfiguration
    {

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static string getConnectionString(string ConnectionName)
        {
            String value = "";
            try
            {
                Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // A name missing from the file makes the indexer return null, so reading
                // ConnectionString throws and the catch returns an empty string.
                value = configuration.ConnectionStrings.ConnectionStrings[ConnectionName].ConnectionString;
            }
            catch (Exception ex)
            {
                cErrorHandling.fErrorMessage("Error getting connection string !");
                //Logger
                if (log.IsErrorEnabled)
                {
                    log.Error("Error getting connection string", ex);
                }
                return string.Empty;
            }
            //Logger
            if (log.IsInfoEnabled)
            {
                log.Info("Get connection string");
            }
            return value;
        }

        public static string getAppSettings(string Key)
        {
            String value = "";
            try
            {
                Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // A missing key likewise yields null here, so the Value access throws and the
                // caller receives an empty string.
                value = configuration.AppSettings.Settings[Key].Value;

            }
            catch (Exception ex)
            {
                cErrorHandling.fErrorMessage("Error getting application settings !");
                //Logger
                if (log.IsErrorEnabled)
                {
                    log.Error("Error getting application settings", ex);
                }
                return string.Empty;
            }
            //Logger
            if (log.IsInfoEnabled)
            {
                log.Info("Get application settings");
            }
            return value;
        }
        
        public static string getDecryptedAppSettings(string Key)
        {
            String value = "";
            try
            {
                Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // cCrypto.Decrypt finds its RSA private key file by decrypting the dbPath setting,
                // read back through getAppSettings. It catches its own failures and returns an
                // empty string, so a bad ciphertext never reaches this catch, which handles a
                // missing key or unreadable configuration.
                value = cCrypto.Decrypt(configuration.AppSettings.Settings[Key].Value);

            }
            catch (Exception ex)
            {
                cErrorHandling.fErrorMessage("Error getting application settings !");
                //Logger
                if (log.IsErrorEnabled)
                {
                    log.Error("Error getting decrypted application settings", ex);
                }
                return string.Empty;
            }
            //Logger
            if (log.IsInfoEnabled)
            {
                log.Info("Get decrypted application settings");
            }
            return value;
        }        
    }
}
