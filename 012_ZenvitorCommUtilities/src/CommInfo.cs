namespace Zenvitor.CommUtilities
{
    /// <summary>
    /// What the common parts (licence, account, update, feedback) know of the program: its
    /// main window, its identity and its web pages. Set once the main window exists.
    /// </summary>
    public static class CommInfo
    {
        public static CommWindowInfo WindowInfo { get; set; }

        public static CommAppInfo AppInfo { get; set; }

        public static CommUrlInfo UrlInfo { get; set; }

        public static void Init(CommWindowInfo windowInfo, CommAppInfo appInfo, CommUrlInfo urlInfo)
        {
            WindowInfo = windowInfo;
            AppInfo = appInfo;
            UrlInfo = urlInfo;
        }
    }
}
