/*
 * Drives the hyperlink dialog over HTTP on a site already listening locally and checks the HTML it
 * returns: which tab panel is shown, which page the picker holds, the alert text, and the options
 * of the language and frame lists. Every request goes through DialogUrl, which adds the link under
 * test as url plus the fprkey and fprdata values. The helpers pull single facts out of the
 * response with regular expressions, so they depend on the exact attribute order the server
 * renders. The post-back test first GETs the page to copy its hidden state fields, then posts them
 * with the values OK would send.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace FilteredPageReference.Tests
{
    /// <summary>
    /// Requests to the dialog in the running stand-in site (./run.sh test starts it).
    /// </summary>
    public class DialogTests
    {
        private const string Address = "http://127.0.0.1:8080/Templates/Plugins/Edit/FilteredPageReference/HyperlinkPropertiesFilteredPageReference.aspx";

        private const string PageNotFound = "The page that the link points to does not exist.\\n\\nSelect another page.";

        private static string DialogUrl(string url, string query = "")
        {
            // Escaped twice, so that one decoding of the query string still leaves the XML
            // escaped; PageLinkOpensOnTheWebPageTab shows the dialog passing it on in encoded
            // form.
            string data = Uri.EscapeDataString(Uri.EscapeDataString("<PropertyFilteredPageReferenceSettings />"));
            // query is placed between url and fprkey and so must start with '&', as "&type=doc"
            // does.
            return Address + "?url=" + Uri.EscapeDataString(url) + query + "&fprkey=link&fprdata=" + data;
        }

        private static string Get(string url, string query = "")
        {
            // UTF-8 so that any non-ASCII text in the response decodes correctly.
            return new WebClient { Encoding = Encoding.UTF8 }.DownloadString(DialogUrl(url, query));
        }

        private static int SelectedTab(string html)
        {
            string[] panels = { "WebPagePanel", "DocumentPanel", "EmailPanel" };
            // The shown tab is the panel whose opening tag ends right after its id; TabStrip hides
            // the other panels by setting display none, which renders a style attribute after the
            // id. Gives -1 if all three carry one, e.g. 0 when only the WebPagePanel tag ends in
            // WebPagePanel">.
            return Array.FindIndex(panels, panel => Regex.IsMatch(html, "id=\"[^\"]*" + panel + "\">"));
        }

        private static string Alert(string html)
        {
            // Empty when no such script line is rendered, so "" in the tests means no alert; the
            // \n in the expected texts are the two characters backslash and n as written into the
            // script.
            return Regex.Match(html, "var message = '(.*)';").Groups[1].Value;
        }

        private static string PickedPage(string html)
        {
            // Reads the id in the picker's text box, found by a name ending in
            // linkinternalurl$Value; empty when the box is blank or absent.
            return Regex.Match(html, "value=\"([^\"]*)\" name=\"[^\"]*linkinternalurl\\$Value\"").Groups[1].Value;
        }

        /// <summary>
        /// The options of a select list, as "value=text", the selected one marked with a star.
        /// </summary>
        private static string[] Options(string html, string list)
        {
            // Singleline lets .*? cross line breaks, and being lazy it stops at this list's own
            // closing tag.
            string select = Regex.Match(html, "<select name=\"[^\"]*\\$" + list + "\".*?</select>", RegexOptions.Singleline).Value;
            // Only options rendered with selected before value match; e.g. <option
            // selected="selected" value="sv">Svenska</option> gives "*sv=Svenska".
            return Regex.Matches(select, "<option( selected=\"selected\")? value=\"([^\"]*)\">([^<]*)</option>").Cast<Match>()
                .Select(option => (option.Groups[1].Success ? "*" : "") + option.Groups[2].Value + "=" + option.Groups[3].Value).ToArray();
        }

        [Fact]
        public void PageLinkOpensOnTheWebPageTab()
        {
            // The assertions need page 5 to be readable and named News, and the languages en and
            // sv to be enabled in the site's data.
            string html = Get("/Templates/Page.aspx?id=5&epslanguage=sv");

            Assert.Equal(0, SelectedTab(html));
            Assert.Equal("5", PickedPage(html));
            Assert.Contains("_Display\">News</span>", html);
            Assert.Equal(new[] { "=Automatically", "en=English", "*sv=Svenska" }, Options(html, "linklanguages"));
            string[] frames = { "=", "_blank=Open in a new window", "_top=Open in the whole window" };
            Assert.Equal(frames, Options(html, "linkframe"));
            Assert.Equal(frames, Options(html, "documentframe"));
            Assert.Matches("<title>\\s*Link properties\\s*</title>", html);
            // The picker's button script appends '?id=' only when the url has no '?', so this url,
            // which already has a query, must itself end in &id= for the chosen id to land in it.
            Assert.Contains("var u = '/Templates/Plugins/Edit/FilteredPageReference/PageBrowserFilteredPageReference.aspx?fprkey=link&fprdata=%3cPropertyFilteredPageReferenceSettings+%2f%3e&id='", html);
        }

        /// <summary>
        /// A readable report.txt gives no alert; the rest expect the exact message for a page or
        /// document that is missing or may not be read.
        /// </summary>
        [Theory]
        [InlineData("/Templates/Page.aspx?id=99", PageNotFound)]
        [InlineData("~/link/0c1d2e3f.aspx", PageNotFound)]
        [InlineData("/Templates/Page.aspx?id=7", "You may not read the page that the link points to.\\n\\nSelect another page.")]
        [InlineData("/Documents/report.txt", "")]
        [InlineData("/Documents/missing.txt", "The document that the link points to does not exist.\\n\\nSelect another document.")]
        [InlineData("/Documents/Private/salary.txt", "You may not read the document that the link points to.\\n\\nSelect another document.")]
        public void MissingOrForbiddenTargetsAreAlerted(string url, string message)
        {
            Assert.Equal(message, Alert(Get(url)));
        }

        /// <summary>
        /// Document links in each form, site-relative, app-relative, file:, UNC, drive path, or a
        /// bare name with type=doc, open on tab 1 and mailto on tab 2, with no page picked and no
        /// alert.
        /// </summary>
        [Theory]
        [InlineData("/Documents/report.txt", "", 1)]
        [InlineData("~/Documents/report.txt", "", 1)]
        [InlineData("file://server/share/a.doc", "", 1)]
        [InlineData("\\\\server\\share\\a.doc", "", 1)]
        [InlineData("C:\\docs\\a.doc", "", 1)]
        [InlineData("a.doc", "&type=doc", 1)]
        [InlineData("mailto:someone@example.com", "", 2)]
        public void LinkOpensOnItsTab(string url, string query, int tab)
        {
            string html = Get(url, query);

            Assert.Equal(tab, SelectedTab(html));
            Assert.Equal("", PickedPage(html));
            Assert.Equal("", Alert(html));
        }

        /// <summary>
        /// An absolute url gives a page id only when its host is one of the site's hosts; a space
        /// in the path does not stop this.
        /// </summary>
        [Theory]
        [InlineData("http://www.example.com/Templates/Page.aspx?id=5", "5")]
        [InlineData("http://www.example.com/News page/Page.aspx?id=5", "5")]
        [InlineData("http://www.example.org/Templates/Page.aspx?id=5", "")]
        public void OnlyTheSiteHostsGiveAPageLink(string url, string page)
        {
            Assert.Equal(page, PickedPage(Get(url)));
        }

        [Fact]
        public void UnparsableUrlIsLoggedAndUsedAsItIs()
        {
            // The fresh Guid makes the url unique, so a matching log line can only come from this
            // request; the test expects the first tab for it.
            string url = "http://[bad" + Guid.NewGuid().ToString("N");

            Assert.Equal(0, SelectedTab(Get(url)));
            // Walks four folders up from the test binaries to reach the site's App_Data, so it
            // depends on the build output layout.
            string log = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/site/App_Data/site.log"));
            Assert.Contains("Unable to parse url " + url, log);
        }

        /// <summary>
        /// Posts the dialog for a page link back as OK does, with "page in this site" checked and page 5.
        /// </summary>
        [Theory]
        [InlineData("0", "sv", "EPi.GetDialog().returnValue.href = '/Templates/Page.aspx?id=5&epslanguage=sv';")]
        [InlineData("0", "", "EPi.GetDialog().returnValue.href = '/Templates/Page.aspx?id=5';")]
        [InlineData("1", "sv", "")]
        public void OkReturnsTheChosenLink(string activeTab, string language, string script)
        {
            string url = DialogUrl("/Templates/Page.aspx?id=5&epslanguage=sv");
            WebClient client = new WebClient { Encoding = Encoding.UTF8 };
            NameValueCollection form = new NameValueCollection();
            // Copies the hidden fields whose names start with two underscores from a fresh GET, so
            // the post is taken as a post-back of that page; the pattern needs name, id and value
            // in that order.
            foreach (Match hidden in Regex.Matches(client.DownloadString(url), "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
            {
                form[hidden.Groups[1].Value] = hidden.Groups[2].Value;
            }
            // These names assume the dialog's controls sit under ctl00$MainRegion.
            form["linktype"] = "linktypeinternal";
            form["ctl00$MainRegion$linkinternalurl$Value"] = "5";
            form["ctl00$MainRegion$linklanguages"] = language;
            // With activeTab 1 no href is set and only Close runs, as the third case expects.
            form["ctl00$MainRegion$activeTab"] = activeTab;
            form["ctl00$MainRegion$OkButton"] = "OK";

            string html = Encoding.UTF8.GetString(client.UploadValues(url, form));

            // The href is built from the posted id and language, not from the url, whose
            // epslanguage is sv in every case; an empty language leaves epslanguage out.
            Assert.Contains("function CloseAfterPostback(e) {" + script + "EPi.GetDialog().Close(EPi.GetDialog().returnValue);}", html);
            // CloseAfterPostback is hooked to DOMContentLoaded through
            // ScriptManager.AddEventListener.
            Assert.Contains("document.addEventListener('DOMContentLoaded', CloseAfterPostback);", html);
        }
    }
}
