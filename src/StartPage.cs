/*
 * Plain data carriers: PropertyInformation identifies a property by page, parent page, work id,
 * language, name and page type, and PagePickingStartPage pairs it with a start page reference.
 */
using EPiServer.Core;
using System.Xml.Serialization;

namespace FilteredPageReference
{
    public struct PropertyInformation
    {
        public string ParentPageId { get; set; }

        public string PageId { get; set; }

        public int WorkId { get; set; }

        public string LanguageId { get; set; }

        public string PropertyName { get; set; }

        public int PageTypeId { get; set; }
    };

    public class PagePickingStartPage
    {
        public PropertyInformation PropertyInformation { get; internal set; }        
        public PageReference StartPage { get; set; }
    };
}
