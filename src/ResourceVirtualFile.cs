/*
 * Serves a virtual path's content either from a file on disk or from a manifest resource in the
 * executing assembly, as chosen by the constructor flag. Each call to Open returns a new stream.
 */
using System.IO;
using System.Reflection;
using System.Web.Hosting;
using System.Web.Caching;

namespace FilteredPageReference {
    internal class ResourceVirtualFile : VirtualFile
    {
        private readonly string _resourceName;
        private readonly bool _physicalResource;

        public ResourceVirtualFile(string virtualPath, string resourceName, bool physicalResource)
            : base(virtualPath)
        {
            _resourceName = resourceName;
            _physicalResource = physicalResource;
        }


        public override Stream Open()
        {
            if (_physicalResource)
            {
                return File.OpenRead(_resourceName);
            }
            else
            {
                // Returns null when no resource has this name.
                return Assembly.GetExecutingAssembly().GetManifestResourceStream(_resourceName);
            }
        }
    }
}
