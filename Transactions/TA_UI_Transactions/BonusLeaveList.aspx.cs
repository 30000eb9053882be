/*
 * Fills a page's header and two section labels, for bonus leave allocation and approval, with
 * localized text. Each load runs the base page handling, builds a resource manager from the
 * language name held in session, then reads each label's string for the current thread culture.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


/// <summary>
/// Description : This form is used as content placeholder for:
///               1. BonusLeaveAllocation
///               2. BonusLeaveApproval
/// </summary>
public partial class Transactions_TA_UI_Transactions_BonusLeaveList : Base.BasePage
{
    /// <summary>
    /// Rebuilt on every load, before LoadStrings reads from it.
    /// </summary>
    System.Resources.ResourceManager rm;

    protected override void Page_Load(object sender, EventArgs e)
    {
        base.Page_Load(sender, e);

        // Get current culture info
        string cultureLang = Convert.ToString(Session["Session_ActiveLanguage"]);
        // The session language value serves as the resource base name within the
        // App_GlobalResources assembly.
        rm = new System.Resources.ResourceManager(cultureLang,System.Reflection.Assembly.Load("App_GlobalResources"));
        System.Globalization.CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;

        //Load string from resource
        LoadStrings(ci);

    }
    private void LoadStrings(System.Globalization.CultureInfo ci)
    { 
        lbl_HeaderBonusLeave.Text = rm.GetString("Transaction_BonusLeave", ci);
        lbl_BonusLeaveAllocation.Text = rm.GetString("Transaction_BonusLeave_Title", ci);
        lbl_BonusLeaveApproval.Text = rm.GetString("Transaction_BonusLeave_Approval", ci);
    }
}
