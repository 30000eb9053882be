<%@ Page Language="C#" AutoEventWireup="true" Inherits="Transactions_TA_UI_Transactions_BonusLeaveList" %>
<!DOCTYPE html>
<html>
<head>
    <title>Bonus Leave</title>
</head>
<body>
    <asp:Label ID="lbl_HeaderBonusLeave" runat="server" />
    <asp:Label ID="lbl_BonusLeaveAllocation" runat="server" />
    <asp:Label ID="lbl_BonusLeaveApproval" runat="server" />
</body>
</html>
