<%-- Stand-in for the product's sign-in, which cannot be had here: it sets the session values
     that the pages read (selectedculture, Session_ActiveLanguage, EmpAutoID) from its query string,
     e.g. SignIn.aspx?selectedculture=en-US&Session_ActiveLanguage=Resources.English&EmpAutoID=1 --%>
<%@ Page Language="C#" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        Session["selectedculture"] = Request.QueryString["selectedculture"];
        Session["Session_ActiveLanguage"] = Request.QueryString["Session_ActiveLanguage"];
        Session["EmpAutoID"] = Request.QueryString["EmpAutoID"];
    }
</script>
