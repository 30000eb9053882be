/*
 * Code-behind for a list page: the first request sets up the shared menu, every load focuses the
 * add button, and the two buttons redirect to the add and main pages.
 */
using System;
using System.Web.UI;
using Npgsql;
using System.Web.UI.WebControls;



public partial class Master_TA_UI_MasterTransportationMappingList : System.Web.UI.Page

{
    cls_Common objCommon = new cls_Common();

    protected void Page_Load(object sender, EventArgs e)
    {

        // Runs only on the initial request, so postbacks skip the menu call.
        if (!IsPostBack)
        {
            
           objCommon.menu("OrgSettings", "Transportation ");
           
         
          
       }

        // Sits outside the postback check, so focus returns to the add button after every postback
        // too.
        btn_add.Focus();

    }

   
    protected void btn_add_Click(object sender, EventArgs e)
    {
        Response.Redirect("TA_UI_MasterTransportationMappingAdd.aspx");
    }
    protected void btn_cancel_Click(object sender, EventArgs e)
    {
        Response.Redirect("TA_UI_MasterTransportationMappingMain.aspx");

    }
}
