using System.IO;
using System.Xml.Serialization;

namespace FilteredPageReference
{
    public static class Helper
    {
        /// <summary>
        /// Builds the settings of a filtered page reference property from their XmlSerializer form.
        /// </summary>
        /// <param name="data">The serialized settings, as the dialog gets them in "fprdata".</param>
        /// <param name="key">The property's key, "fprkey"; the settings are read from data alone.</param>
        public static PropertyFilteredPageReferenceSettings GetPropertySettings(string data, string key)
        {
            using (StringReader reader = new StringReader(data))
            {
                return (PropertyFilteredPageReferenceSettings)new XmlSerializer(typeof(PropertyFilteredPageReferenceSettings)).Deserialize(reader);
            }
        }
    }

    /// <summary>
    /// The settings of a filtered page reference property.
    /// </summary>
    public class PropertyFilteredPageReferenceSettings
    {
    }
}
