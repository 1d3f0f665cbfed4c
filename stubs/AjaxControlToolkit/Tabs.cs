// Stand-in for the AjaxControlToolkit package (TabContainer, TabPanel), written for TMS.
// No client script: each tab header is a link that posts back to switch tabs, and the panels
// other than the active one are rendered hidden (so their inputs post back, as in a browser).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    [ParseChildren(false), PersistChildren(true)]
    public class TabContainer : WebControl, INamingContainer, IPostBackEventHandler
    {
        public event EventHandler ActiveTabChanged;

        public bool AutoPostBack { get; set; }

        public int ActiveTabIndex
        {
            get { return (int?)ViewState["ActiveTabIndex"] ?? 0; }
            set { ViewState["ActiveTabIndex"] = value; }
        }

        public List<TabPanel> Tabs => Controls.OfType<TabPanel>().ToList();

        public TabPanel ActiveTab
        {
            get { var tabs = Tabs; return ActiveTabIndex >= 0 && ActiveTabIndex < tabs.Count ? tabs[ActiveTabIndex] : null; }
            set { ActiveTabIndex = Tabs.IndexOf(value); }
        }

        protected override HtmlTextWriterTag TagKey => HtmlTextWriterTag.Div;

        // Markup children: the TabPanels only (whitespace between them is dropped).
        protected override void AddParsedSubObject(object obj)
        {
            if (obj is TabPanel) base.AddParsedSubObject(obj);
        }

        protected virtual void OnActiveTabChanged(EventArgs e) => ActiveTabChanged?.Invoke(this, e);

        // A header link posts back with the tab's index as the argument.
        public void RaisePostBackEvent(string eventArgument)
        {
            Page.ClientScript.ValidateEvent(UniqueID, eventArgument);
            var tabs = Tabs;
            int i;
            if (!int.TryParse(eventArgument, out i) || i < 0 || i >= tabs.Count || i == ActiveTabIndex
                || !tabs[i].Visible || !tabs[i].Enabled || !IsEnabled) return;
            ActiveTabIndex = i;
            OnActiveTabChanged(EventArgs.Empty);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            var tabs = Tabs;
            int active = ActiveTabIndex;
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ajax__tab_header");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            for (int i = 0; i < tabs.Count; i++)
            {
                if (!tabs[i].Visible) continue;
                writer.AddAttribute(HtmlTextWriterAttribute.Class, i == active ? "ajax__tab_active" : tabs[i].Enabled ? "ajax__tab_tab" : "ajax__tab_disabled");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                bool link = i != active && tabs[i].Enabled && IsEnabled;
                if (link)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, i.ToString(), true));
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                }
                writer.WriteEncodedText(tabs[i].HeaderText);
                if (link) writer.RenderEndTag();
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ajax__tab_body");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            for (int i = 0; i < tabs.Count; i++)
            {
                if (i != active) writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                tabs[i].RenderControl(writer);
            }
            writer.RenderEndTag();
        }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class TabPanel : WebControl, INamingContainer
    {
        public string HeaderText
        {
            get { return (string)ViewState["HeaderText"] ?? ""; }
            set { ViewState["HeaderText"] = value; }
        }

        // Single instance: the controls inside are fields of the page, as the code-behind uses them.
        [Browsable(false), PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Single)]
        public ITemplate ContentTemplate { get; set; }

        protected override HtmlTextWriterTag TagKey => HtmlTextWriterTag.Div;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (ContentTemplate != null) ContentTemplate.InstantiateIn(this);
        }

        // Content without the writer's indentation, which a text area would post back as part of it (as the Editor).
        protected override void RenderContents(HtmlTextWriter writer)
        {
            int indent = writer.Indent;
            writer.Indent = 0;
            base.RenderContents(writer);
            writer.Indent = indent;
        }
    }
}
