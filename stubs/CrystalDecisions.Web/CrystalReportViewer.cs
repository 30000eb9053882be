// Stand-in for Crystal Reports' web viewer (CrystalDecisions.Web), which cannot be had here.
// It has only the members that ReportViewer.aspx.cs sets, and renders a plain element
// carrying those settings and, inside it, the rows of the DataTable given as ReportSource
// as a plain table; the real viewer renders a Crystal report from it.
using System;
using System.Data;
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
        public object ReportSource { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute("data-printmode", PrintMode.ToString());
            writer.AddAttribute("data-toolpanelview", ToolPanelView.ToString());
            writer.AddAttribute("data-grouptreeshowlines", GroupTreeStyle.ShowLines.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            DataTable dtSource = ReportSource as DataTable;
            if (dtSource != null)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Table);
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                foreach (DataColumn column in dtSource.Columns)
                    RenderCell(writer, HtmlTextWriterTag.Th, column.ColumnName);
                writer.RenderEndTag();
                foreach (DataRow row in dtSource.Rows)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                    foreach (object value in row.ItemArray)
                        RenderCell(writer, HtmlTextWriterTag.Td, Convert.ToString(value));
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }

        static void RenderCell(HtmlTextWriter writer, HtmlTextWriterTag tag, string text)
        {
            writer.RenderBeginTag(tag);
            writer.WriteEncodedText(text);
            writer.RenderEndTag();
        }
    }
}
