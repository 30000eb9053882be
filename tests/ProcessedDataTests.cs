/*
 * Tests the processed-data row that a console run writes for one card on one day. The row holds
 * the first In, the last Out, Present attendance, and late-in and early-out marks measured against
 * the shift's start and end. Setup gives each card the same shift on three consecutive days, Punch
 * stores raw punches on reader R1, and Run runs the console and requires a clean finish. Day and
 * AssertDay read back the single row and compare it. The cases cover a second run updating the
 * row, a weekly off, a holiday, leave and permission.
 */
using System.Data;
using Xunit;

namespace TimeCheck.Tests
{
    /// <summary>
    /// The day's processed data (first In, last Out, late-in, early-out) that
    /// ClockDetails writes through ClockProcess and WeeklyOffProcess.
    /// </summary>
    public class ProcessedDataTests
    {
        // Shift 1: 9 AM to 6 PM, halves 9-1 and 2-6, ten minutes' grace each way.
        static void Setup(params string[] cards)
        {
            TestDatabase.Reset();
            TestDatabase.Execute(
                "INSERT INTO TA_Tbl_OrganisationLevel (Id, ParentId, LevelName) VALUES (1, 0, 'Company');" +
                "INSERT INTO TA_Tbl_Terminal (Terminal_ReaderID, Terminal_Description, Terminal_Status) VALUES ('R1', 'Gate', 1);" +
                "INSERT INTO TA_Tbl_PunchType (PunchType_Id, PunchType_Name) VALUES (1, 'In'), (2, 'Out');" +
                "INSERT INTO TA_Tbl_TerminalPunchType (Terminal_ReaderID, PunchValue, PunchType_Id) VALUES ('R1', '0', 1), ('R1', '1', 2);" +
                "INSERT INTO TA_Tbl_TerminalEntrance (Terminal_ReaderID, Type) VALUES ('R1', 'In'), ('R1', 'Out');" +
                "INSERT INTO TA_Tbl_Shift (Shift_Id, Shift_Name, Shift_StartTime, Shift_EndTime, Shift_FirstHalf_EndTime, Shift_SecondHalf_StartTime," +
                " Shift_GraceInTime, Shift_GraceOutTime, ShiftType) VALUES (1, 'General', '09:00:00', '18:00:00', '13:00:00', '14:00:00', '00:10:00', '00:10:00', 0);" +
                "INSERT INTO TA_Tbl_ShiftSettings (CompanyId, MaxHoursBeforeShift, WeeklyOffStartHours) VALUES (-1, '02:00:00', '16:00:00');");
            // Each card gets shift 1 on three consecutive days, but only the middle day is read
            // back.
            foreach (string card in cards)
                TestDatabase.Execute(
                    "INSERT INTO TA_Tbl_Employee (Employee_Code, Employee_Name, SwipeCardNo, Level_Id) VALUES ('E" + card + "', 'Employee " + card + "', '" + card + "', 1);" +
                    "INSERT INTO TA_Tbl_ShiftAllocation (SwipeCardNo, Shift_Date, Shift_Id) VALUES" +
                    " ('" + card + "', '2024-01-30', 1), ('" + card + "', '2024-01-31', 1), ('" + card + "', '2024-02-01', 1);");
        }

        // code "0": In, "1": Out, on reader R1, on 1/31/2024.
        static void Punch(string card, string time, string code)
        {
            TestDatabase.Execute("INSERT INTO TA_Tbl_Clk_RawData (Clk_CardId, Clk_DeviceId, Clk_Date, Clk_Time, Clk_Type) VALUES ('" +
                card + "', 'R1', '1/31/2024', '" + time + "', '" + code + "')");
        }

        static DataRow Day(string card)
        {
            // The times come back as text such as 9:20 AM, the marks as HH:mm durations, and the
            // minute counts as numbers.
            DataTable rows = TestDatabase.Query("SELECT Shift_Id, InTime, OutTime, Attendance, LateIn, LateInMins, EarlyOut, EarlyOutMins" +
                " FROM TA_Tbl_ProcessedData WHERE Employee_Code_Id = '" + card + "' AND Date = '2024-01-31'");
            // There must be exactly one row per card and day, so a later run has to update the row
            // rather than add one.
            Assert.Equal(1, rows.Rows.Count);
            return rows.Rows[0];
        }

        static void Run()
        {
            ConsoleRun run = TestDatabase.RunConsole();
            Assert.Equal(0, run.ExitCode);
            Assert.Equal("", run.EventLog);
        }

        /// <summary>
        /// Attendance is fixed to Present, so every case in this class expects the employee to be
        /// present.
        /// </summary>
        static void AssertDay(DataRow day, string inTime, string outTime, string lateIn, double lateInMins, string earlyOut, double earlyOutMins)
        {
            Assert.Equal(new object[] { inTime, outTime, "Present", lateIn, lateInMins, earlyOut, earlyOutMins },
                new object[] { day["InTime"], day["OutTime"], day["Attendance"], day["LateIn"], day["LateInMins"], day["EarlyOut"], day["EarlyOutMins"] });
        }

        [Fact]
        public void KeepsTheFirstInAndTheLastOutWithLateInAndEarlyOut()
        {
            Setup("1001");
            Punch("1001", "9:20:00 AM", "0");
            Punch("1001", "1:00:00 PM", "1");
            Run();
            DataRow day = Day("1001");
            Assert.Equal(1, day["Shift_Id"]);
            // An In at 9:20 against a 9:00 start is 20 minutes late. An Out at 1:00 PM against a
            // 6:00 PM end is 300 minutes early, shown as 05:00. The ten minutes of grace are not
            // deducted from either count.
            AssertDay(day, "9:20 AM", "1:00 PM", "00:20", 20, "05:00", 300);

            Punch("1001", "2:00:00 PM", "0");
            Punch("1001", "6:30:00 PM", "1");
            Run();
            // After the second pair of punches, the first In stays at 9:20 and the last Out moves
            // to 6:30 PM. That Out is past the shift end, so the early-out mark falls to zero
            // while the late-in mark stays.
            AssertDay(Day("1001"), "9:20 AM", "6:30 PM", "00:20", 20, "00:00", 0);
        }

        [Fact]
        public void APunchOnAWeeklyOffIsPresentWithoutMarks()
        {
            Setup("1001");
            // Allocating shift -1 for the tested day makes the row carry that ID, and the day gets
            // no late or early marks.
            TestDatabase.Execute("UPDATE TA_Tbl_ShiftAllocation SET Shift_Id = -1 WHERE Shift_Date = '2024-01-31'");
            Punch("1001", "10:00:00 AM", "0");
            Punch("1001", "2:00:00 PM", "1");
            Run();
            DataRow day = Day("1001");
            Assert.Equal(-1, day["Shift_Id"]);
            AssertDay(day, "10:00 AM", "2:00 PM", "00:00", 0, "00:00", 0);
        }

        [Fact]
        public void ALateInAndAnEarlyOutOnAHolidayGetNoMark()
        {
            Setup("1001");
            TestDatabase.Execute("INSERT INTO TA_Tbl_Holiday (Holiday_Date, Holiday_Name) VALUES ('2024-01-31', 'Holiday')");
            Punch("1001", "9:20:00 AM", "0");
            Punch("1001", "1:00:00 PM", "1");
            Run();
            // The punches that gave 20 and 300 minutes on a working day give no marks on a
            // holiday.
            AssertDay(Day("1001"), "9:20 AM", "1:00 PM", "00:00", 0, "00:00", 0);
        }

        // 1001 has leave in the first half (late-in from 2 PM), 1002 in the second half (early-out to 1 PM);
        // 1003 has permission from 9 to 10 (late-in from 10), 1004 from 5 to 6 PM (early-out to 5).
        [Fact]
        public void LeaveAndPermissionMoveTheShiftTimesThatMarksAreMeasuredFrom()
        {
            Setup("1001", "1002", "1003", "1004");
            TestDatabase.Execute(
                "INSERT INTO TA_Tbl_Leave (SwipeCardNo, Leave_Date, Leave_SessionFrom) VALUES ('1001', '2024-01-31', 'First half'), ('1002', '2024-01-31', 'Second half');" +
                "INSERT INTO TA_Tbl_Permission (SwipeCardNo, Permission_Date, Permission_FromTime, Permission_ToTime) VALUES" +
                " ('1003', '2024-01-31', '09:00:00', '10:00:00'), ('1004', '2024-01-31', '17:00:00', '18:00:00');");
            Punch("1001", "2:30:00 PM", "0");
            Punch("1001", "6:00:00 PM", "1");
            Punch("1002", "9:00:00 AM", "0");
            Punch("1002", "12:30:00 PM", "1");
            Punch("1003", "10:30:00 AM", "0");
            Punch("1003", "6:00:00 PM", "1");
            Punch("1004", "9:00:00 AM", "0");
            Punch("1004", "4:00:00 PM", "1");
            Run();
            // 1001's start moves to 2:00 PM, so an In at 2:30 PM is 30 minutes late. 1002's end
            // moves to 1:00 PM, so an Out at 12:30 PM is 30 minutes early.
            AssertDay(Day("1001"), "2:30 PM", "6:00 PM", "00:30", 30, "00:00", 0);
            AssertDay(Day("1002"), "9:00 AM", "12:30 PM", "00:00", 0, "00:30", 30);
            // 1003's In at 10:30 against 10:00 is 30 minutes late. 1004's Out at 4:00 PM against
            // 5:00 PM is 60 minutes early, shown as 01:00.
            AssertDay(Day("1003"), "10:30 AM", "6:00 PM", "00:30", 30, "00:00", 0);
            AssertDay(Day("1004"), "9:00 AM", "4:00 PM", "00:00", 0, "01:00", 60);
        }
    }
}
