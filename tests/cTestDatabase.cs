/*
 * Builds the tests' database and captures the message boxes the code under test shows. Create
 * rebuilds TestData from nothing: it creates the file with SqlCeEngine, runs the shipped schema,
 * then inserts the seed rows, all through Execute on the connection that CDP-Database itself uses.
 * Every path is relative, so UseOutputFolder must run first, and Create calls it itself. Tests run
 * one at a time because they share one database file, one working directory and this thread's
 * message boxes.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using CDP_Database;
using Xunit;

// One database file and one message loop thread at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The tests' own database in TestData, made new from the shipped schema, with a few rows
    /// </summary>
    internal static class cTestDatabase
    {
        /// <summary>
        /// The order matters: identities count from 1, so the ids used later (CountryId 1, CityId
        /// 1, AddressId 1 and 2, PersonId 1 to 3) are those of the rows inserted before. Flight
        /// AC0100 carries persons 1 to 3, and AC0200 is the only flight to YYZ.
        /// </summary>
        private static readonly string[] Rows =
        {
            "INSERT INTO [Users] ([UserName], [UserPwd], [PwdChangeAtLogin], [IsAppAdmin]) VALUES ('CSAdmin', 'admin', 0, 1)",
            "INSERT INTO [Users] ([UserName], [UserPwd], [PwdChangeAtLogin], [IsAppAdmin]) VALUES ('alice', 'secret', 1, 0)",
            "INSERT INTO [Countries] ([CountryName]) VALUES ('Canada')",
            "INSERT INTO [Countries] ([CountryName]) VALUES ('United States')",
            "INSERT INTO [AdministrativeRegions] ([AdministrativeRegion], [AdministrativeRegionCode]) VALUES ('Ontario', 'ON')",
            "INSERT INTO [Cities] ([City], [CountryId], [AdministrativeRegionId]) VALUES ('Toronto', 1, 1)",
            "INSERT INTO [PostalCodes] ([PostalCode], [CityId]) VALUES ('M5V 2T6', 1)",
            "INSERT INTO [Addresses] ([UnitType], [UnitNumber], [StreetNumber], [StreetName], [StreetType], [StreetPostDirection], [CityId]) VALUES ('Apartment', 12, 100, 'King', 'St', 'W', 1)",
            "INSERT INTO [Addresses] ([UnitType], [StreetNumber], [StreetPredirection], [StreetName], [CityId]) VALUES ('House', 7, 'N', 'Bay', 1)",
            "INSERT INTO [Persons] ([FirstName], [MiddleName], [LastName], [DateofBirth], [Citizenship], [AddressId]) VALUES ('John', 'Adam', 'Smith', '1980-05-17', 'Canadian', 1)",
            "INSERT INTO [Persons] ([FirstName], [LastName], [DateofBirth], [Citizenship], [AddressId]) VALUES ('Mary', 'Smith', '1982-03-04', 'Canadian', 1)",
            "INSERT INTO [Persons] ([FirstName], [LastName], [DateofBirth], [Citizenship], [AddressId]) VALUES ('Li', 'Brown', '1990-12-01', 'American', 2)",
            "INSERT INTO [Passports] ([PersonId], [PassportIssueAuthority], [PassportNo], [CountryId]) VALUES (1, 'Passport Canada', 'CA111', 1)",
            "INSERT INTO [Passports] ([PersonId], [PassportIssueAuthority], [PassportNo], [CountryId]) VALUES (3, 'US Department of State', 'US333', 2)",
            "INSERT INTO [Airlines] ([AirlineCode]) VALUES ('AC')",
            "INSERT INTO [Airports] ([AirportCode], [AirportName], [CountryId]) VALUES ('YYZ', 'Toronto Pearson', 1)",
            "INSERT INTO [Airports] ([AirportCode], [AirportName], [CountryId]) VALUES ('YVR', 'Vancouver', 1)",
            "INSERT INTO [Airports] ([AirportCode], [AirportName], [CountryId]) VALUES ('JFK', 'New York JFK', 2)",
            "INSERT INTO [Flights] ([FlighCode], [FlightNo], [AirlineId], [PersonId], [AirportCodeArrival]) VALUES ('AC0100', '100', 1, 1, 'JFK')",
            "INSERT INTO [Flights] ([FlighCode], [FlightNo], [AirlineId], [PersonId], [AirportCodeArrival]) VALUES ('AC0100', '100', 1, 2, 'JFK')",
            "INSERT INTO [Flights] ([FlighCode], [FlightNo], [AirlineId], [PersonId], [AirportCodeArrival]) VALUES ('AC0100', '100', 1, 3, 'JFK')",
            "INSERT INTO [Flights] ([FlighCode], [FlightNo], [AirlineId], [PersonId], [AirportCodeArrival]) VALUES ('AC0300', '300', 1, 3, 'JFK')",
            "INSERT INTO [Flights] ([FlighCode], [FlightNo], [AirlineId], [PersonId], [AirportCodeArrival]) VALUES ('AC0200', '200', 1, 1, 'YYZ')"
        };

        /// <summary>
        /// Work in the test output folder, where the settings' relative paths point
        /// </summary>
        public static void UseOutputFolder()
        {
            // The runner's working directory may differ from the folder the test assembly runs
            // from, and the settings' relative paths resolve against the working directory.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Make the database new, as a program does (SqlCeEngine, then the schema), and write the rows
        /// </summary>
        public static void Create()
        {
            UseOutputFolder();
            // Deleting the whole folder also removes backups made by earlier tests. CreateDatabase
            // throws when the file already exists.
            if (Directory.Exists("TestData"))
                Directory.Delete("TestData", true);
            Directory.CreateDirectory("TestData");

            new SqlCeEngine(cDBConnection.Instance.getConnection().ConnectionString).CreateDatabase();
            // The schema file is split on ';', so no statement in it may hold a ';' inside a
            // literal. The empty piece after the last ';' is dropped.
            Execute(File.ReadAllText("Database/CDP-Database.sql").Split(';').Where(s => s.Trim().Length > 0).Concat(Rows).ToArray());
        }

        public static void Execute(params string[] statements)
        {
            SqlCeConnection conn = cDBConnection.Instance.getConnection();
            // One connection runs all the statements; closing it in finally also happens when a
            // statement throws, and the statements after that one are not run.
            conn.Open();
            try
            {
                foreach (string statement in statements)
                    new SqlCeCommand { Connection = conn, CommandText = statement }.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Runs the call on this thread; every message box that it shows is closed by a timer that ticks in
        /// the box's modal loop. Returns the messages shown (Mono keeps them in the box's msgbox_text).
        /// </summary>
        public static List<string> MessagesShown(Action call)
        {
            List<string> shown = new List<string>();
            // A Windows Forms timer ticks through the message loop of this thread, so its 50 ms
            // ticks run inside MessageBox.Show's modal loop while the call waits on a box.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // The open forms are copied to a list first, because closing a box changes
                    // Application.OpenForms while it is read.
                    foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                    {
                        shown.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        box.Close();
                    }
                };
                timer.Start();
                // The call runs on this thread. Disposing the timer afterwards stops its ticks, so
                // none fire during later tests.
                call();
            }
            // The texts are in the order the boxes were closed, which the tests compare to the
            // order of the calls.
            return shown;
        }
    }
}
