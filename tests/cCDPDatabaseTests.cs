/*
 * Tests for each CDP-Database job, run against a database file that is rebuilt and seeded before
 * every test. xUnit makes a new instance of the class for each test, so the constructor's rebuild
 * gives every test its own fresh rows, ids counted from 1 and an empty backup folder. The expected
 * values come from the seed rows in cTestDatabase, so changing those rows means changing these
 * assertions too. Tests that expect an error box run the call through cTestDatabase.MessagesShown,
 * which closes each box and returns its text.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;

using CDP_Database;
using Xunit;

namespace Tests
{
    /// <summary>
    /// CDP-Database jobs, each on a new test database
    /// </summary>
    public class cCDPDatabaseTests
    {
        public cCDPDatabaseTests()
        {
            cTestDatabase.Create();
        }

        /// <summary>
        /// Gives one column's values as strings in row order, so results can be compared to string
        /// arrays whatever type the column has.
        /// </summary>
        private static string[] Column(DataTable dt, string column)
        {
            return dt.Rows.Cast<DataRow>().Select(row => Convert.ToString(row[column])).ToArray();
        }

        [Fact]
        public void ConnectionAddsDecryptedPasswordToConnectionString()
        {
            // The configured connection string has no Password key (see cNorsaLiaTests), so this
            // shows the connection appends the decrypted dbPassword setting.
            Assert.Equal("Data Source=TestData/CDP-Test.sdf;Password=CDP-Sample", cDBConnection.Instance.getConnection().ConnectionString);
        }

        [Fact]
        public void SignInKnowsUserAndPassword()
        {
            string UserId;
            Assert.True(cDBOperations.ValidateUser("alice", out UserId));
            // The id is "2" because the seed inserts the admin user first and the identity counts
            // from 1.
            Assert.Equal("2", UserId);
            Assert.True(cDBOperations.ValidatePassword(UserId, "secret"));
        }

        [Fact]
        public void SignInRefusesUnknownNameAndWrongPassword()
        {
            string UserId;
            Assert.False(cDBOperations.ValidateUser("bob", out UserId));
            Assert.Equal("", UserId);
            // The password check is case-sensitive, and the right password under another user's id
            // (1, the admin) is refused.
            Assert.False(cDBOperations.ValidatePassword("2", "Secret"));
            Assert.False(cDBOperations.ValidatePassword("1", "secret"));
        }

        [Fact]
        public void UsersAreAddedUpdatedAndRead()
        {
            string UserId;
            // The values are passed as SQL literal text, quotes included, with NULL as the bare
            // word.
            Assert.True(cDBOperations.AddUser("'bob'", "'pw1'", "'2027-01-01'", "1", "0", "'2026-01-01'", "NULL"));
            Assert.True(cDBOperations.ValidateUser("bob", out UserId));
            Assert.True(cDBOperations.UpdateUser(UserId, "'bobby'", "'pw1'", "'2028-01-01'", "1", "1", "'2026-01-01'", "NULL"));
            Assert.True(cDBOperations.ChangeUserPassword(UserId, "'pw2'"));

            DataRow user = cDBOperations.GetUserData(UserId).Rows.Cast<DataRow>().Single();
            Assert.Equal("bobby", user["UserName"]);
            Assert.Equal("pw2", user["UserPwd"]);
            Assert.Equal(new DateTime(2028, 1, 1), Convert.ToDateTime(user["PwdExpiryDate"]));
            Assert.False(Convert.ToBoolean(user["PwdChangeAtLogin"]));
            Assert.True(Convert.ToBoolean(user["IsAppAdmin"]));

            // The seeded CSAdmin row is left out, yet the updated user, who is an admin too, is
            // listed, so the list does not filter on IsAppAdmin.
            Assert.Equal(new[] { "alice", "bobby" }, Column(cDBOperations.GetUsersData(), "UserName"));
        }

        [Fact]
        public void LookUpsGiveCountriesAirportsAndArrivingFlights()
        {
            Assert.Equal(new[] { "Canada", "United States" }, Column(cDBOperations.GetCountry(), "CountryName"));
            // Only the airports of country id 1 come back; JFK belongs to country 2.
            Assert.Equal(new[] { "YYZ", "YVR" }, Column(cDBOperations.GetAirports("1"), "AirportCode"));
            // The trailing blank in "JFK " still matches. AC0100 has three flight rows but appears
            // once, and AC0200 lands at YYZ. The codes are sorted because the order is not fixed.
            Assert.Equal(new[] { "AC0100", "AC0300" }, Column(cDBOperations.GetFlights("JFK "), "FlighCode").OrderBy(code => code));
        }

        [Fact]
        public void FlightReportsBuildFixedWidthColumns()
        {
            // Style 12 (yyMMdd) of today, the value the Date column is built from.
            string today = DateTime.Now.ToString("yyMMdd");

            DataTable info = cDBOperations.GetFlightInfo("AC0100");
            DataRow apartment = info.Select("AddressId = 1").Single();
            // Flight AC0100 carries three passengers but gives two rows, one per address; the
            // first two passengers share address 1.
            Assert.Equal(2, info.Rows.Count);
            Assert.Equal("AC 100   ", apartment["AirLineFlightNo"]);
            Assert.Equal("12 100 King St W", apartment["Address"]);
            // The house address has no unit and a pre-direction, and the missing parts leave no
            // extra blanks.
            Assert.Equal("7 N Bay", info.Select("AddressId = 2").Single()["Address"]);
            // The report columns are padded with blanks to a fixed width: Toronto (7 letters) gets
            // 3 blanks, and the 6-digit date gets 2.
            Assert.Equal("Toronto   ", apartment["City"]);
            Assert.Equal("Canada   ", apartment["CountryName"]);
            Assert.Equal("ON  ", apartment["AdministrativeRegionCode"]);
            Assert.Equal("M5V 2T6", apartment["PostalCode"]);
            Assert.Equal(today + "  ", apartment["Date"]);

            DataTable single = cDBOperations.GetSingleFlightInfo("AC0100");
            // Name is last name, first name, middle initial, padded to one width. Birth dates are
            // yyMMdd, for example 1980-05-17 gives 800517.
            Assert.Equal(new[] { "Smith John A              ", "Smith Mary                ", "Brown Li                  " }, Column(single, "Name"));
            Assert.Equal(new[] { "800517", "820304", "901201" }, Column(single, "DateofBirth"));
            Assert.Equal("Canadian    ", single.Rows[0]["Citizenship"]);
            Assert.Equal("AC 100   ", single.Rows[0]["AirLineFlightNo"]);

            DataTable us = cDBOperations.GetUSFlightInfo("AC0100");
            Assert.Equal(new[] { "John", "Li" }, Column(us, "FirstName"));
            // The passenger with no middle name gets a single blank, not an empty value.
            Assert.Equal(new[] { "Adam", " " }, Column(us, "MiddleName"));
            // Only passengers with a passport row are listed; the second seeded passenger has
            // none.
            Assert.Equal(new[] { "Canada", "United States" }, Column(us, "CountryName"));
            Assert.Equal("Ontario", us.Rows[0]["State"]);
            Assert.Equal("CA111", us.Rows[0]["PassportNo"]);
            Assert.Equal("800517", us.Rows[0]["DateofBirth"]);

            DataTable addresses = cDBOperations.GetAddresses("AC0100");
            Assert.Equal(new[] { "1", "2" }, Column(addresses, "AddressId"));
            Assert.Equal(new[] { 1, 1 }, addresses.Rows.Cast<DataRow>().Select(row => Convert.ToInt32(row["NrRec"])).ToArray());

            // The persons living at address id 1, in id order.
            DataTable persons = cDBOperations.GetPersons("1");
            Assert.Equal(new[] { "1", "2" }, Column(persons, "PersonId"));
            Assert.Equal(new[] { "Smith John A              ", "Smith Mary                " }, Column(persons, "Name"));
            Assert.Equal("820304", persons.Rows[1]["DateofBirth"]);
            Assert.Equal("Canadian    ", persons.Rows[1]["Citizenship"]);
        }

        [Fact]
        public void UnknownFlightCodeGivesEmptyTable()
        {
            // An unknown code gives an empty table, not null and no error box.
            Assert.Equal(0, cDBOperations.GetFlightInfo("XX9999").Rows.Count);
        }

        [Fact]
        public void BackupIsListedAndRestoreBringsOldRowsBack()
        {
            Assert.True(cDBMaintenance.BackupDatabase());
            FileInfo[] backups = cDBMaintenance.GetBackups();
            Assert.Single(backups);
            // The constructor deleted TestData, so this backup is the only one. Its folder is the
            // dbBackupFolder setting resolved to a full path.
            Assert.Equal(Path.GetFullPath("TestData/Backups"), backups[0].DirectoryName);

            string UserId;
            Assert.True(cDBOperations.AddUser("'bob'", "'pw'", "NULL", "0", "0", "NULL", "NULL"));
            Assert.True(cDBMaintenance.RestoreDatabase(backups[0].FullName));
            // The user added after the backup is gone once the backup is restored, while the
            // seeded rows are back.
            Assert.False(cDBOperations.ValidateUser("bob", out UserId));
            Assert.True(cDBOperations.ValidateUser("alice", out UserId));
        }

        [Fact]
        public void CompactShrinksFileAndKeepsRows()
        {
            // Rows over several pages, then deleted: their pages stay in the file until it is compacted
            cTestDatabase.Execute(Enumerable.Range(0, 300).Select(i => "INSERT INTO [Passports] ([PassportIssueAuthority]) VALUES ('US Department of State')").ToArray());
            // The 300 inserted rows fill several pages. TruncateTable deletes them, and their
            // pages stay in the file until it is compacted.
            Assert.True(cDBOperations.TruncateTable("Passports", "PassportId"));
            long before = new FileInfo("TestData/CDP-Test.sdf").Length;

            Assert.True(cDBMaintenance.CompactDatabase());
            Assert.True(new FileInfo("TestData/CDP-Test.sdf").Length < before);
            // Compacting keeps the rows of other tables.
            Assert.Equal(2, cDBOperations.GetCountry().Rows.Count);
        }

        [Fact]
        public void EmptyDatabaseKeepsUsersAndRestartsIdentities()
        {
            // EmptyDatabase clears the data tables but keeps the Users rows.
            Assert.True(cDBMaintenance.EmptyDatabase());
            Assert.Equal(0, cDBOperations.GetCountry().Rows.Count);
            Assert.Empty(cDBOperations.GetFlights("JFK").Rows);
            Assert.Equal(new[] { "alice" }, Column(cDBOperations.GetUsersData(), "UserName"));

            cTestDatabase.Execute("INSERT INTO [Countries] ([CountryName]) VALUES ('Mexico')");
            // The new country gets id 1, which shows the identity was restarted and not just the
            // rows deleted.
            Assert.Equal("1", Column(cDBOperations.GetCountry(), "CountryId").Single());
        }

        [Fact]
        public void TruncateTableWithoutNameGivesFalseAndShowsError()
        {
            bool bRetVal = true;
            // A blank table name makes the job return false and show exactly one error box.
            Assert.Equal(new[] { "There was an error deleting data from table !" }, cTestDatabase.MessagesShown(() => bRetVal = cDBOperations.TruncateTable(" ", "")));
            Assert.False(bRetVal);
        }
    }
}
