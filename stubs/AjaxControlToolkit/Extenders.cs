// Stand-in for the AjaxControlToolkit package (extenders and HTMLEditor.Editor), written for TMS.
// The extenders keep their properties and render nothing; the editor is a plain text area.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    public abstract class ExtenderControlBase : Control
    {
        public string TargetControlID
        {
            get { return (string)ViewState["TargetControlID"] ?? ""; }
            set { ViewState["TargetControlID"] = value; }
        }

        public bool Enabled
        {
            get { return (bool?)ViewState["Enabled"] ?? true; }
            set { ViewState["Enabled"] = value; }
        }

        protected override void Render(HtmlTextWriter writer) { }

        // Looks the id up in this control's naming container and the ones above it.
        protected Control FindNear(string id)
        {
            for (Control nc = NamingContainer; nc != null; nc = nc.NamingContainer)
            {
                Control c = nc.FindControl(id);
                if (c != null) return c;
            }
            return null;
        }
    }

    public class CalendarExtender : ExtenderControlBase
    {
        public string Format
        {
            get { return (string)ViewState["Format"] ?? "d"; }
            set { ViewState["Format"] = value; }
        }
    }

    public class ValidatorCalloutExtender : ExtenderControlBase { }

    public class ModalPopupExtender : ExtenderControlBase
    {
        public string PopupControlID
        {
            get { return (string)ViewState["PopupControlID"] ?? ""; }
            set { ViewState["PopupControlID"] = value; }
        }

        public void Hide() { Popup().Visible = false; }

        Control Popup()
        {
            return FindNear(PopupControlID)
                ?? throw new InvalidOperationException("The PopupControlID '" + PopupControlID + "' of '" + ID + "' is not valid.");
        }
    }
}

namespace AjaxControlToolkit.HTMLEditor
{
    public class Editor : TextBox
    {
        public Editor() { TextMode = TextBoxMode.MultiLine; }

        public string Content
        {
            get { return Text; }
            set { Text = value; }
        }

        // Mono indents a text area's content with tabs, which a browser would post back as part of it.
        protected override void Render(HtmlTextWriter writer)
        {
            int indent = writer.Indent;
            writer.Indent = 0;
            base.Render(writer);
            writer.Indent = indent;
        }
    }
}
