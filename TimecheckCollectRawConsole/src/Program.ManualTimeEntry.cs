/*
 * Turns pending manual time entries into raw punch records. Each row from
 * Proc_TA_GetRawDataFromManualEntry has an In half and an Out half, and both go through the same
 * steps. A half is skipped if its timestamp is in the future. Otherwise the code looks back day by
 * day for a shift, checks whether a raw punch already exists, resolves the reader and punch value,
 * then branches on shift type. Day shifts use ReplaceAndInsert, and call UpdateClockDate when it
 * returns false. Split shifts use the duplicate flags and the reader's entrance mapping to choose
 * FreeScan, ReplaceAndInsert or InsertVoidPunches, then call UpdateClockDate. The class fields
 * gintShiftId, gstrClockDate and strClk_Status are reassigned as each row is processed. The three
 * helpers at the end wrap stored procedures, log any failure and rethrow it, so the per-row catch
 * records the error.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MySql.Data.MySqlClient; 
using System.Runtime.InteropServices;
using System.Data.OleDb;
using Npgsql;
using System.Security.Cryptography;
using System.Net.Mail;

namespace TimecheckCollectRawConsole
{
    partial class Program
    {
        #region Manual Time Entry
        /// <summary>
        /// Runs one pass over all pending manual entries. Writes for one half of a row do not undo
        /// writes for the other half. A row is marked processed unless one of its halves was dated
        /// in the future, in which case it stays pending for a later pass.
        /// </summary>
        public void ManualTimeEntry()
        {
            // DT holds the pending entries. dt and objdatatableemp are scratch tables, replaced on
            // each lookup and reused across rows.
            DataTable DT = new DataTable();
            DataTable dt = new DataTable();
            DataTable objdatatableemp = new DataTable();
            // Declared outside the loop, so it keeps its last value between halves and rows. Every
            // branch that reads it assigns it first within the same half.
            string readerid = string.Empty;
            try
            {

                // Called without parameters. If this call throws, the outer catch logs it and no
                // row is processed.
                DT = objDatafunction.GettingDatasetWithoutParameter("Proc_TA_GetRawDataFromManualEntry");

                //Variable declaration
                bool statusIn = false, statusOut = false;
                // These hold the date being stepped back while searching for a shift. They start
                // as the entry's own date for each half.
                string strindateold = "", strOutdateold = "";
                // Each row gets its own try block, so a bad row is logged and the loop moves on to
                // the next one.
                foreach (DataRow dr in DT.Rows)
                {
                    // A failure anywhere in either half lands in the catch below. Any In-half
                    // writes already made stay in place, and the row is left unflagged because
                    // UpdateRawDataFlag is never reached.
                    try
                    {
                        // Reset for every row, so a future-dated half on one row cannot stop the
                        // next row from being flagged.
                        statusIn = false;
                        statusOut = false;
                        bool bolIgnoreDuplicate = false;

                        // Status passed to every insert and update call below, marking these
                        // punches as coming from manual entry.
                        strClk_Status = "M";
                        // For IN Punches
                        if (dr["ManualTimeEntry_InDate"] != DBNull.Value && dr["ManualTimeEntry_InTime"] != DBNull.Value && dr["ManualTimeEntry_InPunchType"] != DBNull.Value)
                        {
                            // The DBNull test above catches database nulls. This test also catches
                            // stored empty strings. Either one leaves the In half untouched.
                            if (Convert.ToString(dr["ManualTimeEntry_InDate"]) != "" && Convert.ToString(dr["ManualTimeEntry_InTime"]) != "" && Convert.ToString(dr["ManualTimeEntry_InPunchType"]) != "")
                            {
                                // IN Date + Time
                                string strdatetime = DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InDate"]), Culture).ToShortDateString() + " " + Convert.ToString(dr["ManualTimeEntry_InTime"]);
                                // The entry date is normalised through Culture, then the time text
                                // is appended. For example, a 23:00 entry for today, read at
                                // 14:00, is not earlier than now. It falls to the else branch,
                                // which sets statusOut so the row is retried on a later pass.
                                if (Convert.ToDateTime(strdatetime) < Convert.ToDateTime(Convert.ToString(DateTime.Now)))
                                {
                                    // The search starts from the entry's own date. The date field
                                    // itself is never changed; only this copy steps back.
                                    strindateold = Convert.ToString(dr["ManualTimeEntry_InDate"]);
                                    //Fetch ShiftId
                                    gintShiftId = GetShiftId(Convert.ToString(dr["SwipeCardNo"]), strindateold, Convert.ToString(dr["ManualTimeEntry_InTime"]));
                                    // -1 from GetShiftId means "try the previous day". The loop
                                    // keeps subtracting one day until any other value comes back.
                                    // For example, an entry on the 5th that returns -1 twice ends
                                    // up using the shift found for the 3rd.
                                    while (gintShiftId == -1)
                                    {
                                        // A TimeSpan of -1 days, so each pass moves the search
                                        // date back exactly one calendar day.
                                        TimeSpan t = new TimeSpan(-1, 0, 0, 0);
                                        strindateold = DateTime.Parse(strindateold, Culture).Add(t).ToShortDateString();
                                        gintShiftId = GetShiftId(Convert.ToString(dr["SwipeCardNo"]), strindateold, Convert.ToString(dr["ManualTimeEntry_InTime"]));
                                    }
                                    // Zero means no shift was found. The In half is then skipped
                                    // without an error record, and the row can still be flagged at
                                    // the end.
                                    if (gintShiftId != 0)
                                    {
                                        //Fetch LevelId
                                        GetLevelId(Convert.ToString(dr["SwipeCardNo"]), Convert.ToString(dr["ManualTimeEntry_InDate"]));

                                        //check whether the record already exists
                                        DataTable dtCheck = CheckingEmployeeRecordAvailedForParticularDate(Convert.ToString(dr["SwipeCardNo"]), Convert.ToString(dr["ManualTimeEntry_InReaderID"]), Convert.ToString(dr["ManualTimeEntry_InDate"]), Convert.ToString(dr["ManualTimeEntry_InTime"]), "I");
                                        // Any returned row means a matching raw punch already
                                        // exists, and the whole In half is skipped. This same
                                        // check is what prevents double writes when a partly
                                        // processed row is picked up again.
                                        if (dtCheck.Rows.Count == 0)
                                        {
                                            // A null reader skips the half silently. A non-numeric
                                            // value makes int.Parse throw, which the per-row catch
                                            // handles.
                                            if (dr["ManualTimeEntry_InReaderID"] != DBNull.Value)
                                            {
                                                // Maps the entry's terminal number to the device id
                                                // used by every later lookup and insert.
                                                readerid = GetReaderId(int.Parse(Convert.ToString(dr["ManualTimeEntry_InReaderID"])));
                                                // An empty result means the terminal has no reader.
                                                // The half is skipped without an error record.
                                                if (readerid != string.Empty)
                                                {
                                                    string InPunchValue = string.Empty;
                                                    // To Get InPunch value
                                                    InPunchValue = GetPunchValue(readerid, Convert.ToString(dr["ManualTimeEntry_InPunchType"]));
                                                    // An empty punch value is recorded against the entry
                                                    // with source "M". The row is still flagged at the
                                                    // end, because statusOut is not set here.
                                                    if (InPunchValue == "")
                                                    {
                                                        WriteErrorDetailsToDB(Convert.ToString(dr["ManualTimeEntry_Id"]), "InPunch Type is not created/not in active", "M");
                                                    }
                                                    else
                                                    {
                                                        // The date and time are reformatted through Culture
                                                        // before the lookup. The result is kept in the
                                                        // field, used by MappingPunches, and written into
                                                        // error logs.
                                                        gstrClockDate = GetClockDate(Convert.ToString(dr["SwipeCardNo"]), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InTime"]), Culture).ToShortTimeString());

                                                        //To get ShiftType
                                                        bool blnShiftType;
                                                        // False selects the day-shift path and true selects
                                                        // the split path, as the regions below mark.
                                                        blnShiftType = GetShiftType(gintShiftId);
                                                        #region Shift type - Day Shift
                                                        if (blnShiftType == false)
                                                        {
                                                            // Writes the punch with the resolved punch value and
                                                            // entry id 0. The reason has single quotes doubled
                                                            // before it is passed on.
                                                            statusIn = ReplaceAndInsert(Convert.ToString(dr["SwipeCardNo"]), readerid, DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InTime"]), Culture).ToShortTimeString(), InPunchValue, Convert.ToString(dr["ManualTimeEntry_Reason"]).Replace("'", "''"), Convert.ToString(dr["Emp_Id"]), strClk_Status, 0);
                                                            //To cross check whether break in punch is avail in muster punch then only insert in muster
                                                            if (Convert.ToString(dr["ManualTimeEntry_InPunchType"]) == "Break In")
                                                            {
                                                                // Runs only for the exact text "Break In". Other
                                                                // punch types, or other spellings, skip the mapping
                                                                // step.
                                                                MappingPunches(Convert.ToString(dr["SwipeCardNo"]), readerid, DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InTime"]), Culture).ToShortTimeString(), "Break In", gstrClockDate);
                                                            }
                                                            // A false return from ReplaceAndInsert is the only
                                                            // case on the day-shift path where the clock date is
                                                            // updated.
                                                            if (statusIn == false)
                                                            {
                                                                UpdateClockDate(Convert.ToString(dr["SwipeCardNo"]), readerid, DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InTime"]), Culture).ToShortTimeString(), InPunchValue, blnShiftType, strClk_Status, Convert.ToString(dr["Clock_Address"]), Convert.ToString(dr["Latitude_value"]), Convert.ToString(dr["Longitude_value"]));
                                                            }
                                                        }
                                                        #endregion
                                                        else
                                                        {
                                                            #region Shift type - Split
                                                            // The split path uses the long time format, with
                                                            // seconds, for this check and for void punches.
                                                            // Other calls use the short format.
                                                            bolIgnoreDuplicate = false;
                                                            // Check Ignore duplicate flag
                                                            bolIgnoreDuplicate = CheckIgnoreDuplicate(blnShiftType, Convert.ToString(dr["SwipeCardNo"]), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InTime"]), Culture).ToLongTimeString(), gstrClockDate, "IO");
                                                            bool blnExactduplicate = false;
                                                            dt = new DataTable();
                                                            // This result only matters when duplicates are
                                                            // ignored. A Count above zero in the first row marks
                                                            // the punch as an exact duplicate; an empty table
                                                            // leaves the flag false.
                                                            dt = CheckExactDuplicateRecordExists(Convert.ToString(dr["SwipeCardNo"]), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InTime"]), Culture).ToShortTimeString());
                                                            if (dt.Rows.Count > 0)
                                                            {
                                                                if (Convert.ToInt32(dt.Rows[0]["Count"]) > 0)
                                                                {
                                                                    blnExactduplicate = true;
                                                                }
                                                            }
                                                            // When duplicates are not ignored, the number of
                                                            // entrance mappings for the reader ("C") decides
                                                            // what to write.
                                                            if (bolIgnoreDuplicate == false)
                                                            {
                                                                objdatatableemp = new DataTable();
                                                                objdatatableemp = CheckingDeviceMappingInEntrance(readerid, "C");
                                                                if (objdatatableemp.Rows.Count > 0)
                                                                {
                                                                    // More than one mapping sends the punch to FreeScan,
                                                                    // without a status check here. A count of zero
                                                                    // writes nothing in this block.
                                                                    if (Convert.ToInt32(objdatatableemp.Rows[0]["count"]) > 1)
                                                                    {
                                                                        FreeScan(Convert.ToString(dr["SwipeCardNo"]), readerid, DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InTime"]), Culture).ToShortTimeString(), Convert.ToString(dr["ManualTimeEntry_Reason"]).Replace("'", "''"), Convert.ToString(dr["Emp_Id"]), strClk_Status);
                                                                    }
                                                                    // Exactly one mapping means the direction comes from
                                                                    // that mapping's Type ("T").
                                                                    if (Convert.ToInt32(objdatatableemp.Rows[0]["count"]) == 1)
                                                                    {
                                                                        DataTable objdatatabletype = new DataTable();
                                                                        objdatatabletype = CheckingDeviceMappingInEntrance(readerid, "T");
                                                                        string inout = string.Empty;
                                                                        if (objdatatabletype.Rows.Count > 0)
                                                                        {
                                                                            inout = Convert.ToString(objdatatabletype.Rows[0]["Type"]);
                                                                            // Compared case-insensitively. "IN" maps to "I" and
                                                                            // any other value maps to "O". If the table has no
                                                                            // rows, inout stays empty and is passed on as empty.
                                                                            inout = inout.ToUpper() == "IN" ? "I" : "O";
                                                                        }
                                                                        // Uses the mapped direction letter, not
                                                                        // InPunchValue, as the punch value. This differs
                                                                        // from the day-shift call.
                                                                        statusIn = ReplaceAndInsert(Convert.ToString(dr["SwipeCardNo"]), readerid, DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InTime"]), Culture).ToShortTimeString(), inout, Convert.ToString(dr["ManualTimeEntry_Reason"]).Replace("'", "''"), Convert.ToString(dr["Emp_Id"]), strClk_Status, 0);
                                                                        if (statusIn == false)
                                                                        {
                                                                            // Passes InPunchValue even though the insert above
                                                                            // used the direction letter. The unconditional
                                                                            // UpdateClockDate after this block also runs on this
                                                                            // path.
                                                                            UpdateClockDate(Convert.ToString(dr["SwipeCardNo"]), readerid, DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InTime"]), Culture).ToShortTimeString(), InPunchValue, blnShiftType, strClk_Status, Convert.ToString(dr["Clock_Address"]), Convert.ToString(dr["Latitude_value"]), Convert.ToString(dr["Longitude_value"]));
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // When duplicates are ignored, a void punch is
                                                                // written only if no exact duplicate exists.
                                                                if (blnExactduplicate == false)
                                                                {
                                                                    objdatatableemp = new DataTable();
                                                                    objdatatableemp = CheckingDeviceMappingInEntrance(readerid, "T");
                                                                    if (objdatatableemp.Rows.Count > 0)
                                                                    {
                                                                        // Compared case-sensitively, unlike the direction
                                                                        // mapping above. Only "In" gives "I" and only "Out"
                                                                        // gives "O"; any other Type writes nothing.
                                                                        if (Convert.ToString(objdatatableemp.Rows[0]["Type"]) == "In")
                                                                        {
                                                                            InsertVoidPunches(Convert.ToString(dr["SwipeCardNo"]), readerid, DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InTime"]), Culture).ToLongTimeString(), Convert.ToString(dr["ManualTimeEntry_Reason"]).Replace("'", "''"), Convert.ToString(dr["Emp_Id"]), strClk_Status, "I");
                                                                        }
                                                                        if (Convert.ToString(objdatatableemp.Rows[0]["Type"]) == "Out")
                                                                        {
                                                                            InsertVoidPunches(Convert.ToString(dr["SwipeCardNo"]), readerid, DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InTime"]), Culture).ToLongTimeString(), Convert.ToString(dr["ManualTimeEntry_Reason"]).Replace("'", "''"), Convert.ToString(dr["Emp_Id"]), strClk_Status, "O");
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            // Runs for every split-shift punch that reached this
                                                            // point, whichever branch above was taken or
                                                            // skipped.
                                                            UpdateClockDate(Convert.ToString(dr["SwipeCardNo"]), readerid, DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_InTime"]), Culture).ToShortTimeString(), InPunchValue, blnShiftType, strClk_Status, Convert.ToString(dr["Clock_Address"]), Convert.ToString(dr["Latitude_value"]), Convert.ToString(dr["Longitude_value"]));
                                                            #endregion
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Marks this row as not finished, so it is not flagged. The
                                    // Out half below still runs.
                                    statusOut = true;
                                }
                            }
                        }

                        // For OUT Punches
                        if (dr["ManualTimeEntry_OutDate"] != DBNull.Value && dr["ManualTimeEntry_OutTime"] != DBNull.Value && dr["ManualTimeEntry_OutPunchType"] != DBNull.Value)
                        {
                            // Same emptiness guard as the In half, applied to the Out fields.
                            if (Convert.ToString(dr["ManualTimeEntry_OutDate"]) != "" && Convert.ToString(dr["ManualTimeEntry_OutTime"]) != "" && Convert.ToString(dr["ManualTimeEntry_OutPunchType"]) != "")
                            {
                                // OUT Date + Time
                                string strdatetimeout = DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutDate"]), Culture).ToShortDateString() + " " + Convert.ToString(dr["ManualTimeEntry_OutTime"]);
                                // Future Out timestamps are deferred the same way as In
                                // timestamps, leaving the row pending.
                                if (Convert.ToDateTime(strdatetimeout) < Convert.ToDateTime(Convert.ToString(DateTime.Now)))
                                {
                                    strOutdateold = Convert.ToString(dr["ManualTimeEntry_OutDate"]);
                                    // The shift search starts from the Out date. An overnight Out
                                    // punch can therefore step back to the previous day's shift.
                                    gintShiftId = GetShiftId(Convert.ToString(dr["SwipeCardNo"]), strOutdateold, Convert.ToString(dr["ManualTimeEntry_OutTime"]));
                                    // Same rule as for the In half: step back one day for as long
                                    // as -1 comes back.
                                    while (gintShiftId == -1)
                                    {
                                        TimeSpan t = new TimeSpan(-1, 0, 0, 0);
                                        strOutdateold = DateTime.Parse(strOutdateold, Culture).Add(t).ToShortDateString();
                                        gintShiftId = GetShiftId(Convert.ToString(dr["SwipeCardNo"]), strOutdateold, Convert.ToString(dr["ManualTimeEntry_OutTime"]));
                                    }
                                    // Zero skips the Out half without an error record. The row is
                                    // still flagged at the end unless statusOut is true.
                                    if (gintShiftId != 0)
                                    {
                                        // Again called with the entry's original Out date rather
                                        // than the stepped-back date.
                                        GetLevelId(Convert.ToString(dr["SwipeCardNo"]), Convert.ToString(dr["ManualTimeEntry_OutDate"]));

                                        //check whether the record already exists
                                        DataTable dtCheck = CheckingEmployeeRecordAvailedForParticularDate(Convert.ToString(dr["SwipeCardNo"]), Convert.ToString(dr["ManualTimeEntry_OutReaderID"]), Convert.ToString(dr["ManualTimeEntry_OutDate"]), Convert.ToString(dr["ManualTimeEntry_OutTime"]), "O");
                                        // The Out half combines the existence check and the
                                        // null-reader check in one condition. A null reader still
                                        // reaches the existence check with an empty string.
                                        if (dtCheck.Rows.Count == 0 && dr["ManualTimeEntry_OutReaderID"] != DBNull.Value)
                                        {
                                            // Overwrites readerid from the In half. From here on,
                                            // every Out call uses the Out terminal's reader.
                                            readerid = GetReaderId(int.Parse(Convert.ToString(dr["ManualTimeEntry_OutReaderID"])));
                                            // An empty reader skips the Out half without an error
                                            // record.
                                            if (readerid != string.Empty)
                                            {
                                                string OutPunchValue = string.Empty;
                                                //To Get OutPunch value
                                                OutPunchValue = GetPunchValue(readerid, Convert.ToString(dr["ManualTimeEntry_OutPunchType"]));
                                                if (OutPunchValue == "")
                                                {
                                                    // Same handling as a missing In punch value: an
                                                    // error is recorded with source "M", and the row is
                                                    // still flagged.
                                                    WriteErrorDetailsToDB(Convert.ToString(dr["ManualTimeEntry_Id"]), "OutPunch Type is not created/not in active", "M");
                                                }
                                                else
                                                {
                                                    // Replaces the clock date set by the In half. Error
                                                    // logs for this row now show the Out half's clock
                                                    // date.
                                                    gstrClockDate = GetClockDate(Convert.ToString(dr["SwipeCardNo"]), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutTime"]), Culture).ToShortTimeString());

                                                    //To get ShiftType
                                                    bool blnShiftType;
                                                    // The shift type is resolved from the shift id found
                                                    // for the Out date. It may differ from the In half's
                                                    // shift type.
                                                    blnShiftType = GetShiftType(gintShiftId);

                                                    #region Shift Type - Day Shift
                                                    if (blnShiftType == false)
                                                    {
                                                        // The result is stored in statusIn, which this half
                                                        // reuses. It only decides the UpdateClockDate call
                                                        // just below.
                                                        statusIn = ReplaceAndInsert(Convert.ToString(dr["SwipeCardNo"]), readerid, DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutTime"]), Culture).ToShortTimeString(), OutPunchValue, Convert.ToString(dr["ManualTimeEntry_Reason"]).Replace("'", "''"), Convert.ToString(dr["Emp_Id"]), strClk_Status, 0);
                                                        //To cross check whether break in punch is avail in muster punch then only insert in muster
                                                        if (Convert.ToString(dr["ManualTimeEntry_OutPunchType"]) == "Break Out")
                                                        {
                                                            // Runs only for the exact text "Break Out".
                                                            MappingPunches(Convert.ToString(dr["SwipeCardNo"]), readerid, DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutTime"]), Culture).ToShortTimeString(), "Break Out", gstrClockDate);
                                                        }
                                                        // As on the In side, the clock date is updated only
                                                        // when ReplaceAndInsert returned false.
                                                        if (statusIn == false)
                                                        {
                                                            UpdateClockDate(Convert.ToString(dr["SwipeCardNo"]), readerid, DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutTime"]), Culture).ToShortTimeString(), OutPunchValue, blnShiftType, strClk_Status, Convert.ToString(dr["Clock_Address"]), Convert.ToString(dr["Latitude_value"]), Convert.ToString(dr["Longitude_value"]));
                                                        }
                                                    }
                                                    #endregion
                                                    else
                                                    {
                                                        #region Shift Type - Split
                                                        // Same duplicate logic as the In half, applied to
                                                        // the Out date and time with seconds included.
                                                        bolIgnoreDuplicate = false;
                                                        // Check Ignore duplicate flag
                                                        bolIgnoreDuplicate = CheckIgnoreDuplicate(blnShiftType, Convert.ToString(dr["SwipeCardNo"]), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutTime"]), Culture).ToLongTimeString(), gstrClockDate, "IO");
                                                        bool blnExactduplicate = false;
                                                        dt = new DataTable();
                                                        // A Count above zero in the first row marks the Out
                                                        // punch as an exact duplicate.
                                                        dt = CheckExactDuplicateRecordExists(Convert.ToString(dr["SwipeCardNo"]), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutTime"]), Culture).ToShortTimeString());
                                                        if (dt.Rows.Count > 0)
                                                        {
                                                            if (Convert.ToInt32(dt.Rows[0]["Count"]) > 0)
                                                            {
                                                                blnExactduplicate = true;
                                                            }
                                                        }
                                                        // When duplicates are not ignored, the
                                                        // entrance-mapping count decides the write, exactly
                                                        // as for the In half.
                                                        if (bolIgnoreDuplicate == false)
                                                        {
                                                            objdatatableemp = new DataTable();
                                                            objdatatableemp = CheckingDeviceMappingInEntrance(readerid, "C");
                                                            if (objdatatableemp.Rows.Count > 0)
                                                            {
                                                                // More than one mapping sends the punch to FreeScan.
                                                                // A count of zero writes nothing here.
                                                                if (Convert.ToInt32(objdatatableemp.Rows[0]["count"]) > 1)
                                                                {
                                                                    FreeScan(Convert.ToString(dr["SwipeCardNo"]), readerid, DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutTime"]), Culture).ToShortTimeString(), Convert.ToString(dr["ManualTimeEntry_Reason"]).Replace("'", "''"), Convert.ToString(dr["Emp_Id"]), strClk_Status);
                                                                }
                                                                // A single mapping sets the direction from that
                                                                // mapping's Type, not from the Out punch type the
                                                                // user entered.
                                                                if (Convert.ToInt32(objdatatableemp.Rows[0]["count"]) == 1)
                                                                {
                                                                    DataTable objdatatabletype = new DataTable();
                                                                    objdatatabletype = CheckingDeviceMappingInEntrance(readerid, "T");
                                                                    string inout = string.Empty;
                                                                    if (objdatatabletype.Rows.Count > 0)
                                                                    {
                                                                        inout = Convert.ToString(objdatatabletype.Rows[0]["Type"]);
                                                                        // "IN" in any case gives "I". Every other Type, such
                                                                        // as "Out", gives "O". No mapping row leaves the
                                                                        // value empty.
                                                                        inout = inout.ToUpper() == "IN" ? "I" : "O";
                                                                    }
                                                                    // Writes the mapped direction letter as the punch
                                                                    // value, with entry id 0.
                                                                    statusIn = ReplaceAndInsert(Convert.ToString(dr["SwipeCardNo"]), readerid, DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutTime"]), Culture).ToShortTimeString(), inout, Convert.ToString(dr["ManualTimeEntry_Reason"]).Replace("'", "''"), Convert.ToString(dr["Emp_Id"]), strClk_Status, 0);
                                                                    if (statusIn == false)
                                                                    {
                                                                        // Passes OutPunchValue to UpdateClockDate, while the
                                                                        // insert above used the direction letter.
                                                                        UpdateClockDate(Convert.ToString(dr["SwipeCardNo"]), readerid, DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutTime"]), Culture).ToShortTimeString(), OutPunchValue, blnShiftType, strClk_Status, Convert.ToString(dr["Clock_Address"]), Convert.ToString(dr["Latitude_value"]), Convert.ToString(dr["Longitude_value"]));
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // A void punch is written only if duplicates are
                                                            // ignored and no exact duplicate was found.
                                                            if (blnExactduplicate == false)
                                                            {
                                                                objdatatableemp = new DataTable();
                                                                objdatatableemp = CheckingDeviceMappingInEntrance(readerid, "T");
                                                                if (objdatatableemp.Rows.Count > 0)
                                                                {
                                                                    // A case-sensitive match, so "In" and "Out" are the
                                                                    // only Type values that produce a void punch.
                                                                    if (Convert.ToString(objdatatableemp.Rows[0]["Type"]) == "In")
                                                                    {
                                                                        InsertVoidPunches(Convert.ToString(dr["SwipeCardNo"]), readerid, DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutTime"]), Culture).ToLongTimeString(), Convert.ToString(dr["ManualTimeEntry_Reason"]).Replace("'", "''"), Convert.ToString(dr["Emp_Id"]), strClk_Status, "I");
                                                                    }
                                                                    if (Convert.ToString(objdatatableemp.Rows[0]["Type"]) == "Out")
                                                                    {
                                                                        InsertVoidPunches(Convert.ToString(dr["SwipeCardNo"]), readerid, DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutTime"]), Culture).ToLongTimeString(), Convert.ToString(dr["ManualTimeEntry_Reason"]).Replace("'", "''"), Convert.ToString(dr["Emp_Id"]), strClk_Status, "O");
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // Runs for every split-shift Out punch that reached
                                                        // this point, whichever branch above ran.
                                                        UpdateClockDate(Convert.ToString(dr["SwipeCardNo"]), readerid, DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutDate"]), Culture).ToShortDateString(), DateTime.Parse(Convert.ToString(dr["ManualTimeEntry_OutTime"]), Culture).ToShortTimeString(), OutPunchValue, blnShiftType, strClk_Status, Convert.ToString(dr["Clock_Address"]), Convert.ToString(dr["Latitude_value"]), Convert.ToString(dr["Longitude_value"]));
                                                        #endregion
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }
                                else
                                {
                                    statusOut = true;
                                }
                            }
                        }

                        // Stays false unless a half was future-dated. Rows whose halves were
                        // skipped for a missing shift, reader or punch value are still flagged
                        // here.
                        if (statusOut == false)
                        {
                            // Flags the entry by its id so the next fetch does not return it
                            // again.
                            UpdateRawDataFlag(Convert.ToInt32(dr["ManualTimeEntry_Id"]), 2, 0, 1, "M");
                        }

                    }
                    catch (Exception ex)
                    {
                        // Commas are removed from the message before it is stored in the database.
                        // The full exception text goes to the event log.
                        string strerr = ex.Message.Replace(",", "");
                        // gstrClockDate may still hold an earlier row's value if the failure
                        // happened before it was assigned for this row.
                        WriteErrorToEventLog("CollectRawData", "function : ManualTimeEntry ; SwipeCardNo : " + dr["SwipeCardNo"].ToString() + "; Date : " + gstrClockDate + "; Error : " + ex.ToString());
                        // Stored with source "MU", which is separate from the "M" used for missing
                        // punch types.
                        WriteErrorDetailsToDB(Convert.ToString(dr["ManualTimeEntry_Id"]), strerr, "MU");
                    }

                }

            }
            catch (Exception ex)
            {
                // Reached only when the initial fetch fails, because each row's failures are
                // caught inside the loop.
                WriteErrorToEventLog("collectRawData", "ManualTimeEntry ; Error : " + ex.ToString());

          }
        }
        #endregion

        #region To check the availability of  raw punch for entered Manual date and Time
        /// <summary>
        /// Runs Proc_TA_CheckingEmployeeRecordAvailedForParticularDate with the card number,
        /// reader, date, time and direction ("I" or "O"). The caller treats any returned row as an
        /// existing punch.
        /// </summary>
        public DataTable CheckingEmployeeRecordAvailedForParticularDate(string inClk_EmpId, string InReaderID, string InDate, string InTime, string type)
        {
            DataTable Dtresult = new DataTable();
            try
            {
                SqlParameter logSQL1 = new SqlParameter("@inClk_EmpId", inClk_EmpId);
                SqlParameter logSQL2 = new SqlParameter("@InReaderID", InReaderID);
                SqlParameter logSQL3 = new SqlParameter("@InDate", InDate);
                SqlParameter logSQL4 = new SqlParameter("@InTime", InTime);
                SqlParameter logSQL5 = new SqlParameter("@type", type);
              
                // Parameters are matched by name, so the order of this array does not matter to
                // the procedure call.
                SqlParameter[] plogSQL = { logSQL1,logSQL2,logSQL3,logSQL4,logSQL5};
                Dtresult = objDatafunction.GettingDatasetUsingParameter(plogSQL, "Proc_TA_CheckingEmployeeRecordAvailedForParticularDate");
            }
            catch (Exception ex)
            {
                // Logs the reader and direction, then rethrows with the original stack, so the
                // per-row catch in ManualTimeEntry records the failure.
                WriteErrorToEventLog("collectRawData", "CheckingEmployeeRecordAvailedForParticularDate ; DeviceId : " + InReaderID + "; Type : " + type + "; Error : " + ex.ToString());
                throw;
            }

            // Returns the empty table created above if the procedure gives no result table.
            return Dtresult;
        }
        #endregion

        #region To get get reader id using terminal id
        /// <summary>
        /// Turns a numeric terminal id into the reader id string from Proc_TA_GetReaderDetails. An
        /// empty string means no reader was found.
        /// </summary>
        public string GetReaderId(int inTerminalId)
        {
            string strResult = string.Empty;
            try
            {
                // The terminal id is passed as an integer parameter, so the caller must parse it
                // first.
                SqlParameter logSQL1 = new SqlParameter("@inTerminalId", inTerminalId);

                SqlParameter[] plogSQL = { logSQL1 };
                strResult = objDatafunction.GettingScalarValueUsingParameter(plogSQL, "Proc_TA_GetReaderDetails");
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "function : GetReaderId ; TerminalId : " + inTerminalId + "; Error : " + ex.ToString());
                // Rethrows after logging, so a lookup failure goes to ManualTimeEntry's per-row
                // catch instead of returning an empty reader id.
                throw ex;
            }
            // Whatever scalar the procedure returns is passed through unchanged. ManualTimeEntry
            // checks only for an empty value.
            return strResult;
        }
        #endregion

        #region To get punch vlaue
        /// <summary>
        /// Resolves the punch value for a reader and a punch type name through
        /// Proc_TA_GetPunchValue. ManualTimeEntry treats an empty result as an inactive or missing
        /// punch type.
        /// </summary>
        public string GetPunchValue(string inClk_DeviceId, string inPunchType)
        {
            string strResult = string.Empty;
            try
            {
                SqlParameter logSQL1 = new SqlParameter("@inClk_DeviceId", inClk_DeviceId);
                SqlParameter logSQL2 = new SqlParameter("@inPunchType", inPunchType);
        
                // The array holds just these two named parameters, in the form the data helper's
                // scalar call expects.
                SqlParameter[] plogSQL = { logSQL1, logSQL2 };
                strResult = objDatafunction.GettingScalarValueUsingParameter(plogSQL, "Proc_TA_GetPunchValue");              
            }
            catch (Exception ex)
            {
               
                WriteErrorToEventLog("collectRawData", "GetPunchValue ; DeviceId : " + inClk_DeviceId + "; PunchType : " + inPunchType + "; Error : " + ex.ToString());
                // Rethrows after logging the device and punch type, so the row's catch stores the
                // error with source "MU".
                throw;
            }
            // Returns the scalar as text. An empty string sends ManualTimeEntry down its
            // error-record branch.
            return strResult;
        }
        #endregion
    }
}
