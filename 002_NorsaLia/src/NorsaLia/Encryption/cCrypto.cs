using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Reflection;
using log4net;
using System.Windows.Forms;
using System.Resources;

namespace NorsaLia
{
    /// <summary>
    /// Every method here reports failures through cErrorHandling.fErrorMessage and the log, then
    /// returns an empty string. Callers therefore cannot tell a failed decryption from an empty
    /// plaintext.
    /// </summary>
    public class cCrypto
    {

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// FUNCTION: decrypt a string
        /// </summary>
        /// <param name="EncryptedValue">The value for decrypting</param>
        /// <returns>Decrypted value</returns>
        protected internal static string Decrypt(string EncryptedValue)
        {
            string value = string.Empty;
            try
            {
                // The key file path is itself stored encrypted in the "dbPath" app setting. If
                // GetPath fails it returns an empty string, which the XML method's own check
                // rejects, so the result is again an empty string.
                value = DecryptStringUsingXMLFile(EncryptedValue, GetPath());
            }
            catch (Exception ex)
            {
                cErrorHandling.fErrorMessage("Error decrypting information !");
                //Logger
                if (log.IsErrorEnabled)
                {
                    log.Error("Error decrypting information", ex);
                }
                return string.Empty;
            }
            //Logger
            if (log.IsInfoEnabled)
            {
                log.Info("Information decrypted");
            }
            return value;
        }


        /// <summary>
        /// FUNCTION: decrypt a string using RSA encryption and a key container
        /// </summary>
        /// <param name="decryptValue">The base-64 encoded data to be decrypted</param>
        /// <param name="privateKey">The name of the key container holding the key</param>
        /// <returns>decrypted value</returns>
        private static string DecryptStringUsingRegistryKey(string decryptValue, string privateKey)
        {
            string value = string.Empty;
            try
            {

                if (String.IsNullOrEmpty(privateKey))
                {
                    throw new ArgumentNullException("You must provide the name of the registry key for the public key");
                }

                // Provider type 1 is PROV_RSA_FULL. The container name selects a key persisted
                // under that name, so the value must have been encrypted with that container's
                // public key.
                System.Security.Cryptography.CspParameters p = new System.Security.Cryptography.CspParameters(1);
                p.KeyContainerName = privateKey;
                p.ProviderName = "Microsoft Strong Cryptographic Provider";
                RSACryptoServiceProvider RSAalg = new RSACryptoServiceProvider(p);

                byte[] decodeBytes = Convert.FromBase64String(decryptValue);
                // Passing false selects PKCS#1 v1.5 padding instead of OAEP, and it has to match
                // the padding used when encrypting. The decoded input must be exactly one
                // key-length block, e.g. 256 bytes for a 2048-bit key.
                byte[] decryptString = RSAalg.Decrypt(decodeBytes, false);
                // The plaintext bytes are read as UTF-8, so the encrypting side must have encoded
                // the text as UTF-8.
                value = Encoding.UTF8.GetString(decryptString);

            }
            catch (Exception ex)
            {
                cErrorHandling.fErrorMessage("Error decrypting information !");
                //Logger
                if (log.IsErrorEnabled)
                {
                    log.Error("Error decrypting information", ex);
                }
                return string.Empty;
            }
            //Logger
            if (log.IsInfoEnabled)
            {
                log.Info("Information decrypted using registry key");
            }
            return value;
        }


        /// <summary>
        /// FUNCTION: decrypt a string using RSA encryption and values taken from on XML File
        /// </summary>
        /// <param name="decryptValue">The base-64 encoded data to be decrypted</param>
        /// <param name="privateKeyPath">The path and the name of the private key XML file</param>
        /// <returns>decrypted value</returns>
        public static string DecryptStringUsingXMLFile(string decryptValue, string privateKeyPath)
        {
            string value = string.Empty;
            try
            {

                if (String.IsNullOrEmpty(privateKeyPath))
                {
                    throw new ArgumentNullException("You must provide the name of the registry key for the public key");
                }

                // Read in the private key XML file as this is a full RSA parameter set
                string fileContent;
                using (StreamReader reader = new StreamReader(privateKeyPath))
                {
                    fileContent = reader.ReadToEnd();
                }
                
                // No KeyContainerName is set, so the provider starts with a temporary key that
                // FromXmlString then replaces with the key from the file.
                System.Security.Cryptography.CspParameters p = new System.Security.Cryptography.CspParameters(1);
                p.ProviderName = "Microsoft Strong Cryptographic Provider";
                RSACryptoServiceProvider RSAalg = new RSACryptoServiceProvider(p);
                // The XML must include the private parameters (D, P, Q and so on). A public-only
                // key still imports, but Decrypt then throws and the method returns an empty
                // string.
                RSAalg.FromXmlString(fileContent);

                byte[] decodeBytes = Convert.FromBase64String(decryptValue);
                byte[] decryptString = RSAalg.Decrypt(decodeBytes, false);
                value = Encoding.UTF8.GetString(decryptString);

            }
            catch (Exception ex)
            {
                cErrorHandling.fErrorMessage("Error decrypting information !");
                //Logger
                if (log.IsErrorEnabled)
                {
                    log.Error("Error decrypting information", ex);
                }
                return string.Empty;
            }
            //Logger
            if (log.IsInfoEnabled)
            {
                log.Info("Information decrypted using XML file");
            }
            return value;
        }


        /// <summary>
        /// FUNCTION: get the private key path
        /// </summary>
        /// <returns>path of the private key file</returns>
        private static string GetPath()
        {
            using (MD5CryptoServiceProvider md = new MD5CryptoServiceProvider())
            {
                try
                {
                    byte[] data = Convert.FromBase64String(cApplicationConfiguration.getAppSettings("dbPath"));
                    byte[] keys;
                    // The 3DES key is the MD5 hash of "CompanyName - ProductName" taken from the
                    // assembly attributes, e.g. "A - B" for company A and product B. MD5 yields 16
                    // bytes, which 3DES takes as a two-key key. Changing either name changes the
                    // key, and the stored "dbPath" value no longer decrypts.
                    keys = md.ComputeHash(UTF8Encoding.UTF8.GetBytes(Application.CompanyName + " - " + Application.ProductName));
                    md.Clear();
                    // Creating the instance of TripleDESCryptoServiceProvider 
                    TripleDESCryptoServiceProvider tripleDES = new TripleDESCryptoServiceProvider();
                    // Passing the encryption key to TripleDESCryptoServiceProvider
                    tripleDES.Key = keys;
                    // Setting cipher mode as ECB
                    tripleDES.Mode = CipherMode.ECB;
                    // Setting padding mode as PKCS7
                    tripleDES.Padding = PaddingMode.PKCS7;
                    // Calling TripleDESCryptoServiceProvider function to decrypt the encrypted value
                    ICryptoTransform cTransform = tripleDES.CreateDecryptor();
                    // ECB mode and PKCS7 padding must match how "dbPath" was encrypted. A
                    // mismatch, or input that is not a multiple of 8 bytes, throws here and the
                    // path comes back empty.
                    byte[] resultArray = cTransform.TransformFinalBlock(data, 0, data.Length);
                    tripleDES.Clear();
                    //Logger
                    if (log.IsInfoEnabled)
                    {
                        log.Info("Information decrypted");
                    }
                    return UTF8Encoding.UTF8.GetString(resultArray, 0, resultArray.Length);
                }
                catch (Exception ex)
                {
                    cErrorHandling.fErrorMessage("Error decrypting information !");
                    //Logger
                    if (log.IsErrorEnabled)
                    {
                        log.Error("Error decrypting information", ex);
                    }
                    return string.Empty;
                }
            }
        }
    }
}
