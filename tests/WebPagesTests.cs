/*
 * Drives the web pages over HTTP on a local host. Each test instance keeps one cookie container,
 * so the session set at sign-in carries over to later requests. The constructor requires
 * scripts/web.sh to exit with 0 before any request is sent. Send posts forms without following
 * redirects and returns error responses instead of throwing; Get insists on a 200 and returns the
 * body. The tests cover report modes, an absence report, a level lookup, redirects and localized
 * captions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace TimeCheck.Tests
{
    /// <summary>
    /// The web pages, over HTTP through the host that scripts/web.sh starts (started here when it is not up),
    /// signed in through the stand-in stubs/SignIn.aspx.
    /// </summary>
    public class WebPagesTests
    {
        const string Site = "http://127.0.0.1:8080/";
        /// <summary>
        /// Every request in one test uses this container, so cookies set by the sign-in page are
        /// sent with the later page requests.
        /// </summary>
        readonly CookieContainer cookies = new CookieContainer();

        public WebPagesTests()
        {
            // WaitForExit has no timeout here, so the test waits for as long as the script keeps
            // running.
            using (Process web = Process.Start(new ProcessStartInfo("bash", "scripts/web.sh") { UseShellExecute = false, WorkingDirectory = TestDatabase.RepositoryRoot }))
            {
                web.WaitForExit();
                Assert.Equal(0, web.ExitCode);
            }
        }

        HttpWebResponse Send(string path, string form)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Site + path);
            request.CookieContainer = cookies;
            // A 302 stays visible, so a test can check the status and its Location header itself.
            request.AllowAutoRedirect = false;
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
                    writer.Write(form);
            }
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                return (HttpWebResponse)e.Response;
            }
        }

        string Get(string path)
        {
            using (HttpWebResponse response = Send(path, null))
            {
                string body = new StreamReader(response.GetResponseStream()).ReadToEnd();
                // The body goes into the failure message, so a failing page shows its own error
                // text.
                Assert.True(response.StatusCode == HttpStatusCode.OK, path + " answered " + response.StatusCode + ": " + body);
                return body;
            }
        }

        void SignIn(object empAutoId, string culture = "en-US")
        {
            // The culture decides how the pages read dates, which is why the absence test signs in
            // with en-GB before sending day-first dates.
            Get("stubs/SignIn.aspx?selectedculture=" + culture + "&Session_ActiveLanguage=Resources.English&EmpAutoID=" + empAutoId);
        }

        [Fact]
        public void ReportViewerShowsSwipeDataInPdfModeAndOtherReportsWithNavigation()
        {
            SignIn(1);

            string swipeData = Get("Reports/ReportViewer.aspx?ReportName=EmployeeSwipeData");
            // The swipe-data report must render in PDF print mode with no tool panel and without
            // the paging button or the total label.
            Assert.Contains("id=\"rptViewer\" data-printmode=\"Pdf\" data-toolpanelview=\"None\"", swipeData);
            Assert.DoesNotContain("id=\"btnFirst\"", swipeData);
            Assert.DoesNotContain("id=\"lbltotal\"", swipeData);

            string other = Get("Reports/ReportViewer.aspx?ReportName=MonthlyAttendance&rptType=1&HeaderVar1=1/1/2024&HeaderVar2=1/31/2024");
            Assert.Contains("id=\"rptViewer\" data-printmode=\"ActiveX\"", other);
            Assert.Contains("id=\"btnFirst\"", other);
            Assert.Contains("id=\"lbltotal\"", other);
        }

        [Fact]
        public void ReportViewerListsTheEmployeesAbsentOnContAbsentDaysConsecutiveWorkingDaysAtTheLevelAndBelow()
        {
            TestDatabase.Reset();
            TestDatabase.Execute(@"
                INSERT INTO TA_Tbl_OrganisationLevel (Id, ParentId, LevelName) VALUES (21, 0, 'Company'), (22, 21, 'Plant'), (23, 0, 'Other company');
                INSERT INTO TA_Tbl_Employee (Employee_Code, Employee_Name, SwipeCardNo, Level_Id) VALUES
                    ('E1', 'Asha', '1001', 21), ('E2', 'Bala', '1002', 22), ('E3', 'Chitra', '1003', 21),
                    ('E4', 'Devi', '1004', 21), ('E5', 'Ezhil', '1005', 21), ('E6', 'Farah', '1006', 23);
                INSERT INTO TA_Tbl_ShiftAllocation SELECT SwipeCardNo, '2025-03-02' + INTERVAL seq DAY, IF(seq = 6, -1, 1) FROM TA_Tbl_Employee, seq_1_to_10;
                INSERT INTO TA_Tbl_ProcessedData (Employee_Code_Id, Date, Shift_Id) SELECT SwipeCardNo, Shift_Date, Shift_Id FROM TA_Tbl_ShiftAllocation;
                INSERT INTO TA_Tbl_Holiday (Holiday_Date) VALUES ('2025-03-10');
                INSERT INTO TA_Tbl_Leave (SwipeCardNo, Leave_Date, Leave_SessionFrom) VALUES ('1004', '2025-03-04', 'Full day');");
            // Absent: E1 on the 3rd to the 5th; E2 (a sub-level) on the 6th and 7th, the weekly off of the 8th, the 9th;
            // E3 on two days; E4 and E5 on three, broken by a leave and by the holiday; E6 (another level) on three.
            TestDatabase.Execute(@"DELETE FROM TA_Tbl_ProcessedData WHERE (Employee_Code_Id, DAY(Date)) IN (
                ('1001', 3), ('1001', 4), ('1001', 5), ('1002', 6), ('1002', 7), ('1002', 8), ('1002', 9), ('1003', 3), ('1003', 4),
                ('1004', 3), ('1004', 4), ('1004', 5), ('1004', 6), ('1005', 9), ('1005', 10), ('1005', 11), ('1005', 12), ('1006', 3), ('1006', 4), ('1006', 5))");
            SignIn(1, "en-GB");

            // Asks for employees under level 21 or its sub-levels who were absent for three
            // consecutive working days; the display page is then expected to show the same list.
            string report = Get("Reports/ReportViewer.aspx?ReportName=AbsentList&rptType=2&ParentLevelID=21&HeaderVar1=01/03/2025&HeaderVar2=31/03/2025&ContAbsentDays=3");
            string display = Get("Reports/ReportViewer.aspx?ReportName=AbsentListDisplay");

            foreach (string page in new[] { report, display })
            {
                // From each matched row, the first group takes the employee code in the first cell
                // and the second takes the count in the sixth cell.
                MatchCollection rows = Regex.Matches(page, "<tr>\\s*<td>(E\\d)</td>(?:\\s*<td>[^<]*</td>){4}\\s*<td>(\\d+)</td>");
                // E1 is absent for three working days in a row. E2 counts three because the weekly
                // off inside its run is skipped rather than breaking it. The leave and the holiday
                // break E4's and E5's runs, E3 has only two days, and E6 is under another level.
                Assert.Equal(new[] { "E1=3", "E2=3" }, rows.Cast<Match>().Select(row => row.Groups[1].Value + "=" + row.Groups[2].Value));
                // The total label holds the number of listed employees.
                Assert.Contains("<span id=\"lbltotal\">2</span>", page);
            }
        }

        [Fact]
        public void LevelNameAnswersTheLevelsName()
        {
            TestDatabase.Reset();
            TestDatabase.Execute("INSERT INTO TA_Tbl_OrganisationLevel (Id, ParentId, LevelName) VALUES (1, 0, 'Head Office'), (2, 1, 'North Plant')");

            // The response body is exactly the level name, with no markup around it.
            Assert.Equal("Head Office", Get("Masters/LevelName_Remote.aspx?Level_Id=1"));
            Assert.Equal("North Plant", Get("Masters/LevelName_Remote.aspx?Level_Id=2"));
        }

        [Theory]
        [InlineData("btn_add=Add", "TA_UI_MasterTransportationMappingAdd.aspx")]
        [InlineData("btn_cancel=Cancel", "TA_UI_MasterTransportationMappingMain.aspx")]
        public void TransportationMappingListRedirectsOnAddAndCancel(string button, string page)
        {
            string path = "Master/TA_UI_MasterTransportationMappingList.aspx";
            string list = Get(path);
            string form = button;
            // The postback carries the view state and event validation values from the hidden
            // fields of a fresh GET, as ASP.NET needs for a postback it accepts.
            foreach (string field in new[] { "__VIEWSTATE", "__EVENTVALIDATION" })
                form += "&" + field + "=" + Uri.EscapeDataString(Regex.Match(list, "id=\"" + field + "\" value=\"([^\"]*)\"").Groups[1].Value);

            using (HttpWebResponse response = Send(path, form))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.EndsWith("/Master/" + page, response.Headers["Location"]);
            }
        }

        [Fact]
        public void ShiftRequisitionLoadsTheSignedInEmployee()
        {
            TestDatabase.Reset();
            TestDatabase.Execute("INSERT INTO TA_Tbl_Employee (Employee_Code, Employee_Name, SwipeCardNo, Level_Id) VALUES ('E1', 'Asha', '1001', 1)");
            // The employee's ID is read back from the table and passed as EmpAutoID.
            SignIn(TestDatabase.Query("SELECT Employee_Id FROM TA_Tbl_Employee WHERE Employee_Code = 'E1'").Rows[0][0]);

            // The only check is that the page answers 200 for the signed-in employee.
            Get("Transactions/AjaxShiftRequtionpage.aspx");
        }

        [Fact]
        public void BonusLeaveListShowsItsCaptionsInTheSessionsLanguage()
        {
            SignIn(1);

            string page = Get("Transactions/TA_UI_Transactions/BonusLeaveList.aspx");
            // SignIn selects the English resource set, so the captions are expected in English.
            Assert.Contains(">Bonus Leave</span>", page);
            Assert.Contains(">Bonus Leave Allocation</span>", page);
            Assert.Contains(">Bonus Leave Approval</span>", page);
        }
    }
}
