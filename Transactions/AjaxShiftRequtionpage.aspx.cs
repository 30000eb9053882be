/*
 * On each page load, looks up the current employee's details through the shift allocation object,
 * keyed by the session's employee ID.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class Transactions_AjaxShiftRequtionpage : System.Web.UI.Page
{
    ShiftAllocationEvendata ObjShift = new ShiftAllocationEvendata();
    protected void Page_Load(object sender, EventArgs e)
    {
        System.Data.DataSet ds = new System.Data.DataSet();
        // A missing session value converts to 0 rather than throwing.
        int EmpID = Convert.ToInt32(Session["EmpAutoID"]);
        ds = ObjShift.SelectEmployeeDetails(EmpID);
        ds.Dispose();
    }
}
