/*
 * Code-behind for a hyperlink properties dialog used by a filtered page reference property. On the
 * first request, OnLoad sorts the incoming url query value into flags (internal page, unresolved
 * link, document, mail), looks up the page or document, picks a tab and fills the frame and
 * language lists before data binding. ErrorMessage and the id properties expose these results to
 * binding expressions. On postback, it only emits a script that stores the chosen page url in the
 * dialog's return value and closes the dialog. Render points the page browser url in the output to
 * a filtered variant that carries fprkey and fprdata.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.IO;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.UI;
using EPiServer.ClientScript.Events;
using EPiServer.Web.WebControls;
using EPiServer.Configuration;
using EPiServer.Web.Hosting;

using log4net;

namespace FilteredPageReference.Pages
{
    public class HyperlinkPropertiesFilteredPageReference : SystemPageBase
    {
        protected const string TabDisabledClass = "epi-tabView-navigation-item-disabled";

        private static readonly ILog _log = LogManager.GetLogger(typeof(HyperlinkPropertiesFilteredPageReference));
        
        /// <summary>
        /// These flags are plain fields, not view state, so only the classification in OnLoad on
        /// the first request sets them, and they are all false on a postback.
        /// </summary>
        private bool _documentNotFound;

        private bool _documentUnauthorizedAccess;

        private bool _isExternalDocument;

        private bool _isInternalDocument;

        private bool _isInternalUrl;

        private bool _isMailLink;

        private bool _isNetworkDocument;

        private bool _isUnresolvedInternalLink;

        private bool _pageAccessDenied;

        private bool _pageNotFound;

        protected EPiServer.UI.WebControls.TabStrip actionTab;

        protected HtmlInputHidden activeTab;

        protected EPiServer.UI.WebControls.ToolButton DeleteButton;

        protected System.Web.UI.WebControls.DropDownList documentframe;

        protected System.Web.UI.WebControls.Panel DocumentPanel;

        protected EPiServer.UI.WebControls.Tab DocumentTab;

        protected System.Web.UI.WebControls.Panel EmailPanel;

        protected EPiServer.UI.WebControls.Tab EmailTab;

        protected System.Web.UI.WebControls.DropDownList linkframe;

        protected EPiServer.Web.WebControls.InputPageReference linkinternalurl;

        protected System.Web.UI.WebControls.DropDownList linklanguages;

        protected HtmlInputRadioButton linktypeanchor;

        protected HtmlInputRadioButton linktypeexternal;

        protected HtmlInputRadioButton linktypeinternal;

        protected EPiServer.UI.WebControls.ToolButton OkButton;

        protected System.Web.UI.WebControls.Panel tabView;

        protected System.Web.UI.WebControls.Panel WebPagePanel;

        protected EPiServer.UI.WebControls.Tab WebPageTab;

        /// <summary>
        /// Cache for FPRSettings. The page object lives for one request, so a non-null result is
        /// resolved at most once per request.
        /// </summary>
        private PropertyFilteredPageReferenceSettings _settings = null;

        /// <summary>
        /// Gets the FPR settings.
        /// </summary>
        /// <value>The FPR settings.</value>
        protected PropertyFilteredPageReferenceSettings FPRSettings
        {
            get
            {
                if (_settings == null)
                {
                    // Resolved lazily from both query values. A null result is not cached, so the
                    // lookup repeats on each access.
                    _settings = Helper.GetPropertySettings(FPRData, FPRKey);
                }

                return _settings;
            }
        }

        protected string FPRData
        {
            get
            {
                return Server.UrlDecode(Request.QueryString["fprdata"]).Trim();
            }
        }

        protected string FPRKey
        {
            get
            {
                // If fprkey is absent, QueryString returns null and Trim throws a
                // NullReferenceException. Both FPRSettings and Render read this value.
                return Request.QueryString["fprkey"].Trim();
            }
        }

        /// <summary>
        /// Called when the pre-init event is called on the page.
        /// Sets the master page to the correct template.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            // Set in PreInit because ASP.NET allows MasterPageFile to change only up to this
            // event. The path is built under the configured UI url.
            Page.MasterPageFile = Settings.Instance.UIUrl + "MasterPages/EPiServerUI.Master";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            //We always need epicommon
            RegisterClientScriptFile(ResolveUrlFromUtil("javascript/common.js"));

            Page.Title = LanguageManager.Instance.Translate("/editor/tools/hyperlinkproperties/toolheading");

            if (Page.IsPostBack)
            {
                //This is a post back to save the url.

                string clientScript = "function CloseAfterPostback(e) {";

                // The href is set from the chosen page only when tab "0" is active and the
                // internal radio button is checked. In every other case the dialog closes with
                // whatever returnValue it already holds.
                if (string.Compare(this.activeTab.Value, "0") == 0 && this.linktypeinternal.Checked)
                {
                    UrlBuilder url = new UrlBuilder(DataFactory.Instance.GetPage(this.linkinternalurl.PageLink).StaticLinkURL);
                    // Index 0 is the "automatically" entry with an empty value, added by
                    // PopulateLanguageList, so only an explicit language adds epslanguage. For
                    // example, choosing "sv" appends epslanguage=sv to the query.
                    if (this.linklanguages.SelectedIndex > 0)
                    {
                        url.QueryCollection["epslanguage"] = this.linklanguages.SelectedValue;
                    }
                    // The url is written between single quotes inside the generated script.
                    clientScript += string.Format("EPi.GetDialog().returnValue.href = '{0}';", url);
                }
                clientScript += "EPi.GetDialog().Close(EPi.GetDialog().returnValue);}";
                Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "closeafterpostback", clientScript, true);
                // CloseAfterPostback runs once the DOM has loaded, so the dialog closes as soon as
                // the posted-back page arrives.
                ScriptManager.AddEventListener(Page, new CustomEvent(EventType.DOMLoaded, "CloseAfterPostback"));
                // Returning here skips list population and DataBind, which are needed only when
                // the dialog is shown.
                return;
            }
            else
            {
            
                ScriptManager.AddEventListener(Page, new CustomEvent(EventType.DOMLoaded, "Initialize"));

                // A missing url becomes the empty string, so the StartsWith tests below are false
                // for it instead of failing.
                string url = Server.UrlDecode(Request.QueryString["url"]) ?? string.Empty;

                string checkValue = url;
                // An unparsable url is logged and then classified as it stands, because checkValue
                // still holds the raw url.
                try
                {
                    checkValue = StripEnterpriseHostnames(url);
                }
                catch (UriFormatException ex)
                {
                    _log.ErrorFormat("Unable to parse url {0}: {1}", url, ex);
                }

                // An absolute url on one of the site's mapped host names has been reduced to its
                // path and query, so it is recognised as a page just like a relative url. It must
                // also start with "/" and parse to a non-empty PageReference.
                IsInternalUrl = checkValue.StartsWith("/") && PageReference.ParseUrl(checkValue) != PageReference.EmptyReference;
                // Uses the raw url: a "/" url that is not a page, or any "~/" url, counts as an
                // internal document.
                IsInternalDocument = ((!IsInternalUrl && url.StartsWith("/")) || url.StartsWith("~/"));
                // IndexOf(":") == 1 matches a drive letter such as "C:", and a leading backslash
                // matches UNC paths.
                IsNetworkDocument = (url.ToLower().StartsWith("file://") || url.StartsWith("\\") || url.IndexOf(":") == 1);
                // Set only by an explicit type=doc query value, independent of the url itself.
                IsExternalDocument = Request.QueryString["type"] != null && string.Compare(Request.QueryString["type"], "doc") == 0;

                IsMailLink = url.ToLower().StartsWith("mailto:");
                IsUnresolvedInternalLink = url.ToLower().StartsWith("~/link/") && PageReference.ParseUrl(url) == PageReference.EmptyReference;

                // The flags can overlap: an unresolved "~/link/" url also counts as an internal
                // document. The order of this chain therefore decides which case applies.
                if (IsInternalUrl)
                {
                    // The page is looked up from the stripped url, the one that parsed as a page.
                    Url u = new Url(url);
                    // The language comes from the epslanguage value of the raw url, and
                    // PopulateLanguageList later preselects it.
                    if (!string.IsNullOrEmpty(u.QueryCollection["epslanguage"]))
                    {
                        this.Language = u.QueryCollection["epslanguage"];
                    }

                    PageData page = null;
                    try
                    {
                        // Not-found and access-denied errors become flags for ErrorMessage. In
                        // those cases page stays null, so the picker's PageLink is not set.
                        page = DataFactory.Instance.GetPage(PageReference.ParseUrl(checkValue));
                    }
                    catch (PageNotFoundException)
                    {
                        this.PageNotFound = true;
                    }
                    catch (AccessDeniedException)
                    {
                        this.PageAccessDenied = true;
                    }

                    if (page != null)
                    {
                        this.linkinternalurl.PageLink = page.PageLink;
                    }
                }
                else if (IsUnresolvedInternalLink)
                {
                    PageNotFound = true;
                    // Cleared explicitly so the picker holds no page, while ErrorMessage reports
                    // the page as not found.
                    linkinternalurl.PageLink = PageReference.EmptyReference;
                }
                else if (IsInternalDocument || IsNetworkDocument || IsExternalDocument)
                {
                    // Every document kind selects tab 1, but only internal documents are then
                    // checked on the server.
                    actionTab.SetSelectedTab(1);

                    if (IsInternalDocument)
                    {
                        try
                        {
                            // Anything GetFile returns that is not a UnifiedFile, including null,
                            // counts as not found.
                            this.DocumentNotFound = !(System.Web.Hosting.HostingEnvironment.VirtualPathProvider.GetFile(url) is UnifiedFile);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // A permission failure leaves DocumentNotFound false and reports
                            // access denied instead.
                            DocumentUnauthorizedAccess = true;
                        }
                    }
                }
                else if (IsMailLink)
                {
                    // Mail links select tab 2.
                    actionTab.SetSelectedTab(2);
                }
            }

            // Reached only on the first request, because the postback branch returns earlier.
            PopulateFrameList(this.linkframe);
            PopulateFrameList(this.documentframe);
            PopulateLanguageList(this.linklanguages);            
            
            // Runs last so that binding expressions see the flags, selections and lists set above.
            this.DataBind();
        }


        /// <summary>
        /// Populates the frame list.
        /// </summary>
        /// <param name="control">The control.</param>
        private void PopulateFrameList(DropDownList control)
        {
            // Starts at 1 because item 0 is the blank entry added first. For example, if the third
            // listed frame matches, SelectedIndex becomes 3.
            int index = 1;
            FrameCollection frames = EPiServer.DataAbstraction.Frame.List();
            // A blank first item stands for no target frame.
            control.Items.Add(new ListItem(null, null));
            foreach (EPiServer.DataAbstraction.Frame frame in frames)
            {
                control.Items.Add(new ListItem(frame.LocalizedDescription, frame.Name));
                // Case-insensitive match against Frame, which is read from view state. If several
                // frames match, the last one stays selected.
                if (string.Compare(this.Frame, frame.Name, true) == 0)
                {
                    control.SelectedIndex = index;
                }
                index++;
            }
        }

        /// <summary>
        /// Populates the language list.
        /// </summary>
        /// <param name="control">The control.</param>
        private void PopulateLanguageList(DropDownList control)
        {
            LanguageBranchCollection languages = LanguageBranch.ListEnabled();
            // This first item has an empty value and stands for automatic language choice, which
            // the postback branch recognises as index 0.
            control.Items.Add(new ListItem(LanguageManager.Instance.Translate("/editor/tools/hyperlinkproperties/automatically"), string.Empty));
            // Without the globalization user interface, only the automatic item is listed.
            if (Settings.Instance.UIShowGlobalizationUserInterface)
            {
                foreach (LanguageBranch language in languages)
                {
                    ListItem li = new ListItem(language.Name, language.LanguageID);
                    // Preselects the language read from the url's epslanguage. When Language is
                    // null nothing matches, and the automatic first item stays the default.
                    li.Selected = (this.Language == language.LanguageID);
                    control.Items.Add(li);
                }
            }
        }

        /// <summary>
        /// Returns the path and query for an absolute url whose host is one of the site's mapped
        /// host names. Relative urls and other hosts are returned unchanged. A malformed url makes
        /// the Uri constructor throw UriFormatException, which OnLoad catches.
        /// </summary>
        internal static string StripEnterpriseHostnames(string url)
        {
            var uri = new Uri(url, UriKind.RelativeOrAbsolute);
            if(uri.IsAbsoluteUri && !string.IsNullOrEmpty(uri.AbsolutePath))
            {
                if(Hostnames.ContainsKey(uri.Host))
                {
                    return uri.PathAndQuery;
                }
            }

            return url;
        }

        /// <summary>
        /// Rebuilt from the framework configuration on every access, with case-insensitive keys so
        /// host matching ignores case. Add throws ArgumentException if one name appears twice
        /// across the mappings.
        /// </summary>
        private static Dictionary<string, string> Hostnames 
        {
            get 
            {
                var hostnameCache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (EPiServer.Framework.Configuration.HostNameCollection element in EPiServer.Framework.Configuration.EPiServerFrameworkSection.Instance.SiteHostMapping)
                {
                    foreach (EPiServer.Framework.Configuration.HostNameElement hostname in element)
                    {
                        hostnameCache.Add(hostname.Name, hostname.Name);
                    }
                }
                return hostnameCache;
            }
        }

        /// <summary>
        /// Renders the HTML code contaning this control and all its child controls.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter"/> object that receives the server control content.</param>
        protected override void Render(HtmlTextWriter writer)
        {
            //Hack to change the url for the pagebrowser to the one used for FPR

            string html = string.Empty;

            // The page is first rendered into a string so its html can be edited before it reaches
            // the real writer.
            using (StringWriter sw = new StringWriter())
            {
                using (HtmlTextWriter htw = new HtmlTextWriter(sw))
                {
                    base.Render(htw);
                }

                html = sw.ToString();
            }

            string search = EPiServer.UriSupport.ResolveUrlFromUIBySettings("edit/pagebrowser.aspx");
            string replace = "/Templates/Plugins/Edit/FilteredPageReference/PageBrowserFilteredPageReference.aspx";
            // Apostrophes are encoded as %27 because UrlEncode leaves them unchanged. The string
            // ends with an empty id parameter.
            string fprParams = "?fprkey=" + Server.UrlEncode(FPRKey).Replace("'", "%27") + "&fprdata=" + Server.UrlEncode(FPRData).Replace("'", "%27") + "&id=";

            // The search ignores case and finds only the first occurrence. If the page browser url
            // is absent, the html is written unchanged.
            int loc = html.ToLower().IndexOf(search.ToLower());

            if (loc != -1)
            {
                // Removing the matched text and inserting at the same position replaces it in
                // place with the filtered page browser path and its query.
                html = html.Remove(loc, search.Length);
                html = html.Insert(loc, replace + fprParams);
            }

            writer.Write(html);
        }

        
        protected bool DocumentNotFound
        {
            get
            {
                return _documentNotFound;
            }
            set
            {
                _documentNotFound = value;
            }
        }


        protected bool DocumentUnauthorizedAccess
        {
            get
            {
                return _documentUnauthorizedAccess;
            }
            set
            {
                _documentUnauthorizedAccess = value;
            }
        }

        protected string ErrorMessage
        {
            get
            {
                // The checks run in order, so only the first matching message is shown. The page
                // cases apply only to internal urls and unresolved "~/link/" urls, and the document
                // cases only to internal documents.
                if ((IsInternalUrl || IsUnresolvedInternalLink) && PageNotFound)
                {
                    // The doubled backslashes produce a literal \n\n in the returned text, which
                    // becomes two line breaks once placed inside a script string.
                    return LanguageManager.Instance.TranslateForScript("/editor/tools/hyperlinkproperties/pagenotfoundmessage") + "\\n\\n" + LanguageManager.Instance.TranslateForScript("/editor/tools/hyperlinkproperties/selectnewpagemessage");
                }
                else if (IsInternalUrl && PageAccessDenied)
                {
                    return LanguageManager.Instance.TranslateForScript("/editor/tools/hyperlinkproperties/pageaccessdeniedmessage") + "\\n\\n" + LanguageManager.Instance.TranslateForScript("/editor/tools/hyperlinkproperties/selectnewpagemessage");
                }
                else if (IsInternalDocument && DocumentNotFound)
                {
                    return LanguageManager.Instance.TranslateForScript("/editor/tools/hyperlinkproperties/documentnotfoundmessage") + "\\n\\n" + LanguageManager.Instance.TranslateForScript("/editor/tools/hyperlinkproperties/selectnewdocumentmessage");
                }
                else if (IsInternalDocument && DocumentUnauthorizedAccess)
                {
                    return LanguageManager.Instance.TranslateForScript("/editor/tools/hyperlinkproperties/documentaccessdeniedmessage") + "\\n\\n" + LanguageManager.Instance.TranslateForScript("/editor/tools/hyperlinkproperties/selectnewdocumentmessage");
                }
                return string.Empty;
            }
        }

        protected string Frame
        {
            get
            {
                // Null until a value has been stored in view state.
                return this.ViewState["_frame"] as string;
            }
            set
            {
                this.ViewState["_frame"] = value;
            }
        }

        protected bool IsExternalDocument
        {
            get
            {
                return _isExternalDocument;
            }
            set
            {
                _isExternalDocument = value;
            }
        }

        protected bool IsInternalDocument
        {
            get
            {
                return _isInternalDocument;
            }
            set
            {
                _isInternalDocument = value;
            }
        }


        protected bool IsInternalUrl
        {
            get
            {
                return _isInternalUrl;
            }
            set
            {
                _isInternalUrl = value;
            }
        }


        protected bool IsMailLink
        {
            get
            {
                return _isMailLink;
            }
            set
            {
                _isMailLink = value;
            }
        }


        protected bool IsNetworkDocument
        {
            get
            {
                return _isNetworkDocument;
            }
            set
            {
                _isNetworkDocument = value;
            }
        }

        public bool IsUnresolvedInternalLink
        {
            get
            {
                return _isUnresolvedInternalLink;
            }
            set
            {
                _isUnresolvedInternalLink = value;
            }
        }

        /// <summary>
        /// Set from the url's epslanguage on the first request and null otherwise.
        /// </summary>
        protected string Language
        {
            get;
            set;
        }

        protected bool PageAccessDenied
        {
            get
            {
                return _pageAccessDenied;
            }
            set
            {
                _pageAccessDenied = value;
            }
        }

        protected string PageNameFieldId
        {
            get
            {
                // Returns an empty string when the picker has no display control, so binding
                // expressions always receive a string.
                if (this.linkinternalurl.DisplayControl == null)
                {
                    return string.Empty;
                }
                else
                {
                    return this.linkinternalurl.DisplayControl.ClientID;
                }
            }
        }


        protected bool PageNotFound
        {
            get
            {
                return _pageNotFound;
            }
            set
            {
                _pageNotFound = value;
            }
        }

        protected string PageRefFieldId
        {
            get
            {
                // Same pattern as PageNameFieldId, for the control that holds the page reference
                // value.
                if (this.linkinternalurl.ValueControl == null)
                {
                    return string.Empty;
                }
                else
                {
                    return this.linkinternalurl.ValueControl.ClientID;
                }
            }
        }
    }
}
