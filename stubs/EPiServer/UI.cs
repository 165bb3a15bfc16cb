// Stand-in for EPiServer CMS: the base class of its UI pages, their client script and tab and button controls.
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.ClientScript;
using EPiServer.ClientScript.Events;
using EPiServer.Configuration;

namespace EPiServer.UI
{
    public class SystemPageBase : Page
    {
        private readonly ScriptManager _scriptManager = new ScriptManager();

        public ScriptManager ScriptManager
        {
            get { return _scriptManager; }
        }

        public void RegisterClientScriptFile(string url)
        {
            ClientScript.RegisterClientScriptInclude(url, url);
        }

        public string ResolveUrlFromUtil(string path)
        {
            return ResolveUrl(Settings.Instance.UtilUrl + path);
        }
    }
}

namespace EPiServer.ClientScript
{
    public class ScriptManager
    {
        /// <summary>
        /// Calls the event's script function once the DOM has loaded.
        /// </summary>
        public void AddEventListener(Control control, CustomEvent customEvent)
        {
            string script = "document.addEventListener('DOMContentLoaded', " + customEvent.FunctionName + ");";
            control.Page.ClientScript.RegisterStartupScript(typeof(ScriptManager), customEvent.FunctionName, script, true);
        }
    }
}

namespace EPiServer.ClientScript.Events
{
    public enum EventType
    {
        DOMLoaded
    }

    public class CustomEvent
    {
        /// <param name="eventType">DOMLoaded, the one event there is here.</param>
        /// <param name="functionName">The script function to call.</param>
        public CustomEvent(EventType eventType, string functionName)
        {
            FunctionName = functionName;
        }

        internal string FunctionName { get; private set; }
    }
}

namespace EPiServer.UI.WebControls
{
    /// <summary>
    /// A row of Tab headers, the i-th of which shows the i-th panel of the target and hides the others.
    /// </summary>
    public class TabStrip : Control
    {
        private int _selectedTab;

        public string TargetID { get; set; }

        private Control Target
        {
            get { return NamingContainer.FindControl(TargetID); }
        }

        public void SetSelectedTab(int index)
        {
            _selectedTab = index;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Panel[] panels = Target.Controls.OfType<Panel>().ToArray();
            for (int i = 0; i < panels.Length; i++)
            {
                if (i != _selectedTab)
                {
                    panels[i].Style[HtmlTextWriterStyle.Display] = "none";
                }
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            string targetId = Target.ClientID;
            Tab[] tabs = Controls.OfType<Tab>().ToArray();
            for (int i = 0; i < tabs.Length; i++)
            {
                writer.Write(
                    "<a href=\"#\" onclick=\"var p = document.getElementById('{0}').children; for (var i = 0; i &lt; p.length; i++) p[i].style.display = i == {1} ? '' : 'none'; return false;\">{2}</a> ",
                    targetId, i, HttpUtility.HtmlEncode(tabs[i].Text));
            }
        }
    }

    public class Tab : Control
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// A button that submits the form unless its OnClientClick script returns false.
    /// </summary>
    public class ToolButton : Button
    {
    }
}
