using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Base;
using Zenvitor.Net.Video;
using Zenvitor.VideoConverter.Controls;
using Zenvitor.VideoConverter.Edit.Controls;
using Zenvitor.VideoConverter.I18n;
using Zenvitor.VideoConverter.Media;
using Zenvitor.VideoConverter.Utils.Button;
using Newtonsoft.Json;
using Zenvitor.VideoConverter.Media.StreamParser;
using Zenvitor.VideoConverter.Utils;
using Zenvitor.VideoConverter.Utils.Recorder;
using Zenvitor.VideoConverter.WControl;
using Zenvitor.VideoConverter.Utils.OtherTools;
using Zenvitor.WebMDownloader.Core.Utilts;
using Zenvitor.Net.Video.Spider;
using Label = System.Windows.Forms.Label;
using Timer = System.Windows.Forms.Timer;
using Size = System.Drawing.Size;
using Zenvitor.Infrastructure;
using Zenvitor.VideoConverter.Utils.Download;
using Dispatch = Zenvitor.VideoConverter.Anayltics.Events;
using Local = Zenvitor.VideoConverter.Anayltics.EventValues.Local;
using Player = Zenvitor.VideoConverter.Anayltics.EventValues.Player;
using Region = System.Drawing.Region;
using File = System.IO.File;
using Boundary = Zenvitor.VideoConverter.Properties.Boundary;
using Pair = Zenvitor.CommUtilities.Collections.Pair<string, string>;
using SVResource = Zenvitor.VideoConverter.Controls.StreamVideoInforUC.SVResource;

namespace Zenvitor.VideoConverter
{
    partial class FormMain : WFormPlayerBase
    {
        /// <summary>
        /// The three states the main action button can show; the button's current label and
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
            Stop = 2
        }
    }
}
