/*
 * Pulls raw clock punches into the time-and-attendance database and turns each row returned by the
 * non-processed raw data procedure into clock-detail records. Main sets the thread culture, caches
 * the shift and shift-setting tables, and runs a collector for each terminal data type. It then
 * calls getIrisDeviceLogs, ClockDetails and ManualTimeEntry in that order. For each punch,
 * ClockDetails checks the terminal and punch type, finds a shift with GetShiftId, fixes the
 * working day with GetClockDate, inserts or voids the punch, and writes a status flag back onto
 * the raw row. GetShiftId, GetClockDate and the GetLevelId/GetCompanyId pair share instance fields
 * such as gstrCompanyId, gintCompanyId and the shift window times, so each call overwrites what
 * the previous call left there.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CMITech.UMXClient;
using System.Data;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using ResultCollection_Console;

namespace TimecheckCollectRawConsole
{
    partial class Program
    {
        /// <summary>
        /// The Culture app setting must name a valid culture. This field is built while new
        /// Program() runs in Main, before Main's try block, so a bad setting is not logged by
        /// Main's handler. Every date and time string in this class is parsed with this culture.
        /// </summary>
        CultureInfo Culture = new CultureInfo(ConfigurationManager.AppSettings["Culture"]);
        /// <summary>
        /// Shift details, loaded once in Main by stored procedure and kept for the whole run.
        /// </summary>
        DataTable gdtShift = new DataTable();
        /// <summary>
        /// Shift settings, loaded once in Main. GetClockDate filters them by company id and falls
        /// back to rows with CompanyId -1.
        /// </summary>
        DataTable gdtShiftSettings = new DataTable();
        /// <summary>
        /// Holds the level id most recently fetched by GetLevelId, or "0" when none was found.
        /// GetCompanyId(string, string) reads it right after calling GetLevelId, so that pairing
        /// must stay in order.
        /// </summary>
        string gstrCompanyId = string.Empty;
        string gstrDataOutFile = string.Empty;

        /// <summary>
        /// The shift-setting table must be loaded before ClockDetails runs, because GetClockDate
        /// filters it for every punch.
        /// </summary>
        static void Main(string[] args)
        {
            Program objProgram = new Program();
            try
            {
                // Making the configured culture the thread culture means ToShortDateString and
                // ToLongTimeString produce text in the same format that DateTime.Parse(...,
                // Culture) reads back later.
                Thread.CurrentThread.CurrentCulture = objProgram.Culture;
                objProgram.gdtShift = objProgram.objDatafunction.GettingDatasetWithoutParameter("Proc_TA_GetShiftDetailsForService");
                objProgram.gdtShiftSettings = objProgram.objDatafunction.GettingDatasetWithoutParameter("Proc_TA_GetShiftSettingsForService");

                // Each terminal data type picks a collector by its FileType value. Rows whose
                // FileType is not one of the three handled values are skipped.
                DataTable objTerminalDataTypes = objProgram.objDatafunction.ExecuteQuery("select TerminalDataType_Id, FileType, BrandName from TA_Tbl_TerminalDataType", "TA_Tbl_TerminalDataType");
                foreach (DataRow dr in objTerminalDataTypes.Rows)
                {
                    string strFileType = Convert.ToString(dr["FileType"]);
                    // This try wraps each data type separately, so one failing collector does not
                    // stop the ones after it.
                    try
                    {
                        if (strFileType == "Fixed Length" || strFileType == "Delimiter")
                            objProgram.CollectTextFileRawData(Convert.ToInt32(dr["TerminalDataType_Id"]), strFileType, Convert.ToString(dr["BrandName"]));
                        else if (strFileType == "MDB")
                            objProgram.CollectMDBRawData(Convert.ToInt32(dr["TerminalDataType_Id"]), strFileType, Convert.ToString(dr["BrandName"]));
                    }
                    catch (Exception)
                    {
                        // the collection has written its error to the event log; the run goes on
                    }
                }

                // These three steps run in a fixed order after file collection. An exception from
                // any of them skips the steps after it and goes to the catch below.
                objProgram.getIrisDeviceLogs(0);
                objProgram.ClockDetails();
                objProgram.ManualTimeEntry();
            }
            catch (Exception ex)
            {
                objProgram.WriteErrorToEventLog("CollectRawData", "Main ; Error : " + ex.ToString());
            }
        }

        #region Function to Insert Data into Database
        /// <summary>
        /// This function gets Raw data from Clockdetail table and insert into
        /// ClockDetail table of Timecheck database.
        /// This function contains various conditions to check before
        /// data get inserted to that table.
        /// </summary>
        public void ClockDetails()
        {
            DataTable objResult;
            bool bolDuplicateEntryExists = false, bolResult = false;
            string strClockDate = string.Empty, strPunchType = string.Empty;
            int intFlag = 1;
            string strQuery = string.Empty;
            DataTable objDataTable = new DataTable();
            int intFlagValue = 0;

            try
            {
                // Raw punches are fetched with a CALL statement, and the table name only labels
                // the result. A failure here is logged by the outer catch, and then no rows are
                // processed.
                objResult = objDatafunction.ExecuteQuery("CALL Proc_TA_GettingNonProcessedRawDataRecords()", "TA_Tbl_Clk_RawData");

                foreach (DataRow dr in objResult.Rows)
                {
                    // Each punch has its own try. A failing punch is logged and recorded against
                    // its Clk_Id while the loop goes on with the next row.
                    try
                    {
                        // A row with DBNull in any of the five columns is passed over with no flag
                        // update and no error record.
                        if ((dr["Clk_CardId"] != DBNull.Value) && (dr["Clk_DeviceId"] != DBNull.Value) && (dr["Clk_Date"] != DBNull.Value) && (dr["Clk_Time"] != DBNull.Value) && (dr["Clk_Type"] != DBNull.Value))
                        {
                            // All five values must be non-empty text. When any of them is empty,
                            // only an empty card id produces an error record.
                            if (Convert.ToString(dr["Clk_CardId"]) != string.Empty && Convert.ToString(dr["Clk_DeviceId"]) != string.Empty && Convert.ToString(dr["Clk_Date"]) != string.Empty && Convert.ToString(dr["Clk_Time"]) != string.Empty && Convert.ToString(dr["Clk_Type"]) != string.Empty)
                            {
                                // to check terminal and punch type are defined
                                strClk_Status = "A";
                                // A Status of 0 means the terminal and punch type are both known;
                                // other values are mapped to raw flags 2 or 4 further down. An
                                // empty result, which is also what a failed lookup returns, leaves
                                // the row without any flag update.
                                objDataTable = ToCheckTerminalAndPunchTypesExists(Convert.ToString(dr["Clk_DeviceId"]), Convert.ToString(dr["Clk_Type"]));
                                if (objDataTable.Rows.Count > 0)
                                {
                                    intFlag = Convert.ToInt16(objDataTable.Rows[0]["Status"]);
                                    strPunchType = Convert.ToString(objDataTable.Rows[0]["PunchType"]);

                                    if (intFlag == 0)
                                    {
                                        // GetShiftId receives the card, the raw date and the raw
                                        // time. Its result decides between the retry loop below,
                                        // "no shift" (0) and a real shift id.
                                        gintShiftId = GetShiftId(Convert.ToString(dr["Clk_CardId"]), Convert.ToString(dr["Clk_Date"]), Convert.ToString(dr["Clk_Time"]));
                                        // this loop breaks when none of the shifts ae defined or when a valid shift is found
                                        strClockDate = Convert.ToString(dr["Clk_Date"]);
                                        TimeSpan tsNextDayTotal;

                                        // While the result is -1, only the date steps back one day
                                        // and the punch time stays the same. For example, a punch
                                        // on the 3rd is retried for the 2nd, then the 1st, until
                                        // another value comes back. Later steps still use the
                                        // original Clk_Date, not strClockDate.
                                        while (gintShiftId == -1)
                                        {
                                            // A TimeSpan of minus one day, added to step the date
                                            // back.
                                            tsNextDayTotal = new TimeSpan(-1, 0, 0, 0);

                                            DateTime dtLastDate = DateTime.Parse(strClockDate, Culture);
                                            dtLastDate = dtLastDate.Add(tsNextDayTotal);
                                            // ToShortDateString follows the thread culture that
                                            // Main set to Culture, so the next DateTime.Parse in
                                            // the loop reads this string back correctly.
                                            strClockDate = dtLastDate.ToShortDateString();

                                            gintShiftId = GetShiftId(Convert.ToString(dr["Clk_CardId"]), strClockDate, Convert.ToString(dr["Clk_Time"]));
                                        }

                                        // A shift id of 0 means no shift applies, and such rows
                                        // get raw flag 3 in the else branch below.
                                        if (gintShiftId != 0)
                                        {
                                            // to get the exact clock date
                                            gstrClockDate = GetClockDate(Convert.ToString(dr["Clk_CardId"]), Convert.ToString(dr["Clk_Date"]), DateTime.Parse(Convert.ToString(dr["Clk_Time"]), Culture).ToLongTimeString());

                                            //Getting company Id
                                            GetLevelId(Convert.ToString(dr["Clk_CardId"]), DateTime.Parse(Convert.ToString(dr["Clk_Date"]), Culture).ToShortDateString());

                                            bool bolShiftType;
                                            // The shift type chooses the insertion path. False
                                            // uses the punch type from the terminal lookup; true
                                            // uses the device's In/Out mapping and the void-punch
                                            // checks.
                                            bolShiftType = GetShiftType(gintShiftId);

                                            if (!bolShiftType)
                                            {
                                                bolDuplicateEntryExists = false;
                                                // if the shift is odd shift insert punches irrespective of [TA_VoidPunches] table
                                                // it just insert punches based on the punchtype
                                                if (strPunchType != "")
                                                {
                                                    // The remarks id is kept in a field for the insert
                                                    // below and is cleared after the row.
                                                    strPunchTypeRemarksId = GettingPunchTypeRemarks(Convert.ToString(dr["Clk_Type"]), strPunchType);

                                                    // This marker stays at 1 until the per-row reset
                                                    // further down.
                                                    RecordFromClockdetails = 1;
                                                    // ReplaceAndInsert returns true for a duplicate, and
                                                    // UpdateClockDate runs only when it returns false.
                                                    // Clk_Id ties the inserted record to its raw row.
                                                    bolDuplicateEntryExists = ReplaceAndInsert(Convert.ToString(dr["Clk_CardId"]), Convert.ToString(dr["Clk_DeviceId"]), DateTime.Parse(Convert.ToString(dr["Clk_Date"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["Clk_Time"]), Culture).ToLongTimeString(), Convert.ToString(dr["Clk_Type"]), string.Empty, string.Empty, strClk_Status, Convert.ToInt64(dr["Clk_Id"]));

                                                    // Break punches are also passed to MappingPunches,
                                                    // together with the resolved working day.
                                                    if (strPunchType == "Break In" || strPunchType == "Break Out")
                                                    {
                                                        MappingPunches(Convert.ToString(dr["Clk_CardId"])
                                                                            , Convert.ToString(dr["Clk_DeviceId"])
                                                                            , DateTime.Parse(Convert.ToString(dr["Clk_Date"]), Culture).ToShortDateString()
                                                                            , DateTime.Parse(Convert.ToString(dr["Clk_Time"]), Culture).ToLongTimeString()
                                                                            , strPunchType
                                                                            , gstrClockDate);
                                                    }

                                                    // A duplicate skips the clock date update for this
                                                    // punch.
                                                    if (!bolDuplicateEntryExists)
                                                    {
                                                        UpdateClockDate(Convert.ToString(dr["Clk_CardId"]), Convert.ToString(dr["Clk_DeviceId"]), DateTime.Parse(Convert.ToString(dr["Clk_Date"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["Clk_Time"]), Culture).ToLongTimeString(), Convert.ToString(dr["Clk_Type"]), bolShiftType, strClk_Status, "", "", "");
                                                    }

                                                }
                                            }
                                            else
                                            {
                                                // to make all the puches as "1" for ODD shifts, because IN-->IN and OUT-->OUT will come for ODD shifts
                                                // so it is required to identify IN-->OUT
                                                strPunchType = "1";

                                                //checking the user has already punches 'In' and 'Out' at same time.                            
                                                bool bolIgnoreDuplicateechk = bolShiftType;
                                                // A true result means the punch is treated as an
                                                // ignorable duplicate. It then skips insertion and
                                                // can only become a void punch.
                                                bolResult = CheckIgnoreDuplicate(bolIgnoreDuplicateechk, Convert.ToString(dr["Clk_CardId"]), DateTime.Parse(Convert.ToString(dr["Clk_Date"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["Clk_Time"]), Culture).ToLongTimeString(), gstrClockDate, "IO");

                                                // this is to check whether we are inserting the punch only to void punches table
                                                // later this flag will be set to "false" and insert into clockdetails and void punches table
                                                bool bCheckExactDuplicateRecordExists = false;

                                                DataTable dtCheckExactDuplicateRecordExists = new DataTable();
                                                // A count above 0 means the same card, date and time
                                                // is already stored. That blocks the void-punch
                                                // insert further down.
                                                dtCheckExactDuplicateRecordExists = CheckExactDuplicateRecordExists(Convert.ToString(dr["Clk_CardId"]), DateTime.Parse(Convert.ToString(dr["Clk_Date"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["Clk_Time"]), Culture).ToLongTimeString());

                                                if (dtCheckExactDuplicateRecordExists.Rows.Count > 0)
                                                {
                                                    if (Convert.ToInt32(dtCheckExactDuplicateRecordExists.Rows[0]["Count"]) > 0)
                                                    {
                                                        bCheckExactDuplicateRecordExists = true;
                                                    }
                                                }

                                                if (!bolResult)
                                                {
                                                    #region PunchTypeCheck_Free_Scan_And_In_Out

                                                    DataTable objDataTablePunchType = new DataTable();
                                                    // The "C" lookup returns how many mappings the
                                                    // device has. More than one leads to FreeScan,
                                                    // exactly one uses the device's fixed direction, and
                                                    // zero inserts nothing on this path.
                                                    objDataTablePunchType = CheckingDeviceMappingInEntrance(Convert.ToString(dr["Clk_DeviceId"]), "C");

                                                    if (objDataTablePunchType.Rows.Count > 0)
                                                    {
                                                        #region "Free Scan"

                                                        // More than one mapping means the device is not tied
                                                        // to a single direction.
                                                        if (Convert.ToInt32(objDataTablePunchType.Rows[0]["count"]) > 1)
                                                        {
                                                            FreeScan(Convert.ToString(dr["Clk_CardId"]), Convert.ToString(dr["Clk_DeviceId"]), DateTime.Parse(Convert.ToString(dr["Clk_Date"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["Clk_Time"]), Culture).ToLongTimeString(), "", "", strClk_Status);
                                                        }

                                                        #endregion

                                                        #region "Terminal Mapping with IN-OUT"

                                                        if (Convert.ToInt32(objDataTablePunchType.Rows[0]["count"]) == 1)
                                                        {
                                                            bolDuplicateEntryExists = false;
                                                            DataTable objDataTableInOut = new DataTable();
                                                            // The "T" lookup gives the device's direction. "IN"
                                                            // in any letter case becomes I, and every other
                                                            // value becomes O. With no row returned, strType
                                                            // stays empty.
                                                            objDataTableInOut = CheckingDeviceMappingInEntrance(Convert.ToString(dr["Clk_DeviceId"]), "T");

                                                            string strType = string.Empty;
                                                            if (objDataTableInOut.Rows.Count > 0)
                                                            {
                                                                strType = Convert.ToString(objDataTableInOut.Rows[0]["Type"]);
                                                                strType = strType.ToUpper() == "IN" ? "I" : "O";
                                                            }

                                                            // The punch is stored with the device's mapped
                                                            // direction instead of the raw Clk_Type.
                                                            bolDuplicateEntryExists = ReplaceAndInsert(Convert.ToString(dr["Clk_CardId"]), Convert.ToString(dr["Clk_DeviceId"]), DateTime.Parse(Convert.ToString(dr["Clk_Date"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["Clk_Time"]), Culture).ToLongTimeString(), strType, string.Empty, string.Empty, strClk_Status, Convert.ToInt64(dr["Clk_Id"]));

                                                            if (!bolDuplicateEntryExists)
                                                            {
                                                                UpdateClockDate(Convert.ToString(dr["Clk_CardId"]), Convert.ToString(dr["Clk_DeviceId"]), DateTime.Parse(Convert.ToString(dr["Clk_Date"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["Clk_Time"]), Culture).ToLongTimeString(), Convert.ToString(dr["Clk_Type"]), bolShiftType, strClk_Status, "", "", "");
                                                            }
                                                        }

                                                        #endregion
                                                    }
                                                    #endregion
                                                }
                                                else
                                                {
                                                    // A void punch is written only when no exact
                                                    // duplicate already exists.
                                                    if (!bCheckExactDuplicateRecordExists)
                                                    {
                                                        #region Void Punches

                                                        DataTable objDataTablePunchTypeForVoidPunch = new DataTable();
                                                        objDataTablePunchTypeForVoidPunch = CheckingDeviceMappingInEntrance(Convert.ToString(dr["Clk_DeviceId"]), "T");

                                                        if (objDataTablePunchTypeForVoidPunch.Rows.Count > 0)
                                                        {
                                                            // This comparison is case-sensitive, unlike the
                                                            // ToUpper check above. A Type of "In" or "Out"
                                                            // written any other way creates no void punch.
                                                            if (Convert.ToString(objDataTablePunchTypeForVoidPunch.Rows[0]["Type"]) == "In")
                                                            {
                                                                InsertVoidPunches(Convert.ToString(dr["Clk_CardId"]), Convert.ToString(dr["Clk_DeviceId"]), DateTime.Parse(Convert.ToString(dr["Clk_Date"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["Clk_Time"]), Culture).ToLongTimeString(), "", "", strClk_Status, "I");
                                                            }

                                                            if (Convert.ToString(objDataTablePunchTypeForVoidPunch.Rows[0]["Type"]) == "Out")
                                                            {
                                                                InsertVoidPunches(Convert.ToString(dr["Clk_CardId"]), Convert.ToString(dr["Clk_DeviceId"]), DateTime.Parse(Convert.ToString(dr["Clk_Date"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["Clk_Time"]), Culture).ToLongTimeString(), "", "", strClk_Status, "O");
                                                            }
                                                        }

                                                        #endregion
                                                    }
                                                }

                                                // This runs for every punch that reaches this
                                                // branch, whichever path above was taken, including
                                                // the void path and the zero-mapping case.
                                                UpdateClockDate(Convert.ToString(dr["Clk_CardId"]), Convert.ToString(dr["Clk_DeviceId"]), DateTime.Parse(Convert.ToString(dr["Clk_Date"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["Clk_Time"]), Culture).ToLongTimeString(), Convert.ToString(dr["Clk_Type"]), bolShiftType, strClk_Status, "", "", "");
                                            }

                                            // strPunchType can only be empty on the non-odd path,
                                            // when the terminal lookup gave no punch type. The
                                            // other branch sets it to "1", so those rows always
                                            // reach the shift check.
                                            if (strPunchType != "")
                                            {
                                                string strQry = "";
                                                DataTable dtableResult = new DataTable();

                                                // gintShiftId is an int, so the concatenation always
                                                // produces a plain numeric argument.
                                                strQry = "CALL Proc_TA_GetShiftUsingID(" + gintShiftId + ")";
                                                dtableResult = objDatafunction.ExecuteQuery(strQry, "Shift_Name");

                                                // A first column of "True" sets flag 0 with a third
                                                // argument of 1; any other value sets flag 3. When
                                                // the procedure returns no rows, the raw row's flag
                                                // is not updated.
                                                if (dtableResult.Rows.Count > 0)
                                                    if (Convert.ToString(dtableResult.Rows[0][0]) == "True")
                                                        UpdateRawDataFlag(Convert.ToInt64(dr["Clk_Id"]), 0, 1, 1, "C");
                                                    else
                                                        UpdateRawDataFlag(Convert.ToInt64(dr["Clk_Id"]), 3, 1, 0, "C");
                                            }
                                            else
                                                UpdateRawDataFlag(Convert.ToInt64(dr["Clk_Id"]), 4, 1, 0, "C");
                                        }
                                        else
                                        {
                                            // if shift is not defined
                                            UpdateRawDataFlag(Convert.ToInt64(dr["Clk_Id"]), 3, 1, 0, "C");
                                        }
                                    }
                                    else
                                    {
                                        //if no terminal or punch type defined
                                        intFlagValue = intFlag == 1 ? 2 : 4;
                                        // Status 1 becomes flag 2, and any other non-zero status
                                        // becomes flag 4. For example, a Status of 3 gives flag 4.
                                        UpdateRawDataFlag(Convert.ToInt64(dr["Clk_Id"]), intFlagValue, 1, 0, "C");
                                    }
                                }

                                // These fields are cleared after every row that passed the empty
                                // checks, so the next punch does not inherit the marker or the
                                // remarks ids. A row that throws skips this reset.
                                RecordFromClockdetails = 0;
                                strPunchTypeRemarksId = string.Empty;
                                strOldPunchTypeRemarksId = string.Empty;
                            }
                            else
                            {
                                // Only an empty card id is written to the database. Empty device,
                                // date, time or type values leave the raw row untouched.
                                if (Convert.ToString(dr["Clk_CardId"]) == string.Empty)
                                {
                                    //writing error to DataBase
                                    WriteErrorDetailsToDB(Convert.ToString(dr["Clk_Id"]), "Card Id is Empty", "C");
                                }
                            }
                        }

                    }
                    catch (Exception objex)
                    {
                        // Commas are stripped from the message kept in the database. The event log
                        // gets the full exception along with the punch values.
                        string strTempError = objex.Message.Replace(",", "");

                        WriteErrorToEventLog("CollectRawData", "ClockDetails() ; SwipeCardNo : " + dr["Clk_CardId"].ToString() + "; DeviceID : " + dr["Clk_DeviceId"].ToString() + "; Date : " + dr["Clk_Date"].ToString() + "; Time : " + dr["Clk_Time"].ToString() + "; Type : " + dr["Clk_Type"].ToString() + "; Error : " + objex.ToString());
                        WriteErrorDetailsToDB(Convert.ToString(dr["Clk_Id"]), strTempError, "C");
                    }
                }
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "function : ClockDetails() ; Error : " + ex.ToString());
            }
        }
        #endregion

        #region Device/terminal Mapping
        /// <summary>
        /// This function checks whether the device is defined 
        /// and the punch types which is coming from device id defined or not
        /// Returns datatable
        /// </summary>
        /// <param name="inClk_DeviceId"></param>
        /// <param name="inClk_Type"></param>
        /// <returns></returns>
        public DataTable ToCheckTerminalAndPunchTypesExists(string inClk_DeviceId, string inClk_Type)
        {
            // An empty table is returned when the procedure fails. The error is logged and not
            // rethrown, so the caller sees zero rows.
            DataTable objResult = new DataTable();

            try
            {

                SqlParameter pmeter1 = new SqlParameter("@Terminal_ReaderID", inClk_DeviceId);
                SqlParameter pmeter2 = new SqlParameter("@inClk_Type", inClk_Type);
                SqlParameter[] param;
                param = new SqlParameter[2] { pmeter1, pmeter2 };

                // The caller reads the Status and PunchType columns from the first row of this
                // result.
                objResult = objDatafunction.GettingDatasetUsingParameter(param, "Proc_TA_CheckingTerminalStatus");
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "ToCheckTerminalAndPunchTypesExists()" + "\r\n" + ex.Message);
            }

            return objResult;
        }
        #endregion

        #region Shift Mapping
        /// <summary>
        ///  This function calling the procedure to check whether the swipecard is assigned to a shift or not
        /// if Shift is assigned then gintShiftId = Shift Id is returned
        /// else returns -1
        /// </summary>
        /// <param name="inClk_EmpId"></param>
        /// <param name="inClk_Date"></param>
        /// <returns> gintShiftId</returns>
        public int GetShiftId(string inClk_EmpId, string inClk_Date, string Clk_time)
        {
            // The result stays 0, meaning no shift, when the scalar converts to 0.
            int intShiftId = 0;
            int intLevelId = 0;

            try
            {
                // GetLevelId also overwrites gstrCompanyId. The level id, not a company id
                // resolved from it, is what is sent as @CompanyId; a missing level gives "0",
                // which converts to 0.
                intLevelId = Convert.ToInt32(GetLevelId(inClk_EmpId, inClk_Date));
                SqlParameter pmeter1 = new SqlParameter("@Clk_EmpId", inClk_EmpId);
                SqlParameter pmeter2 = new SqlParameter("@date", inClk_Date);
                SqlParameter pmeter3 = new SqlParameter("@CompanyId", intLevelId);
                SqlParameter pmeter4 = new SqlParameter("@Clk_time", Clk_time);
                SqlParameter[] param;
                param = new SqlParameter[4] { pmeter1, pmeter2, pmeter3, pmeter4 };

                // Convert.ToInt16 throws on non-numeric text or on values outside -32768 to 32767.
                // The caller treats -1 as "retry the previous day" and 0 as "no shift".
                intShiftId = Convert.ToInt16(objDatafunction.GettingScalarValueUsingParameter(param, "Proc_TA_GetShiftIDForParticularDate"));
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "GetShiftId ; SwipeCardNo : " + inClk_EmpId + "; Date : " + inClk_Date + "; Error : " + ex.ToString());
                // The exception is rethrown to the per-row catch in ClockDetails, which records it
                // against the raw row.
                throw (ex);
            }

            return intShiftId;
        }
        #endregion

        #region Get LevelId function
        /// <summary>
        /// This function gets the LevelId based on the Clockdate and CardId
        /// Returns LevelId
        /// </summary>
        /// <param name="inClk_EmpId"></param>
        /// <param name="inClk_Date"></param>
        /// <returns></returns>
        public string GetLevelId(string inClk_EmpId, string inClk_Date)
        {
            DataTable objResult = new DataTable();

            try
            {
                SqlParameter pmeter1 = new SqlParameter("@inClk_EmpId", inClk_EmpId);
                SqlParameter pmeter2 = new SqlParameter("@inClk_Date", inClk_Date);
                SqlParameter[] param;
                param = new SqlParameter[2] { pmeter1, pmeter2 };

                // Only the first column of the first row is used as the level id.
                objResult = objDatafunction.GettingDatasetUsingParameter(param, "Proc_Ta_GetLevelIdForService");

                if (objResult.Rows.Count > 0)
                {
                    gstrCompanyId = objResult.Rows[0][0].ToString();
                }
                else
                {
                    // "0" marks that no level was found. GetShiftId and GetCompanyId both parse
                    // this as 0.
                    gstrCompanyId = "0";
                }
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "GetLevelId; SwipeCardNo : " + inClk_EmpId + "; Date : " + inClk_Date + " ; Error : " + ex.Message);
                // Unlike GetCompanyId, this method rethrows after logging, so callers decide how a
                // failure ends.
                throw;
            }

            // The same value stays in gstrCompanyId for any code that reads the field afterwards.
            return gstrCompanyId;
        }
        #endregion

        #region Clockdate Function
        /// <summary>
        /// This function gets the exact clock date (shift day and nightshift day
        /// this function checks clock time as well as maxhoursbeforeshift
        /// </summary>
        /// <param name="SwipeCardNo"></param>
        /// <param name="inClk_Date"></param>
        /// <param name="inClk_Time"></param>
        /// <returns></returns>
        public string GetClockDate(string SwipeCardNo, string inClk_Date, string inClk_Time)
        {
            DataTable objResult;
            TimeSpan tsMaxHoursBeforeShift;
            tsMaxHoursBeforeShift = new TimeSpan();
            TimeSpan ts24HoursMaxHoursBeforeShift;
            ts24HoursMaxHoursBeforeShift = new TimeSpan();
            string strTodaysDateTime = string.Empty;
            string strTime = string.Empty;
            // Every shared weekly-off and shift-window field is cleared first, so nothing from the
            // previous punch leaks into this one.
            gstrWeeklyOffDate = string.Empty;
            gstrNextDayIsWeeklyOff = string.Empty;
            gintNextDayShiftId = 0;
            gintWeeklyOffShiftCount = 0;
            gstrPreviousShiftStartTime = string.Empty;
            gstrPreviousShiftEndTime = string.Empty;
            gdtmPreviousShiftStartTime = new DateTime();
            gdtmPreviousShiftEndTime = new DateTime();
            gstrCurrentShiftStartTime = string.Empty;
            gstrCurrentShiftEndTime = string.Empty;
            gdtmCurrentShiftStartTime = new DateTime();
            gdtmCurrentShiftEndTime = new DateTime();
            gstrNextShiftStartTime = string.Empty;
            gstrNextShiftEndTime = string.Empty;
            gdtmNextShiftStartTime = new DateTime();
            gdtmNextShiftEndTime = new DateTime();

            // The date is normalised to the thread culture's short format and joined with the
            // time. The result is parsed into dttm, the exact punch moment compared against the
            // shift windows.
            strTodaysDateTime = DateTime.Parse(inClk_Date, Culture).ToShortDateString() + " " + inClk_Time;


            DateTime dttm;
            dttm = DateTime.Parse(strTodaysDateTime, Culture);
            // The default DateTime, year 1, marks a window that a lookup did not fill.
            DateTime dttmDefault = new DateTime();

            int intResult = 0;
            SqlParameter pmeter;
            SqlParameter[] param;


            try
            {
                pmeter = new SqlParameter("@SwipeCardNo", SwipeCardNo);
                param = new SqlParameter[1] { pmeter };
                // The scalar is compared with "NO" below. Any other value, including a different
                // letter case, takes the auto-shift route.
                strIsAutoShiftEmployee = objDatafunction.GettingScalarValueUsingParameter(param, "Proc_Ta_GettingIsAutoShiftEmployee");
            }
            catch (Exception objexc)
            {
                WriteErrorToEventLog("CollectRawData", "function : GetClockDate strIsAutoShiftEmployee ; SwipeCardNo : " + SwipeCardNo + "; Date : " + inClk_Date + "; Time : " + inClk_Time + "; Error : " + objexc.ToString());
                throw;
            }

            try
            {
                /* TimeCheck - Time & Task Timing System - Begin */

                intResult = GetCompanyId(SwipeCardNo, inClk_Date);
                if (strIsAutoShiftEmployee == "NO")
                {
                    // The filter is set on the shared DefaultView of gdtShiftSettings and replaced
                    // on each call. ToTable copies only the matching rows.
                    gdtShiftSettings.DefaultView.RowFilter = "CompanyId = " + intResult;
                    objResult = gdtShiftSettings.DefaultView.ToTable();

                    // When the company has no settings, the CompanyId -1 rows are used. If those
                    // are missing too, both allowances stay zero and no window is widened.
                    if (objResult.Rows.Count == 0)
                    {
                        gdtShiftSettings.DefaultView.RowFilter = "CompanyId = -1";
                        objResult = gdtShiftSettings.DefaultView.ToTable();
                    }

                    if (objResult.Rows.Count > 0)
                    {
                        // The setting is read as a time of day, so "02:00" becomes a two-hour
                        // allowance before shift start.
                        tsMaxHoursBeforeShift = DateTime.Parse(System.Convert.ToString(objResult.Rows[0]["MaxHoursBeforeShift"]), Culture).TimeOfDay;

                        // This value goes into a field rather than a local, so it remains after
                        // this call returns.
                        tsMaxHoursNextDayIsWeeklyOff = DateTime.Parse(System.Convert.ToString(objResult.Rows[0]["WeeklyOffStartHours"]), Culture).TimeOfDay;

                        // An empty 24-hour setting leaves that allowance at zero.
                        if (System.Convert.ToString(objResult.Rows[0]["MaxHoursBeforeShift_24HrsShift"]) != string.Empty)
                        {
                            ts24HoursMaxHoursBeforeShift = DateTime.Parse(System.Convert.ToString(objResult.Rows[0]["MaxHoursBeforeShift_24HrsShift"]), Culture).TimeOfDay;
                        }
                        // When this setting is empty, the field is not assigned here and keeps
                        // whatever value an earlier call left.
                        if (System.Convert.ToString(objResult.Rows[0]["WeeklyOffStartHours_24HrsShift"]) != string.Empty)
                        {
                            // The text is split as hours:minutes, so "03:30" gives 3 hours 30
                            // minutes and anything after a second colon is ignored. A value with
                            // no colon throws, and the catch below logs and rethrows it.
                            tsWeeklyOffStartHours_24HrsShift = new TimeSpan(int.Parse(System.Convert.ToString(objResult.Rows[0]["WeeklyOffStartHours_24HrsShift"]).Split(':')[0]), int.Parse(System.Convert.ToString(objResult.Rows[0]["WeeklyOffStartHours_24HrsShift"]).Split(':')[1]), 0);
                        }
                    }


                    /* TimeCheck - Time & Task Timing System - End */



                    ValuesReset();

                    // ValuesReset runs before each of the three lookups, so the gstrWeeklyOffDate
                    // check after each lookup reflects only that day.
                    GetPreviousDateShiftStartTimeEndTime(SwipeCardNo, DateTime.Parse(inClk_Date, Culture).AddDays(-1).ToShortDateString(), inClk_Time);
                    // A found shift's start is moved earlier by the allowance unless the day is a
                    // weekly off, and 24-hour shifts use their own allowance. For example, a 22:00
                    // start with a two-hour allowance opens at 20:00.
                    if (gdtmPreviousShiftStartTime != dttmDefault)
                    {
                        if (gstrWeeklyOffDate == string.Empty)
                        {
                            if (IsPreviousShift_24Hours)
                            {
                                gdtmPreviousShiftStartTime = gdtmPreviousShiftStartTime.Subtract(ts24HoursMaxHoursBeforeShift);
                            }
                            else
                            {
                                gdtmPreviousShiftStartTime = gdtmPreviousShiftStartTime.Subtract(tsMaxHoursBeforeShift);
                            }
                        }
                    }


                    ValuesReset();

                    GetCurrentDateShiftStartTimeEndTime(SwipeCardNo, DateTime.Parse(inClk_Date, Culture).ToShortDateString(), inClk_Time);
                    // The current day's window is widened the same way, so a 09:00 shift with two
                    // hours allowed starts accepting punches at 07:00.
                    if (gdtmCurrentShiftStartTime != dttmDefault)
                    {
                        if (gstrWeeklyOffDate == string.Empty)
                        {
                            if (IsCurrentShift_24Hours)
                            {
                                gdtmCurrentShiftStartTime = gdtmCurrentShiftStartTime.Subtract(ts24HoursMaxHoursBeforeShift);
                            }
                            else
                            {
                                gdtmCurrentShiftStartTime = gdtmCurrentShiftStartTime.Subtract(tsMaxHoursBeforeShift);
                            }
                        }
                    }

                    ValuesReset();
                    GetNextDateShiftStartTimeEndTime(SwipeCardNo, DateTime.Parse(inClk_Date, Culture).AddDays(1).ToShortDateString(), inClk_Time);

                    // The next day's window is widened the same way when the lookup filled it.
                    if (gdtmNextShiftStartTime != dttmDefault)
                    {
                        if (gstrWeeklyOffDate == string.Empty)
                        {
                            if (IsNextShift_24Hours)
                            {
                                gdtmNextShiftStartTime = gdtmNextShiftStartTime.Subtract(ts24HoursMaxHoursBeforeShift);
                            }
                            else
                            {
                                gdtmNextShiftStartTime = gdtmNextShiftStartTime.Subtract(tsMaxHoursBeforeShift);
                            }
                        }
                    }
                    else
                    {
                        // When no next-day shift was found, the next window is assumed to be the
                        // current window one day later. For example, a widened current window of
                        // 07:00–18:00 gives 07:00–18:00 on the following day.
                        if (gdtmCurrentShiftStartTime != dttmDefault)
                        {
                            gdtmNextShiftStartTime = gdtmCurrentShiftStartTime.AddDays(1);
                            gdtmNextShiftEndTime = gdtmCurrentShiftEndTime.AddDays(1);
                        }
                    }

                    // Overlapping windows are trimmed so a moment belongs to only one of them. For
                    // example, a previous shift of 22:00–06:00 and a widened current start of
                    // 05:00 make the previous end 04:59:59.
                    if (gdtmCurrentShiftStartTime >= gdtmPreviousShiftStartTime && gdtmCurrentShiftStartTime <= gdtmPreviousShiftEndTime)
                    {
                        gdtmPreviousShiftEndTime = gdtmCurrentShiftStartTime.AddSeconds(-1);
                    }

                    // A next window that starts inside the current one is pushed to one second
                    // after the current end.
                    if (gdtmNextShiftStartTime >= gdtmCurrentShiftStartTime && gdtmNextShiftStartTime <= gdtmCurrentShiftEndTime)
                    {
                        gdtmNextShiftStartTime = gdtmCurrentShiftEndTime.AddSeconds(1);
                    }

                    // The current window is checked first, so it wins wherever windows still
                    // touch. For example, a punch at 07:30 inside a 07:00–17:00 window keeps
                    // Clk_Date. After that come the previous and next windows, then anything
                    // before the current start goes to the previous day, anything at or after the
                    // next start goes to the next day, and the rest keeps Clk_Date.
                    if (dttm >= gdtmCurrentShiftStartTime && dttm <= gdtmCurrentShiftEndTime)
                    {
                        gstrClockDate = DateTime.Parse(inClk_Date, Culture).ToShortDateString();
                    }
                    else if (dttm >= gdtmPreviousShiftStartTime && dttm <= gdtmPreviousShiftEndTime)
                    {
                        gstrClockDate = DateTime.Parse(inClk_Date, Culture).AddDays(-1).ToShortDateString();
                    }
                    else if (dttm >= gdtmNextShiftStartTime && dttm <= gdtmNextShiftEndTime)
                    {
                        gstrClockDate = DateTime.Parse(inClk_Date, Culture).AddDays(1).ToShortDateString();
                    }
                    else if (dttm < gdtmCurrentShiftStartTime)
                    {
                        gstrClockDate = DateTime.Parse(inClk_Date, Culture).AddDays(-1).ToShortDateString();
                    }
                    else if (dttm >= gdtmNextShiftStartTime)
                    {
                        gstrClockDate = DateTime.Parse(inClk_Date, Culture).AddDays(1).ToShortDateString();
                    }
                    else
                    {
                        gstrClockDate = DateTime.Parse(inClk_Date, Culture).ToShortDateString();
                    }
                }
                else
                {
                    // Auto-shift employees get their working day from a separate method, which is
                    // given the resolved company id.
                    gstrClockDate = GetClockDateForAutoShiftEmployee(SwipeCardNo, inClk_Date, inClk_Time, intResult);
                }


            }
            catch (Exception objexc)
            {
                WriteErrorToEventLog("CollectRawData", "function : GetClockDate ; SwipeCardNo : " + SwipeCardNo + "; Date : " + inClk_Date + "; Time : " + inClk_Time + "; Error : " + objexc.ToString());
                throw;
            }

            // The stored date is parsed back and reformatted, so the caller always gets the thread
            // culture's short date.
            return DateTime.Parse(gstrClockDate, Culture).ToShortDateString();
        }
        #endregion

        #region Get CompanyId based on LevelId
        /// <summary>
        /// This function gets CompanyId based on LevelId
        /// Returns companyId
        /// </summary>
        /// <param name="inClk_EmpId"></param>
        /// <param name="inClk_Date"></param>
        /// <returns></returns>
        public int GetCompanyId(string inClk_EmpId, string inClk_Date)
        {
            int intCompanyId = 0;
            try
            {
                // Only the side effect on gstrCompanyId is used here, and the next line reads it.
                GetLevelId(inClk_EmpId, inClk_Date);
                // int.Parse throws on a non-numeric level id. That is caught below and gives a
                // result of 0.
                intCompanyId = GetCompanyId(int.Parse(gstrCompanyId));
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown. The caller receives 0, and GetClockDate then
                // filters the settings by CompanyId 0 before falling back to -1.
                WriteErrorToEventLog("CollectRawData", "function : GetCompanyId ; SwipeCardNo : " + inClk_EmpId + "; Date : " + inClk_Date + "; Error : " + ex.ToString());
            }

            return (intCompanyId);
        }
        #endregion

        #region Get CompanyId using LevelId
        /// <summary>
        /// This function gets CompanyId based on the LevelId
        /// Returns CompanyId
        /// </summary>
        /// <param name="LevelId"></param>
        /// <returns></returns>
        public int GetCompanyId(int LevelId)
        {
            DataTable objResult = new DataTable();
            int intLevelId = 0;

            try
            {
                SqlParameter pmeter1 = new SqlParameter("@LevelId", LevelId);
                SqlParameter[] param;
                param = new SqlParameter[1] { pmeter1 };
                objResult = objDatafunction.GettingDatasetUsingParameter(param, "Proc_TA_GetCompanyDetails");

                if (objResult.Rows.Count > 0)
                {
                    // if its parent id is 0 then that id is company id
                    intLevelId = int.Parse(Convert.ToString(objResult.Rows[0]["ParentId"]));
                    // A ParentId of 0 marks the top of the level chain. For example, level 12 with
                    // parent 5, and level 5 with parent 0, sets gintCompanyId to 5.
                    if (intLevelId == 0)
                    {
                        gintCompanyId = int.Parse(Convert.ToString(objResult.Rows[0]["Id"]));
                    }
                    else
                    {
                        // The recursive call's return value is discarded; its answer reaches this
                        // frame through gintCompanyId.
                        GetCompanyId(intLevelId);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "GetCompanyId ; LevelId : " + LevelId + "; Error : " + ex.ToString());
            }

            // When the procedure returns no rows or throws, gintCompanyId is not assigned, and the
            // value from an earlier lookup is returned.
            return (gintCompanyId);
        }
        #endregion

        #region ValuesReset
        /// <summary>
        /// This Function resets all the values
        /// </summary>
        public void ValuesReset()
        {
            // Only the weekly-off and next-day fields are cleared here; the shift window times are
            // left alone. GetClockDate calls this before each day's lookup, so the
            // gstrWeeklyOffDate check that follows sees only that lookup's result.
            gstrNextDayIsWeeklyOff = string.Empty;
            gintWeeklyOffShiftCount = 0;
            gintNextDayShiftId = 0;
            gstrWeeklyOffDate = string.Empty;
        }


        #endregion
    }

}
