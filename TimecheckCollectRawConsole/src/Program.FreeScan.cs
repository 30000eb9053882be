/*
 * Places one clock punch for an employee into that employee's paired in/out clock records, mostly
 * through stored procedures run by objDatafunction; it also writes first-in/last-out results to
 * processed data and checks for duplicate punches. FreeScan calls MoveInOutDetails, which asks
 * three procedures whether the punch falls among existing records and, if so, calls
 * ReplaceInOutDetails to put it into a slot; otherwise FreeScan falls back to UpdateInOutDetails,
 * which fills an open slot or inserts a new in record through FreeScanInsertInDetails.
 * ReplaceInOutDetails calls itself so each displaced punch moves one slot forward until a
 * displaced slot held no complete punch or no next record is found. Shared fields carry much of
 * the state: gstrClockDate picks the clock day, strClk_Status, gstrPunchInterval and gstrCompanyId
 * are written as side effects, and Culture drives every date parse and format.
 */
using System;
using System.Data;

namespace TimecheckCollectRawConsole
{
    partial class Program
    {
        /// <summary>
        /// Copies the employee's first in (for type "I") or last out (for type "O") of the day
        /// gstrClockDate into processed data. It inserts a new processed row, rewrites the existing
        /// row's time, or sends a plain "U" refresh when the time is unchanged. Any other type
        /// value does nothing.
        /// </summary>
        public void WeeklyOffProcess(string inClk_EmpId, string inClk_Date, string inClk_Time, string inClk_Type, string clockAddress, string latitude, string longitude)
        {
            DataTable dtCompanySettings = new DataTable();
            DataTable dtEmps = new DataTable();
            DataTable dt = new DataTable();
            string strInDateTime = string.Empty, strEmployee_Code_Id = string.Empty, strOutDateTime = string.Empty, strActual = string.Empty;
            string strType = string.Empty;
            string strCompanySetValues = string.Empty;
            try
            {
                string strInTime = string.Empty;
                string strOutTime = string.Empty;
                // The "I" and "O" branches mirror each other, differing only in the lookup method,
                // the column names and the action codes ("I"/"UI" against "O"/"UO").
                if (inClk_Type == "I")
                {
                    strCompanySetValues = string.Empty;
                    strInDateTime = string.Empty;
                    strType = string.Empty;
                    // The day comes from the shared gstrClockDate, not from inClk_Date, so that
                    // field must already hold the clock day being processed. An empty result means
                    // no first in was found, and nothing is written.
                    strInDateTime = GetFirstIn(inClk_EmpId, gstrClockDate);
                    if (strInDateTime != string.Empty)
                    {
                        dt = CheckingDataAlreadyExistsInProcessedData(inClk_EmpId, gstrClockDate, "I");
                        // No processed row exists yet for this employee and day, so the first in
                        // is inserted with action "I" and the current shift gintShiftId.
                        if (dt.Rows.Count == 0)
                        {
                            // Times are turned into short time strings under Culture before being
                            // stored or compared. The later checks compare strings, so the stored
                            // InTime must have been written in this same format to be seen as
                            // equal.
                            InsertAndUpdateProcessedData(inClk_EmpId, gstrClockDate, gintShiftId, DateTime.Parse(strInDateTime, Culture).ToShortTimeString(), "Present", strClk_Status, "I", "00:00", 0, clockAddress);
                        }
                        else
                        {
                            strActual = string.Empty;
                            // If the stored InTime is null or empty, strInTime stays empty and can
                            // never equal the formatted time, so control falls into the "UI"
                            // rewrite below.
                            if (dt.Rows[0]["InTime"] != System.DBNull.Value && Convert.ToString(dt.Rows[0]["InTime"]) != string.Empty)
                            {
                                strInTime = Convert.ToString(dt.Rows[0]["InTime"]);
                                //If Update Intime equals to Existing InTime then it will skip.

                                if (strInTime != DateTime.Parse(strInDateTime, Culture).ToShortTimeString())
                                {
                                    // strClk_Status is a class field, so copying the existing
                                    // InNotation into it keeps the row's notation for the "UI"
                                    // call. The value also stays in the field for any later call
                                    // that reads it.
                                    if (Convert.ToString(dt.Rows[0]["InNotation"]) != string.Empty)
                                    {
                                        strClk_Status = Convert.ToString(dt.Rows[0]["InNotation"]);
                                    }
                                }
                            }
                            // A changed time rewrites the row with "UI", using the key and date
                            // read back from the processed row rather than the incoming arguments.
                            if (strInTime != DateTime.Parse(strInDateTime, Culture).ToShortTimeString())
                            {
                                InsertAndUpdateProcessedData(Convert.ToString(dt.Rows[0]["Employee_Code_Id"]), Convert.ToString(dt.Rows[0]["Date"]), gintShiftId, DateTime.Parse(strInDateTime, Culture).ToShortTimeString(), "Present", strClk_Status, "UI", "00:00", 0, clockAddress);
                            }
                            else if (strInTime == DateTime.Parse(strInDateTime, Culture).ToShortTimeString())
                            {
                                // An unchanged time sends action "U" with zero shift and empty
                                // time and status values, so only the employee, date and clock
                                // address identify what is refreshed.
                                InsertAndUpdateProcessedData(Convert.ToString(dt.Rows[0]["Employee_Code_Id"]), Convert.ToString(dt.Rows[0]["Date"]), 0, "", "", "", "U", "", 0, clockAddress);
                            }
                        }
                    }
                }
                else if (inClk_Type == "O")
                {
                    strCompanySetValues = string.Empty;
                    strActual = string.Empty;
                    strOutDateTime = string.Empty;
                    // Same pattern as the in branch: GetLastOut on gstrClockDate, and an empty
                    // result skips all writes.
                    strOutDateTime = GetLastOut(inClk_EmpId, gstrClockDate);
                    if (strOutDateTime != string.Empty)
                    {
                        dt = CheckingDataAlreadyExistsInProcessedData(inClk_EmpId, gstrClockDate, "O");
                        if (dt.Rows.Count == 0)
                        {
                            InsertAndUpdateProcessedData(inClk_EmpId, gstrClockDate, gintShiftId, DateTime.Parse(strOutDateTime, Culture).ToShortTimeString(), "Present", strClk_Status, "O", "00:00", 0, clockAddress);
                        }
                        else
                        {
                            // A null or empty OutTime leaves strOutTime empty, which forces the
                            // "UO" rewrite below.
                            if (dt.Rows[0]["OutTime"] != System.DBNull.Value && Convert.ToString(dt.Rows[0]["OutTime"]) != string.Empty)
                            {
                                strOutTime = Convert.ToString(dt.Rows[0]["OutTime"]);
                                //If Update OutTime equals to Existing OutTime then it will skip.

                                if (strOutTime != DateTime.Parse(strOutDateTime, Culture).ToShortTimeString())
                                {
                                    if (Convert.ToString(dt.Rows[0]["OutNotation"]) != string.Empty)
                                    {
                                        strClk_Status = Convert.ToString(dt.Rows[0]["OutNotation"]);
                                    }
                                }
                            }
                            if (strOutTime != DateTime.Parse(strOutDateTime, Culture).ToShortTimeString())
                            {
                                InsertAndUpdateProcessedData(Convert.ToString(dt.Rows[0]["Employee_Code_Id"]), Convert.ToString(dt.Rows[0]["Date"]), gintShiftId, DateTime.Parse(strOutDateTime, Culture).ToShortTimeString(), "Present", strClk_Status, "UO", "00:00", 0, clockAddress);
                            }
                            else if (strOutTime == DateTime.Parse(strOutDateTime, Culture).ToShortTimeString())
                            {
                                InsertAndUpdateProcessedData(Convert.ToString(dt.Rows[0]["Employee_Code_Id"]), Convert.ToString(dt.Rows[0]["Date"]), 0, "", "", "", "U", "", 0, clockAddress);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are written to the event log and not rethrown, so callers cannot tell
                // that the processed data was left unchanged. inClk_Date and inClk_Time are used
                // only in this message.
                WriteErrorToEventLog("CollectRawData", "WeeklyOffProcess(SwipeCardNo: " + inClk_EmpId + ";Date: " + inClk_Date + ";Time: " + inClk_Time + ";Type: " + inClk_Type + "); Error : " + ex.ToString());
            }
        }
        /// <summary>
        /// Returns true when the shift settings for the card's company enable IgnoreDuplicatePunch
        /// and the duplicate-check procedure reports a DuplicateCount above zero. Every other
        /// outcome returns false, including missing settings, the flag being off, or an empty
        /// result.
        /// </summary>
        public bool CheckIgnoreDuplicate(bool inShiftType, string inClk_CardId, string inClk_Date, string inClk_Time, string strClockDate, string inClk_Type)
        {
            bool bolDuplicate = false;
            try
            {
                DataTable dt = new DataTable();
                string strActualDate = string.Empty;
                int intCompanyId = 0;

                DataTable dtMain = new DataTable();
                intCompanyId = GetCompanyId(inClk_CardId, inClk_Date);
                // The filter is set on the shared DefaultView of gdtShiftSettings and left in
                // place after return, so later readers of that view see the last filter applied
                // here.
                gdtShiftSettings.DefaultView.RowFilter = "CompanyId = " + intCompanyId;
                dtMain = gdtShiftSettings.DefaultView.ToTable();
                if (dtMain.Rows.Count == 0)
                {
                    // Company-specific settings win. For example, if company 7 has no rows, the
                    // rows stored under CompanyId -1 are used as the default instead.
                    gdtShiftSettings.DefaultView.RowFilter = "CompanyId = -1";
                    dtMain = gdtShiftSettings.DefaultView.ToTable();
                }

                if (dtMain.Rows.Count > 0)
                {
                    // Only the first matching settings row is read. If IgnoreDuplicatePunch is
                    // false, no query runs and the method returns false.
                    if (Convert.ToBoolean(dtMain.Rows[0]["IgnoreDuplicatePunch"]))
                    {
                        // gstrPunchInterval is a class field, so this call leaves the company's
                        // interval there for other code as a side effect.
                        gstrPunchInterval = Convert.ToString(dtMain.Rows[0]["PunchInterval"]);
                        System.Data.SqlClient.SqlParameter inShiftTypePrm = new System.Data.SqlClient.SqlParameter("@inShiftType", inShiftType);
                        System.Data.SqlClient.SqlParameter inClk_CardIdPrm = new System.Data.SqlClient.SqlParameter("@inClk_CardId", inClk_CardId);
                        System.Data.SqlClient.SqlParameter inClk_DatePrm = new System.Data.SqlClient.SqlParameter("@inClk_Date", inClk_Date);

                        System.Data.SqlClient.SqlParameter inClk_TimePrm = new System.Data.SqlClient.SqlParameter("@inClk_Time", inClk_Time);
                        // The clock-date parameter carries the shared gstrClockDate.
                        System.Data.SqlClient.SqlParameter strClockDatePrm = new System.Data.SqlClient.SqlParameter("@strClockDate", gstrClockDate);
                        System.Data.SqlClient.SqlParameter inClk_TypePrm = new System.Data.SqlClient.SqlParameter("@inClk_Type", inClk_Type);
                        System.Data.SqlClient.SqlParameter gstrPunchIntervalPrm = new System.Data.SqlClient.SqlParameter("@gstrPunchInterval", gstrPunchInterval);

                        System.Data.SqlClient.SqlParameter[] myPrm = { inShiftTypePrm, inClk_CardIdPrm, inClk_DatePrm, inClk_TimePrm, strClockDatePrm, inClk_TypePrm, gstrPunchIntervalPrm };
                        dt = objDatafunction.GettingDatasetUsingParameter(myPrm, "Proc_TA_CheckIgnoreDuplicatePunches");
                        if (dt.Rows.Count > 0)
                        {
                            // A null DuplicateCount would make Convert.ToInt32 return 0, so it
                            // counts as no duplicate.
                            if (Convert.ToInt32(dt.Rows[0]["DuplicateCount"]) > 0)
                            {
                                bolDuplicate = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Errors from the settings lookup or the procedure reach the caller unchanged.
                throw;
            }

            return bolDuplicate;
        }


        /// <summary>
        /// Returns the rows that the exact-duplicate procedure reports for this card, date and
        /// time.
        /// </summary>
        public DataTable CheckExactDuplicateRecordExists(string Clk_CardId, string Clk_Date, string Clk_Time)
        {
            DataTable dt = new DataTable();
            try
            {
                System.Data.SqlClient.SqlParameter Clk_CardIdPrm = new System.Data.SqlClient.SqlParameter("@Clk_CardId", Clk_CardId);
                System.Data.SqlClient.SqlParameter Clk_DatePrm = new System.Data.SqlClient.SqlParameter("@Clk_Date", Clk_Date);
                System.Data.SqlClient.SqlParameter Clk_TimePrm = new System.Data.SqlClient.SqlParameter("@Clk_Time", Clk_Time);
                System.Data.SqlClient.SqlParameter[] myprm = { Clk_CardIdPrm, Clk_DatePrm, Clk_TimePrm };
                dt = objDatafunction.GettingDatasetUsingParameter(myprm, "Proc_TA_CheckExactDuplicateRecordExists");

            }
            catch (Exception ex)
            {
                // On failure the error is logged and the empty table is returned. A caller
                // checking row counts sees the same result as for no match.
                WriteErrorToEventLog("collectRawData", "CheckExactDuplicateRecordExists ; ClockId : " + Clk_CardId + ";Error : " + ex.ToString());
            }
            return dt;
        }


        /// <summary>
        /// Entry point for a single punch: try to fit it among existing records, and only if that
        /// fails hand it to UpdateInOutDetails.
        /// </summary>
        public void FreeScan(string inClk_EmpId, string inClk_DeviceId, string inClk_Date, string inClk_Time, string inClk_Remarks, string inClk_User, string inClk_Status)
        {
            int intVal = MoveInOutDetails(inClk_EmpId, inClk_DeviceId, inClk_Date, inClk_Time, inClk_Remarks, inClk_User, inClk_Status);
            // 1 from MoveInOutDetails means the punch was written. Otherwise UpdateInOutDetails
            // runs with an empty caller type, so if it finds no open slot it inserts a new in
            // record itself instead of returning 0.
            if (intVal == 1)
            {

            }
            else
            {
                UpdateInOutDetails(inClk_EmpId, inClk_DeviceId, inClk_Date, inClk_Time, inClk_Remarks, inClk_User, inClk_Status, string.Empty);
            }
        }
        /// <summary>
        /// Tries three placement rules in order and stops at the first that applies, returning 1
        /// when the punch was written and 0 when none applied. The first rule makes the punch an
        /// out, the second fills the in slot of a bracketing record, and the third moves an earlier
        /// punch in front of the first record.
        /// </summary>
        public int MoveInOutDetails(string inClk_EmpId, string inClk_DeviceId, string inClk_Date, string inClk_Time, string inClk_Remarks, string inClk_User, string inClk_Status)
        {
            DataTable dt = new DataTable();
            DataTable dtClockCheck = new DataTable();
            DataTable dtCheck = new DataTable();
            DataTable dtPunches = new DataTable();
            string strClockId = string.Empty;
            string strInTime = string.Empty, strOutTime = string.Empty;
            // Date and time are joined with one space. Later code parses this string with Culture,
            // so both parts must be in a form Culture can read.
            string strDateTime = inClk_Date + " " + inClk_Time;
            try
            {
                try
                {
                    System.Data.SqlClient.SqlParameter inClk_EmpIdPrm = new System.Data.SqlClient.SqlParameter("@inClk_EmpId", inClk_EmpId);
                    System.Data.SqlClient.SqlParameter strClockDatePrm = new System.Data.SqlClient.SqlParameter("@gstrClockDate", gstrClockDate);
                    System.Data.SqlClient.SqlParameter strDateTimePrm = new System.Data.SqlClient.SqlParameter("@strDateTime", strDateTime);
                    // The same parameter array is passed to all three procedures, so each sees the
                    // same employee, clock day and punch time.
                    System.Data.SqlClient.SqlParameter[] myprm = { inClk_EmpIdPrm, strClockDatePrm, strDateTimePrm };
                    dt = objDatafunction.GettingDatasetUsingParameter(myprm, "Proc_TA_CheckingInAndOutTimeLiesBwAnyExistingData");
                    dtClockCheck = objDatafunction.GettingDatasetUsingParameter(myprm, "Proc_TA_CheckingInAndOutTimeLiesBwAnyExistingData1");
                    dtCheck = objDatafunction.GettingDatasetUsingParameter(myprm, "Proc_TA_CheckingInAndOutTimeLiesBwAnyExistingData2");
                }
                catch (Exception)
                {
                    throw;
                }

                // Any row from the first procedure wins: the punch replaces that record's out, and
                // ReplaceInOutDetails carries the old out forward.
                if (dt.Rows.Count > 0)
                {
                    ReplaceInOutDetails(Convert.ToInt32(dt.Rows[0]["Clk_Id"]), "O", inClk_EmpId, inClk_DeviceId, inClk_Date, inClk_Time, inClk_Remarks, inClk_User, inClk_Status, "N");
                    return 1;
                }
                else if (dtClockCheck.Rows.Count == 2)
                {
                    int c = 0;
                    string strInDateTime = string.Empty;
                    string strOutDateTime = string.Empty;
                    // The "In" row supplies the record id c, whichever position it is in. If row 0
                    // is typed neither "Out" nor "In", c stays 0 and both date-times stay empty.
                    if (Convert.ToString(dtClockCheck.Rows[0]["Type"]) == "Out")
                    {
                        c = Convert.ToInt32(dtClockCheck.Rows[1]["Clk_Id"]);
                        strOutDateTime = Convert.ToString(dtClockCheck.Rows[0]["PunchDateTime"]);
                        strInDateTime = Convert.ToString(dtClockCheck.Rows[1]["PunchDateTime"]);
                    }
                    else if (Convert.ToString(dtClockCheck.Rows[0]["Type"]) == "In")
                    {
                        c = Convert.ToInt32(dtClockCheck.Rows[0]["Clk_Id"]);
                        strOutDateTime = Convert.ToString(dtClockCheck.Rows[1]["PunchDateTime"]);
                        strInDateTime = Convert.ToString(dtClockCheck.Rows[0]["PunchDateTime"]);
                    }
                    DataTable dtCount = new DataTable();
                    string strPunchesFound = "N";
                    System.Data.SqlClient.SqlParameter Clk_EmpIdPrm = new System.Data.SqlClient.SqlParameter("@inClk_EmpId", inClk_EmpId);
                    System.Data.SqlClient.SqlParameter strOutDateTimePrm = new System.Data.SqlClient.SqlParameter("@strOutDateTime", strOutDateTime);
                    System.Data.SqlClient.SqlParameter[] myprmCount = { Clk_EmpIdPrm, strOutDateTimePrm };
                    // Counts the employee's punches relative to the out date-time of the
                    // bracketing pair to decide whether the slot can be overwritten directly.
                    dtCount = objDatafunction.GettingDatasetUsingParameter(myprmCount, "Proc_Ta_CountTotInAndOutPunches");
                    if (dtCount.Rows.Count > 0)
                    {
                        if (dtCount.Rows[0]["Count"] != System.DBNull.Value && Convert.ToString(dtCount.Rows[0]["Count"]) != string.Empty)
                        {
                            if (Convert.ToInt32(dtCount.Rows[0]["Count"]) > 0)
                            {
                                strPunchesFound = "Y";
                            }
                        }
                    }

                    // With no such punches, the new punch takes the in slot of record c, and the
                    // old in cascades to its out.
                    if (strPunchesFound == "N")
                    {
                        ReplaceInOutDetails(c, "I", inClk_EmpId, inClk_DeviceId, inClk_Date, inClk_Time, inClk_Remarks, inClk_User, inClk_Status, "N");
                        return 1;
                    }
                    else
                    {
                        int intUpdateVal = 1;
                        // Passing "MoveInOutDetails" makes UpdateInOutDetails return 0 instead of
                        // inserting when it finds no open slot. That 0 sends the punch into record
                        // c as below, and this branch returns 1 either way.
                        intUpdateVal = UpdateInOutDetails(inClk_EmpId, inClk_DeviceId, inClk_Date, inClk_Time, inClk_Remarks, inClk_User, inClk_Status, "MoveInOutDetails");
                        if (intUpdateVal == 0)
                        {
                            ReplaceInOutDetails(c, "I", inClk_EmpId, inClk_DeviceId, inClk_Date, inClk_Time, inClk_Remarks, inClk_User, inClk_Status, "N");
                        }
                        return 1;
                    }
                }
                else if (dtCheck.Rows.Count > 0)
                {
                    // Only a punch earlier than the first record's InDateTime is handled here. A
                    // null InDateTime, or a punch at or after it, returns 0.
                    if (dtCheck.Rows[0]["InDateTime"] != DBNull.Value)
                    {
                        // Both sides are parsed with Culture, so a string it cannot read throws
                        // and reaches the caller.
                        if (DateTime.Parse(strDateTime, Culture) < DateTime.Parse(Convert.ToString(dtCheck.Rows[0]["InDateTime"]), Culture))
                        {
                            string strFreeScanAvailable = "N";
                            //while moving if first punch available i need to check free scan not available then only move the punch.

                            var inClk_EmpIdPrm1 = new System.Data.SqlClient.SqlParameter("@inClk_EmpId", inClk_EmpId);
                            var strDateTimePrm1 = new System.Data.SqlClient.SqlParameter("@strDateTime", strDateTime);
                            System.Data.SqlClient.SqlParameter[] myprmt1 = { inClk_EmpIdPrm1, strDateTimePrm1 };
                            // Fetches the punches around the new time to see whether an unclosed
                            // free-scan record is present.
                            dtPunches = objDatafunction.GettingDatasetUsingParameter(myprmt1, "Proc_TA_CheckingInAndOutTimeLiesBwAnyExistingData3");
                            if (dtPunches.Rows.Count == 2)
                            {
                                // A free scan counts as open when a row typed "F" has no out date.
                                // Row 1 is examined only if row 0 is not typed "F".
                                if (Convert.ToString(dtPunches.Rows[0]["Type"]) == "F")
                                {
                                    if (dtPunches.Rows[0]["Clk_OutDate"] == System.DBNull.Value || Convert.ToString(dtPunches.Rows[0]["Clk_OutDate"]) == string.Empty)
                                    {
                                        strFreeScanAvailable = "Y";
                                    }
                                }
                                else if (Convert.ToString(dtPunches.Rows[1]["Type"]) == "F")
                                {
                                    if (dtPunches.Rows[1]["Clk_OutDate"] == System.DBNull.Value || Convert.ToString(dtPunches.Rows[1]["Clk_OutDate"]) == string.Empty)
                                    {
                                        strFreeScanAvailable = "Y";
                                    }
                                }
                                // With no open free scan, the punch goes into the first record's
                                // in slot, and its old in cascades forward.
                                if (strFreeScanAvailable == "N")
                                {
                                    ReplaceInOutDetails(Convert.ToInt32(dtCheck.Rows[0]["Clk_Id"]), "I", inClk_EmpId, inClk_DeviceId, inClk_Date, inClk_Time, inClk_Remarks, inClk_User, inClk_Status, "N");
                                    return 1;
                                }
                                else
                                {
                                    int intUpdateVal = 1;
                                    // With an open free scan, an existing slot is tried first,
                                    // with the same fallback to the first record when
                                    // UpdateInOutDetails returns 0.
                                    intUpdateVal = UpdateInOutDetails(inClk_EmpId, inClk_DeviceId, inClk_Date, inClk_Time, inClk_Remarks, inClk_User, inClk_Status, "MoveInOutDetails");
                                    if (intUpdateVal == 0)
                                    {
                                        ReplaceInOutDetails(Convert.ToInt32(dtCheck.Rows[0]["Clk_Id"]), "I", inClk_EmpId, inClk_DeviceId, inClk_Date, inClk_Time, inClk_Remarks, inClk_User, inClk_Status, "N");
                                    }
                                    return 1;
                                }
                            }
                            else if (dtPunches.Rows.Count == 1)
                            {
                                // A single surrounding punch needs no free-scan check, so the
                                // punch goes straight into the first record's in slot.
                                ReplaceInOutDetails(Convert.ToInt32(dtCheck.Rows[0]["Clk_Id"]), "I", inClk_EmpId, inClk_DeviceId, inClk_Date, inClk_Time, inClk_Remarks, inClk_User, inClk_Status, "N");
                                return 1;
                            }
                            else
                            {
                                // Zero or more than two rows leave the punch unplaced, and
                                // FreeScan then calls UpdateInOutDetails.
                                return 0;
                            }

                        }
                        else
                        {
                            return 0;
                        }
                    }
                    return 0;
                }
            }
            catch (Exception ex)
            {
                // Rethrows, so callers such as FreeScan get the failure instead of a 0.
                throw ex;
            }
            // Reached only when all three procedures returned no rows.
            return 0;
        }
        //This method is used to update data in clock details
        public void ReplaceInOutDetails(int inClk_Id, string inPunchType, string inClk_EmpId, string inClk_DeviceId, string inClk_Date, string inClk_Time, string inClk_Remarks, string inClk_User, string inClk_Status, string strType)
        {
            // Writes the punch into the in or out slot of record inClk_Id and then moves the punch
            // it displaced one slot forward: a displaced in becomes the same record's out, and a
            // displaced out becomes the in of the next record. For example, with a record In 09:00
            // Out 13:00 and a new in of 08:30, the record becomes 08:30–09:00 and 13:00 moves to
            // the next record's in, or to a new in record if none is found.
            DataTable dtCheck = new DataTable();
            DataTable dt = new DataTable();
            String strStatus = string.Empty;
            string strOutTime = string.Empty, strOutDate = string.Empty;
            string strAccept = "N";
            try
            {
                string strDateTime = inClk_Date + " " + inClk_Time;
                System.Data.SqlClient.SqlParameter inClk_IdPrm = new System.Data.SqlClient.SqlParameter("@inClk_Id", inClk_Id);
                System.Data.SqlClient.SqlParameter TypePrm = new System.Data.SqlClient.SqlParameter("@Type", inPunchType);
                // @Type tells the details procedure which side of the record to return, matching
                // inPunchType.
                System.Data.SqlClient.SqlParameter[] myprm = { inClk_IdPrm, TypePrm };
                if (inPunchType == "O")
                {
                    dtCheck = objDatafunction.GettingDatasetUsingParameter(myprm, "Proc_TA_GetInAndOutPunchDetails");
                    if (dtCheck.Rows.Count > 0)
                    {
                        // These locals hold the out punch about to be displaced. They are named
                        // for the in slot because that is where the cascade will put it.
                        string strInDeviceId = string.Empty, strInDate = string.Empty, strInTime = string.Empty, strClockDate = string.Empty, strClk_EmpId = string.Empty;
                        if (dtCheck.Rows[0]["Clk_EmpId"] != System.DBNull.Value && Convert.ToString(dtCheck.Rows[0]["Clk_EmpId"]) != string.Empty)
                        {
                            strClk_EmpId = Convert.ToString(dtCheck.Rows[0]["Clk_EmpId"]);
                        }
                        if (dtCheck.Rows[0]["Clk_OutDeviceId"] != System.DBNull.Value && Convert.ToString(dtCheck.Rows[0]["Clk_OutDeviceId"]) != string.Empty)
                        {
                            strInDeviceId = Convert.ToString(dtCheck.Rows[0]["Clk_OutDeviceId"]);
                        }
                        if (dtCheck.Rows[0]["Clk_OutDate"] != System.DBNull.Value && Convert.ToString(dtCheck.Rows[0]["Clk_OutDate"]) != string.Empty)
                        {
                            // Date and time are re-formatted through Culture as a short date and a
                            // long time so they can be joined and parsed again for the next
                            // lookup.
                            strInDate = DateTime.Parse(Convert.ToString(dtCheck.Rows[0]["Clk_OutDate"]), Culture).ToShortDateString();
                        }
                        if (dtCheck.Rows[0]["Clk_OutTime"] != System.DBNull.Value && Convert.ToString(dtCheck.Rows[0]["Clk_OutTime"]) != string.Empty)
                        {
                            strInTime = DateTime.Parse(Convert.ToString(dtCheck.Rows[0]["Clk_OutTime"]), Culture).ToLongTimeString();
                        }
                        if (dtCheck.Rows[0]["Clk_Date"] != System.DBNull.Value && Convert.ToString(dtCheck.Rows[0]["Clk_Date"]) != string.Empty)
                        {
                            strClockDate = DateTime.Parse(Convert.ToString(dtCheck.Rows[0]["Clk_Date"]), Culture).ToShortDateString();
                        }
                        // The incoming punch now overwrites the out slot. The clock-date argument
                        // is empty here, while the in branch passes gstrClockDate.
                        UpdateInAndOutDetailsIntoClockDetails(inClk_DeviceId, inClk_Date, inClk_Time, inPunchType, inClk_Remarks, inClk_User, string.Empty, inClk_Status, Convert.ToString(inClk_Id), "O", 0, string.Empty);
                        // The cascade runs only if the displaced out had an employee, device, date
                        // and time. If any is missing, nothing more is written after the
                        // overwrite.
                        if (strClk_EmpId != string.Empty && strInDeviceId != string.Empty && strInDate != string.Empty && strInTime != string.Empty)
                        {
                            string strInDateTime = strInDate + " " + strInTime;
                            System.Data.SqlClient.SqlParameter Clk_EmpIdPrm = new System.Data.SqlClient.SqlParameter("@inClk_EmpId", inClk_EmpId);
                            System.Data.SqlClient.SqlParameter strInDatePrm = new System.Data.SqlClient.SqlParameter("@strInDateTime", strInDateTime);
                            System.Data.SqlClient.SqlParameter strClockDatePrm = new System.Data.SqlClient.SqlParameter("@gstrClockDate", gstrClockDate);
                            System.Data.SqlClient.SqlParameter strTypePrm = new System.Data.SqlClient.SqlParameter("@Type", "R");
                            System.Data.SqlClient.SqlParameter[] myprm1 = { Clk_EmpIdPrm, strInDatePrm, strClockDatePrm, strTypePrm };
                            // Type "R" asks for the record that should take the displaced out as
                            // its in. The lookup uses the caller's employee id with the displaced
                            // date-time.
                            dtCheck = objDatafunction.GettingDatasetUsingParameter(myprm1, "Proc_Ta_GetClockID_FirstData");
                            if (dtCheck.Rows.Count > 0)
                            {
                                if (dtCheck.Rows[0]["Clk_Id"] != System.DBNull.Value)
                                {
                                    // Recurses into the "I" branch for that record, which in turn
                                    // may displace its in to its out, so the chain moves forward
                                    // one slot per call.
                                    ReplaceInOutDetails(Convert.ToInt32(dtCheck.Rows[0]["Clk_Id"]), "I", strClk_EmpId, strInDeviceId, DateTime.Parse(strInDate, Culture).ToShortDateString(), strInTime, inClk_Remarks, inClk_User, inClk_Status, "R");
                                }
                                else
                                {
                                    strAccept = "Y";
                                }
                            }
                            else
                            {
                                // No next record, or one with a null id, ends the chain by storing
                                // the displaced out as a new in record.
                                strAccept = "Y";
                            }
                            if (strAccept == "Y")
                            {
                                // The method returns here so nothing else runs after the new
                                // record is inserted.
                                FreeScanInsertInDetails(inClk_EmpId, strInDeviceId, DateTime.Parse(strInDate, Culture).ToShortDateString(), DateTime.Parse(strInTime, Culture).ToLongTimeString(), inClk_Remarks, inClk_User, inClk_Status);
                                return;
                            }
                        }
                    }

                    else
                    {
                        // If record inClk_Id cannot be read, the incoming punch is inserted as a
                        // new in record rather than being dropped.
                        FreeScanInsertInDetails(inClk_EmpId, inClk_DeviceId, inClk_Date, inClk_Time, inClk_Remarks, inClk_User, inClk_Status);
                    }
                }
                else if (inPunchType == "I")
                {
                    // Reads the current in punch of record inClk_Id before it is overwritten.
                    dt = objDatafunction.GettingDatasetUsingParameter(myprm, "Proc_TA_GetInAndOutPunchDetails");
                    if (dt.Rows.Count > 0)
                    {
                        string strInDeviceId = string.Empty, strInDate = string.Empty, strInTime = string.Empty, strClockDate = string.Empty, strClk_EmpId = string.Empty;
                        if (dt.Rows[0]["Clk_EmpId"] != System.DBNull.Value && Convert.ToString(dt.Rows[0]["Clk_EmpId"]) != string.Empty)
                        {
                            strClk_EmpId = Convert.ToString(dt.Rows[0]["Clk_EmpId"]);
                        }
                        if (dt.Rows[0]["Clk_InDeviceId"] != System.DBNull.Value && Convert.ToString(dt.Rows[0]["Clk_InDeviceId"]) != string.Empty)
                        {
                            strInDeviceId = Convert.ToString(dt.Rows[0]["Clk_InDeviceId"]);
                        }
                        if (dt.Rows[0]["Clk_InDate"] != System.DBNull.Value && Convert.ToString(dt.Rows[0]["Clk_InDate"]) != string.Empty)
                        {
                            strInDate = DateTime.Parse(Convert.ToString(dt.Rows[0]["Clk_InDate"]), Culture).ToShortDateString();
                        }
                        if (dt.Rows[0]["Clk_InTime"] != System.DBNull.Value && Convert.ToString(dt.Rows[0]["Clk_InTime"]) != string.Empty)
                        {
                            strInTime = DateTime.Parse(Convert.ToString(dt.Rows[0]["Clk_InTime"]), Culture).ToLongTimeString();
                        }
                        if (dt.Rows[0]["Clk_Date"] != System.DBNull.Value && Convert.ToString(dt.Rows[0]["Clk_Date"]) != string.Empty)
                        {
                            strClockDate = DateTime.Parse(Convert.ToString(dt.Rows[0]["Clk_Date"]), Culture).ToShortDateString();
                        }
                        // The in slot is written together with gstrClockDate, which ties the
                        // record to the clock day being processed.
                        UpdateInAndOutDetailsIntoClockDetails(inClk_DeviceId, inClk_Date, inClk_Time, inPunchType, inClk_Remarks, inClk_User, gstrClockDate, inClk_Status, Convert.ToString(inClk_Id), "I", 0, string.Empty);
                        if (strClk_EmpId != string.Empty && strInDeviceId != string.Empty && strInDate != string.Empty && strInTime != string.Empty)
                        {
                            // The displaced in becomes the out of the same record, through the "O"
                            // branch, which may then push that record's old out to the next
                            // record.
                            ReplaceInOutDetails(inClk_Id, "O", strClk_EmpId, strInDeviceId, DateTime.Parse(strInDate, Culture).ToShortDateString(), strInTime, inClk_Remarks, inClk_User, inClk_Status, "R");
                        }

                    }
                    else
                    {
                        // An unreadable record again falls back to inserting the punch as a new in
                        // record.
                        FreeScanInsertInDetails(inClk_EmpId, inClk_DeviceId, inClk_Date, inClk_Time, inClk_Remarks, inClk_User, inClk_Status);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Inserts the punch as a new in record. gstrCompanyId is filled from gintCompanyId only
        /// for the duration of the insert and is cleared when it returns normally.
        /// </summary>
        public void FreeScanInsertInDetails(string inClk_EmpId, string inClk_DeviceId, string inClk_Date, string inClk_Time, string inClk_Remarks, string inClk_User, string inClk_Status)
        {

            try
            {
                gstrCompanyId = Convert.ToString(gintCompanyId);
                InsertInAndOutDetails(inClk_EmpId, inClk_DeviceId, inClk_Date, inClk_Time, "I", inClk_Remarks, inClk_User, inClk_Status, "I", string.Empty);
                gstrCompanyId = string.Empty;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Tries to write the punch into an existing open slot: first an in slot found with lookup
        /// type "U", then an out slot found with type "T". When neither exists, it inserts a new in
        /// record, unless called from MoveInOutDetails, in which case it returns 0 so the caller
        /// can place the punch itself. Every other path returns 1.
        /// </summary>
        public int UpdateInOutDetails(string inClk_EmpId, string inClk_DeviceId, string inClk_Date, string inClk_Time, string inClk_Remarks, string inClk_User, string inClk_Status, string inCallerType)
        {
            DataTable dt = new DataTable();
            DataTable dtPunches = new DataTable();

            string strClockId = string.Empty, strStatus = string.Empty, strDateTime = string.Empty;
            string strOutTime = string.Empty, strOutDate = string.Empty, strPunchType = string.Empty;
            string strAccept = "N";
            try
            {
                strDateTime = inClk_Date + " " + inClk_Time;
                System.Data.SqlClient.SqlParameter Clk_EmpId = new System.Data.SqlClient.SqlParameter("@inClk_EmpId", inClk_EmpId);
                System.Data.SqlClient.SqlParameter[] myprm = { Clk_EmpId };
                // An employee with no clock detail rows at all skips both lookups and goes
                // straight to the insert decision.
                dtPunches = objDatafunction.GettingDatasetUsingParameter(myprm, "Proc_TA_CheckingEmployeeAvailedInClockDetails");
                if (dtPunches.Rows.Count > 0)
                {
                    System.Data.SqlClient.SqlParameter inClk_EmpIdPrm = new System.Data.SqlClient.SqlParameter("@inClk_EmpId", inClk_EmpId);
                    System.Data.SqlClient.SqlParameter strInDatePrm = new System.Data.SqlClient.SqlParameter("@strInDateTime", strDateTime);
                    System.Data.SqlClient.SqlParameter strClockDatePrm = new System.Data.SqlClient.SqlParameter("@gstrClockDate", gstrClockDate);
                    System.Data.SqlClient.SqlParameter strTypePrm = new System.Data.SqlClient.SqlParameter("@Type", "U");
                    System.Data.SqlClient.SqlParameter[] myprm1 = { inClk_EmpIdPrm, strInDatePrm, strClockDatePrm, strTypePrm };
                    dt = objDatafunction.GettingDatasetUsingParameter(myprm1, "Proc_Ta_GetClockID_FirstData");
                    if (dt.Rows.Count > 0)
                    {
                        strStatus = string.Empty;
                        strPunchType = "I";
                        // Found an in slot: the punch is written as an in with gstrClockDate.
                        UpdateInAndOutDetailsIntoClockDetails(inClk_DeviceId, inClk_Date, inClk_Time, strPunchType, inClk_Remarks, inClk_User, gstrClockDate, inClk_Status, Convert.ToString(dt.Rows[0]["Clk_Id"]), "I", 0, string.Empty);
                    }
                    else
                    {
                        DataTable dtOut = new DataTable();
                        inClk_EmpIdPrm = new System.Data.SqlClient.SqlParameter("@inClk_EmpId", inClk_EmpId);
                        strInDatePrm = new System.Data.SqlClient.SqlParameter("@strInDateTime", strDateTime);
                        strClockDatePrm = new System.Data.SqlClient.SqlParameter("@gstrClockDate", gstrClockDate);
                        // The second lookup reuses the same four parameter names with type "T" to
                        // look for a record whose out slot can take the punch.
                        strTypePrm = new System.Data.SqlClient.SqlParameter("@Type", "T");
                        System.Data.SqlClient.SqlParameter[] myprmT = { inClk_EmpIdPrm, strInDatePrm, strClockDatePrm, strTypePrm };
                        dtOut = objDatafunction.GettingDatasetUsingParameter(myprmT, "Proc_Ta_GetClockID_FirstData");
                        if (dtOut.Rows.Count > 0)
                        {
                            strStatus = string.Empty;
                            strPunchType = "O";
                            // Found an out slot: the punch is written as an out, with an empty
                            // clock date as in ReplaceInOutDetails.
                            UpdateInAndOutDetailsIntoClockDetails(inClk_DeviceId, inClk_Date, inClk_Time, strPunchType, inClk_Remarks, inClk_User, string.Empty, inClk_Status, Convert.ToString(dtOut.Rows[0]["Clk_Id"]), "O", 0, string.Empty);

                        }
                        else
                        {
                            strPunchType = "I";
                            // Neither lookup matched, so a new record is needed.
                            strAccept = "Y";
                        }
                    }
                }
                else
                {
                    strPunchType = "I";
                    strAccept = "Y";
                }
                if (strAccept == "Y")
                {
                    // This is the only path that returns 0. MoveInOutDetails relies on it to fall
                    // back to ReplaceInOutDetails instead of inserting a duplicate record here.
                    if (inCallerType == "MoveInOutDetails")
                    {
                        return 0;
                    }
                    FreeScanInsertInDetails(inClk_EmpId, inClk_DeviceId, inClk_Date, inClk_Time, inClk_Remarks, inClk_User, inClk_Status);
                }
            }
            catch (Exception)
            {
                throw;
            }
            // Returned after a slot update or after inserting a new in record.
            return 1;

        }
        /// <summary>
        /// Inserts a voided punch. A type of "I" is stored as an in with code "IV", and any other
        /// value, for example "O" or "X", as an out with code "OV".
        /// </summary>
        public void InsertVoidPunches(string inClk_EmpId, string inClk_DeviceId, string inClk_Date, string inClk_Time, string inClk_Remarks, string inClk_User, string inClk_Status, string inClk_Type)
        {
            try
            {
                // Same company-id handling as FreeScanInsertInDetails: gstrCompanyId is set only
                // around the insert and cleared afterwards.
                gstrCompanyId = Convert.ToString(gintCompanyId);
                InsertInAndOutDetails(inClk_EmpId, inClk_DeviceId, inClk_Date, inClk_Time, inClk_Type == "I" ? "I" : "O", inClk_Remarks, inClk_User, inClk_Status, inClk_Type == "I" ? "IV" : "OV", string.Empty);
                gstrCompanyId = string.Empty;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
