/*
 * Works out the start and end of an employee's shift for a given date and stores them in shared
 * fields of Program, with one method each for the previous, current and next shift slot. There are
 * also small lookups for shift type, punch type and punch remarks. Each shift method gets the
 * shift id for the date and for the following day through GetShiftId, filters the in-memory
 * gdtShift table for that id, and builds times from the stored time-of-day text parsed with
 * Culture. When a date has no shift (id -1) the method records the off date, raises
 * gintWeeklyOffShiftCount and calls itself for the day before. gstrWeeklyOffDate,
 * gintWeeklyOffShiftCount and gstrNextDayIsWeeklyOff are read but never cleared here, so values
 * left by an earlier lookup steer later ones.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Npgsql;
using MySql.Data.MySqlClient;
using ResultCollection_Console;

namespace TimecheckCollectRawConsole
{
    partial class Program
    {
        /// <summary>
        /// Fills gstrPreviousShiftStartTime, gstrPreviousShiftEndTime and their DateTime twins. The
        /// four outputs are cleared on entry, so with no usable shift row they end as empty strings
        /// and default DateTime values.
        /// </summary>
        public void GetPreviousDateShiftStartTimeEndTime(string inClk_EmpId, string inClk_Date, string Clk_time)
        {
            DataTable dt = new DataTable();
            string strColumns = string.Empty;
            int intShiftId = 0;
            gstrPreviousShiftStartTime = string.Empty;
            gstrPreviousShiftEndTime = string.Empty;
            gdtmPreviousShiftStartTime = new DateTime();
            gdtmPreviousShiftEndTime = new DateTime();
            try
            {
                // A result of -1 marks a day without a shift, and that value drives the recursion
                // at the end of the method.
                intShiftId = GetShiftId(inClk_EmpId, inClk_Date, Clk_time);
                // The next-day probe runs only while gstrNextDayIsWeeklyOff is empty. Once an off
                // date is stored, this call and every recursive call skip it, and
                // gintNextDayShiftId keeps its last value.
                if (gstrNextDayIsWeeklyOff == string.Empty)              
                {
                    gintNextDayShiftId = GetShiftId(inClk_EmpId, Convert.ToDateTime(inClk_Date, Culture).AddDays(1).ToShortDateString(), Clk_time);
                    if (gintNextDayShiftId == -1)
                    {
                        // The stored short-date text of the following day is what later selects
                        // the next-day-off branch below.
                        gstrNextDayIsWeeklyOff = Convert.ToDateTime(inClk_Date, Culture).AddDays(1).ToShortDateString();
                    }
                }
               
                // Setting RowFilter changes the shared default view of gdtShift, and the filter
                // stays in place after the method returns. ToTable copies the matching rows into
                // dt.
                gdtShift.DefaultView.RowFilter = "Shift_Id = " + intShiftId;
                dt = gdtShift.DefaultView.ToTable();

                // With no matching row, or with a null or empty start time, no times are computed
                // and the outputs keep their cleared values.
                if (dt.Rows.Count > 0)
                {
                    //Inside DataBase StartTime and EndTime is stored like "07:00:00",else dateTime value stored NULL
                    if (dt.Rows[0]["Shift_StartTime"] != DBNull.Value && Convert.ToString(dt.Rows[0]["Shift_StartTime"]) != string.Empty)
                    {
                        // An empty gstrWeeklyOffDate means no off day has been passed yet, so this
                        // date is itself the working day.
                        if (gstrWeeklyOffDate == string.Empty)
                        {
                            gstrPreviousShiftStartTime = inClk_Date + " " + Convert.ToString(dt.Rows[0]["Shift_StartTime"]);
                            gdtmPreviousShiftStartTime = Convert.ToDateTime(gstrPreviousShiftStartTime, Culture);
                            // The flag is assigned only when the column is non-empty. Otherwise
                            // IsPreviousShift_24Hours keeps whatever an earlier call left.
                            if (Convert.ToString(dt.Rows[0]["24HrsShift"]) != string.Empty) IsPreviousShift_24Hours = Convert.ToBoolean(dt.Rows[0]["24HrsShift"]);
                            if (gstrNextDayIsWeeklyOff == string.Empty)
                            {
                                //Next Day Shift Available
                                gstrPreviousShiftEndTime = inClk_Date + " " + Convert.ToString(dt.Rows[0]["Shift_EndTime"]);
                                // An overnight shift is detected only when the start is at or
                                // after noon and the end is before noon. For example, 22:00 to
                                // 06:00 on the 5th ends at 06:00 on the 6th, while 08:00 to 17:00
                                // stays on the same day.
                                if (gdtmPreviousShiftStartTime.Hour >= 12 && Convert.ToDateTime(gstrPreviousShiftEndTime, Culture).Hour < 12)
                                {
                                    gdtmPreviousShiftEndTime = Convert.ToDateTime(gstrPreviousShiftEndTime, Culture).AddDays(1);
                                }
                                else
                                    gdtmPreviousShiftEndTime = Convert.ToDateTime(gstrPreviousShiftEndTime, Culture);
                            }
                            else
                            {
                                //Next Day Week Off
                                if (gintWeeklyOffShiftCount == 0)
                                {

                                    // add 24 Hrs
                                    if (dt.Rows[0]["24HrsShift"] != DBNull.Value && Convert.ToString(dt.Rows[0]["24HrsShift"]) != string.Empty)
                                    {
                                        // Convert.ToString of a boolean true gives "True", and
                                        // this comparison is case-sensitive, so only that exact
                                        // text selects the 24-hour span.
                                        if (Convert.ToString(dt.Rows[0]["24HrsShift"]) == "True")
                                        {
                                            // When the next day is off and no off day has been
                                            // passed, the end ignores Shift_EndTime. It becomes
                                            // the start plus tsWeeklyOffStartHours_24HrsShift for
                                            // 24-hour shifts, or plus tsMaxHoursNextDayIsWeeklyOff
                                            // otherwise, including when the flag is null or empty.
                                            gstrPreviousShiftEndTime = Convert.ToString(gdtmPreviousShiftStartTime.Add(tsWeeklyOffStartHours_24HrsShift));
                                        }
                                        else
                                        {
                                            gstrPreviousShiftEndTime = Convert.ToString(gdtmPreviousShiftStartTime.Add(tsMaxHoursNextDayIsWeeklyOff));
                                        }
                                    }
                                    else
                                    {
                                        gstrPreviousShiftEndTime = Convert.ToString(gdtmPreviousShiftStartTime.Add(tsMaxHoursNextDayIsWeeklyOff));
                                    }
                                    // The end is turned into text and parsed back, so the string
                                    // and DateTime fields both hold it.
                                    gdtmPreviousShiftEndTime = Convert.ToDateTime(gstrPreviousShiftEndTime, Culture);
                                }
                                // This branch is reached with the next day off and a positive off
                                // count while gstrWeeklyOffDate is still empty. The window is then
                                // moved forward from the shift start.
                                if (gintWeeklyOffShiftCount >= 1)
                                {
                                    gstrPreviousShiftStartTime = inClk_Date + " " + Convert.ToString(dt.Rows[0]["Shift_StartTime"]);                                    
                                    
                                    //Previous Shift
                                    if(dt.Rows[0]["24HrsShift"] != DBNull.Value && Convert.ToString(dt.Rows[0]["24HrsShift"]) != string.Empty)
                                    {
                                        if (Convert.ToString(dt.Rows[0]["24HrsShift"]) == "True")
                                        {
                                            // The start moves forward count-1 whole days, then one
                                            // span plus one second, which lands one second past
                                            // where the count-zero end would fall. Example: start
                                            // 07:00 on day D-2 with a count of 2 gives D-1 07:00
                                            // plus the span plus 1 s.
                                            gdtmPreviousShiftStartTime = Convert.ToDateTime(gstrPreviousShiftStartTime, Culture).AddDays(gintWeeklyOffShiftCount-1).Add(tsWeeklyOffStartHours_24HrsShift).AddSeconds(1);
                                        }
                                        else
                                        {
                                            gdtmPreviousShiftStartTime = Convert.ToDateTime(gstrPreviousShiftStartTime, Culture).AddDays(gintWeeklyOffShiftCount - 1).Add(tsMaxHoursNextDayIsWeeklyOff).AddSeconds(1);
                                        }
                                    }
                                    else
                                    {
                                        gdtmPreviousShiftStartTime = Convert.ToDateTime(gstrPreviousShiftStartTime, Culture).AddDays(gintWeeklyOffShiftCount - 1).Add(tsMaxHoursNextDayIsWeeklyOff).AddSeconds(1);
                                    }

                                    // The end is one day minus one second after the start, so a
                                    // start of 07:00:01 ends at 07:00:00 the next day.
                                    gdtmPreviousShiftEndTime = gdtmPreviousShiftStartTime.AddDays(1).AddSeconds(-1);
                                }
                            }
                        }
                        else
                        {
                            //Both Week Off
                            if (gintWeeklyOffShiftCount >= 1)
                            {
                                // Reached after the recursion has passed at least one off day, so
                                // gstrWeeklyOffDate is set. The start is rebuilt from this earlier
                                // working day with the same forward shift as above. If the count
                                // is zero, nothing here is set and the outputs stay cleared.
                                gstrPreviousShiftStartTime = inClk_Date + " " + Convert.ToString(dt.Rows[0]["Shift_StartTime"]);
                                //Previous Shift
                                if (dt.Rows[0]["24HrsShift"] != DBNull.Value && Convert.ToString(dt.Rows[0]["24HrsShift"]) != string.Empty)
                                {
                                    if (Convert.ToString(dt.Rows[0]["24HrsShift"]) == "True")
                                    {
                                        gdtmPreviousShiftStartTime = Convert.ToDateTime(gstrPreviousShiftStartTime, Culture).AddDays(gintWeeklyOffShiftCount-1).Add(tsWeeklyOffStartHours_24HrsShift).AddSeconds(1);
                                    }
                                    else
                                    {
                                        gdtmPreviousShiftStartTime = Convert.ToDateTime(gstrPreviousShiftStartTime, Culture).AddDays(gintWeeklyOffShiftCount-1).Add(tsMaxHoursNextDayIsWeeklyOff).AddSeconds(1);
                                    }
                                }
                                else
                                {
                                    gdtmPreviousShiftStartTime = Convert.ToDateTime(gstrPreviousShiftStartTime, Culture).AddDays(gintWeeklyOffShiftCount-1).Add(tsMaxHoursNextDayIsWeeklyOff).AddSeconds(1);
                                }

                                // Same closing rule: the window spans one day less one second from
                                // the shifted start.
                                gdtmPreviousShiftEndTime = gdtmPreviousShiftStartTime.AddDays(1).AddSeconds(-1);
                            }
                        }
                    }
                }
                // A day without a shift counts as an off day. Each call clears the outputs on
                // entry, so the values that remain come from the deepest call, which is the
                // nearest earlier date that has a shift. The recursion stops only when GetShiftId
                // returns something other than -1.
                if (intShiftId == -1)
                {
                    // Only the first off date reached is kept, so earlier-dated off days found
                    // deeper in the recursion do not overwrite it.
                    if (gstrWeeklyOffDate == string.Empty) { gstrWeeklyOffDate = inClk_Date; }
                    gintWeeklyOffShiftCount += 1;
                    // The day before is formatted with ToShortDateString and passed back in as
                    // text, then parsed again with Culture on the next pass.
                    GetPreviousDateShiftStartTimeEndTime(inClk_EmpId, Convert.ToDateTime(inClk_Date, Culture).AddDays(-1).ToShortDateString(), Clk_time);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed here, so the caller sees whatever outputs were
                // set before the failure.
                WriteErrorToEventLog("CollectRawData", "function : GetPreviousDateShiftStartTimeEndTime ; SwipeCardNo : " + inClk_EmpId + "; Date : " + inClk_Date + "; Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Uses the same lookup as the previous-shift method but writes the gstrCurrent and
        /// gdtmCurrent fields and IsCurrentShift_24Hours. It differs in how passed off days move
        /// the start and in rethrowing errors.
        /// </summary>
        public void GetCurrentDateShiftStartTimeEndTime(string inClk_EmpId, string inClk_Date, string Clk_time)
        {
            DataTable dt = new DataTable();
            string strColumns = string.Empty;
            int intShiftId = 0;
            gstrCurrentShiftStartTime = string.Empty;
            gstrCurrentShiftEndTime = string.Empty;
            gdtmCurrentShiftStartTime = new DateTime();
            gdtmCurrentShiftEndTime = new DateTime();
            try
            {
                // As in the previous-shift method, -1 means the date has no shift and leads to the
                // recursive call below.
                intShiftId = GetShiftId(inClk_EmpId, inClk_Date, Clk_time);
                // This shares the same gstrNextDayIsWeeklyOff marker, so an off date stored by
                // another of the three methods also suppresses this probe.
                if (gstrNextDayIsWeeklyOff == string.Empty)                
                {
                    gintNextDayShiftId = GetShiftId(inClk_EmpId, Convert.ToDateTime(inClk_Date, Culture).AddDays(1).ToShortDateString(), Clk_time);
                    if (gintNextDayShiftId == -1)
                    {
                        gstrNextDayIsWeeklyOff = Convert.ToDateTime(inClk_Date, Culture).AddDays(1).ToShortDateString();
                    }
                }

                // This leaves gdtShift's default view filtered on this shift id for any later
                // reader.
                gdtShift.DefaultView.RowFilter = "Shift_Id = " + intShiftId;
                dt = gdtShift.DefaultView.ToTable();

                if (dt.Rows.Count > 0)
                {
                    //Inside DataBase StartTime and EndTime is stored like "07:00:00",else dateTime value stored NULL
                    if (dt.Rows[0]["Shift_StartTime"] != DBNull.Value && Convert.ToString(dt.Rows[0]["Shift_StartTime"]) != string.Empty)
                    {
                        if (gstrWeeklyOffDate == string.Empty)
                        {
                            gstrCurrentShiftStartTime = inClk_Date + " " + Convert.ToString(dt.Rows[0]["Shift_StartTime"]);
                            gdtmCurrentShiftStartTime = Convert.ToDateTime(gstrCurrentShiftStartTime, Culture);
                            // The flag is left unchanged when the column is empty.
                            if (Convert.ToString(dt.Rows[0]["24HrsShift"]) != string.Empty) IsCurrentShift_24Hours = Convert.ToBoolean(dt.Rows[0]["24HrsShift"]);
                            if (gstrNextDayIsWeeklyOff == string.Empty)
                            {
                                //Next Day Shift Available
                                gstrCurrentShiftEndTime = inClk_Date + " " + Convert.ToString(dt.Rows[0]["Shift_EndTime"]);
                                // Same overnight rule: for example, 20:00 to 04:00 moves the end
                                // to 04:00 on the next morning.
                                if (gdtmCurrentShiftStartTime.Hour >= 12 && Convert.ToDateTime(gstrCurrentShiftEndTime, Culture).Hour < 12)
                                {
                                    gdtmCurrentShiftEndTime = Convert.ToDateTime(gstrCurrentShiftEndTime, Culture).AddDays(1);
                                }
                                else
                                    gdtmCurrentShiftEndTime = Convert.ToDateTime(gstrCurrentShiftEndTime, Culture);
                            }
                            else
                            {
                                //Next Day Week Off
                                if (gintWeeklyOffShiftCount == 0)
                                {

                                    //add 24 Hrs
                                    if (dt.Rows[0]["24HrsShift"] != DBNull.Value && Convert.ToString(dt.Rows[0]["24HrsShift"]) != string.Empty)
                                    {
                                        // The comparison is exact and case-sensitive, as in the
                                        // previous-shift method.
                                        if (Convert.ToString(dt.Rows[0]["24HrsShift"]) == "True")
                                        {
                                            // With the next day off, the end is the start plus one
                                            // of the two configured spans instead of the stored
                                            // end time.
                                            gstrCurrentShiftEndTime = Convert.ToString(gdtmCurrentShiftStartTime.Add(tsWeeklyOffStartHours_24HrsShift));
                                        }
                                        else
                                        {
                                            gstrCurrentShiftEndTime = Convert.ToString(gdtmCurrentShiftStartTime.Add(tsMaxHoursNextDayIsWeeklyOff));
                                        }
                                    }
                                    else
                                    {
                                        gstrCurrentShiftEndTime = Convert.ToString(gdtmCurrentShiftStartTime.Add(tsMaxHoursNextDayIsWeeklyOff));
                                    }

                                    // The end is parsed back from its text form with Culture.
                                    gdtmCurrentShiftEndTime = Convert.ToDateTime(gstrCurrentShiftEndTime, Culture);
                                }
                                // The start moves forward count-1 whole days plus one span and one
                                // second, matching the previous-shift formula.
                                if (gintWeeklyOffShiftCount >= 1)
                                {
                                    gstrCurrentShiftStartTime = inClk_Date + " " + Convert.ToString(dt.Rows[0]["Shift_StartTime"]);                                    

                                    //add 24 Hrs
                                    if (dt.Rows[0]["24HrsShift"] != DBNull.Value && Convert.ToString(dt.Rows[0]["24HrsShift"]) != string.Empty)
                                    {
                                        if (Convert.ToString(dt.Rows[0]["24HrsShift"]) == "True")
                                        {
                                            gdtmCurrentShiftStartTime = Convert.ToDateTime(gstrCurrentShiftStartTime, Culture).AddDays(gintWeeklyOffShiftCount-1).Add(tsWeeklyOffStartHours_24HrsShift).AddSeconds(1);
                                        }
                                        else
                                        {
                                            gdtmCurrentShiftStartTime = Convert.ToDateTime(gstrCurrentShiftStartTime, Culture).AddDays(gintWeeklyOffShiftCount - 1).Add(tsMaxHoursNextDayIsWeeklyOff).AddSeconds(1);
                                        }
                                    }
                                    else
                                    {
                                        gdtmCurrentShiftStartTime = Convert.ToDateTime(gstrCurrentShiftStartTime, Culture).AddDays(gintWeeklyOffShiftCount - 1).Add(tsMaxHoursNextDayIsWeeklyOff).AddSeconds(1);
                                    }

                                    // The end is the start plus one day minus one second.
                                    gdtmCurrentShiftEndTime = gdtmCurrentShiftStartTime.AddDays(1).AddSeconds(-1);
                                }
                            }
                        }
                        else
                        {
                            //Current Shift
                            gstrCurrentShiftStartTime = inClk_Date + " " + Convert.ToString(dt.Rows[0]["Shift_StartTime"]);
                            // Here the start begins at this working day's own start time, and the
                            // loop below moves it forward.
                            gdtmCurrentShiftStartTime = Convert.ToDateTime(gstrCurrentShiftStartTime, Culture);

                            // Each off day passed adds one span plus one second to the running
                            // start, rather than whole days as in the other branches. With a count
                            // of 2, a 07:00 start becomes 07:00 plus two spans plus 2 s. With a
                            // count of zero the loop does not run, and gdtmCurrentShiftEndTime
                            // stays at its default value.
                            for (int i = 1; i <= gintWeeklyOffShiftCount; i++)
                            {
                                if (dt.Rows[0]["24HrsShift"] != DBNull.Value && Convert.ToString(dt.Rows[0]["24HrsShift"]) != string.Empty)
                                {
                                    if (Convert.ToString(dt.Rows[0]["24HrsShift"]) == "True")
                                    {
                                        gdtmCurrentShiftStartTime = gdtmCurrentShiftStartTime.Add(tsWeeklyOffStartHours_24HrsShift).AddSeconds(1);
                                    }
                                    else
                                    {
                                        gdtmCurrentShiftStartTime = gdtmCurrentShiftStartTime.Add(tsMaxHoursNextDayIsWeeklyOff).AddSeconds(1);
                                    }
                                }
                                else
                                {
                                    gdtmCurrentShiftStartTime = gdtmCurrentShiftStartTime.Add(tsMaxHoursNextDayIsWeeklyOff).AddSeconds(1);
                                }
                               
                                // The end is recomputed on every pass, and only the value from the
                                // last pass remains.
                                gdtmCurrentShiftEndTime = gdtmCurrentShiftStartTime.AddDays(1).AddSeconds(-1);
                            }
                        }
                    }
                }
                // Off-day handling matches the previous-shift method: record the first off date,
                // raise the count and repeat for the day before.
                if (intShiftId == -1)
                {
                    if (gstrWeeklyOffDate == string.Empty) { gstrWeeklyOffDate = inClk_Date; }
                    gintWeeklyOffShiftCount += 1;
                    GetCurrentDateShiftStartTimeEndTime(inClk_EmpId, Convert.ToDateTime(inClk_Date, Culture).AddDays(-1).ToShortDateString(), Clk_time);
                }
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "GetCurrentDateShiftStartTimeEndTime ; SwipeCardNo : " + inClk_EmpId + "; Date : " + inClk_Date + "; Error : " + ex.ToString());
                // Unlike the previous-shift and next-shift methods, this one passes the exception
                // on to its caller after logging it.
                throw ex;
            }           
        }

        /// <summary>
        /// Fills gstrNext and gdtmNext fields and IsNextShift_24Hours with the same rules as the
        /// previous-shift method, including the whole-day offset when off days were passed.
        /// </summary>
        public void GetNextDateShiftStartTimeEndTime(string inClk_EmpId, string inClk_Date, string Clk_time)
        {
            DataTable dt = new DataTable();
            string strColumns = string.Empty;
            int intShiftId = 0;
            gstrNextShiftStartTime = string.Empty;
            gstrNextShiftEndTime = string.Empty;
            gdtmNextShiftStartTime = new DateTime();
            gdtmNextShiftEndTime = new DateTime();
            try
            {
                // A shift id of -1 here also sends the method into its recursive off-day path.
                intShiftId = GetShiftId(inClk_EmpId, inClk_Date, Clk_time);
                if (gstrNextDayIsWeeklyOff == string.Empty)                
                {
                    // The probe is skipped when an earlier lookup has already stored a next-day
                    // off date.
                    gintNextDayShiftId = GetShiftId(inClk_EmpId, Convert.ToDateTime(inClk_Date, Culture).AddDays(1).ToShortDateString(), Clk_time);
                    if (gintNextDayShiftId == -1)
                    {
                        gstrNextDayIsWeeklyOff = Convert.ToDateTime(inClk_Date, Culture).AddDays(1).ToShortDateString();
                    }
                }

                // The filter stays on gdtShift's default view after this call.
                gdtShift.DefaultView.RowFilter = "Shift_Id = " + intShiftId;
                dt = gdtShift.DefaultView.ToTable();

                if (dt.Rows.Count > 0)
                {
                    //Inside DataBase StartTime and EndTime is stored like "07:00:00",else dateTime value stored NULL
                    if (dt.Rows[0]["Shift_StartTime"] != DBNull.Value && Convert.ToString(dt.Rows[0]["Shift_StartTime"]) != string.Empty)
                    {
                        if (gstrWeeklyOffDate == string.Empty)
                        {
                            gstrNextShiftStartTime = inClk_Date + " " + Convert.ToString(dt.Rows[0]["Shift_StartTime"]);
                            gdtmNextShiftStartTime = Convert.ToDateTime(gstrNextShiftStartTime, Culture);
                            // IsNextShift_24Hours is left untouched when the column is empty.
                            if (Convert.ToString(dt.Rows[0]["24HrsShift"]) != string.Empty) IsNextShift_24Hours = Convert.ToBoolean(dt.Rows[0]["24HrsShift"]);
                            if (gstrNextDayIsWeeklyOff == string.Empty)
                            {
                                //Next Day Shift Available
                                gstrNextShiftEndTime = inClk_Date + " " + Convert.ToString(dt.Rows[0]["Shift_EndTime"]);
                                // Same overnight rule: the end moves to the following day only for
                                // a start at or after noon and an end before noon.
                                if (gdtmNextShiftStartTime.Hour >= 12 && Convert.ToDateTime(gstrNextShiftEndTime, Culture).Hour < 12)
                                {
                                    gdtmNextShiftEndTime = Convert.ToDateTime(gstrNextShiftEndTime, Culture).AddDays(1);
                                }
                                else
                                    gdtmNextShiftEndTime = Convert.ToDateTime(gstrNextShiftEndTime, Culture);
                            }
                            else
                            {
                                //Next Day Week Off
                                if (gintWeeklyOffShiftCount == 0)
                                {
                                    //add 24 Hrs
                                    if (dt.Rows[0]["24HrsShift"] != DBNull.Value && Convert.ToString(dt.Rows[0]["24HrsShift"]) != string.Empty)
                                    {
                                        if (Convert.ToString(dt.Rows[0]["24HrsShift"]) == "True")
                                        {
                                            // Next day off with no off day passed: the end is the
                                            // start plus tsWeeklyOffStartHours_24HrsShift when the
                                            // flag text is exactly "True".
                                            gstrNextShiftEndTime = Convert.ToString(gdtmNextShiftStartTime.Add(tsWeeklyOffStartHours_24HrsShift));
                                        }
                                        else
                                        {
                                            gstrNextShiftEndTime = Convert.ToString(gdtmNextShiftStartTime.Add(tsMaxHoursNextDayIsWeeklyOff));
                                        }
                                    }
                                    else
                                    {
                                        gstrNextShiftEndTime = Convert.ToString(gdtmNextShiftStartTime.Add(tsMaxHoursNextDayIsWeeklyOff));
                                    }

                                    // The string end is parsed back into the DateTime field with
                                    // Culture.
                                    gdtmNextShiftEndTime = Convert.ToDateTime(gstrNextShiftEndTime, Culture);
                                }
                                // With a positive count, the start is rebuilt from the shift start
                                // and moved count-1 days plus one span plus one second.
                                if (gintWeeklyOffShiftCount >= 1)
                                {
                                    gstrNextShiftStartTime = inClk_Date + " " + Convert.ToString(dt.Rows[0]["Shift_StartTime"]);
                                    //add 24 Hrs
                                    if (dt.Rows[0]["24HrsShift"] != DBNull.Value && Convert.ToString(dt.Rows[0]["24HrsShift"]) != string.Empty)
                                    {
                                        if (Convert.ToString(dt.Rows[0]["24HrsShift"]) == "True")
                                        {
                                            gdtmNextShiftStartTime = Convert.ToDateTime(gstrNextShiftStartTime, Culture).AddDays(gintWeeklyOffShiftCount-1).Add(tsWeeklyOffStartHours_24HrsShift).AddSeconds(1);
                                        }
                                        else
                                        {
                                            gdtmNextShiftStartTime = Convert.ToDateTime(gstrNextShiftStartTime, Culture).AddDays(gintWeeklyOffShiftCount - 1).Add(tsMaxHoursNextDayIsWeeklyOff).AddSeconds(1);
                                        }
                                    }
                                    else
                                    {
                                        gdtmNextShiftStartTime = Convert.ToDateTime(gstrNextShiftStartTime, Culture).AddDays(gintWeeklyOffShiftCount - 1).Add(tsMaxHoursNextDayIsWeeklyOff).AddSeconds(1);
                                    }

                                    // The window closes one second short of a full day after the
                                    // shifted start.
                                    gdtmNextShiftEndTime = gdtmNextShiftStartTime.AddDays(1).AddSeconds(-1);
                                }
                            }
                        }
                        else
                        {
                            //Next Week Off
                            if (gintWeeklyOffShiftCount >= 1)
                            {
                                // Reached after an off day has been passed. With a zero count,
                                // nothing is assigned and the outputs stay cleared.
                                gstrNextShiftStartTime = inClk_Date + " " + Convert.ToString(dt.Rows[0]["Shift_StartTime"]);
                                //add 24 Hrs
                                if (dt.Rows[0]["24HrsShift"] != DBNull.Value && Convert.ToString(dt.Rows[0]["24HrsShift"]) != string.Empty)
                                {
                                    if (Convert.ToString(dt.Rows[0]["24HrsShift"]) == "True")
                                    {
                                        gdtmNextShiftStartTime = Convert.ToDateTime(gstrNextShiftStartTime, Culture).AddDays(gintWeeklyOffShiftCount-1).Add(tsWeeklyOffStartHours_24HrsShift).AddSeconds(1);
                                    }
                                    else
                                    {
                                        gdtmNextShiftStartTime = Convert.ToDateTime(gstrNextShiftStartTime, Culture).AddDays(gintWeeklyOffShiftCount - 1).Add(tsMaxHoursNextDayIsWeeklyOff).AddSeconds(1);
                                    }
                                }
                                else
                                {
                                    gdtmNextShiftStartTime = Convert.ToDateTime(gstrNextShiftStartTime, Culture).AddDays(gintWeeklyOffShiftCount - 1).Add(tsMaxHoursNextDayIsWeeklyOff).AddSeconds(1);
                                }

                                // Same one-day-less-one-second window as the other branches.
                                gdtmNextShiftEndTime = gdtmNextShiftStartTime.AddDays(1).AddSeconds(-1);
                            }
                        }
                    }
                }
                // A dateless shift id sends the lookup back one day with the off count raised, as
                // in the other two methods.
                if (intShiftId == -1)
                {
                    if (gstrWeeklyOffDate == string.Empty) { gstrWeeklyOffDate = inClk_Date; }
                    gintWeeklyOffShiftCount += 1;
                    GetNextDateShiftStartTimeEndTime(inClk_EmpId, Convert.ToDateTime(inClk_Date, Culture).AddDays(-1).ToShortDateString(), Clk_time);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so the outputs may be left partly filled.
                WriteErrorToEventLog("CollectRawData", "function : GetNextDateShiftStartTimeEndTime ; SwipeCardNo : " + inClk_EmpId + "; Date : " + inClk_Date + "; Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true only when the ShiftType column of the matching gdtShift row converts to
        /// boolean true. It returns false when there is no row or the value is null or empty, and a
        /// conversion failure is not caught here.
        /// </summary>
        public bool GetShiftType(int ShiftId)
        {
            bool IsFixedShift = false;
            DataTable dt = new DataTable();
            // The filter is left on gdtShift's shared default view, which the shift-time methods
            // also reset before use.
            gdtShift.DefaultView.RowFilter = "Shift_Id = " + ShiftId;
            dt = gdtShift.DefaultView.ToTable();
            //ShiftType = 0 ; Flexible Shift
            //ShiftType = 1 ; Fixed Shift
            if (dt.Rows.Count > 0)
            {
                if (dt.Rows[0]["ShiftType"] != DBNull.Value && Convert.ToString(dt.Rows[0]["ShiftType"]) != string.Empty)
                {                   
                    IsFixedShift = Convert.ToBoolean(Convert.ToString(dt.Rows[0]["ShiftType"]));
                }
            }
            return IsFixedShift;
        }

        /// <summary>
        /// Runs stored procedure Proc_Ta_CheckingSpecificDeviceAndPunchTypeStatus with the device
        /// id and clock type and returns its scalar result as text. On failure the error is logged
        /// and an empty string is returned.
        /// </summary>
        public string GetPunchType(string inClk_DeviceId, string inClk_Type)
        {
            DataTable dt = new DataTable();
            string PunchType = string.Empty;
            try
            {               
                SqlParameter param = new SqlParameter("@inClk_DeviceId", inClk_DeviceId);
                SqlParameter param2 = new SqlParameter("@inClk_Type", inClk_Type);
                SqlParameter[] para = new SqlParameter[] { param, param2 };
                PunchType = objDatafunction.GettingScalarValueUsingParameter(para, "Proc_Ta_CheckingSpecificDeviceAndPunchTypeStatus");
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "GetPunchType ; DeviceID : " + inClk_DeviceId + "; Type : " + inClk_Type + "; Error : " + ex.ToString());
            }
            return PunchType;
        }
        /// <summary>
        /// Runs stored procedure Proc_Ta_GettingPunchTypeRemarks with the clock type and punch type
        /// and returns the scalar text. It returns an empty string after logging if the call
        /// throws.
        /// </summary>
        public string GettingPunchTypeRemarks(string Clk_Type, string PunchType)
        {           
            string Remarks = string.Empty;
            try
            {               
                SqlParameter param = new SqlParameter("@Clk_Type", Clk_Type);
                SqlParameter param2 = new SqlParameter("@PunchType", PunchType);
                SqlParameter[] para = new SqlParameter[] { param, param2 };                
                Remarks = objDatafunction.GettingScalarValueUsingParameter(para, "Proc_Ta_GettingPunchTypeRemarks");                              
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "GettingPunchTypeRemarks ; Type : " + Clk_Type + "; PunchType : " + PunchType + "; Error : " + ex.ToString());
            }
            return Remarks;
        }

    }
}
