/*
 * Translates a language key through LanguageManager and passes, as the fallback, the text found at
 * the same path in an English XML resource embedded in the assembly. The resource is parsed once,
 * under double-checked locking, into a shared volatile document that all later calls read.
 */
using System;
using System.Reflection;
using System.IO;
using System.Xml;

using EPiServer.Core;

namespace FilteredPageReference
{
    public static class LanguageHelper 
    {
        private static object _locker = new object();
        static volatile XmlDocument _document;

        public static string Translate(string xpath)
        {
            string fallbackText = GetFallbackText(xpath);
            return LanguageManager.Instance.TranslateFallback(xpath, fallbackText);
        }

        private static string GetFallbackText(string xpath) 
        {
            if (_document == null)
            {
                lock (_locker)
                {
                    if (_document == null)
                    {
                        string doc;

                        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("FilteredPageReference.lang.lang_EN.xml"))
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            doc = reader.ReadToEnd();
                        }

                        // Published only once loaded, so other threads never see an empty document.
                        XmlDocument document = new XmlDocument();
                        document.LoadXml(doc);
                        _document = document;
                    }
                }
            }

            //Adding '/' if does not already exist.
            if (!xpath.StartsWith("/")) 
            {
                xpath = "/" + xpath;
            }

            // For example, "editor/x" becomes "/editor/x" and is looked up as
            // "/languages/language/editor/x". A key with no matching node makes SelectSingleNode
            // return null, so reading InnerText then throws.
            return _document.SelectSingleNode("/languages/language" + xpath).InnerText.Trim();
        }
    }
}
