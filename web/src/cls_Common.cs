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
    public static DataSet GettingDatasetUsingParameter(string strProcedureName, string strParameterName, object objValue)
    {
        DataSet ds = new DataSet();
        MySqlDataAdapter objAdapter = new MySqlDataAdapter(strProcedureName, ConfigurationManager.ConnectionStrings["Timecheck"].ConnectionString);
        objAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
        objAdapter.SelectCommand.Parameters.AddWithValue(strParameterName, objValue);
        objAdapter.Fill(ds);
        return ds;
    }

    public DataSet GetOrgLevel_FromLevelID(int Level_Id)
    {
        return GettingDatasetUsingParameter("Proc_TA_GetOrgLevel_FromLevelID", "Level_Id", Level_Id);
    }

    public void menu(string strMenu, string strSubMenu)
    {
        HttpContext.Current.Session["Menu"] = strMenu;
        HttpContext.Current.Session["SubMenu"] = strSubMenu;
    }
}
