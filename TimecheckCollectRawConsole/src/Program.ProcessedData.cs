using CMITech.UMXClient;
using Microsoft.Win32;
using Npgsql;
using ResultCollection_Console;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;

namespace TimecheckCollectRawConsole
{
    partial class Program
    {
        /// <summary>
        /// Inserts or updates the out details.
        /// </summary>
        /// <param name="inClk_EmpId">The in CLK_ emp identifier.</param>
        /// <param name="inClk_DeviceId">The in CLK_ device identifier.</param>
        /// <param name="inClk_Date">Date of the in CLK_.</param>
        /// <param name="inClk_Time">The in CLK_ time.</param>
        /// <param name="inType">Type of the in.</param>
        /// <param name="inClk_Remarks">The in CLK_ remarks.</param>
        /// <param name="inClk_User">The in CLK_ user.</param>
        /// <param name="inClk_Status">The in CLK_ status.</param>
        /// <param name="inInDeviceId">The in in device identifier.</param>
        public void InsertUpdateOutDetails(string inClk_EmpId, string inClk_DeviceId, string inClk_Date, string inClk_Time, string inType, string inClk_Remarks, string inClk_User, string inClk_Status, string inInDeviceId)
        {
            DataTable dtblCheckingExp;

            DataTable dtblCheckingData = new DataTable();
            string stroutclockdate = string.Empty, stroutclocktime = string.Empty, strindate = string.Empty;
            string stroutdeviceid = string.Empty, strClk_New_InDateTime = string.Empty, strType = string.Empty,
                strdataInorOut = "N";
            

            try
            {
                strType = inType;
                stroutdeviceid = inInDeviceId;
                // An empty in-device identifier skips the whole method, so nothing is inserted or
                // updated.
                if (stroutdeviceid != string.Empty)
                {
                    strClk_New_InDateTime = DateTime.Parse(inClk_Date, Culture).ToShortDateString() + ' ' + inClk_Time;

                    //Checking Already Punches present or not for the Punch Date
                    dtblCheckingData = CheckingDataAlreadyExists(inClk_EmpId, stroutdeviceid, strClk_New_InDateTime, DateTime.Parse(gstrClockDate, Culture).ToShortDateString(), "O");
                    // With no punch already present for this date, the out is stored as a new row.
                    if (dtblCheckingData.Rows.Count == 0)
                    {
                        strdataInorOut = "Y";
                    }
                    else
                    {
                        // If the existing row has no in date or time, strdataInorOut stays "N" and
                        // the out punch is neither inserted nor updated.
                        if (dtblCheckingData.Rows[0]["Clk_InDate"] != DBNull.Value && dtblCheckingData.Rows[0]["Clk_InTime"] != DBNull.Value)
                        {
                            if (Convert.ToString(dtblCheckingData.Rows[0]["Clk_InDate"]) != string.Empty &&
                            Convert.ToString(dtblCheckingData.Rows[0]["Clk_InTime"]) != string.Empty)
                            {
                                string strInDateTime;
                                strInDateTime = DateTime.Parse(Convert.ToString(dtblCheckingData.Rows[0]["Clk_InDate"]), Culture).ToShortDateString() + " " + DateTime.Parse(Convert.ToString(dtblCheckingData.Rows[0]["Clk_InTime"]), Culture).ToLongTimeString();
                                // An unmapped punch between the stored in and this out means they
                                // do not pair, so a separate out row is inserted. Otherwise the
                                // out is written onto the existing row found by Clk_Id.
                                dtblCheckingExp = CheckingAnyNonMappedDataExists(strInDateTime, strClk_New_InDateTime, inClk_EmpId, "O");
                                // This assumes the query always returns one row with a RecordCount
                                // column.
                                if (Convert.ToInt32(dtblCheckingExp.Rows[0]["RecordCount"]) > 0)
                                {
                                    strdataInorOut = "Y";
                                }
                                else
                                {
                                    UpdateInAndOutDetailsIntoClockDetails(inClk_DeviceId, DateTime.Parse(inClk_Date, Culture).ToShortDateString(),
                                        inClk_Time, strType, inClk_Remarks, inClk_User, string.Empty, inClk_Status,
                                        Convert.ToString(dtblCheckingData.Rows[0]["Clk_Id"]), "O",
                                         RecordFromClockdetails, strPunchTypeRemarksId);


                                }
                            }
                        }
                    }
                    if (strdataInorOut == "Y")
                    {
                        InsertOutDetails(inClk_EmpId, inClk_DeviceId,
                        DateTime.Parse(inClk_Date, Culture).ToShortDateString(), inClk_Time,
                        strType, inClk_Remarks, inClk_User, inClk_Status);

                    }
                }
                
            }
            catch (Exception ex)
            {
                string sProcess = "CollectRawData";
                // The error is logged only, so the punch is dropped without stopping the caller.
                WriteErrorToEventLog(sProcess, "InsertUpdateOutDetails(SwipeCardNo: " + inClk_EmpId + ";DeviceID: " + inClk_DeviceId +
                                   ";Date: " + inClk_Date + ";Time: " + inClk_Time + ";Type: " + inType + ";InDeviceId: " + inInDeviceId + ");Error : " + ex.ToString());
            }

        }
        /// <summary>
        /// Sends a punch to the database procedure that pairs it with its corresponding punches.
        /// </summary>
        public void MappingPunches(string inClk_EmpId, string inClk_DeviceId, string inClk_Date, string inClk_Time, string inClk_Type,string clk_date)
        {
            try
            {
                SqlParameter p1 = new SqlParameter("@clk_empid", inClk_EmpId);
                SqlParameter p2 = new SqlParameter("@clk_InOrOutDeviceId", inClk_DeviceId);
                SqlParameter p3 = new SqlParameter("@clk_InOrOutDate", inClk_Date);
                SqlParameter p4 = new SqlParameter("@clk_InOrOutTime", inClk_Time);
                SqlParameter p5 = new SqlParameter("@clk_InOrOutPunchType", inClk_Type);
                SqlParameter p6 = new SqlParameter("@clk_date", clk_date);
                SqlParameter[] sp = { p1, p2, p3, p4, p5 ,p6 };

                // Failures are logged with ex.Message only and are not rethrown.
                objDatafunction.ExecuteQueryUsingParameter(sp, "Proc_Ta_MappingCorrespondingPunches");
            }
            catch (Exception ex)
            {
                string sProcess = "CollectRawData";
                WriteErrorToEventLog(sProcess, "MappingPunches(Empid:" + inClk_EmpId + ";InOrOutDeviceId:" + inClk_DeviceId + ";Clk_Date:" + inClk_Date + ";Clk_Time:" + inClk_Time +
                   ";Clk_Type:" + inClk_Type + ";Clk_Date:" + clk_date + ");\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Updates the clock date.
        /// </summary>
        /// <param name="inClk_EmpId">The in CLK_ emp identifier.</param>
        /// <param name="inClk_DeviceId">The in CLK_ device identifier.</param>
        /// <param name="inClk_Date">Date of the in CLK_.</param>
        /// <param name="inClk_Time">The in CLK_ time.</param>
        /// <param name="inClk_Type">Type of the in CLK_.</param>
        /// <param name="inShiftType">if set to <c>true</c> [in shift type].</param>
        /// <param name="strClk_Status">The string CLK_ status.</param>
        /// <param name="clockAddress">The clock address.</param>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        public void UpdateClockDate(string inClk_EmpId, string inClk_DeviceId, string inClk_Date, string inClk_Time, string inClk_Type,
            bool inShiftType, string strClk_Status, string clockAddress, string latitude, string longitude)
        {
            string strServer = string.Empty, strDatabase = string.Empty, strUsername = string.Empty, strPassword = string.Empty;
            string strInorOut = string.Empty, strEquPunchType = string.Empty, strPunchType = string.Empty;
            
            try
            {

                strPunchType = GetPunchType(inClk_DeviceId, inClk_Type);

                strEquPunchType = GetEquivalentPunchType(strPunchType,"T");
                // gintShiftId is stored in a field rather than passed on. ClockProcess reads it to
                // filter the shift and to write the processed row, so it must be set before
                // ClockProcess runs. -1 means no shift for the date and sends the punch to
                // WeeklyOffProcess.
                gintShiftId = GetShiftId(inClk_EmpId, gstrClockDate, inClk_Time);

                if (gintShiftId != -1)
                {
                    if (!inShiftType)
                    {
                        // ClockProcess works on gstrClockDate, the date used for the shift lookup,
                        // while WeeklyOffProcess below gets the punch's own inClk_Date.
                        ClockProcess(inClk_EmpId, inClk_DeviceId, gstrClockDate, inClk_Time, strPunchType, strEquPunchType,clockAddress,latitude,longitude);
                    }
                    else
                    {
                        // A punch flagged by inShiftType counts as both in and out, and the in
                        // pass runs first. ClockProcess logs its own errors without rethrowing, so
                        // the out pass still runs after a failed in pass.
                        ClockProcess(inClk_EmpId, inClk_DeviceId, gstrClockDate, inClk_Time, strPunchType, "I", clockAddress, latitude, longitude);
                        ClockProcess(inClk_EmpId, inClk_DeviceId, gstrClockDate, inClk_Time, strPunchType, "O", clockAddress, latitude, longitude);
                    }
                }
                else
                {
                    if (!inShiftType)
                    {
                        WeeklyOffProcess(inClk_EmpId, inClk_Date, inClk_Time, strEquPunchType,clockAddress,latitude,longitude);
                    }
                    else
                    {
                        WeeklyOffProcess(inClk_EmpId, inClk_Date, inClk_Time, "I", clockAddress, latitude, longitude);
                        WeeklyOffProcess(inClk_EmpId, inClk_Date, inClk_Time, "O", clockAddress, latitude, longitude);
                    }
                }

            }
            catch (Exception ex)
            {
                string sProcess = "CollectRawData";
                WriteErrorToEventLog(sProcess, "UpdateClockDate(SwipeCardNo: " + inClk_EmpId + ";DeviceID: " + inClk_DeviceId +
                                   ";Date: " + inClk_Date + ";Time: " + inClk_Time + ";Type: " + inClk_Type + ");Error : " + ex.ToString());
                // The error is logged here and then rethrown, so the caller still sees the
                // failure.
                throw ex;
            }
        }

        /// <summary>
        /// Recomputes one side of the day's processed attendance, "I" from the first in or "O" from
        /// the last out, including late-in or early-leaving minutes. It expects gintShiftId to be
        /// set already, and any other inType writes no processed row.
        /// </summary>
        public void ClockProcess(string inClk_EmpId, string inClk_DeviceId, string inClockDate,
            string inClk_Time, string inPunchType, string inType,string clockAddress,string latitude,string longitude)
        {
            int intRestrictedHalfDayCount = 0;
            DataTable dtblCheckingProcessData;
            
            try
            {
                DataTable dtblPermissionDetails = new DataTable();
                DataTable dtblPermissionAvailedInFirstHalf = new DataTable();
                
                string strSwipeCardNo = string.Empty, strCalStartDate = string.Empty, strCalEndDate = string.Empty;

                string strPunchType = string.Empty, strNewSwipeCardNo = inClk_EmpId, strFirstIn = string.Empty;

                string strShift_StartTime = string.Empty, strFirstHalf_EndTime = string.Empty, strSecondHalf_StartTime = string.Empty, 
                strLastOut = string.Empty, strShift_EndTime = string.Empty, strGracetowork_Earlyby = string.Empty, strGracetowork_Late = string.Empty;


                string strClk_Date = string.Empty, strClk_DeviceId = string.Empty, strClk_Time = string.Empty,
               strPermissionFromTime = string.Empty, strType = string.Empty, strCompoffDate = string.Empty, strPermission_ApplyFor = string.Empty, strpermissions = string.Empty;

                System.DateTime dtmShift_StartTime;
                dtmShift_StartTime = default(System.DateTime);

                intRestrictedHalfDayCount = CheckForHoliday(DateTime.Parse(inClockDate, Culture));
                strPunchType = inPunchType;
                strType = inType;
                
                // The filter is set on the shared default view of gdtShift and stays set after
                // this call. ToTable copies the matching rows, and only the first of them is used.
                gdtShift.DefaultView.RowFilter = "Shift_Id = " + gintShiftId;
                DataTable dtblShift = gdtShift.DefaultView.ToTable();
                if (dtblShift.Rows.Count > 0)
                {
                    if (dtblShift.Rows[0]["Shift_StartTime"] != DBNull.Value && Convert.ToString(dtblShift.Rows[0]["Shift_StartTime"]) != string.Empty)
                    {
                        dtmShift_StartTime = DateTime.Parse(inClockDate + " " +
         Convert.ToString(dtblShift.Rows[0]["Shift_StartTime"]), Culture);
                    }
                }

                dtblPermissionDetails = CheckPermissionAppliedorNot(inClk_EmpId, DateTime.Parse(inClockDate, Culture));

                DataTable dtblLeaveInfo = new DataTable();

                dtblLeaveInfo = CheckLeaveAppliedorNot(inClk_EmpId, DateTime.Parse(inClockDate, Culture));

                if (dtblShift.Rows.Count > 0)
                {
                    if (strType == "I") // IN TIME START HERE
                    {
                        strFirstHalf_EndTime = string.Empty;
                        
                        strFirstIn = GetFirstIn(inClk_EmpId, inClockDate);                        
                        
                        if (strFirstIn != string.Empty)
                        {
                            // Without a permission row this table stays empty, which the code
                            // below reads as no permission at the shift start.
                            if (dtblPermissionDetails.Rows.Count > 0)
                            {
                                dtblPermissionAvailedInFirstHalf = CheckingPermissionAvailedDuringShiftStartTime(gintShiftId, inClockDate + " " + Convert.ToString(dtblShift.Rows[0]["Shift_StartTime"]), Convert.ToString(dtblPermissionDetails.Rows[0]["Permission_FromTime"]), Convert.ToString(dtblPermissionDetails.Rows[0]["Permission_ToTime"]));
                            }

                            //if Leave Availed from 1st half then In time should be calculated from 2nd half
                            if (dtblLeaveInfo.Rows.Count > 0)
                            {
                                // Only the first leave row is read, and only the exact text "First
                                // half" changes the expected in. Any other session keeps the rules
                                // below.
                                if (Convert.ToString(dtblLeaveInfo.Rows[0]["Leave_SessionFrom"]) == "First half")
                                {
                                    strSecondHalf_StartTime = Convert.ToString(dtblShift.Rows[0]["Shift_SecondHalf_StartTime"]);
                                }
                            }

                            //if leave not availed from 1st half then depends upon permission,calculation of the In time should handle
                            if (strSecondHalf_StartTime == string.Empty)
                            {
                                if (dtblPermissionAvailedInFirstHalf.Rows.Count > 0)
                                {
                                    // These times are compared as short time strings, so date
                                    // parts are ignored. A permission ending at the first-half end
                                    // moves the expected in to the second-half start. One ending
                                    // at the second break start moves it to that break's end. Any
                                    // other end time becomes the expected in itself.
                                    if (DateTime.Parse(Convert.ToString(dtblPermissionDetails.Rows[0]["Permission_ToTime"]), Culture).ToShortTimeString() == DateTime.Parse(Convert.ToString(dtblShift.Rows[0]["Shift_FirstHalf_EndTime"]), Culture).ToShortTimeString())
                                    {
                                        strSecondHalf_StartTime = Convert.ToString(dtblShift.Rows[0]["Shift_SecondHalf_StartTime"]);
                                    }
                                    else if (dtblShift.Rows[0]["Shift_BreakStartTime2"] != DBNull.Value && Convert.ToString(dtblShift.Rows[0]["Shift_BreakStartTime2"]) != string.Empty)
                                    {
                                        if (DateTime.Parse(Convert.ToString(dtblPermissionDetails.Rows[0]["Permission_ToTime"]), Culture).ToShortTimeString() == DateTime.Parse(Convert.ToString(dtblShift.Rows[0]["Shift_BreakStartTime2"]), Culture).ToShortTimeString())
                                        {
                                            strSecondHalf_StartTime = Convert.ToString(dtblShift.Rows[0]["Shift_BreakEndTime2"]);
                                        }
                                        else
                                        {
                                            strSecondHalf_StartTime = DateTime.Parse(Convert.ToString(dtblPermissionDetails.Rows[0]["Permission_ToTime"]), Culture).ToShortTimeString();
                                        }
                                    }
                                    else
                                    {
                                        strSecondHalf_StartTime = DateTime.Parse(Convert.ToString(dtblPermissionDetails.Rows[0]["Permission_ToTime"]), Culture).ToShortTimeString();
                                    }
                                }
                                else
                                {

                                }
                            }



                            // If neither leave nor permission moved the expected in, it falls back
                            // to the shift start. If that is missing too, late-in is not
                            // calculated.
                            if (strSecondHalf_StartTime == string.Empty)
                            {
                                if (dtblShift.Rows[0]["Shift_StartTime"] != DBNull.Value && Convert.ToString(dtblShift.Rows[0]["Shift_StartTime"]) != string.Empty)
                                {
                                    strSecondHalf_StartTime = Convert.ToString(dtblShift.Rows[0]["Shift_StartTime"]);
                                }
                            }

                            //Calculating Grace Time To Work and Late In Hours
                            TimeSpan tsTimeDifference = new TimeSpan();

                            string strGraceInTime = "00:00";
                            double lngInMinutes = 0.00;

                            // When CheckForHoliday returns 1, the late-in calculation is skipped
                            // and the in is stored with "00:00" and 0 minutes.
                            if (intRestrictedHalfDayCount != 1)
                            {
                                //Calculating Late In

                                if (strSecondHalf_StartTime != string.Empty)
                                {

                                    string strShift_GraceInTime = "00:00";

                                    DateTime dtmCalculateLateIn = default(DateTime);

                                    DateTime dtmGracetowork_inTime = DateTime.Parse(inClockDate + " " + strSecondHalf_StartTime, Culture);

                                    // strFirstIn has to carry its date, because it is compared
                                    // with a time on inClockDate. DateTime.Parse would give a
                                    // time-only string the current date.
                                    DateTime dtmIN = DateTime.Parse(strFirstIn, Culture);

                                    if (dtblShift.Rows[0]["Shift_GraceInTime"] != DBNull.Value && Convert.ToString(dtblShift.Rows[0]["Shift_GraceInTime"]) != string.Empty)
                                    {
                                        strShift_GraceInTime = Convert.ToString(dtblShift.Rows[0]["Shift_GraceInTime"]);
                                    }
                                    // The grace is parsed as a clock time and its TimeOfDay is
                                    // added as a duration, so "00:10" adds 10 minutes. A missing
                                    // grace stays "00:00", which makes any in after the start time
                                    // late.
                                    dtmCalculateLateIn = dtmGracetowork_inTime.Add(DateTime.Parse(strShift_GraceInTime, Culture).TimeOfDay);
                                    if (dtmIN > dtmCalculateLateIn)
                                    {
                                        // Lateness is measured from the start time, not from start
                                        // plus grace; the grace only decides whether it counts.
                                        // With start 09:00, grace 00:10 and first in 09:25, the
                                        // 09:10 threshold is passed and 25 minutes are recorded,
                                        // not 15.
                                        tsTimeDifference = dtmIN.Subtract(dtmGracetowork_inTime);
                                        // Drops the fractional minutes by cutting the text at the
                                        // last ".", so 25.5 becomes 25. A whole value has no "."
                                        // and is parsed as it is.
                                        if (Convert.ToString(tsTimeDifference.TotalMinutes).Contains("."))
                                            lngInMinutes = double.Parse(Convert.ToString(tsTimeDifference.TotalMinutes).Remove(Convert.ToString(tsTimeDifference.TotalMinutes).LastIndexOf(".")));
                                        else
                                            lngInMinutes = double.Parse(Convert.ToString(tsTimeDifference.TotalMinutes));

                                        strGraceInTime = GetTotalHours(tsTimeDifference);
                                    }

                                }


                            }

                            dtblCheckingProcessData = CheckingDataAlreadyExistsInProcessedData(inClk_EmpId, inClockDate, "I");
                            if (dtblCheckingProcessData.Rows.Count == 0)
                            {
                                InsertAndUpdateProcessedData(inClk_EmpId, inClockDate, gintShiftId, DateTime.Parse(strFirstIn, Culture).ToShortTimeString(), "Present", strClk_Status, "I", strGraceInTime, lngInMinutes,clockAddress);
                            }
                            else
                            {
                                // When this punch is not the day's first in, the notation already
                                // stored is kept instead of this punch's status. The test compares
                                // strings, so inClk_Time only matches if it uses the same short
                                // time format as ToShortTimeString.
                                if (inClk_Time != DateTime.Parse(strFirstIn, Culture).ToShortTimeString())
                                {
                                    if (Convert.ToString(dtblCheckingProcessData.Rows[0]["InNotation"]) != string.Empty)
                                    {
                                        // strClk_Status is declared outside this method, so the
                                        // value assigned here stays for later calls until
                                        // something reassigns it.
                                        strClk_Status = Convert.ToString(dtblCheckingProcessData.Rows[0]["InNotation"]);
                                    }
                                }

                                // The update uses the employee code and date stored in the
                                // existing row, not the values passed in. "UI" updates the in
                                // side, while "I" above inserts it.
                                InsertAndUpdateProcessedData(Convert.ToString(dtblCheckingProcessData.Rows[0]["Employee_Code_Id"]), Convert.ToString(dtblCheckingProcessData.Rows[0]["Date"]), gintShiftId, DateTime.Parse(strFirstIn, Culture).ToShortTimeString(), "Present", strClk_Status, "UI", strGraceInTime, lngInMinutes, clockAddress);

                            }


                        }

                    }
                    else if (strType == "O") // OUT TIME START HERE
                    {
                        strSecondHalf_StartTime = string.Empty;                        
                        strLastOut = GetLastOut(inClk_EmpId, inClockDate);
                        
                        if (strLastOut != string.Empty)
                        {
                            if (dtblPermissionDetails.Rows.Count > 0)
                            {
                                // For the out side, the shift end time is sent in the parameter
                                // named @Shift_StartTime.
                                dtblPermissionAvailedInFirstHalf = CheckingPermissionAvailedDuringShiftStartTime(gintShiftId, inClockDate + " " + Convert.ToString(dtblShift.Rows[0]["Shift_EndTime"]), Convert.ToString(dtblPermissionDetails.Rows[0]["Permission_FromTime"]), Convert.ToString(dtblPermissionDetails.Rows[0]["Permission_ToTime"]));
                            }

                            //if Leave Availed from 2nd half then Out time should be calculated from 1st half
                            if (dtblLeaveInfo.Rows.Count > 0)
                            {
                                // Only the exact text "Second half" moves the expected out to the
                                // first-half end.
                                if (Convert.ToString(dtblLeaveInfo.Rows[0]["Leave_SessionFrom"]) == "Second half")
                                {
                                    strFirstHalf_EndTime = Convert.ToString(dtblShift.Rows[0]["Shift_FirstHalf_EndTime"]);
                                }
                            }

                            //if leave not availed from 2nd half then depends upon permission,calculation of the Out time should handle
                            if (strFirstHalf_EndTime == string.Empty)
                            {
                                if (dtblPermissionAvailedInFirstHalf.Rows.Count > 0)
                                {
                                    // A permission overlapping the shift end makes its start the
                                    // expected out. With end 18:00, permission 16:00 to 18:00,
                                    // zero grace and last out 15:50, 10 minutes early are
                                    // recorded, not 130.
                                    strFirstHalf_EndTime = DateTime.Parse(Convert.ToString(dtblPermissionDetails.Rows[0]["Permission_FromTime"]), Culture).ToShortTimeString();
                                }
                                else
                                {
                                    if (dtblShift.Rows[0]["Shift_EndTime"] != DBNull.Value && Convert.ToString(dtblShift.Rows[0]["Shift_EndTime"]) != string.Empty)
                                    {
                                        strFirstHalf_EndTime = Convert.ToString(dtblShift.Rows[0]["Shift_EndTime"]);
                                    }
                                }
                            }


                            //Calculating Early leaving Time
                            TimeSpan tsTimeDifference = new TimeSpan();

                            string strGraceOutTime = "00:00";
                            double lngOutMinutes = 0.00;
                            // The same rule applies to early leaving: on a count of 1, the out is
                            // stored with "00:00" and 0 minutes.
                            if (intRestrictedHalfDayCount != 1)
                            {
                                if (strFirstHalf_EndTime != string.Empty)
                                {

                                    DateTime dtmCalculateEarlyLeaving = default(DateTime);
                                    string strShift_GraceOutTime = "00:00";

                                    DateTime dtmEndTime = DateTime.Parse(inClockDate + " " + strFirstHalf_EndTime, Culture);

                                    DateTime dtmOut = DateTime.Parse(strLastOut, Culture);


                                    //Night shift starts in p.m. and ends on the next day

                                    string strStartTime = dtmShift_StartTime.ToString("hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
                                    string strEndTime = dtmEndTime.ToString("hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);

                                    // With the invariant culture and the "hh:mm:ss tt" format, the
                                    // AM/PM designator always sits at index 9, as in "09:30:00
                                    // PM". A shift that starts in PM and ends in AM crosses
                                    // midnight, so its end moves to the next day: a 21:00 to 06:00
                                    // shift on the 10th ends at 06:00 on the 11th. If the shift
                                    // row had no start time, dtmShift_StartTime is still
                                    // default(DateTime), which formats as "12:00:00 AM", so no
                                    // rollover happens.
                                    if (strStartTime.Substring(9, 2) == "PM" && strEndTime.Substring(9, 2) == "AM")
                                    {
                                        dtmEndTime = dtmEndTime.AddDays(1);
                                    }

                                    if (dtblShift.Rows[0]["Shift_GraceOutTime"] != DBNull.Value && Convert.ToString(dtblShift.Rows[0]["Shift_GraceOutTime"]) != string.Empty)
                                    {
                                        strShift_GraceOutTime = Convert.ToString(dtblShift.Rows[0]["Shift_GraceOutTime"]);
                                    }
                                    dtmCalculateEarlyLeaving = dtmEndTime.Subtract(DateTime.Parse(strShift_GraceOutTime, Culture).TimeOfDay);
                                    if (dtmOut < dtmCalculateEarlyLeaving)
                                    {
                                        // Early leaving is measured from the end time, not from
                                        // end minus grace. With end 18:00, grace 00:15 and last
                                        // out 17:30, the out is before 17:45, so 30 minutes are
                                        // recorded.
                                        tsTimeDifference = dtmEndTime.Subtract(dtmOut);
                                        if (Convert.ToString(tsTimeDifference.TotalMinutes).Contains("."))
                                            lngOutMinutes = double.Parse(Convert.ToString(tsTimeDifference.TotalMinutes).Remove(Convert.ToString(tsTimeDifference.TotalMinutes).LastIndexOf(".")));
                                        else
                                            lngOutMinutes = double.Parse(Convert.ToString(tsTimeDifference.TotalMinutes));

                                        strGraceOutTime = GetTotalHours(tsTimeDifference);
                                    }
                                }
                            }

                            dtblCheckingProcessData = CheckingDataAlreadyExistsInProcessedData(inClk_EmpId, inClockDate, "O");

                            if (dtblCheckingProcessData.Rows.Count == 0)
                            {
                                // Out values travel in the parameters named Intime, LateIn and
                                // LateInMins. "IO" inserts the out side and "UO" below updates it.
                                InsertAndUpdateProcessedData(inClk_EmpId, inClockDate, gintShiftId, DateTime.Parse(strLastOut, Culture).ToShortTimeString(), "Present", strClk_Status, "IO", strGraceOutTime, lngOutMinutes, clockAddress);

                            }
                            else
                            {
                                if (inClk_Time != DateTime.Parse(strLastOut, Culture).ToShortTimeString())
                                {
                                    if (Convert.ToString(dtblCheckingProcessData.Rows[0]["OutNotation"]) != string.Empty)
                                    {
                                        strClk_Status = Convert.ToString(dtblCheckingProcessData.Rows[0]["OutNotation"]);
                                    }
                                }
                                InsertAndUpdateProcessedData(Convert.ToString(dtblCheckingProcessData.Rows[0]["Employee_Code_Id"]), Convert.ToString(dtblCheckingProcessData.Rows[0]["Date"]), gintShiftId, DateTime.Parse(strLastOut, Culture).ToShortTimeString(), "Present", strClk_Status, "UO", strGraceOutTime, lngOutMinutes, clockAddress);

                            }


                        }

                    }
                }
                // This runs for every call that reaches it, even when no shift row, first in or
                // last out was found. It does not run after an exception above.
                UpdateProcessFlagFromPrevToNextDay(inClk_EmpId, DateTime.Parse(inClockDate, Culture).ToShortDateString());

            }

            catch (Exception ex)
            {
                string sProcess = "CollectRawData";
                // Errors are logged and not rethrown, so callers carry on as if the punch had been
                // processed.
                WriteErrorToEventLog(sProcess, "ClockProcess ; SwipeCardNo : " + inClk_EmpId + "; DeviceID : " + inClk_DeviceId + "; Date : " + inClockDate +
                    "; Time : " + inClk_Time + "; PunchType : " + inPunchType + " ; Type " + inType + "; Error : " + ex.ToString());
            }
        }
        public DataTable CheckPermissionAppliedorNot(string inEmployeeCodeId, DateTime dtmDate)
        {
            DataTable dtbl = new DataTable();

            try
            {
                SqlParameter p1 = new SqlParameter("@inEmployee_Code_Id", inEmployeeCodeId);
                SqlParameter p3 = new SqlParameter("@dtmDate", dtmDate);

                SqlParameter[] sp = { p1, p3 };

                dtbl = objDatafunction.GettingDatasetUsingParameter(sp, "Proc_Ta_GettingPermissionDetailsForService");
            }
            catch (Exception ex)
            {
                string sProcess = "CollectRawData";
                WriteErrorToEventLog(sProcess, "CheckPermissionAppliedorNot(SwipeCardNo: " + inEmployeeCodeId + ";Date: " + dtmDate +
                                    ");Error : " + ex.ToString());
                // The error is rethrown, and this lookup runs before any processed row is written,
                // so a failure leaves the day untouched.
                throw;
            }

            return dtbl;
        }
        public DataTable CheckLeaveAppliedorNot(string inEmployeeCodeId, DateTime dtmDate)
        {
            DataTable dtbl = new DataTable();

            try
            {
                SqlParameter p1 = new SqlParameter("@inEmployee_Code_Id", inEmployeeCodeId);
                SqlParameter p2 = new SqlParameter("@dtmDate", dtmDate);

                SqlParameter[] sp = { p1, p2 };

                dtbl = objDatafunction.GettingDatasetUsingParameter(sp, "Proc_Ta_SelectLeaveDetailsForService");
            }
            catch (Exception ex)
            {
                string sProcess = "CollectRawData";
                WriteErrorToEventLog(sProcess, "CheckLeaveAppliedorNot(SwipeCardNo: " + inEmployeeCodeId + ";Date: " + dtmDate +
                                    ");Error : " + ex.ToString());
                // The error is rethrown, with the same effect as for the permission lookup.
                throw;
            }

            return dtbl;
        }

        public string GetFirstIn(string inSwipeCardNo, string inDate)
        {
            string strFirstIn = string.Empty;

            try
            {
                DataTable dtblCal = new DataTable();
                SqlParameter p1 = new SqlParameter("@inSwipeCardNo", inSwipeCardNo);
                SqlParameter p2 = new SqlParameter("@inDate", inDate);
                SqlParameter[] sp = { p1, p2 };

                dtblCal = objDatafunction.GettingDatasetUsingParameter(sp, "Proc_Ta_GetFirstInDetailsForService");

                // With no row or an empty FirstIn the result is an empty string, and ClockProcess
                // then skips the in side entirely.
                if (dtblCal.Rows.Count > 0)
                {
                    if (dtblCal.Rows[0]["FirstIn"] != DBNull.Value && dtblCal.Rows[0]["FirstIn"].ToString() != string.Empty)
                    {
                        strFirstIn = dtblCal.Rows[0]["FirstIn"].ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                //Insert Into Error Log

                string sProcess = "CollectRawData";
                WriteErrorToEventLog(sProcess, "GetFirstIn(SwipeCardNo: " + inSwipeCardNo + ";Date: " + inDate +
                                    ");Error : " + ex.ToString());
                throw;
            }

            return strFirstIn;
        }

        #region Calculate in and out for Paperless
        /// <summary>
        /// Writes one side of a processed day. Type picks the action, and ClockProcess sends "I" or
        /// "UI" for the in side and "IO" or "UO" for the out side. Failures are rethrown.
        /// </summary>
        public void InsertAndUpdateProcessedData(string Employee_Code_Id, string Date, int Shift_Id, string Intime,
            string Attendance, string InNotation, string Type, string LateIn, double LateInMins, string clockAddress)
        {
            try
            {
                SqlParameter p1 = new SqlParameter("@Employee_Code_Id", Employee_Code_Id);
                SqlParameter p2 = new SqlParameter("@Date", Date);
                SqlParameter p3 = new SqlParameter("@Shift_Id", Shift_Id);
                SqlParameter p4 = new SqlParameter("@Intime", Intime);
                SqlParameter p5 = new SqlParameter("@Attendance", Attendance);
                SqlParameter p6 = new SqlParameter("@InNotation", InNotation);
                SqlParameter p7 = new SqlParameter("@LateIn", LateIn);
                SqlParameter p8 = new SqlParameter("@LateInMins", LateInMins);
                SqlParameter p9 = new SqlParameter("@Type", Type);
                SqlParameter p10 = new SqlParameter("@ClockAddress", clockAddress);
                SqlParameter[] sp = { p1, p2, p3, p4, p5, p6, p7, p8, p9, p10 };
                objDatafunction.ExecuteQueryUsingParameter(sp, "Proc_TA_InsertAndUpdateProcessedData");

            }
            catch (Exception ex)
            {
                string sProcess = "CollectRawData";
                WriteErrorToEventLog(sProcess, "InsertAndUpdateProcessedData(SwipeCardNo: " + Employee_Code_Id + ";Date: " + Date + ";Shift_Id: "
                     + Shift_Id + ";Intime: " + Intime + ";Attendance: " + Attendance + ";InNotation: " + InNotation
                     + ";LateIn: " + LateIn + ";LateInMins: " + LateInMins + ";Type: " + Type + ");Error: " + ex.ToString());
                throw;
            }

        }


        public DataTable CheckingPermissionAvailedDuringShiftStartTime(int gintShiftId, string Shift_StartTime, string Permission_FromTime,
            string Permission_ToTime)
        {
            DataTable dtbl = new DataTable();

            try
            {
                SqlParameter p1 = new SqlParameter("@gintShiftId", gintShiftId);
                SqlParameter p2 = new SqlParameter("@Shift_StartTime", Shift_StartTime);
                SqlParameter p3 = new SqlParameter("@Permission_FromTime", Permission_FromTime);
                SqlParameter p4 = new SqlParameter("@Permission_ToTime", Permission_ToTime);

                SqlParameter[] sp = { p1, p2, p3, p4 };

                // On failure this logs the error and returns an empty table, which ClockProcess
                // treats the same as no overlapping permission.
                dtbl = objDatafunction.GettingDatasetUsingParameter(sp, "Proc_TA_CheckingPermissionAvailedDuringShiftStartTime");

            }
            catch (Exception ex)
            {
                string sProcess = "CollectRawData";
                WriteErrorToEventLog(sProcess, "CheckingPermissionAvailedDuringShiftStartTime(ShiftId:" + gintShiftId + ";Shift_StartTime:" +
                    Shift_StartTime + ";Permission_FromTime:" + Permission_FromTime + ";Permission_ToTime:" + Permission_ToTime +
                    "); Error : " + ex.ToString());

            }

            return dtbl;
        }

        public DataTable CheckingDataAlreadyExistsInProcessedData(string inClk_EmpId, string inClk_Date, string Datafrom)
        {
            DataTable dtblChecking = new DataTable();

            try
            {
                SqlParameter p1 = new SqlParameter("@Clk_EmpId", inClk_EmpId);
                SqlParameter p2 = new SqlParameter("@ClockDate", inClk_Date);
                SqlParameter p3 = new SqlParameter("@Datafrom", Datafrom);

                SqlParameter[] sp = { p1, p2, p3 };

                dtblChecking = objDatafunction.GettingDatasetUsingParameter(sp, "Proc_TA_CheckingDataAlreadyExistsInProcessedData");

            }
            catch (Exception ex)
            {
                string sProcess = "CollectRawData";
                WriteErrorToEventLog(sProcess, "CheckingDataAlreadyExistsInProcessedData ; SwipeCardNo : " + inClk_EmpId +
                    " ; Date : " + inClk_Date + "; Error : " + ex.ToString());

                // The error is rethrown after logging. ClockProcess then ends in its catch block,
                // so UpdateProcessFlagFromPrevToNextDay is skipped.
                throw ex;

            }


            return dtblChecking;
        }

        #endregion


        public string GetLastOut(string inSwipeCardNo, string inDate)
        {
            string strLastOut = string.Empty;

            try
            {
                DataTable dtblCal = new DataTable();
                SqlParameter p1 = new SqlParameter("@Employeecode", inSwipeCardNo);
                SqlParameter p2 = new SqlParameter("@Date", inDate);
                SqlParameter[] sp = { p1, p2 };

                dtblCal = objDatafunction.GettingDatasetUsingParameter(sp, "Proc_Ta_GetLastOutForService");

                // With no row or an empty LastOut the result is an empty string, and ClockProcess
                // then skips the out side entirely.
                if (dtblCal.Rows.Count > 0)
                {
                    if (dtblCal.Rows[0]["LastOut"] != DBNull.Value && dtblCal.Rows[0]["LastOut"].ToString() != string.Empty)
                    {
                        strLastOut = Convert.ToString(dtblCal.Rows[0]["LastOut"]);
                    }
                }
            }
            catch (Exception ex)
            {
                //Insert Into Error Log
                string sProcess = "CollectRawData";
                // Only ex.Message is logged here, and the error is then rethrown.
                WriteErrorToEventLog(sProcess, "GetLastOut(SwipeCardNo:" + inSwipeCardNo + ";Date: " + inDate
                    + ");Error : " + ex.Message);
                throw;
            }

            return strLastOut;
        }
    }
}
