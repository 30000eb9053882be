// Stand-in for Crystal Reports' web viewer (CrystalDecisions.Web), which cannot be had here.
// It has only the members that ReportViewer.aspx.cs sets, and renders a plain element
// carrying those settings; it renders no report.
using System.Web.UI;

namespace CrystalDecisions.Web
{
    public enum PrintMode
    {
        ActiveX,
        Pdf
    }

    public enum ToolPanelViewType
    {
        GroupTree,
        ParameterPanel,
        None
    }

    public class GroupTreeStyle
    {
        public bool ShowLines { get; set; } = true;
    }

    public class CrystalReportViewer : Control
    {
        public PrintMode PrintMode { get; set; }
        public ToolPanelViewType ToolPanelView { get; set; }
        public GroupTreeStyle GroupTreeStyle { get; } = new GroupTreeStyle();

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute("data-printmode", PrintMode.ToString());
            writer.AddAttribute("data-toolpanelview", ToolPanelView.ToString());
            writer.AddAttribute("data-grouptreeshowlines", GroupTreeStyle.ShowLines.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
        }
    }
}
