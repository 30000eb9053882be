/*
 * Tests how a console run collects punches from text files in folders configured as fixed-length
 * or delimited terminal data types. It checks which lines become raw punches, whether subfolders
 * are read, and where the files end up afterwards. The constructor empties the database, and each
 * test builds its folders under one temporary root that Dispose deletes. RawPunches reads the
 * stored punches back in a fixed order.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace TimeCheck.Tests
{
    /// <summary>CollectTextFileRawData, run through the console.</summary>
    public class TextFileCollectionTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own root.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "timecheck-textfiles-" + Guid.NewGuid().ToString("N"));

        public TextFileCollectionTests()
        {
            TestDatabase.Reset();
        }

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        string Folder(string name)
        {
            // CreateDirectory also creates missing parents, so a name such as fixed/sub makes a
            // subfolder inside an existing source folder.
            return Directory.CreateDirectory(Path.Combine(root, name)).FullName;
        }

        // Line: transaction id 1-2, reader 3-5, card 6-13, date (yyyyMMdd) 14-21, time (hhmmss) 22-27, type 28-29.
        void ConfigureFixedLength(string source, string backup)
        {
            // The positions are 1-based and inclusive, matching the layout above. With the
            // identifier check on and value 01, only lines starting 01 are kept. Date-time bit 0
            // goes with separate date and time ranges.
            TestDatabase.Execute("INSERT INTO TA_Tbl_TerminalDataType (FileType, BrandName, File_SourcePath, File_BackupPath, File_BackupType, " +
                "FixedLength_TransactionIdentifierFrom, FixedLength_TransactionIdentifierTo, FixedLength_ReaderNoFrom, FixedLength_ReaderNoTo, " +
                "FixedLength_CardNoFrom, FixedLength_CardNoTo, FixedLength_DateTimeBit, FixedLength_DateFrom, FixedLength_DateTo, DateFormat, " +
                "FixedLength_TimeFrom, FixedLength_TimeTo, TimeFormat, FixedLength_TypeFrom, FixedLength_TypeTo, TransactionIdentifierBit, TransactionIdentifierValue) " +
                "VALUES ('Fixed Length', 'Text', '" + source + "', '" + backup + "', 'MF', '1', '2', '3', '5', '6', '13', 0, '14', '21', 'yyyyMMdd', '22', '27', 'hhmmss', '28', '29', 1, '01')");
        }

        [Fact]
        public void StoresTheMatchingLinesOfFixedLengthAndDelimiterFilesAndMovesTheFiles()
        {
            string fixedSource = Folder("fixed"), fixedBackup = Folder("fixed-backup");
            string delimiterSource = Folder("delimiter"), delimiterBackup = Folder("delimiter-backup");
            ConfigureFixedLength(fixedSource, fixedBackup);
            // Fields are named by position, double quotes around a field are stripped, and the
            // date and time are read from one field in a 12-hour format.
            TestDatabase.Execute("INSERT INTO TA_Tbl_TerminalDataType (FileType, BrandName, File_SourcePath, File_BackupPath, File_BackupType, " +
                "Delimiter_Delimiter, Delimiter_StringEnclosedBy, Delimiter_TransactionIdentifier, Delimiter_CardNo, Delimiter_ReaderNo, " +
                "Delimiter_DateTimeBit, Delimiter_DateTime, DateTimeFormat, Delimiter_Type, TransactionIdentifierBit, TransactionIdentifierValue) " +
                "VALUES ('Delimiter', 'Text', '" + delimiterSource + "', '" + delimiterBackup + "', 'SF', ',', '\"', 'Field1', 'Field2', 'Field3', " +
                "1, 'Field4', 'dd/MM/yyyy hh:mm:ss tt', 'Field5', 1, '01')");
            // The second line starts with 02 and is dropped. The first line becomes card 00001234
            // on reader 101 at 08:05:00.
            File.WriteAllLines(Path.Combine(fixedSource, "a.txt"), new[] {
                "01101000012342024013108050001",
                "02101000012342024013112000001",
                "01102000099992024020117450002" });
            // A file one folder down is also read: its 03 line is dropped and its 01 line is
            // stored.
            File.WriteAllLines(Path.Combine(Folder("fixed/sub"), "b.txt"), new[] {
                "03101000055552024020209000001",
                "01101000055552024020209000001" });
            File.WriteAllLines(Path.Combine(delimiterSource, "c.csv"), new[] {
                "\"01\",\"00001234\",\"201\",\"31/01/2024 05:30:00 PM\",\"02\"",
                "\"09\",\"00001234\",\"201\",\"31/01/2024 06:00:00 PM\",\"02\"",
                "\"01\",\"00004321\",\"202\",\"01/02/2024 07:15:00 AM\",\"01\"" });

            TestDatabase.RunConsole();

            // Five of the eight lines are kept, listed in ordinal order; the delimited line
            // starting 09 is dropped like the fixed 02 and 03 lines.
            Assert.Equal(new[] {
                "00001234|101|2024-01-31|08:05:00|01",
                "00001234|201|2024-01-31|17:30:00|02",
                "00004321|202|2024-02-01|07:15:00|01",
                "00005555|101|2024-02-02|09:00:00|01",
                "00009999|102|2024-02-01|17:45:00|02" }, RawPunches());
            Assert.Empty(Directory.GetFileSystemEntries(fixedSource));
            Assert.Empty(Directory.GetFileSystemEntries(delimiterSource));
            // Backups keep the source's subfolder layout. Each backup name is only checked to
            // begin with the original name.
            Assert.StartsWith("a.txt", Path.GetFileName(Directory.GetFiles(fixedBackup).Single()));
            Assert.StartsWith("b.txt", Path.GetFileName(Directory.GetFiles(Path.Combine(fixedBackup, "sub")).Single()));
            Assert.StartsWith("c.csv", Path.GetFileName(Directory.GetFiles(delimiterBackup).Single()));
        }

        [Fact]
        public void LeavesAFileWhoseDateDoesNotFitTheFormatAndLogsTheError()
        {
            string source = Folder("fixed"), backup = Folder("fixed-backup");
            ConfigureFixedLength(source, backup);
            // The date range holds text that does not parse as yyyyMMdd. The run logs a
            // DateConvertion error and leaves the file where it was.
            File.WriteAllLines(Path.Combine(source, "a.txt"), new[] { "011010000123431-01-2408050001" });

            ConsoleRun run = TestDatabase.RunConsole();

            Assert.True(File.Exists(Path.Combine(source, "a.txt")));
            Assert.Empty(Directory.GetFiles(backup));
            Assert.Contains("DateConvertion", run.EventLog);
        }

        [Fact]
        public void WithoutABackupTypeFilesStayInTheirFoldersAndTheirPunchesAreStoredOnce()
        {
            string source = Folder("delimiter");
            // The card field is not enclosed; the time is written on the 24-hour clock.
            TestDatabase.Execute("INSERT INTO TA_Tbl_TerminalDataType (FileType, BrandName, File_SourcePath, " +
                "Delimiter_Delimiter, Delimiter_StringEnclosedBy, Delimiter_TransactionIdentifier, Delimiter_CardNo, Delimiter_ReaderNo, " +
                "Delimiter_DateTimeBit, Delimiter_DateTime, DateTimeFormat, Delimiter_Type, TransactionIdentifierBit, TransactionIdentifierValue) " +
                "VALUES ('Delimiter', 'Text', '" + source + "', ',', '\"', 'Field1', 'Field2', 'Field3', 1, 'Field4', 'dd/MM/yyyy HH:mm:ss', 'Field5', 1, '01')");
            File.WriteAllLines(Path.Combine(source, "c.csv"), new[] { "\"01\",00001234,\"201\",\"31/01/2024 17:30:00\",\"02\"" });
            File.WriteAllLines(Path.Combine(Folder("delimiter/sub"), "d.csv"), new[] { "\"01\",00004321,\"202\",\"01/02/2024 07:15:00\",\"01\"" });

            // The files stay in place, so the second run reads them again. One stored copy of each
            // punch shows that the second read added nothing.
            ConsoleRun first = TestDatabase.RunConsole();
            ConsoleRun second = TestDatabase.RunConsole();

            Assert.Equal("", first.EventLog + second.EventLog);
            Assert.Equal(new[] { "00001234|201|2024-01-31|17:30:00|02", "00004321|202|2024-02-01|07:15:00|01" }, RawPunches());
            // With no backup path or type configured, both files stay in their folders, including
            // the one in the subfolder.
            Assert.True(File.Exists(Path.Combine(source, "c.csv")) && File.Exists(Path.Combine(source, "sub", "d.csv")));
        }

        internal static string[] RawPunches()
        {
            // The database functions render the date and time as text in the expected form.
            // Sorting ordinally in C# fixes the order whatever order the table returns.
            return TestDatabase.Query("SELECT CONCAT_WS('|', Clk_CardId, Clk_DeviceId, fn_TA_Date(Clk_Date), fn_TA_Time(Clk_Time), Clk_Type) FROM TA_Tbl_Clk_RawData")
                .Rows.Cast<DataRow>().Select(row => Convert.ToString(row[0])).OrderBy(text => text, StringComparer.Ordinal).ToArray();
        }
    }
}
