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
    Delimiter_ReaderNo VARCHAR(10) NULL,    -- "Field3": the field number follows "Field"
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

-- the raw punches not yet processed.
DROP PROCEDURE IF EXISTS Proc_TA_GettingNonProcessedRawDataRecords $$
CREATE PROCEDURE Proc_TA_GettingNonProcessedRawDataRecords()
BEGIN
    SELECT Clk_Id, Clk_CardId, Clk_DeviceId, Clk_Date, Clk_Time, Clk_Type
    FROM TA_Tbl_Clk_RawData
    WHERE Clk_Flag = 0
    ORDER BY Clk_Id;
END $$

-- the manual time entries not yet processed.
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

-- the terminals ("A": all of them).
DROP PROCEDURE IF EXISTS Proc_TA_SelectTerminalDetails $$
CREATE PROCEDURE Proc_TA_SelectTerminalDetails(IN Type VARCHAR(5), IN TerminalID BIGINT, IN UserGroupName VARCHAR(50))
BEGIN
    SELECT Terminal_Id, Terminal_ReaderID, Terminal_Description, Terminal_Status
    FROM TA_Tbl_Terminal
    WHERE Type = 'A' OR Terminal_Id = TerminalID;
END $$

-- ================================================================ ClockDetails look-ups, flags and errors
-- 0 = the reader is an active terminal and its punch code is an active punch type (PunchType: its name);
-- 1 = no such active terminal; 2 = no such active punch code on it.
DROP PROCEDURE IF EXISTS Proc_TA_CheckingTerminalStatus $$
CREATE PROCEDURE Proc_TA_CheckingTerminalStatus(IN Terminal_ReaderID VARCHAR(50), IN inClk_Type VARCHAR(20))
BEGIN
    DECLARE strPunchType VARCHAR(50) DEFAULT NULL;
    IF NOT EXISTS (SELECT 1 FROM TA_Tbl_Terminal t WHERE t.Terminal_ReaderID = Terminal_ReaderID AND t.Terminal_Status = 1) THEN
        SELECT 1 AS Status, '' AS PunchType;
    ELSE
        SELECT p.PunchType_Name INTO strPunchType
        FROM TA_Tbl_TerminalPunchType tp JOIN TA_Tbl_PunchType p ON p.PunchType_Id = tp.PunchType_Id
        WHERE tp.Terminal_ReaderID = Terminal_ReaderID AND tp.PunchValue = inClk_Type AND tp.IsActive = 1 AND p.IsActive = 1
        LIMIT 1;
        SELECT IF(strPunchType IS NULL, 2, 0) AS Status, IFNULL(strPunchType, '') AS PunchType;
    END IF;
END $$

-- the shift allocated to the card on that date: -1 weekly off, 0 none.
DROP PROCEDURE IF EXISTS Proc_TA_GetShiftIDForParticularDate $$
CREATE PROCEDURE Proc_TA_GetShiftIDForParticularDate(IN Clk_EmpId VARCHAR(50), IN date VARCHAR(50), IN CompanyId INT, IN Clk_time VARCHAR(50))
BEGIN
    SELECT IFNULL((SELECT a.Shift_Id FROM TA_Tbl_ShiftAllocation a
                   WHERE a.SwipeCardNo = Clk_EmpId AND a.Shift_Date = fn_TA_Date(date)), 0) AS Shift_Id;
END $$

-- whether the shift is active ("True": the punch is processed).
DROP PROCEDURE IF EXISTS Proc_TA_GetShiftUsingID $$
CREATE PROCEDURE Proc_TA_GetShiftUsingID(IN ShiftID INT)
BEGIN
    SELECT s.IsActive FROM TA_Tbl_Shift s WHERE s.Shift_Id = ShiftID;
END $$

-- the employee's organisation level.
DROP PROCEDURE IF EXISTS Proc_Ta_GetLevelIdForService $$
CREATE PROCEDURE Proc_Ta_GetLevelIdForService(IN inClk_EmpId VARCHAR(50), IN inClk_Date VARCHAR(50))
BEGIN
    SELECT e.Level_Id FROM TA_Tbl_Employee e WHERE e.SwipeCardNo = inClk_EmpId LIMIT 1;
END $$

-- a level and its parent (ParentId 0: the level is the company).
DROP PROCEDURE IF EXISTS Proc_TA_GetCompanyDetails $$
CREATE PROCEDURE Proc_TA_GetCompanyDetails(IN LevelId INT)
BEGIN
    SELECT l.Id, l.ParentId, l.LevelName FROM TA_Tbl_OrganisationLevel l WHERE l.Id = LevelId;
END $$

-- "NO" or "YES".
DROP PROCEDURE IF EXISTS Proc_Ta_GettingIsAutoShiftEmployee $$
CREATE PROCEDURE Proc_Ta_GettingIsAutoShiftEmployee(IN SwipeCardNo VARCHAR(50))
BEGIN
    SELECT e.IsAutoShift FROM TA_Tbl_Employee e WHERE e.SwipeCardNo = SwipeCardNo LIMIT 1;
END $$

-- an auto-shift employee's clock date: the day (the punch's or the one before) on which an active
-- shift's window, from MaxHoursBeforeShift (the company's, else the default row's) before its start to
-- its end, holds the punch; the punch's date when none does.
DROP PROCEDURE IF EXISTS Proc_TA_GetClockDateForAutoShiftEmployee $$
CREATE PROCEDURE Proc_TA_GetClockDateForAutoShiftEmployee(IN SwipeCardNo VARCHAR(50), IN inClk_Date VARCHAR(50), IN inClk_Time VARCHAR(50), IN CompanyId INT)
BEGIN
    DECLARE dtmPunch DATETIME DEFAULT TIMESTAMP(fn_TA_Date(inClk_Date), fn_TA_Time(inClk_Time));
    DECLARE tmMaxHours TIME DEFAULT IFNULL((SELECT fn_TA_Time(ss.MaxHoursBeforeShift) FROM TA_Tbl_ShiftSettings ss
                                             WHERE ss.CompanyId IN (CompanyId, -1) ORDER BY ss.CompanyId = -1 LIMIT 1), '00:00:00');
    DECLARE dtClockDate DATE DEFAULT NULL;
    SELECT d.Day INTO dtClockDate
    FROM (SELECT DATE(dtmPunch) AS Day UNION ALL SELECT DATE(dtmPunch) - INTERVAL 1 DAY) d
    JOIN TA_Tbl_Shift s ON s.IsActive = 1 AND IFNULL(s.Shift_StartTime, '') <> '' AND IFNULL(s.Shift_EndTime, '') <> ''
    WHERE dtmPunch BETWEEN TIMESTAMP(d.Day, fn_TA_Time(s.Shift_StartTime)) - INTERVAL TIME_TO_SEC(tmMaxHours) SECOND
                       AND TIMESTAMP(d.Day + INTERVAL (fn_TA_Time(s.Shift_EndTime) <= fn_TA_Time(s.Shift_StartTime)) DAY, fn_TA_Time(s.Shift_EndTime))
    ORDER BY d.Day DESC
    LIMIT 1;
    SELECT DATE_FORMAT(IFNULL(dtClockDate, DATE(dtmPunch)), '%c/%e/%Y') AS ClockDate;
END $$

-- the punch type that an active punch code means on an active reader.
DROP PROCEDURE IF EXISTS Proc_Ta_CheckingSpecificDeviceAndPunchTypeStatus $$
CREATE PROCEDURE Proc_Ta_CheckingSpecificDeviceAndPunchTypeStatus(IN inClk_DeviceId VARCHAR(50), IN inClk_Type VARCHAR(20))
BEGIN
    SELECT p.PunchType_Name
    FROM TA_Tbl_TerminalPunchType tp
    JOIN TA_Tbl_PunchType p ON p.PunchType_Id = tp.PunchType_Id
    JOIN TA_Tbl_Terminal t ON t.Terminal_ReaderID = tp.Terminal_ReaderID
    WHERE tp.Terminal_ReaderID = inClk_DeviceId AND tp.PunchValue = inClk_Type
      AND tp.IsActive = 1 AND p.IsActive = 1 AND t.Terminal_Status = 1
    LIMIT 1;
END $$

-- the remarks of the punch type.
DROP PROCEDURE IF EXISTS Proc_Ta_GettingPunchTypeRemarks $$
CREATE PROCEDURE Proc_Ta_GettingPunchTypeRemarks(IN Clk_Type VARCHAR(20), IN PunchType VARCHAR(50))
BEGIN
    SELECT p.PunchType_Remarks FROM TA_Tbl_PunchType p WHERE p.PunchType_Name = PunchType AND p.IsActive = 1 LIMIT 1;
END $$

-- the card's clock-details punches (In when inClk_Type holds "I", Out when it holds "O")
-- within PunchInterval minutes of this one.
DROP PROCEDURE IF EXISTS Proc_TA_CheckIgnoreDuplicatePunches $$
CREATE PROCEDURE Proc_TA_CheckIgnoreDuplicatePunches(IN inShiftType TINYINT(1), IN inClk_CardId VARCHAR(50), IN inClk_Date VARCHAR(50),
    IN inClk_Time VARCHAR(50), IN strClockDate VARCHAR(50), IN inClk_Type VARCHAR(5), IN gstrPunchInterval VARCHAR(20))
BEGIN
    DECLARE dtmPunch DATETIME DEFAULT TIMESTAMP(fn_TA_Date(inClk_Date), fn_TA_Time(inClk_Time));
    DECLARE intSeconds INT DEFAULT CAST(IFNULL(NULLIF(TRIM(gstrPunchInterval), ''), '0') AS DECIMAL(10, 2)) * 60;
    SELECT (SELECT COUNT(*) FROM TA_Tbl_ClockDetails c
            WHERE inClk_Type LIKE '%I%' AND c.Clk_EmpId = inClk_CardId
              AND ABS(TIMESTAMPDIFF(SECOND, TIMESTAMP(c.Clk_InDate, c.Clk_InTime), dtmPunch)) <= intSeconds)
         + (SELECT COUNT(*) FROM TA_Tbl_ClockDetails c
            WHERE inClk_Type LIKE '%O%' AND c.Clk_EmpId = inClk_CardId
              AND ABS(TIMESTAMPDIFF(SECOND, TIMESTAMP(c.Clk_OutDate, c.Clk_OutTime), dtmPunch)) <= intSeconds) AS DuplicateCount;
END $$

-- the card's punches at exactly that date and time, in clock details and void punches.
DROP PROCEDURE IF EXISTS Proc_TA_CheckExactDuplicateRecordExists $$
CREATE PROCEDURE Proc_TA_CheckExactDuplicateRecordExists(IN Clk_CardId VARCHAR(50), IN Clk_Date VARCHAR(50), IN Clk_Time VARCHAR(50))
BEGIN
    DECLARE dtDate DATE DEFAULT fn_TA_Date(Clk_Date);
    DECLARE tmTime TIME DEFAULT fn_TA_Time(Clk_Time);
    SELECT (SELECT COUNT(*) FROM TA_Tbl_ClockDetails c WHERE c.Clk_EmpId = Clk_CardId
              AND ((c.Clk_InDate = dtDate AND c.Clk_InTime = tmTime) OR (c.Clk_OutDate = dtDate AND c.Clk_OutTime = tmTime)))
         + (SELECT COUNT(*) FROM TA_Tbl_VoidPunches v WHERE v.Clk_EmpId = Clk_CardId
              AND v.Clk_PunchDate = dtDate AND v.Clk_PunchTime = tmTime) AS Count;
END $$

-- "C": how many directions the reader is mapped to at the entrance; "T": its direction.
DROP PROCEDURE IF EXISTS Proc_TA_CheckingDeviceMappingInEntrance $$
CREATE PROCEDURE Proc_TA_CheckingDeviceMappingInEntrance(IN Clk_DeviceId VARCHAR(50), IN Type VARCHAR(2))
BEGIN
    IF Type = 'C' THEN
        SELECT COUNT(*) AS count FROM TA_Tbl_TerminalEntrance e WHERE e.Terminal_ReaderID = Clk_DeviceId;
    ELSE
        SELECT e.Type FROM TA_Tbl_TerminalEntrance e WHERE e.Terminal_ReaderID = Clk_DeviceId LIMIT 1;
    END IF;
END $$

-- a break punch stored in clock details (Break In on the In side, Break Out on the Out side)
-- belongs to the clock date of the punches it corresponds to.
DROP PROCEDURE IF EXISTS Proc_Ta_MappingCorrespondingPunches $$
CREATE PROCEDURE Proc_Ta_MappingCorrespondingPunches(IN clk_empid VARCHAR(50), IN clk_InOrOutDeviceId VARCHAR(50), IN clk_InOrOutDate VARCHAR(50),
    IN clk_InOrOutTime VARCHAR(50), IN clk_InOrOutPunchType VARCHAR(50), IN clk_date VARCHAR(50))
BEGIN
    UPDATE TA_Tbl_ClockDetails c SET c.Clk_Date = fn_TA_Date(clk_date)
    WHERE c.Clk_EmpId = clk_empid
      AND ((clk_InOrOutPunchType = 'Break In' AND c.Clk_InDeviceId = clk_InOrOutDeviceId
            AND c.Clk_InDate = fn_TA_Date(clk_InOrOutDate) AND c.Clk_InTime = fn_TA_Time(clk_InOrOutTime))
        OR (clk_InOrOutPunchType = 'Break Out' AND c.Clk_OutDeviceId = clk_InOrOutDeviceId
            AND c.Clk_OutDate = fn_TA_Date(clk_InOrOutDate) AND c.Clk_OutTime = fn_TA_Time(clk_InOrOutTime)));
END $$

-- flags a raw punch ("C", by Clk_Id) or a manual entry ("M", "MU", by ManualTimeEntry_Id).
DROP PROCEDURE IF EXISTS Proc_TA_UpdateRawDataFlag $$
CREATE PROCEDURE Proc_TA_UpdateRawDataFlag(IN CLK_ID BIGINT, IN ReasonId INT, IN Clk_Flag INT, IN Clk_Process INT, IN Type VARCHAR(2))
BEGIN
    IF Type = 'C' THEN
        UPDATE TA_Tbl_Clk_RawData r SET r.ReasonId = ReasonId, r.Clk_Flag = Clk_Flag, r.Clk_Process = Clk_Process WHERE r.Clk_Id = CLK_ID;
    ELSEIF Type IN ('M', 'MU') THEN
        UPDATE TA_Tbl_ManualTimeEntry m SET m.ReasonId = ReasonId, m.Clk_Flag = Clk_Flag, m.Clk_Process = Clk_Process WHERE m.ManualTimeEntry_Id = CLK_ID;
    END IF;
END $$

-- records an error against a raw punch ("C") or a manual entry ("M", "MU").
DROP PROCEDURE IF EXISTS Proc_TA_WriteErrorDetails $$
CREATE PROCEDURE Proc_TA_WriteErrorDetails(IN Clk_Id VARCHAR(50), IN strErrorMessage TEXT, IN Type VARCHAR(2))
BEGIN
    INSERT INTO TA_Tbl_ErrorDetails (Clk_Id, ErrorMessage, Type) VALUES (Clk_Id, strErrorMessage, Type);
END $$

-- ================================================================ pairing In and Out into clock details
-- A clock-details row holds one In and its Out; its punch date-times are
-- TIMESTAMP(Clk_InDate, Clk_InTime) and TIMESTAMP(Clk_OutDate, Clk_OutTime).
-- Reader lists (strOutDeviceId) come from Proc_TA_GetEquivalentDeviceDetails joined as r1','r2',...,'rn.

-- the employee's clock-details punches in that direction ("I"/"O") at that date and time.
DROP PROCEDURE IF EXISTS Proc_TA_CheckingDataExistsOrNotUsingPunchType $$
CREATE PROCEDURE Proc_TA_CheckingDataExistsOrNotUsingPunchType(IN PunchType VARCHAR(5), IN inClk_EmpId VARCHAR(50), IN inClk_Date VARCHAR(100), IN inClk_Time VARCHAR(100))
BEGIN
    SELECT COUNT(*) AS RecordCount
    FROM TA_Tbl_ClockDetails cd
    WHERE cd.Clk_EmpId = inClk_EmpId
      AND ((PunchType = 'I' AND cd.Clk_InDate = fn_TA_Date(inClk_Date) AND cd.Clk_InTime = fn_TA_Time(inClk_Time))
        OR (PunchType = 'O' AND cd.Clk_OutDate = fn_TA_Date(inClk_Date) AND cd.Clk_OutTime = fn_TA_Time(inClk_Time)));
END $$

-- the readers of the other direction: for an In ("I") the readers mapped Out, for an Out ("O") those mapped In.
DROP PROCEDURE IF EXISTS Proc_TA_GetEquivalentDeviceDetails $$
CREATE PROCEDURE Proc_TA_GetEquivalentDeviceDetails(IN Type VARCHAR(5))
BEGIN
    SELECT DISTINCT t.Terminal_ReaderID
    FROM TA_Tbl_Terminal t
    JOIN TA_Tbl_TerminalEntrance e ON e.Terminal_ReaderID = t.Terminal_ReaderID
    WHERE e.Type = IF(Type = 'I', 'Out', 'In')
    ORDER BY t.Terminal_ReaderID;
END $$

-- the row whose In ("I") or Out ("O") the new punch replaces: the new punch lies between the row's In and Out,
-- and the row's other side was punched at one of the listed readers.
DROP PROCEDURE IF EXISTS Proc_TA_GettingDataFromClockDetails $$
CREATE PROCEDURE Proc_TA_GettingDataFromClockDetails(IN inClk_EmpId VARCHAR(50), IN strOutDeviceId VARCHAR(4000), IN strInDateTime VARCHAR(100), IN Type VARCHAR(5))
BEGIN
    DECLARE dtmPunch DATETIME DEFAULT fn_TA_DateTime(strInDateTime);
    DECLARE strReaders VARCHAR(4000) DEFAULT REPLACE(strOutDeviceId, '''', '');
    SELECT cd.Clk_Id, cd.Clk_EmpId, cd.Clk_InDeviceId, cd.Clk_InDate, cd.Clk_InTime, cd.Clk_InPunchType,
           cd.Clk_OutDeviceId, cd.Clk_OutDate, cd.Clk_OutTime, cd.PunchType_Remarks, cd.Clk_Remarks
    FROM TA_Tbl_ClockDetails cd
    WHERE cd.Clk_EmpId = inClk_EmpId
      AND TIMESTAMP(cd.Clk_InDate, cd.Clk_InTime) < dtmPunch
      AND TIMESTAMP(cd.Clk_OutDate, cd.Clk_OutTime) > dtmPunch
      AND FIND_IN_SET(IF(Type = 'I', cd.Clk_OutDeviceId, cd.Clk_InDeviceId), strReaders) > 0
    ORDER BY cd.Clk_Id
    LIMIT 1;
END $$

-- the row of the clock date that the new punch pairs with: for an In ("I") the first Out-only row
-- after it, for an Out ("O") the last In-only row before it; the row's punch was at one of the listed readers.
DROP PROCEDURE IF EXISTS Proc_TA_CheckingDataExistsAlready $$
CREATE PROCEDURE Proc_TA_CheckingDataExistsAlready(IN inClk_EmpId VARCHAR(50), IN strOutDeviceId VARCHAR(4000), IN strInDateTime VARCHAR(100), IN gstrClockDate VARCHAR(100), IN Type VARCHAR(5))
BEGIN
    DECLARE dtmPunch DATETIME DEFAULT fn_TA_DateTime(strInDateTime);
    DECLARE strReaders VARCHAR(4000) DEFAULT REPLACE(strOutDeviceId, '''', '');
    IF Type = 'I' THEN
        SELECT cd.Clk_Id, cd.Clk_OutDate, cd.Clk_OutTime
        FROM TA_Tbl_ClockDetails cd
        WHERE cd.Clk_EmpId = inClk_EmpId AND cd.Clk_Date = fn_TA_Date(gstrClockDate)
          AND cd.Clk_InTime IS NULL AND cd.Clk_OutTime IS NOT NULL
          AND TIMESTAMP(cd.Clk_OutDate, cd.Clk_OutTime) > dtmPunch
          AND FIND_IN_SET(cd.Clk_OutDeviceId, strReaders) > 0
        ORDER BY TIMESTAMP(cd.Clk_OutDate, cd.Clk_OutTime), cd.Clk_Id
        LIMIT 1;
    ELSE
        SELECT cd.Clk_Id, cd.Clk_InDate, cd.Clk_InTime
        FROM TA_Tbl_ClockDetails cd
        WHERE cd.Clk_EmpId = inClk_EmpId AND cd.Clk_Date = fn_TA_Date(gstrClockDate)
          AND cd.Clk_OutTime IS NULL AND cd.Clk_InTime IS NOT NULL
          AND TIMESTAMP(cd.Clk_InDate, cd.Clk_InTime) < dtmPunch
          AND FIND_IN_SET(cd.Clk_InDeviceId, strReaders) > 0
        ORDER BY TIMESTAMP(cd.Clk_InDate, cd.Clk_InTime) DESC, cd.Clk_Id DESC
        LIMIT 1;
    END IF;
END $$

-- the employee's clock-details punches (In or Out) strictly between the two date-times; always one row.
DROP PROCEDURE IF EXISTS Proc_TA_CheckingAnyNonMappedInDataExists $$
CREATE PROCEDURE Proc_TA_CheckingAnyNonMappedInDataExists(IN strInDateTime VARCHAR(100), IN strOutDateTime VARCHAR(100), IN inClk_EmpId VARCHAR(50), IN Type VARCHAR(5))
BEGIN
    DECLARE dtmFrom DATETIME DEFAULT fn_TA_DateTime(strInDateTime);
    DECLARE dtmTo DATETIME DEFAULT fn_TA_DateTime(strOutDateTime);
    SELECT (SELECT COUNT(*) FROM TA_Tbl_ClockDetails cd WHERE cd.Clk_EmpId = inClk_EmpId
                AND TIMESTAMP(cd.Clk_InDate, cd.Clk_InTime) > dtmFrom AND TIMESTAMP(cd.Clk_InDate, cd.Clk_InTime) < dtmTo)
         + (SELECT COUNT(*) FROM TA_Tbl_ClockDetails cd WHERE cd.Clk_EmpId = inClk_EmpId
                AND TIMESTAMP(cd.Clk_OutDate, cd.Clk_OutTime) > dtmFrom AND TIMESTAMP(cd.Clk_OutDate, cd.Clk_OutTime) < dtmTo) AS RecordCount;
END $$

-- writes the punch onto the In ("I", with the clock date) or the Out ("O") of row Clk_Id.
DROP PROCEDURE IF EXISTS Proc_TA_UpdateInAndOutPunchDetails $$
CREATE PROCEDURE Proc_TA_UpdateInAndOutPunchDetails(IN inClk_DeviceId VARCHAR(50), IN inClk_Date VARCHAR(100), IN inClk_Time VARCHAR(100), IN inClk_Type VARCHAR(50),
    IN inClk_Remarks VARCHAR(500), IN inClk_User VARCHAR(50), IN gstrClockDate VARCHAR(100), IN inClk_Status VARCHAR(5), IN Clk_Id VARCHAR(20),
    IN Type VARCHAR(5), IN RecordFromClockdetails INT, IN strPunchTypeRemarksId VARCHAR(50))
BEGIN
    IF Type = 'I' THEN
        UPDATE TA_Tbl_ClockDetails cd
        SET cd.Clk_InDeviceId = inClk_DeviceId, cd.Clk_InDate = fn_TA_Date(inClk_Date), cd.Clk_InTime = fn_TA_Time(inClk_Time),
            cd.Clk_InPunchType = inClk_Type, cd.Clk_Date = IFNULL(fn_TA_Date(gstrClockDate), cd.Clk_Date),
            cd.Clk_Remarks = inClk_Remarks, cd.Clk_User = inClk_User, cd.Clk_Status = inClk_Status
        WHERE cd.Clk_Id = Clk_Id;
    ELSEIF Type = 'O' THEN
        UPDATE TA_Tbl_ClockDetails cd
        SET cd.Clk_OutDeviceId = inClk_DeviceId, cd.Clk_OutDate = fn_TA_Date(inClk_Date), cd.Clk_OutTime = fn_TA_Time(inClk_Time),
            cd.Clk_OutPunchType = inClk_Type, cd.PunchType_Remarks = IF(RecordFromClockdetails <> 0, strPunchTypeRemarksId, cd.PunchType_Remarks),
            cd.Clk_Remarks = inClk_Remarks, cd.Clk_User = inClk_User, cd.Clk_Status = inClk_Status
        WHERE cd.Clk_Id = Clk_Id;
    END IF;
END $$

-- a new clock-details row holding an In ("I") or an Out ("O"), or a void punch ("IV"/"OV").
DROP PROCEDURE IF EXISTS Proc_TA_InsertInAndOutPunchDetails $$
CREATE PROCEDURE Proc_TA_InsertInAndOutPunchDetails(IN gstrCompanyId VARCHAR(20), IN inClk_EmpId VARCHAR(50), IN inClk_DeviceId VARCHAR(50), IN inClk_Date VARCHAR(100),
    IN inClk_Time VARCHAR(100), IN inPunchType VARCHAR(50), IN gstrClockDate VARCHAR(100), IN inClk_Remarks VARCHAR(500), IN inClk_User VARCHAR(50),
    IN inClk_Status VARCHAR(5), IN Type VARCHAR(5), IN PunchType_Remarks VARCHAR(50))
BEGIN
    IF Type = 'I' THEN
        INSERT INTO TA_Tbl_ClockDetails (CompanyId, Clk_EmpId, Clk_Date, Clk_InDeviceId, Clk_InDate, Clk_InTime, Clk_InPunchType,
                                         PunchType_Remarks, Clk_Remarks, Clk_User, Clk_Status)
        VALUES (NULLIF(gstrCompanyId, ''), inClk_EmpId, fn_TA_Date(gstrClockDate), inClk_DeviceId, fn_TA_Date(inClk_Date), fn_TA_Time(inClk_Time), inPunchType,
                PunchType_Remarks, inClk_Remarks, inClk_User, inClk_Status);
    ELSEIF Type = 'O' THEN
        INSERT INTO TA_Tbl_ClockDetails (CompanyId, Clk_EmpId, Clk_Date, Clk_OutDeviceId, Clk_OutDate, Clk_OutTime, Clk_OutPunchType,
                                         PunchType_Remarks, Clk_Remarks, Clk_User, Clk_Status)
        VALUES (NULLIF(gstrCompanyId, ''), inClk_EmpId, fn_TA_Date(gstrClockDate), inClk_DeviceId, fn_TA_Date(inClk_Date), fn_TA_Time(inClk_Time), inPunchType,
                PunchType_Remarks, inClk_Remarks, inClk_User, inClk_Status);
    ELSEIF Type IN ('IV', 'OV') THEN
        INSERT INTO TA_Tbl_VoidPunches (CompanyId, Clk_EmpId, Clk_DeviceId, Clk_Date, Clk_PunchDate, Clk_PunchTime, Clk_PunchType,
                                        PunchType_Remarks, Clk_Remarks, Clk_User, Clk_Status, Type)
        VALUES (NULLIF(gstrCompanyId, ''), inClk_EmpId, inClk_DeviceId, fn_TA_Date(gstrClockDate), fn_TA_Date(inClk_Date), fn_TA_Time(inClk_Time), inPunchType,
                PunchType_Remarks, inClk_Remarks, inClk_User, inClk_Status, Type);
    END IF;
END $$

-- the row of the clock date whose In and Out lie on either side of the punch (free scan).
DROP PROCEDURE IF EXISTS Proc_TA_CheckingInAndOutTimeLiesBwAnyExistingData $$
CREATE PROCEDURE Proc_TA_CheckingInAndOutTimeLiesBwAnyExistingData(IN inClk_EmpId VARCHAR(50), IN gstrClockDate VARCHAR(100), IN strDateTime VARCHAR(100))
BEGIN
    DECLARE dtmPunch DATETIME DEFAULT fn_TA_DateTime(strDateTime);
    SELECT cd.Clk_Id
    FROM TA_Tbl_ClockDetails cd
    WHERE cd.Clk_EmpId = inClk_EmpId AND cd.Clk_Date = fn_TA_Date(gstrClockDate)
      AND TIMESTAMP(cd.Clk_InDate, cd.Clk_InTime) < dtmPunch
      AND TIMESTAMP(cd.Clk_OutDate, cd.Clk_OutTime) > dtmPunch
    ORDER BY cd.Clk_Id
    LIMIT 1;
END $$

-- the punches of the clock date around the punch: the last Out before it (Type "Out")
-- and the first In after it (Type "In"), each with its row and date-time.
DROP PROCEDURE IF EXISTS Proc_TA_CheckingInAndOutTimeLiesBwAnyExistingData1 $$
CREATE PROCEDURE Proc_TA_CheckingInAndOutTimeLiesBwAnyExistingData1(IN inClk_EmpId VARCHAR(50), IN gstrClockDate VARCHAR(100), IN strDateTime VARCHAR(100))
BEGIN
    DECLARE dtmPunch DATETIME DEFAULT fn_TA_DateTime(strDateTime);
    DECLARE dtmClockDate DATE DEFAULT fn_TA_Date(gstrClockDate);
    (SELECT cd.Clk_Id, 'Out' AS Type, TIMESTAMP(cd.Clk_OutDate, cd.Clk_OutTime) AS PunchDateTime
     FROM TA_Tbl_ClockDetails cd
     WHERE cd.Clk_EmpId = inClk_EmpId AND cd.Clk_Date = dtmClockDate AND TIMESTAMP(cd.Clk_OutDate, cd.Clk_OutTime) < dtmPunch
     ORDER BY PunchDateTime DESC LIMIT 1)
    UNION ALL
    (SELECT cd.Clk_Id, 'In' AS Type, TIMESTAMP(cd.Clk_InDate, cd.Clk_InTime) AS PunchDateTime
     FROM TA_Tbl_ClockDetails cd
     WHERE cd.Clk_EmpId = inClk_EmpId AND cd.Clk_Date = dtmClockDate AND TIMESTAMP(cd.Clk_InDate, cd.Clk_InTime) > dtmPunch
     ORDER BY PunchDateTime LIMIT 1);
END $$

-- the first row of the clock date, with its In date-time.
DROP PROCEDURE IF EXISTS Proc_TA_CheckingInAndOutTimeLiesBwAnyExistingData2 $$
CREATE PROCEDURE Proc_TA_CheckingInAndOutTimeLiesBwAnyExistingData2(IN inClk_EmpId VARCHAR(50), IN gstrClockDate VARCHAR(100), IN strDateTime VARCHAR(100))
BEGIN
    SELECT cd.Clk_Id, TIMESTAMP(cd.Clk_InDate, cd.Clk_InTime) AS InDateTime
    FROM TA_Tbl_ClockDetails cd
    WHERE cd.Clk_EmpId = inClk_EmpId AND cd.Clk_Date = fn_TA_Date(gstrClockDate) AND cd.Clk_InTime IS NOT NULL
    ORDER BY InDateTime, cd.Clk_Id
    LIMIT 1;
END $$

-- the employee's rows whose In is on the punch's date; Type "F" when the In was punched at a
-- free-scan reader (mapped both In and Out), "N" otherwise.
DROP PROCEDURE IF EXISTS Proc_TA_CheckingInAndOutTimeLiesBwAnyExistingData3 $$
CREATE PROCEDURE Proc_TA_CheckingInAndOutTimeLiesBwAnyExistingData3(IN inClk_EmpId VARCHAR(50), IN strDateTime VARCHAR(100))
BEGIN
    SELECT cd.Clk_Id, cd.Clk_OutDate,
           IF((SELECT COUNT(*) FROM TA_Tbl_TerminalEntrance e WHERE e.Terminal_ReaderID = cd.Clk_InDeviceId) > 1, 'F', 'N') AS Type
    FROM TA_Tbl_ClockDetails cd
    WHERE cd.Clk_EmpId = inClk_EmpId AND cd.Clk_InDate = fn_TA_Date(strDateTime)
    ORDER BY TIMESTAMP(cd.Clk_InDate, cd.Clk_InTime), cd.Clk_Id;
END $$

-- the employee's In and Out punches later than the date-time.
DROP PROCEDURE IF EXISTS Proc_Ta_CountTotInAndOutPunches $$
CREATE PROCEDURE Proc_Ta_CountTotInAndOutPunches(IN inClk_EmpId VARCHAR(50), IN strOutDateTime VARCHAR(100))
BEGIN
    DECLARE dtmFrom DATETIME DEFAULT fn_TA_DateTime(strOutDateTime);
    SELECT (SELECT COUNT(*) FROM TA_Tbl_ClockDetails cd WHERE cd.Clk_EmpId = inClk_EmpId AND TIMESTAMP(cd.Clk_InDate, cd.Clk_InTime) > dtmFrom)
         + (SELECT COUNT(*) FROM TA_Tbl_ClockDetails cd WHERE cd.Clk_EmpId = inClk_EmpId AND TIMESTAMP(cd.Clk_OutDate, cd.Clk_OutTime) > dtmFrom) AS Count;
END $$

-- row inClk_Id with its Out ("O") or In ("I") punch.
DROP PROCEDURE IF EXISTS Proc_TA_GetInAndOutPunchDetails $$
CREATE PROCEDURE Proc_TA_GetInAndOutPunchDetails(IN inClk_Id INT, IN Type VARCHAR(5))
BEGIN
    IF Type = 'O' THEN
        SELECT cd.Clk_EmpId, cd.Clk_OutDeviceId, cd.Clk_OutDate, cd.Clk_OutTime, cd.Clk_Date
        FROM TA_Tbl_ClockDetails cd WHERE cd.Clk_Id = inClk_Id;
    ELSE
        SELECT cd.Clk_EmpId, cd.Clk_InDeviceId, cd.Clk_InDate, cd.Clk_InTime, cd.Clk_Date
        FROM TA_Tbl_ClockDetails cd WHERE cd.Clk_Id = inClk_Id;
    END IF;
END $$

-- the row of the clock date that a free-scan punch goes into:
-- "R" the first row whose In is later than the punch (a displaced Out becomes its In),
-- "U" the first row with an Out later than the punch and no In, "T" the last row with an In earlier than the punch and no Out.
DROP PROCEDURE IF EXISTS Proc_Ta_GetClockID_FirstData $$
CREATE PROCEDURE Proc_Ta_GetClockID_FirstData(IN inClk_EmpId VARCHAR(50), IN strInDateTime VARCHAR(100), IN gstrClockDate VARCHAR(100), IN Type VARCHAR(5))
BEGIN
    DECLARE dtmPunch DATETIME DEFAULT fn_TA_DateTime(strInDateTime);
    DECLARE dtmClockDate DATE DEFAULT fn_TA_Date(gstrClockDate);
    IF Type = 'R' THEN
        SELECT cd.Clk_Id FROM TA_Tbl_ClockDetails cd
        WHERE cd.Clk_EmpId = inClk_EmpId AND cd.Clk_Date = dtmClockDate AND TIMESTAMP(cd.Clk_InDate, cd.Clk_InTime) > dtmPunch
        ORDER BY TIMESTAMP(cd.Clk_InDate, cd.Clk_InTime), cd.Clk_Id LIMIT 1;
    ELSEIF Type = 'U' THEN
        SELECT cd.Clk_Id FROM TA_Tbl_ClockDetails cd
        WHERE cd.Clk_EmpId = inClk_EmpId AND cd.Clk_Date = dtmClockDate AND cd.Clk_InTime IS NULL
          AND TIMESTAMP(cd.Clk_OutDate, cd.Clk_OutTime) > dtmPunch
        ORDER BY TIMESTAMP(cd.Clk_OutDate, cd.Clk_OutTime), cd.Clk_Id LIMIT 1;
    ELSEIF Type = 'T' THEN
        SELECT cd.Clk_Id FROM TA_Tbl_ClockDetails cd
        WHERE cd.Clk_EmpId = inClk_EmpId AND cd.Clk_Date = dtmClockDate AND cd.Clk_OutTime IS NULL
          AND TIMESTAMP(cd.Clk_InDate, cd.Clk_InTime) < dtmPunch
        ORDER BY TIMESTAMP(cd.Clk_InDate, cd.Clk_InTime) DESC, cd.Clk_Id DESC LIMIT 1;
    END IF;
END $$

-- a row when the employee has any clock details.
DROP PROCEDURE IF EXISTS Proc_TA_CheckingEmployeeAvailedInClockDetails $$
CREATE PROCEDURE Proc_TA_CheckingEmployeeAvailedInClockDetails(IN inClk_EmpId VARCHAR(50))
BEGIN
    SELECT cd.Clk_Id FROM TA_Tbl_ClockDetails cd WHERE cd.Clk_EmpId = inClk_EmpId LIMIT 1;
END $$

-- ================================================================ processed data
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

-- 1 when the date is a holiday, else 0.
DROP PROCEDURE IF EXISTS Proc_TA_CheckForHolidayForCollect $$
CREATE PROCEDURE Proc_TA_CheckForHolidayForCollect(IN dtmDate DATETIME)
BEGIN
    SELECT IF(EXISTS(SELECT 1 FROM TA_Tbl_Holiday h WHERE h.Holiday_Date = DATE(dtmDate)), 1, 0) AS Holiday;
END $$

-- the employee's permission on the date.
DROP PROCEDURE IF EXISTS Proc_Ta_GettingPermissionDetailsForService $$
CREATE PROCEDURE Proc_Ta_GettingPermissionDetailsForService(IN inEmployee_Code_Id VARCHAR(50), IN dtmDate DATETIME)
BEGIN
    SELECT p.Permission_Id, p.Permission_FromTime, p.Permission_ToTime
    FROM TA_Tbl_Permission p
    WHERE p.SwipeCardNo = inEmployee_Code_Id AND p.Permission_Date = DATE(dtmDate)
    ORDER BY p.Permission_FromTime;
END $$

-- the employee's leave on the date.
DROP PROCEDURE IF EXISTS Proc_Ta_SelectLeaveDetailsForService $$
CREATE PROCEDURE Proc_Ta_SelectLeaveDetailsForService(IN inEmployee_Code_Id VARCHAR(50), IN dtmDate DATETIME)
BEGIN
    SELECT l.Leave_Id, l.Leave_Date, l.Leave_SessionFrom
    FROM TA_Tbl_Leave l
    WHERE l.SwipeCardNo = inEmployee_Code_Id AND l.Leave_Date = DATE(dtmDate);
END $$

-- a row when the permission period holds the shift's start (In) or end (Out),
-- given as "<clock date> <time>".
DROP PROCEDURE IF EXISTS Proc_TA_CheckingPermissionAvailedDuringShiftStartTime $$
CREATE PROCEDURE Proc_TA_CheckingPermissionAvailedDuringShiftStartTime(IN gintShiftId INT, IN Shift_StartTime VARCHAR(100),
    IN Permission_FromTime VARCHAR(50), IN Permission_ToTime VARCHAR(50))
BEGIN
    SELECT gintShiftId AS Shift_Id
    FROM DUAL
    WHERE TIME(fn_TA_DateTime(Shift_StartTime)) BETWEEN fn_TA_Time(Permission_FromTime) AND fn_TA_Time(Permission_ToTime);
END $$

-- the employee's first In on the clock date, as a date and time.
DROP PROCEDURE IF EXISTS Proc_Ta_GetFirstInDetailsForService $$
CREATE PROCEDURE Proc_Ta_GetFirstInDetailsForService(IN inSwipeCardNo VARCHAR(50), IN inDate VARCHAR(50))
BEGIN
    SELECT MIN(TIMESTAMP(c.Clk_InDate, c.Clk_InTime)) AS FirstIn
    FROM TA_Tbl_ClockDetails c
    WHERE c.Clk_EmpId = inSwipeCardNo AND c.Clk_Date = fn_TA_Date(inDate)
      AND c.Clk_InDate IS NOT NULL AND c.Clk_InTime IS NOT NULL;
END $$

-- the employee's last Out on the clock date, as a date and time.
DROP PROCEDURE IF EXISTS Proc_Ta_GetLastOutForService $$
CREATE PROCEDURE Proc_Ta_GetLastOutForService(IN Employeecode VARCHAR(50), IN Date VARCHAR(50))
BEGIN
    SELECT MAX(TIMESTAMP(c.Clk_OutDate, c.Clk_OutTime)) AS LastOut
    FROM TA_Tbl_ClockDetails c
    WHERE c.Clk_EmpId = Employeecode AND c.Clk_Date = fn_TA_Date(Date)
      AND c.Clk_OutDate IS NOT NULL AND c.Clk_OutTime IS NOT NULL;
END $$

-- the employee's processed-data row for the clock date (Datafrom "I"/"O": the side being written).
DROP PROCEDURE IF EXISTS Proc_TA_CheckingDataAlreadyExistsInProcessedData $$
CREATE PROCEDURE Proc_TA_CheckingDataAlreadyExistsInProcessedData(IN Clk_EmpId VARCHAR(50), IN ClockDate VARCHAR(50), IN Datafrom VARCHAR(2))
BEGIN
    SELECT p.Employee_Code_Id, p.Date, p.Shift_Id, p.InTime, p.OutTime, p.Attendance, p.InNotation, p.OutNotation,
           p.LateIn, p.LateInMins, p.EarlyOut, p.EarlyOutMins, p.ClockAddress
    FROM TA_Tbl_ProcessedData p
    WHERE p.Employee_Code_Id = Clk_EmpId AND p.Date = fn_TA_Date(ClockDate);
END $$

-- writes the In ("I" insert, "UI" update) or the Out ("IO"/"O" insert, "UO" update)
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

-- marks the employee's days from the day before the clock date to the day after
-- to be processed again.
DROP PROCEDURE IF EXISTS Proc_TA_UpdateProcessflag $$
CREATE PROCEDURE Proc_TA_UpdateProcessflag(IN inClk_EmpId VARCHAR(50), IN inClockDate VARCHAR(50))
BEGIN
    UPDATE TA_Tbl_ProcessedData p
    SET p.Process_Flag = 1
    WHERE p.Employee_Code_Id = inClk_EmpId
      AND p.Date BETWEEN fn_TA_Date(inClockDate) - INTERVAL 1 DAY AND fn_TA_Date(inClockDate) + INTERVAL 1 DAY;
END $$

-- ================================================================ manual time entries

-- the employee's In ("I") or Out ("O") already in the clock details at that date and
-- time on the entry's terminal (InReaderID is the terminal id): any row means skip that side.
DROP PROCEDURE IF EXISTS Proc_TA_CheckingEmployeeRecordAvailedForParticularDate $$
CREATE PROCEDURE Proc_TA_CheckingEmployeeRecordAvailedForParticularDate(IN inClk_EmpId VARCHAR(50), IN InReaderID VARCHAR(50),
    IN InDate VARCHAR(50), IN InTime VARCHAR(50), IN type VARCHAR(1))
BEGIN
    SELECT c.Clk_Id
    FROM TA_Tbl_ClockDetails c
    JOIN TA_Tbl_Terminal t ON t.Terminal_Id = InReaderID
    WHERE c.Clk_EmpId = inClk_EmpId
      AND ((type = 'I' AND c.Clk_InDeviceId = t.Terminal_ReaderID AND c.Clk_InDate = fn_TA_Date(InDate) AND c.Clk_InTime = fn_TA_Time(InTime))
        OR (type = 'O' AND c.Clk_OutDeviceId = t.Terminal_ReaderID AND c.Clk_OutDate = fn_TA_Date(InDate) AND c.Clk_OutTime = fn_TA_Time(InTime)));
END $$

-- the reader id of a terminal.
DROP PROCEDURE IF EXISTS Proc_TA_GetReaderDetails $$
CREATE PROCEDURE Proc_TA_GetReaderDetails(IN inTerminalId INT)
BEGIN
    SELECT Terminal_ReaderID FROM TA_Tbl_Terminal WHERE Terminal_Id = inTerminalId;
END $$

-- the reader's active punch code for an active punch type name (none: "").
DROP PROCEDURE IF EXISTS Proc_TA_GetPunchValue $$
CREATE PROCEDURE Proc_TA_GetPunchValue(IN inClk_DeviceId VARCHAR(50), IN inPunchType VARCHAR(50))
BEGIN
    SELECT tp.PunchValue
    FROM TA_Tbl_TerminalPunchType tp
    JOIN TA_Tbl_PunchType p ON p.PunchType_Id = tp.PunchType_Id
    WHERE tp.Terminal_ReaderID = inClk_DeviceId AND p.PunchType_Name = inPunchType
      AND tp.IsActive = 1 AND p.IsActive = 1
    ORDER BY tp.PunchValue
    LIMIT 1;
END $$

-- ================================================================ collecting text files and device databases
-- The last log id collected from each monthly log table of a device database (ESSL).
CREATE TABLE IF NOT EXISTS TA_Tbl_DeviceLogTableDetails (
    DeviceLog_TableName VARCHAR(100) NOT NULL PRIMARY KEY,  -- <TableName><month>_<year>
    LastLogID BIGINT NOT NULL DEFAULT 0
) $$

-- the configuration of a terminal data type (folders of text files, or a device database).
DROP PROCEDURE IF EXISTS Proc_TA_GettingDeviceDataBaseDetails $$
CREATE PROCEDURE Proc_TA_GettingDeviceDataBaseDetails(IN FileType VARCHAR(20), IN TerminalDataTypeId INT)
BEGIN
    SELECT t.*
    FROM TA_Tbl_TerminalDataType t
    WHERE t.TerminalDataType_Id = TerminalDataTypeId AND t.FileType = FileType;
END $$

-- a collected punch, stored as received and not yet processed; a punch stored before is not stored
-- again (text files without a backup type stay in their folder and are read again on every run).
CREATE INDEX IF NOT EXISTS IX_TA_Tbl_Clk_RawData_Clk_CardId ON TA_Tbl_Clk_RawData (Clk_CardId) $$
DROP PROCEDURE IF EXISTS Proc_TA_InsertRawDataDetails $$
CREATE PROCEDURE Proc_TA_InsertRawDataDetails(IN CLK_CARDID VARCHAR(50), IN CLK_DEVICEID VARCHAR(50), IN CLK_DATE VARCHAR(50),
                                              IN CLK_TIME VARCHAR(50), IN CLK_TYPE VARCHAR(20))
BEGIN
    INSERT INTO TA_Tbl_Clk_RawData (Clk_CardId, Clk_DeviceId, Clk_Date, Clk_Time, Clk_Type, Clk_Flag, Clk_Process)
    SELECT CLK_CARDID, CLK_DEVICEID, CLK_DATE, CLK_TIME, CLK_TYPE, 0, 0 FROM DUAL
    WHERE NOT EXISTS (SELECT 1 FROM TA_Tbl_Clk_RawData r WHERE r.Clk_CardId = CLK_CARDID AND r.Clk_DeviceId = CLK_DEVICEID
                      AND r.Clk_Date = CLK_DATE AND r.Clk_Time = CLK_TIME AND r.Clk_Type = CLK_TYPE);
END $$

-- the last log id collected from a device log table (no row: none yet).
DROP PROCEDURE IF EXISTS Proc_TA_GetDeviceLogTableDetails $$
CREATE PROCEDURE Proc_TA_GetDeviceLogTableDetails(IN DeviceLog_TableName VARCHAR(100))
BEGIN
    SELECT d.LastLogID
    FROM TA_Tbl_DeviceLogTableDetails d
    WHERE d.DeviceLog_TableName = DeviceLog_TableName;
END $$

-- stores a device log table's last log id. The caller passes 0 when it read no
-- rows, so a stored id never goes back.
DROP PROCEDURE IF EXISTS Proc_Ta_InsertAndUpdateDeviceLogTableDetails $$
CREATE PROCEDURE Proc_Ta_InsertAndUpdateDeviceLogTableDetails(IN TblName VARCHAR(100), IN LastLogID DOUBLE)
BEGIN
    INSERT INTO TA_Tbl_DeviceLogTableDetails (DeviceLog_TableName, LastLogID)
    VALUES (TblName, LastLogID)
    ON DUPLICATE KEY UPDATE TA_Tbl_DeviceLogTableDetails.LastLogID =
        GREATEST(TA_Tbl_DeviceLogTableDetails.LastLogID, VALUES(TA_Tbl_DeviceLogTableDetails.LastLogID));
END $$

-- ================================================================ iris-reader logs

-- The iris logs already stored as raw punches, per terminal (reader id), so that
-- InsertIrisLogsFromDevice stores each log once although the reader hands all its logs every run.
CREATE TABLE IF NOT EXISTS TA_Tbl_IrisLog (
    Terminal_ReaderID VARCHAR(50) NOT NULL,
    LogUID INT NOT NULL,
    PRIMARY KEY (Terminal_ReaderID, LogUID)
) $$

-- the iris reader's "Recognition"/"Allowed" logs, as DataTable.WriteXml writes them
-- (<DocumentElement><IrisLog_Table>...; Timestamp like "2024-01-31T08:05:00+00:00", the
-- reader's local time followed by an offset that is dropped), become raw punches of the reader
-- TerminalID: card = SubjectUID, date and time written as the program writes them ("1/31/2024",
-- "8:05:00 AM"). The punch code (Clk_Type) is the reader id itself, as the device-database
-- collection does for devices without punch codes: the terminal punch-code configuration
-- (TA_Tbl_TerminalPunchType, PunchValue = the reader id) says what it means.
-- A log stored before for that terminal (same LogUID) is skipped. ipAddress is not needed.
DROP PROCEDURE IF EXISTS InsertIrisLogsFromDevice $$
CREATE PROCEDURE InsertIrisLogsFromDevice(IN LogData LONGTEXT, IN ipAddress VARCHAR(100), IN TerminalID VARCHAR(50))
BEGIN
    DECLARE intCount INT DEFAULT ExtractValue(LogData, 'count(/DocumentElement/IrisLog_Table)');
    DECLARE intRow INT DEFAULT 1;
    DECLARE strRow VARCHAR(100);
    DECLARE intLogUID INT;
    DECLARE dtmTimestamp DATETIME;
    WHILE intRow <= intCount DO
        SET strRow = CONCAT('/DocumentElement/IrisLog_Table[', intRow, ']/');
        SET intLogUID = ExtractValue(LogData, CONCAT(strRow, 'LogUID'));
        IF NOT EXISTS (SELECT 1 FROM TA_Tbl_IrisLog WHERE Terminal_ReaderID = TerminalID AND LogUID = intLogUID) THEN
            SET dtmTimestamp = STR_TO_DATE(LEFT(ExtractValue(LogData, CONCAT(strRow, 'Timestamp')), 19), '%Y-%m-%dT%H:%i:%s');
            INSERT INTO TA_Tbl_Clk_RawData (Clk_CardId, Clk_DeviceId, Clk_Date, Clk_Time, Clk_Type, Clk_Flag, Clk_Process)
            VALUES (ExtractValue(LogData, CONCAT(strRow, 'SubjectUID')), TerminalID,
                    DATE_FORMAT(dtmTimestamp, '%c/%e/%Y'), DATE_FORMAT(dtmTimestamp, '%l:%i:%s %p'), TerminalID, 0, 0);
            INSERT INTO TA_Tbl_IrisLog (Terminal_ReaderID, LogUID) VALUES (TerminalID, intLogUID);
        END IF;
        SET intRow = intRow + 1;
    END WHILE;
END $$

DELIMITER ;

-- Web pages
DELIMITER $$

-- cls_Common.GetOrgLevel_FromLevelID: the organisation level's name (LevelName_Remote.aspx).
DROP PROCEDURE IF EXISTS Proc_TA_GetOrgLevel_FromLevelID $$
CREATE PROCEDURE Proc_TA_GetOrgLevel_FromLevelID(IN Level_Id INT)
BEGIN
    SELECT l.Id, l.ParentId, l.LevelName AS levelName FROM TA_Tbl_OrganisationLevel l WHERE l.Id = Level_Id;
END $$

-- ShiftAllocationEvendata.SelectEmployeeDetails: the employee's details (AjaxShiftRequtionpage.aspx).
DROP PROCEDURE IF EXISTS Proc_TA_SelectEmployeeDetails $$
CREATE PROCEDURE Proc_TA_SelectEmployeeDetails(IN Employee_Id INT)
BEGIN
    SELECT e.Employee_Id, e.Employee_Code, e.Employee_Name, e.SwipeCardNo, e.Level_Id, e.IsAutoShift
    FROM TA_Tbl_Employee e WHERE e.Employee_Id = Employee_Id;
END $$

-- cls_Common.GetAbsentList (ReportViewer.aspx): the employees of the level and of the levels below it
-- who were absent (no processed-data row) on at least ContAbsentDays (0 counts as 1) consecutive working
-- days between the two dates, one row a run of such days. A working day has a shift allocated that is
-- not a weekly off and is neither a holiday nor a day of the employee's leave. A run skips weekly offs
-- and days without a shift; a holiday or a leave breaks it.
DROP PROCEDURE IF EXISTS Proc_TA_GetAbsentList $$
CREATE PROCEDURE Proc_TA_GetAbsentList(IN ParentLevelID INT, IN FromDate DATE, IN ToDate DATE, IN ContAbsentDays INT)
BEGIN
    WITH RECURSIVE Levels (Id) AS (
        SELECT ParentLevelID
        UNION
        SELECT l.Id FROM TA_Tbl_OrganisationLevel l JOIN Levels ON l.ParentId = Levels.Id
    ),
    ShiftDays AS (
        SELECT e.Employee_Id, e.Employee_Code, e.Employee_Name, e.SwipeCardNo, a.Shift_Date,
               ROW_NUMBER() OVER (PARTITION BY e.Employee_Id ORDER BY a.Shift_Date) AS DayNo,
               NOT EXISTS (SELECT 1 FROM TA_Tbl_ProcessedData p WHERE p.Employee_Code_Id = e.SwipeCardNo AND p.Date = a.Shift_Date)
               AND NOT EXISTS (SELECT 1 FROM TA_Tbl_Holiday h WHERE h.Holiday_Date = a.Shift_Date)
               AND NOT EXISTS (SELECT 1 FROM TA_Tbl_Leave lv WHERE lv.SwipeCardNo = e.SwipeCardNo AND lv.Leave_Date = a.Shift_Date) AS IsAbsent
        FROM TA_Tbl_Employee e
        JOIN Levels ON Levels.Id = e.Level_Id
        JOIN TA_Tbl_ShiftAllocation a ON a.SwipeCardNo = e.SwipeCardNo
        WHERE a.Shift_Date BETWEEN FromDate AND ToDate AND a.Shift_Id <> -1
    ),
    AbsentDays AS (
        SELECT d.*, d.DayNo - ROW_NUMBER() OVER (PARTITION BY d.Employee_Id ORDER BY d.Shift_Date) AS RunNo
        FROM ShiftDays d
        WHERE d.IsAbsent
    )
    SELECT Employee_Code, Employee_Name, SwipeCardNo, MIN(Shift_Date) AS AbsentFrom, MAX(Shift_Date) AS AbsentTo, COUNT(*) AS NoOfDays
    FROM AbsentDays
    GROUP BY Employee_Id, Employee_Code, Employee_Name, SwipeCardNo, RunNo
    HAVING COUNT(*) >= GREATEST(ContAbsentDays, 1)
    ORDER BY Employee_Code, AbsentFrom;
END $$

DELIMITER ;
