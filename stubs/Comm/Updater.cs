// Stand-in for the maker's update service, which can't be had here: there is never an update to
// offer. Asked by the user, it says which version runs and that no update service can be reached.
using System.Windows.Forms;

namespace Zenvitor.CommUtilities
{
    public static class Updater
    {
        /// <summary>
        /// The update check the user asks for.
        /// </summary>
        public static void Check()
        {
            string version = CommInfo.AppInfo != null ? CommInfo.AppInfo.Version : Application.ProductVersion;
            MessageBox.Show(string.Format(Lang.Get("update_unavailable"), version), Lang.Get("check_updates"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// The check at start, which reports only an available update: none here.
        /// </summary>
        public static void CheckSilent()
        {
        }
    }
}
