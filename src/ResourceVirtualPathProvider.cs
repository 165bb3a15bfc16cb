using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Hosting;

[assembly: PreApplicationStartMethod(typeof(FilteredPageReference.ResourceVirtualPathProvider), "Register")]

namespace FilteredPageReference
{
    /// <summary>
    /// Serves the plug-in's pages from the resources embedded in this assembly, and passes every
    /// other path to the previous provider.
    /// </summary>
    public class ResourceVirtualPathProvider : VirtualPathProvider
    {
        private const string PagesPath = "~/Templates/Plugins/Edit/FilteredPageReference/";

        /// <summary>
        /// Registers the provider; ASP.NET calls this at application start.
        /// </summary>
        public static void Register()
        {
            HostingEnvironment.RegisterVirtualPathProvider(new ResourceVirtualPathProvider());
        }

        public override bool FileExists(string virtualPath)
        {
            return GetResourceName(virtualPath) != null || Previous.FileExists(virtualPath);
        }

        public override VirtualFile GetFile(string virtualPath)
        {
            string resourceName = GetResourceName(virtualPath);
            if (resourceName == null)
            {
                return Previous.GetFile(virtualPath);
            }

            return new ResourceVirtualFile(virtualPath, resourceName, false);
        }

        /// <summary>
        /// The name of the embedded resource for a file under the plug-in's folder, else null.
        /// </summary>
        private static string GetResourceName(string virtualPath)
        {
            string path = VirtualPathUtility.ToAppRelative(virtualPath);
            if (!path.StartsWith(PagesPath, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            string resourceName = "FilteredPageReference.Pages." + path.Substring(PagesPath.Length);
            return Assembly.GetExecutingAssembly().GetManifestResourceNames()
                .FirstOrDefault(name => string.Equals(name, resourceName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
