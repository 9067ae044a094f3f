using System;
using System.Drawing;

namespace Zenvitor.CommUtilities
{
    /// <summary>
    /// The program's main window: the owner and icon of the common dialogs.
    /// </summary>
    public class CommWindowInfo
    {
        public IntPtr Handle { get; set; }

        public Icon Icon { get; set; }
    }
}
