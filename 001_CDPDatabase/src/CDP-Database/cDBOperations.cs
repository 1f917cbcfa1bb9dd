/*
 * Runs the application's reads and writes against a SQL Server Compact database: user login and
 * maintenance on the Users table, lookups of countries, airports and flights, and fixed-width
 * passenger and address reports for a flight code. Each public method follows the same path: take
 * the shared connection from cDBConnection.Instance, give up with false or null if there is none,
 * build either column and condition lists or a full SQL text, and hand them to cDBCommandsHelper.
 * An exception is shown to the user through cErrorHandling.fErrorMessage, logged, and turned into
 * false or null, so callers only check the return value. Text arguments placed inside quoted
 * literals pass through EscapeSqlString first, while id arguments are appended as they are.
 */
using System;
using System.Data;
using System.Reflection;
using System.Data.SqlServerCe;
using System.Text;
using log4net;

using NorsaLia;

namespace CDP_Database
{
	/// <summary>
	/// Database operations.
	/// </summary>
	public class cDBOperations
	{
		//creates the logging object
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Escapes a value for use inside a quoted SQL string literal.
		/// </summary>
		/// <param name="sValue">0: The value to escape.</param>
		/// <returns>The escaped value, NULL if the value is NULL.</returns>
		private static string EscapeSqlString(string sValue)
		{
			// A null value stays null instead of throwing; the concatenations that use the result
			// then add nothing between the quotes, because concatenating null in C# yields an
			// empty string.
			if (sValue == null)
			{
				return(null);
			}

			// Doubling each single quote keeps it inside the literal, e.g. O'Neil becomes O''Neil,
			// which SQL reads back as O'Neil.
			return sValue.Replace("'", "''");
		}

		/// <summary>
		/// Validate user.
		/// </summary>
		/// <param name="UserName">0: Validate the user with this UserName.</param>
		/// <param name="UserId">1: Return the UserId for this user.</param>
		/// <returns>TRUE if successful, FALSE otherwise.</returns>
		public static bool ValidateUser(string UserName, out string UserId)
		{
			// An out parameter must be assigned before any return, so every failure path below
			// leaves UserId as an empty string.
			UserId = "";

			if (log.IsInfoEnabled)
			{
				log.Info("Validate user " + UserName);
			}

			try
			{
				SqlCeConnection conn;

				// The methods share the connection handed out by the cDBConnection singleton; a
				// null connection means no query can run, and the method reports failure without a
				// message or log entry.
				conn = cDBConnection.Instance.getConnection();
				if (conn == null)
				{
					return(false);
				}

				string[] sColumnsToSelect = {"UserId"};
				string sTable = "Users";
				// The user name is compared as an escaped, quoted literal, so a name containing an
				// apostrophe still forms valid SQL.
				string sConditionColumnList = "[UserName] = '" + EscapeSqlString(UserName) + "'";

				DataTable dt = cDBCommandsHelper.commandSelect(conn, sColumnsToSelect, sTable, sConditionColumnList); 

				// A null table from the helper gives false, just like an empty table below.
				if (dt == null)
				{
					return(false);
				}

				// No matching row means the name is unknown; this is a normal false, not an error,
				// so no message is shown.
				if (dt.Rows.Count == 0)
				{
					return(false);
				}

				// If several rows share the name, only the first row's UserId is returned;
				// ToString turns the column value into the text that ValidatePassword, GetUserData
				// and the update methods take as UserId.
				UserId = dt.Rows[0]["UserId"].ToString();

			}
			catch(Exception ex)
			{
				// Failures are shown to the user here and also logged with the exception, and the
				// method still returns false instead of rethrowing.
				cErrorHandling.fErrorMessage("There was an error validating the user !");

				if (log.IsErrorEnabled)
				{
					log.Error("Error validating user", ex);
				}

				return(false);
			}

			return true;
		}


		/// <summary>
		/// Validate password.
		/// </summary>
		/// <param name="UserId">0: Valdiate the password for this UserId</param>
		/// <param name="UserPwd">1: The password to validate.</param>
		/// <returns>TRUE if successful, FALSE otherwise.</returns>
		public static bool ValidatePassword(string UserId, string UserPwd)
		{
			if (log.IsInfoEnabled)
			{
				log.Info("Validate password");
			}

			try
			{
				SqlCeConnection conn;

				conn = cDBConnection.Instance.getConnection();
				if (conn == null)
				{
					return(false);
				}

				string[] sColumnsToSelect = {"UserName"};
				string sTable = "Users";
				// The password is escaped and quoted, but UserId is appended without quotes, so it
				// must be plain id text such as the value ValidateUser returns; for UserId 7 and
				// password abc the condition reads [UserPwd] = 'abc' and [UserId] = 7.
				string sConditionColumnList = "[UserPwd] = '" + EscapeSqlString(UserPwd) + "' and [UserId] = " + UserId;
				DataTable dt = cDBCommandsHelper.commandSelect(conn, sColumnsToSelect, sTable, sConditionColumnList); 

				if (dt == null)
				{
					return(false);
				}

				// A match needs both the id and the password on the same row; any returned row
				// counts as valid, and the selected UserName is not used.
				if (dt.Rows.Count == 0)
				{
					return(false);
				}

			}
			catch(Exception ex)
			{
				cErrorHandling.fErrorMessage("There was an error validating the password !");

				if (log.IsErrorEnabled)
				{
					log.Error("Error validating password", ex);
				}

				return(false);
			}

			return true;
		}


		/// <summary>
		/// Get user data.
		/// </summary>
		/// <param name="UserId">0: UserId.</param>
		/// <returns>DataTable if successful, NULL otherwise.</returns>
		public static DataTable GetUserData(string UserId)
		{
			if (log.IsInfoEnabled)
			{
				log.Info("Get user data");
			}

			try
			{
				SqlCeConnection conn;

				conn = cDBConnection.Instance.getConnection();
				if (conn == null)
				{
					return(null);
				}

				string[] sColumnsToSelect = {"UserId","UserName","UserPwd","PwdExpiryDate","PwdChangeAtLogin","IsAppAdmin", "BeginDate", "EndDate"};
				string sTable = "Users";
				// As in the other id-based methods, UserId is inserted bare, so a non-numeric
				// value makes the query fail and the catch returns null.
				string sConditionColumnList = "[UserId] = " + UserId;
				
				DataTable dt = cDBCommandsHelper.commandSelect(conn, sColumnsToSelect, sTable, sConditionColumnList); 

				// The table is returned as the helper gives it, so callers must handle both null
				// and a table with no rows for an unknown id.
				return(dt);

			}
			catch(Exception ex)
			{
				cErrorHandling.fErrorMessage("There was an error getting user data !");

				if (log.IsErrorEnabled)
				{
					log.Error("Error getting user data", ex);
				}

				return(null);
			}

		}


		/// <summary>
		/// Changing the password.
		/// </summary>
		/// <param name="UserId">0: User Id.</param>
		/// <param name="UserPwd">1: New password.</param>
		/// <returns>TRUE if successful, FALSE otherwise.</returns>
		public static bool ChangeUserPassword(string UserId, string UserPwd)
		{
			// Stays false unless commandUpdate reports success, so the result reflects the
			// helper's outcome.
			bool bRetVal = false;

			if (log.IsInfoEnabled)
			{
				log.Info("Change user password");
			}

			try
			{
				SqlCeConnection conn;

				conn = cDBConnection.Instance.getConnection();
				if (conn == null)
				{
					return(false);
				}

				string[] sColumnsNamesToUpdate = {"UserPwd","PwdChangeAtLogin"};
				// Names and values are paired by position: the new password goes to UserPwd and
				// the literal 0 clears PwdChangeAtLogin in the same update.
				string[] sColumnsValuesToUpdate = {UserPwd, "0"};
				string sTable = "Users";
				string sConditionColumnList = "[UserId] = " + UserId;
				
				bRetVal = cDBCommandsHelper.commandUpdate(conn, sColumnsNamesToUpdate, sColumnsValuesToUpdate, sTable, sConditionColumnList); 

			}
			catch(Exception ex)
			{
				cErrorHandling.fErrorMessage("There was an error changing user password !");

				if (log.IsErrorEnabled)
				{
					log.Error("Error changing user password", ex);
				}

				return(false);
			}

			return bRetVal;

		}


		/// <summary>
		/// Add a user.
		/// </summary>
		/// <param name="UserName">0: Add this user name.</param>
		/// <param name="UserPwd">1: Add this password.</param>
		/// <param name="PwdExpiryDate">2: Add this expiry date.</param>
		/// <param name="PwdChangeAtLogin">3: Change password at login flag.</param>
		/// <param name="IsAppAdmin">4: Application administration flag.</param>
		/// <param name="BeginDate">5: Begin date.</param>
		/// <param name="EndDate">6: End date.</param>
		/// <returns>TRUE if successful, FALSE otherwise.</returns>
		public static bool AddUser(string UserName, string UserPwd, string PwdExpiryDate, string PwdChangeAtLogin, string IsAppAdmin, string BeginDate, string EndDate)
		{
			bool bRetVal = false;

			if (log.IsInfoEnabled)
			{
				log.Info("Add User");
			}

			try
			{
				SqlCeConnection conn;

				conn = cDBConnection.Instance.getConnection();
				if (conn == null)
				{
					return(false);
				}

				string[] sColumnsNamesToInsert = {"UserName","UserPwd","PwdExpiryDate","PwdChangeAtLogin","IsAppAdmin", "BeginDate", "EndDate"};
				// Every value is passed as text in the same order as the column names above;
				// adding or reordering a column means changing both arrays at the same index.
				// UserId is not among the inserted columns.
				string[] sColumnsValuesToInsert = {UserName, UserPwd, PwdExpiryDate, PwdChangeAtLogin, IsAppAdmin, BeginDate, EndDate};
				string sTable = "Users";
				
				bRetVal = cDBCommandsHelper.commandInsert(conn, sColumnsNamesToInsert, sColumnsValuesToInsert, sTable); 

			}
			catch(Exception ex)
			{
				cErrorHandling.fErrorMessage("There was an error adding user !");

				if (log.IsErrorEnabled)
				{
					log.Error("Error adding user", ex);
				}

				return(false);
			}

			return bRetVal;

		}


		/// <summary>
		/// Update user.
		/// </summary>
		/// <param name="UserId">0: User id to be updated.</param>
		/// <param name="UserName">1: Update this user name.</param>
		/// <param name="UserPwd">2: Update this password.</param>
		/// <param name="PwdExpiryDate">3: Update this expiry date.</param>
		/// <param name="PwdChangeAtLogin">4: Change password at login flag.</param>
		/// <param name="IsAppAdmin">5: Application administration flag.</param>
		/// <param name="BeginDate">6: Begin date.</param>
		/// <param name="EndDate">7: End date.</param>
		/// <returns>TRUE if successful, FALSE otherwise.</returns>
		public static bool UpdateUser(string UserId, string UserName, string UserPwd, string PwdExpiryDate, string PwdChangeAtLogin, string IsAppAdmin, string BeginDate, string EndDate)
		{
			bool bRetVal = false;

			if (log.IsInfoEnabled)
			{
				log.Info("Update User");
			}

			try
			{
				SqlCeConnection conn;

				conn = cDBConnection.Instance.getConnection();
				if (conn == null)
				{
					return(false);
				}

				string[] sColumnsNamesToUpdate = {"UserName","UserPwd","PwdExpiryDate","PwdChangeAtLogin","IsAppAdmin", "BeginDate", "EndDate"};
				// All seven columns are overwritten on each call, so a caller that wants to keep a
				// field must pass its current value, for instance from GetUserData.
				string[] sColumnsValuesToUpdate = {UserName, UserPwd, PwdExpiryDate, PwdChangeAtLogin, IsAppAdmin, BeginDate, EndDate};
				string sTable = "Users";
				// The condition limits the update to the row with this id; it is appended unquoted
				// like the other id conditions.
				string sConditionColumnList = "[UserId] = " + UserId;
				
				bRetVal = cDBCommandsHelper.commandUpdate(conn, sColumnsNamesToUpdate, sColumnsValuesToUpdate, sTable, sConditionColumnList); 

			}
			catch(Exception ex)
			{
				cErrorHandling.fErrorMessage("There was an error updating user !");

				if (log.IsErrorEnabled)
				{
					log.Error("Error updating user", ex);
				}

				return(false);
			}

			return bRetVal;

		}
		

		/// <summary>
		/// Get all users data.
		/// </summary>
		/// <returns>DataTable if successful, NULL otherwise.</returns>
		public static DataTable GetUsersData()
		{
			try
			{
				SqlCeConnection conn;

				conn = cDBConnection.Instance.getConnection();
				if (conn == null)
				{
					return(null);
				}

				string[] sColumnsToSelect = {"UserId","UserName","UserPwd","PwdExpiryDate","PwdChangeAtLogin","IsAppAdmin", "BeginDate", "EndDate"};
				string sTable = "Users";
				// Rows whose UserName is CSAdmin are left out of the list, while every other user
				// is returned with the same columns GetUserData reads.
				string sConditionColumnList = "[UserName] <> 'CSAdmin'";
				
				DataTable dt = cDBCommandsHelper.commandSelect(conn, sColumnsToSelect, sTable, sConditionColumnList); 

				return(dt);

			}
			catch(Exception ex)
			{
				cErrorHandling.fErrorMessage("There was an error getting users data !");

				if (log.IsErrorEnabled)
				{
					log.Error("Error getting users data", ex);
				}

				return(null);
			}

		}


		/// <summary>
		/// Get flight info, based on a FlightCode.
		/// </summary>
		/// <param name="FlightCode">0: The FlightCode for which we need the info.</param>
		/// <returns>DataTable if successful, NULL otherwise.</returns>
		public static DataTable GetFlightInfo(string FlightCode)
		{
			try
			{
				SqlCeConnection conn;

				conn = cDBConnection.Instance.getConnection();
				if (conn == null)
				{
					return(null);
				}

				StringBuilder sbSQLStringBuilder = new StringBuilder();
				// DISTINCT matters because no per-person column is selected: passengers on the
				// flight who share an address collapse into one row for that address.
				sbSQLStringBuilder.Append("SELECT DISTINCT ");
				// Pads airline code, a space and flight number to exactly 9 characters: for code
				// AB and number 123 the text AB 123 is 6 long, REPLICATE adds 9 - 2 - 3 - 1 = 3
				// spaces, and SUBSTRING keeps characters 1 to 9.
				sbSQLStringBuilder.Append("SUBSTRING(Airlines.AirlineCode + ' ' + Flights.FlightNo + REPLICATE(' ', 9 - LEN(Airlines.AirlineCode) - LEN(Flights.FlightNo) - 1), 1, 9) AS AirLineFlightNo, ");
				// Builds one address line: apartments start with the unit number before the street
				// number, and the predirection, street type and postdirection are added with their
				// spaces only when not null or empty; unit 4 at 120 N Main St gives 4 120 N Main
				// St, a non-apartment gives 120 N Main St.
				sbSQLStringBuilder.Append("Addresses.AddressId, CASE WHEN Addresses.UnitType = 'Apartment' THEN CAST(Addresses.UnitNumber AS nvarchar(5)) ");
				sbSQLStringBuilder.Append("+ ' ' + CAST(Addresses.StreetNumber AS nvarchar(5)) + ' ' + CASE WHEN COALESCE (Addresses.StreetPredirection, '') ");
				sbSQLStringBuilder.Append("= '' THEN '' ELSE Addresses.StreetPredirection + ' ' END + Addresses.StreetName + CASE WHEN COALESCE (Addresses.StreetType, '') ");
				sbSQLStringBuilder.Append("= '' THEN '' ELSE ' ' + Addresses.StreetType END + CASE WHEN COALESCE (Addresses.StreetPostDirection, '') ");
				sbSQLStringBuilder.Append("= '' THEN '' ELSE ' ' + Addresses.StreetPostDirection END ELSE CAST(Addresses.StreetNumber AS nvarchar(5)) ");
				sbSQLStringBuilder.Append("+ ' ' + CASE WHEN COALESCE (Addresses.StreetPredirection, '') ");
				sbSQLStringBuilder.Append("= '' THEN '' ELSE Addresses.StreetPredirection + ' ' END + Addresses.StreetName + CASE WHEN COALESCE (Addresses.StreetType, '') ");
				sbSQLStringBuilder.Append("= '' THEN '' ELSE ' ' + Addresses.StreetType END + CASE WHEN COALESCE (Addresses.StreetPostDirection, '') ");
				// City, country name, region code and postal code use the same pad-and-cut pattern
				// as the flight number, to widths 10, 9, 4 and 7.
				sbSQLStringBuilder.Append("= '' THEN '' ELSE ' ' + Addresses.StreetPostDirection END END AS Address, SUBSTRING(Cities.City + REPLICATE(' ', 10 - LEN(Cities.City)), 1, 10) AS City, ");
				sbSQLStringBuilder.Append("SUBSTRING(Countries.CountryName + REPLICATE(' ', 9 - LEN(Countries.CountryName)), 1, 9) AS CountryName, ");
				sbSQLStringBuilder.Append("SUBSTRING(AdministrativeRegions.AdministrativeRegionCode + REPLICATE(' ', 4 - LEN(AdministrativeRegions.AdministrativeRegionCode)), 1, 4) ");
				// Style 12 of CONVERT formats the current date as yymmdd, and the constant Rank
				// column of 1 is added to every row.
				sbSQLStringBuilder.Append("AS AdministrativeRegionCode, SUBSTRING(PostalCodes.PostalCode + REPLICATE(' ', 7 - LEN(PostalCodes.PostalCode)), 1, 7) AS PostalCode, CONVERT(nchar(8), ");
				sbSQLStringBuilder.Append("GETDATE(), 12) AS Date,1 as Rank ");
				// Inner joins drop any passenger whose airline, person, address, city, country,
				// region or postal code row is missing; postal codes are joined by city, so a city
				// with several postal codes gives one row per code.
				sbSQLStringBuilder.Append("FROM Flights INNER JOIN ");
				sbSQLStringBuilder.Append("Airlines ON Flights.AirlineId = Airlines.AirlineId INNER JOIN ");
				sbSQLStringBuilder.Append("Persons ON Flights.PersonId = Persons.PersonId INNER JOIN ");
				sbSQLStringBuilder.Append("Addresses ON Persons.AddressId = Addresses.AddressId INNER JOIN ");
				sbSQLStringBuilder.Append("Cities ON Addresses.CityId = Cities.CityId INNER JOIN ");
				sbSQLStringBuilder.Append("Countries ON Cities.CountryId = Countries.CountryId INNER JOIN ");
				sbSQLStringBuilder.Append("AdministrativeRegions ON Cities.AdministrativeRegionId = AdministrativeRegions.AdministrativeRegionId INNER JOIN ");
				sbSQLStringBuilder.Append("PostalCodes ON Cities.CityId = PostalCodes.CityId ");
				// FlighCode is the column name used throughout this class; the flight code
				// argument is escaped and quoted.
				sbSQLStringBuilder.Append("WHERE (Flights.FlighCode = '" + EscapeSqlString(FlightCode) + "') ");

				DataTable dt = cDBCommandsHelper.commandSelect(conn, sbSQLStringBuilder.ToString()); 

				return(dt);

			}
			catch(Exception ex)
			{
				cErrorHandling.fErrorMessage("There was an error getting flight info !");

				if (log.IsErrorEnabled)
				{
					log.Error("Error getting flight info", ex);
				}

				return(null);
			}
		}


		/// <summary>
		/// Get persons with the home addres=AddressId.
		/// </summary>
		/// <param name="AddressId">0: AddressId.</param>
		/// <returns>DataTable if successful, NULL otherwise.</returns>
		public static DataTable GetPersons(string AddressId)
		{
			try
			{
				SqlCeConnection conn;

				conn = cDBConnection.Instance.getConnection();
				if (conn == null)
				{
					return(null);
				}

				StringBuilder sbSQLStringBuilder = new StringBuilder();
				// Name is last name, first name and middle initial padded to 26 characters, with a
				// space for a null middle name; for Doe, Jane, Ann the text Doe Jane A is 10 long
				// and REPLICATE adds 26 - 3 - 4 - 3 = 16 spaces.
				sbSQLStringBuilder.Append("SELECT PersonId, SUBSTRING(LastName + ' ' + FirstName + ' ' + SUBSTRING((case when MiddleName is null then ' ' else MiddleName end), 1, 1) + REPLICATE(' ', 26 - LEN(LastName) - LEN(FirstName) - 3), 1, 26) AS Name, ");
				// Date of birth becomes six characters in yymmdd form and citizenship is padded or
				// cut to 12 characters.
				sbSQLStringBuilder.Append("CONVERT(nchar(6), DateofBirth, 12) AS DateofBirth, SUBSTRING(Citizenship + REPLICATE(' ', 12 - LEN(Citizenship)), 1, 12) AS Citizenship ");
				sbSQLStringBuilder.Append("FROM Persons ");
				// AddressId is compared as a quoted literal here, unlike the bare ids elsewhere,
				// and the rows come back ordered by PersonId.
				sbSQLStringBuilder.Append("WHERE (AddressId = '" + EscapeSqlString(AddressId) + "') ");
				sbSQLStringBuilder.Append("ORDER BY PersonId ");

				DataTable dt = cDBCommandsHelper.commandSelect(conn, sbSQLStringBuilder.ToString()); 

				// Turns off automatic numbering on PersonId so rows added to this table later keep
				// the id they are given; if the select returned null this line throws, and the
				// catch turns that into a null result with an error message.
				dt.Columns["PersonId"].AutoIncrement = false;

				return(dt);

			}
			catch(Exception ex)
			{
				cErrorHandling.fErrorMessage("There was an error getting persons !");

				if (log.IsErrorEnabled)
				{
					log.Error("Error getting persons", ex);
				}

				return(null);
			}
		}


		/// <summary>
		/// Get US flight info, based on a FlightCode.
		/// </summary>
		/// <param name="FlightCode">0: The FlightCode for which we need the info.</param>
		/// <returns>DataTable if successful, NULL otherwise.</returns>
		public static DataTable GetUSFlightInfo(string FlightCode)
		{
			try
			{
				SqlCeConnection conn;

				conn = cDBConnection.Instance.getConnection();
				if (conn == null)
				{
					return(null);
				}

				StringBuilder sbSQLStringBuilder = new StringBuilder();
				// Unlike the fixed-width reports, this one returns names, city and state unpadded,
				// with a space for a missing middle name and the full date and time from GETDATE.
				sbSQLStringBuilder.Append("SELECT Persons.FirstName, case when Persons.MiddleName is null then ' ' else Persons.MiddleName end as MiddleName, Persons.LastName, CONVERT(nchar(6), Persons.DateofBirth, 12) AS DateofBirth, ");
				sbSQLStringBuilder.Append("CASE WHEN Addresses.UnitType = 'Apartment' THEN CAST(Addresses.UnitNumber AS nvarchar(5)) + ' ' + CAST(Addresses.StreetNumber AS nvarchar(5)) ");
				sbSQLStringBuilder.Append("+ ' ' + CASE WHEN COALESCE (Addresses.StreetPredirection, '') ");
				sbSQLStringBuilder.Append("= '' THEN '' ELSE Addresses.StreetPredirection + ' ' END + Addresses.StreetName + CASE WHEN COALESCE (Addresses.StreetType, '') ");
				sbSQLStringBuilder.Append("= '' THEN '' ELSE ' ' + Addresses.StreetType END + CASE WHEN COALESCE (Addresses.StreetPostDirection, '') ");
				sbSQLStringBuilder.Append("= '' THEN '' ELSE ' ' + Addresses.StreetPostDirection END ELSE CAST(Addresses.StreetNumber AS nvarchar(5)) ");
				sbSQLStringBuilder.Append("+ ' ' + CASE WHEN COALESCE (Addresses.StreetPredirection, '') ");
				sbSQLStringBuilder.Append("= '' THEN '' ELSE Addresses.StreetPredirection + ' ' END + Addresses.StreetName + CASE WHEN COALESCE (Addresses.StreetType, '') ");
				sbSQLStringBuilder.Append("= '' THEN '' ELSE ' ' + Addresses.StreetType END + CASE WHEN COALESCE (Addresses.StreetPostDirection, '') ");
				sbSQLStringBuilder.Append("= '' THEN '' ELSE ' ' + Addresses.StreetPostDirection END END AS Address, Cities.City, AdministrativeRegions.AdministrativeRegion AS State, ");
				// Only the airline and flight number column keeps the 9-character padding used by
				// the other flight reports.
				sbSQLStringBuilder.Append("Passports.PassportIssueAuthority, Passports.PassportNo, Countries.CountryName, SUBSTRING(Airlines.AirlineCode + ' ' + Flights.FlightNo + REPLICATE(' ', ");
				sbSQLStringBuilder.Append("9 - LEN(Airlines.AirlineCode) - LEN(Flights.FlightNo) - 1), 1, 9) AS AirLineFlightNo, GETDATE() AS Date ");
				sbSQLStringBuilder.Append("FROM Addresses INNER JOIN ");
				sbSQLStringBuilder.Append("Persons ON Addresses.AddressId = Persons.AddressId INNER JOIN ");
				sbSQLStringBuilder.Append("Flights ON Persons.PersonId = Flights.PersonId INNER JOIN ");
				// The Passports inner join leaves out any passenger without a passport row, and a
				// passenger with several passport rows appears once per row.
				sbSQLStringBuilder.Append("Passports ON Persons.PersonId = Passports.PersonId INNER JOIN ");
				sbSQLStringBuilder.Append("Cities ON Addresses.CityId = Cities.CityId INNER JOIN ");
				sbSQLStringBuilder.Append("AdministrativeRegions ON Cities.AdministrativeRegionId = AdministrativeRegions.AdministrativeRegionId INNER JOIN ");
				// CountryName here comes from the passport's country, not from the city as in
				// GetFlightInfo.
				sbSQLStringBuilder.Append("Countries ON Passports.CountryId = Countries.CountryId INNER JOIN ");
				sbSQLStringBuilder.Append("Airlines ON Flights.AirlineId = Airlines.AirlineId ");
				sbSQLStringBuilder.Append("WHERE (Flights.FlighCode = '" + EscapeSqlString(FlightCode) + "') ");

				DataTable dt = cDBCommandsHelper.commandSelect(conn, sbSQLStringBuilder.ToString()); 

				return(dt);

			}
			catch(Exception ex)
			{
				cErrorHandling.fErrorMessage("There was an error getting flight info !");

				if (log.IsErrorEnabled)
				{
					log.Error("Error getting flight info", ex);
				}

				return(null);
			}
		}


		/// <summary>
		/// Get the list of all countries.
		/// </summary>
		/// <returns>DataTable if successful, NULL otherwise</returns>
		public static DataTable GetCountry()
		{
			try
			{
				SqlCeConnection conn;

				conn = cDBConnection.Instance.getConnection();
				if (conn == null)
				{
					return(null);
				}

				string[] sColumnsToSelect = {"CountryId","CountryName"};
				string sTable = "Countries";

				// Passes an empty condition string where the other column-list selects pass a
				// bracketed condition; the result holds CountryId and CountryName.
				DataTable dt = cDBCommandsHelper.commandSelect(conn, sColumnsToSelect, sTable, ""); 

				return(dt);

			}
			catch(Exception ex)
			{
				cErrorHandling.fErrorMessage("There was an error getting country !");

				if (log.IsErrorEnabled)
				{
					log.Error("Error getting country", ex);
				}

				return(null);
			}
		}


		/// <summary>
		/// Get the list of airports in a country.
		/// </summary>
		/// <param name="CountryId">0: Get the airports in this country.</param>
		/// <returns>DataTable if successful, NULL otherwise.</returns>
		public static DataTable GetAirports(string CountryId)
		{
			try
			{
				SqlCeConnection conn;

				conn = cDBConnection.Instance.getConnection();
				if (conn == null)
				{
					return(null);
				}

				string[] sColumnsToSelect = {"AirportCode","AirportName"};
				string sTable = "Airports";
				// CountryId is appended unquoted, so it must be id text, such as a CountryId value
				// from GetCountry.
				string sConditionColumnList = "[CountryId] = " + CountryId;

				DataTable dt = cDBCommandsHelper.commandSelect(conn, sColumnsToSelect, sTable, sConditionColumnList); 

				return(dt);

			}
			catch(Exception ex)
			{
				cErrorHandling.fErrorMessage("There was an error getting airports !");

				if (log.IsErrorEnabled)
				{
					log.Error("Error getting airports", ex);
				}

				return(null);
			}
		}


		/// <summary>
		/// Get the list of flights, given the AirportCode as Arrival Destination.
		/// </summary>
		/// <param name="AirportCode">0: Get the flights for this AirportCode.</param>
		/// <returns>DataTable if successful, NULL otherwise.</returns>
		public static DataTable GetFlights(string AirportCode)
		{
			try
			{
				SqlCeConnection conn;

				conn = cDBConnection.Instance.getConnection();
				if (conn == null)
				{
					return(null);
				}

				StringBuilder sbSQLStringBuilder = new StringBuilder();
				sbSQLStringBuilder.Append("SELECT DISTINCT FlighCode, FlightNo ");
				sbSQLStringBuilder.Append("FROM Flights ");
				// Both sides are trimmed, so padded airport codes in the table or in the argument
				// still match; a null AirportCode throws on Trim and ends in the catch with a null
				// result.
				sbSQLStringBuilder.Append("WHERE (ltrim(rtrim(AirportCodeArrival)) = '" + EscapeSqlString(AirportCode.Trim()) + "') ");

				DataTable dt = cDBCommandsHelper.commandSelect(conn, sbSQLStringBuilder.ToString()); 

				return(dt);

			}
			catch(Exception ex)
			{
				cErrorHandling.fErrorMessage("There was an error getting flights !");

				if (log.IsErrorEnabled)
				{
					log.Error("Error getting flights", ex);
				}

				return(null);
			}
		}


		/// <summary>
		/// Get flight header info, based on a FlightCode.
		/// </summary>
		/// <param name="FlightCode">0: The FlightCode for which we need the info.</param>
		/// <returns>DataTable if successful, NULL otherwise.</returns>
		public static DataTable GetSingleFlightInfo(string FlightCode)
		{
			try
			{
				SqlCeConnection conn;

				conn = cDBConnection.Instance.getConnection();
				if (conn == null)
				{
					return(null);
				}

				StringBuilder sbSQLStringBuilder = new StringBuilder();
				// No DISTINCT here: the per-person columns make one row per passenger on the
				// flight, repeated for each postal code of that passenger's city.
				sbSQLStringBuilder.Append("SELECT ");
				// Same address and flight columns as GetFlightInfo, plus each passenger's name,
				// birth date and citizenship in the same fixed widths as GetPersons.
				sbSQLStringBuilder.Append("SUBSTRING(Persons.LastName + ' ' + Persons.FirstName + ' ' + SUBSTRING((case when Persons.MiddleName is null then ' ' else Persons.MiddleName end), 1, 1) + REPLICATE(' ', 26 - LEN(Persons.LastName) - LEN(Persons.FirstName) - 3), 1, 26) AS Name, ");
				sbSQLStringBuilder.Append("CONVERT(nchar(6), Persons.DateofBirth, 12) AS DateofBirth, SUBSTRING(Persons.Citizenship + REPLICATE(' ', 12 - LEN(Persons.Citizenship)), 1, 12) AS Citizenship, ");
				sbSQLStringBuilder.Append("SUBSTRING(Airlines.AirlineCode + ' ' + Flights.FlightNo + REPLICATE(' ', 9 - LEN(Airlines.AirlineCode) - LEN(Flights.FlightNo) - 1), 1, 9) AS AirLineFlightNo, ");
				sbSQLStringBuilder.Append("Addresses.AddressId, CASE WHEN Addresses.UnitType = 'Apartment' THEN CAST(Addresses.UnitNumber AS nvarchar(5)) ");
				sbSQLStringBuilder.Append("+ ' ' + CAST(Addresses.StreetNumber AS nvarchar(5)) + ' ' + CASE WHEN COALESCE (Addresses.StreetPredirection, '') ");
				sbSQLStringBuilder.Append("= '' THEN '' ELSE Addresses.StreetPredirection + ' ' END + Addresses.StreetName + CASE WHEN COALESCE (Addresses.StreetType, '') ");
				sbSQLStringBuilder.Append("= '' THEN '' ELSE ' ' + Addresses.StreetType END + CASE WHEN COALESCE (Addresses.StreetPostDirection, '') ");
				sbSQLStringBuilder.Append("= '' THEN '' ELSE ' ' + Addresses.StreetPostDirection END ELSE CAST(Addresses.StreetNumber AS nvarchar(5)) ");
				sbSQLStringBuilder.Append("+ ' ' + CASE WHEN COALESCE (Addresses.StreetPredirection, '') ");
				sbSQLStringBuilder.Append("= '' THEN '' ELSE Addresses.StreetPredirection + ' ' END + Addresses.StreetName + CASE WHEN COALESCE (Addresses.StreetType, '') ");
				sbSQLStringBuilder.Append("= '' THEN '' ELSE ' ' + Addresses.StreetType END + CASE WHEN COALESCE (Addresses.StreetPostDirection, '') ");
				sbSQLStringBuilder.Append("= '' THEN '' ELSE ' ' + Addresses.StreetPostDirection END END AS Address, SUBSTRING(Cities.City + REPLICATE(' ', 10 - LEN(Cities.City)), 1, 10) AS City, ");
				sbSQLStringBuilder.Append("SUBSTRING(Countries.CountryName + REPLICATE(' ', 9 - LEN(Countries.CountryName)), 1, 9) AS CountryName, ");
				sbSQLStringBuilder.Append("SUBSTRING(AdministrativeRegions.AdministrativeRegionCode + REPLICATE(' ', 4 - LEN(AdministrativeRegions.AdministrativeRegionCode)), 1, 4) ");
				sbSQLStringBuilder.Append("AS AdministrativeRegionCode, SUBSTRING(PostalCodes.PostalCode + REPLICATE(' ', 7 - LEN(PostalCodes.PostalCode)), 1, 7) AS PostalCode, CONVERT(nchar(8), ");
				sbSQLStringBuilder.Append("GETDATE(), 12) AS Date ");
				sbSQLStringBuilder.Append("FROM Flights INNER JOIN ");
				sbSQLStringBuilder.Append("Airlines ON Flights.AirlineId = Airlines.AirlineId INNER JOIN ");
				sbSQLStringBuilder.Append("Persons ON Flights.PersonId = Persons.PersonId INNER JOIN ");
				sbSQLStringBuilder.Append("Addresses ON Persons.AddressId = Addresses.AddressId INNER JOIN ");
				sbSQLStringBuilder.Append("Cities ON Addresses.CityId = Cities.CityId INNER JOIN ");
				sbSQLStringBuilder.Append("Countries ON Cities.CountryId = Countries.CountryId INNER JOIN ");
				sbSQLStringBuilder.Append("AdministrativeRegions ON Cities.AdministrativeRegionId = AdministrativeRegions.AdministrativeRegionId INNER JOIN ");
				sbSQLStringBuilder.Append("PostalCodes ON Cities.CityId = PostalCodes.CityId ");
				sbSQLStringBuilder.Append("WHERE (Flights.FlighCode = '" + EscapeSqlString(FlightCode) + "') ");

				DataTable dt = cDBCommandsHelper.commandSelect(conn, sbSQLStringBuilder.ToString()); 

				return(dt);

			}
			catch(Exception ex)
			{
				cErrorHandling.fErrorMessage("There was an error getting flight info !");

				if (log.IsErrorEnabled)
				{
					log.Error("Error getting flight info", ex);
				}

				return(null);
			}
		}


		/// <summary>
		/// Get the number of records which need to be processed.
		/// </summary>
		/// <param name="FlightCode">0: Get for this FlightCode.</param>
		/// <returns>DataTable if successful, NULL otherwise.</returns>
		public static DataTable GetAddresses(string FlightCode)
		{
			try
			{
				SqlCeConnection conn;

				conn = cDBConnection.Instance.getConnection();
				if (conn == null)
				{
					return(null);
				}

				StringBuilder sbSQLStringBuilder = new StringBuilder();
				// Counts passengers per address on the flight and divides by four, rounding up;
				// casting to money keeps the fraction, so 5 passengers give 5 / 4.000 = 1.25 and
				// NrRec is 2, while 4 give exactly 1.
				sbSQLStringBuilder.Append("select Persons.AddressId,ceiling(cast(count(*) as money)/4.000) as NrRec ");
				sbSQLStringBuilder.Append("from Persons ");
				sbSQLStringBuilder.Append("inner join Flights on Persons.PersonId = Flights.PersonId ");
				sbSQLStringBuilder.Append("where (Flights.FlighCode = '" + EscapeSqlString(FlightCode) + "') ");
				// Grouping by AddressId gives one row per address; addresses with no passenger on
				// this flight do not appear.
				sbSQLStringBuilder.Append("group by Persons.AddressId ");

				DataTable dt = cDBCommandsHelper.commandSelect(conn, sbSQLStringBuilder.ToString()); 

				return(dt);

			}
			catch(Exception ex)
			{
				cErrorHandling.fErrorMessage("There was an error getting addresses !");

				if (log.IsErrorEnabled)
				{
					log.Error("Error getting addresses", ex);
				}
				
				return(null);
			}
		}


		/// <summary>
		/// Delete all existing rows from a table.
		/// </summary>
		/// <param name="sTable">0: Table from which to delete rows.</param>
		/// <param name="sIdentityColumn">1: Reset this to seed=0 and increment=1, optional.</param>
		/// <returns>TRUE if successful, FALSE otherwise.</returns>
		public static bool TruncateTable(string sTable, string sIdentityColumn)
		{
			// Starts false so any failure in the call below leaves the method returning false.
			bool bRetVal = false;

			if (log.IsInfoEnabled)
			{
				log.Info("Truncate table " + sTable);
			}
			
			try
			{
				SqlCeConnection conn;

				conn = cDBConnection.Instance.getConnection();
				if (conn == null)
				{
					return(false);
				}

				// The table name and the optional identity column name are passed on unchanged to
				// commandDelete, whose result becomes the return value.
				bRetVal = cDBCommandsHelper.commandDelete(conn, sTable, sIdentityColumn); 
			}
			catch(Exception ex)
			{
				cErrorHandling.fErrorMessage("There was an error deleting table " + sTable + " !");

				if (log.IsErrorEnabled)
				{
					log.Error("Error deleting table " + sTable, ex);
				}

				// Unlike the other methods, the catch sets the result and falls through to the
				// single return below instead of returning early.
				bRetVal = false;
			}

			return (bRetVal);
		}

	}
}
