/*
 * Pulls attendance punches out of device-side databases into the main attendance store, and holds
 * the small stored-procedure wrappers and logging helpers the rest of the Program class calls.
 * CollectMDBRawData reads one configuration row for a terminal and opens the device connection
 * through objDatafunction. It runs the configured query and passes each valid punch to
 * InsertRawDataDetails or to the bulk insert helper, decoding packed hexadecimal dates and times
 * through DecryptDateTime where the configuration marks them encrypted. It changes the time
 * patterns of the shared Culture object, so later formatting that uses Culture follows whichever
 * pattern was set last. Failures are written through WriteErrorToEventLog; some wrappers then
 * rethrow while others swallow the error and return a default.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Data.OleDb;
using CMITech.UMXClient;
using System.Data;
using MySql.Data.MySqlClient;
using Npgsql;
using Cryptographys;
using TimecheckCollectRawConsole;
using ResultCollection_Console;
using Microsoft.Win32;

namespace TimecheckCollectRawConsole
{
    internal partial class Program
    {
        /// <summary>
        /// Decodes a date or time packed as hexadecimal digit pairs in an integer. The value is
        /// printed as uppercase hex and left-padded; for "T" the pairs are hours, minutes and
        /// seconds, and for "D" they are year, day and month. Example for "T": 663045 is hex A1E05,
        /// so hours A=10, minutes 1E=30, seconds 05=5, giving "10:30:05". Zero returns an empty
        /// string. Any inType other than "D" or "T" leaves the padded hex text, which then goes
        /// through the final parse check.
        /// </summary>
        public string DecryptDateTime(int inDateTime, string inType)
        {
            if (inDateTime == 0)
            {
                return (string.Empty);
            }
            string hours = string.Empty;
            string minutes = string.Empty;
            string seconds = string.Empty;
            string dd = string.Empty;
            string mm = string.Empty;
            string yy = string.Empty;
            // "X" prints no leading zeros, so an hour or year below 16 shows as a single digit;
            // that is why a five-digit layout with a one-digit first field is handled below.
            string dateTime = inDateTime.ToString("X");

            // Pads by whole digit pairs: 3 or 4 digits become 5 or 6, and 1 or 2 digits become 5
            // or 6 as well. Seven or more digits, such as the eight-digit form of a negative
            // input, match neither layout below, so every part stays empty and parsing fails.
            if (dateTime.Length == 3 || dateTime.Length == 4)
            {
                dateTime = "00" + dateTime;
            }
            else if (dateTime.Length == 2 || dateTime.Length == 1)
            {
                dateTime = "0000" + dateTime;
            }
            if (inType == "D")
            {
                // Five digits mean one leading year digit followed by the day pair and the month
                // pair; each part is rewritten as two decimal digits before parsing.
                if (dateTime.Length == 5)
                {
                    dd = Convert.ToInt16(dateTime.Substring(1, 2), 16).ToString("00");
                    mm = Convert.ToInt16(dateTime.Substring(3, 2), 16).ToString("00");
                    yy = Convert.ToInt16(dateTime.Substring(0, 1), 16).ToString("00");
                }
                else if (dateTime.Length == 6)
                {
                    dd = Convert.ToInt16(dateTime.Substring(2, 2), 16).ToString("00");
                    mm = Convert.ToInt16(dateTime.Substring(4, 2), 16).ToString("00");
                    yy = Convert.ToInt16(dateTime.Substring(0, 2), 16).ToString("00");
                }
                // ParseExact reads the decoded fields in a fixed invariant day/month/year order,
                // then the result is reformatted as a short date in Culture. This call sits
                // outside the try below, so an invalid day or month throws straight to the caller
                // without an event log entry.
                dateTime = DateTime.ParseExact(dd + "/" + mm + "/" + yy, "dd/MM/yy", System.Globalization.CultureInfo.InvariantCulture).ToString("d", Culture);
            }
            else if (inType == "T")
            {
                // Same padding rule as the date branch: five digits mean a single hex digit for
                // the hour.
                if (dateTime.Length == 5)
                {
                    hours = Convert.ToInt16(dateTime.Substring(0, 1), 16).ToString("00");
                    minutes = Convert.ToInt16(dateTime.Substring(1, 2), 16).ToString("00");
                    seconds = Convert.ToInt16(dateTime.Substring(3, 2), 16).ToString("00");
                }
                else if (dateTime.Length == 6)
                {
                    hours = Convert.ToInt16(dateTime.Substring(0, 2), 16).ToString("00");
                    minutes = Convert.ToInt16(dateTime.Substring(2, 2), 16).ToString("00");
                    seconds = Convert.ToInt16(dateTime.Substring(4, 2), 16).ToString("00");
                }
                // Empty parts leave "::" here, which the parse check below rejects.
                dateTime = hours + ":" + minutes + ":" + seconds;
            }

            // The parse only validates the built text against Culture; the parsed value is
            // discarded and the string itself is returned.
            try
            {
                DateTime parsedDateTime = DateTime.Parse(dateTime, Culture);
            }
            catch (Exception ex)
            {
                dateTime = string.Empty;
                WriteErrorToEventLog("CollectRawData", "function : DecryptDateTime ; DateTime : " + inDateTime + "; inType : " + inType + "; Error : " + ex.ToString());
                // Logs the raw integer and type so the stored value can be traced, then rethrows
                // to the row loop in CollectMDBRawData, which logs again and stops the run.
                throw ex;
            }

            return (dateTime);
        }

        /// <summary>
        /// Collects punches for one terminal from its device database. The terminal's configuration
        /// row names the connection string, the table, and the device columns holding reader, card,
        /// punch type and either one combined date-time column or a separate date and time pair.
        /// The named brand case walks monthly tables and resumes from a stored last log number.
        /// Every other brand runs one query, writes each row individually, then runs an update per
        /// row keyed on its nIndex value. Any exception is logged with terminal, file type and
        /// brand and rethrown.
        /// </summary>
        public void CollectMDBRawData(int intTerminalID, string inFileType, string strBrandName)
        {
            Console.WriteLine("CollectMDBRawData Entered");
            DataTable dtblDatabaseDetails = new DataTable();
            DataTable dtblDatas = new DataTable();
            DataTable dtlb_Tablenames = new DataTable();
            DataTable dtLastCollectedDetails = new DataTable();
            DateTime logtime = new DateTime();
            string dataCollectionQuery = string.Empty;
            string strConnectionString = string.Empty;
            string connectionString = string.Empty;
            string strTableName = string.Empty;
            string strSwipeCardNo = string.Empty;
            string strReaderNo = string.Empty;
            string strDate = string.Empty;
            string strTime = string.Empty;
            string strLogDateTime = string.Empty;
            string strUpdateQuery = string.Empty;
            string strPunchingType = string.Empty;
            string strJoinQuery = string.Empty;
            string strRDBMS_MDB_Flag = string.Empty;
            string strTransactionIdentifier = string.Empty;
            string strTransactionIdentifierValue = string.Empty;
            string strCheckTable = string.Empty;
            char[] splitter = { ';' };
            try
            {
                // Only the first row of this result is read; an empty result skips collection
                // without error.
                dtblDatabaseDetails = GettingDeviceDataBaseDetails(intTerminalID, inFileType);
                if (dtblDatabaseDetails.Rows.Count > 0)
                {
                    //Reading values fron database details table
                    Console.WriteLine("Database Detailes reviewed successfully");
                    if (!(dtblDatabaseDetails.Rows[0]["ConnectionString"] == DBNull.Value))
                    {
                        strConnectionString = Convert.ToString(dtblDatabaseDetails.Rows[0]["ConnectionString"]);
                        if (strConnectionString != "")
                        {
                            // A value containing ';' splits into several parts and is used as a
                            // plain connection string. A value with no ';' is treated as encrypted
                            // text and decrypted with an empty key argument. An empty value leaves
                            // connectionString empty.
                            string[] threeParts = strConnectionString.Split(splitter);
                            if (threeParts.Length > 1)
                                connectionString = Convert.ToString(dtblDatabaseDetails.Rows[0]["ConnectionString"]);
                            else
                                connectionString = Cryptography.Decrypt_BioStar(Convert.ToString(dtblDatabaseDetails.Rows[0]["ConnectionString"]), "");
                        }
                    }
                    if (!(dtblDatabaseDetails.Rows[0]["TableName"] == DBNull.Value))
                    {
                        strTableName = Convert.ToString(dtblDatabaseDetails.Rows[0]["TableName"]);
                    }
                    if (!(dtblDatabaseDetails.Rows[0]["MDB_ReaderNo"] == DBNull.Value))
                    {
                        strReaderNo = Convert.ToString(dtblDatabaseDetails.Rows[0]["MDB_ReaderNo"]);
                    }
                    if (!(dtblDatabaseDetails.Rows[0]["MDB_CardNo"] == DBNull.Value))
                    {
                        strSwipeCardNo = Convert.ToString(dtblDatabaseDetails.Rows[0]["MDB_CardNo"]);
                    }
                    if (!(dtblDatabaseDetails.Rows[0]["MDB_DateTimeBit"] == DBNull.Value))
                    {
                        // The comparison is against "True"/"False", the text Convert.ToString
                        // gives for a boolean column; it selects one combined date-time column or
                        // a separate date and time column pair.
                        if (Convert.ToString(dtblDatabaseDetails.Rows[0]["MDB_DateTimeBit"]) == "True")
                        {
                            if (!(dtblDatabaseDetails.Rows[0]["MDB_DateTime"] == DBNull.Value))
                            {
                                strLogDateTime = Convert.ToString(dtblDatabaseDetails.Rows[0]["MDB_DateTime"]);
                            }
                        }
                        else if (Convert.ToString(dtblDatabaseDetails.Rows[0]["MDB_DateTimeBit"]) == "False")
                        {
                            // Both column names must be present; if either is null, both stay
                            // empty and the collection query below is not loaded.
                            if (dtblDatabaseDetails.Rows[0]["MDB_Date"] != DBNull.Value && dtblDatabaseDetails.Rows[0]["MDB_Time"] != DBNull.Value)
                            {
                                strDate = Convert.ToString(dtblDatabaseDetails.Rows[0]["MDB_Date"]);
                                strTime = Convert.ToString(dtblDatabaseDetails.Rows[0]["MDB_Time"]);
                            }
                        }
                    }
                    if (!(dtblDatabaseDetails.Rows[0]["MDB_Type"] == DBNull.Value))
                    {
                        strPunchingType = Convert.ToString(dtblDatabaseDetails.Rows[0]["MDB_Type"]);
                    }
                    if (!(dtblDatabaseDetails.Rows[0]["RDBMS_MDB_Flag"] == DBNull.Value))
                    {
                        strRDBMS_MDB_Flag = Convert.ToString(dtblDatabaseDetails.Rows[0]["RDBMS_MDB_Flag"]);
                    }
                    if (!(dtblDatabaseDetails.Rows[0]["MDB_TransactionIdentifier"] == DBNull.Value))
                    {
                        strTransactionIdentifier = Convert.ToString(dtblDatabaseDetails.Rows[0]["MDB_TransactionIdentifier"]);
                    }
                    if (!(dtblDatabaseDetails.Rows[0]["TransactionIdentifierValue"] == DBNull.Value))
                    {
                        strTransactionIdentifierValue = Convert.ToString(dtblDatabaseDetails.Rows[0]["TransactionIdentifierValue"]);
                    }

                    // && binds tighter than ||, so this reads: a combined column, or both a date
                    // and a time column. Without either, dataCollectionQuery stays empty.
                    if (strLogDateTime != string.Empty || strDate != string.Empty && strTime != string.Empty)
                    {
                        if (!(dtblDatabaseDetails.Rows[0]["strSQL"] == DBNull.Value))
                        {
                            dataCollectionQuery = Convert.ToString(dtblDatabaseDetails.Rows[0]["strSQL"]);
                        }
                    }
                    DataTable dtblTabName = new DataTable();
                    DataTable dtbl_LogIDDetails = new DataTable();
                    // Sets seconds-precision time patterns on the shared Culture. The named brand
                    // case narrows them to minutes after its query, and both settings persist
                    // after this method returns.
                    Culture.DateTimeFormat.ShortTimePattern = "hh:mm:ss tt";
                    Culture.DateTimeFormat.LongTimePattern = "hh:mm:ss tt";
                    string tablename = "";
                    string tablenamequery = "";

                    //Variables used to get the table names in device dynamically
                    int yearnowDB = DateTime.Now.Year;
                    // Current year and month are the starting point for the monthly table walk;
                    // both are decremented in place inside the loop.
                    int monthnowDB = DateTime.Now.Month;
                    double logId = 0;
                    // Table existence is checked against the system catalog table MSysObjects,
                    // with the table name appended as a quoted literal for each month.
                    tablenamequery = "select name from MSysObjects where type In (1, 4, 6) and name = ";
                    string dataCollectionQueryForEssl = "";
                    int logioval = 0;

                    Console.WriteLine("Brand Name: " + strBrandName);
                    switch (strBrandName)
                    {
                        case "ESSL":
                            try
                            {
                                // Three passes: the current month and the two before it. When the
                                // month reaches 0 it becomes 12 of the previous year, so in
                                // January the passes cover month 1, then 12 and 11 of the previous
                                // year.
                                for (int i = 2; i >= 0; i--)
                                {
                                    if (monthnowDB == 0)
                                    {
                                        yearnowDB = yearnowDB - 1;
                                        monthnowDB = 12;
                                    }

                                    tablename = "";
                                    logId = 0;
                                    logioval = 0;


                                    //Frame dynamic table names
                                    tablename = strTableName + Convert.ToString(monthnowDB) + "_" + Convert.ToString(yearnowDB);

                                    // The stored last log number for this monthly table is the
                                    // resume point; with no stored row it stays 0. The month in
                                    // the name is not zero-padded, so March gives TableName + "3_"
                                    // + year.
                                    dtbl_LogIDDetails = GetDeviceLogTableDetails(tablename);

                                    if (dtbl_LogIDDetails.Rows.Count > 0)
                                    {
                                        logId = Convert.ToDouble(dtbl_LogIDDetails.Rows[0]["LastLogID"]);
                                    }

                                    Console.WriteLine("Final Table Name: " + tablename);

                                    if (tablenamequery != string.Empty)
                                    {
                                        Console.WriteLine("Connection String: " + (connectionString != string.Empty ? "(set)" : "(empty)"));
                                        // Checking whether the formed table name is valid or not
                                        objDatafunction.InitializeRDBMSConnection(connectionString);
                                        // The connection is re-initialized before each check. If
                                        // the table does not exist the month is skipped and its
                                        // stored log number is left as it was.
                                        dtblTabName = objDatafunction.rdbmsExecuteQuery(tablenamequery + "'" + tablename + "'", tablename);
                                        Console.WriteLine("Table Count : " + dtblTabName.Rows.Count);
                                        if (dtblTabName.Rows.Count > 0)
                                        {
                                            // The configured query must contain the #Table_Name
                                            // and #log_Number placeholders; both are replaced as
                                            // plain text, the log number in double's default
                                            // string form.
                                            dataCollectionQueryForEssl = dataCollectionQuery.Replace("#Table_Name", tablename);
                                            dataCollectionQueryForEssl = dataCollectionQueryForEssl.Replace("#log_Number", logId.ToString());

                                            Console.WriteLine("dataCollectionQuery : " + dataCollectionQueryForEssl);
                                            dtblDatas = objDatafunction.rdbmsExecuteQuery(dataCollectionQueryForEssl, strTableName);
                                            Console.WriteLine("Table Count : " + dtblDatas.Rows.Count);
                                            // From here the shared Culture formats times to
                                            // minutes only, for the rest of this call and later
                                            // ones, until a later call reaches the seconds-pattern
                                            // assignment above.
                                            Culture.DateTimeFormat.ShortTimePattern = "hh:mm tt";
                                            Culture.DateTimeFormat.LongTimePattern = "hh:mm tt";
                                            if (dtblDatas.Rows.Count > 0)
                                            {
                                                Console.WriteLine("InsertLogToRawDataTable_WithOutPunchTypes Entered ");
                                                // Rows go to the bulk insert helper with the
                                                // combined date-time column name and empty date and
                                                // time arguments; the punch type column is not
                                                // passed.
                                                InsertLogToRawDataTable_WithOutPunchTypes(dtblDatabaseDetails, dtblDatas, strReaderNo, strSwipeCardNo, strLogDateTime, "", "");
                                                Console.WriteLine("InsertLogToRawDataTable_WithOutPunchTypes Crossed ");
                                                // The highest value of the configured flag column
                                                // becomes the new resume point; "NoFlag" or an empty
                                                // setting turns tracking off.
                                                if (strRDBMS_MDB_Flag != "" && strRDBMS_MDB_Flag != "NoFlag")
                                                    logioval = (int)dtblDatas.Compute("MAX(" + strRDBMS_MDB_Flag + ")", "");
                                            }
                                            // Stored even when no rows came back, in which case
                                            // logioval is still 0 from the start of this pass.
                                            if (strRDBMS_MDB_Flag != "" && strRDBMS_MDB_Flag != "NoFlag")
                                                InsertDeviceLogDetails(tablename, logioval);
                                        }
                                    }
                                    monthnowDB--;
                                }
                            }

                            catch (Exception exx)
                            {
                                Console.WriteLine(exx);
                                // The bare throw keeps the stack trace; the outer catch then logs
                                // and rethrows.
                                throw;
                            }

                            break;

                        default:

                            // With no query configured, dtblDatas is the empty table created
                            // above, so the loop writes nothing.
                            if (dataCollectionQuery != string.Empty)
                            {
                                objDatafunction.InitializeRDBMSConnection(connectionString);
                                dtblDatas = objDatafunction.rdbmsExecuteQuery(dataCollectionQuery, strTableName);
                            }

                            foreach (DataRow dr in dtblDatas.Rows)
                            {
                                //Initializing date and time
                                string strSwipeCardNoo = string.Empty;
                                string strClock_Date = string.Empty;
                                string strClock_Time = string.Empty;

                                // The configured column names index the row, so a name absent from
                                // the result throws here and ends the run through the outer catch.
                                // Rows with an empty reader, card or type value are skipped
                                // entirely, including the nIndex update.
                                if (Convert.ToString(dr[strReaderNo]) != string.Empty && Convert.ToString(dr[strSwipeCardNo]) != string.Empty && Convert.ToString(dr[strPunchingType]) != string.Empty)
                                {
                                    if (!(dtblDatabaseDetails.Rows[0]["MDB_DateTimeBit"] == DBNull.Value))
                                    {
                                        if (Convert.ToString(dtblDatabaseDetails.Rows[0]["MDB_DateTimeBit"]) == "True")
                                        {
                                            // Null, empty or "0" date-time values leave the clock
                                            // fields empty, so the row is not inserted but still
                                            // gets its nIndex update.
                                            if (dr[strLogDateTime] != DBNull.Value && Convert.ToString(dr[strLogDateTime]) != string.Empty && Convert.ToString(dr[strLogDateTime]) != "0")
                                            {
                                                logtime = DateTime.Parse(Convert.ToString(dr[strLogDateTime]), Culture);
                                                strClock_Date = logtime.ToShortDateString();
                                                strClock_Time = logtime.ToLongTimeString();
                                            }
                                        }
                                        else if (Convert.ToString(dtblDatabaseDetails.Rows[0]["MDB_DateTimeBit"]) == "False")
                                        {
                                            if (dr[strDate] != DBNull.Value && dr[strTime] != DBNull.Value && Convert.ToString(dr[strDate]) != string.Empty && Convert.ToString(dr[strTime]) != string.Empty && Convert.ToString(dr[strDate]) != "0" && Convert.ToString(dr[strTime]) != "0")
                                            {
                                                // With IsEncrypted null, neither branch runs and the
                                                // clock fields stay empty for every row.
                                                if (!(dtblDatabaseDetails.Rows[0]["IsEncrypted"] == DBNull.Value))
                                                {
                                                    if (Convert.ToString(dtblDatabaseDetails.Rows[0]["IsEncrypted"]) == "True")
                                                    {
                                                        // Encrypted values are integers holding the
                                                        // hex-packed form decoded by DecryptDateTime.
                                                        strClock_Date = DecryptDateTime(int.Parse(Convert.ToString(dr[strDate])), "D");
                                                        strClock_Time = DecryptDateTime(int.Parse(Convert.ToString(dr[strTime])), "T");
                                                    }
                                                    else
                                                    {
                                                        // Plain values are parsed with Culture and
                                                        // reformatted as short date and long time, the same
                                                        // shape DecryptDateTime returns.
                                                        strClock_Date = DateTime.Parse(Convert.ToString(dr[strDate]), Culture).ToShortDateString();
                                                        strClock_Time = DateTime.Parse(Convert.ToString(dr[strTime]), Culture).ToLongTimeString();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    try
                                    {
                                        // Both clock fields must be set and not "0" for an insert;
                                        // the three device columns must also be non-null.
                                        if (dr[strSwipeCardNo] != DBNull.Value && dr[strReaderNo] != DBNull.Value && dr[strPunchingType] != DBNull.Value && strClock_Date != string.Empty && strClock_Date != "0" && strClock_Time != string.Empty && strClock_Time != "0")
                                        {
                                            string strType = string.Empty;
                                            string strdevice = string.Empty;
                                            strType = dr[strPunchingType].ToString();
                                            // Punch type text 0 to 15 is stored as the clock type;
                                            // any other value falls back to the reader number.
                                            // Example: type "3" stores 3, while a type of "IN"
                                            // stores the reader number.
                                            if (strType == "0" || strType == "1" || strType == "2" || strType == "3" || strType == "4" || strType == "5" || strType == "6" || strType == "7" || strType == "8" || strType == "9" || strType == "10" || strType == "11" || strType == "12" || strType == "13" || strType == "14" || strType == "15")
                                            {
                                                strdevice = strType;
                                            }
                                            else
                                            {
                                                strdevice = dr[strReaderNo].ToString();
                                            }
                                            // The clock strings are parsed again with Culture and
                                            // passed as long date and long time text to the
                                            // insert.
                                            InsertRawDataDetails(Convert.ToString(dr[strSwipeCardNo]), Convert.ToString(dr[strReaderNo]), DateTime.Parse(strClock_Date, Culture).ToLongDateString(), DateTime.Parse(strClock_Time, Culture).ToLongTimeString(), strdevice);
                                        }
                                        // The result must include an nIndex column; if it is
                                        // absent the lookup throws and the catch below logs and
                                        // rethrows. A null or empty value only writes the log
                                        // message below.
                                        if (Convert.ToString(dr["nIndex"]) != "")
                                        {
                                            if (!(dtblDatabaseDetails.Rows[0]["MDB_DateTimeBit"] == DBNull.Value))
                                            {
                                                if (!(dtblDatabaseDetails.Rows[0]["strSQLUpdate"] == DBNull.Value))
                                                {
                                                    strJoinQuery = Convert.ToString(dtblDatabaseDetails.Rows[0]["strSQLUpdate"]);
                                                    // The configured update text must end where the
                                                    // index belongs; the index is appended as an
                                                    // invariant integer, so text ending in "nIndex="
                                                    // plus a value of 42 gives "nIndex=42". A
                                                    // non-numeric nIndex throws here.
                                                    strJoinQuery += Convert.ToInt64(dr["nIndex"], System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                                    if (strJoinQuery != "")
                                                    {
                                                        // Executed once per row, re-initializing the
                                                        // connection each time.
                                                        objDatafunction.InitializeRDBMSConnection(connectionString);
                                                        objDatafunction.rdbmsExecuteNonQuery(strJoinQuery);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            WriteErrorToEventLog("CollectRawData", "function : CollectMDBRawData(); nIndex field is missing in reportstable.Please create it.");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Logs the row's card and reader with the decoded date and
                                        // time, then rethrows. The outer catch logs again, so one
                                        // failure produces two event log entries and stops the
                                        // remaining rows.
                                        WriteErrorToEventLog("CollectRawData", "function : CollectMDBRawData(); SwipeCardNo : " + dr[strSwipeCardNo].ToString() + "; ReaderNo : " +
                                            dr[strReaderNo].ToString() + "; Date : " + strClock_Date + "; Time : " + strClock_Time + "; Error : " + ex.ToString());
                                        throw ex;
                                    }
                                }
                            }
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "function : CollectMDBRawData(); TerminalID : " + intTerminalID + "; FileType : " + inFileType + "; BrandName : " + strBrandName + "; Error : " + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Builds a quoted list of reader ids from the rows returned for one device type. Quotes
        /// are placed so that wrapping the result in one more quote on each side gives a SQL list:
        /// rows A, B, C yield A','B','C, while a single row yields just A. inClk_DeviceId is only
        /// used in the error message. Errors are logged and the list built so far is returned,
        /// empty if the call itself failed.
        /// </summary>
        public string GetEquivalentDeviceId(string inClk_DeviceId, string inClk_Type)
        {
            DataTable dtblDatas = new DataTable();
            string strEquivalentId = string.Empty;
            int rowcount = 0;
            // l is the 1-based position of the current row, counting rows with null reader ids
            // too, and is compared with rowcount to recognise the last row, which gets no closing
            // quote.
            int l = 1;
            try
            {
                SqlParameter prmType = new SqlParameter("@Type", inClk_Type);

                SqlParameter[] parameters = { prmType };

                dtblDatas = objDatafunction.GettingDatasetUsingParameter(parameters, "Proc_TA_GetEquivalentDeviceDetails");
                rowcount = dtblDatas.Rows.Count;
                foreach (DataRow dr in dtblDatas.Rows)
                {
                    if (!(dr["Terminal_ReaderID"] == DBNull.Value))
                    {
                        if (strEquivalentId == string.Empty)
                        {
                            if (dtblDatas.Rows.Count > 1)
                            {
                                strEquivalentId = Convert.ToString(dr["Terminal_ReaderID"]) + "'";
                            }
                            else
                            {
                                strEquivalentId = Convert.ToString(dr["Terminal_ReaderID"]);
                            }
                        }
                        else
                        {
                            if (l == rowcount)
                            {
                                strEquivalentId = strEquivalentId + ",'" + Convert.ToString(dr["Terminal_ReaderID"]);
                            }
                            else
                            {
                                strEquivalentId = strEquivalentId + ",'" + Convert.ToString(dr["Terminal_ReaderID"]) + "'";
                            }
                        }
                    }
                    l++;
                }
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "GetEquivalentDeviceId ; DeviceID : " + inClk_DeviceId + "; Type : " + inClk_Type + "; Error : " + ex.ToString());
            }
            return (strEquivalentId);
        }

        /// <summary>
        /// Formats a TimeSpan as total hours and minutes, folding days into hours and dropping
        /// seconds. Example: 1 day, 2 hours, 5 minutes prints as "1.02:05:00" and splits to "1", so
        /// 24 + 2 = 26 and the result is "26:05". A whole-second span under a day has no '.', so
        /// only Hours is used.
        /// </summary>
        public string GetTotalHours(TimeSpan tsDayHoursMins)
        {
            char cToSplit = '.';
            string[] strArr;
            string strType = string.Empty;
            try
            {
                strArr = Convert.ToString(tsDayHoursMins).Split(cToSplit);
                int iDays = 0;
                if (strArr.Length > 1)
                {
                    iDays = Convert.ToInt32(strArr[0]);
                    iDays = iDays * 24;
                }
                iDays = iDays + tsDayHoursMins.Hours;

                strType = iDays.ToString("00") + ":" + tsDayHoursMins.Minutes.ToString("00");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return strType;
        }

        /// <summary>
        /// Returns the integer the holiday procedure yields for the date; errors are logged and
        /// rethrown.
        /// </summary>
        public int CheckForHoliday(DateTime dtmDate)
        {
            int flag = 0;

            try
            {
                SqlParameter pDate = new SqlParameter("@dtmDate", dtmDate);
                SqlParameter[] parameters = { pDate };

                flag = objDatafunction.GettingIntScalarValueUsingParameter(parameters, "Proc_TA_CheckForHolidayForCollect");

            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("collectRawData", "CheckForHoliday ; Date : " + dtmDate + "; Error : " + ex.ToString());
                throw ex;
            }

            return flag;
        }

        /// <summary>
        /// Calls the process-flag update procedure for one employee and date. Errors are logged and
        /// not rethrown, so callers carry on.
        /// </summary>
        public void UpdateProcessFlagFromPrevToNextDay(string inClk_EmpId, string inClockDate)
        {
            try
            {
                SqlParameter prmClk_EmpId = new SqlParameter("@inClk_EmpId", inClk_EmpId);
                SqlParameter prmClockDate = new SqlParameter("@inClockDate", inClockDate);

                SqlParameter[] parameters = { prmClk_EmpId, prmClockDate };

                objDatafunction.ExecuteQueryUsingParameter(parameters, "Proc_TA_UpdateProcessflag");

            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "UpdateProcessFlagFromPrevToNextDay(Clk_EmpId:" + inClk_EmpId + ";Date: " + inClockDate + ");Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Passes card, date, type and status to the manual notation procedure; errors are logged
        /// and rethrown.
        /// </summary>
        public void UpdateManualNotation(string inSwipeCardNo, string Clockdate, string StrType, string strClk_Status)
        {
            try
            {
                SqlParameter prm_SwipeCard = new SqlParameter("@inSwipeCardNo", inSwipeCardNo);
                SqlParameter prm_DateFrom = new SqlParameter("@Clk_Date", Clockdate);
                SqlParameter prmType = new SqlParameter("@StrType", StrType);
                SqlParameter prmStr_Clk_Status = new SqlParameter("@strClk_Status", strClk_Status);
                SqlParameter[] parameters = { prm_SwipeCard, prm_DateFrom, prmType, prmStr_Clk_Status };

                objDatafunction.ExecuteQueryUsingParameter(parameters, "Proc_Ta_UpdateManualNotation");
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("collectRawData", "UpdateManualNotation ; Date : " + Clockdate + "; Error : " + ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Writes an error entry to the Windows Application log under applicationName, creating the
        /// source first if it is missing. StackFrame(1, true) is the caller's frame, so the entry
        /// names the calling method's file and line; without debug symbols the file name is null
        /// and the line is 0. The line number also becomes the event ID.
        /// </summary>
        public void WriteErrorToEventLog(string applicationName, string msg)
        {
            System.Diagnostics.StackFrame sf = new System.Diagnostics.StackFrame(1, true);
            int lineNumber = sf.GetFileLineNumber();
            string strMsg = sf.GetFileName() + "\r\n";
            strMsg = strMsg + "Line: " + lineNumber.ToString() + "\r\n";
            strMsg = strMsg + msg;

            // Creating an event source needs administrative rights; an exception here escapes from
            // inside the caller's catch block and replaces the exception being reported.
            if (!System.Diagnostics.EventLog.SourceExists(applicationName))
            {
                System.Diagnostics.EventLog.CreateEventSource(
                    applicationName, "Application");
            }

            // Event IDs must lie within 0 to 65535, so a caller line beyond that makes WriteEntry
            // throw.
            System.Diagnostics.EventLog.WriteEntry(applicationName,
                strMsg, System.Diagnostics.EventLogEntryType.Error, lineNumber);
        }

        /// <summary>
        /// Sends table, flag column and index as OleDb parameters to a procedure over the device
        /// connection rather than the main database; errors are rethrown without logging.
        /// </summary>
        public void UpdateFlagInDeviceDatabase(string strTableName, string strColFlag, string nIndex)
        {
            try
            {
                OleDbParameter prmTableName = new OleDbParameter("@TableName", strTableName);
                OleDbParameter prmFlagName = new OleDbParameter("@FlagName", strColFlag);
                OleDbParameter prmnIndex = new OleDbParameter("@nIndex", nIndex);
                OleDbParameter[] parameters = { prmTableName, prmFlagName, prmnIndex };

                objDatafunction.ExecuteQueryUsingParameterRDBMS(parameters, "Proc_TA_UpdateFlagInDeviceDatabase");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Inserts one punch into the main store with all five values as strings; failures
        /// propagate to the row handling in CollectMDBRawData, which logs them.
        /// </summary>
        public void InsertRawDataDetails(string CLK_CARDID, string CLK_DEVICEID, string CLK_DATE, string CLK_TIME, string CLK_TYPE)
        {
            try
            {
                SqlParameter prmCLK_CARDID = new SqlParameter("@CLK_CARDID", CLK_CARDID);
                SqlParameter prmCLK_DEVICEID = new SqlParameter("@CLK_DEVICEID", CLK_DEVICEID);
                SqlParameter prmCLK_DATE = new SqlParameter("@CLK_DATE", CLK_DATE);
                SqlParameter prmCLK_TIME = new SqlParameter("@CLK_TIME", CLK_TIME);
                SqlParameter prmCLK_TYPE = new SqlParameter("@CLK_TYPE", CLK_TYPE);

                SqlParameter[] parameters = { prmCLK_CARDID, prmCLK_DEVICEID, prmCLK_DATE, prmCLK_TIME, prmCLK_TYPE };

                objDatafunction.ExecuteQueryUsingParameter(parameters, "Proc_TA_InsertRawDataDetails");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void InsertMariaLogsInToReportsList(string DEVDT, string USRID, string TNAKEY, string DEVUID, string EVT)
        {
            try
            {
                SqlParameter prmCDATE = new SqlParameter("@cDate", DEVDT);
                SqlParameter prmCLKID = new SqlParameter("@CLK_ID", USRID);
                SqlParameter prmIO = new SqlParameter("@IO", TNAKEY);
                SqlParameter prmRID = new SqlParameter("@nReaderIdn", DEVUID);
                SqlParameter prmEVT = new SqlParameter("@nEventIdn", EVT);

                SqlParameter[] parameters = { prmCDATE, prmCLKID, prmIO, prmRID, prmEVT };

                objDatafunction.ExecuteQueryUsingParameter(parameters, "InsertMariaLogsInToReportsList");
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Updates the permanent shift allocation for one employee and date; errors are logged with
        /// the code, date and shift and are not rethrown.
        /// </summary>
        public void UpdateShiftInPermenent(string Employee_Code_Id, string Date, int Shift_Id)
        {
            try
            {
                SqlParameter Param_Employee_Code_Id = new SqlParameter("@EmployeeCodeId", Employee_Code_Id);
                SqlParameter Param_Date = new SqlParameter("@ShiftDate", Date);
                SqlParameter Param_Shift_Id = new SqlParameter("@Shift_Id", Shift_Id);

                SqlParameter[] parameters = { Param_Employee_Code_Id, Param_Date, Param_Shift_Id };

                objDatafunction.ExecuteQueryUsingParameter(parameters, "Proc_TA_UpdateShiftinPermenentShiftAllocation");

            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "UpdateShiftInPermenent(SwipeCardNo: " + Employee_Code_Id + ";Date: " + Date + ";Shift_Id: " + Shift_Id + ");Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Asks the procedure for the clock date to use for an auto-shift employee's punch.
        /// Convert.ToString turns a null or DBNull result into an empty string, and any error is
        /// logged and also yields an empty string, so callers must treat empty as no date.
        /// </summary>
        public string GetClockDateForAutoShiftEmployee(string SwipeCardNo, string inClk_Date, string inClk_Time, int companyId)
        {
            string ClockDateForAutoShift = string.Empty;
            try
            {
                SqlParameter prm_SwipeCardNo = new SqlParameter("@SwipeCardNo", SwipeCardNo);
                SqlParameter prm_inClk_Date = new SqlParameter("@inClk_Date", inClk_Date);
                SqlParameter prm_inClk_Time = new SqlParameter("@inClk_Time", inClk_Time);
                SqlParameter prmCompanyId = new SqlParameter("@CompanyId", companyId);
                SqlParameter[] parameters ={ prm_SwipeCardNo,prm_inClk_Date,prm_inClk_Time, prmCompanyId };



                ClockDateForAutoShift = Convert.ToString(objDatafunction.GettingScalarValueUsingParameter(parameters, "Proc_TA_GetClockDateForAutoShiftEmployee"));

            }

            catch (Exception ex)
            {
                WriteErrorToEventLog("CollectRawData", "Proc_TA_GetClockDateForAutoShiftEmployee(SwipeCardNo: " + SwipeCardNo + ";Date: " + inClk_Date + ";inClk_Time: " + inClk_Time + ");Error: " + ex.ToString());
            }

            return ClockDateForAutoShift;
        }
    }
}
