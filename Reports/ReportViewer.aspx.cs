/*
 * Shows attendance report data in a Crystal Reports viewer, picking the output from the ReportName
 * query-string value. Page_PreInit applies the session theme and master page before Page_Load
 * runs. Page_Load sends three report names straight to a display method. Any other request sets
 * the thread culture from the session, parses query-string values into fields and, on the first
 * request only, copies some of them into session keys. ShowAbsentListDisplay reads its inputs back
 * from those session keys, so the session writes must come before it runs.
 */
using System;
using System.Web.UI;
using System.Data;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Web.Configuration;
using System.Web;
using Base;

public partial class Reports_ReportViewer : BasePage
{
    /// <summary>
    /// Each page instance starts with empty tables, and only dtSource is filled here, by
    /// ShowAbsentListDisplay.
    /// </summary>
    public DataTable dtHdr = new DataTable();
    public DataTable dtSource = new DataTable();
    public DataTable dtSource1 = new DataTable();
    public DataTable dtSourceDetails = new DataTable();
    public DataTable rptHeader = new DataTable();
    public DataTable rptHeaderLabels = new DataTable();
    public DataTable dtMovShiftNotAllocated = new DataTable();
    public DataTable dtSourceShift = new DataTable();
    public DataTable dtMontlyAttendance2 = new DataTable();

    /// <summary>
    /// Both stay null on the three early-return paths in Page_Load, because they are built only
    /// after those checks.
    /// </summary>
    ResourceManager rm = null;
    CultureInfo ci = null;

    /// <summary>
    /// Filter values parsed from the query string; a field keeps its default of zero or null when
    /// its key is absent.
    /// </summary>
    int shft;
    int rptType;
    int ContAbsentDays;
    int YrSettingID;
    int absentType;
    int EmployeeCategory;
    int EmployeeType;
    int NoOfDays;
    int Designation;
    int AllSwipesReportType;
    int RawDataDashboard;
    int ProcessType;  

    string rptFileName;
    int ParentLevelid;
    string dtFrom;
    string dtTo;
    string UserGroupName;
    string GradeLevel;
    string ReportName = "";
    string Normal;
    string Status;
    string LeaveType;
    string MinWorkHours;
    string EmpStatus;
    string TableDescription;
    string Operation;
    string MonthClosureId;
    string YearSettingsId;
    string DeviceId;
    string dtIntime;
    string dtOutTime;
    int MonthlydataLoading;
    int chkunplan;

    public DataTable dtMonthName = new DataTable();

    protected System.Web.UI.HtmlControls.HtmlHead Head1;
    protected CrystalDecisions.Web.CrystalReportViewer rptViewer;
    protected System.Web.UI.WebControls.ImageButton btnFirst;
    protected System.Web.UI.WebControls.ImageButton btnPrevious;
    protected System.Web.UI.WebControls.ImageButton btnNext;
    protected System.Web.UI.WebControls.ImageButton btnLast;
    protected System.Web.UI.WebControls.Label lbltotal;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    /// <summary>
    /// PreInit is the last page event where ASP.NET allows Theme and MasterPageFile to be set. For
    /// example, a session theme of "Blue" selects "~/App_Masters/Blue/PopScreen.master". With no
    /// theme in session, the page keeps its declared master.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        if ((string)Session["theme"] != null)
        {
            Page.Theme = (string)Session["theme"];
            Page.MasterPageFile = "~/App_Masters/" + (string)Session["theme"] + "/PopScreen.master";
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // ReportName is read before the culture setup so that the three names below return without
        // touching culture or parsing any other parameters.
        if (Request.QueryString["ReportName"] != null)
            this.ReportName = Request.QueryString["ReportName"];

        if (this.ReportName == "AbsentListDisplay")
        {
            this.ShowAbsentListDisplay();
            return;
        }

        if (this.ReportName == "EmployeeSwipeData")
        {
            this.ShowEmployeeSwipeData();
            return;
        }

        // EmployeeInoutReport shares the same display method as EmployeeSwipeData.
        if (this.ReportName == "EmployeeInoutReport")
        {
            this.ShowEmployeeSwipeData();
            return;
        }

        // This uses the UserGroupName key, not HeaderVar3, which fills the UserGroupName field.
        // Admin, Mgmt or Management give 1, and any other value or a missing key gives 2.
        if (Request.QueryString["UserGroupName"] == "Admin" || Request.QueryString["UserGroupName"] == "Mgmt" || Request.QueryString["UserGroupName"] == "Management")
        {
            this.shft = 1;
        }
        else
        {
            this.shft = 2;
        }

        // Loads the Attendance resources from the App_GlobalResources assembly, and Session stores
        // this object further down.
        this.rm = new ResourceManager("Resources.Attendance", System.Reflection.Assembly.Load("App_GlobalResources"));
        // new CultureInfo throws ArgumentNullException if the session has no selectedculture.
        this.ci = new CultureInfo((string)Session["selectedculture"]);
        Thread.CurrentThread.CurrentCulture = ci;
        Thread.CurrentThread.CurrentUICulture = ci;

        if (Request.QueryString["ReportName"] != null)
            this.ReportName = Request.QueryString["ReportName"];

        // int.Parse throws FormatException on a non-numeric or empty value and OverflowException
        // outside the Int32 range, and this holds for every int.Parse below.
        if (Request.QueryString["rptType"] != null)
            this.rptType = int.Parse(Request.QueryString["rptType"]);
        if (Request.QueryString["ParentLevelID"] != null)
            this.ParentLevelid = int.Parse(Request.QueryString["ParentLevelID"]);

        if (Request.QueryString["HeaderVar1"] != null)
            this.dtFrom = Request.QueryString["HeaderVar1"];

        if (Request.QueryString["HeaderVar2"] != null)
            this.dtTo = Request.QueryString["HeaderVar2"];

        if (Request.QueryString["HeaderVar3"] != null)
            this.UserGroupName = Request.QueryString["HeaderVar3"];

        // The EmpType key is read twice: here as a raw string, and further down parsed into
        // EmployeeType. A non-numeric EmpType therefore stops the page even though this line
        // accepts it.
        if (Request.QueryString["EmpType"] != null)
            this.GradeLevel = Request.QueryString["EmpType"];

        if (Request.QueryString["Normal"] != null)
            this.Normal = Request.QueryString["Normal"];

        if (Request.QueryString["Status"] != null)
            this.Status = Request.QueryString["Status"];

        if (Request.QueryString["LeaveType"] != null)
            this.LeaveType = Request.QueryString["LeaveType"];

        if (Request.QueryString["ContAbsentDays"] != null)
            this.ContAbsentDays = int.Parse(Request.QueryString["ContAbsentDays"]);

        if (Request.QueryString["EmpTypeSelect"] != null)
            this.EmployeeCategory = int.Parse(Request.QueryString["EmpTypeSelect"]);

        if (Request.QueryString["YrSettingID"] != null)
            this.YrSettingID = int.Parse(Request.QueryString["YrSettingID"]);

        if (Request.QueryString["DaysWorkHours"] != null)
            this.MinWorkHours = Request.QueryString["DaysWorkHours"];

        if (Request.QueryString["absentType"] != null)
            this.absentType = int.Parse(Request.QueryString["absentType"]);

        if (Request.QueryString["EmpStatus"] != null)
            this.EmpStatus = Request.QueryString["EmpStatus"];

        if (Request.QueryString["TableDescription"] != null)
            this.TableDescription = Request.QueryString["TableDescription"];

        if (Request.QueryString["Operation"] != null)
            this.Operation = Request.QueryString["Operation"];

        // Same key as GradeLevel, so it must hold an integer when present.
        if (Request.QueryString["EmpType"] != null)
            this.EmployeeType = int.Parse(Request.QueryString["EmpType"]);

        if (Request.QueryString["MonthClosureId"] != null)
            this.MonthClosureId = (Request.QueryString["MonthClosureId"]);

        if (Request.QueryString["YearSettingsId"] != null)
            this.YearSettingsId = (Request.QueryString["YearSettingsId"]);

        if (Request.QueryString["DeviceId"] != null)
            this.DeviceId = (Request.QueryString["DeviceId"]);

        if (Request.QueryString["NoOfDays"] != null)
            this.NoOfDays = int.Parse(Request.QueryString["NoOfDays"]);

        if (Request.QueryString["Designation"] != null)
            this.Designation = int.Parse(Request.QueryString["Designation"]);

        if (Request.QueryString["AllSwipesReportType"] != null)
        {
            this.AllSwipesReportType = int.Parse(Request.QueryString["AllSwipesReportType"]);
        }

        if (Request.QueryString["RawDataDashboard"] != null)
        {
            this.RawDataDashboard = int.Parse(Request.QueryString["RawDataDashboard"]);
        }

        if (Request.QueryString["ProcessType"] != null)
            this.ProcessType = int.Parse(Request.QueryString["ProcessType"]);

        if (Request.QueryString["MonthlydataLoading"] != null)
            this.MonthlydataLoading = int.Parse(Request.QueryString["MonthlydataLoading"]);

        if (Request.QueryString["chkunplan"] != null)
            this.chkunplan = int.Parse(Request.QueryString["chkunplan"]);  

        if (Request.QueryString["dtIntime"] != null)
            this.dtIntime = Request.QueryString["dtIntime"];

        if (Request.QueryString["dtOutTime"] != null)
            this.dtOutTime = Request.QueryString["dtOutTime"];

        // Only the first request writes session values and shows the report, so postbacks reuse
        // what is already stored.
        if (!IsPostBack)
        {
            // The same ResourceManager instance is stored under three keys.
            this.Session["TitleLabels"] = this.rm;
            this.Session["CategoryLabels"] = this.rm;
            this.Session["ReportTypeLabels"] = this.rm;
            this.Session["ReportTypeSelect"] = this.rptType;
            this.Session["PayCodeSelect"] = this.ParentLevelid;
            this.Session["FromDateSelect"] = this.dtFrom;
            this.Session["ToDateSelect"] = this.dtTo;
            this.Session["UserGroupNameSelect"] = this.UserGroupName;
            this.Session["GradeLevelSelect"] = this.GradeLevel; 
            // The key spelling here must match the read in ShowAbsentListDisplay.
            this.Session["ContAbaentDaysSelect"] = this.ContAbsentDays;
            this.Session["EmployeeCategorySelect"] = this.EmployeeCategory;
            this.Session["EmployeeTypeSelect"] = this.EmployeeType;

            // This runs after the session writes because the method takes its inputs from Session,
            // not from the fields.
            this.ShowAbsentListDisplay();
            return;
        }
    }

    private void ShowAbsentListDisplay()
    {
        // The dates are parsed with the session culture, so a day-first culture reads the first
        // number of the string as the day.
        CultureInfo ciSession = new CultureInfo((string)Session["selectedculture"]);
        // Convert.ToInt32 turns a missing session value into 0, but DateTime.Parse throws
        // ArgumentNullException when a date key is missing. On the direct AbsentListDisplay path,
        // this depends on values that an earlier request stored.
        this.dtSource = new cls_Common().GetAbsentList(Convert.ToInt32(Session["PayCodeSelect"]), DateTime.Parse((string)Session["FromDateSelect"], ciSession),
            DateTime.Parse((string)Session["ToDateSelect"], ciSession), Convert.ToInt32(Session["ContAbaentDaysSelect"]));
        // The DataTable is handed to the viewer directly as its report source.
        this.rptViewer.ReportSource = this.dtSource;
        // Shows the number of returned rows, for example 12 rows gives "12".
        this.lbltotal.Text = this.dtSource.Rows.Count.ToString();
    }

    private void ShowEmployeeSwipeData()
    {
        // Sets the viewer to PDF printing, hides the four paging buttons and the total label, and
        // removes the tool panel.
        this.rptViewer.PrintMode = CrystalDecisions.Web.PrintMode.Pdf;
        this.btnFirst.Visible = false;
        this.btnPrevious.Visible = false;
        this.btnNext.Visible = false;
        this.btnLast.Visible = false;
        this.lbltotal.Visible = false;
        this.rptViewer.ToolPanelView = CrystalDecisions.Web.ToolPanelViewType.None;
        this.rptViewer.GroupTreeStyle.ShowLines = false;

        // Fills dtFrom and dtTo from the FromDate and ToDate keys. On these paths Page_Load
        // returned before reading HeaderVar1 and HeaderVar2, so only these keys set the two
        // fields.
        if (Request.QueryString["FromDate"] != null)
            this.dtFrom = Request.QueryString["FromDate"];

        if (Request.QueryString["ToDate"] != null)
            this.dtTo = Request.QueryString["ToDate"];
    }
}
