-- Timecheck database for MariaDB: the tables and the stored procedures that
-- TimecheckCollectRawConsole and the web pages call. Loadable again and again
-- on an existing database: tables are created if missing, functions and
-- procedures are dropped and created anew.
-- Dates and times reach the procedures as text written with the program's
-- culture (en-US); the raw punch tables keep them as received, and the
-- procedures that compare them parse them with fn_TA_Date and fn_TA_Time.

-- ---------------------------------------------------------------- tables

CREATE TABLE IF NOT EXISTS TA_Tbl_OrganisationLevel (
    Id INT NOT NULL PRIMARY KEY,
    ParentId INT NOT NULL DEFAULT 0,        -- 0: this level is a company
    LevelName VARCHAR(100) NOT NULL
);

CREATE TABLE IF NOT EXISTS TA_Tbl_Employee (
    Employee_Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Employee_Code VARCHAR(50) NOT NULL,
    Employee_Name VARCHAR(100) NOT NULL,
    SwipeCardNo VARCHAR(50) NOT NULL,
    Level_Id INT NOT NULL,
    IsAutoShift VARCHAR(3) NOT NULL DEFAULT 'NO'
);

CREATE TABLE IF NOT EXISTS TA_Tbl_Terminal (
    Terminal_Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Terminal_ReaderID VARCHAR(50) NOT NULL,
    Terminal_Description VARCHAR(100) NULL,  -- an iris reader's network address
    Terminal_Status TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS TA_Tbl_TerminalDataType (
    TerminalDataType_Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    FileType VARCHAR(20) NOT NULL,          -- "Fixed Length", "Delimiter", "MDB"
    BrandName VARCHAR(50) NULL,
    File_SourcePath VARCHAR(500) NULL,
    File_BackupPath VARCHAR(500) NULL,
    File_BackupType VARCHAR(2) NULL,        -- "MF", "SF"
    FixedLength_ReaderNoFrom VARCHAR(5) NULL,
    FixedLength_ReaderNoTo VARCHAR(5) NULL,
    FixedLength_CardNoFrom VARCHAR(5) NULL,
    FixedLength_CardNoTo VARCHAR(5) NULL,
    FixedLength_DateTimeBit TINYINT(1) NULL,
    FixedLength_DateTimeFrom VARCHAR(5) NULL,
    FixedLength_DateTimeTo VARCHAR(5) NULL,
    FixedLength_DateFrom VARCHAR(5) NULL,
    FixedLength_DateTo VARCHAR(5) NULL,
    FixedLength_TimeFrom VARCHAR(5) NULL,
    FixedLength_TimeTo VARCHAR(5) NULL,
    FixedLength_TypeFrom VARCHAR(5) NULL,
    FixedLength_TypeTo VARCHAR(5) NULL,
    FixedLength_TransactionIdentifierFrom VARCHAR(5) NULL,
    FixedLength_TransactionIdentifierTo VARCHAR(5) NULL,
    Delimiter_NoOfFields VARCHAR(5) NULL,
    Delimiter_Delimiter VARCHAR(5) NULL,
    Delimiter_StringEnclosedBy VARCHAR(5) NULL,
    Delimiter_ReaderNo VARCHAR(10) NULL,    -- "Field3": the 6th character is the field number
    Delimiter_CardNo VARCHAR(10) NULL,
    Delimiter_DateTimeBit TINYINT(1) NULL,
    Delimiter_DateTime VARCHAR(10) NULL,
    Delimiter_Date VARCHAR(10) NULL,
    Delimiter_Time VARCHAR(10) NULL,
    Delimiter_Type VARCHAR(10) NULL,
    Delimiter_TransactionIdentifier VARCHAR(10) NULL,
    DateTimeFormat VARCHAR(30) NULL,
    DateFormat VARCHAR(30) NULL,
    TimeFormat VARCHAR(30) NULL,
    TransactionIdentifierBit TINYINT(1) NULL,
    TransactionIdentifierValue VARCHAR(20) NULL,
    ConnectionString VARCHAR(1000) NULL,    -- with ';' as is, else Base64
    TableName VARCHAR(100) NULL,
    MDB_ReaderNo VARCHAR(100) NULL,         -- MDB_* and RDBMS_MDB_Flag: column names of the device query
    MDB_CardNo VARCHAR(100) NULL,
    MDB_DateTimeBit TINYINT(1) NULL,
    MDB_DateTime VARCHAR(100) NULL,
    MDB_Date VARCHAR(100) NULL,
    MDB_Time VARCHAR(100) NULL,
    MDB_Type VARCHAR(100) NULL,
    MDB_TransactionIdentifier VARCHAR(100) NULL,
    RDBMS_MDB_Flag VARCHAR(100) NULL,
    RDBMS_DateTimeBit TINYINT(1) NULL,
    IsEncrypted TINYINT(1) NULL,
    strSQL VARCHAR(2000) NULL,
    strSQLUpdate VARCHAR(2000) NULL
);

CREATE TABLE IF NOT EXISTS TA_Tbl_Shift (
    Shift_Id INT NOT NULL PRIMARY KEY,
    Shift_Name VARCHAR(50) NOT NULL,
    Shift_StartTime VARCHAR(20) NULL,       -- times stored like "07:00:00"
    Shift_EndTime VARCHAR(20) NULL,
    Shift_FirstHalf_EndTime VARCHAR(20) NULL,
    Shift_SecondHalf_StartTime VARCHAR(20) NULL,
    Shift_BreakStartTime2 VARCHAR(20) NULL,
    Shift_BreakEndTime2 VARCHAR(20) NULL,
    Shift_GraceInTime VARCHAR(20) NULL,
    Shift_GraceOutTime VARCHAR(20) NULL,
    `24HrsShift` TINYINT(1) NULL,
    ShiftType TINYINT(1) NOT NULL DEFAULT 0, -- 0: flexible, 1: fixed
    IsActive TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS TA_Tbl_ShiftSettings (
    CompanyId INT NOT NULL PRIMARY KEY,     -- -1: the default row
    MaxHoursBeforeShift VARCHAR(20) NOT NULL,
    WeeklyOffStartHours VARCHAR(20) NOT NULL,
    MaxHoursBeforeShift_24HrsShift VARCHAR(20) NOT NULL DEFAULT '',
    WeeklyOffStartHours_24HrsShift VARCHAR(20) NOT NULL DEFAULT '',
    IgnoreDuplicatePunch TINYINT(1) NOT NULL DEFAULT 0,
    PunchInterval VARCHAR(20) NOT NULL DEFAULT '0'
);

CREATE TABLE IF NOT EXISTS TA_Tbl_ShiftAllocation (
    SwipeCardNo VARCHAR(50) NOT NULL,
    Shift_Date DATE NOT NULL,
    Shift_Id INT NOT NULL,                  -- -1: weekly off
    PRIMARY KEY (SwipeCardNo, Shift_Date)
);

CREATE TABLE IF NOT EXISTS TA_Tbl_Clk_RawData (
    Clk_Id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Clk_CardId VARCHAR(50) NULL,
    Clk_DeviceId VARCHAR(50) NULL,
    Clk_Date VARCHAR(50) NULL,              -- as received
    Clk_Time VARCHAR(50) NULL,
    Clk_Type VARCHAR(20) NULL,              -- the device's punch code
    Clk_Flag INT NOT NULL DEFAULT 0,
    Clk_Process INT NOT NULL DEFAULT 0,
    ReasonId INT NULL
);

CREATE TABLE IF NOT EXISTS TA_Tbl_ManualTimeEntry (
    ManualTimeEntry_Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Emp_Id VARCHAR(50) NULL,
    SwipeCardNo VARCHAR(50) NOT NULL,
    ManualTimeEntry_InDate VARCHAR(50) NULL,
    ManualTimeEntry_InTime VARCHAR(50) NULL,
    ManualTimeEntry_InPunchType VARCHAR(50) NULL,
    ManualTimeEntry_InReaderID INT NULL,    -- terminal id
    ManualTimeEntry_OutDate VARCHAR(50) NULL,
    ManualTimeEntry_OutTime VARCHAR(50) NULL,
    ManualTimeEntry_OutPunchType VARCHAR(50) NULL,
    ManualTimeEntry_OutReaderID INT NULL,
    ManualTimeEntry_Reason VARCHAR(500) NULL,
    Clock_Address VARCHAR(500) NULL,
    Latitude_value VARCHAR(50) NULL,
    Longitude_value VARCHAR(50) NULL,
    Clk_Flag INT NOT NULL DEFAULT 0,
    Clk_Process INT NOT NULL DEFAULT 0,
    ReasonId INT NULL
);

-- Terminal punch codes: the punch type that each code means on a reader.
CREATE TABLE IF NOT EXISTS TA_Tbl_PunchType (
    PunchType_Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    PunchType_Name VARCHAR(50) NOT NULL,    -- "In", "Out", "Break In", ...
    PunchType_Remarks VARCHAR(50) NULL,
    IsActive TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS TA_Tbl_TerminalPunchType (
    Terminal_ReaderID VARCHAR(50) NOT NULL,
    PunchValue VARCHAR(20) NOT NULL,        -- the device's punch code (Clk_Type)
    PunchType_Id INT NOT NULL,
    IsActive TINYINT(1) NOT NULL DEFAULT 1,
    PRIMARY KEY (Terminal_ReaderID, PunchValue)
);

-- The directions a reader is mapped to at the entrance: "In", "Out", or both (free scan).
CREATE TABLE IF NOT EXISTS TA_Tbl_TerminalEntrance (
    Terminal_ReaderID VARCHAR(50) NOT NULL,
    Type VARCHAR(3) NOT NULL,
    PRIMARY KEY (Terminal_ReaderID, Type)
);

-- Clock details: one row an In and its Out, per employee and clock date.
CREATE TABLE IF NOT EXISTS TA_Tbl_ClockDetails (
    Clk_Id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CompanyId VARCHAR(20) NULL,             -- the level id
    Clk_EmpId VARCHAR(50) NOT NULL,
    Clk_Date DATE NULL,                     -- the clock date
    Clk_InDeviceId VARCHAR(50) NULL,
    Clk_InDate DATE NULL,
    Clk_InTime TIME NULL,
    Clk_InPunchType VARCHAR(50) NULL,
    Clk_OutDeviceId VARCHAR(50) NULL,
    Clk_OutDate DATE NULL,
    Clk_OutTime TIME NULL,
    Clk_OutPunchType VARCHAR(50) NULL,
    PunchType_Remarks VARCHAR(50) NULL,
    Clk_Remarks VARCHAR(500) NULL,
    Clk_User VARCHAR(50) NULL,
    Clk_Status VARCHAR(5) NULL              -- "A" raw, "M" manual
);

CREATE TABLE IF NOT EXISTS TA_Tbl_VoidPunches (
    VoidPunch_Id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CompanyId VARCHAR(20) NULL,
    Clk_EmpId VARCHAR(50) NOT NULL,
    Clk_DeviceId VARCHAR(50) NULL,
    Clk_Date DATE NULL,                     -- the clock date
    Clk_PunchDate DATE NULL,
    Clk_PunchTime TIME NULL,
    Clk_PunchType VARCHAR(50) NULL,
    PunchType_Remarks VARCHAR(50) NULL,
    Clk_Remarks VARCHAR(500) NULL,
    Clk_User VARCHAR(50) NULL,
    Clk_Status VARCHAR(5) NULL,
    Type VARCHAR(2) NOT NULL                -- "IV", "OV"
);

-- Errors recorded against a raw punch ("C") or a manual entry ("M", "MU").
CREATE TABLE IF NOT EXISTS TA_Tbl_ErrorDetails (
    Error_Id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Clk_Id VARCHAR(50) NOT NULL,
    ErrorMessage TEXT NOT NULL,
    Type VARCHAR(2) NOT NULL,
    Error_Date DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- ---------------------------------------------------------------- functions

DELIMITER $$

DROP FUNCTION IF EXISTS fn_TA_Date $$
-- A date as the program writes it: "1/31/2024" (en-US short date, a time may follow),
-- "Wednesday, January 31, 2024" (long date), "2024/01/31" or "31/Jan/2024" (text files).
CREATE FUNCTION fn_TA_Date(strDate VARCHAR(100)) RETURNS DATE DETERMINISTIC
BEGIN
    DECLARE strValue VARCHAR(100) DEFAULT TRIM(strDate);
    IF strValue IS NULL OR strValue = '' THEN
        RETURN NULL;
    END IF;
    IF strValue LIKE '%,%' THEN
        RETURN STR_TO_DATE(strValue, '%W, %M %e, %Y');
    END IF;
    SET strValue = REPLACE(SUBSTRING_INDEX(strValue, ' ', 1), '-', '/');
    IF strValue REGEXP '^[0-9]{4}/' THEN
        RETURN STR_TO_DATE(strValue, '%Y/%c/%e');
    END IF;
    IF strValue REGEXP '[A-Za-z]' THEN
        RETURN STR_TO_DATE(strValue, '%e/%b/%Y');
    END IF;
    RETURN STR_TO_DATE(strValue, '%c/%e/%Y');
END $$

DROP FUNCTION IF EXISTS fn_TA_Time $$
-- A time as the program writes it: "8:05:00 AM", "08:05 PM", "08:05:00" or "8:05".
CREATE FUNCTION fn_TA_Time(strTime VARCHAR(100)) RETURNS TIME DETERMINISTIC
BEGIN
    DECLARE strValue VARCHAR(100) DEFAULT UPPER(TRIM(strTime));
    IF strValue IS NULL OR strValue = '' THEN
        RETURN NULL;
    END IF;
    IF strValue LIKE '%M' THEN
        IF LENGTH(strValue) - LENGTH(REPLACE(strValue, ':', '')) = 2 THEN
            RETURN TIME(STR_TO_DATE(strValue, '%h:%i:%s %p'));
        END IF;
        RETURN TIME(STR_TO_DATE(strValue, '%h:%i %p'));
    END IF;
    RETURN TIME(strValue);
END $$

DROP FUNCTION IF EXISTS fn_TA_DateTime $$
-- "<short date> <time>", as the program joins them.
CREATE FUNCTION fn_TA_DateTime(strDateTime VARCHAR(100)) RETURNS DATETIME DETERMINISTIC
BEGIN
    RETURN TIMESTAMP(fn_TA_Date(strDateTime), fn_TA_Time(SUBSTRING(TRIM(strDateTime), LOCATE(' ', TRIM(strDateTime)) + 1)));
END $$

-- ---------------------------------------------------------------- the console's start (Main)

DROP PROCEDURE IF EXISTS Proc_TA_GetShiftDetailsForService $$
CREATE PROCEDURE Proc_TA_GetShiftDetailsForService()
BEGIN
    SELECT Shift_Id, Shift_Name, Shift_StartTime, Shift_EndTime, Shift_FirstHalf_EndTime, Shift_SecondHalf_StartTime,
           Shift_BreakStartTime2, Shift_BreakEndTime2, Shift_GraceInTime, Shift_GraceOutTime, `24HrsShift`, ShiftType
    FROM TA_Tbl_Shift;
END $$

DROP PROCEDURE IF EXISTS Proc_TA_GetShiftSettingsForService $$
CREATE PROCEDURE Proc_TA_GetShiftSettingsForService()
BEGIN
    SELECT CompanyId, MaxHoursBeforeShift, WeeklyOffStartHours, MaxHoursBeforeShift_24HrsShift,
           WeeklyOffStartHours_24HrsShift, IgnoreDuplicatePunch, PunchInterval
    FROM TA_Tbl_ShiftSettings;
END $$

-- #1: the raw punches not yet processed.
DROP PROCEDURE IF EXISTS Proc_TA_GettingNonProcessedRawDataRecords $$
CREATE PROCEDURE Proc_TA_GettingNonProcessedRawDataRecords()
BEGIN
    SELECT Clk_Id, Clk_CardId, Clk_DeviceId, Clk_Date, Clk_Time, Clk_Type
    FROM TA_Tbl_Clk_RawData
    WHERE Clk_Flag = 0
    ORDER BY Clk_Id;
END $$

-- #41: the manual time entries not yet processed.
DROP PROCEDURE IF EXISTS Proc_TA_GetRawDataFromManualEntry $$
CREATE PROCEDURE Proc_TA_GetRawDataFromManualEntry()
BEGIN
    SELECT ManualTimeEntry_Id, Emp_Id, SwipeCardNo,
           ManualTimeEntry_InDate, ManualTimeEntry_InTime, ManualTimeEntry_InPunchType, ManualTimeEntry_InReaderID,
           ManualTimeEntry_OutDate, ManualTimeEntry_OutTime, ManualTimeEntry_OutPunchType, ManualTimeEntry_OutReaderID,
           ManualTimeEntry_Reason, Clock_Address, Latitude_value, Longitude_value
    FROM TA_Tbl_ManualTimeEntry
    WHERE Clk_Process = 0 AND Clk_Flag = 0
    ORDER BY ManualTimeEntry_Id;
END $$

-- #49: the terminals ("A": all of them).
DROP PROCEDURE IF EXISTS Proc_TA_SelectTerminalDetails $$
CREATE PROCEDURE Proc_TA_SelectTerminalDetails(IN Type VARCHAR(5), IN TerminalID BIGINT, IN UserGroupName VARCHAR(50))
BEGIN
    SELECT Terminal_Id, Terminal_ReaderID, Terminal_Description, Terminal_Status
    FROM TA_Tbl_Terminal
    WHERE Type = 'A' OR Terminal_Id = TerminalID;
END $$

-- ================================================================ ClockDetails look-ups, flags and errors (issue 3)
-- ================================================================ end of issue 3

-- ================================================================ pairing In and Out into clock details (issue 4)
-- ================================================================ end of issue 4

-- ================================================================ processed data (issue 5)
-- Holidays: a date that is a holiday gets no late-in or early-out mark.
CREATE TABLE IF NOT EXISTS TA_Tbl_Holiday (
    Holiday_Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Holiday_Date DATE NOT NULL,
    Holiday_Name VARCHAR(100) NULL
) $$

-- Permissions: time off within a day, applied for by an employee (card no).
CREATE TABLE IF NOT EXISTS TA_Tbl_Permission (
    Permission_Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    SwipeCardNo VARCHAR(50) NOT NULL,
    Permission_Date DATE NOT NULL,
    Permission_FromTime TIME NOT NULL,
    Permission_ToTime TIME NOT NULL
) $$

-- Leave, one row a day: "First half", "Second half" or "Full day".
CREATE TABLE IF NOT EXISTS TA_Tbl_Leave (
    Leave_Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    SwipeCardNo VARCHAR(50) NOT NULL,
    Leave_Date DATE NOT NULL,
    Leave_SessionFrom VARCHAR(20) NOT NULL
) $$

-- Processed data: the day's attendance per employee (card no) and clock date.
-- Times, notations, late-in and early-out are kept as the console passes them
-- (short times like "9:20 AM", "hh:mm" and whole minutes).
CREATE TABLE IF NOT EXISTS TA_Tbl_ProcessedData (
    Employee_Code_Id VARCHAR(50) NOT NULL,
    Date DATE NOT NULL,                     -- the clock date
    Shift_Id INT NOT NULL,                  -- -1: weekly off
    InTime VARCHAR(20) NULL,                -- first In
    OutTime VARCHAR(20) NULL,               -- last Out
    Attendance VARCHAR(20) NULL,
    InNotation VARCHAR(5) NULL,             -- "A" raw, "M" manual
    OutNotation VARCHAR(5) NULL,
    LateIn VARCHAR(10) NULL,
    LateInMins DOUBLE NULL,
    EarlyOut VARCHAR(10) NULL,
    EarlyOutMins DOUBLE NULL,
    ClockAddress VARCHAR(500) NULL,
    Process_Flag TINYINT(1) NOT NULL DEFAULT 1, -- 1: the day is to be processed again
    PRIMARY KEY (Employee_Code_Id, Date)
) $$

-- #32: 1 when the date is a holiday, else 0.
DROP PROCEDURE IF EXISTS Proc_TA_CheckForHolidayForCollect $$
CREATE PROCEDURE Proc_TA_CheckForHolidayForCollect(IN dtmDate DATETIME)
BEGIN
    SELECT IF(EXISTS(SELECT 1 FROM TA_Tbl_Holiday h WHERE h.Holiday_Date = DATE(dtmDate)), 1, 0) AS Holiday;
END $$

-- #33: the employee's permission on the date.
DROP PROCEDURE IF EXISTS Proc_Ta_GettingPermissionDetailsForService $$
CREATE PROCEDURE Proc_Ta_GettingPermissionDetailsForService(IN inEmployee_Code_Id VARCHAR(50), IN dtmDate DATETIME)
BEGIN
    SELECT p.Permission_Id, p.Permission_FromTime, p.Permission_ToTime
    FROM TA_Tbl_Permission p
    WHERE p.SwipeCardNo = inEmployee_Code_Id AND p.Permission_Date = DATE(dtmDate)
    ORDER BY p.Permission_FromTime;
END $$

-- #34: the employee's leave on the date.
DROP PROCEDURE IF EXISTS Proc_Ta_SelectLeaveDetailsForService $$
CREATE PROCEDURE Proc_Ta_SelectLeaveDetailsForService(IN inEmployee_Code_Id VARCHAR(50), IN dtmDate DATETIME)
BEGIN
    SELECT l.Leave_Id, l.Leave_Date, l.Leave_SessionFrom
    FROM TA_Tbl_Leave l
    WHERE l.SwipeCardNo = inEmployee_Code_Id AND l.Leave_Date = DATE(dtmDate);
END $$

-- #35: a row when the permission period holds the shift's start (In) or end (Out),
-- given as "<clock date> <time>".
DROP PROCEDURE IF EXISTS Proc_TA_CheckingPermissionAvailedDuringShiftStartTime $$
CREATE PROCEDURE Proc_TA_CheckingPermissionAvailedDuringShiftStartTime(IN gintShiftId INT, IN Shift_StartTime VARCHAR(100),
    IN Permission_FromTime VARCHAR(50), IN Permission_ToTime VARCHAR(50))
BEGIN
    SELECT gintShiftId AS Shift_Id
    FROM DUAL
    WHERE TIME(fn_TA_DateTime(Shift_StartTime)) BETWEEN fn_TA_Time(Permission_FromTime) AND fn_TA_Time(Permission_ToTime);
END $$

-- #36: the employee's first In on the clock date, as a date and time.
DROP PROCEDURE IF EXISTS Proc_Ta_GetFirstInDetailsForService $$
CREATE PROCEDURE Proc_Ta_GetFirstInDetailsForService(IN inSwipeCardNo VARCHAR(50), IN inDate VARCHAR(50))
BEGIN
    SELECT MIN(TIMESTAMP(c.Clk_InDate, c.Clk_InTime)) AS FirstIn
    FROM TA_Tbl_ClockDetails c
    WHERE c.Clk_EmpId = inSwipeCardNo AND c.Clk_Date = fn_TA_Date(inDate)
      AND c.Clk_InDate IS NOT NULL AND c.Clk_InTime IS NOT NULL;
END $$

-- #37: the employee's last Out on the clock date, as a date and time.
DROP PROCEDURE IF EXISTS Proc_Ta_GetLastOutForService $$
CREATE PROCEDURE Proc_Ta_GetLastOutForService(IN Employeecode VARCHAR(50), IN Date VARCHAR(50))
BEGIN
    SELECT MAX(TIMESTAMP(c.Clk_OutDate, c.Clk_OutTime)) AS LastOut
    FROM TA_Tbl_ClockDetails c
    WHERE c.Clk_EmpId = Employeecode AND c.Clk_Date = fn_TA_Date(Date)
      AND c.Clk_OutDate IS NOT NULL AND c.Clk_OutTime IS NOT NULL;
END $$

-- #38: the employee's processed-data row for the clock date (Datafrom "I"/"O": the side being written).
DROP PROCEDURE IF EXISTS Proc_TA_CheckingDataAlreadyExistsInProcessedData $$
CREATE PROCEDURE Proc_TA_CheckingDataAlreadyExistsInProcessedData(IN Clk_EmpId VARCHAR(50), IN ClockDate VARCHAR(50), IN Datafrom VARCHAR(2))
BEGIN
    SELECT p.Employee_Code_Id, p.Date, p.Shift_Id, p.InTime, p.OutTime, p.Attendance, p.InNotation, p.OutNotation,
           p.LateIn, p.LateInMins, p.EarlyOut, p.EarlyOutMins, p.ClockAddress
    FROM TA_Tbl_ProcessedData p
    WHERE p.Employee_Code_Id = Clk_EmpId AND p.Date = fn_TA_Date(ClockDate);
END $$

-- #39: writes the In ("I" insert, "UI" update) or the Out ("IO"/"O" insert, "UO" update)
-- of the day's row; for the Out, Intime, InNotation, LateIn and LateInMins carry
-- the out time, out notation and early-out. "U": the time is unchanged, nothing to write.
DROP PROCEDURE IF EXISTS Proc_TA_InsertAndUpdateProcessedData $$
CREATE PROCEDURE Proc_TA_InsertAndUpdateProcessedData(IN Employee_Code_Id VARCHAR(50), IN Date VARCHAR(50), IN Shift_Id INT,
    IN Intime VARCHAR(20), IN Attendance VARCHAR(20), IN InNotation VARCHAR(5), IN LateIn VARCHAR(10), IN LateInMins DOUBLE,
    IN Type VARCHAR(2), IN ClockAddress VARCHAR(500))
BEGIN
    IF Type = 'I' THEN
        INSERT INTO TA_Tbl_ProcessedData (Employee_Code_Id, Date, Shift_Id, InTime, Attendance, InNotation, LateIn, LateInMins, ClockAddress)
        VALUES (Employee_Code_Id, fn_TA_Date(Date), Shift_Id, Intime, Attendance, InNotation, LateIn, LateInMins, ClockAddress);
    ELSEIF Type IN ('IO', 'O') THEN
        INSERT INTO TA_Tbl_ProcessedData (Employee_Code_Id, Date, Shift_Id, OutTime, Attendance, OutNotation, EarlyOut, EarlyOutMins, ClockAddress)
        VALUES (Employee_Code_Id, fn_TA_Date(Date), Shift_Id, Intime, Attendance, InNotation, LateIn, LateInMins, ClockAddress);
    ELSEIF Type = 'UI' THEN
        UPDATE TA_Tbl_ProcessedData p
        SET p.Shift_Id = Shift_Id, p.InTime = Intime, p.Attendance = Attendance, p.InNotation = InNotation,
            p.LateIn = LateIn, p.LateInMins = LateInMins, p.ClockAddress = ClockAddress
        WHERE p.Employee_Code_Id = Employee_Code_Id AND p.Date = fn_TA_Date(Date);
    ELSEIF Type = 'UO' THEN
        UPDATE TA_Tbl_ProcessedData p
        SET p.Shift_Id = Shift_Id, p.OutTime = Intime, p.Attendance = Attendance, p.OutNotation = InNotation,
            p.EarlyOut = LateIn, p.EarlyOutMins = LateInMins, p.ClockAddress = ClockAddress
        WHERE p.Employee_Code_Id = Employee_Code_Id AND p.Date = fn_TA_Date(Date);
    END IF;
END $$

-- #40: marks the employee's days from the day before the clock date to the day after
-- to be processed again.
DROP PROCEDURE IF EXISTS Proc_TA_UpdateProcessflag $$
CREATE PROCEDURE Proc_TA_UpdateProcessflag(IN inClk_EmpId VARCHAR(50), IN inClockDate VARCHAR(50))
BEGIN
    UPDATE TA_Tbl_ProcessedData p
    SET p.Process_Flag = 1
    WHERE p.Employee_Code_Id = inClk_EmpId
      AND p.Date BETWEEN fn_TA_Date(inClockDate) - INTERVAL 1 DAY AND fn_TA_Date(inClockDate) + INTERVAL 1 DAY;
END $$
-- ================================================================ end of issue 5

-- ================================================================ manual time entries (issue 6)
-- ================================================================ end of issue 6

-- ================================================================ collecting text files and device databases (issues 7, 8)
-- ================================================================ end of issues 7, 8

-- ================================================================ iris-reader logs (issue 9)
-- ================================================================ end of issue 9

DELIMITER ;

-- Web pages (issue 10)
