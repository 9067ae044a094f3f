using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zenvitor.ScreenRecorder
{
    /// <summary>
    /// The dialog beside a region being selected, for its exact size and the preset sizes.
    /// </summary>
    public interface ISelectRegionSettingForm
    {
        Rectangle SelectedRegion { get; set; }

        /// <summary>
        /// Width and height step by two, as the video encoders need even sizes.
        /// </summary>
        bool EvenValueOnly { get; set; }

        event EventHandler SelectedRegionChanged;

        event EventHandler CloseButtonClicked;

        event EventHandler OkButtonClicked;

        Form Owner { get; set; }

        bool Visible { get; set; }

        int Left { get; set; }

        int Top { get; set; }

        int Width { get; set; }

        int Height { get; set; }

        void Show();

        void Close();
    }
}
