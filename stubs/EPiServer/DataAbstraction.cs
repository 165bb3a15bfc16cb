// Stand-in for EPiServer CMS: the site's frames and languages, read from App_Data/content.xml.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace EPiServer.DataAbstraction
{
    public class Frame
    {
        public string Name { get; private set; }

        public string LocalizedDescription { get; private set; }

        public static FrameCollection List()
        {
            FrameCollection frames = new FrameCollection();
            frames.AddRange(Content.Root.Elements("frame").Select(frame => new Frame { Name = (string)frame.Attribute("name"), LocalizedDescription = (string)frame.Attribute("description") }));
            return frames;
        }
    }

    public class FrameCollection : List<Frame>
    {
    }

    public class LanguageBranch
    {
        public string LanguageID { get; private set; }

        public string Name { get; private set; }

        public static LanguageBranchCollection ListEnabled()
        {
            LanguageBranchCollection languages = new LanguageBranchCollection();
            languages.AddRange(Content.Root.Elements("language")
                .Where(language => (bool?)language.Attribute("enabled") != false)
                .Select(language => new LanguageBranch { LanguageID = (string)language.Attribute("id"), Name = (string)language.Attribute("name") }));
            return languages;
        }
    }

    public class LanguageBranchCollection : List<LanguageBranch>
    {
    }
}
