using Xunit;

namespace FilteredPageReference.Tests
{
    public class LanguageHelperTests
    {
        /// <summary>
        /// Outside the site no text is translated, so the text comes from the embedded lang_EN.xml.
        /// </summary>
        [Theory]
        [InlineData("/editor/tools/hyperlinkproperties/toolheading")]
        [InlineData("editor/tools/hyperlinkproperties/toolheading")]
        public void TranslateFallsBackToTheEmbeddedEnglishText(string key)
        {
            Assert.Equal("Link properties", LanguageHelper.Translate(key));
        }
    }
}
