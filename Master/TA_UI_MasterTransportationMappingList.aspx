<%@ Page Language="C#" AutoEventWireup="true" Inherits="Master_TA_UI_MasterTransportationMappingList" %>
<!DOCTYPE html>
<html>
<head>
    <title>Transportation Mapping</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Button ID="btn_add" runat="server" Text="Add" OnClick="btn_add_Click" />
        <asp:Button ID="btn_cancel" runat="server" Text="Cancel" OnClick="btn_cancel_Click" />
    </form>
</body>
</html>
