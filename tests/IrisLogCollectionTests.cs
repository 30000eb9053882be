/*
 * Checks that a collection run reads iris-reader logs from the folder named by UMX_DEVICE_DIR and
 * stores only allowed recognition events as raw punches. A reader with no log file is logged as
 * not found and skipped. Collecting the same logs a second time adds nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace TimeCheck.Tests
{
    public class IrisLogCollectionTests
    {
        [Fact]
        public void StoresAllowedRecognitionsOnceAndGoesOnPastAMissingDevice()
        {
            TestDatabase.Reset();
            // The reader at 127.0.0.3 has no device file: it is not found. It comes first, so the run must go on past it.
            TestDatabase.Execute("INSERT INTO TA_Tbl_Terminal (Terminal_ReaderID, Terminal_Description) VALUES ('IR3', '127.0.0.3'), ('IR2', '127.0.0.2')");
            // A folder unique to this test, so no other run's files can be read; the finally block
            // deletes it.
            string deviceFolder = Path.Combine(Path.GetTempPath(), "timecheck-iris-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(deviceFolder);
            // Only the first and fourth lines are allowed recognitions; the denied recognition and
            // the enrollment must not be stored.
            File.WriteAllLines(Path.Combine(deviceFolder, "127.0.0.2.csv"), new[]
            {
                "1,2024-01-31 08:05:00,Recognition,Allowed,E100,Face",
                "2,2024-01-31 08:06:00,Recognition,Denied,E300,Face",
                "3,2024-01-31 08:07:00,Enrollment,Allowed,E400,Face",
                "4,2024-01-31 17:30:00,Recognition,Allowed,E200,Face"
            });
            Dictionary<string, string> environment = new Dictionary<string, string> { { "UMX_DEVICE_DIR", deviceFolder } };
            try
            {
                ConsoleRun first = TestDatabase.RunConsole(environment);
                TestDatabase.RunConsole(environment); // the reader hands the same logs again

                Assert.Equal(0, first.ExitCode);
                Assert.Contains("Device 127.0.0.3 not found.", first.EventLog);
                DataTable raw = TestDatabase.Query("SELECT Clk_CardId, Clk_DeviceId, Clk_Date, Clk_Time, Clk_Type FROM TA_Tbl_Clk_RawData ORDER BY Clk_Id");
                // Two rows rather than four show that the second run stored nothing new; the
                // reader ID fills both the device column and the type column.
                Assert.Equal(new[] { "E100|IR2|1/31/2024|8:05:00 AM|IR2", "E200|IR2|1/31/2024|5:30:00 PM|IR2" },
                    raw.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray());
            }
            finally
            {
                Directory.Delete(deviceFolder, true);
            }
        }
    }
}
