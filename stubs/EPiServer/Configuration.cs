// Stand-in for EPiServer CMS: the site's settings and site host mapping, read from web.config.
using System.Configuration;
using System.Web.Configuration;

namespace EPiServer.Configuration
{
    /// <summary>
    /// The appSettings uiUrl, utilUrl and uiShowGlobalizationUserInterface.
    /// </summary>
    public class Settings
    {
        public static readonly Settings Instance = new Settings();

        public string UIUrl
        {
            get { return WebConfigurationManager.AppSettings["uiUrl"]; }
        }

        public bool UIShowGlobalizationUserInterface
        {
            get { return bool.Parse(WebConfigurationManager.AppSettings["uiShowGlobalizationUserInterface"]); }
        }

        internal string UtilUrl
        {
            get { return WebConfigurationManager.AppSettings["utilUrl"]; }
        }
    }
}

namespace EPiServer.Framework.Configuration
{
    /// <summary>
    /// The section episerver.framework: siteHostMapping holds siteHosts elements, each a list of
    /// host names added by name.
    /// </summary>
    public class EPiServerFrameworkSection : ConfigurationSection
    {
        public static EPiServerFrameworkSection Instance
        {
            get { return (EPiServerFrameworkSection)WebConfigurationManager.GetSection("episerver.framework"); }
        }

        [ConfigurationProperty("siteHostMapping")]
        public SiteHostMappingCollection SiteHostMapping
        {
            get { return (SiteHostMappingCollection)this["siteHostMapping"]; }
        }
    }

    public class SiteHostMappingCollection : ConfigurationElementCollection
    {
        public SiteHostMappingCollection()
        {
            AddElementName = "siteHosts";
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new HostNameCollection();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return element;
        }
    }

    public class HostNameCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new HostNameElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((HostNameElement)element).Name;
        }
    }

    public class HostNameElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)this["name"]; }
        }
    }
}
