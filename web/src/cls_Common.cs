/*
 * Runs MySQL stored procedures on the "Timecheck" connection string and returns their result sets.
 * It also has a helper that stores menu names in the session.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using MySql.Data.MySqlClient;

/// <summary>
/// Common functions of the pages, over the Timecheck database (connection string "Timecheck").
/// </summary>
public class cls_Common
{
    /// <param name="objNamesAndValues">each parameter's name followed by its value</param>
    public static DataSet GettingDatasetUsingParameter(string strProcedureName, params object[] objNamesAndValues)
    {
        DataSet ds = new DataSet();
        MySqlDataAdapter objAdapter = new MySqlDataAdapter(strProcedureName, ConfigurationManager.ConnectionStrings["Timecheck"].ConnectionString);
        objAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
        // Arguments are read two at a time, a name then its value, so ("Level_Id", 5) adds one
        // parameter Level_Id = 5.
        for (int i = 0; i < objNamesAndValues.Length; i += 2)
            objAdapter.SelectCommand.Parameters.AddWithValue((string)objNamesAndValues[i], objNamesAndValues[i + 1]);
        // Fill opens and closes the adapter's connection itself, so no explicit open is needed.
        objAdapter.Fill(ds);
        return ds;
    }

    public DataSet GetOrgLevel_FromLevelID(int Level_Id)
    {
        return GettingDatasetUsingParameter("Proc_TA_GetOrgLevel_FromLevelID", "Level_Id", Level_Id);
    }

    public DataTable GetAbsentList(int ParentLevelID, DateTime FromDate, DateTime ToDate, int ContAbsentDays)
    {
        // Only the procedure's first result set is returned.
        return GettingDatasetUsingParameter("Proc_TA_GetAbsentList", "ParentLevelID", ParentLevelID, "FromDate", FromDate, "ToDate", ToDate, "ContAbsentDays", ContAbsentDays).Tables[0];
    }

    public void menu(string strMenu, string strSubMenu)
    {
        // Needs a request with session state enabled, since it writes through
        // HttpContext.Current.Session.
        HttpContext.Current.Session["Menu"] = strMenu;
        HttpContext.Current.Session["SubMenu"] = strSubMenu;
    }
}
