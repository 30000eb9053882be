/*
 * Runs commands against two databases. One is the MySQL database named by the "Timecheck"
 * connection string: each call there opens and disposes its own connection. The other is a single
 * device database, whose connection InitializeRDBMSConnection creates once and every later device
 * call reuses. The Timecheck calls all pass through CreateCommand, then through FillDataTable,
 * ExecuteScalar or a direct ExecuteNonQuery. The device calls need InitializeRDBMSConnection to
 * run first. Each one opens the shared connection, runs one command and closes it in a finally
 * block, so the connection is not left open between calls.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;

namespace ResultCollection_Console
{
    /// <summary>
    /// Runs the Timecheck database's procedures (MariaDB, connection string "Timecheck")
    /// and the queries on a device's own database.
    /// </summary>
    public class DataFunction
    {
        /// <summary>
        /// Read when the object is constructed. If there is no "Timecheck" entry, the indexer
        /// returns null and construction fails with a NullReferenceException.
        /// </summary>
        string strConnectionString = ConfigurationManager.ConnectionStrings["Timecheck"].ConnectionString;
        /// <summary>
        /// Null until InitializeRDBMSConnection runs, so calling a device method before it throws
        /// NullReferenceException. Every device method shares it, so one DataFunction reaches one
        /// device database at a time.
        /// </summary>
        DbConnection objRDBMSConnection;

        #region Timecheck database
        private MySqlCommand CreateCommand(MySqlConnection objConnection, string strCommandText, CommandType objCommandType, SqlParameter[] param)
        {
            MySqlCommand objCommand = new MySqlCommand(strCommandText, objConnection);
            objCommand.CommandType = objCommandType;
            if (param != null)
            {
                foreach (SqlParameter pmeter in param)
                {
                    // AddWithValue leaves the MySQL driver to infer the type from the value.
                    // SqlDbType, Size and Direction set on the SqlParameter are not copied, so
                    // every parameter goes in as input.
                    objCommand.Parameters.AddWithValue(pmeter.ParameterName.TrimStart('@'), pmeter.Value ?? DBNull.Value);
                }
            }
            return objCommand;
        }

        /// <summary>
        /// No Open call is needed because the data adapter's Fill opens a closed connection and
        /// closes it again. The returned table takes strTableName as its name.
        /// </summary>
        private DataTable FillDataTable(string strCommandText, CommandType objCommandType, SqlParameter[] param, string strTableName)
        {
            DataTable objResult = new DataTable(strTableName);
            using (MySqlConnection objConnection = new MySqlConnection(strConnectionString))
            {
                new MySqlDataAdapter(CreateCommand(objConnection, strCommandText, objCommandType, param)).Fill(objResult);
            }
            return objResult;
        }

        /// <summary>
        /// Opens the connection explicitly because ExecuteScalar needs an open one. The result is
        /// the first column of the first row, or null when the procedure returns no rows; the two
        /// Getting...ScalarValue wrappers below convert it.
        /// </summary>
        private object ExecuteScalar(SqlParameter[] param, string strProcedureName)
        {
            using (MySqlConnection objConnection = new MySqlConnection(strConnectionString))
            {
                objConnection.Open();
                // The value is read before the using block disposes the connection.
                return CreateCommand(objConnection, strProcedureName, CommandType.StoredProcedure, param).ExecuteScalar();
            }
        }

        public DataTable ExecuteQuery(string strQuery, string strTableName)
        {
            return FillDataTable(strQuery, CommandType.Text, null, strTableName);
        }

        /// <summary>
        /// The procedure name also becomes the result table's name.
        /// </summary>
        public DataTable GettingDatasetWithoutParameter(string strProcedureName)
        {
            return FillDataTable(strProcedureName, CommandType.StoredProcedure, null, strProcedureName);
        }

        public DataTable GettingDatasetUsingParameter(SqlParameter[] param, string strProcedureName)
        {
            return FillDataTable(strProcedureName, CommandType.StoredProcedure, param, strProcedureName);
        }

        /// <summary>
        /// Returns the affected-row count the MySQL driver reports for the procedure call.
        /// </summary>
        public int ExecuteQueryUsingParameter(SqlParameter[] param, string strProcedureName)
        {
            using (MySqlConnection objConnection = new MySqlConnection(strConnectionString))
            {
                objConnection.Open();
                return CreateCommand(objConnection, strProcedureName, CommandType.StoredProcedure, param).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Convert.ToString turns both a null and a DBNull result into an empty string.
        /// </summary>
        public string GettingScalarValueUsingParameter(SqlParameter[] param, string strProcedureName)
        {
            return Convert.ToString(ExecuteScalar(param, strProcedureName));
        }

        /// <summary>
        /// Convert.ToInt32 gives 0 for a null result, converts the text "12" to 12, and throws
        /// InvalidCastException for DBNull and FormatException for non-numeric text.
        /// </summary>
        public int GettingIntScalarValueUsingParameter(SqlParameter[] param, string strProcedureName)
        {
            return Convert.ToInt32(ExecuteScalar(param, strProcedureName));
        }
        #endregion

        #region Device database
        /// <summary>
        /// A connection string that names a Provider (an Access file) opens with OleDb, any other with MySQL.
        /// </summary>
        public void InitializeRDBMSConnection(string strRDBMSConnectionString)
        {
            // The search is case-insensitive and looks anywhere in the string, so "provider=..."
            // also selects OleDb. Only the object is created here; the connection opens later, in
            // each device method.
            if (strRDBMSConnectionString.IndexOf("Provider=", StringComparison.OrdinalIgnoreCase) >= 0)
                objRDBMSConnection = new OleDbConnection(strRDBMSConnectionString);
            else
                objRDBMSConnection = new MySqlConnection(strRDBMSConnectionString);
        }

        /// <summary>
        /// The command is bound to the shared connection, which its caller must open before
        /// executing it.
        /// </summary>
        private DbCommand CreateRDBMSCommand(string strCommandText)
        {
            DbCommand objCommand = objRDBMSConnection.CreateCommand();
            objCommand.CommandText = strCommandText;
            return objCommand;
        }

        /// <summary>
        /// Open sits outside the try, so if it fails the exception reaches the caller without the
        /// finally running. Once open, the reader is disposed before the connection closes.
        /// </summary>
        public DataTable rdbmsExecuteQuery(string strQuery, string strTableName)
        {
            DataTable objResult = new DataTable(strTableName);
            objRDBMSConnection.Open();
            try
            {
                using (DbDataReader objReader = CreateRDBMSCommand(strQuery).ExecuteReader())
                {
                    objResult.Load(objReader);
                }
            }
            finally
            {
                objRDBMSConnection.Close();
            }
            return objResult;
        }

        /// <summary>
        /// Returns the number of rows the statement changed.
        /// </summary>
        public int rdbmsExecuteNonQuery(string strQuery)
        {
            objRDBMSConnection.Open();
            try
            {
                return CreateRDBMSCommand(strQuery).ExecuteNonQuery();
            }
            finally
            {
                objRDBMSConnection.Close();
            }
        }

        /// <summary>
        /// Each OleDbParameter's name and value is copied onto a parameter of whichever provider
        /// the shared connection uses. Unlike the Timecheck methods, a null array here throws at
        /// the foreach.
        /// </summary>
        public int ExecuteQueryUsingParameterRDBMS(OleDbParameter[] param, string strProcedureName)
        {
            DbCommand objCommand = CreateRDBMSCommand(strProcedureName);
            objCommand.CommandType = CommandType.StoredProcedure;
            foreach (OleDbParameter pmeter in param)
            {
                DbParameter objParameter = objCommand.CreateParameter();
                objParameter.ParameterName = pmeter.ParameterName;
                objParameter.Value = pmeter.Value ?? DBNull.Value;
                objCommand.Parameters.Add(objParameter);
            }
            // Opened only after the parameters are built, so an error while building them leaves
            // the connection closed.
            objRDBMSConnection.Open();
            try
            {
                return objCommand.ExecuteNonQuery();
            }
            finally
            {
                objRDBMSConnection.Close();
            }
        }
        #endregion
    }
}
