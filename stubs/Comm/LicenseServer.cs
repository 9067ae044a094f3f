// Stand-in for the maker's licence server, which can't be had here. It refuses every key, so the
// program stays a trial.
namespace Zenvitor.CommUtilities.License
{
    public static class LicenseServer
    {
        /// <summary>
        /// Asks the server to activate <paramref name="key"/> for the program described by
        /// <paramref name="appInfo"/>. True when it does, with the licence holder's address in
        /// <paramref name="email"/>; this stand-in refuses every key.
        /// </summary>
        public static bool Activate(CommAppInfo appInfo, string key, out string email)
        {
            email = null;
            return false;
        }
    }
}
