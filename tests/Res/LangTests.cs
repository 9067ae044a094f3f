using System;
using System.IO;
using System.Linq;
using Xunit;
using Zenvitor.CommUtilities;

namespace Zenvitor.Tests.Res
{
    /// <summary>
    /// Lang switches one process-wide language, so these tests run one at a time.
    /// </summary>
    [Collection("Lang")]
    public class LangTests
    {
        [Fact]
        public void Get_English_ReadsTheEmbeddedPack()
        {
            Lang.CurrentLanguageName = "English";

            Assert.Equal("English", Lang.CurrentLanguageName);
            Assert.Equal("Cancel", Lang.Get("cancel"));
            Assert.Equal("Zenvitor Video Converter", Lang.Get("FullName", true, false));
            var english = Lang.LangInfos.Single(info => info.LanguageName == "English");
            Assert.NotNull(english.Image);
            Assert.Contains(english.GetNodeItems("information"), pair => pair.Key == "MP4");
        }

        [Fact]
        public void Get_UnknownKey_ReturnsTheKey()
        {
            Lang.CurrentLanguageName = "English";

            Assert.Equal("no_such_text_key", Lang.Get("no_such_text_key"));
        }

        [Fact]
        public void Get_ItemMissingFromPack_FallsBackToEnglish()
        {
            // A pack in the Lang folder beside the program that holds only one text.
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lang");
            var file = Path.Combine(folder, "Testish.xml");
            Directory.CreateDirectory(folder);
            File.WriteAllText(file, "<Product LangName=\"Testish\" FullName=\"Test\" LangCode=\"tt\"><item name=\"ok\" value=\"Okay-ish\" /></Product>");
            // Packs are re-read when the language is set, after the name is looked up: a pack
            // added while running is found from the next switch on.
            Lang.CurrentLanguageName = "English";
            var raised = 0;
            Lang.CurrentLanguageChangedEventHandler handler = (sender, args) => raised++;
            Lang.CurrentLanguageChanged += handler;
            try
            {
                Lang.CurrentLanguageName = "Testish";

                Assert.Equal(1, raised);
                Assert.Equal("Testish", Lang.CurrentLanguageName);
                Assert.Equal("Okay-ish", Lang.Get("ok"));
                Assert.Equal("Cancel", Lang.Get("cancel"));
                Assert.Equal("no_such_text_key", Lang.Get("no_such_text_key"));
            }
            finally
            {
                Lang.CurrentLanguageChanged -= handler;
                Directory.Delete(folder, true);
                Lang.CurrentLanguageName = "English";
            }
        }
    }
}
