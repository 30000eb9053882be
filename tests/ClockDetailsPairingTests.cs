/*
 * Integration tests of how the console pairs raw punches into In and Out rows of
 * TA_Tbl_ClockDetails. Prepare seeds one company, two cards on one shift and three readers, then
 * inserts punches written as a short string. ClockDetails reads the rows back with dates and times
 * joined into text. The tests cover separate In and Out readers, a reader mapped both ways, exact
 * duplicates and punches inside the punch interval.
 */
using System.Data;
using Xunit;

namespace TimeCheck.Tests
{
    public class ClockDetailsPairingTests
    {
        // Cards 100 and 200 on a fixed 09:00-18:00 shift on 1/15/2024; reader R1 is mapped In, R2 Out, R3 both (free scan).
        static void Prepare(int ignoreDuplicatePunch, string rawPunches)
        {
            TestDatabase.Reset();
            // ignoreDuplicatePunch is pasted in as a number. The void-punch test passes 1 and
            // relies on PunchInterval '5'. All three readers map code '0' to punch type 1, so
            // every punch passes the punch-code lookup.
            TestDatabase.Execute(@"
                INSERT INTO TA_Tbl_OrganisationLevel (Id, ParentId, LevelName) VALUES (1, 0, 'Company');
                INSERT INTO TA_Tbl_Employee (Employee_Code, Employee_Name, SwipeCardNo, Level_Id) VALUES ('E1', 'Asha', '100', 1), ('E2', 'Ravi', '200', 1);
                INSERT INTO TA_Tbl_ShiftSettings (CompanyId, MaxHoursBeforeShift, WeeklyOffStartHours, IgnoreDuplicatePunch, PunchInterval)
                    VALUES (-1, '04:00', '08:00', " + ignoreDuplicatePunch + @", '5');
                INSERT INTO TA_Tbl_Shift (Shift_Id, Shift_Name, Shift_StartTime, Shift_EndTime, ShiftType) VALUES (1, 'General', '09:00:00', '18:00:00', 1);
                INSERT INTO TA_Tbl_ShiftAllocation (SwipeCardNo, Shift_Date, Shift_Id) VALUES ('100', '2024-01-15', 1), ('200', '2024-01-15', 1);
                INSERT INTO TA_Tbl_Terminal (Terminal_ReaderID) VALUES ('R1'), ('R2'), ('R3');
                INSERT INTO TA_Tbl_TerminalEntrance (Terminal_ReaderID, Type) VALUES ('R1', 'In'), ('R2', 'Out'), ('R3', 'In'), ('R3', 'Out');
                INSERT INTO TA_Tbl_PunchType (PunchType_Id, PunchType_Name) VALUES (1, 'In');
                INSERT INTO TA_Tbl_TerminalPunchType (Terminal_ReaderID, PunchValue, PunchType_Id) VALUES ('R1', '0', 1), ('R2', '0', 1), ('R3', '0', 1);");
            AddPunches(rawPunches);
        }

        // Each punch "card reader time" on 1/15/2024, code 0.
        static void AddPunches(string rawPunches)
        {
            // Each punch splits on spaces into at most three fields. "100 R1 8:00:00 AM" gives
            // card "100", reader "R1" and time "8:00:00 AM", with the space before AM kept in the
            // third field.
            foreach (string punch in rawPunches.Split(';'))
            {
                string[] field = punch.Trim().Split(new[] { ' ' }, 3);
                TestDatabase.Execute("INSERT INTO TA_Tbl_Clk_RawData (Clk_CardId, Clk_DeviceId, Clk_Date, Clk_Time, Clk_Type) VALUES ('"
                    + field[0] + "', '" + field[1] + "', '1/15/2024', '" + field[2] + "', '0')");
            }
        }

        static DataTable ClockDetails()
        {
            // TIMESTAMP joins each date column with its time column. IFNULL turns a missing Out
            // into two empty strings so ItemArray comparisons still work. Rows are ordered by
            // employee, then In time.
            return TestDatabase.Query(@"SELECT Clk_EmpId, CAST(Clk_Date AS CHAR), Clk_InDeviceId, CAST(TIMESTAMP(Clk_InDate, Clk_InTime) AS CHAR),
                IFNULL(Clk_OutDeviceId, ''), IFNULL(CAST(TIMESTAMP(Clk_OutDate, Clk_OutTime) AS CHAR), '') FROM TA_Tbl_ClockDetails ORDER BY Clk_EmpId, Clk_InTime");
        }

        /// <summary>
        /// Card 100 punches at 08:00 and 17:00, card 200 at 08:05 and 17:10. Each pair becomes one
        /// row, with R1 as In device and R2 as Out device.
        /// </summary>
        [Fact]
        public void AnInAtAnInReaderAndAnOutAtAnOutReaderMakeOneRowPerEmployee()
        {
            Prepare(0, "100 R1 8:00:00 AM; 200 R1 8:05:00 AM; 100 R2 5:00:00 PM; 200 R2 5:10:00 PM");

            TestDatabase.RunConsole();

            DataTable rows = ClockDetails();
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal(new object[] { "100", "2024-01-15", "R1", "2024-01-15 08:00:00", "R2", "2024-01-15 17:00:00" }, rows.Rows[0].ItemArray);
            Assert.Equal(new object[] { "200", "2024-01-15", "R1", "2024-01-15 08:05:00", "R2", "2024-01-15 17:10:00" }, rows.Rows[1].ItemArray);
            // Only the first DISTINCT combination of In type, Out type and status is compared.
            Assert.Equal(new object[] { "I", "O", "A" },
                TestDatabase.Query("SELECT DISTINCT Clk_InPunchType, Clk_OutPunchType, Clk_Status FROM TA_Tbl_ClockDetails").Rows[0].ItemArray);
            // Every raw punch ends with reason 0, flag 1 and processed 1.
            foreach (DataRow raw in TestDatabase.Query("SELECT ReasonId, Clk_Flag, Clk_Process FROM TA_Tbl_Clk_RawData").Rows)
                Assert.Equal(new object[] { 0, 1, 1 }, raw.ItemArray);
        }

        /// <summary>
        /// R3 has both an In and an Out entrance row, so direction comes only from each punch's
        /// place in the day's time order.
        /// </summary>
        [Fact]
        public void AtAFreeScanReaderPunchesAlternateInAndOutInTimeOrder()
        {
            Prepare(0, "100 R3 8:00:00 AM; 100 R3 5:00:00 PM");

            TestDatabase.RunConsole();

            Assert.Equal(new object[] { "100", "2024-01-15", "R3", "2024-01-15 08:00:00", "R3", "2024-01-15 17:00:00" },
                ((DataRow)Assert.Single(ClockDetails().Rows)).ItemArray);

            // A punch earlier than the day's first In becomes the In; the others move on by one.
            AddPunches("100 R3 7:00:00 AM");
            TestDatabase.RunConsole();

            // After re-pairing: 07:00 In with 08:00 Out, and 17:00 left as an In with no Out.
            DataTable rows = ClockDetails();
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal(new object[] { "100", "2024-01-15", "R3", "2024-01-15 07:00:00", "R3", "2024-01-15 08:00:00" }, rows.Rows[0].ItemArray);
            Assert.Equal(new object[] { "100", "2024-01-15", "R3", "2024-01-15 17:00:00", "", "" }, rows.Rows[1].ItemArray);
        }

        /// <summary>
        /// Two identical 08:00 punches at R1, with IgnoreDuplicatePunch 0, still give one row. Both
        /// raw rows count as processed with no reason.
        /// </summary>
        [Fact]
        public void ARepeatedIdenticalPunchAddsNothing()
        {
            Prepare(0, "100 R1 8:00:00 AM; 100 R1 8:00:00 AM");

            TestDatabase.RunConsole();

            Assert.Single(ClockDetails().Rows);
            foreach (DataRow raw in TestDatabase.Query("SELECT ReasonId, Clk_Flag, Clk_Process FROM TA_Tbl_Clk_RawData").Rows)
                Assert.Equal(new object[] { 0, 1, 1 }, raw.ItemArray);
        }

        /// <summary>
        /// With IgnoreDuplicatePunch 1, the 08:02 punch at the same reader, two minutes after
        /// 08:00, is not paired. It lands in TA_Tbl_VoidPunches instead.
        /// </summary>
        [Fact]
        public void APunchWithinThePunchIntervalIsKeptApartAsAVoidPunch()
        {
            Prepare(1, "100 R1 8:00:00 AM; 100 R1 8:02:00 AM");

            TestDatabase.RunConsole();

            Assert.Single(ClockDetails().Rows);
            DataTable voids = TestDatabase.Query("SELECT Clk_EmpId, Clk_DeviceId, CAST(Clk_Date AS CHAR), CAST(TIMESTAMP(Clk_PunchDate, Clk_PunchTime) AS CHAR), Clk_PunchType, Clk_Status, Type FROM TA_Tbl_VoidPunches");
            // The void row keeps punch type "I" and status "A", as a paired In would, and is
            // marked "IV".
            Assert.Equal(new object[] { "100", "R1", "2024-01-15", "2024-01-15 08:02:00", "I", "A", "IV" }, ((DataRow)Assert.Single(voids.Rows)).ItemArray);
        }
    }
}
