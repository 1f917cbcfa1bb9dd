-- CDP-Database schema (SQL Server Compact 4.0): every table that CDP-Database reads and writes.
-- Each statement ends with a semicolon: a program runs them one by one on a new database file.
CREATE TABLE [Users] ([UserId] int IDENTITY (1,1) PRIMARY KEY, [UserName] nvarchar(50) NOT NULL, [UserPwd] nvarchar(50), [PwdExpiryDate] datetime, [PwdChangeAtLogin] bit, [IsAppAdmin] bit, [BeginDate] datetime, [EndDate] datetime);
CREATE TABLE [Countries] ([CountryId] int IDENTITY (1,1) PRIMARY KEY, [CountryName] nvarchar(50));
CREATE TABLE [AdministrativeRegions] ([AdministrativeRegionId] int IDENTITY (1,1) PRIMARY KEY, [AdministrativeRegion] nvarchar(50), [AdministrativeRegionCode] nvarchar(4));
CREATE TABLE [Cities] ([CityId] int IDENTITY (1,1) PRIMARY KEY, [City] nvarchar(50), [CountryId] int, [AdministrativeRegionId] int);
CREATE TABLE [PostalCodes] ([PostalCodeId] int IDENTITY (1,1) PRIMARY KEY, [PostalCode] nvarchar(10), [CityId] int);
CREATE TABLE [Addresses] ([AddressId] int IDENTITY (1,1) PRIMARY KEY, [UnitType] nvarchar(20), [UnitNumber] int, [StreetNumber] int, [StreetPredirection] nvarchar(2), [StreetName] nvarchar(50), [StreetType] nvarchar(20), [StreetPostDirection] nvarchar(2), [CityId] int);
CREATE TABLE [Persons] ([PersonId] int IDENTITY (1,1) PRIMARY KEY, [FirstName] nvarchar(50), [MiddleName] nvarchar(50), [LastName] nvarchar(50), [DateofBirth] datetime, [Citizenship] nvarchar(50), [AddressId] int);
CREATE TABLE [Passports] ([PassportId] int IDENTITY (1,1) PRIMARY KEY, [PersonId] int, [PassportIssueAuthority] nvarchar(50), [PassportNo] nvarchar(20), [CountryId] int);
CREATE TABLE [Airlines] ([AirlineId] int IDENTITY (1,1) PRIMARY KEY, [AirlineCode] nvarchar(3));
CREATE TABLE [Airports] ([AirportCode] nvarchar(10) PRIMARY KEY, [AirportName] nvarchar(50), [CountryId] int);
CREATE TABLE [Flights] ([FlighId] int IDENTITY (1,1) PRIMARY KEY, [FlighCode] nvarchar(20), [FlightNo] nvarchar(5), [AirlineId] int, [PersonId] int, [AirportCodeArrival] nvarchar(10));
CREATE TABLE [Travels_Flights] ([TravelToFlightsId] int IDENTITY (1,1) PRIMARY KEY);
CREATE TABLE [TravelClasses] ([TravelClassId] int IDENTITY (1,1) PRIMARY KEY);
CREATE TABLE [CivilStatus] ([CivilStatusId] int IDENTITY (1,1) PRIMARY KEY);
CREATE TABLE [Gender] ([GenderId] int IDENTITY (1,1) PRIMARY KEY);
