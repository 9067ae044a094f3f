/*
 * Unit tests for the string helpers: the command-line round trip between instances, regex
 * extraction, HTML titles, parent URLs, file-name cleaning and file names built from the time.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure.Extension;

namespace Zenvitor.Tests.Comm
{
    using Utils = Zenvitor.CommUtilities.Utils;

    public class UtilsTests
    {
        [Fact]
        public void CommandLine_SurvivesTheTripToTheRunningInstance()
        {
            // A second instance encodes its command line; the first decodes and splits it (FormMain).
            string line = "-AddFile=\"/tmp/my clip.mp4\" \"/tmp/vidéo 2.mkv\"";

            // The encrypt and decrypt round trip must be lossless, é included, before
            // CommandLineToArgs splits the line.
            string[] args = Utils.DecryptString(Utils.EncryptString(line)).CommandLineToArgs();

            // Quotes are dropped and the quoted space stays inside its argument, so "-AddFile="
            // joins its path.
            Assert.Equal(new[] { "-AddFile=/tmp/my clip.mp4", "/tmp/vidéo 2.mkv" }, args);
        }

        [Fact]
        public void RegexGet_SingleLineRunsOnPastLineBreaks()
        {
            string xml = "<group id=\"2\">\n<item rtmp=\"rtmp://host/\" movie=\"a.mp4\"/>";

            // With singleline on, '.' also matches '\n', so the match runs on into the item line.
            Assert.Contains("movie=", Utils.RegexGet(xml, "<group id=\"2\".*", true));
            Assert.Equal("<group id=\"2\">", Utils.RegexGet(xml, "<group id=\"2\".*", false));
            // No match gives an empty string, not null.
            Assert.Equal(string.Empty, Utils.RegexGet(xml, "<group id=\"3\".*", true));
        }

        [Fact]
        public void GetTitleFromHtml_DecodedAndTrimmed_OrEmpty()
        {
            // The upper-case TITLE tag is found, &amp; is decoded and the surrounding line breaks
            // and spaces are trimmed.
            Assert.Equal("Tom & Jerry", Utils.GetTitleFromHtml("<html><head><TITLE>\n  Tom &amp; Jerry\n</TITLE></head></html>"));
            Assert.Equal(string.Empty, Utils.GetTitleFromHtml("<html><body>no title</body></html>"));
        }

        [Fact]
        public void GetParentUriString_IsTheFolderOfThePage()
        {
            // The query and the last path segment are dropped; the trailing slash stays.
            Assert.Equal("http://host/a/b/", Utils.GetParentUriString(new Uri("http://host/a/b/page.html?f=x.xml&chapter=2")));
        }

        [Fact]
        public void RemoveInvalidChars_LeavesAFileName()
        {
            // '/' and '\0' are removed and the ends trimmed: " a/b c\0 " becomes "ab c".
            Assert.Equal("ab c", Utils.RemoveInvalidChars(" a/b c\0 "));
            Assert.Equal(string.Empty, Utils.RemoveInvalidChars("//"));
        }

        [Fact]
        public void GetFilenameFromTime_JoinsTheTimeWithTheSeparator()
        {
            // With true and "-", there are seven dash-joined groups ending in milliseconds; with
            // false and no separator, there are 14 digits and no milliseconds.
            Assert.Matches(new Regex(@"^\d{4}-\d{2}-\d{2}-\d{2}-\d{2}-\d{2}-\d{3}$"), Utils.GetFilenameFromTime(true, "-"));
            Assert.Matches(new Regex(@"^\d{14}$"), Utils.GetFilenameFromTime(false, ""));
        }
    }
}
