/*
 * Plain holder for the program's web page addresses, read by the common parts through
 * CommInfo.UrlInfo once it is set.
 */
namespace Zenvitor.CommUtilities
{
    /// <summary>
    /// The program's web pages.
    /// </summary>
    public class CommUrlInfo
    {
        public string Home { get; set; }

        public string Forum { get; set; }

        public string FAQ { get; set; }

        public string Support { get; set; }

        public string Renew { get; set; }

        public string Order { get; set; }
    }
}
