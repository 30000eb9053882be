/*
 * Integration tests that seed the test database with SQL, run the console once through
 * TestDatabase.RunConsole, and read back how raw punches in TA_Tbl_Clk_RawData were handled. Each
 * test calls TestDatabase.Reset before seeding its own rows. They check the reason codes set on
 * punches that cannot be processed, the company shift setting found by climbing the organisation
 * tree, and that a punch without a derivable clock date becomes an error row rather than a
 * ClockDetails row.
 */
using System;
using System.Data;
using Xunit;

namespace TimeCheck.Tests
{
    public class ClockDetailsLookupTests
    {
        /// <summary>
        /// Four punches each stop at a different step. Punch 1 comes from reader R9, which is
        /// absent from TA_Tbl_Terminal. Punch 2 uses code 7, which has no mapping for R1. Punch 3
        /// passes both lookups, but card 100 has no shift allocation. Punch 4 has an empty card id.
        /// None of them has an employee row either.
        /// </summary>
        [Fact]
        public void ClockDetailsFlagsPunchesItCannotProcessAndRecordsAnEmptyCard()
        {
            TestDatabase.Reset();
            TestDatabase.Execute(@"
                INSERT INTO TA_Tbl_Terminal (Terminal_ReaderID) VALUES ('R1');
                INSERT INTO TA_Tbl_PunchType (PunchType_Id, PunchType_Name) VALUES (1, 'In');
                INSERT INTO TA_Tbl_TerminalPunchType (Terminal_ReaderID, PunchValue, PunchType_Id) VALUES ('R1', '0', 1);
                INSERT INTO TA_Tbl_Clk_RawData (Clk_Id, Clk_CardId, Clk_DeviceId, Clk_Date, Clk_Time, Clk_Type) VALUES
                    (1, '100', 'R9', '1/15/2024', '8:00:00 AM', '0'),
                    (2, '100', 'R1', '1/15/2024', '8:00:00 AM', '7'),
                    (3, '100', 'R1', '1/15/2024', '8:00:00 AM', '0'),
                    (4, '', 'R1', '1/15/2024', '8:00:00 AM', '0');");

            TestDatabase.RunConsole();

            DataTable raw = TestDatabase.Query("SELECT Clk_Flag, ReasonId FROM TA_Tbl_Clk_RawData ORDER BY Clk_Id");
            Assert.Equal(new object[] { 1, 2 }, raw.Rows[0].ItemArray);  // undefined terminal
            Assert.Equal(new object[] { 1, 4 }, raw.Rows[1].ItemArray);  // undefined punch code
            Assert.Equal(new object[] { 1, 3 }, raw.Rows[2].ItemArray);  // no shift that day
            DataTable errors = TestDatabase.Query("SELECT Clk_Id, ErrorMessage, Type FROM TA_Tbl_ErrorDetails");
            // Only punch 4 produces an error row, of type "C", and its Clk_Id comes back as the
            // string "4".
            Assert.Equal(new object[] { "4", "Card Id is Empty", "C" }, ((DataRow)Assert.Single(errors.Rows)).ItemArray);
        }

        /// <summary>
        /// Employee E1 is on level 3 (Line), whose parent is 2 (Plant), whose parent is 1 (Company,
        /// ParentId 0). The test passes only if the lookup climbs two levels to company 1 instead
        /// of taking the -1 row.
        /// </summary>
        [Fact]
        public void AnEmployeeOnANestedLevelGetsHisCompanysMaxHoursBeforeShift()
        {
            TestDatabase.Reset();
            // Company 1 lets an In count from 4 hours before the shift, the default row from 1 hour.
            // The 6:00 In counts for the 15th (whose shift is active) only with the company's setting;
            // with the default it would count for the 14th, which has no shift, and stay unprocessed.
            TestDatabase.Execute(@"
                INSERT INTO TA_Tbl_OrganisationLevel (Id, ParentId, LevelName) VALUES (1, 0, 'Company'), (2, 1, 'Plant'), (3, 2, 'Line');
                INSERT INTO TA_Tbl_Employee (Employee_Code, Employee_Name, SwipeCardNo, Level_Id) VALUES ('E1', 'Asha', '100', 3);
                INSERT INTO TA_Tbl_ShiftSettings (CompanyId, MaxHoursBeforeShift, WeeklyOffStartHours) VALUES (-1, '01:00', '08:00'), (1, '04:00', '08:00');
                INSERT INTO TA_Tbl_Shift (Shift_Id, Shift_Name, Shift_StartTime, Shift_EndTime, ShiftType) VALUES (1, 'General', '09:00:00', '17:00:00', 1);
                INSERT INTO TA_Tbl_ShiftAllocation (SwipeCardNo, Shift_Date, Shift_Id) VALUES ('100', '2024-01-15', 1);
                INSERT INTO TA_Tbl_Terminal (Terminal_ReaderID) VALUES ('R1');
                INSERT INTO TA_Tbl_PunchType (PunchType_Id, PunchType_Name) VALUES (1, 'In');
                INSERT INTO TA_Tbl_TerminalPunchType (Terminal_ReaderID, PunchValue, PunchType_Id) VALUES ('R1', '0', 1);
                INSERT INTO TA_Tbl_Clk_RawData (Clk_CardId, Clk_DeviceId, Clk_Date, Clk_Time, Clk_Type) VALUES ('100', 'R1', '1/15/2024', '6:00:00 AM', '0');");

            TestDatabase.RunConsole();

            DataTable raw = TestDatabase.Query("SELECT Clk_Flag, Clk_Process, ReasonId FROM TA_Tbl_Clk_RawData");
            // Flag 1, processed 1 and reason 0. With 04:00 allowed, the window opens at 09:00 -
            // 04:00 = 05:00, so 06:00 falls inside it. With 01:00 it would open only at 08:00.
            Assert.Equal(new object[] { 1, 1, 0 }, raw.Rows[0].ItemArray);
        }

        /// <summary>
        /// The two cards share a shift pattern and reader and differ in company. Card 100 is under
        /// level 1, which has no settings row of its own. Card 200 is under level 2, whose row
        /// leaves WeeklyOffStartHours empty. Punch 1 precedes punch 2 by Clk_Id, so a date left
        /// over from it would be the wrong one.
        /// </summary>
        [Fact]
        public void APunchWhoseClockDateCannotBeWorkedOutIsRecordedAsAnErrorAndNotGivenThePreviousPunchsDate()
        {
            TestDatabase.Reset();
            // Company 2's settings have no weekly-off start hours, so card 200's clock date cannot be worked out.
            TestDatabase.Execute(@"
                INSERT INTO TA_Tbl_OrganisationLevel (Id, ParentId, LevelName) VALUES (1, 0, 'Company'), (2, 0, 'Branch');
                INSERT INTO TA_Tbl_Employee (Employee_Code, Employee_Name, SwipeCardNo, Level_Id) VALUES ('E1', 'Asha', '100', 1), ('E2', 'Ravi', '200', 2);
                INSERT INTO TA_Tbl_ShiftSettings (CompanyId, MaxHoursBeforeShift, WeeklyOffStartHours) VALUES (-1, '04:00', '08:00'), (2, '04:00', '');
                INSERT INTO TA_Tbl_Shift (Shift_Id, Shift_Name, Shift_StartTime, Shift_EndTime, ShiftType) VALUES (1, 'General', '09:00:00', '18:00:00', 1);
                INSERT INTO TA_Tbl_ShiftAllocation (SwipeCardNo, Shift_Date, Shift_Id) VALUES ('100', '2024-01-15', 1), ('200', '2024-01-20', 1);
                INSERT INTO TA_Tbl_Terminal (Terminal_ReaderID) VALUES ('R1'), ('R2');
                INSERT INTO TA_Tbl_TerminalEntrance (Terminal_ReaderID, Type) VALUES ('R1', 'In'), ('R2', 'Out');
                INSERT INTO TA_Tbl_PunchType (PunchType_Id, PunchType_Name) VALUES (1, 'In');
                INSERT INTO TA_Tbl_TerminalPunchType (Terminal_ReaderID, PunchValue, PunchType_Id) VALUES ('R1', '0', 1);
                INSERT INTO TA_Tbl_Clk_RawData (Clk_Id, Clk_CardId, Clk_DeviceId, Clk_Date, Clk_Time, Clk_Type) VALUES
                    (1, '100', 'R1', '1/15/2024', '8:00:00 AM', '0'),
                    (2, '200', 'R1', '1/20/2024', '8:00:00 AM', '0');");

            TestDatabase.RunConsole();

            // GROUP_CONCAT would give "100,200" had card 200's punch been stored with card 100's
            // date.
            Assert.Equal("100", Convert.ToString(TestDatabase.Query("SELECT GROUP_CONCAT(Clk_EmpId) FROM TA_Tbl_ClockDetails").Rows[0][0]));
            // Exactly one error row: punch 2, type C.
            Assert.Equal("2|C", Convert.ToString(TestDatabase.Query("SELECT GROUP_CONCAT(CONCAT(Clk_Id, '|', Type)) FROM TA_Tbl_ErrorDetails").Rows[0][0]));
            // Punch 2's flag stays 0, whereas the reason-coded punches in the first test get 1.
            Assert.Equal(0, TestDatabase.Query("SELECT Clk_Flag FROM TA_Tbl_Clk_RawData WHERE Clk_Id = 2").Rows[0][0]);
        }
    }
}
