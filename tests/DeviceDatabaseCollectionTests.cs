/*
 * Tests collecting punches from device databases configured in TA_Tbl_TerminalDataType with
 * FileType 'MDB'. The constructor resets the test database, creates a sibling database on the same
 * server and loads stubs/device-db.sql into it. Dispose drops that database; xUnit builds a new
 * instance for each test and disposes it afterwards. Configure adds one terminal configuration,
 * OnDevice runs SQL on the device database, and results come back through
 * TextFileCollectionTests.RawPunches and LastLogIds.
 */
using System;
using System.IO;
using System.Text;
using MySql.Data.MySqlClient;
using Xunit;

namespace TimeCheck.Tests
{
    /// <summary>
    /// CollectMDBRawData, run through the console, on a device database made with
    /// stubs/device-db.sql (named after the console's database: "&lt;database&gt;_device").
    /// </summary>
    public class DeviceDatabaseCollectionTests : IDisposable
    {
        readonly string device;
        readonly string deviceConnectionString;

        public DeviceDatabaseCollectionTests()
        {
            TestDatabase.Reset();
            // The device connection string keeps the test database's server and credentials and
            // changes only the database name.
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(TestDatabase.ConnectionString);
            device = builder.Database + "_device";
            builder.Database = device;
            deviceConnectionString = builder.ConnectionString;
            // Dropping first clears a device database that an interrupted run may have left.
            TestDatabase.Execute("DROP DATABASE IF EXISTS `" + device + "`; CREATE DATABASE `" + device + "`");
            OnDevice(File.ReadAllText(Path.Combine(TestDatabase.RepositoryRoot, "stubs", "device-db.sql")));
        }

        public void Dispose()
        {
            TestDatabase.Execute("DROP DATABASE IF EXISTS `" + device + "`");
        }

        void OnDevice(string sql)
        {
            using (MySqlConnection connection = new MySqlConnection(deviceConnectionString))
            {
                connection.Open();
                // The whole text, even a multi-statement script, goes in one command.
                new MySqlCommand(sql, connection).ExecuteNonQuery();
            }
        }

        void Configure(string brand, string columns, string values)
        {
            // Columns and values are pasted in as given, so values must already be SQL literals,
            // with text quoted.
            TestDatabase.Execute("INSERT INTO TA_Tbl_TerminalDataType (FileType, BrandName, " + columns + ") VALUES ('MDB', '" + brand + "', " + values + ")");
        }

        /// <summary>
        /// ESSL logs sit in one table per month, named "DeviceLogs_&lt;month&gt;_&lt;year&gt;",
        /// with the month unpadded since it comes from an int. The stored id 2 for last month's
        /// table leaves only ids 3 and 4 there as new. This month's table has no stored id and is
        /// read from id 1.
        /// </summary>
        [Fact]
        public void EsslReadsTheMonthlyLogTablesAfterTheStoredLastLogIdAndStoresTheNewOne()
        {
            DateTime thisMonth = DateTime.Today, lastMonth = thisMonth.AddMonths(-1);
            string thisTable = "DeviceLogs_" + thisMonth.Month + "_" + thisMonth.Year, lastTable = "DeviceLogs_" + lastMonth.Month + "_" + lastMonth.Year;
            // The '1' and '0' in "yyyy-MM-10" are literal, so day1 is the 10th of last month and
            // day2 the 1st of this month; each falls in its own month's table.
            string day1 = lastMonth.ToString("yyyy-MM-10"), day2 = thisMonth.ToString("yyyy-MM-01");
            foreach (string table in new[] { thisTable, lastTable })
                OnDevice("CREATE TABLE " + table + " (DeviceLogId INT PRIMARY KEY, UserId VARCHAR(20), DeviceId VARCHAR(20), LogDate DATETIME)");
            OnDevice("INSERT INTO " + lastTable + " VALUES (1, '1001', '5', '" + day1 + " 07:00'), (2, '1001', '5', '" + day1 + " 07:30'), " +
                "(3, '1001', '5', '" + day1 + " 08:05'), (4, '1002', '6', '" + day1 + " 17:40')");
            // A row without a date and time stores nothing.
            OnDevice("INSERT INTO " + thisTable + " VALUES (1, '1001', '5', '" + day2 + " 09:00'), (2, '1003', '6', '" + day2 + " 18:15'), (3, '1004', '6', NULL)");
            TestDatabase.Execute("INSERT INTO TA_Tbl_DeviceLogTableDetails VALUES ('" + lastTable + "', 2)");
            // The #Table_Name and #log_Number in strSQL are filled per monthly table, which the
            // expected rows from both tables confirm.
            Configure("ESSL", "ConnectionString, TableName, MDB_ReaderNo, MDB_CardNo, MDB_DateTimeBit, MDB_DateTime, RDBMS_DateTimeBit, RDBMS_MDB_Flag, strSQL",
                "'" + deviceConnectionString + "', 'DeviceLogs_', 'DeviceId', 'UserId', 1, 'LogDate', 1, 'DeviceLogId', " +
                "'select DeviceLogId, UserId, DeviceId, LogDate from #Table_Name where DeviceLogId > #log_Number'");
            // Each expected punch reads card|reader|date|time|type. For ESSL the last field
            // repeats the device id (5 or 6). The 07:00 and 07:30 rows and card 1004's dateless
            // row are absent.
            string[] expected = {
                "1001|5|" + day1 + "|08:05:00|5", "1001|5|" + day2 + "|09:00:00|5",
                "1002|6|" + day1 + "|17:40:00|6", "1003|6|" + day2 + "|18:15:00|6" };
            // Assert.Equal compares arrays in order, so the expectation is put in ordinal order.
            Array.Sort(expected, StringComparer.Ordinal);

            TestDatabase.RunConsole();

            Assert.Equal(expected, TextFileCollectionTests.RawPunches());
            // The stored id becomes the highest id read from each table: 4 for last month, and 3
            // for this month even though row 3 stored nothing.
            Assert.Equal(lastTable + "=4," + thisTable + "=3", LastLogIds());

            // A run that finds no new rows collects nothing again and keeps the last log ids.
            TestDatabase.RunConsole();

            Assert.Equal(expected, TextFileCollectionTests.RawPunches());
            Assert.Equal(lastTable + "=4," + thisTable + "=3", LastLogIds());
        }

        /// <summary>
        /// The connection string is stored as Base64 of its UTF-8 bytes, the form
        /// Cryptography.Decrypt_BioStar turns back into text.
        /// </summary>
        [Fact]
        public void OtherBrandReadsEncryptedDateAndTimeAndMarksEachDeviceRow()
        {
            OnDevice("CREATE TABLE reportstable (nIndex INT PRIMARY KEY, CardNo VARCHAR(20), ReaderNo VARCHAR(20), PunchType VARCHAR(5), " +
                "LogDate INT, LogTime INT, Flag INT NOT NULL DEFAULT 0)");
            // DecryptDateTime reads the hex digits as yy dd mm and hh mm ss.
            OnDevice("INSERT INTO reportstable VALUES " +
                "(1, '1001', '7', '0', " + Hex(24, 31, 1) + ", " + Hex(8, 5, 0) + ", 0), " +
                "(2, '1002', '7', '1', " + Hex(24, 5, 2) + ", " + Hex(17, 30, 15) + ", 0), " +
                "(3, '1003', '7', '0', " + Hex(24, 4, 2) + ", " + Hex(9, 0, 0) + ", 1)");
            // MDB_DateTimeBit 0 takes the date and time from two separate columns, MDB_Date and
            // MDB_Time. strSQLUpdate ends in "nIndex = ", and each row's key is appended to it, as
            // the flag check below confirms.
            Configure("Other", "ConnectionString, TableName, MDB_ReaderNo, MDB_CardNo, MDB_DateTimeBit, MDB_Date, MDB_Time, MDB_Type, IsEncrypted, strSQL, strSQLUpdate",
                "'" + Convert.ToBase64String(Encoding.UTF8.GetBytes(deviceConnectionString)) + "', 'reportstable', 'ReaderNo', 'CardNo', 0, 'LogDate', 'LogTime', 'PunchType', 1, " +
                "'select nIndex, CardNo, ReaderNo, PunchType, LogDate, LogTime from reportstable where Flag = 0', 'update reportstable set Flag = 1 where nIndex = '");

            TestDatabase.RunConsole();

            // Row 3 already had Flag 1, so strSQL skips it. Row 2's Hex(24, 5, 2) gives
            // 2024-02-05. The last field is the PunchType column.
            Assert.Equal(new[] { "1001|7|2024-01-31|08:05:00|0", "1002|7|2024-02-05|17:30:15|1" }, TextFileCollectionTests.RawPunches());
            using (MySqlConnection connection = new MySqlConnection(deviceConnectionString))
            {
                connection.Open();
                // Rows 1 and 2 were flagged by the update; row 3 had Flag 1 from its insert.
                Assert.Equal("1,2,3", Convert.ToString(new MySqlCommand("SELECT GROUP_CONCAT(nIndex ORDER BY nIndex) FROM reportstable WHERE Flag = 1", connection).ExecuteScalar()));
            }
        }

        /// <summary>
        /// MDB_DateTimeBit 1 reads date and time from the single DATETIME column LogTime. Row 2's
        /// NULL there yields no punch.
        /// </summary>
        [Fact]
        public void OtherBrandStoresNothingForARowWithoutADateTime()
        {
            OnDevice("CREATE TABLE reportstable (nIndex INT PRIMARY KEY, CardNo VARCHAR(20), ReaderNo VARCHAR(20), PunchType VARCHAR(5), LogTime DATETIME NULL, Flag INT NOT NULL DEFAULT 0)");
            OnDevice("INSERT INTO reportstable VALUES (1, '1001', '7', '0', '2024-01-31 08:05:00', 0), (2, '1002', '7', '1', NULL, 0)");
            Configure("Other", "ConnectionString, TableName, MDB_ReaderNo, MDB_CardNo, MDB_DateTimeBit, MDB_DateTime, MDB_Type, strSQL, strSQLUpdate",
                "'" + deviceConnectionString + "', 'reportstable', 'ReaderNo', 'CardNo', 1, 'LogTime', 'PunchType', " +
                "'select nIndex, CardNo, ReaderNo, PunchType, LogTime from reportstable where Flag = 0 order by nIndex', 'update reportstable set Flag = 1 where nIndex = '");

            TestDatabase.RunConsole();

            Assert.Equal(new[] { "1001|7|2024-01-31|08:05:00|0" }, TextFileCollectionTests.RawPunches());
        }

        /// <summary>
        /// Collection from the configured server fails. The raw punch inserted beforehand must
        /// still be processed in the same run.
        /// </summary>
        [Fact]
        public void ADeviceDatabaseThatCannotBeReachedDoesNotStopPunchProcessing()
        {
            Configure("Other", "ConnectionString, TableName, MDB_DateTimeBit, MDB_DateTime, strSQL",
                "'Server=127.0.0.1;Port=1;Database=none;Uid=timecheck;Pwd=timecheck', 'reportstable', 1, 'LogDate', 'select nIndex from reportstable'");
            TestDatabase.Execute("INSERT INTO TA_Tbl_Clk_RawData (Clk_CardId, Clk_DeviceId, Clk_Date, Clk_Time, Clk_Type) VALUES ('100', 'R9', '1/15/2024', '8:00:00 AM', '0')");

            ConsoleRun run = TestDatabase.RunConsole();

            Assert.Equal(new object[] { 1, 2 }, TestDatabase.Query("SELECT Clk_Flag, ReasonId FROM TA_Tbl_Clk_RawData").Rows[0].ItemArray);  // undefined terminal
            // The failure reaches the event log under the function's name, yet the run still goes
            // on to flag the punch.
            Assert.Contains("function : CollectMDBRawData(); TerminalID : ", run.EventLog);
        }

        /// <summary>
        /// Packs three bytes into one int, so Hex(24, 31, 1) is 0x181F01 = 1580801, which the
        /// console reads as 2024-01-31. An argument above 255 would spill into the next byte.
        /// </summary>
        static int Hex(int high, int middle, int low)
        {
            return (high << 16) | (middle << 8) | low;
        }

        /// <summary>
        /// Joined with commas, ordered by LastLogID descending, so the table at 4 comes before the
        /// one at 3.
        /// </summary>
        static string LastLogIds()
        {
            return Convert.ToString(TestDatabase.Query("SELECT GROUP_CONCAT(CONCAT(DeviceLog_TableName, '=', LastLogID) ORDER BY LastLogID DESC) FROM TA_Tbl_DeviceLogTableDetails").Rows[0][0]);
        }
    }
}
