/*
 * Pairs each raw clock punch into clock-detail records through stored procedures. ReplaceAndInsert
 * works out whether a punch goes in or out, skips punches already stored, and sends the rest to
 * the in path or the out path. Each path finds the counterpart device and looks for an unmapped
 * record there. If it finds one, the new punch takes over that record's side and the displaced
 * punch is inserted as its own record. If not, the punch is inserted or an existing record is
 * updated. Calls share instance fields (company id, clock date, remarks ids,
 * RecordFromClockdetails), and the inserts reset them.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using CMITech.UMXClient;
using Npgsql;
using MySql.Data.MySqlClient;
namespace TimecheckCollectRawConsole
{
    partial class Program
    {
        #region Normal Punch
        //Replace And Insert
        public Boolean ReplaceAndInsert(string inClk_EmpId, string inClk_DeviceId, string inClk_Date, string inClk_Time, string inClk_Type, string inClk_Remarks, string inClk_User, string inClk_Status, long Clk_Id)
        {
            // Stays false unless the duplicate check finds the punch already stored. A punch that
            // is inserted, replaced or flagged also returns false, so true only means nothing was
            // written.
            Boolean result = false;
            try
            {
                DataTable dtDetails = new DataTable();
                DataTable dtActual = new DataTable();
                DataTable dtGrace = new DataTable();
                DataTable dtValue = new DataTable();
                string strPunchType = string.Empty;
                string strEqPunchType = string.Empty;

                // Codes "I" and "O" serve as both the direction and the stored type. Any other
                // code is turned into a punch type name by GetPunchType for the device, then
                // reduced to a direction through GetEquivalentPunchType with "T". For example, a
                // name "Lunch Out" gives direction "O", while strPunchType keeps "Lunch Out" for
                // storage. A name that is not in that table gives an empty direction.
                switch (inClk_Type)
                {
                    case "I":
                    case "O":
                        strEqPunchType = inClk_Type;
                        strPunchType = inClk_Type;
                        break;
                    default:
                        strPunchType = GetPunchType(inClk_DeviceId, inClk_Type);
                        strEqPunchType = GetEquivalentPunchType(strPunchType, "T");
                        break;
                }

                // Only directions "I" and "O" go on to pairing. An empty direction from an unknown
                // name falls to the default branch.
                switch (strEqPunchType)
                {
                    case "I":
                    case "O":
                        SqlParameter objSqlParameter = new SqlParameter("@PunchType", strEqPunchType);
                        SqlParameter objSqlParameter1 = new SqlParameter("@inClk_EmpId", inClk_EmpId);
                        SqlParameter objSqlParameter2 = new SqlParameter("@inClk_Date", inClk_Date);
                        SqlParameter objSqlParameter3 = new SqlParameter("@inClk_Time", inClk_Time);
                        SqlParameter[] theSqlParameter = { objSqlParameter, objSqlParameter1, objSqlParameter2, objSqlParameter3 };
                        // The procedure matches on direction, employee, date and time. A first row
                        // whose RecordCount is above zero means the punch is already stored, so
                        // nothing more is done.
                        dtValue = objDatafunction.GettingDatasetUsingParameter(theSqlParameter, "Proc_TA_CheckingDataExistsOrNotUsingPunchType");
                        if (dtValue.Rows.Count > 0 && Convert.ToInt32(dtValue.Rows[0]["RecordCount"]) > 0)
                        {
                            result = true;
                        }
                        else
                        {
                            // The date is parsed with Culture and reformatted as a short date
                            // before the hand-off, so both paths receive one date format.
                            // strPunchType is passed, not the direction, so the stored type keeps
                            // its full name.
                            switch (strEqPunchType)
                            {
                                case "I":
                                    ReplaceInDetails(inClk_EmpId, inClk_DeviceId, DateTime.Parse(inClk_Date, Culture).ToShortDateString(), inClk_Time, strPunchType, inClk_Remarks, inClk_User, inClk_Status);

                                    break;
                                case "O":
                                    ReplaceOutDetails(inClk_EmpId, inClk_DeviceId, DateTime.Parse(inClk_Date, Culture).ToShortDateString(), inClk_Time, strPunchType, inClk_Remarks, inClk_User, inClk_Status);

                                    break;


                            }
                        }

                        break;
                    default:
                        // A punch with no in/out direction is not paired. Its raw row Clk_Id is
                        // only flagged through UpdateRawDataFlag, and the method returns false.
                        UpdateRawDataFlag(Clk_Id, 4, 1, 0, "C");

                        break;
                }
            }
            catch (Exception ex)
            {

                // The error is logged with the raw inputs and then rethrown. Errors inside
                // ReplaceInDetails never arrive here because it swallows them, while
                // ReplaceOutDetails rethrows its own.
                string fnName = "CollectRawData";
                WriteErrorToEventLog(fnName, "ReplaceAndInsert ; SwipeCardNo : " + inClk_EmpId + "; DeviceID : " + inClk_DeviceId + "; Date : " + inClk_Date + "; Time : " + inClk_Time + "; Type : " + inClk_Type + "; Error : " + ex.ToString());
                throw ex;
            }

            return result;
        }
        /// <summary>
        /// With inType "P" this returns the opposite name; with "T" it returns the direction "I" or
        /// "O"; any other inType returns empty. Names match exactly and case-sensitively. An
        /// unknown name leaves both values empty, so either mode returns empty.
        /// </summary>
        public string GetEquivalentPunchType(string inPunchType, string inType)
        {
            string strPunchType = string.Empty;
            string strType = string.Empty;

            switch (inPunchType)
            {
                case "In":
                    strPunchType = "Out";
                    strType = "I";
                    break;
                case "Out":
                    strPunchType = "In";
                    strType = "O";
                    break;
                case "Normal In":
                    strPunchType = "Normal Out";
                    strType = "I";
                    break;
                case "Normal Out":
                    strPunchType = "Normal In";
                    strType = "O";
                    break;
                case "Personal In":
                    strPunchType = "Personal Out";
                    strType = "I";
                    break;
                case "Personal Out":
                    strPunchType = "Personal In";
                    strType = "O";
                    break;
                case "Business Out":
                    strPunchType = "Business In";
                    strType = "O";
                    break;
                case "Business In":
                    strPunchType = "Business Out";
                    strType = "I";
                    break;
                // For these two names the direction comes from this table, not from the word in
                // the name: "In Duty" gives "O" and "Out Duty" gives "I".
                case "In Duty":
                    strPunchType = "Out Duty";
                    strType = "O";
                    break;
                case "Out Duty":
                    strPunchType = "In Duty";
                    strType = "I";
                    break;
                case "Shift In":
                    strPunchType = "Shift Out";
                    strType = "I";
                    break;
                case "Shift Out":
                    strPunchType = "Shift In";
                    strType = "O";
                    break;
                case "Break In":
                    strPunchType = "Break Out";
                    strType = "I";
                    break;
                case "Break Out":
                    strPunchType = "Break In";
                    strType = "O";
                    break;
                case "Lunch In":
                    strPunchType = "Lunch Out";
                    strType = "I";
                    break;
                case "Lunch Out":
                    strPunchType = "Lunch In";
                    strType = "O";
                    break;

                // Here too the table decides: "Official In" gives "O" and "Official Out" gives
                // "I".
                case "Official In":
                    strPunchType = "Official Out";
                    strType = "O";
                    break;

                case "Official Out":
                    strPunchType = "Official In";
                    strType = "I";
                    break;
            }
            if (inType == "P")
            {
                return strPunchType;
            }
            else if (inType == "T")
            {
                return strType;
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Handles an in punch. When an unmapped record exists on the counterpart device, the new
        /// punch replaces that record's in side and the displaced in punch is inserted anew.
        /// Otherwise the decision passes to InsertUpdateInDetails.
        /// </summary>
        public void ReplaceInDetails(string inClk_EmpId, string inClk_DeviceId, string inClk_Date, string inClk_Time, string inClk_Type, string inClk_Remarks, string inClk_User, string inClk_Status)
        {
            DataTable dt;
            string strInDeviceId = string.Empty;
            string level = string.Empty;
            string outDeviceId = string.Empty;
            string strDateTime = string.Empty;
          
            try
            {
                // An empty result means the device has no counterpart. The punch is then dropped
                // without a log entry.
                outDeviceId = GetEquivalentDeviceId(inClk_DeviceId, "I");
                if (outDeviceId != string.Empty)
                {
                    // The date already arrives as a short date from ReplaceAndInsert, so this is
                    // short date, one space, then the time as given.
                    strDateTime = inClk_Date + ' ' + inClk_Time;

                    // Only the first row returned is used. Type "I" asks the procedure for the in
                    // side of an unmapped record on the counterpart device.
                    dt = GettingNonMappedData(inClk_EmpId, outDeviceId, strDateTime, "I");
                    if (dt.Rows.Count > 0)
                    {
                        string inSwipe = string.Empty;
                        string inDevice = string.Empty;
                        string inDate = string.Empty;
                        string inTime = string.Empty;
                        string inPunchType = string.Empty;

                        // Each column is copied only when it is non-null and non-empty. The date
                        // and time are reparsed with Culture and reformatted (short date, long
                        // time) so they have the same shape as incoming punches.
                        if (dt.Rows[0]["Clk_EmpId"] != System.DBNull.Value && Convert.ToString(dt.Rows[0]["Clk_EmpId"]) != string.Empty)
                        {
                            inSwipe = Convert.ToString(dt.Rows[0]["Clk_EmpId"]);
                        }
                        if (dt.Rows[0]["Clk_InDeviceId"] != System.DBNull.Value && Convert.ToString(dt.Rows[0]["Clk_InDeviceId"]) != string.Empty)
                        {
                            inDevice = Convert.ToString(dt.Rows[0]["Clk_InDeviceId"]);
                        }
                        if (dt.Rows[0]["Clk_InDate"] != System.DBNull.Value && Convert.ToString(dt.Rows[0]["Clk_InDate"]) != string.Empty)
                        {
                            inDate = DateTime.Parse(Convert.ToString(dt.Rows[0]["Clk_InDate"]), Culture).ToShortDateString();
                        }
                        if (dt.Rows[0]["Clk_InTime"] != System.DBNull.Value && Convert.ToString(dt.Rows[0]["Clk_InTime"]) != string.Empty)
                        {
                            inTime = DateTime.Parse(Convert.ToString(dt.Rows[0]["Clk_InTime"]), Culture).ToLongTimeString();
                        }
                        if (dt.Rows[0]["Clk_InPunchType"] != System.DBNull.Value && Convert.ToString(dt.Rows[0]["Clk_InPunchType"]) != string.Empty)
                        {
                            inPunchType = Convert.ToString(dt.Rows[0]["Clk_InPunchType"]);
                        }

                        // The record is taken over only when employee, device, date and time were
                        // all read; the punch type may be empty. If any of the four is missing,
                        // nothing is written and the new punch is dropped.
                        if (inSwipe != string.Empty && inDevice != string.Empty && inDate != string.Empty && inTime != string.Empty)
                        {
                            // The order matters. First the record with this Clk_Id gets the new
                            // punch's device, date, time and type. Then the displaced in punch is
                            // inserted as its own record, carrying the new punch's remarks, user
                            // and status. The update step logs and swallows its failures, so the
                            // insert still runs after a failed update.
                            UpdateInAndOutDetailsIntoClockDetails(inClk_DeviceId, inClk_Date, inClk_Time, inClk_Type, inClk_Remarks, inClk_User, this.gstrClockDate, inClk_Status, Convert.ToString(dt.Rows[0]["Clk_Id"]), "I", 0, "");
                            InsertInAndOutDetails(inSwipe, inDevice, DateTime.Parse(inDate, Culture).ToShortDateString(), inTime, inPunchType, inClk_Remarks, inClk_User, inClk_Status, "I", "");
                        }
                    }
                    else
                    {
                        // No unmapped record was found, so the existence check decides between
                        // insert and update. It is given the counterpart device.
                        InsertUpdateInDetails(inClk_EmpId, inClk_DeviceId, DateTime.Parse(inClk_Date, Culture).ToShortDateString(), inClk_Time, inClk_Type, inClk_Remarks, inClk_User, inClk_Status, outDeviceId);
                    }
                }
                
            }
            catch (Exception ex)
            {

                // The error is logged but not rethrown, so ReplaceAndInsert carries on and returns
                // false.
                string fnName = "CollectRawData";
                WriteErrorToEventLog(fnName, "ReplaceInDetails ; SwipeCardNo : " + inClk_EmpId + "; DeviceID : " + inClk_DeviceId + "; Date : " + inClk_Date + "; Time : " + inClk_Time + "; Type : " + inClk_Type + "; Error : " + ex.ToString());
            }
        }


        public DataTable GettingNonMappedData(string inClk_EmpId, string strInDeviceId, string strOutDateTime, string Type)
        {
            DataTable dt = new DataTable();

            try
            {
                SqlParameter objSqlParameter = new SqlParameter("@inClk_EmpId", inClk_EmpId);
                SqlParameter objSqlParameter1 = new SqlParameter("@strOutDeviceId", strInDeviceId);
                SqlParameter objSqlParameter2 = new SqlParameter("@strInDateTime", strOutDateTime);
                SqlParameter objSqlParameter3 = new SqlParameter("@Type", Type);
                SqlParameter[] theSqlParameter = { objSqlParameter, objSqlParameter1, objSqlParameter2, objSqlParameter3 };
                dt = objDatafunction.GettingDatasetUsingParameter(theSqlParameter, "Proc_TA_GettingDataFromClockDetails");
            }
            catch (Exception ex)
            {
                string fnName = "CollectRawData";
                WriteErrorToEventLog(fnName, "GettingNonMappedData ; SwipeCardNo : " + inClk_EmpId + "; DeviceID : " + strInDeviceId + "; InDateTime : " + strOutDateTime + ";Error : " + ex.ToString());
                throw;
            }
            return dt;
        }
        /// <summary>
        /// One call to Proc_TA_UpdateInAndOutPunchDetails. Clk_Id picks the record and type picks
        /// the side. The gstrClockDate parameter hides the field: the in path passes the field,
        /// while ReplaceOutDetails passes an empty string. Failures are logged and not rethrown, so
        /// callers go on to their next step.
        /// </summary>
        public void UpdateInAndOutDetailsIntoClockDetails(string inClk_DeviceId, string inClk_Date, string inClk_Time, string inPunchType, string inClk_Remarks, string inClk_User, string gstrClockDate, string inClk_Status, string clockID, string type, int RecordFromClockdetails, string strPunchTypeRemarksId)
        {
            try
            {
                SqlParameter objSqlParameter = new SqlParameter("@inClk_DeviceId", inClk_DeviceId);
                SqlParameter objSqlParameter1 = new SqlParameter("@inClk_Date", inClk_Date);
                SqlParameter objSqlParameter2 = new SqlParameter("@inClk_Time", inClk_Time);
                SqlParameter objSqlParameter3 = new SqlParameter("@inClk_Type", inPunchType);
                SqlParameter objSqlParameter4 = new SqlParameter("@inClk_Remarks", inClk_Remarks);
                SqlParameter objSqlParameter5 = new SqlParameter("@inClk_User", inClk_User);
                SqlParameter objSqlParameter6 = new SqlParameter("@gstrClockDate", gstrClockDate);
                SqlParameter objSqlParameter7 = new SqlParameter("@inClk_Status", inClk_Status);
                SqlParameter objSqlParameter8 = new SqlParameter("@Clk_Id", clockID);
                SqlParameter objSqlParameter9 = new SqlParameter("@Type", type);
                SqlParameter objSqlParameter10 = new SqlParameter("@RecordFromClockdetails", RecordFromClockdetails);
                SqlParameter objSqlParameter11 = new SqlParameter("@strPunchTypeRemarksId", strPunchTypeRemarksId);

                SqlParameter[] theSqlParameter = { objSqlParameter, objSqlParameter1, objSqlParameter2, objSqlParameter3, objSqlParameter4, objSqlParameter5, objSqlParameter6, objSqlParameter7, objSqlParameter8, objSqlParameter9, objSqlParameter10, objSqlParameter11 };
                objDatafunction.ExecuteQueryUsingParameter(theSqlParameter, "Proc_TA_UpdateInAndOutPunchDetails");
            }
            catch (Exception ex)
            {
                string fnName = "CollectRawData";
                WriteErrorToEventLog(fnName, "UpdateInAndOutDetailsIntoClockDetails; Type : " + type + ";Status : " + inClk_Status + ";ClockDate : " + gstrClockDate + ";User : " + inClk_User + ";Remarks : " + inClk_Remarks + ";Clk_Id : " + clockID + " ; DeviceID : " + inClk_DeviceId + "; Date : " + inClk_Date + "; Time : " + inClk_Time + "; PunchType : " + inPunchType + "; Error : " + ex.ToString());
            }
        }
        /// <summary>
        /// Company id and clock date come from instance fields, not from arguments. Type "I" or "O"
        /// selects the side, and PunchType_Remarks carries a remarks id; the in path always passes
        /// empty.
        /// </summary>
        public void InsertInAndOutDetails(string inClk_EmpId, string inClk_DeviceId, string inClk_Date, string inClk_Time, string inPunchType, string inClk_Remarks, string inClk_User, string inClk_Status, string Type, string PunchType_Remarks)
        {
            try
            {
                SqlParameter objSqlParameter = new SqlParameter("@gstrCompanyId", gstrCompanyId);
                SqlParameter objSqlParameter1 = new SqlParameter("@inClk_EmpId", inClk_EmpId);
                SqlParameter objSqlParameter2 = new SqlParameter("@inClk_DeviceId", inClk_DeviceId);
                SqlParameter objSqlParameter3 = new SqlParameter("@inClk_Date", inClk_Date);
                SqlParameter objSqlParameter4 = new SqlParameter("@inClk_Time", inClk_Time);
                SqlParameter objSqlParameter5 = new SqlParameter("@inPunchType", inPunchType);
                SqlParameter objSqlParameter6 = new SqlParameter("@gstrClockDate", gstrClockDate);
                SqlParameter objSqlParameter7 = new SqlParameter("@inClk_Remarks", inClk_Remarks);
                SqlParameter objSqlParameter8 = new SqlParameter("@inClk_User", inClk_User);
                SqlParameter objSqlParameter9 = new SqlParameter("@inClk_Status", inClk_Status);
                SqlParameter objSqlParameter10 = new SqlParameter("@Type", Type);
                SqlParameter objSqlParameter11 = new SqlParameter("@PunchType_Remarks", PunchType_Remarks);

                SqlParameter[] theSqlParameter = { objSqlParameter, objSqlParameter1, objSqlParameter2, objSqlParameter3, objSqlParameter4, objSqlParameter5, objSqlParameter6, objSqlParameter7, objSqlParameter8, objSqlParameter9, objSqlParameter10, objSqlParameter11 };

                objDatafunction.ExecuteQueryUsingParameter(theSqlParameter, "Proc_TA_InsertInAndOutPunchDetails");
                // The field is cleared after each successful insert, so any later insert sends an
                // empty company id unless the field is set again first. If the procedure throws,
                // the field is not cleared.
                this.gstrCompanyId = string.Empty;
            }
            catch (Exception ex)
            {
                string fnName = "CollectRawData";
                WriteErrorToEventLog(fnName, "InsertInAndOutDetails(SwipeCardNo: " + inClk_EmpId + ";DeviceID: " + inClk_DeviceId + ";Date: " + inClk_Date + ";Time: " + inClk_Time + ";PunchType: " + inPunchType + "); Error : " + ex.ToString());
                // The error is rethrown. The catch in each caller in this file logs it again and
                // stops there.
                throw;
            }
        }
        /// <summary>
        /// Runs when no unmapped record was found. It inserts a new in record, or overwrites the in
        /// side of an existing record, based on two procedure checks. strInserted holds "Y" or "N".
        /// </summary>
        public void InsertUpdateInDetails(string inClk_EmpId, string inClk_DeviceId, string inClk_Date, string inClk_Time, string inType, string inClk_Remarks, string inClk_User, string inClk_Status, string inOutDeviceId)
        {
            DataTable dt;
            DataTable dtMain = new DataTable();
            string strFlag = string.Empty;
            string strPrevOutTime = string.Empty;
            string strInDeviceId = string.Empty;
            string strDateTime = string.Empty;
            string strInserted = "N";
            string Type = string.Empty;
            try
            {
                Type = inType;
                strInDeviceId = inOutDeviceId;
                // An empty counterpart device means nothing is done.
                if (strInDeviceId != string.Empty)
                {
                    strDateTime = inClk_Date + ' ' + inClk_Time;

                    // Looks for an existing record for this employee, device, time and clock date.
                    // No row means a fresh in record is inserted.
                    dt = CheckingDataAlreadyExists(inClk_EmpId, strInDeviceId, strDateTime, this.gstrClockDate, "I");
                    if (dt.Rows.Count == 0)
                    {
                        strInserted = "Y";
                    }
                    else
                    {
                        // An existing row leads to a decision only when both its out date and out
                        // time are present. If either is null or empty, there is neither an insert
                        // nor an update.
                        if (dt.Rows[0]["Clk_OutDate"] != System.DBNull.Value && dt.Rows[0]["Clk_OutTime"] != System.DBNull.Value)
                        {
                            if (Convert.ToString(dt.Rows[0]["Clk_OutDate"]) != string.Empty && Convert.ToString(dt.Rows[0]["Clk_OutTime"]) != string.Empty)
                            {
                                // The out date and time are put into the same "short date, space,
                                // long time" shape as strDateTime, so the procedure gets both ends
                                // in one format.
                                strPrevOutTime = DateTime.Parse(Convert.ToString(dt.Rows[0]["Clk_OutDate"]), Culture).ToShortDateString() + " " + DateTime.Parse(Convert.ToString(dt.Rows[0]["Clk_OutTime"]), Culture).ToLongTimeString();
                                dtMain = CheckingAnyNonMappedDataExists(strDateTime, strPrevOutTime, inClk_EmpId, "I");
                                // Rows[0] is read without a count check, so an empty result
                                // throws, and the catch below logs it with nothing written. A
                                // positive RecordCount leads to a new insert. Zero overwrites the
                                // existing record's in side with this punch.
                                if (Convert.ToInt32(dtMain.Rows[0]["RecordCount"]) > 0)
                                {
                                    strInserted = "Y";
                                }
                                else
                                {
                                    UpdateInAndOutDetailsIntoClockDetails(inClk_DeviceId, inClk_Date, inClk_Time, Type, inClk_Remarks, inClk_User, this.gstrClockDate, inClk_Status, Convert.ToString(dt.Rows[0]["Clk_Id"]), "I", 0, "");
                                }
                            }
                        }
                    }
                    if (strInserted == "Y")
                    {
                        // The new in record is inserted with type "I" and no remarks id.
                        InsertInAndOutDetails(inClk_EmpId, inClk_DeviceId, DateTime.Parse(inClk_Date, Culture).ToShortDateString(), inClk_Time, Type, inClk_Remarks, inClk_User, inClk_Status, "I", "");
                    }
                }


            }
            catch (Exception ex)
            {

                // The error is logged and swallowed; ReplaceInDetails sees no failure.
                string fnName = "CollectRawData";
                WriteErrorToEventLog(fnName, "InsertUpdateInDetails ; SwipeCardNo : " + inClk_EmpId + " ; DeviceID : " + inClk_DeviceId + "; Date : " + inClk_Date + "; Time : " + inClk_Time + "; Type : " + inType + "; OutDeviceId : " + inOutDeviceId + "; Error : " + ex.ToString());
            }
        }
        public DataTable CheckingDataAlreadyExists(string inClk_EmpId, string strInDeviceId, string strOutDateTime, string gstrClockDate, string Type)
        {
            DataTable dt = new DataTable();

            try
            {
                SqlParameter objSqlParameter = new SqlParameter("@inClk_EmpId", inClk_EmpId);
                SqlParameter objSqlParameter1 = new SqlParameter("@strOutDeviceId", strInDeviceId);
                SqlParameter objSqlParameter2 = new SqlParameter("@strInDateTime", strOutDateTime);
                SqlParameter objSqlParameter3 = new SqlParameter("@gstrClockDate", gstrClockDate);
                SqlParameter objSqlParameter4 = new SqlParameter("@Type", Type);
                SqlParameter[] theSqlParameter = { objSqlParameter, objSqlParameter1, objSqlParameter2, objSqlParameter3, objSqlParameter4 };
                dt = objDatafunction.GettingDatasetUsingParameter(theSqlParameter, "Proc_TA_CheckingDataExistsAlready");
            }
            catch (Exception ex)
            {
                string fnName = "CollectRawData";
                WriteErrorToEventLog(fnName, "CheckingDataAlreadyExists(Type:" + inClk_EmpId + ";SwipeCardNo:" + inClk_EmpId + ";DeviceID: " + strInDeviceId + ";Date: " + gstrClockDate + ";Time: " + strOutDateTime + ");Error : " + ex.ToString());
                throw;
            }
            return dt;
        }
        /// <summary>
        /// Runs Proc_TA_CheckingAnyNonMappedInDataExists with both ends of the time range and the
        /// employee. The caller reads RecordCount from the first row. Failures are logged and
        /// rethrown.
        /// </summary>
        public DataTable CheckingAnyNonMappedDataExists(string strInDateTime, string strOutDateTime, string inClk_EmpId, string Type)
        {
            DataTable dt = new DataTable();

            try
            {
                SqlParameter objSqlParameter = new SqlParameter("@strInDateTime", strInDateTime);
                SqlParameter objSqlParameter1 = new SqlParameter("@strOutDateTime", strOutDateTime);
                SqlParameter objSqlParameter2 = new SqlParameter("@inClk_EmpId", inClk_EmpId);
                SqlParameter objSqlParameter3 = new SqlParameter("@Type", Type);
                SqlParameter[] theSqlParameter = { objSqlParameter, objSqlParameter1, objSqlParameter2, objSqlParameter3 };
                dt = objDatafunction.GettingDatasetUsingParameter(theSqlParameter, "Proc_TA_CheckingAnyNonMappedInDataExists");
            }
            catch (Exception ex)
            {
                string fnName = "CollectRawData";
                WriteErrorToEventLog(fnName, "CheckingAnyNonMappedDataExists(Type: " + Type + ";SwipeCardNo: " + inClk_EmpId + ";InDateTime: " + strInDateTime + ";OutDateTime: " + strOutDateTime + ");Error : " + ex.ToString());

                throw ex;
            }
            return dt;
        }

        #endregion
        #region Punch Out
        /// <summary>
        /// Handles an out punch, mirroring ReplaceInDetails, with three differences: the date is
        /// normalized before joining, remarks ids travel in instance fields, and errors are
        /// rethrown instead of swallowed.
        /// </summary>
        public void ReplaceOutDetails(string inClk_EmpId, string inClk_DeviceId, string inClk_Date, string inClk_Time, string inClk_Type, string inClk_Remarks, string inClk_User, string inClk_Status)
        {
            DataTable dt;
            string strOutDeviceId = string.Empty;
            string strInDeviceId = string.Empty;
            string level = string.Empty;
            string inDeviceId = string.Empty;
            string strDateTime = string.Empty;
            try
            {
                // Counterpart device lookup with "O". An empty result drops the punch.
                inDeviceId = GetEquivalentDeviceId(inClk_DeviceId, "O");
                if (inDeviceId != string.Empty)
                {
                    // Unlike the in path, the date is parsed with Culture and reformatted again
                    // before the time is appended.
                    strDateTime = DateTime.Parse(inClk_Date, Culture).ToShortDateString() + ' ' + inClk_Time;

                    dt = GettingNonMappedData(inClk_EmpId, inDeviceId, strDateTime, "O");
                    if (dt.Rows.Count > 0)
                    {
                        string outSwipe = string.Empty;
                        string outDevice = string.Empty;
                        string outDate = string.Empty;
                        string outTime = string.Empty;
                        string remarks = string.Empty;

                        if (dt.Rows[0]["Clk_EmpId"] != System.DBNull.Value && Convert.ToString(dt.Rows[0]["Clk_EmpId"]) != string.Empty)
                        {
                            outSwipe = Convert.ToString(dt.Rows[0]["Clk_EmpId"]);
                        }
                        if (dt.Rows[0]["Clk_OutDeviceId"] != System.DBNull.Value && Convert.ToString(dt.Rows[0]["Clk_OutDeviceId"]) != string.Empty)
                        {
                            outDevice = Convert.ToString(dt.Rows[0]["Clk_OutDeviceId"]);
                        }
                        if (dt.Rows[0]["Clk_OutDate"] != System.DBNull.Value && Convert.ToString(dt.Rows[0]["Clk_OutDate"]) != string.Empty)
                        {
                            outDate = DateTime.Parse(Convert.ToString(dt.Rows[0]["Clk_OutDate"]), Culture).ToShortDateString();
                        }
                        if (dt.Rows[0]["Clk_OutTime"] != System.DBNull.Value && Convert.ToString(dt.Rows[0]["Clk_OutTime"]) != string.Empty)
                        {
                            outTime = DateTime.Parse(Convert.ToString(dt.Rows[0]["Clk_OutTime"]), Culture).ToLongTimeString();
                        }
                        if (dt.Rows[0]["PunchType_Remarks"] != System.DBNull.Value && Convert.ToString(dt.Rows[0]["PunchType_Remarks"]) != string.Empty)
                        {
                            // This is stored on the instance so InsertOutDetails can move the
                            // displaced record's remarks id onto its reinserted record. It is set
                            // even when the check below fails, and it stays set until
                            // InsertOutDetails clears it.
                            this.strOldPunchTypeRemarksId = Convert.ToString(dt.Rows[0]["PunchType_Remarks"]);
                        }
                        if (dt.Rows[0]["Clk_Remarks"] != System.DBNull.Value && Convert.ToString(dt.Rows[0]["Clk_Remarks"]) != string.Empty)
                        {
                            remarks = Convert.ToString(dt.Rows[0]["Clk_Remarks"]);
                        }
                        // Same rule as the in path: all four values must be present, or nothing is
                        // written.
                        if (outSwipe != string.Empty && outDevice != string.Empty && outDate != string.Empty && outTime != string.Empty)
                        {
                            // Overwrites the record's out side with the new punch and sends an
                            // empty clock date. RecordFromClockdetails and strPunchTypeRemarksId
                            // are passed as they currently stand on the instance.
                            UpdateInAndOutDetailsIntoClockDetails(inClk_DeviceId, inClk_Date, inClk_Time, inClk_Type, inClk_Remarks, inClk_User, "", inClk_Status, Convert.ToString(dt.Rows[0]["Clk_Id"]), "O", this.RecordFromClockdetails, this.strPunchTypeRemarksId);
                            // This is cleared before InsertOutDetails, so on this path its
                            // RecordFromClockdetails branch finds an empty id. The reinserted
                            // record gets the displaced record's remarks id if it had one, and
                            // otherwise an empty id, even when RecordFromClockdetails is nonzero.
                            this.strPunchTypeRemarksId = string.Empty;
                            // The displaced out device, date and time are reinserted, but with the
                            // incoming inClk_Type, because the record's own out punch type is
                            // never read.
                            InsertOutDetails(outSwipe, outDevice, DateTime.Parse(outDate, Culture).ToShortDateString(), outTime, inClk_Type, inClk_Remarks, inClk_User, inClk_Status);
                        }
                    }
                    else
                    {
                        // No unmapped record was found, so InsertUpdateOutDetails decides, using
                        // the counterpart device.
                        InsertUpdateOutDetails(inClk_EmpId, inClk_DeviceId, DateTime.Parse(inClk_Date, Culture).ToShortDateString(), inClk_Time, inClk_Type, inClk_Remarks, inClk_User, inClk_Status, inDeviceId);
                    }
                }
            }
            catch (Exception ex)
            {

                // The error is logged and rethrown, so ReplaceAndInsert logs it again and
                // rethrows.
                string fnName = "CollectRawData";
                WriteErrorToEventLog(fnName, "ReplaceOutDetails ; SwipeCardNo : " + inClk_EmpId + "; DeviceID : " + inClk_DeviceId + "; Date : " + inClk_Date + "; Time : " + inClk_Time + "; Type : " + inClk_Type + "; Error : " + ex.ToString());

                throw ex;
            }
        }
        /// <summary>
        /// Inserts an out record with a chosen remarks id, then resets the per-punch instance
        /// fields.
        /// </summary>
        public void InsertOutDetails(string inClk_EmpId, string inClk_DeviceId, string inClk_Date, string inClk_Time, string inType, string inClk_Remarks, string inClk_User, string inClk_Status)
        {
            string punchtype_Remarks = "";
            try
            {
                // The remarks id is chosen in this order: the displaced record's old id first,
                // then the current id when RecordFromClockdetails is nonzero, otherwise empty.
                if (this.strOldPunchTypeRemarksId != string.Empty)
                {
                    punchtype_Remarks = strOldPunchTypeRemarksId;

                }
                else if (this.RecordFromClockdetails != 0)
                {
                    punchtype_Remarks = strPunchTypeRemarksId;
                }
                else
                {
                    punchtype_Remarks = "";
                }
                InsertInAndOutDetails(inClk_EmpId, inClk_DeviceId, inClk_Date, inClk_Time, inType, inClk_Remarks, inClk_User, inClk_Status, "O", punchtype_Remarks);
                // All four shared fields are cleared after a successful insert so the next punch
                // starts clean. If the insert throws, the catch below logs and swallows the error,
                // and the fields keep their values into the next punch.
                this.gstrCompanyId = string.Empty;
                this.strPunchTypeRemarksId = string.Empty;
                this.strOldPunchTypeRemarksId = string.Empty;
                this.RecordFromClockdetails = 0;
            }
            catch (Exception ex)
            {
                string fnName = "CollectRawData";
                WriteErrorToEventLog(fnName, "InsertOutDetails(PunchType_Remarks: " + punchtype_Remarks + ";Clk_Status: " + inClk_Status + ";Clk_User: " + inClk_User + ";Clk_Remarks: " + inClk_Remarks + ";SwipeCardNo: " + inClk_EmpId + ";DeviceID: " + inClk_DeviceId + ";Date: " + inClk_Date + ";Time: " + inClk_Time + ";Type: " + inType + ";)Error : " + ex.ToString());
            }

        }

        #endregion
    }
}
