/*
 * Loads raw clocking records from text files into the database, and wraps calls to a native device
 * library. CollectTextFileRawData reads the source path, backup path and backup type for a file
 * type. ProcessDirectories then walks the source tree depth first and calls ProcessFiles for each
 * directory before its subdirectories. ProcessFiles reads each line, cuts out reader, card, date,
 * time and type by fixed positions or by delimited columns as TA_Tbl_TerminalDataType says, and
 * normalises date and time through DateConvertion and TimeConvertion. Accepted lines go to
 * InsertRawDataDetails, processed files move to the backup tree, and the current file path is
 * shared through gstrDataOutFile.
 */
using System;
using System.Configuration;
using System.IO;
using CMITech.UMXClient;
using log4net;
using log4net.Config;
using System.Data.SqlClient;
using System.Data;
using MySql.Data.MySqlClient;
using System.Text;
using System.Web;
using System.Runtime.InteropServices;
using System.Data.Common;


namespace TimecheckCollectRawConsole
{
    partial class Program
    {
        /// <summary>
        /// Native entry point of HwDevComm.dll. The string wrapper below passes it a device
        /// descriptor and an unmanaged send buffer. On return, pRecvBuf points to a buffer owned by
        /// the library, which the wrapper reads as an ANSI string and then hands to HwDev_Finish.
        /// </summary>
        [DllImport("HwDevComm.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int HwDev_Execute(string pDevInfoBuf, int nDevInfoLen, IntPtr pSendBuf, int nSendLen, ref IntPtr pRecvBuf, ref uint pRecvLen, CallBack pFuncTotalDone);
        /// <summary>
        /// Releases the receive buffer that HwDev_Execute returned. The wrapper calls it right
        /// after copying the reply into a managed string, and does not read the pointer afterwards.
        /// </summary>
        [DllImport("HwDevComm.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int HwDev_Finish(ref IntPtr pRecvBuf);
        /// <summary>
        /// Win32 global-memory functions that give the native call a send buffer outside the
        /// managed heap. The garbage collector cannot move such a buffer while the library reads
        /// it.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GlobalAlloc(int uFlags, int dwBytes);
        /// <summary>
        /// Turns a global-memory handle into a usable address. The wrapper pairs it with
        /// GlobalUnlock in its finally block.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GlobalLock(IntPtr hMem);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool GlobalUnlock(IntPtr hMem);
        /// <summary>
        /// Releases the block from GlobalAlloc. The wrapper calls it once per call, in its finally
        /// block.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GlobalFree(IntPtr hMem);

        /// <summary>
        /// Looks up the mapping for a device id and type through
        /// Proc_TA_CheckingDeviceMappingInEntrance. On any failure the error is logged with both
        /// arguments and the empty DataTable created up front is returned, so callers see no rows
        /// rather than an exception.
        /// </summary>
        public DataTable CheckingDeviceMappingInEntrance(string Clk_DeviceId, string Type)
        {
            DataTable datatable = new DataTable();
            try
            {
                SqlParameter[] _arrPara = new SqlParameter[2];
                _arrPara[0] = new SqlParameter("@Clk_DeviceId", Clk_DeviceId);
                _arrPara[1] = new SqlParameter("@Type", Type);
                datatable = objDatafunction.GettingDatasetUsingParameter(_arrPara, "Proc_TA_CheckingDeviceMappingInEntrance");
            }
            catch (Exception e)
            {
                WriteErrorToEventLog("collectRawData", "CheckingDeviceMappingInEntrance ; DeviceId : " + Clk_DeviceId + "; Type : " + Type + "; Error : " + e.ToString());
            }
            return datatable;
        }

        /// <summary>
        /// Records an error message for a clock id through Proc_TA_WriteErrorDetails. If the write
        /// itself fails, the failure only goes to the event log and never reaches the caller.
        /// </summary>
        public void WriteErrorDetailsToDB(string ClockId, string ErrorMessage, string type)
        {
            try
            {
                SqlParameter[] _arrPara = new SqlParameter[3];

                _arrPara[0] = new SqlParameter("@Clk_Id", ClockId);
                _arrPara[1] = new SqlParameter("@strErrorMessage", ErrorMessage);
                _arrPara[2] = new SqlParameter("@Type", type);
                objDatafunction.ExecuteQueryUsingParameter(_arrPara, "Proc_TA_WriteErrorDetails");
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("collectRawData", "WriteErrorDetailsToDB ; ClockId : " + ClockId + ";Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Sets the reason, flag and process values of one raw clocking row through
        /// Proc_TA_UpdateRawDataFlag. On failure only the exception message, without a stack trace,
        /// is logged, and the caller is not told.
        /// </summary>
        public void UpdateRawDataFlag(Int64 CLK_ID, Int32 reasonId, Int32 clk_flag, Int32 clk_Process, string Type)
        {
            try
            {

                SqlParameter[] _arrPara = new SqlParameter[5];

                _arrPara[0] = new SqlParameter("@CLK_ID", CLK_ID);
                _arrPara[1] = new SqlParameter("@ReasonId", reasonId);
                _arrPara[2] = new SqlParameter("@Clk_Flag", clk_flag);
                _arrPara[3] = new SqlParameter("@Clk_Process", clk_Process);
                _arrPara[4] = new SqlParameter("@Type", Type);
                objDatafunction.ExecuteQueryUsingParameter(_arrPara, "Proc_TA_UpdateRawDataFlag");
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "UpdateRawDataFlag()\r\n" + ex.Message);
            }
        }


        /// <summary>
        /// Cuts day, month and year out of strDateTime at the positions where their patterns appear
        /// in Format, then joins them with slashes. Parsing with Culture only validates the result;
        /// the parsed value is discarded and the slash-joined string is returned. For Format
        /// yyyyMMddHHmmss, yyyy is found at 0, MM at 4 and dd at 6. The result is therefore
        /// characters 0-3, 4-5 and 6-7 joined as year/month/day.
        /// </summary>
        public string DateConvertion(string Format, string strDateTime)
        {
            string strDate = "";
            try
            {
                // An empty input returns an empty string without parsing, so a blank field gives
                // an empty clocking date.
                if (strDateTime == string.Empty)
                {
                    return string.Empty;
                }

                // -2 marks a part as absent, and that part then stays an empty string. MMM is
                // searched first because MM would also match inside it; a three-letter month takes
                // three characters.
                int iStartMonthIndex = -2;
                int iMonthLength = 0;
                string strMonth = string.Empty;
                // IndexOf here is case-sensitive, so a lowercase mm (minutes) in Format is never
                // taken as the month.
                int indexMMM = Format.IndexOf("MMM");
                if (indexMMM == -1)
                {
                    int indexMM = Format.IndexOf("MM");
                    if (indexMM >= 0)
                    {
                        iStartMonthIndex = indexMM;
                        iMonthLength = 2;
                    }
                }
                else
                {
                    iStartMonthIndex = indexMMM;
                    iMonthLength = 3;
                }
                if (iStartMonthIndex != -2)
                {
                    strMonth = strDateTime.Substring(iStartMonthIndex, iMonthLength);
                }
                int iStartDateIndex = -2;
                int iDateLength = 0;
                string strDay = string.Empty;
                // Only a two-character day is supported. A format without dd leaves the day empty,
                // and the joined string then fails the parse below.
                int indexDD = Format.IndexOf("dd");
                if (indexDD >= 0)
                {
                    iStartDateIndex = indexDD;
                    iDateLength = 2;
                }
                if (iStartDateIndex != -2)
                {
                    strDay = strDateTime.Substring(iStartDateIndex, iDateLength);
                }

                int iStartYearIndex = -2;
                int iYearLength = 0;
                string strYear = string.Empty;
                // yyyy is tried before yy for the same reason MMM is tried before MM. A two-digit
                // year keeps only its two characters.
                int indexyy = Format.IndexOf("yyyy");
                if (indexyy == -1)
                {
                    int indexYY = Format.IndexOf("yy");
                    if (indexYY >= 0)
                    {
                        iStartYearIndex = indexYY;
                        iYearLength = 2;
                    }
                }
                else
                {
                    iStartYearIndex = indexyy;
                    iYearLength = 4;
                }
                if (iStartYearIndex != -2)
                {
                    strYear = strDateTime.Substring(iStartYearIndex, iYearLength);
                }
                // A month written as letters gives day/month/year order; a numeric month is joined
                // year first.
                if (indexMMM >= 0)
                {
                    strDate = strDay + "/" + strMonth + "/" + strYear;
                }
                else
                {
                    strDate = strYear + "/" + strMonth + "/" + strDay;
                }

                // Parse throws on an impossible date or a missing part. The catch logs the error
                // and rethrows it, so the line fails rather than storing a bad date.
                DateTime parsedDate = new DateTime();
                parsedDate = DateTime.Parse(strDate, Culture);
            }
            catch (Exception ex)
            {
                // Also reached when strDateTime is shorter than the pattern positions in Format,
                // because Substring then throws. The error is logged here and passed on to
                // ProcessFiles.
                WriteErrorToEventLog("collectRawData", "DateConvertion : " + ex.ToString());
                throw ex;
            }
            return strDate;
        }

        /// <summary>
        /// Builds an hour:minute:second string, with an optional designator suffix, from the
        /// characters of strDateTime at the positions of hh, mm, ss and tt in Format. Parts missing
        /// from Format default to 00. For Format yyyyMMddHHmmss, HH is found at 8, mm at 10 and ss
        /// at 12, giving characters 8-9, 10-11 and 12-13 joined by colons. As in DateConvertion,
        /// the parse only validates the string.
        /// </summary>
        public string TimeConvertion(string Format, string strDateTime)
        {
            string strTime = string.Empty;
            try
            {
                if (strDateTime == string.Empty)
                {
                    return string.Empty;
                }
                int iStartHourIndex = -2;
                int iHourLength = 0;
                string strHour = "00";
                // The hour is matched ignoring case, so both hh and HH formats are found. The
                // minute search is case-sensitive, so the month MM is not taken for minutes.
                int indexHH = Format.IndexOf("hh", StringComparison.OrdinalIgnoreCase);
                if (indexHH >= 0)
                {
                    iStartHourIndex = indexHH;
                    iHourLength = 2;
                }
                if (iStartHourIndex != -2)
                {
                    strHour = strDateTime.Substring(iStartHourIndex, iHourLength);
                }
                int iStartMinuteIndex = -2;
                int iMinuteLength = 0;
                string strMinute = "00";
                int indexmm = Format.IndexOf("mm");
                if (indexmm >= 0)
                {
                    iStartMinuteIndex = indexmm;
                    iMinuteLength = 2;
                }
                if (iStartMinuteIndex != -2)
                {
                    strMinute = strDateTime.Substring(iStartMinuteIndex, iMinuteLength);
                }
                int iStartSecondIndex = -2;
                int iSecondLength = 0;
                string strSecond = "00";
                int indexss = Format.IndexOf("ss");
                if (indexss >= 0)
                {
                    iStartSecondIndex = indexss;
                    iSecondLength = 2;
                }
                if (iStartSecondIndex != -2)
                {
                    strSecond = strDateTime.Substring(iStartSecondIndex, iSecondLength);
                }
                int iStartMorning_EveningIndex = -2;
                int iMorning_EveningLength = 0;
                string strMorning_Evening = string.Empty;
                // tt marks a two-character designator. It is appended after a space so that Parse
                // applies it to a 12-hour hour.
                int indextt = Format.IndexOf("tt");
                if (indextt >= 0)
                {
                    iStartMorning_EveningIndex = indextt;
                    iMorning_EveningLength = 2;
                }
                if (iStartMorning_EveningIndex != -2)
                {
                    strMorning_Evening = strDateTime.Substring(iStartMorning_EveningIndex, iMorning_EveningLength);
                }
                if (indextt >= 0)
                {
                    strTime = strHour + ":" + strMinute + ":" + strSecond + " " + strMorning_Evening;
                }
                else
                {
                    strTime = strHour + ":" + strMinute + ":" + strSecond;
                }
                // Parse rejects an invalid hour, minute or designator. Exceptions from here and
                // from Substring go to the caller unlogged, unlike in DateConvertion.
                DateTime parsedTime = new DateTime();
                try
                {
                    parsedTime = DateTime.Parse(strTime, Culture);
                }
                catch (Exception tex)
                {
                    throw tex;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return strTime;
        }

        /// <summary>
        /// Fetches the configuration row for a file type and terminal data type id through
        /// Proc_TA_GettingDeviceDataBaseDetails. On failure only the message is logged and an empty
        /// table is returned, which CollectTextFileRawData treats as having no source path.
        /// </summary>
        public DataTable GettingDeviceDataBaseDetails(int intTerminalID, string inFiletype)
        {
            DataTable datatable = new DataTable();
            try
            {
                SqlParameter[] _arrPara = new SqlParameter[2];
                _arrPara[0] = new SqlParameter("@FileType", inFiletype);
                _arrPara[1] = new SqlParameter("@TerminalDataTypeId", intTerminalID);
                datatable = objDatafunction.GettingDatasetUsingParameter(_arrPara, "Proc_TA_GettingDeviceDataBaseDetails");
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "GettingDeviceDataBaseDetails()\r\n" + ex.Message);
            }
            return datatable;
        }

        /// <summary>
        /// Entry point for text-file collection. Only the first configuration row is read, and a
        /// null column leaves its path or type empty. Any exception from the directory walk ends
        /// here, including those rethrown by ProcessFiles. It is logged with the terminal id, file
        /// type and brand name, so one bad file stops the rest of the walk without reaching the
        /// caller.
        /// </summary>
        public void CollectTextFileRawData(int intTerminalID, string inFiletype, string strBrandName)
        {
            DataTable dtFiletype = new DataTable();
            string strSourcePath = string.Empty;
            string strBackupPath = string.Empty;
            string strBackupType = string.Empty;
            string strReaderNo = string.Empty;
            try
            {
                dtFiletype = GettingDeviceDataBaseDetails(intTerminalID, inFiletype);
                if (dtFiletype.Rows.Count > 0)
                {
                    if (dtFiletype.Rows[0]["File_SourcePath"] != System.DBNull.Value)
                    {
                        strSourcePath = Convert.ToString(dtFiletype.Rows[0]["File_SourcePath"]);
                    }
                    if (dtFiletype.Rows[0]["File_BackupPath"] != System.DBNull.Value)
                    {
                        strBackupPath = Convert.ToString(dtFiletype.Rows[0]["File_BackupPath"]);
                    }
                    if (dtFiletype.Rows[0]["File_BackupType"] != System.DBNull.Value)
                    {
                        strBackupType = Convert.ToString(dtFiletype.Rows[0]["File_BackupType"]);
                    }
                }


                // With no source path nothing is scanned. The walk starts at level 0, which marks
                // the source root; only deeper levels get their own backup folder and are deleted
                // afterwards.
                if (strSourcePath != string.Empty)
                {
                    DirectoryInfo Directory = new DirectoryInfo(strSourcePath);
                    ProcessDirectories(Directory, 0, inFiletype, strBackupPath, strBackupType);
                }
            }
            catch (Exception e)
            {
                WriteErrorToEventLog("CollectRawData", "function : CollectTextFileRawData(); TerminalID : " + intTerminalID + "; Filetype : " + inFiletype + "; BrandName : " + strBrandName + "; Error : " + e.ToString());
            }
        }

        /// <summary>
        /// Depth-first walk. A directory's files are handled before its subdirectories, and every
        /// child is processed before the parent is considered for deletion.
        /// </summary>
        public void ProcessDirectories(DirectoryInfo inDirectoryInfo, int inDirectoryLevel, string inFiletype, string inBackupSourcePath, string inBackupType)
        {
            //To iterate all the files existing in current directory.
            ProcessFiles(inDirectoryInfo, inDirectoryLevel, inFiletype, inBackupSourcePath, inBackupType);

            //To iterate all the sub directories under current directory.
            foreach (DirectoryInfo subDirectoryInfo in inDirectoryInfo.GetDirectories())
            {
                ProcessDirectories(subDirectoryInfo, (inDirectoryLevel + 1), inFiletype, inBackupSourcePath, inBackupType);
            }

            //Remove the sub directories, whose files were moved to the backup folder
            if (inDirectoryLevel > 0 && (inBackupType == "MF" || inBackupType == "SF"))
            {
                // DirectoryInfo.Delete without the recursive flag succeeds only on an empty
                // directory. This step therefore depends on every file here having been moved and
                // every child removed first; otherwise it throws and the exception reaches
                // CollectTextFileRawData. The root at level 0 is never deleted.
                inDirectoryInfo.Delete();
            }
        }

        /// <summary>
        /// Reads every file in one directory line by line, extracts fields by the file type's
        /// layout, inserts accepted lines, then moves the file to backup. The field strings are
        /// declared once per call, so a field not set for a line keeps its value from an earlier
        /// line or file of this directory.
        /// </summary>
        public void ProcessFiles(DirectoryInfo inDirectoryInfo, int inDirectoryLevel, string inFiletype, string inBackupSourcePath, string inBackupType)
        {

            DataTable datatableFixed = new DataTable();
            DataTable datatableDelimiter = new DataTable();
            DataTable dtUserFields = new DataTable();
            
            DataRow drFixed, drDelimiter;
            string strReaderNo = string.Empty;
            string strCardNo = string.Empty;
            string strDateTime = string.Empty;
            string strDate = string.Empty;
            string strTime = string.Empty;
            string strClockingDate = string.Empty;
            string strClockingTime = string.Empty;
            string strType = string.Empty;
            string strTransactionIdentifier = string.Empty;
            string strQuery = string.Empty;
            string strDelimiter_ReaderNo = string.Empty;
            string strDelimiter_CardNo = string.Empty;
            string strStart = string.Empty;

            //To iterate all the files existing in current directory.
            FileInfo[] fileInfo = inDirectoryInfo.GetFiles("*.*");

            // An empty directory returns before any backup folder is created.
            if (fileInfo.Length == 0)
            {
                return;
            }
            // For MF and SF backup types, files at the root go straight into the backup path.
            // Files in a subdirectory go into a folder of the same name under the backup path.
            // Only the directory's own Name is used, so nested subdirectories all get folders
            // directly under the backup root. Other backup types leave this empty, and files stay
            // where they are.
            string strBackupDirPath = string.Empty;
            if (inBackupType == "MF" || inBackupType == "SF")
            {
                if (inDirectoryLevel > 0)
                {
                    strBackupDirPath = Path.Combine(inBackupSourcePath, inDirectoryInfo.Name);
                    if (!Directory.Exists(strBackupDirPath))
                    {
                        DirectoryInfo dirInfo = Directory.CreateDirectory(strBackupDirPath);
                    }
                }
                else
                {
                    strBackupDirPath = inBackupSourcePath;
                }
            }

            foreach (FileInfo Files in fileInfo)
            {
                // The current file path is kept in the shared gstrDataOutFile field, which the
                // move below reads.
                gstrDataOutFile = Path.Combine(Files.DirectoryName.ToString(), Files.ToString());
                System.IO.TextReader readFile = null;
                try
                {
                    //Pass the filepath and filename to the StreamReader constructor
                    readFile = new StreamReader(gstrDataOutFile);

                    while ((strStart = readFile.ReadLine()) != null)
                    {
                        // Reset for every line. A line is inserted only if this reaches 1. That
                        // requires TransactionIdentifierBit to be True with a matching identifier,
                        // or to be False; a null or any other value skips the line.
                        int validation = 0;
                        if (inFiletype == "Fixed Length")
                        {
                            // The layout row is queried again for every line of every file, and
                            // only its first row is used.
                            strQuery = @"select File_SourcePath,File_BackupPath,File_BackupType,FixedLength_ReaderNoFrom,FixedLength_ReaderNoTo,FixedLength_CardNoFrom,FixedLength_CardNoTo,FixedLength_DateTimeBit,FixedLength_DateTimeFrom,FixedLength_DateTimeTo,DateTimeFormat,FixedLength_DateFrom,FixedLength_DateTo,DateFormat,FixedLength_TimeFrom,FixedLength_TimeTo,TimeFormat,FixedLength_TypeFrom,FixedLength_TypeTo,FixedLength_TransactionIdentifierFrom,FixedLength_TransactionIdentifierTo,TransactionIdentifierBit,TransactionIdentifierValue from TA_Tbl_TerminalDataType where FileType = '" + inFiletype + "'";
                            if (strQuery != string.Empty)
                            {
                                datatableFixed = objDatafunction.ExecuteQuery(strQuery, "TA_Tbl_TerminalDataType");
                            }
                            if (datatableFixed.Rows.Count > 0)
                            {
                                // Fixed Length positions are 1-based and inclusive: From 5 and To
                                // 8 give Substring(4, 4), the fifth to eighth characters. A line
                                // shorter than an end position makes Substring throw, which stops
                                // this file.
                                drFixed = datatableFixed.Rows[0];
                                // Fixed-length lines are filtered by transaction identifier before
                                // any other field is cut, so rejected lines are never date-parsed.
                                if (drFixed["TransactionIdentifierBit"] != System.DBNull.Value)
                                {
                                    if (Convert.ToString(drFixed["TransactionIdentifierBit"]) == "True" && datatableFixed.Rows.Count > 0)
                                    {
                                        if (drFixed["TransactionIdentifierValue"] != System.DBNull.Value)
                                        {
                                            if (Convert.ToString(drFixed["TransactionIdentifierValue"]) != string.Empty)
                                            {
                                                strTransactionIdentifier = strStart.Substring(int.Parse(Convert.ToString(drFixed["FixedLength_TransactionIdentifierFrom"])) - 1, (int.Parse(Convert.ToString(drFixed["FixedLength_TransactionIdentifierTo"])) - int.Parse(Convert.ToString(drFixed["FixedLength_TransactionIdentifierFrom"]))) + 1);
                                                if (strTransactionIdentifier == Convert.ToString(drFixed["TransactionIdentifierValue"]))
                                                {
                                                    validation = 1;
                                                }
                                            }
                                        }
                                    }
                                    else if (Convert.ToString(drFixed["TransactionIdentifierBit"]) == "False")
                                    {
                                        validation = 1;
                                    }
                                }

                                if (validation == 1)
                                {
                                    if (drFixed["FixedLength_ReaderNoFrom"] != System.DBNull.Value && drFixed["FixedLength_ReaderNoTo"] != System.DBNull.Value)
                                    {
                                        strReaderNo = strStart.Substring(int.Parse(Convert.ToString(drFixed["FixedLength_ReaderNoFrom"])) - 1, (int.Parse(Convert.ToString(drFixed["FixedLength_ReaderNoTo"])) - int.Parse(Convert.ToString(drFixed["FixedLength_ReaderNoFrom"]))) + 1);
                                    }
                                    if (drFixed["FixedLength_CardNoFrom"] != System.DBNull.Value && drFixed["FixedLength_CardNoTo"] != System.DBNull.Value)
                                    {
                                        strCardNo = strStart.Substring(int.Parse(Convert.ToString(drFixed["FixedLength_CardNoFrom"])) - 1, (int.Parse(Convert.ToString(drFixed["FixedLength_CardNoTo"])) - int.Parse(Convert.ToString(drFixed["FixedLength_CardNoFrom"]))) + 1);
                                    }

                                    // When FixedLength_DateTimeBit is True, one segment holds both
                                    // date and time and DateTimeFormat is applied to it twice.
                                    // When False, date and time are cut separately with their own
                                    // formats. A null bit leaves the date and time from the
                                    // previous line.
                                    if (drFixed["FixedLength_DateTimeBit"] != System.DBNull.Value)
                                    {
                                        if (Convert.ToString(drFixed["FixedLength_DateTimeBit"]) == "True")
                                        {
                                            if (drFixed["FixedLength_DateTimeFrom"] != System.DBNull.Value && drFixed["FixedLength_DateTimeTo"] != System.DBNull.Value && drFixed["DateTimeFormat"] != System.DBNull.Value)
                                            {
                                                strDateTime = strStart.Substring(int.Parse(Convert.ToString(drFixed["FixedLength_DateTimeFrom"])) - 1, (int.Parse(Convert.ToString(drFixed["FixedLength_DateTimeTo"])) - int.Parse(Convert.ToString(drFixed["FixedLength_DateTimeFrom"]))) + 1);
                                                strClockingDate = DateConvertion(Convert.ToString(drFixed["DateTimeFormat"]), strDateTime);
                                                strClockingTime = TimeConvertion(Convert.ToString(drFixed["DateTimeFormat"]), strDateTime);
                                            }
                                        }
                                        else if (Convert.ToString(drFixed["FixedLength_DateTimeBit"]) == "False")
                                        {

                                            if (drFixed["FixedLength_DateFrom"] != System.DBNull.Value && drFixed["FixedLength_DateTo"] != System.DBNull.Value && drFixed["DateFormat"] != System.DBNull.Value)
                                            {
                                                strDate = strStart.Substring(int.Parse(Convert.ToString(drFixed["FixedLength_DateFrom"])) - 1, (int.Parse(Convert.ToString(drFixed["FixedLength_DateTo"])) - int.Parse(Convert.ToString(drFixed["FixedLength_DateFrom"]))) + 1);
                                                strClockingDate = DateConvertion(Convert.ToString(drFixed["DateFormat"]), strDate);
                                            }
                                            if (drFixed["FixedLength_TimeFrom"] != System.DBNull.Value && drFixed["FixedLength_TimeTo"] != System.DBNull.Value && drFixed["TimeFormat"] != System.DBNull.Value)
                                            {
                                                strTime = strStart.Substring(int.Parse(Convert.ToString(drFixed["FixedLength_TimeFrom"])) - 1, (int.Parse(Convert.ToString(drFixed["FixedLength_TimeTo"])) - int.Parse(Convert.ToString(drFixed["FixedLength_TimeFrom"]))) + 1);
                                                strClockingTime = TimeConvertion(Convert.ToString(drFixed["TimeFormat"]), strTime);
                                            }

                                        }
                                    }

                                    if (drFixed["FixedLength_TypeFrom"] != System.DBNull.Value && drFixed["FixedLength_TypeTo"] != System.DBNull.Value)
                                    {
                                        strType = strStart.Substring(int.Parse(Convert.ToString(drFixed["FixedLength_TypeFrom"])) - 1, (int.Parse(Convert.ToString(drFixed["FixedLength_TypeTo"])) - int.Parse(Convert.ToString(drFixed["FixedLength_TypeFrom"]))) + 1);
                                    }
                                }
                            }
                        }
                        else if (inFiletype == "Delimiter")
                        {
                            strQuery = @"select File_SourcePath,File_BackupPath,File_BackupType,Delimiter_NoOfFields,Delimiter_Delimiter,Delimiter_StringEnclosedBy,Delimiter_ReaderNo,Delimiter_CardNo,Delimiter_DateTimeBit,Delimiter_DateTime,DateTimeFormat,Delimiter_Date,DateFormat,Delimiter_Time,TimeFormat,Delimiter_Type,Delimiter_TransactionIdentifier,TransactionIdentifierBit,TransactionIdentifierValue from TA_Tbl_TerminalDataType where FileType = '" + inFiletype + "'";
                            if (strQuery != string.Empty)
                            {
                                datatableDelimiter = objDatafunction.ExecuteQuery(strQuery, "TA_Tbl_TerminalDataType");
                            }
                            if (datatableDelimiter.Rows.Count > 0)
                            {
                                drDelimiter = datatableDelimiter.Rows[0];
                                // The delimiter and enclosing settings must each trim to exactly
                                // one character, because char.Parse throws otherwise.
                                if (drDelimiter["Delimiter_Delimiter"] != System.DBNull.Value)
                                {
                                    //To split the columns by Delimiter
                                    char chDelimiter = char.Parse(Convert.ToString(drDelimiter["Delimiter_Delimiter"]).Trim());
                                    string[] strSplit = strStart.Split(new char[] { chDelimiter });

                                   // Column settings are stored as text whose characters after the
                                   // first five are a 1-based column number. A setting whose sixth
                                   // character onward is 3 therefore selects index 2. A null
                                   // setting leaves the number at 0, and for reader, card, type
                                   // and transaction identifier that gives index -1, which throws.
                                   int readerNo = 0;
                                    int cardNo = 0;
                                    int dateTimeInterval = 0;
                                    int dateinterval = 0;
                                    int timeinterval = 0;
                                    int typeindex = 0;
                                    int transactionIdentifier = 0;
                                    if (drDelimiter["Delimiter_ReaderNo"] != System.DBNull.Value)
                                    {
                                        strDelimiter_ReaderNo = Convert.ToString(drDelimiter["Delimiter_ReaderNo"]);
                                        readerNo = int.Parse(strDelimiter_ReaderNo.Substring(5));
                                    }
                                    if (drDelimiter["Delimiter_CardNo"] != System.DBNull.Value)
                                    {
                                        strDelimiter_CardNo = Convert.ToString(drDelimiter["Delimiter_CardNo"]);
                                        cardNo = int.Parse(strDelimiter_CardNo.Substring(5));
                                    }
                                    if (drDelimiter["Delimiter_DateTimeBit"] != System.DBNull.Value)
                                    {
                                        if (Convert.ToString(drDelimiter["Delimiter_DateTimeBit"]) == "True")
                                        {
                                            if (drDelimiter["Delimiter_DateTime"] != System.DBNull.Value)
                                            {
                                                string strDelimiater_DateTime = Convert.ToString(drDelimiter["Delimiter_DateTime"]);
                                                dateTimeInterval = int.Parse(strDelimiater_DateTime.Substring(5));
                                            }
                                        }
                                        else if (Convert.ToString(drDelimiter["Delimiter_DateTimeBit"]) == "False")
                                        {
                                            if (drDelimiter["Delimiter_Date"] != System.DBNull.Value)
                                            {

                                                string strDelimiater_Date = Convert.ToString(drDelimiter["Delimiter_Date"]);
                                                dateinterval = int.Parse(strDelimiater_Date.Substring(5));
                                            }
                                            if (drDelimiter["Delimiter_Time"] != System.DBNull.Value)
                                            {
                                                string strDelimiater_Time = Convert.ToString(drDelimiter["Delimiter_Time"]);
                                                timeinterval = int.Parse(strDelimiater_Time.Substring(5));
                                            }
                                        }
                                    }
                                    if (drDelimiter["Delimiter_Type"] != System.DBNull.Value)
                                    {
                                        string strDelimiater_Type = Convert.ToString(drDelimiter["Delimiter_Type"]);
                                        typeindex = int.Parse(strDelimiater_Type.Substring(5));
                                    }
                                    if (drDelimiter["Delimiter_TransactionIdentifier"] != System.DBNull.Value)
                                    {
                                        string strDelimiater_TransactionIdentifier = Convert.ToString(drDelimiter["Delimiter_TransactionIdentifier"]);
                                        transactionIdentifier = int.Parse(strDelimiater_TransactionIdentifier.Substring(5));
                                    }
                                    // Y means an enclosing character is configured and values come
                                    // from the stripped text array. N means the raw split columns
                                    // are used.
                                    string status = "Y";

                                    if (drDelimiter["Delimiter_StringEnclosedBy"] != System.DBNull.Value)
                                    {
                                        if (Convert.ToString(drDelimiter["Delimiter_StringEnclosedBy"]).Trim() != string.Empty)
                                        {
                                            // Each column is split on the enclosing character, and
                                            // the piece after its first occurrence is kept; a
                                            // column without it is kept whole. A value A12 wrapped
                                            // in double quotes splits into an empty string, A12
                                            // and an empty string, which gives A12.
                                            char splitString = char.Parse(Convert.ToString(drDelimiter["Delimiter_StringEnclosedBy"]).Trim());
                                            string[] text = new string[strSplit.Length];
                                            for (int i = 0; i <= strSplit.Length - 1; i++)
                                            {
                                                string[] splitename = strSplit[i].Split(new char[] { splitString });
                                                text[i] = splitename.Length > 1 ? splitename[1] : strSplit[i];
                                            }
                                            strReaderNo = text[readerNo - 1];
                                            strCardNo = text[cardNo - 1];
                                            // Date and time are converted before the transaction
                                            // identifier is checked below, so a line that will be
                                            // rejected can still throw on a bad date.
                                            if (drDelimiter["Delimiter_DateTimeBit"] != System.DBNull.Value)
                                            {
                                                if (Convert.ToString(drDelimiter["Delimiter_DateTimeBit"]) == "True")
                                                {
                                                    if (dateTimeInterval != 0 && drDelimiter["DateTimeFormat"] != System.DBNull.Value)
                                                    {
                                                        strDateTime = text[dateTimeInterval - 1];
                                                        strClockingDate = DateConvertion(Convert.ToString(drDelimiter["DateTimeFormat"]), strDateTime);
                                                        strClockingTime = TimeConvertion(Convert.ToString(drDelimiter["DateTimeFormat"]), strDateTime);
                                                    }
                                                }
                                                else if (Convert.ToString(drDelimiter["Delimiter_DateTimeBit"]) == "False")
                                                {
                                                    // Separate date and time are read only when both
                                                    // column numbers and both formats are set; otherwise
                                                    // the date and time stay as they were.
                                                    if (dateinterval != 0 && timeinterval != 0 && drDelimiter["DateFormat"] != System.DBNull.Value && drDelimiter["TimeFormat"] != System.DBNull.Value)
                                                    {
                                                        strDate = text[dateinterval - 1];
                                                        strClockingDate = DateConvertion(Convert.ToString(drDelimiter["DateFormat"]), strDate);
                                                        strTime = text[timeinterval - 1];
                                                        strClockingTime = TimeConvertion(Convert.ToString(drDelimiter["TimeFormat"]), strTime);
                                                    }
                                                }
                                            }
                                            strType = text[typeindex - 1];
                                            strTransactionIdentifier = text[transactionIdentifier - 1];
                                        }
                                        else
                                        {
                                            status = "N";
                                        }
                                    }
                                    else
                                    {
                                        status = "N";
                                    }
                                    // Same extraction as above, but from the unstripped columns,
                                    // so any enclosing characters stay in the values.
                                    if (status == "N")
                                    {
                                        strReaderNo = strSplit[readerNo - 1];
                                        strCardNo = strSplit[cardNo - 1];
                                        if (drDelimiter["Delimiter_DateTimeBit"] != System.DBNull.Value)
                                        {
                                            if (Convert.ToString(drDelimiter["Delimiter_DateTimeBit"]) == "True")
                                            {
                                                if (dateTimeInterval != 0 && drDelimiter["DateTimeFormat"] != System.DBNull.Value)
                                                {
                                                    strDateTime = strSplit[dateTimeInterval - 1];
                                                    strClockingDate = DateConvertion(Convert.ToString(drDelimiter["DateTimeFormat"]), strDateTime);
                                                    strClockingTime = TimeConvertion(Convert.ToString(drDelimiter["DateTimeFormat"]), strDateTime);
                                                }
                                            }
                                            else if (Convert.ToString(drDelimiter["Delimiter_DateTimeBit"]) == "False")
                                            {
                                                if (dateinterval != 0 && timeinterval != 0 && drDelimiter["DateFormat"] != System.DBNull.Value && drDelimiter["TimeFormat"] != System.DBNull.Value)
                                                {
                                                    strDate = strSplit[dateinterval - 1];
                                                    strClockingDate = DateConvertion(Convert.ToString(drDelimiter["DateFormat"]), strDate);
                                                    strTime = strSplit[timeinterval - 1];
                                                    strClockingTime = TimeConvertion(Convert.ToString(drDelimiter["TimeFormat"]), strTime);
                                                }
                                            }
                                        }

                                        strType = strSplit[typeindex - 1];
                                        strTransactionIdentifier = strSplit[transactionIdentifier - 1];
                                    }
                                    // Unlike in the fixed-length branch, this filter runs after
                                    // all fields are extracted. The identifier is compared
                                    // exactly, with no trimming.
                                    if (drDelimiter["TransactionIdentifierBit"] != System.DBNull.Value)
                                    {
                                        if (Convert.ToString(drDelimiter["TransactionIdentifierBit"]) == "True")
                                        {
                                            if (drDelimiter["TransactionIdentifierValue"] != System.DBNull.Value)
                                            {
                                                if (Convert.ToString(drDelimiter["TransactionIdentifierValue"]) != string.Empty)
                                                {
                                                    if (strTransactionIdentifier == Convert.ToString(drDelimiter["TransactionIdentifierValue"]))
                                                    {
                                                        validation = 1;
                                                    }

                                                }
                                            }
                                        }
                                        else if (Convert.ToString(drDelimiter["TransactionIdentifierBit"]) == "False")
                                        {
                                            validation = 1;
                                        }
                                    }
                                }
                            }
                        }
                        // Accepted lines of either layout are passed to InsertRawDataDetails as
                        // extracted. A file type other than the two known names never sets
                        // validation, so its lines are read but not inserted.
                        if (validation == 1)
                        {
                            InsertRawDataDetails(strCardNo, strReaderNo, strClockingDate, strClockingTime, strType);
                        }
                    }
                    // The reader is closed before File.Move, since an open StreamReader keeps the
                    // file in use.
                    readFile.Close();
                    if (inBackupType == "MF" || inBackupType == "SF")
                    {
                        if (strBackupDirPath != string.Empty)
                        {
                            // The backup name is the original file name, then the current time as
                            // ddMMyyyyhhmmss, then .txt. A file named a.txt becomes a.txt followed
                            // by fourteen digits and .txt; hh is the 12-hour hour.
                            File.Move(gstrDataOutFile, Path.Combine(strBackupDirPath, Path.GetFileName(Files.FullName) + DateTime.Now.ToString("ddMMyyyyhhmmss") + ".txt"));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in this file is logged, the reader is closed, and the exception
                    // is rethrown. That abandons the remaining files and ends the whole walk, and
                    // the failing file is not moved.
                    WriteErrorToEventLog("collectRawData", "Collect Data - TextFile : " + ex.ToString());
                    if (readFile != null) readFile.Close();
                    throw ex;
                }
            }

        }

        /// <summary>
        /// Progress callback taking a total and a done count. It ignores both and always returns 0.
        /// </summary>
        public static int BeCalled(uint nTotal, uint nDone)
        {
            return 0;
        }
        /// <summary>
        /// Builds the descriptor text for the native library from the device id, IP address and
        /// password, each in quotes. The port comes from the Hanvon_Dev_Port application setting
        /// and is inserted before the closing parenthesis. That turns a descriptor ending in
        /// password = "p") into one ending in password = "p" port_number = "N").
        /// </summary>
        private string GetDeviceInfo(string strIPAddress, string strDevID, string strDevPwd, string strPort)
        {
            string retVal;
            retVal = @"DeviceInfo( " + // begin device info
         @"dev_id = """ + strDevID + @""" " + // device's ID, used to identify device
         @"dev_type = ""HW_HDCP"" " + // device type
         @"comm_type = ""ip"" " + // comm type
         @"ip_address =""" + strIPAddress + @""" " + // device ip address
         @"password = """ + strDevPwd + @""")"; // access password
                                              // end device info
                                              // To Get Port Number
            int portNo = -1;

            // A missing or non-numeric setting fails TryParse, and no port is added.
            if (!int.TryParse(ConfigurationManager.AppSettings["Hanvon_Dev_Port"], out portNo))
                portNo = -1;
            // A configured value of -1 is treated the same as a missing one.
            if (portNo != -1)
            {
                retVal = retVal.Insert(retVal.Length - 1, @" port_number = """ + portNo + @"""");
            }
            return retVal;
        }

        /// <summary>
        /// String overload of the native call. The send text is encoded with Encoding.Default,
        /// copied into a global-memory block and passed with its byte count. The descriptor's
        /// character length is passed instead of nDevInfoLen. Returns the native result, or -1 if
        /// allocation or locking fails.
        /// </summary>
        public static int HwDev_Execute(string pDevInfoBuf, int nDevInfoLen, string pSendBuf, int nSendLen, ref string pRecvBuf, ref uint pRecvLen, CallBack pFuncTotalDone)
        {
            int result = 0;
            IntPtr punSIn = IntPtr.Zero;
            IntPtr punRecv = IntPtr.Zero;
            byte[] buffer = null;
            try
            {
                buffer = System.Text.Encoding.Default.GetBytes(pSendBuf);

                int nLenIn = buffer.Length;
                // Flags 0 requests fixed memory. For a fixed block, GlobalLock returns the same
                // address as the handle, so overwriting punSIn with it still leaves a value the
                // finally block can unlock and free.
                punSIn = GlobalAlloc(0, nLenIn);
                // The early returns still run the finally block.
                if (punSIn == IntPtr.Zero)
                    return -1;

                punSIn = GlobalLock(punSIn);
                if (punSIn == IntPtr.Zero)
                    return -1;
                Marshal.Copy(buffer, 0, punSIn, nLenIn); // Copy to Unmanaged Memory




                result = HwDev_Execute(pDevInfoBuf, pDevInfoBuf.Length, punSIn, nLenIn, ref punRecv, ref pRecvLen, pFuncTotalDone);


                // PtrToStringAnsi reads up to the first zero byte, not pRecvLen bytes. The reply
                // is copied out before HwDev_Finish releases the native buffer.
                pRecvBuf = Marshal.PtrToStringAnsi(punRecv);
                HwDev_Finish(ref punRecv);


            }
            catch (Exception e)
            {
                result = -1;
                // Any exception is rethrown as OperationCanceledException carrying only the
                // original message; the finally block still frees the send buffer.
                throw new OperationCanceledException(e.Message);

            }
            finally
            {
                // Runs on every exit from the try block, so the send buffer is released once per
                // call.
                GlobalUnlock(punSIn);
                GlobalFree(punSIn);
                buffer = null;
            }
            return result;
        }
    }
}
