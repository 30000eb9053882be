/*
 * Pulls recognition logs from networked iris devices and hands them to SQL Server stored
 * procedures, and also holds helpers that turn rows from a configured external database into raw
 * punch records. getIrisDeviceLogs reads the terminal list and points the shared m_selectedDevice
 * field at each terminal in turn. It then calls connectUmx to open or reuse a client kept in
 * m_clients, filters that device's logs, serialises them to XML and passes them to
 * InsertIrisLogsToTimecheck. Because connectUmx and initClient read m_selectedDevice rather than
 * taking a parameter, that field must be set before each connection attempt. The two
 * InsertLogToRawDataTable methods share one date and time decoding scheme, driven by the first row
 * of a settings table, and differ in whether a punch type column feeds the last argument of
 * InsertRawDataDetails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using ResultCollection_Console;
using CMITech.UMXClient;
using CMITech.UMXClient.Entities;
using MySql.Data.MySqlClient;
using System.Data;
using System.Data.SqlClient;
using Convert = System.Convert;

public delegate int CallBack(UInt32 nTotal, UInt32 nDone);
public delegate int FuncProcessData(string strDevInfo, uint nStrDevInfoLen, string strRecvInfo, uint nStrRecvInfo);

namespace TimecheckCollectRawConsole
{
    partial class Program
    {
        /// <summary>
        /// Open device clients keyed by the terminal description string, which is also the device
        /// address. getIrisDeviceLogs replaces it with a fresh dictionary on every call, and only
        /// connectUmx adds entries, after a successful connect.
        /// </summary>
        private Dictionary<string, CMITech.UMXClient.Client> m_clients = null;
        /// <summary>
        /// Every stored procedure call in this file goes through this shared helper instance.
        /// </summary>
        DataFunction objDatafunction = new DataFunction();
        String gstrClockDate = string.Empty;
        String gstrWeeklyOffDate = string.Empty;
        String gstrNextDayIsWeeklyOff = string.Empty;
        String gstrPreviousShiftStartTime = string.Empty;
        String gstrPreviousShiftEndTime = string.Empty;
        DateTime gdtmPreviousShiftStartTime = new DateTime();
        DateTime gdtmPreviousShiftEndTime = new DateTime();
        string strOldPunchTypeRemarksId = string.Empty;
        string strPunchTypeRemarksId = string.Empty;
        Int32 RecordFromClockdetails = 0;
        String gstrCurrentShiftStartTime = string.Empty;
        String gstrCurrentShiftEndTime = string.Empty;
        DateTime gdtmCurrentShiftStartTime = new DateTime();
        DateTime gdtmCurrentShiftEndTime = new DateTime();
        String gstrNextShiftStartTime = string.Empty;
        String gstrNextShiftEndTime = string.Empty;
        DateTime gdtmNextShiftStartTime = new DateTime();
        DateTime gdtmNextShiftEndTime = new DateTime();
        String gstrPunchInterval = string.Empty;
        int gintShiftId = 0;
        int gintCompanyId = 0;
        int gintNextDayShiftId = 0;
        int gintWeeklyOffShiftCount = 0;
        TimeSpan tsMaxHoursNextDayIsWeeklyOff = new TimeSpan();
        string strClk_Status = string.Empty;
        TimeSpan tsWeeklyOffStartHours_24HrsShift = new TimeSpan();
        Boolean IsPreviousShift_24Hours = false;
        Boolean IsCurrentShift_24Hours = false;
        Boolean IsNextShift_24Hours = false;
        String PackageVersion = string.Empty;
        String strIsAutoShiftEmployee = string.Empty;
        /// <summary>
        /// The terminal currently being processed. initClient uses it as the device address and
        /// connectUmx uses it as the dictionary key, so it must hold the right value before either
        /// is called.
        /// </summary>
        private string m_selectedDevice = null;

        /// <summary>
        /// Walks every terminal returned by Proc_TA_SelectTerminalDetails and, for each reachable
        /// one, uploads the logs fetched with logID. Failures inside one device's fetch are logged
        /// and the loop moves on to the next terminal. Failures outside that inner try, such as in
        /// the terminal query or an uncaught connection exception, end the whole run through the
        /// outer catch.
        /// </summary>
        public void getIrisDeviceLogs(int logID)
        {
            DataTable deviceDs = new DataTable();
            string readerID = "";
            try
            {
                // Starting with an empty dictionary means each call reconnects to every device
                // instead of reusing clients from an earlier call.
                m_clients = new Dictionary<string, Client>();
                m_selectedDevice = "";
                SqlParameter sqlParameterType = new SqlParameter("@Type", "A");
                SqlParameter sqlParameterTerminalID = new SqlParameter("@TerminalID", SqlDbType.BigInt);
                SqlParameter sqlParameterUser = new SqlParameter("@UserGroupName", "SuperAdmin");

                SqlParameter[] parameters = { sqlParameterType, sqlParameterTerminalID, sqlParameterUser };
                // Terminals are selected with type "A" and the SuperAdmin group name; each
                // returned row drives one pass of the loop below.
                deviceDs = objDatafunction.GettingDatasetUsingParameter(parameters, "Proc_TA_SelectTerminalDetails");

                foreach (DataRow drIP in deviceDs.Rows)
                {
                    // Overwrites the shared field that connectUmx reads next. The description
                    // serves as the client address, and the reader ID becomes @TerminalID in the
                    // insert procedure.
                    m_selectedDevice = Convert.ToString(drIP["Terminal_Description"]);
                    readerID = Convert.ToString(drIP["Terminal_ReaderID"]);

                    //split ip Address based on dot operator
                    string[] arryTerminalDescription = m_selectedDevice.Split('.');
                    //Check sum of arry length for deviceType 
                    if (arryTerminalDescription.Length < 3)
                    {
                        // Descriptions with fewer than three dot-separated parts, such as a plain
                        // name with no dots, are not treated as device addresses and are skipped
                        // before any connection attempt.
                        continue;
                    }

                    // Opens or reuses the connection for m_selectedDevice. When both attempts
                    // fail, nothing is added to m_clients, so the check below falls to the "Not
                    // connected" warning.
                    connectUmx(false);
                    //get iris logs from device
                    if (!string.IsNullOrEmpty(m_selectedDevice))
                    {
                        if (m_clients.ContainsKey(m_selectedDevice) && m_clients[m_selectedDevice] != null && m_clients[m_selectedDevice].IsConnected())
                        {
                            try
                            {
                                // GetLogs runs inside its own try, so a device error is logged and
                                // the loop continues with the next terminal.
                                List<Log> logCollection = m_clients[m_selectedDevice].GetLogs(logID);
                                if (logCollection != null)
                                {
                                    // Column order here must match the argument order of Rows.Add
                                    // below, since the values are placed by position.
                                    DataTable dtResult = new DataTable();
                                    dtResult.TableName = "IrisLog_Table";
                                    dtResult.Columns.Add("AdditionalData", typeof(string));
                                    dtResult.Columns.Add("EventType", typeof(string));
                                    dtResult.Columns.Add("Info", typeof(string));
                                    dtResult.Columns.Add("LogUID", typeof(int));
                                    dtResult.Columns.Add("SubjectUID", typeof(string));
                                    dtResult.Columns.Add("Timestamp", typeof(DateTime));
                                    foreach (Log l in logCollection)
                                    {
                                        // A log is kept only when every text field is non-empty
                                        // and LogUID is not zero. Among those, only allowed
                                        // recognition events enter the table, so denied or other
                                        // event kinds never reach the database.
                                        if (l.AdditionalData != null && l.AdditionalData != "" && l.EventType != null && l.EventType != "" && l.Info != null && l.Info != "" && l.LogUID != 0 && l.SubjectUID != null && l.SubjectUID != "" && l.Timestamp != null)
                                        {
                                            if (l.AdditionalData == "Allowed" && l.EventType == "Recognition")
                                            {
                                                dtResult.Rows.Add(l.AdditionalData, l.EventType, l.Info, l.LogUID, l.SubjectUID, l.Timestamp);
                                            }

                                        } 
                                    }

                                    // An empty table, whether the device returned no logs or none
                                    // passed the filter, is reported with the same message as a
                                    // null collection.
                                    if (dtResult.Rows.Count > 0)
                                    {
                                        // Serialize to string
                                        System.IO.StringWriter sw = new System.IO.StringWriter();
                                        // A table outside a DataSet is written with each row as an
                                        // element named after TableName, so the procedure receives
                                        // IrisLog_Table elements with one child per column.
                                        dtResult.WriteXml(sw);
                                        // Convert.ToString on the writer returns its accumulated
                                        // text, which is the full XML document.
                                        string result = Convert.ToString(sw);
                                        InsertIrisLogsToTimecheck(result, m_selectedDevice, readerID);
                                    }
                                    else
                                    {
                                        //Write Error in log when there is no new logs in device   
                                        WriteErrorToEventLog("CollectRawData", "[Error] " + System.DateTime.Now + " Fail to get logs");
                                    }
                                }
                                else
                                    WriteErrorToEventLog("CollectRawData", "[Error] " + System.DateTime.Now + " Fail to get logs");
                            }
                            catch (DeviceNotFoundException dne)
                            {
                                WriteErrorToEventLog("CollectRawData", "[Error] " + System.DateTime.Now + " " + dne.Message);
                            }
                            catch (Exception e)
                            {
                                WriteErrorToEventLog("CollectRawData", "[Error] :" + e.Message);
                            }
                        }

                        else
                        {
                            WriteErrorToEventLog("CollectRawData", "[Warning] " + System.DateTime.Now + " Not connected to a device.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "getIrisDeviceLogs()\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Sends one device's XML log batch, its address and its reader ID to
        /// InsertIrisLogsFromDevice. Any database error is logged and swallowed, so the caller
        /// carries on with the next terminal.
        /// </summary>
        public void InsertIrisLogsToTimecheck(string deviceLogs, string ipAddress, string TerminalID)
        {
            try
            {
                SqlParameter sqlparamLogData = new SqlParameter("@LogData", deviceLogs);
                SqlParameter sqlparamipAddress = new SqlParameter("@ipAddress", ipAddress);
                SqlParameter sqlparamTerminalID = new SqlParameter("@TerminalID", TerminalID);
                SqlParameter[] sqlparam = { sqlparamLogData, sqlparamipAddress, sqlparamTerminalID };
                objDatafunction.ExecuteQueryUsingParameter(sqlparam, "InsertIrisLogsFromDevice");
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "UpdateRawDataFlag()\r\n" + ex.Message);
            }

           
        }

        /// <summary>
        /// Builds a new client for m_selectedDevice with an empty serial number and SSL off, and
        /// returns that empty serial number. The caller receives the client itself through the ref
        /// parameter.
        /// </summary>
        private string initClient(ref Client client)
        {
            string deviceAddress = m_selectedDevice;
            string srNo = "";
            bool ssl = false;

            client = new Client(deviceAddress, srNo, ssl);
            return srNo;
        }


        /// <summary>
        /// Ensures m_clients holds a connected client for m_selectedDevice. A connected entry
        /// returns at once, while a stale or null entry is removed first so the Add below cannot
        /// meet a duplicate key. A plain connect that fails, including one that throws either
        /// caught exception, retries once with forceConnect true, which uses StealConnect. That
        /// second call never recurses, because its failure branch only writes a message. Exceptions
        /// of other types propagate to the caller.
        /// </summary>
        private void connectUmx(bool forceConnect = false)
        {
            Console.WriteLine("Entered Connect Umx method");
            if (!string.IsNullOrEmpty(m_selectedDevice) && m_clients.ContainsKey(m_selectedDevice))
            {
                Console.WriteLine("Connection Status");
                if (m_clients[m_selectedDevice] != null && m_clients[m_selectedDevice].IsConnected())
                {
                    Console.WriteLine("[Info] " + System.DateTime.Now + " Device is already connected.");
                    return;
                }
                else
                {
                    Console.WriteLine("Removal Entered");
                    m_clients.Remove(m_selectedDevice);
                }
            }
            Client client = null;
            // The device address comes from m_selectedDevice inside initClient, so this picks up
            // whichever terminal the caller last selected.
            string srNo = initClient(ref client);
            Console.WriteLine("Serial Number:" + srNo);
            bool connectSuccessful = false;
            try
            {
                if (forceConnect)
                    connectSuccessful = client.StealConnect(true, true, false, -1);
                else
                    connectSuccessful = client.Connect(true, true, false, -1);
            }
            catch (DeviceNotFoundException dnfe)
            {
                WriteErrorToEventLog("CollectRawData", "connectUmx()\r\n" + dnfe.Message);
            }
            catch (InvalidSerialNumberException isne)
            {
                WriteErrorToEventLog("CollectRawData", "connectUmx()\r\n" + isne.Message);
            }
            // connectSuccessful stays false when either caught exception is thrown, which sends
            // control to the retry or error branch below.
            Console.WriteLine("Connection Status:" + connectSuccessful);

            if (connectSuccessful)
            {
                Console.WriteLine("Enter Connecting portion");
                // initClient always returns an empty serial, so the device id is read from the
                // device configuration after connecting. It is only written to the console.
                if (srNo == "")
                    srNo = client.GetConfigString("launcher.device.deviceinfo.deviceid");
                Console.WriteLine("Serial Number:" + srNo);
                // Only successful connections are stored, so a device that fails both attempts
                // stays absent and is reported by the caller.
                m_clients.Add(m_selectedDevice, client);
            }
            else
                if (forceConnect)
            {
                Console.WriteLine("[Error] " + System.DateTime.Now + " Error forcing connection to device.");
            }
            else
            {
                Console.WriteLine("[Info] " + System.DateTime.Now + " Device is already connected to another client.  Press Force Connect to steal the connection.");
                // A second attempt with forceConnect true takes over the connection held by
                // another client.
                connectUmx(true);
            }
        }
        /// <summary>
        /// Builds a table named after T, with one column per public instance property and one row
        /// per item, reading the values by reflection in property order. Nullable property types
        /// are unwrapped because DataColumn does not accept Nullable&lt;T&gt;. For example, an int?
        /// property becomes an int column.
        /// </summary>
        public static DataTable ToDataTable<T>(List<T> items)
        {
            var tb = new DataTable(typeof(T).Name);

            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (var prop in props)
            {
                Type t = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                tb.Columns.Add(prop.Name, t);
            }

            foreach (var item in items)
            {
                var values = new object[props.Length];
                for (var i = 0; i < props.Length; i++)
                {
                    // values[i] lines up with the columns because both come from the same props
                    // array in the same order.
                    values[i] = props[i].GetValue(item, null);
                }

                tb.Rows.Add(values);
            }

            return tb;
        }



          
        /// <summary>
        /// Passes a log table name and its last log ID to
        /// Proc_Ta_InsertAndUpdateDeviceLogTableDetails. Unlike the other database helpers here, a
        /// failure is rethrown to the caller instead of being logged.
        /// </summary>
        public void InsertDeviceLogDetails(string tblName, double lastLogID)
        {
            try
            {
                SqlParameter sqlParameterTblName = new SqlParameter("@TblName", tblName);
                SqlParameter sqlParameterLastLogID = new SqlParameter("@LastLogID", lastLogID);
                SqlParameter[] parameters = { sqlParameterTblName, sqlParameterLastLogID };

                objDatafunction.ExecuteQueryUsingParameter(parameters, "Proc_Ta_InsertAndUpdateDeviceLogTableDetails");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Looks up the stored details for one device log table. On failure the error is logged and
        /// an empty table is returned, so callers must handle zero rows.
        /// </summary>
        public DataTable GetDeviceLogTableDetails(string logTableName)
        {
            DataTable dt = new DataTable();
            try
            {
                SqlParameter sqlParameterDeviceLog_TableName = new SqlParameter("@DeviceLog_TableName", logTableName);
                SqlParameter[] parameters = { sqlParameterDeviceLog_TableName };

                dt = objDatafunction.GettingDatasetUsingParameter(parameters, "Proc_TA_GetDeviceLogTableDetails");

            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "Proc_TA_GetDeviceLogTableDetails()\r\n" + ex.Message);
            }

            return dt;
        }

        //Collect dataTable, device reader no, cardno date, time,punchtype fields from Logdetails
        private void InsertLogToRawDataTable(DataTable dtRDBMSDetails, DataTable dtRdbmsRawData, string strColReaderNo, string strColCardNo, string strColDateTime, string strColDate, string strColTime,string strColType)
        {
            // Reads each row of dtRdbmsRawData through the given column names and inserts it as a
            // raw punch. Row 0 of dtRDBMSDetails sets the decoding. With RDBMS_DateTimeBit "True",
            // one combined date-time column is read. With "False", separate date and time columns
            // are read, going through DecryptDateTime when IsEncrypted is "True" and parsed with
            // Culture otherwise. dtRDBMSDetails needs at least one row.
            DateTime dtmDateTime = new DateTime();
            String logDate = string.Empty;
            string logTime = string.Empty;

            string swipeCardNo;
            string readerNo;
            string punchType;

            foreach (DataRow dr in dtRdbmsRawData.Rows)
            {
                swipeCardNo = string.Empty;
                readerNo = string.Empty;
                punchType = string.Empty;
                logDate = string.Empty;
                logTime = string.Empty;
                // Rows missing a reader, card or punch type value are skipped entirely, with
                // nothing logged.
                if ((dr[strColReaderNo] != DBNull.Value) && (dr[strColCardNo] != DBNull.Value) && (dr[strColType] != DBNull.Value) &&
                                  (Convert.ToString(dr[strColReaderNo]) != string.Empty) && (Convert.ToString(dr[strColCardNo]) != string.Empty) &&
                                  (Convert.ToString(dr[strColType]) != string.Empty))
                {
                    #region Fetch Date and Time

                    // If RDBMS_DateTimeBit is null or neither "True" nor "False", or if
                    // IsEncrypted is null, logDate stays empty and the insert check below silently
                    // drops the row.
                    if (dtRDBMSDetails.Rows[0]["RDBMS_DateTimeBit"] != DBNull.Value)
                    {
                        if (Convert.ToString(dtRDBMSDetails.Rows[0]["RDBMS_DateTimeBit"]) == "True")
                        {
                            if ((dr[strColDateTime] != DBNull.Value) && (Convert.ToString(dr[strColDateTime]) != string.Empty) && (Convert.ToString(dr[strColDateTime]) != "0"))
                            {
                                dtmDateTime = DateTime.Parse(Convert.ToString(dr[strColDateTime]), Culture);
                                logDate = dtmDateTime.ToShortDateString();
                                // The combined path uses the culture's short time form, while the
                                // split path below uses the long time form, which includes
                                // seconds.
                                logTime = dtmDateTime.ToShortTimeString();
                            }
                        }
                        else if (Convert.ToString(dtRDBMSDetails.Rows[0]["RDBMS_DateTimeBit"]) == "False")
                        {
                            if ((dr[strColDate] != DBNull.Value) && (dr[strColTime] != DBNull.Value) && (Convert.ToString(dr[strColDate]) != string.Empty) && (Convert.ToString(dr[strColTime]) != string.Empty) && (Convert.ToString(dr[strColDate]) != "0") && (Convert.ToString(dr[strColTime]) != "0"))
                            {
                                if (dtRDBMSDetails.Rows[0]["IsEncrypted"] != DBNull.Value)
                                {
                                    if (Convert.ToString(dtRDBMSDetails.Rows[0]["IsEncrypted"]) == "True")
                                    {
                                        //decrypt date time
                                        logDate = DecryptDateTime(int.Parse(Convert.ToString(dr[strColDate])), "D");
                                        // Encrypted columns must hold integer text. int.Parse
                                        // throws on anything else, and since this step sits
                                        // outside the try, the exception leaves the method without
                                        // the row being logged.
                                        logTime = DecryptDateTime(int.Parse(Convert.ToString(dr[strColTime])), "T");
                                    }
                                    else
                                    {
                                        logDate = DateTime.Parse(Convert.ToString(dr[strColDate]), Culture).ToShortDateString();
                                        logTime = DateTime.Parse(Convert.ToString(dr[strColTime]), Culture).ToLongTimeString();
                                    }
                                }

                            }


                        }
                    }
                    #endregion

                    #region Insert LogData Into Raw mdb

                    swipeCardNo = string.Empty;
                    readerNo = string.Empty;
                    punchType = string.Empty;
                    try
                    {


                        // Rows whose date or time could not be decoded are dropped here without
                        // logging.
                        if (dr[strColCardNo] != DBNull.Value && dr[strColReaderNo] != DBNull.Value && dr[strColType] != DBNull.Value && logDate != string.Empty && logDate != "0" && logTime != string.Empty && logTime != "0")
                        {
                            punchType = Convert.ToString(dr[strColType]);

                            // Punch type values "0" to "15" replace the reader number in the last
                            // argument, and any other value falls back to the reader column. For
                            // example, type "3" sends "3", while type "IN" with reader "7" sends
                            // "7".
                            switch (punchType)
                            {
                                case "0":
                                case "1":
                                case "2":
                                case "3":
                                case "4":
                                case "5":
                                case "6":
                                case "7":
                                case "8":
                                case "9":
                                case "10":
                                case "11":
                                case "12":
                                case "13":
                                case "14":
                                case "15":
                                    readerNo = punchType;
                                    break;
                                default:
                                    readerNo = Convert.ToString(dr[strColReaderNo]);
                                    break;
                            }

                            // The card and reader columns go in unchanged. The date is parsed with
                            // Culture and printed again by Convert.ToString, which uses the
                            // current culture and adds a midnight time part.
                            InsertRawDataDetails(Convert.ToString(dr[strColCardNo]), Convert.ToString(dr[strColReaderNo]), Convert.ToString(DateTime.Parse(logDate, Culture)), logTime, readerNo);
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteErrorToEventLog("CollectRawData", "CollectRBMSRawData(); SwipeCardNo : " + dr[strColCardNo].ToString() + "; ReaderNo : " + dr[strColReaderNo].ToString() + "; Date : " + logDate + "; Time : " + logTime + "; Punch Type : " + readerNo + "; Error : " + ex.ToString());
                        // The row's values are logged and the exception is rethrown, so one bad
                        // row stops processing of every later row.
                        throw ex;
                    }
                    #endregion
                }
            }
        }

        //Collect dataTable, device reader no, cardno date, time fields from log details
        private void InsertLogToRawDataTable_WithOutPunchTypes(DataTable dtRDBMSDetails, DataTable dtRdbmsRawData, string strColReaderNo, string strColCardNo, string strColDateTime, string strColDate, string strColTime)
        {
            // Uses the same decoding and checks as InsertLogToRawDataTable but reads no punch type
            // column, so a row needs only reader and card values. The last argument of
            // InsertRawDataDetails is always the reader column, so the reader number is passed
            // twice.
            DateTime dtmDateTime = new DateTime();
            String logDate = string.Empty;
            string logTime = string.Empty;

            string swipeCardNo;
            string readerNo;
            string punchType;

            foreach (DataRow dr in dtRdbmsRawData.Rows)
            {
                swipeCardNo = string.Empty;
                readerNo = string.Empty;
                punchType = string.Empty;
                logDate = string.Empty;
                logTime = string.Empty;
                if ((dr[strColReaderNo] != DBNull.Value) && (dr[strColCardNo] != DBNull.Value) &&
                                  (Convert.ToString(dr[strColReaderNo]) != string.Empty) && (Convert.ToString(dr[strColCardNo]) != string.Empty))
                {
                    #region Fetch Date and Time

                    // If RDBMS_DateTimeBit or IsEncrypted is null, or the bit is neither "True"
                    // nor "False", the date stays empty and the row is dropped below.
                    if (dtRDBMSDetails.Rows[0]["RDBMS_DateTimeBit"] != DBNull.Value)
                    {
                        if (Convert.ToString(dtRDBMSDetails.Rows[0]["RDBMS_DateTimeBit"]) == "True")
                        {
                            if ((dr[strColDateTime] != DBNull.Value) && (Convert.ToString(dr[strColDateTime]) != string.Empty) && (Convert.ToString(dr[strColDateTime]) != "0"))
                            {
                                dtmDateTime = DateTime.Parse(Convert.ToString(dr[strColDateTime]), Culture);
                                logDate = dtmDateTime.ToShortDateString();
                                logTime = dtmDateTime.ToShortTimeString();
                            }
                        }
                        else if (Convert.ToString(dtRDBMSDetails.Rows[0]["RDBMS_DateTimeBit"]) == "False")
                        {
                            if ((dr[strColDate] != DBNull.Value) && (dr[strColTime] != DBNull.Value) && (Convert.ToString(dr[strColDate]) != string.Empty) && (Convert.ToString(dr[strColTime]) != string.Empty) && (Convert.ToString(dr[strColDate]) != "0") && (Convert.ToString(dr[strColTime]) != "0"))
                            {
                                if (dtRDBMSDetails.Rows[0]["IsEncrypted"] != DBNull.Value)
                                {
                                    if (Convert.ToString(dtRDBMSDetails.Rows[0]["IsEncrypted"]) == "True")
                                    {
                                        //decrypt date time
                                        logDate = DecryptDateTime(int.Parse(Convert.ToString(dr[strColDate])), "D");
                                        // int.Parse here runs outside the try, so non-numeric
                                        // encrypted values end the method without being logged.
                                        logTime = DecryptDateTime(int.Parse(Convert.ToString(dr[strColTime])), "T");
                                    }
                                    else
                                    {
                                        logDate = DateTime.Parse(Convert.ToString(dr[strColDate]), Culture).ToShortDateString();
                                        logTime = DateTime.Parse(Convert.ToString(dr[strColTime]), Culture).ToLongTimeString();
                                    }
                                }

                            }


                        }
                    }
                    #endregion

                    #region Insert LogData Into Raw mdb

                    swipeCardNo = string.Empty;
                    readerNo = string.Empty;
                    punchType = string.Empty;
                    try
                    {


                        // Rows with no decoded date or time are skipped here without any message.
                        if (dr[strColCardNo] != DBNull.Value && dr[strColReaderNo] != DBNull.Value && logDate != string.Empty && logDate != "0" && logTime != string.Empty && logTime != "0")
                        {                   
                            readerNo = Convert.ToString(dr[strColReaderNo]);
                            InsertRawDataDetails(Convert.ToString(dr[strColCardNo]), Convert.ToString(dr[strColReaderNo]), Convert.ToString(DateTime.Parse(logDate, Culture)), logTime, readerNo);
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteErrorToEventLog("CollectRawData", "CollectRBMSRawData(); SwipeCardNo : " + dr[strColCardNo].ToString() + "; ReaderNo : " + dr[strColReaderNo].ToString() + "; Date : " + logDate + "; Time : " + logTime + "; Punch Type : " + readerNo + "; Error : " + ex.ToString());
                        // Rethrowing stops the loop, so rows after a failing one are not inserted.
                        throw ex;
                    }
                    #endregion
                }
            }
        }

    }
}
