// Stand-in for the maker's notice module, which can't be had here: its notice is a plain message
// box over the owner window.
using System.Windows.Forms;

namespace Zenvitor.CommUtilities
{
    public static class ModuleBiz
    {
        /// <summary>
        /// Shows a notice in front of <paramref name="owner"/>.
        /// </summary>
        public static void FocusStaMsgBox(string caption, string text, MessageBoxIcon icon, IWin32Window owner)
        {
            MessageBox.Show(owner, text, caption, MessageBoxButtons.OK, icon);
        }
    }
}
