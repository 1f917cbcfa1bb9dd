/*
 * Tests for the NorsaLia helpers: settings read from this test project's App.config, decryption of
 * a setting and the error box. Each test first moves the working directory to the output folder,
 * so relative paths in the settings resolve there.
 */
using NorsaLia;
using Xunit;

namespace Tests
{
    /// <summary>
    /// NorsaLia jobs, reading this test project's App.config
    /// </summary>
    public class cNorsaLiaTests
    {
        public cNorsaLiaTests()
        {
            cTestDatabase.UseOutputFolder();
        }

        [Fact]
        public void SettingsComeFromConfigFile()
        {
            // This connection string has no password; the database connection appends the
            // decrypted one.
            Assert.Equal("Data Source=TestData/CDP-Test.sdf", cApplicationConfiguration.getConnectionString("dbConnectionString"));
            Assert.Equal("TestData/Backups/", cApplicationConfiguration.getAppSettings("dbBackupFolder"));
        }

        [Fact]
        public void MissingSettingGivesEmptyAndShowsError()
        {
            string connection = null, setting = null;
            // A missing key gives an empty string and one error box per call, in call order.
            Assert.Equal(new[] { "Error getting connection string !", "Error getting application settings !" }, cTestDatabase.MessagesShown(() =>
            {
                connection = cApplicationConfiguration.getConnectionString("NoSuchConnection");
                setting = cApplicationConfiguration.getAppSettings("NoSuchKey");
            }));
            Assert.Equal("", connection);
            Assert.Equal("", setting);
        }

        [Fact]
        public void EncryptedSettingIsDecrypted()
        {
            Assert.Equal("CDP-Sample", cApplicationConfiguration.getDecryptedAppSettings("dbPassword"));
            // Decrypting the raw setting with the key file gives the same value as
            // getDecryptedAppSettings.
            Assert.Equal("CDP-Sample", cCrypto.DecryptStringUsingXMLFile(cApplicationConfiguration.getAppSettings("dbPassword"), "CDP-SampleKey.xml"));
        }

        [Fact]
        public void ValueThatDoesNotDecryptGivesEmptyAndShowsError()
        {
            string value = null;
            // dbBackupFolder holds plain text, so decrypting it fails, gives "" and shows the
            // error.
            Assert.Equal(new[] { "Error decrypting information !" }, cTestDatabase.MessagesShown(() => value = cApplicationConfiguration.getDecryptedAppSettings("dbBackupFolder")));
            Assert.Equal("", value);
        }

        [Fact]
        public void ErrorMessageIsShownToUser()
        {
            Assert.Equal(new[] { "Disk full !" }, cTestDatabase.MessagesShown(() => cErrorHandling.fErrorMessage("Disk full !")));
        }
    }
}
