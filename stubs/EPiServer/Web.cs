// Stand-in for EPiServer CMS: the page picker, and the documents of the site's Documents folder.
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using EPiServer.Core;

[assembly: PreApplicationStartMethod(typeof(EPiServer.Web.Hosting.SiteStart), "Start")]

namespace EPiServer.Web.WebControls
{
    /// <summary>
    /// The page picker: the page's name, its id in a text box, and a button that opens the page browser.
    /// </summary>
    public class InputPageReference : Control, INamingContainer
    {
        private readonly Label _display = new Label { ID = "Display" };

        private readonly TextBox _value = new TextBox { ID = "Value" };

        public Control DisplayControl
        {
            get { return _display; }
        }

        public Control ValueControl
        {
            get { return _value; }
        }

        public PageReference PageLink
        {
            get
            {
                return PageReference.Parse(_value.Text);
            }
            set
            {
                _value.Text = value.ToString();
                _display.Text = value == PageReference.EmptyReference ? string.Empty : DataFactory.Instance.GetPage(value).PageName;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Controls.Add(_display);
            Controls.Add(_value);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            writer.Write(
                "<input type=\"button\" value=\"...\" onclick=\"var u = '{0}'; window.open(u + (u.indexOf('?') &lt; 0 ? '?id=' : '') + document.getElementById('{1}').value);\" />",
                UriSupport.ResolveUrlFromUIBySettings("edit/pagebrowser.aspx"), _value.ClientID);
        }
    }
}

namespace EPiServer.Web.Hosting
{
    public class UnifiedFile : VirtualFile
    {
        private readonly string _physicalPath;

        public UnifiedFile(string virtualPath, string physicalPath)
            : base(virtualPath)
        {
            _physicalPath = physicalPath;
        }

        public override Stream Open()
        {
            return File.OpenRead(_physicalPath);
        }
    }

    /// <summary>
    /// Hands out a UnifiedFile for each file in the site's Documents folder, and refuses the
    /// files of the folders that content.xml marks not readable.
    /// </summary>
    internal class DocumentsVirtualPathProvider : VirtualPathProvider
    {
        public override VirtualFile GetFile(string virtualPath)
        {
            string path = VirtualPathUtility.ToAppRelative(virtualPath);
            if (!path.StartsWith("~/Documents/", StringComparison.OrdinalIgnoreCase))
            {
                return Previous.GetFile(virtualPath);
            }

            if (Content.Root.Elements("folder").Any(folder => (bool?)folder.Attribute("readable") == false && path.StartsWith((string)folder.Attribute("path"), StringComparison.OrdinalIgnoreCase)))
            {
                throw new UnauthorizedAccessException(path);
            }

            string physicalPath = HostingEnvironment.MapPath(path);
            return File.Exists(physicalPath) ? new UnifiedFile(virtualPath, physicalPath) : null;
        }
    }

    /// <summary>
    /// What the CMS does at application start: logging from web.config, and the documents.
    /// </summary>
    public static class SiteStart
    {
        public static void Start()
        {
            log4net.Config.XmlConfigurator.Configure();
            HostingEnvironment.RegisterVirtualPathProvider(new DocumentsVirtualPathProvider());
        }
    }
}
