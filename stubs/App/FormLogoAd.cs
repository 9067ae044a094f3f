// Stand-in for the logo advertisement window of the title bar (an ad service, which is not
// rebuilt here): it is never shown.
using System.Windows.Forms;

namespace Zenvitor.VideoConverter
{
    internal class FormLogoAd : Form
    {
        /// <summary>
        /// Follows the main window while shown; this stand-in is never shown.
        /// </summary>
        public void RefreshLocation()
        {
        }
    }
}
