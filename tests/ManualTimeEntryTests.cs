/*
 * Tests that a console run turns unprocessed manual time entries into clock-detail rows with
 * status M and then flags those entries as processed. SetUpCompany builds the reference data on an
 * emptied database, and InsertEntry adds one entry on top of it. An entry whose In punch type has
 * no code on its reader gets an error row instead of a clock detail.
 */
using System;
using System.Data;
using Xunit;

namespace TimeCheck.Tests
{
    public class ManualTimeEntryTests
    {
        // One company, a day shift 09:00-18:00 for every card on 1/15/2024, terminal 1 (reader R1, "In")
        // and terminal 2 (reader R2, "Out"), each with its punch code.
        static void SetUpCompany(params string[] cards)
        {
            // Reset comes first so every table starts empty and the terminal and shift IDs
            // inserted below are the ones the entries refer to.
            TestDatabase.Reset();
            // Punch type 3 exists, but no reader maps a punch code to it; the error test depends
            // on that gap.
            TestDatabase.Execute(
                "INSERT INTO TA_Tbl_OrganisationLevel (Id, ParentId, LevelName) VALUES (1, 0, 'Company');" +
                "INSERT INTO TA_Tbl_Shift (Shift_Id, Shift_Name, Shift_StartTime, Shift_EndTime, Shift_FirstHalf_EndTime, Shift_SecondHalf_StartTime, ShiftType)" +
                " VALUES (1, 'Day', '09:00:00', '18:00:00', '13:00:00', '14:00:00', 0);" +
                "INSERT INTO TA_Tbl_ShiftSettings (CompanyId, MaxHoursBeforeShift, WeeklyOffStartHours) VALUES (-1, '02:00', '04:00');" +
                "INSERT INTO TA_Tbl_Terminal (Terminal_Id, Terminal_ReaderID) VALUES (1, 'R1'), (2, 'R2');" +
                "INSERT INTO TA_Tbl_TerminalEntrance (Terminal_ReaderID, Type) VALUES ('R1', 'In'), ('R2', 'Out');" +
                "INSERT INTO TA_Tbl_PunchType (PunchType_Id, PunchType_Name) VALUES (1, 'In'), (2, 'Out'), (3, 'Break In');" +
                "INSERT INTO TA_Tbl_TerminalPunchType (Terminal_ReaderID, PunchValue, PunchType_Id) VALUES ('R1', '01', 1), ('R2', '02', 2);");
            foreach (string card in cards)
                TestDatabase.Execute(
                    "INSERT INTO TA_Tbl_Employee (Employee_Code, Employee_Name, SwipeCardNo, Level_Id) VALUES ('" + card + "', '" + card + "', '" + card + "', 1);" +
                    "INSERT INTO TA_Tbl_ShiftAllocation (SwipeCardNo, Shift_Date, Shift_Id) VALUES ('" + card + "', '2024-01-15', 1);");
        }

        /// <summary>
        /// The In side always uses terminal 1 on the test day. A null outTime writes NULL into all
        /// four Out columns; any other value is paired with the Out punch type on terminal 2.
        /// process is written to Clk_Process, where 1 marks an entry already handled.
        /// </summary>
        static void InsertEntry(string card, string inTime, string inPunchType, string outTime, int process = 0)
        {
            TestDatabase.Execute(
                "INSERT INTO TA_Tbl_ManualTimeEntry (Emp_Id, SwipeCardNo, ManualTimeEntry_InDate, ManualTimeEntry_InTime, ManualTimeEntry_InPunchType, ManualTimeEntry_InReaderID," +
                " ManualTimeEntry_OutDate, ManualTimeEntry_OutTime, ManualTimeEntry_OutPunchType, ManualTimeEntry_OutReaderID, ManualTimeEntry_Reason, Clk_Process)" +
                " VALUES ('admin', '" + card + "', '1/15/2024', '" + inTime + "', '" + inPunchType + "', 1, " +
                (outTime == null ? "NULL, NULL, NULL, NULL" : "'1/15/2024', '" + outTime + "', 'Out', 2") + ", 'forgot card', " + process + ")");
        }

        [Fact]
        public void StoresEachEntrysInAndOutAsManualClockDetailsAndFlagsTheEntries()
        {
            SetUpCompany("C1", "C2", "C3");
            InsertEntry("C1", "9:00 AM", "In", "6:00 PM");
            InsertEntry("C2", "9:30 AM", "In", null);
            InsertEntry("C3", "9:15 AM", "In", null, 1);   // processed before: not read again

            ConsoleRun run = TestDatabase.RunConsole();

            Assert.Equal(0, run.ExitCode);
            Assert.Equal("", run.EventLog);
            DataTable details = TestDatabase.Query(
                "SELECT Clk_EmpId, Clk_InDeviceId, Clk_InDate, Clk_InTime, Clk_OutDeviceId, Clk_OutDate, Clk_OutTime, Clk_Status FROM TA_Tbl_ClockDetails ORDER BY Clk_EmpId");
            // Two rows, not three: C3's entry was already flagged, so it yields no clock detail.
            Assert.Equal(2, details.Rows.Count);
            Assert.Equal(new object[] { "C1", "R1", new DateTime(2024, 1, 15), new TimeSpan(9, 0, 0), "R2", new DateTime(2024, 1, 15), new TimeSpan(18, 0, 0), "M" }, details.Rows[0].ItemArray);
            // An entry without an Out time leaves all three Out columns null.
            Assert.Equal(new object[] { "C2", "R1", new DateTime(2024, 1, 15), new TimeSpan(9, 30, 0), DBNull.Value, DBNull.Value, DBNull.Value, "M" }, details.Rows[1].ItemArray);
            // After the run no entry remains unflagged, including the two that were just stored.
            Assert.Equal(0L, TestDatabase.Query("SELECT COUNT(*) FROM TA_Tbl_ManualTimeEntry WHERE Clk_Process <> 1").Rows[0][0]);
            Assert.Equal(0L, TestDatabase.Query("SELECT COUNT(*) FROM TA_Tbl_ErrorDetails").Rows[0][0]);
        }

        [Fact]
        public void RecordsAnErrorAndStoresNothingWhenTheInPunchTypeIsNotDefinedForTheReader()
        {
            SetUpCompany("C1");
            InsertEntry("C1", "9:00 AM", "Break In", null);

            ConsoleRun run = TestDatabase.RunConsole();

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(0L, TestDatabase.Query("SELECT COUNT(*) FROM TA_Tbl_ClockDetails").Rows[0][0]);
            DataTable errors = TestDatabase.Query("SELECT e.Clk_Id, e.ErrorMessage, e.Type FROM TA_Tbl_ErrorDetails e");
            Assert.Equal(1, errors.Rows.Count);
            // The run still exits with 0. The error row refers to the only entry inserted after
            // the reset by the text "1", and its type is M.
            Assert.Equal(new object[] { "1", "InPunch Type is not created/not in active", "M" }, errors.Rows[0].ItemArray);
        }
    }
}
