<%@ Page Language="C#" AutoEventWireup="true" Inherits="Reports_ReportViewer" %>
<%@ Register TagPrefix="CR" Namespace="CrystalDecisions.Web" Assembly="CrystalDecisions.Web" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>Report Viewer</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ImageButton ID="btnFirst" runat="server" AlternateText="First" />
        <asp:ImageButton ID="btnPrevious" runat="server" AlternateText="Previous" />
        <asp:ImageButton ID="btnNext" runat="server" AlternateText="Next" />
        <asp:ImageButton ID="btnLast" runat="server" AlternateText="Last" />
        <asp:Label ID="lbltotal" runat="server" />
        <CR:CrystalReportViewer ID="rptViewer" runat="server" />
    </form>
</body>
</html>
