// Stand-in for EPiServer CMS: pages, texts and urls, read from the site's App_Data and lang folders.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using System.Xml.Linq;
using EPiServer.Configuration;
using EPiServer.Core;

namespace EPiServer.Core
{
    /// <summary>
    /// Unlike EPiServer's PageReference, which compares by value through == and Equals, this stub
    /// keeps reference equality, so only the EmptyReference instance itself equals EmptyReference;
    /// Parse and ParseUrl return that very instance for any unparsable, zero or negative id.
    /// </summary>
    public class PageReference
    {
        public static readonly PageReference EmptyReference = new PageReference(0);

        public PageReference(int id)
        {
            ID = id;
        }

        public int ID { get; private set; }

        /// <summary>
        /// The page that the "id" query value of a rooted, "~/" or absolute url names, else
        /// EmptyReference.
        /// </summary>
        public static PageReference ParseUrl(string url)
        {
            if (url.StartsWith("/") || url.StartsWith("~/") || Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                return Parse(new Url(url).QueryCollection["id"]);
            }

            return EmptyReference;
        }

        /// <summary>
        /// The page whose id ToString gave, else EmptyReference.
        /// </summary>
        internal static PageReference Parse(string id)
        {
            int value;
            return int.TryParse(id, out value) && value > 0 ? new PageReference(value) : EmptyReference;
        }

        public override string ToString()
        {
            return ID > 0 ? ID.ToString() : string.Empty;
        }
    }

    public class PageData
    {
        public PageReference PageLink { get; internal set; }

        public string PageName { get; internal set; }

        public string StaticLinkURL { get; internal set; }
    }

    public class PageNotFoundException : Exception
    {
        public PageNotFoundException(PageReference pageLink)
            : base("Page " + pageLink + " does not exist.")
        {
        }
    }

    public class AccessDeniedException : Exception
    {
    }

    /// <summary>
    /// Texts from the XML files in the site's lang folder: /languages/language followed by the key.
    /// </summary>
    public class LanguageManager
    {
        public static readonly LanguageManager Instance = new LanguageManager();

        private readonly List<XmlDocument> _documents = new List<XmlDocument>();

        private LanguageManager()
        {
            string folder = HostingEnvironment.MapPath("~/lang");
            if (folder != null && Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.xml"))
                {
                    XmlDocument document = new XmlDocument();
                    document.Load(file);
                    _documents.Add(document);
                }
            }
        }

        public string Translate(string key)
        {
            return TranslateFallback(key, key);
        }

        public string TranslateFallback(string key, string fallback)
        {
            XmlNode node = _documents.Select(document => document.SelectSingleNode("/languages/language" + key)).FirstOrDefault(found => found != null);
            return node == null ? fallback : node.InnerText.Trim();
        }

        /// <summary>
        /// The text, escaped to stand in a single-quoted script string.
        /// </summary>
        public string TranslateForScript(string key)
        {
            return Translate(key).Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}

namespace EPiServer
{
    /// <summary>
    /// The site's content: App_Data/content.xml.
    /// </summary>
    internal static class Content
    {
        internal static readonly XElement Root = XDocument.Load(HostingEnvironment.MapPath("~/App_Data/content.xml")).Root;
    }

    public class DataFactory
    {
        public static readonly DataFactory Instance = new DataFactory();

        public PageData GetPage(PageReference pageLink)
        {
            XElement page = Content.Root.Elements("page").FirstOrDefault(element => (int)element.Attribute("id") == pageLink.ID);
            if (page == null)
            {
                throw new PageNotFoundException(pageLink);
            }

            if ((bool?)page.Attribute("readable") == false)
            {
                throw new AccessDeniedException();
            }

            return new PageData { PageLink = new PageReference(pageLink.ID), PageName = (string)page.Attribute("name"), StaticLinkURL = (string)page.Attribute("link") };
        }
    }

    /// <summary>
    /// A url split into its path and its query.
    /// </summary>
    public class Url
    {
        public Url(string url)
        {
            int query = url.IndexOf('?');
            Path = query < 0 ? url : url.Substring(0, query);
            QueryCollection = HttpUtility.ParseQueryString(query < 0 ? string.Empty : url.Substring(query + 1));
        }

        public NameValueCollection QueryCollection { get; private set; }

        protected string Path { get; private set; }
    }

    public class UrlBuilder : Url
    {
        public UrlBuilder(string url)
            : base(url)
        {
        }

        /// <summary>
        /// The path with the query rebuilt from QueryCollection.
        /// </summary>
        public override string ToString()
        {
            return QueryCollection.Count == 0 ? Path : Path + "?" + QueryCollection;
        }
    }

    public static class UriSupport
    {
        public static string ResolveUrlFromUIBySettings(string path)
        {
            return VirtualPathUtility.ToAbsolute(Settings.Instance.UIUrl) + path;
        }
    }
}
