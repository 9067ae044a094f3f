using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Threading;
using System.Windows.Forms;

using Zenvitor.Framework.Localization;
using Zenvitor.Infrastructure;
using Zenvitor.Media.FFMpeg;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.Properties;
using Zenvitor.VideoConverter.WControl;

namespace Zenvitor.VideoConverter
{
    /// <summary>
    /// 播放界面类
    /// </summary>
    internal partial class FormEdit : WFormPlayerBase
    {
        private WImageButtonRoundCorner _btSubtitleCharset;
        private WImageButtonRoundCorner _btSubtitleSelectFont;
        private UCComboBoxSubtitleStyles _comboBoxSubtitleStyle;
        private WImagePictureBox _player;
        private WImageRadioButtonRoundCorner _rbSubtitlePositionMiddle;
        private WImageRadioButtonRoundCorner _rbSubtitlePositionTop;
        private WImageTextBox _textBoxSubtitlePath;
        private System.Timers.Timer _timerRefresh;
        private WUCUpDownTimeDelay _timeSubtitleDelay;
        private WImageTrackBar _trackBarPlay;
        private WImageTrackBar _trackBarVolume;
        private WImageTrackBar _trackBarSubtitlePosition;
        private WImageTrackBar _trackBarSubtitleTransparency;
        /// <summary>
        /// These keys name the editing sections; any lookup using them must match them exactly.
        /// </summary>
        private const string KeyTrim = "Trim";
        private const string KeyAdjust = "Adjust";
        private const string KeyEffect = "Effect";
        private const string KeyWatermark = "Watermark";
        private const string KeySubtitle = "Subtitle";

        /// <summary>
        /// The base player class works through these overrides, so each one must return the control
        /// this form actually hosts.
        /// </summary>
        public override PictureBox Player
        {
            get { return _player; }
        }

        public override WImageTrackBar TrackBarPlay
        {
            get { return _trackBarPlay; }
        }

        public override WImageTrackBar TrackBarVolume
        {
            get { return _trackBarVolume; }
        }

        /// <summary>
        /// Windows Forms reads DefaultSize when the form is constructed, so this 1080 by 700 size
        /// applies before any layout code runs.
        /// </summary>
        protected override Size DefaultSize
        {
            get
            {
                return new Size(1080, 700);
            }
        }
        /// <summary>
        /// The 950 by 640 floor is smaller than the default, which leaves 130 pixels of width and
        /// 60 of height the user can shrink away.
        /// </summary>
        protected override Size DefaultMinimumSize
        {
            get
            {
                return new Size(950, 640);
            }
        }

        private event KeyEventHandler DialogKeyPress = null;

#pragma warning disable 67
        public event EventHandler Done;
#pragma warning restore 67
    }
}
