using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Zenvitor.Net.Video;
using Zenvitor.VideoConverter.Controls;
using Newtonsoft.Json;
using Zenvitor.VideoConverter.WControl;
using Label = System.Windows.Forms.Label;
using Timer = System.Windows.Forms.Timer;
using Size = System.Drawing.Size;
using Zenvitor.Infrastructure;
using Region = System.Drawing.Region;
using File = System.IO.File;

namespace Zenvitor.VideoConverter
{
    partial class FormMain : WFormPlayerBase
    {
        /// <summary>
        /// The states the main action button can show; the button's current label and
        /// behaviour are chosen from this value.
        /// </summary>
        private enum StartButtonStatus
        {
            /// <summary>
            /// Explicit values keep each state's number fixed, so reordering members does not
            /// change what a stored or compared integer means.
            /// </summary>
            Record = 0,
            Start = 1,
            /// <summary>
            /// Shown while a job is running, so the button offers to end it.
            /// </summary>
            Stop = 2,
            /// <summary>
            /// Shown after a recording error when there is a last recording to repeat.
            /// </summary>
            Pause = 3,
            /// <summary>
            /// After a recording finished: nothing to repeat (Disabled) or the last recording mode
            /// is repeated (Enabled).
            /// </summary>
            Disabled = 4,
            Enabled = 5
        }
    }
}
