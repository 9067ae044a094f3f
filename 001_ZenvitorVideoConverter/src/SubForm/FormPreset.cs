/*
 * Builds a modal dialog that lets the user adjust one preset's video and audio encoding settings
 * and returns an edited copy. Before the controls are created, the caller sets CurProfile, whose
 * first preset is the one edited, and Quality. OnCreateControl matches that profile and preset by
 * name against XmlProfiles.Instance, builds the layout and wires the handlers. Changing a codec
 * refills the dependent lists from stored comma-separated value strings or from the static
 * defaults. Load selects the preset's current values, and FormClosed writes the selections back
 * into CurProfile and Quality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Zenvitor.VideoConverter.Resources;
using Zenvitor.VideoConverter.Component;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.GlobalClass;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Media.FFMpeg.Resources;

namespace Zenvitor.VideoConverter.SubForm
{
    using WControl = Zenvitor.VideoConverter.Controls.WControl;

    /// <summary>
    /// Settings dialog built on WFormBase. All of its UI is created in OnCreateControl rather than
    /// in the constructor, so the values the dialog reads, CurProfile and Quality, can be set
    /// between construction and showing.
    /// </summary>
    class FormPreset : WFormBase
    {
        /// <summary>
        /// Fallback frame sizes, offered when a codec entry lists none. The raw "WxH" strings are
        /// sorted largest first by StringToResolutionComparer, then rewritten as "W x H" so they
        /// match the text the Load handler builds from a preset's Width and Height. For example,
        /// 1600x1200 and 1600x1024 tie on width and 1200 beats 1024, so "1600 x 1200" comes first.
        /// </summary>
        private static readonly string[] DefaultVideoResolution = new string[]
            {
                "1920x1080",
                "1600x1200",
                "1600x1024",
                "1408x1152",
                "1366x768",
                "1280x1024",
                "1280x720",
                "1024x768",
                "960x540",
                "852x480",
                "800x600",
                "768x576",
                "720x576",
                "720x480",
                "704x576",
                "640x480",
                "640x360",
                "640x350",
                "480x320",
                "432x240",
                "400x240",
                "352x288",
                "352x240",
                "320x240",
                "320x200",
                "240x180",
                "240x160",
                "176x144",
                "128x96",
            }.OrderByDescending(s => s, new StringToResolutionComparer()).Select(s =>
                {
                    // Splitting on both 'x' and space, with empty entries removed, turns
                    // "1920x1080" or "1920 x 1080" into two parts. Any string that does not yield
                    // exactly two parts is kept exactly as written.
                    var items = s.Split("x ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    return items.Length == 2 ? string.Format("{0} x {1}", items[0], items[1]) : s;
                }).ToArray();

        /// <summary>
        /// Fallback frame rates, ordered highest first by numeric value rather than as text, so
        /// "60" precedes "59.94" and "30" precedes "29.97". The strings themselves are not changed,
        /// and they serve both as list entries and as the values written back on close.
        /// </summary>
        private static readonly string[] DefaultVideoFrameRate = new string[]
            {
                "60",
                "59.94",
                "50",
                "30",
                "29.97",
                "25",
                "24",
                "23.976",
                "15",
                "12"
            }.OrderByDescending(s => s, new StringToDicimalComparer()).ToArray();

        /// <summary>
        /// Fallback video bit rates, highest first by numeric value. The video bitrate box's
        /// TextBoxValidated handler takes its bounds from the numeric entries in its list, so with
        /// these defaults a typed value is passed to EnsureRange with 384 and 40000.
        /// </summary>
        private static readonly string[] DefaultVideoBitRate = new string[]
            {
                "40000",
                "30000",
                "20000",
                "15000",
                "10000",
                "8000",
                "6000",
                "4000",
                "2000",
                "1500",
                "1200",
                "1000",
                "900",
                "768",
                "512",
                "384",
            }.OrderByDescending(s => s, new StringToDicimalComparer()).ToArray();

        /// <summary>
        /// Fallback channel layouts, wrapped in DisplayString and ordered by their Data text with
        /// the default string comparer. The channel list mixes these wrapped entries with the plain
        /// localized "original" string. For that reason, Load wraps the value it selects and
        /// FormClosed unwraps the value it reads.
        /// </summary>
        private static readonly DisplayString[] DefaultAudioChannel = new DisplayString[]
            {
                new DisplayString("Stereo"),
                new DisplayString("Mono"),
                new DisplayString("Quad"),
                new DisplayString("Downmix"),
                new DisplayString("4.0"),
                new DisplayString("5.0"),
                new DisplayString("5.0(side)"),
                new DisplayString("5.1"),
                new DisplayString("5.1(side)"),
                new DisplayString("7.1"),
                new DisplayString("7.1(wide)"),
            }.OrderBy(s => s.Data).ToArray();

        /// <summary>
        /// Fallback audio sample rates, sorted highest first by numeric value. Ordinal text order
        /// in the same direction would instead put "8000" ahead of "48000".
        /// </summary>
        private static readonly string[] DefaultAudioSampleRate = new string[]
            {
                "48000",
                "44100",
                "32000",
                "24000",
                "22050",
                "16000",
                "12000",
                "11025",
                "8000",
            }.OrderByDescending(s => s, new StringToDicimalComparer()).ToArray();

        /// <summary>
        /// Fallback audio bit rates, highest first by numeric value. Numeric order keeps "320"
        /// first, whereas descending text order would put "96" ahead of it. These plain strings can
        /// appear in a list that otherwise holds DisplayString entries.
        /// </summary>
        private static readonly string[] DefaultAudioBitRate = new string[]
            {
                "320",
                "256",
                "192",
                "160",
                "128",
                "96",
                "64",
                "48",
                "32",
            }.OrderByDescending(s => s, new StringToDicimalComparer()).ToArray();

        /// <summary>
        /// Orders strings by numeric value through Convert.ToDecimal, so "12" sorts below "15" and
        /// "15" below "23.976". If either side fails to convert, the exception is caught and the
        /// pair is compared ordinally instead. A non-numeric token therefore still gets placed,
        /// rather than stopping the sort.
        /// </summary>
        private class StringToDicimalComparer : IComparer<string>
            {
                public int Compare(string x, string y)
                    {
                        try
                            {
                                return Decimal.Compare(Convert.ToDecimal(x), Convert.ToDecimal(y));
                            }
                        catch
                            {
                                return String.CompareOrdinal(x, y);
                            }
                    }
            }

        /// <summary>
        /// Orders "WxH" or "W x H" strings by width, then by height, both read as decimals. Pairs
        /// where either string fails to split into exactly two parts, or where a part fails to
        /// convert, are compared ordinally. Example: "1280x720" against "1366x768" is decided by
        /// width alone, 1280 &lt; 1366. "1280x1024" against "1280x720" ties on width and is decided
        /// by 1024 &gt; 720.
        /// </summary>
        private class StringToResolutionComparer : IComparer<string>
            {
                public int Compare(string x, string y)
                    {
                        try
                            {
                                var items_x = x.Split("x ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                var items_y = y.Split("x ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                // A mixed pair, such as one two-part size and one single-word
                                // token, also drops to ordinal comparison here instead of
                                // throwing.
                                if (items_x.Length != 2 || items_y.Length != 2)
                                    {
                                        return String.CompareOrdinal(x, y);
                                    }
                                var h = Decimal.Compare(Convert.ToDecimal(items_x[0]), Convert.ToDecimal(items_y[0]));
                                if (h != 0)
                                    {
                                        return h;
                                    }
                                return Decimal.Compare(Convert.ToDecimal(items_x[1]), Convert.ToDecimal(items_y[1]));
                            }
                        catch
                            {
                                return String.CompareOrdinal(x, y);
                            }
                    }
            }

        /// <summary>
        /// Sets the dialog's window style and captures the profile array from XmlProfiles.Instance.
        /// OnCreateControl later searches this captured array, not XmlProfiles.Instance again, for
        /// the caller's profile.
        /// </summary>
        public FormPreset()
            : base()
        {
            this.ShowInTaskbar = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.BackColor = System.Drawing.Color.White;
            this.Text = Lang.Get("preset_title");
            this.Profiles = XmlProfiles.Instance.Profiles;
        }

        /// <summary>
        /// Stored profiles captured in the constructor. They supply the Videos, Audios and Presets
        /// value lists that drive the drop-downs, independently of what the caller placed in
        /// CurProfile.
        /// </summary>
        private Profile[] Profiles { get; set; }

        /// <summary>
        /// Input and output. When the controls are created it must be non-null and hold at least
        /// one preset, and its Name and its first preset's Name must match stored entries, or
        /// OnCreateControl throws. FormClosed replaces it on every close, whether by OK, Cancel or
        /// the close button, so callers check DialogResult before using it.
        /// </summary>
        public Profile CurProfile { get; set; }

        /// <summary>
        /// Quality selector. The high and standard buttons disable the video bitrate box and the
        /// custom button enables it. Their checked state is read back into Quality when the form
        /// closes.
        /// </summary>
        private WControl.WImageRadioButtonRoundCorner rb_quality_high, rb_quality_middle, rb_quality_low;

        /// <summary>
        /// These are fields because the codec handlers, Load and FormClosed all read them after
        /// OnCreateControl returns. The audio bitrate box is created under a local named
        /// cmb_bitrate_options and stored in cmb_audio_bitrate_options. Outside the audio block,
        /// the name cmb_bitrate_options means the video bitrate box.
        /// </summary>
        private WControl.WUCComboBox<object> cmb_encoder_video_options, cmb_frame_size_options, cmb_frame_rate_options, cmb_bitrate_options,
            cmb_encoder_audio_options, cmb_channels_options, cmb_sample_rate_options, cmb_audio_bitrate_options;

        /// <summary>
        /// On input, 1 selects high quality, 0 selects standard and any other value selects custom,
        /// applied only when the preset has a video codec. On close it is rewritten as -1 for
        /// custom, 0 for standard and 1 otherwise. So an input of 5 comes back as -1, and if no
        /// button is checked the result is 1.
        /// </summary>
        public int Quality { get; set; }

        /// <summary>
        /// The full height of 512 is used when the stored profile has video settings. Without them,
        /// OnCreateControl subtracts 240, giving 272, because the video rows collapse to zero.
        /// </summary>
        protected override System.Drawing.Size DefaultSize { get { return new Size(530, 512); } }

        /// <summary>
        /// Builds the whole control tree when the form's control is created, between SuspendLayout
        /// and ResumeLayout so layout runs once at the end. Order matters here. The profile checks
        /// run before the title, buttons or content are built. Each list is filled before its codec
        /// handler is attached. The Load and FormClosed handlers registered at the end rely on
        /// every field already being set.
        /// </summary>
        protected override void OnCreateControl()
            {
                this.SuspendLayout();
                {
                    // Root grid with a 30-pixel title row, a stretching content row and a 48-pixel
                    // button row. Like every panel below, it forwards MouseDown and MouseMove to
                    // the base form's handlers, so those handlers still receive input when the
                    // pointer is over a child panel instead of the form itself.
                    var table_root = new WControl.WImageTableLayoutPanel() { Dock = DockStyle.Fill, RowCount = 3 };
                    table_root.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
                    table_root.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                    table_root.RowStyles.Add(new RowStyle(SizeType.Absolute, 48));
                    table_root.MouseDown += OnMouseDownHandler;
                    table_root.MouseMove += OnMouseMoveHandler;
                    this.Controls.Add(table_root);
                    // Precondition check: CurProfile must be set and must hold at least one
                    // preset. The exception is thrown inside OnCreateControl, so it surfaces from
                    // whatever call first creates the form's controls.
                    if (CurProfile == null || CurProfile.Presets == null || CurProfile.Presets.Length == 0)
                        {
                            throw new System.NullReferenceException("(Profile || Preset) == null!");
                        }
                    // Finds the stored profile with the same name, ignoring case. Its Videos and
                    // Audios lists, not those on CurProfile, supply the codec choices and the
                    // per-codec value strings.
                    var curProfileInFile = this.Profiles.FirstOrDefault(profile => profile.Name.Equals(CurProfile.Name, StringComparison.OrdinalIgnoreCase));
                    if (curProfileInFile == null)
                        {
                            throw new System.NullReferenceException("Profile not found!");
                        }
                    // Only the first preset of CurProfile is edited. Its stored counterpart,
                    // matched by name ignoring case, may carry its own Videos and Audios lists,
                    // and those override the profile's value strings for a matching codec.
                    var curPresetInFile = curProfileInFile.Presets.FirstOrDefault(preset => preset.Name.Equals(CurProfile.Presets[0].Name, StringComparison.OrdinalIgnoreCase));
                    if (curPresetInFile == null)
                        {
                            throw new System.NullReferenceException("Preset not found!");
                        }
                    var pnl_title = new WControl.WImagePanel()
                        {
                            Dock = DockStyle.Fill,
                            BackColor = System.Drawing.Color.FromArgb(72, 84, 100),
                            BorderColor = System.Drawing.Color.FromArgb(85, 99, 118),
                            BorderSides = AnchorStyles.Bottom,
                        };
                    pnl_title.MouseDown += OnMouseDownHandler;
                    pnl_title.MouseMove += OnMouseMoveHandler;
                    // Draws the title strip by hand. After the ScaleTransform extension is applied
                    // for the panel, the form icon is drawn into an 18-pixel square at 7,7 and the
                    // form Text at 30,8 with ClearType. The transform is then reset so later
                    // drawing on the same Graphics is unaffected. The icon bitmap and the brush
                    // are disposed after each paint.
                    pnl_title.Paint += delegate(object sender, PaintEventArgs args)
                    {
                        var g = args.Graphics;
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                        g.ScaleTransform(sender as Control);
                        using (var icon = this.Icon.ToBitmap())
                        {
                            g.DrawImage(icon, new Rectangle(7, 7, 18, 18));
                        }
                        using (var font_brush = new SolidBrush(Color.FromArgb(216, 242, 254)))
                        {
                            g.DrawString(this.Text, GlobalFonts.Font12BoldFixed, font_brush, new Point(30, 8));
                        }
                        g.ResetTransform();
                    };
                    table_root.Controls.Add(pnl_title, 0, 0);
                    {
                        // Close button anchored to the top right of the title strip. Making it the
                        // form's CancelButton means the Escape key performs its click, which
                        // closes the form and so also runs the FormClosed handler.
                        var btn_close = new WControl.WImageButton()
                            {
                                Bounds = new Rectangle(pnl_title.Right - 29, pnl_title.Top + 1, 28, 28),
                                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                                NormalImage = Images.close_normal,
                                DownImage = Images.close_down,
                                HoverImage = Images.close_hover,
                            };
                        btn_close.Click += delegate(object sender, EventArgs args)
                        {
                            this.Close();
                        };
                        this.CancelButton = btn_close;
                        pnl_title.Controls.Add(btn_close);
                    }
                    var pnl_bottom = new WControl.WImagePanel()
                        {
                            Dock = DockStyle.Fill,
                        };
                    pnl_bottom.MouseDown += OnMouseDownHandler;
                    pnl_bottom.MouseMove += OnMouseMoveHandler;
                    table_root.Controls.Add(pnl_bottom, 0, 2);
                    {
                        // OK and Cancel close the dialog through their DialogResult values;
                        // neither button has a Click handler, and the result is built in
                        // FormClosed in both cases. Their positions are offsets from
                        // pnl_bottom.Right with right anchoring: 222 - 116 = 106, minus the
                        // 100-pixel width, leaves a 6-pixel gap between the two buttons.
                        var btn_ok = new WControl.WImageButtonRoundCorner
                            {
                                Bounds = new Rectangle(pnl_bottom.Right - 222, 0, 100, 32),
                                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                Padding = new Padding(2),
                                CornerRadius = new ArcRadiusF(4.5f),
                                NormalBackColor = Color.FromArgb(78, 90, 108),
                                HoverBackColor = Color.FromArgb(28, 163, 233),
                                DownBackColor = Color.FromArgb(23, 134, 191),
                                NormalForeColor = Color.FromArgb(205, 207, 210),
                                HoverForeColor = Color.FromArgb(255, 255, 255),
                                DownForeColor = Color.FromArgb(209, 231, 242),
                                Text = Lang.Get("ok"),
                                TextAlign = ContentAlignment.MiddleCenter,
                                DialogResult = DialogResult.OK,
                            };
                        var btn_cancel = new WControl.WImageButtonRoundCorner
                            {
                                Bounds = new Rectangle(pnl_bottom.Right - 116, 0, 100, 32),
                                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                Padding = new Padding(2),
                                CornerRadius = new ArcRadiusF(4.5f),
                                NormalBackColor = Color.FromArgb(89, 94, 100),
                                HoverBackColor = Color.FromArgb(28, 163, 233),
                                DownBackColor = Color.FromArgb(23, 134, 191),
                                NormalForeColor = Color.FromArgb(205, 207, 210),
                                HoverForeColor = Color.FromArgb(255, 255, 255),
                                DownForeColor = Color.FromArgb(209, 231, 242),
                                Text = Lang.Get("cancel"),
                                TextAlign = ContentAlignment.MiddleCenter,
                                DialogResult = DialogResult.Cancel
                            };
                        pnl_bottom.Controls.AddRange(new Control[] { btn_ok, btn_cancel });
                    }
                    // Content grid of seven rows: 12-pixel spacers around a 72-pixel quality row,
                    // a stretching video row and a stretching audio row. When the stored profile
                    // has no Videos, the quality row, the video row and the spacer after it get
                    // zero size, leaving only the audio group, and the form height drops by 240.
                    var content = new WControl.WImageTableLayoutPanel()
                        {
                            Dock = DockStyle.Fill,
                            Margin = new Padding(10, 0, 10, 0),
                            RowCount = 7,
                        };
                    if (curProfileInFile.Videos == null)
                        {
                            this.Height = this.DefaultSize.Height - 240;
                        }
                    content.RowStyles.Add(new RowStyle(SizeType.Absolute, 12));
                    content.RowStyles.Add(new RowStyle(SizeType.Absolute, curProfileInFile.Videos == null ? 0 : 72));
                    content.RowStyles.Add(new RowStyle(SizeType.Absolute, curProfileInFile.Videos == null ? 0 : 12));
                    content.RowStyles.Add(new RowStyle(SizeType.Percent, curProfileInFile.Videos == null ? 0 : 100));
                    content.RowStyles.Add(new RowStyle(SizeType.Absolute, curProfileInFile.Videos == null ? 0 : 12));
                    content.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                    content.RowStyles.Add(new RowStyle(SizeType.Absolute, 12));
                    content.MouseDown += OnMouseDownHandler;
                    content.MouseMove += OnMouseMoveHandler;
                    table_root.Controls.Add(content, 0, 1);
                    {
                        #region Video
                        var grp_video = new GroupBox()
                            {
                                Dock = DockStyle.Fill,
                                FlatStyle = FlatStyle.Flat,
                                Margin = new Padding(8, 0, 8, 0),
                                Padding = new Padding(16, 9, 16, 16),
                                Text = Lang.Get("video_quality"),
                                Font = GlobalFonts.Font12,
                                ForeColor = Color.FromArgb(51, 51, 51),
                            };
                        grp_video.MouseDown += OnMouseDownHandler;
                        grp_video.MouseMove += OnMouseMoveHandler;
                        content.Controls.Add(grp_video, 0, 1);
                        // Three equal columns hold the quality buttons side by side. Only the
                        // outer buttons get rounded corners, and the middle one draws left and
                        // right borders, so the three appear as a single segmented strip.
                        var pnl_quality = new WControl.WImageTableLayoutPanel()
                            {
                                Dock = DockStyle.Fill,
                                ColumnCount = 3,
                            };
                        grp_video.Controls.Add(pnl_quality);
                        pnl_quality.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                        pnl_quality.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                        pnl_quality.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                        pnl_quality.MouseDown += OnMouseDownHandler;
                        pnl_quality.MouseMove += OnMouseMoveHandler;
                        {
                            rb_quality_high = new WControl.WImageRadioButtonRoundCorner
                                {
                                    Dock = DockStyle.Fill,
                                    CornerRadius = new ArcRadiusF(4.5f, 0, 4.5f, 0),
                                    NormalBorderColor = Color.FromArgb(216, 216, 217),
                                    NormalBackColor = Color.FromArgb(246, 247, 247),
                                    HoverBackColor = Color.FromArgb(231, 231, 232),
                                    DownBackColor = Color.FromArgb(216, 216, 217),
                                    NormalForeColor = Color.FromArgb(102, 102, 102),
                                    Text = Lang.Get("high_quality"),
                                    Font = GlobalFonts.Font11,
                                    TextAlign = ContentAlignment.MiddleCenter,
                                };
                            rb_quality_middle = new WControl.WImageRadioButtonRoundCorner
                                {
                                    Dock = DockStyle.Fill,
                                    NormalBorderColor = Color.FromArgb(216, 216, 217),
                                    NormalBackColor = Color.FromArgb(246, 247, 247),
                                    HoverBackColor = Color.FromArgb(231, 231, 232),
                                    DownBackColor = Color.FromArgb(216, 216, 217),
                                    NormalForeColor = Color.FromArgb(102, 102, 102),
                                    BorderColor = Color.FromArgb(216, 216, 217),
                                    BorderSides = AnchorStyles.Left | AnchorStyles.Right,
                                    Text = Lang.Get("standard_quality"),
                                    Font = GlobalFonts.Font11,
                                    TextAlign = ContentAlignment.MiddleCenter,
                                };
                            rb_quality_low = new WControl.WImageRadioButtonRoundCorner
                                {
                                    Dock = DockStyle.Fill,
                                    CornerRadius = new ArcRadiusF(0, 4.5f, 0, 4.5f),
                                    NormalBorderColor = Color.FromArgb(216, 216, 217),
                                    NormalBackColor = Color.FromArgb(246, 247, 247),
                                    HoverBackColor = Color.FromArgb(231, 231, 232),
                                    DownBackColor = Color.FromArgb(216, 216, 217),
                                    NormalForeColor = Color.FromArgb(102, 102, 102),
                                    Text = Lang.Get("custom"),
                                    Font = GlobalFonts.Font11,
                                    TextAlign = ContentAlignment.MiddleCenter,
                                };
                            pnl_quality.Controls.AddRange(new[] { rb_quality_high, rb_quality_middle, rb_quality_low });
                        }
                        var grp_stream = new GroupBox()
                            {
                                Dock = DockStyle.Fill,
                                Margin = new Padding(8, 0, 8, 0),
                                Padding = new Padding(16, 4, 16, 16),
                                FlatStyle = FlatStyle.Flat,
                                Text = Lang.Get("video"),
                                Font = GlobalFonts.Font12,
                                ForeColor = Color.FromArgb(51, 51, 51),
                            };
                        grp_stream.MouseDown += OnMouseDownHandler;
                        grp_stream.MouseMove += OnMouseMoveHandler;
                        content.Controls.Add(grp_stream, 0, 3);
                        // Two equal columns with a 20-pixel gutter, and four equal rows holding
                        // label, box, label, box. Codec and frame size go in the left column,
                        // frame rate and bitrate in the right. The table cells position the boxes,
                        // and the explicit Bounds set on each box are given before it is placed.
                        var pnl_stream = new WControl.WImageTableLayoutPanel()
                            {
                                Dock = DockStyle.Fill,
                                ColumnCount = 3,
                                RowCount = 4,
                            };
                        grp_stream.Controls.Add(pnl_stream);
                        pnl_stream.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                        pnl_stream.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20));
                        pnl_stream.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                        pnl_stream.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                        pnl_stream.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                        pnl_stream.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                        pnl_stream.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                        pnl_stream.MouseDown += OnMouseDownHandler;
                        pnl_stream.MouseMove += OnMouseMoveHandler;
                        {
                            var txt_encoder_video = new WControl.WImageLabel
                                {
                                    Dock = DockStyle.Fill,
                                    Font = GlobalFonts.Font11,
                                    ForeColor = Color.FromArgb(102, 102, 102),
                                    Text = Lang.Get("video_codec"),
                                    TextAlign = ContentAlignment.MiddleLeft
                                };
                            pnl_stream.Controls.Add(txt_encoder_video, 0, 0);
                            cmb_encoder_video_options = new WControl.WUCComboBox<object>
                                {
                                    Bounds = new Rectangle(16, 44, 222, 28),
                                    CornerRadius = new ArcRadiusF(4.5f),
                                    NormalBorderColor = Color.FromArgb(216, 216, 217),
                                    NormalBackColor = Color.FromArgb(246, 247, 247),
                                    HoverBackColor = Color.FromArgb(231, 231, 232),
                                    DownBackColor = Color.FromArgb(216, 216, 217),
                                    NormalForeColor = Color.FromArgb(102, 102, 102),
                                    CornerRadiusDropDown = new ArcRadiusF(4.5f),
                                    NormalBackColorDropDown = Color.FromArgb(246, 247, 247),
                                    HoverBackColorDropDown = Color.FromArgb(231, 231, 232),
                                    DownBackColorDropDown = Color.FromArgb(216, 216, 217),
                                    NormalForeColorDropDown = Color.FromArgb(102, 102, 102),
                                    ArrowImage = Zenvitor.VideoConverter.Resources.Images.arrow_single,
                                    ItemHeight = 20,
                                };
                            pnl_stream.Controls.Add(cmb_encoder_video_options, 0, 1);
                            // Codec choices come from the stored preset's Videos when it has them,
                            // otherwise from the profile's. Empty names are dropped and the rest
                            // sorted ignoring case. When the profile has no Videos, nothing is
                            // added here.
                            if (curProfileInFile.Videos != null)
                                {
                                    // For a preset named "4K", ignoring case, the codecs are
                                    // further limited to names found among the
                                    // XmlProfiles.Instance.Codecs entries of Type "Video" whose FK
                                    // converts to an integer above zero. If that codec table is
                                    // null, no filter applies.
                                    if (string.Equals(CurProfile.Presets[0].Name, "4K", StringComparison.OrdinalIgnoreCase))
                                        {
                                            var validVideoCodecs = XmlProfiles.Instance.Codecs == null ? null : XmlProfiles.Instance.Codecs.Where(codec => codec.Type.Equals(
                                                "Video") && Convert.ToInt32(codec.FK) > 0)
                                                .Select(codec => codec.Name)
                                                .ToArray();
                                            cmb_encoder_video_options.Items.AddRange(
                                                (curPresetInFile.Videos ?? curProfileInFile.Videos).Select(video => video.Codec)
                                                    .Where(s => !string.IsNullOrEmpty(s) &&
                                                                (validVideoCodecs == null ||
                                                                 validVideoCodecs.Contains(s, StringComparer.OrdinalIgnoreCase)))
                                                    .OrderBy(s => s, StringComparer.OrdinalIgnoreCase).Cast<object>());
                                        }
                                    else
                                        {
                                            cmb_encoder_video_options.Items.AddRange(
                                                (curPresetInFile.Videos ?? curProfileInFile.Videos).Select(video => video.Codec)
                                                .Where(s => !string.IsNullOrEmpty(s))
                                                .OrderBy(s => s, StringComparer.OrdinalIgnoreCase).Cast<object>());
                                        }
                                }
                            // A codec list that ends up empty, including after a 4K filter has
                            // removed every codec, still gets the single localized "original"
                            // entry so there is something to select.
                            if (cmb_encoder_video_options.Items.Count == 0)
                                {
                                    cmb_encoder_video_options.Items.Add(Lang.Get("original"));
                                }

                            var txt_frame_size = new WControl.WImageLabel
                                {
                                    Dock = DockStyle.Fill,
                                    Font = GlobalFonts.Font11,
                                    ForeColor = Color.FromArgb(102, 102, 102),
                                    Text = Lang.Get("frame_size"),
                                    TextAlign = ContentAlignment.MiddleLeft
                                };
                            pnl_stream.Controls.Add(txt_frame_size, 0, 2);
                            // Frame size is one of the two editable boxes. Its TextBoxValidated
                            // handler turns typed text into a "W x H" selection bounded by the
                            // sizes currently listed.
                            cmb_frame_size_options = new WControl.WUCComboBox<object>
                                {
                                    Bounds = new Rectangle(16, 108, 222, 28),
                                    CornerRadius = new ArcRadiusF(4.5f),
                                    NormalBorderColor = Color.FromArgb(216, 216, 217),
                                    NormalBackColor = Color.FromArgb(246, 247, 247),
                                    HoverBackColor = Color.FromArgb(231, 231, 232),
                                    DownBackColor = Color.FromArgb(216, 216, 217),
                                    NormalForeColor = Color.FromArgb(102, 102, 102),
                                    CornerRadiusDropDown = new ArcRadiusF(4.5f),
                                    NormalBackColorDropDown = Color.FromArgb(246, 247, 247),
                                    HoverBackColorDropDown = Color.FromArgb(231, 231, 232),
                                    DownBackColorDropDown = Color.FromArgb(216, 216, 217),
                                    NormalForeColorDropDown = Color.FromArgb(102, 102, 102),
                                    ArrowImage = Zenvitor.VideoConverter.Resources.Images.arrow_single,
                                    ItemHeight = 20,
                                    DropDownStyle = ComboBoxStyle.DropDown,
                                };
                            // Runs after typed text is validated. Text that splits on 'x' and
                            // space into one or two parts is read as a width and an optional
                            // height. List entries that split into two parts supply the smallest
                            // and largest widths and heights passed to EnsureRange. With only a
                            // width given, the height is the tallest listed entry with that width,
                            // or else the largest height overall. Example: with the defaults,
                            // "1280" matches 1280x1024 and 1280x720, so it becomes "1280 x 1024",
                            // provided EnsureRange returns 1280 unchanged.
                            cmb_frame_size_options.TextBoxValidated += (sender, args) =>
                                {
                                    var owner = sender as WUCComboBox<object>;
                                    if (owner != null)
                                        {
                                            var textItems = owner.Text.Split("x ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                            if (textItems.Length == 2 || textItems.Length == 1)
                                                {
                                                    // Entries that do not split into two parts, such as
                                                    // a single-word "original" label, are skipped, so
                                                    // only listed sizes set the bounds.
                                                    var allItems = (from w in owner.Items.OfType<string>()
                                                                    let fsi = w.Split("x ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                                                                    where fsi.Length == 2
                                                                    select new Pair<int, int>(Convert.ToInt32(fsi[0]), Convert.ToInt32(fsi[1]))).ToArray();
                                                    var min_width = allItems.Min(item => item.X);
                                                    var max_width = allItems.Max(item => item.X);
                                                    var min_height = allItems.Min(item => item.Y);
                                                    var max_height = allItems.Max(item => item.Y);
                                                    Decimal fw;
                                                    // Parsing uses the invariant culture with
                                                    // NumberStyles.Any, so a fractional width is
                                                    // accepted. Convert.ToInt32 then rounds the value
                                                    // returned by EnsureRange to a whole number of
                                                    // pixels.
                                                    if (Decimal.TryParse(textItems[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out fw))
                                                        {
                                                            var width = Convert.ToInt32(fw.EnsureRange(min_width, max_width));
                                                            int height;
                                                            Decimal fh;
                                                            if (textItems.Length == 2 && Decimal.TryParse(textItems[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out fh))
                                                                {
                                                                    height = Convert.ToInt32(fh.EnsureRange(min_height, max_height));
                                                                }
                                                            else
                                                                {
                                                                    height = allItems.Any(item => item.X == width)
                                                                        ? allItems.Where(item => item.X == width).Max(item => item.Y)
                                                                        : max_height;
                                                                }
                                                            // The new value is formatted like the list entries,
                                                            // "W x H" in the invariant culture, so it compares
                                                            // equal to an existing entry when one has the same
                                                            // numbers.
                                                            owner.SelectedItem = String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                                                "{0} x {1}", width, height);
                                                        }
                                                    else
                                                        {
                                                            // When the width cannot be parsed, the typed text is
                                                            // not used; the current selection is reassigned to
                                                            // itself instead.
                                                            owner.SelectedItem = owner.SelectedItem;
                                                        }
                                                }
                                            else
                                                {
                                                    // Text with more than two parts, or none, takes the
                                                    // same path as an unreadable width and reassigns the
                                                    // current selection.
                                                    owner.SelectedItem = owner.SelectedItem;
                                                }
                                        }
                                };
                            pnl_stream.Controls.Add(cmb_frame_size_options, 0, 3);
                            // The initial entries are "original" plus the defaults. The codec
                            // handler replaces them when Load selects a codec.
                            cmb_frame_size_options.Items.Add(Lang.Get("original"));
                            cmb_frame_size_options.Items.AddRange(DefaultVideoResolution.Cast<object>());

                            var txt_frame_rate = new WControl.WImageLabel
                                {
                                    Dock = DockStyle.Fill,
                                    Font = GlobalFonts.Font11,
                                    ForeColor = Color.FromArgb(102, 102, 102),
                                    Text = Lang.Get("frame_rate"),
                                    TextAlign = ContentAlignment.MiddleLeft,
                                };
                            pnl_stream.Controls.Add(txt_frame_rate, 2, 0);
                            cmb_frame_rate_options = new WControl.WUCComboBox<object>
                                {
                                    Bounds = new Rectangle(256, 44, 222, 28),
                                    CornerRadius = new ArcRadiusF(4.5f),
                                    NormalBorderColor = Color.FromArgb(216, 216, 217),
                                    NormalBackColor = Color.FromArgb(246, 247, 247),
                                    HoverBackColor = Color.FromArgb(231, 231, 232),
                                    DownBackColor = Color.FromArgb(216, 216, 217),
                                    NormalForeColor = Color.FromArgb(102, 102, 102),
                                    CornerRadiusDropDown = new ArcRadiusF(4.5f),
                                    NormalBackColorDropDown = Color.FromArgb(246, 247, 247),
                                    HoverBackColorDropDown = Color.FromArgb(231, 231, 232),
                                    DownBackColorDropDown = Color.FromArgb(216, 216, 217),
                                    NormalForeColorDropDown = Color.FromArgb(102, 102, 102),
                                    ArrowImage = Zenvitor.VideoConverter.Resources.Images.arrow_single,
                                    ItemHeight = 20,
                                };
                            pnl_stream.Controls.Add(cmb_frame_rate_options, 2, 1);
                            cmb_frame_rate_options.Items.Add(Lang.Get("original"));
                            cmb_frame_rate_options.Items.AddRange(DefaultVideoFrameRate.Cast<object>());

                            var txt_bitrate = new WControl.WImageLabel
                                {
                                    Dock = DockStyle.Fill,
                                    Font = GlobalFonts.Font11,
                                    ForeColor = Color.FromArgb(102, 102, 102),
                                    Text = Lang.Get("bitrate"),
                                    TextAlign = ContentAlignment.MiddleLeft,
                                };
                            pnl_stream.Controls.Add(txt_bitrate, 2, 2);
                            // Video bitrate is the other editable box. It also gets a disabled
                            // background colour, since the high and standard quality buttons
                            // disable it.
                            cmb_bitrate_options = new WControl.WUCComboBox<object>
                                {
                                    Bounds = new Rectangle(256, 108, 222, 28),
                                    CornerRadius = new ArcRadiusF(4.5f),
                                    NormalBorderColor = Color.FromArgb(216, 216, 217),
                                    NormalBackColor = Color.FromArgb(246, 247, 247),
                                    HoverBackColor = Color.FromArgb(231, 231, 232),
                                    DownBackColor = Color.FromArgb(216, 216, 217),
                                    DisableBackColor = Color.FromArgb(216, 216, 217),
                                    NormalForeColor = Color.FromArgb(102, 102, 102),
                                    CornerRadiusDropDown = new ArcRadiusF(4.5f),
                                    NormalBackColorDropDown = Color.FromArgb(246, 247, 247),
                                    HoverBackColorDropDown = Color.FromArgb(231, 231, 232),
                                    DownBackColorDropDown = Color.FromArgb(216, 216, 217),
                                    NormalForeColorDropDown = Color.FromArgb(102, 102, 102),
                                    ArrowImage = Zenvitor.VideoConverter.Resources.Images.arrow_single,
                                    ItemHeight = 20,
                                    DropDownStyle = ComboBoxStyle.DropDown,
                                };
                            // Accepts typed integers only, parsed in the invariant culture with
                            // NumberStyles.Any. Bounds come from the list entries that parse to
                            // positive integers; "original" maps to -1 and drops out. With the
                            // defaults, the typed value goes to EnsureRange with 384 and 40000,
                            // and the result, as invariant text, becomes the selection. Text such
                            // as "1500.5" fails Int32.TryParse, so the existing selection is
                            // reassigned instead.
                            cmb_bitrate_options.TextBoxValidated += (sender, args) =>
                                {
                                    var owner = sender as WUCComboBox<object>;
                                    if (owner != null)
                                        {
                                            int text;
                                            if (Int32.TryParse(owner.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out text))
                                                {
                                                    var allItems = owner.Items.OfType<string>().Select(w =>
                                                        {
                                                            int value;
                                                            return Int32.TryParse(w, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : -1;
                                                        }).Where(i => i > 0).ToArray();
                                                    owner.SelectedItem = text.EnsureRange(allItems.Min(), allItems.Max()).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                                }
                                            else
                                                {
                                                    owner.SelectedItem = owner.SelectedItem;
                                                }
                                        }
                                };
                            pnl_stream.Controls.Add(cmb_bitrate_options, 2, 3);
                            cmb_bitrate_options.Items.Add(Lang.Get("original"));
                            cmb_bitrate_options.Items.AddRange(DefaultVideoBitRate.Cast<object>());

                            // The high and standard buttons disable the video bitrate box and copy
                            // the checked button's caption into its Text. When Load checks one of
                            // them, this runs after Load has already selected the preset's
                            // bitrate.
                            rb_quality_high.CheckedChanged += (sender, args) =>
                            {
                                var rb = (RadioButton)sender;
                                bool flag = rb.Checked;
                                cmb_bitrate_options.Enabled = !flag;
                                if (flag)
                                    {
                                        cmb_bitrate_options.Text = rb.Text;
                                    }
                            };
                            rb_quality_middle.CheckedChanged += (sender, args) =>
                                {
                                    var rb = (RadioButton)sender;
                                    bool flag = rb.Checked;
                                    cmb_bitrate_options.Enabled = !flag;
                                    if (flag)
                                        {
                                            cmb_bitrate_options.Text = rb.Text;
                                        }
                                };
                            // Custom enables the video bitrate box when checked and disables it
                            // when cleared. On checking, it reassigns the box's current selection
                            // to itself.
                            rb_quality_low.CheckedChanged += (sender, args) =>
                                {
                                    var rb = (RadioButton)sender;
                                    bool flag = rb.Checked;
                                    cmb_bitrate_options.Enabled = flag;
                                    if (flag)
                                        {
                                            cmb_bitrate_options.SelectedItem = cmb_bitrate_options.SelectedItem;
                                        }
                                };
                            // Rebuilds the frame size, frame rate and bitrate lists for the newly
                            // selected codec. The codec is matched in the stored profile's Videos,
                            // and a same-codec entry in the stored preset's Videos takes priority
                            // field by field wherever its value is non-empty. Matching uses
                            // case-sensitive Equals against the new item. If the profile has no
                            // entry for the codec, for example when the only item is "original",
                            // each list gets "original" plus its defaults.
                            cmb_encoder_video_options.SelectedItemChanged += (sender, args) =>
                                {
                                    cmb_frame_size_options.Items.Clear();
                                    cmb_frame_rate_options.Items.Clear();
                                    cmb_bitrate_options.Items.Clear();
                                    var profileVideo = curProfileInFile.Videos == null ? null : curProfileInFile.Videos.FirstOrDefault(video => !string.IsNullOrEmpty(video.Codec) && video.Codec.Equals(args.NewValue));
                                    var modifyVideo = curPresetInFile.Videos == null ? null : curPresetInFile.Videos.FirstOrDefault(video => !string.IsNullOrEmpty(video.Codec) && video.Codec.Equals(args.NewValue));
                                    if (profileVideo != null)
                                        {
                                            var textFrameSize = (modifyVideo != null && !string.IsNullOrEmpty(modifyVideo.FrameSize)
                                                    ? modifyVideo.FrameSize
                                                    : (!string.IsNullOrEmpty(profileVideo.FrameSize)
                                                        ? profileVideo.FrameSize
                                                        : string.Empty));
                                            // Each value list is a comma-separated string. The
                                            // tokens "Original", "Default" and "Auto" are dropped
                                            // in any letter case, and the rest are sorted largest
                                            // first and rewritten as "W x H". For
                                            // "1280x720,Original,1920x1080" the list becomes "1920
                                            // x 1080", then "1280 x 720", with no "original" entry
                                            // at all.
                                            var frameSize = textFrameSize.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                                                .Where(s => !"Original".Equals(s, StringComparison.OrdinalIgnoreCase) &&
                                                            !"Default".Equals(s, StringComparison.OrdinalIgnoreCase) &&
                                                            !"Auto".Equals(s, StringComparison.OrdinalIgnoreCase))
                                                .OrderByDescending(s => s,
                                                    new StringToResolutionComparer()).Select(s =>
                                                    {
                                                        var items = s.Split("x ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                                        return items.Length == 2 ? string.Format("{0} x {1}", items[0], items[1]) : s;
                                                    }).ToArray();
                                            if (frameSize.Any())
                                                {
                                                    cmb_frame_size_options.Items.AddRange(frameSize.Cast<object>());
                                                }
                                            else
                                                {
                                                    // With no explicit sizes, the list becomes
                                                    // "original" plus the defaults. A codec whose
                                                    // XmlProfiles.Instance.Codecs entry has Type "Video"
                                                    // and an FK converting above zero also gets "3840 x
                                                    // 2160" and "4096 x 2160", added through AddHead.
                                                    cmb_frame_size_options.Items.Add(Lang.Get("original"));
                                                    var infor = XmlProfiles.Instance.Codecs == null ? null : XmlProfiles.Instance.Codecs.FirstOrDefault(info => String.Equals(info.Name, profileVideo.Codec, StringComparison.OrdinalIgnoreCase) && info.Type.Equals("Video"));
                                                    if (infor != null && Convert.ToInt32(infor.FK) > 0)
                                                        {
                                                            cmb_frame_size_options.Items.AddRange(
                                                        DefaultVideoResolution.AddHead("3840 x 2160").AddHead("4096 x 2160").Cast<object>());
                                                        }
                                                    else
                                                        {
                                                            cmb_frame_size_options.Items.AddRange(DefaultVideoResolution.Cast<object>());
                                                        }
                                                }

                                            // Frame rates follow the same precedence and token
                                            // filtering, but they are sorted numerically and keep
                                            // their spelling. For example, "25,30,23.976" becomes
                                            // 30, 25, 23.976.
                                            var frameRate = (modifyVideo != null && !string.IsNullOrEmpty(modifyVideo.FrameRate)
                                                    ? modifyVideo.FrameRate
                                                    : (!string.IsNullOrEmpty(profileVideo.FrameRate)
                                                        ? profileVideo.FrameRate
                                                        : string.Empty)).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                                                .Where(s => !"Original".Equals(s, StringComparison.OrdinalIgnoreCase) &&
                                                            !"Default".Equals(s, StringComparison.OrdinalIgnoreCase) &&
                                                            !"Auto".Equals(s, StringComparison.OrdinalIgnoreCase))
                                                .OrderByDescending(s => s, new StringToDicimalComparer()).ToArray();
                                            if (frameRate.Any())
                                                {
                                                    cmb_frame_rate_options.Items.AddRange(frameRate.Cast<object>());
                                                }
                                            else
                                                {
                                                    cmb_frame_rate_options.Items.Add(Lang.Get("original"));                           
                                                    cmb_frame_rate_options.Items.AddRange(DefaultVideoFrameRate.Cast<object>());
                                                }

                                            // Bit rates follow the same rules. Refilling the list
                                            // does not change the box's Enabled state, which the
                                            // quality buttons control.
                                            var bitRate = (modifyVideo != null && !string.IsNullOrEmpty(modifyVideo.BitRate)
                                                    ? modifyVideo.BitRate
                                                    : (!string.IsNullOrEmpty(profileVideo.BitRate)
                                                        ? profileVideo.BitRate
                                                        : string.Empty)).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                                                .Where(s => !"Original".Equals(s, StringComparison.OrdinalIgnoreCase) &&
                                                            !"Default".Equals(s, StringComparison.OrdinalIgnoreCase) &&
                                                            !"Auto".Equals(s, StringComparison.OrdinalIgnoreCase))
                                                .OrderByDescending(s => s, new StringToDicimalComparer()).ToArray();
                                            if (bitRate.Any())
                                                {
                                                    cmb_bitrate_options.Items.AddRange(bitRate.Cast<object>());
                                                }
                                            else
                                                {
                                                    cmb_bitrate_options.Items.Add(Lang.Get("original"));                                    
                                                    cmb_bitrate_options.Items.AddRange(DefaultVideoBitRate.Cast<object>());
                                                }
                                        }
                                    else
                                        {
                                            cmb_frame_size_options.Items.Add(Lang.Get("original"));
                                            cmb_frame_size_options.Items.AddRange(DefaultVideoResolution.Cast<object>());
                                            cmb_frame_rate_options.Items.Add(Lang.Get("original"));
                                            cmb_frame_rate_options.Items.AddRange(DefaultVideoFrameRate.Cast<object>());
                                            cmb_bitrate_options.Items.Add(Lang.Get("original"));
                                            cmb_bitrate_options.Items.AddRange(DefaultVideoBitRate.Cast<object>());
                                        }
                                    //size
                                    if (!cmb_frame_size_options.Items.Contains(cmb_frame_size_options.Text))
                                        {
                                            cmb_frame_size_options.SelectedIndex = 0;
                                        }
                                    //frameRate
                                    if (!cmb_frame_rate_options.Items.Contains(cmb_frame_rate_options.Text))
                                        {
                                            cmb_frame_rate_options.SelectedIndex = 0;
                                        }
                                    //bitrate
                                    if (cmb_bitrate_options.Enabled && !cmb_bitrate_options.Items.Contains(cmb_bitrate_options.Text))
                                        {
                                            cmb_bitrate_options.SelectedIndex = 0;
                                        }
                                };
                        }
                        // The audio group mirrors the video stream panel: codec and channels on
                        // the left, sample rate and bitrate on the right. Its rows are sized the
                        // same way whether or not the profile has Videos.
                        var grp_audio = new GroupBox()
                            {
                                Dock = DockStyle.Fill,
                                Margin = new Padding(8, 0, 8, 0),
                                Padding = new Padding(16, 4, 16, 16),
                                FlatStyle = FlatStyle.Flat,
                                Text = Lang.Get("audio"),
                                Font = GlobalFonts.Font12,
                                ForeColor = Color.FromArgb(51, 51, 51),
                            };
                        grp_audio.MouseDown += OnMouseDownHandler;
                        grp_audio.MouseMove += OnMouseMoveHandler;
                        content.Controls.Add(grp_audio, 0, 5);
                        var pnl_audio = new WControl.WImageTableLayoutPanel()
                            {
                                Dock = DockStyle.Fill,
                                ColumnCount = 3,
                                RowCount = 4,
                            };
                        grp_audio.Controls.Add(pnl_audio);
                        pnl_audio.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                        pnl_audio.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20));
                        pnl_audio.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                        pnl_audio.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                        pnl_audio.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                        pnl_audio.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                        pnl_audio.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                        pnl_audio.MouseDown += OnMouseDownHandler;
                        pnl_audio.MouseMove += OnMouseMoveHandler;
                        {
                            var txt_encoder_audio = new WControl.WImageLabel
                                {
                                    Dock = DockStyle.Fill,
                                    Font = GlobalFonts.Font11,
                                    ForeColor = Color.FromArgb(102, 102, 102),
                                    Text = Lang.Get("audio_codec"),
                                    TextAlign = ContentAlignment.MiddleLeft
                                };
                            pnl_audio.Controls.Add(txt_encoder_audio, 0, 0);
                            cmb_encoder_audio_options = new WControl.WUCComboBox<object>
                                {
                                    Bounds = new Rectangle(16, 44, 222, 28),
                                    CornerRadius = new ArcRadiusF(4.5f),
                                    NormalBorderColor = Color.FromArgb(216, 216, 217),
                                    NormalBackColor = Color.FromArgb(246, 247, 247),
                                    HoverBackColor = Color.FromArgb(231, 231, 232),
                                    DownBackColor = Color.FromArgb(216, 216, 217),
                                    NormalForeColor = Color.FromArgb(102, 102, 102),
                                    CornerRadiusDropDown = new ArcRadiusF(4.5f),
                                    NormalBackColorDropDown = Color.FromArgb(246, 247, 247),
                                    HoverBackColorDropDown = Color.FromArgb(231, 231, 232),
                                    DownBackColorDropDown = Color.FromArgb(216, 216, 217),
                                    NormalForeColorDropDown = Color.FromArgb(102, 102, 102),
                                    ArrowImage = Zenvitor.VideoConverter.Resources.Images.arrow_single,
                                    ItemHeight = 20,
                                };
                            pnl_audio.Controls.Add(cmb_encoder_audio_options, 0, 1);
                            // Audio codec choices come only from the stored profile's Audios,
                            // never from the preset's, and are sorted ignoring case. An empty
                            // result leaves "original" as the only entry.
                            if (curProfileInFile.Audios != null)
                                {
                                    cmb_encoder_audio_options.Items.AddRange(curProfileInFile.Audios.Select(audio => audio.Codec)
                                        .Where(s => !string.IsNullOrEmpty(s))
                                        .OrderBy(s => s, StringComparer.OrdinalIgnoreCase).Cast<object>());
                                }
                            if (cmb_encoder_audio_options.Items.Count == 0)
                                {
                                    cmb_encoder_audio_options.Items.Add(Lang.Get("original"));
                                }

                            var txt_channels = new WControl.WImageLabel
                                {
                                    Dock = DockStyle.Fill,
                                    Font = GlobalFonts.Font11,
                                    ForeColor = Color.FromArgb(102, 102, 102),
                                    Text = Lang.Get("channels"),
                                    TextAlign = ContentAlignment.MiddleLeft,
                                };
                            pnl_audio.Controls.Add(txt_channels, 0, 2);
                            cmb_channels_options = new WControl.WUCComboBox<object>
                                {
                                    Bounds = new Rectangle(16, 108, 222, 28),
                                    CornerRadius = new ArcRadiusF(4.5f),
                                    NormalBorderColor = Color.FromArgb(216, 216, 217),
                                    NormalBackColor = Color.FromArgb(246, 247, 247),
                                    HoverBackColor = Color.FromArgb(231, 231, 232),
                                    DownBackColor = Color.FromArgb(216, 216, 217),
                                    NormalForeColor = Color.FromArgb(102, 102, 102),
                                    CornerRadiusDropDown = new ArcRadiusF(4.5f),
                                    NormalBackColorDropDown = Color.FromArgb(246, 247, 247),
                                    HoverBackColorDropDown = Color.FromArgb(231, 231, 232),
                                    DownBackColorDropDown = Color.FromArgb(216, 216, 217),
                                    NormalForeColorDropDown = Color.FromArgb(102, 102, 102),
                                    ArrowImage = Zenvitor.VideoConverter.Resources.Images.arrow_single,
                                    ItemHeight = 20,
                                };
                            pnl_audio.Controls.Add(cmb_channels_options, 0, 3);
                            cmb_channels_options.Items.Add(Lang.Get("original"));
                            cmb_channels_options.Items.AddRange(DefaultAudioChannel.Cast<object>());

                            var txt_sample_rate = new WControl.WImageLabel
                                {
                                    Dock = DockStyle.Fill,
                                    Font = GlobalFonts.Font11,
                                    ForeColor = Color.FromArgb(102, 102, 102),
                                    Text = Lang.Get("sample_rate"),
                                    TextAlign = ContentAlignment.MiddleLeft,
                                };
                            pnl_audio.Controls.Add(txt_sample_rate, 2, 0);
                            cmb_sample_rate_options = new WControl.WUCComboBox<object>
                                {
                                    Bounds = new Rectangle(256, 44, 222, 28),
                                    CornerRadius = new ArcRadiusF(4.5f),
                                    NormalBorderColor = Color.FromArgb(216, 216, 217),
                                    NormalBackColor = Color.FromArgb(246, 247, 247),
                                    HoverBackColor = Color.FromArgb(231, 231, 232),
                                    DownBackColor = Color.FromArgb(216, 216, 217),
                                    NormalForeColor = Color.FromArgb(102, 102, 102),
                                    CornerRadiusDropDown = new ArcRadiusF(4.5f),
                                    NormalBackColorDropDown = Color.FromArgb(246, 247, 247),
                                    HoverBackColorDropDown = Color.FromArgb(231, 231, 232),
                                    DownBackColorDropDown = Color.FromArgb(216, 216, 217),
                                    NormalForeColorDropDown = Color.FromArgb(102, 102, 102),
                                    ArrowImage = Zenvitor.VideoConverter.Resources.Images.arrow_single,
                                    ItemHeight = 20,
                                };
                            pnl_audio.Controls.Add(cmb_sample_rate_options, 2, 1);
                            cmb_sample_rate_options.Items.Add(Lang.Get("original"));
                            cmb_sample_rate_options.Items.AddRange(DefaultAudioSampleRate.Cast<object>());

                            var txt_bitrate = new WControl.WImageLabel
                                {
                                    Dock = DockStyle.Fill,
                                    Font = GlobalFonts.Font11,
                                    ForeColor = Color.FromArgb(102, 102, 102),
                                    Text = Lang.Get("bitrate"),
                                    TextAlign = ContentAlignment.MiddleLeft,
                                };
                            pnl_audio.Controls.Add(txt_bitrate, 2, 2);
                            // Inside this block, this local hides the field of the same name, so
                            // the audio codec handler below clears and refills this audio box.
                            // Load and FormClosed reach the same box through
                            // cmb_audio_bitrate_options.
                            var cmb_bitrate_options = new WControl.WUCComboBox<object>
                                {
                                    Bounds = new Rectangle(256, 108, 222, 28),
                                    CornerRadius = new ArcRadiusF(4.5f),
                                    NormalBorderColor = Color.FromArgb(216, 216, 217),
                                    NormalBackColor = Color.FromArgb(246, 247, 247),
                                    HoverBackColor = Color.FromArgb(231, 231, 232),
                                    DownBackColor = Color.FromArgb(216, 216, 217),
                                    NormalForeColor = Color.FromArgb(102, 102, 102),
                                    CornerRadiusDropDown = new ArcRadiusF(4.5f),
                                    NormalBackColorDropDown = Color.FromArgb(246, 247, 247),
                                    HoverBackColorDropDown = Color.FromArgb(231, 231, 232),
                                    DownBackColorDropDown = Color.FromArgb(216, 216, 217),
                                    NormalForeColorDropDown = Color.FromArgb(102, 102, 102),
                                    ArrowImage = Zenvitor.VideoConverter.Resources.Images.arrow_single,
                                    ItemHeight = 20,
                                };
                            pnl_audio.Controls.Add(cmb_bitrate_options, 2, 3);
                            cmb_audio_bitrate_options = cmb_bitrate_options;
                            cmb_bitrate_options.Items.Add(Lang.Get("original"));
                            cmb_bitrate_options.Items.AddRange(DefaultAudioBitRate.Cast<object>());

                            // Rebuilds the channel, sample rate and bitrate lists for the new
                            // audio codec, using the same precedence as video: a non-empty field
                            // on the preset's matching Audios entry beats the profile's, and the
                            // Original, Default and Auto tokens are dropped. Channels are sorted
                            // as text ignoring case and wrapped in DisplayString. Sample rates are
                            // sorted numerically and stay plain strings. Bit rates are sorted
                            // numerically and wrapped, while the fallback bit rates stay plain
                            // strings.
                            cmb_encoder_audio_options.SelectedItemChanged += (sender, args) =>
                                {
                                    cmb_channels_options.Items.Clear();
                                    cmb_sample_rate_options.Items.Clear();
                                    cmb_bitrate_options.Items.Clear();
                                    var profileAudio = curProfileInFile.Audios == null ? null : curProfileInFile.Audios.FirstOrDefault(audio => !string.IsNullOrEmpty(audio.Codec) && audio.Codec.Equals(args.NewValue));
                                    var modifyAudio = curPresetInFile.Audios == null ? null : curPresetInFile.Audios.FirstOrDefault(video => !string.IsNullOrEmpty(video.Codec) && video.Codec.Equals(args.NewValue));
                                    if (profileAudio != null)
                                        {
                                            var channels = ((modifyAudio != null && !string.IsNullOrEmpty(modifyAudio.Channels)
                                                    ? modifyAudio.Channels
                                                    : (!string.IsNullOrEmpty(profileAudio.Channels)
                                                        ? profileAudio.Channels
                                                        : string.Empty))).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                                                .Where(s => !"Original".Equals(s, StringComparison.OrdinalIgnoreCase) &&
                                                            !"Default".Equals(s, StringComparison.OrdinalIgnoreCase) &&
                                                            !"Auto".Equals(s, StringComparison.OrdinalIgnoreCase))
                                                .OrderBy(s => s, StringComparer.OrdinalIgnoreCase)
                                                .Select(s => new DisplayString(s)).ToArray();
                                            if (channels.Any())
                                                {
                                                    cmb_channels_options.Items.AddRange(channels.Cast<object>());
                                                }
                                            else
                                                {
                                                    cmb_channels_options.Items.Add(Lang.Get("original"));
                                                    cmb_channels_options.Items.AddRange(DefaultAudioChannel.Cast<object>());
                                                }

                                            var sampleRates = ((modifyAudio != null && !string.IsNullOrEmpty(modifyAudio.SampleRate)
                                                    ? modifyAudio.SampleRate
                                                    : (!string.IsNullOrEmpty(profileAudio.SampleRate)
                                                        ? profileAudio.SampleRate
                                                        : string.Empty))).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                                                .Where(s => !"Original".Equals(s, StringComparison.OrdinalIgnoreCase) &&
                                                            !"Default".Equals(s, StringComparison.OrdinalIgnoreCase) &&
                                                            !"Auto".Equals(s, StringComparison.OrdinalIgnoreCase))
                                                .OrderByDescending(s => s, new StringToDicimalComparer()).ToArray();
                                            if (sampleRates.Any())
                                                {
                                                    cmb_sample_rate_options.Items.AddRange(sampleRates.Cast<object>());
                                                }
                                            else
                                                {
                                                    cmb_sample_rate_options.Items.Add(Lang.Get("original"));  
                                                    cmb_sample_rate_options.Items.AddRange(DefaultAudioSampleRate.Cast<object>());
                                                }

                                            var bitRates = ((modifyAudio != null && !string.IsNullOrEmpty(modifyAudio.BitRate)
                                                    ? modifyAudio.BitRate
                                                    : (!string.IsNullOrEmpty(profileAudio.BitRate)
                                                        ? profileAudio.BitRate
                                                        : string.Empty))).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                                                .Where(s => !"Original".Equals(s, StringComparison.OrdinalIgnoreCase) &&
                                                            !"Default".Equals(s, StringComparison.OrdinalIgnoreCase) &&
                                                            !"Auto".Equals(s, StringComparison.OrdinalIgnoreCase))
                                                .OrderByDescending(s => s, new StringToDicimalComparer()).Select(s => new DisplayString(s)).ToArray();
                                            if (bitRates.Any())
                                                {
                                                    cmb_bitrate_options.Items.AddRange(bitRates.Cast<object>());
                                                }
                                            else
                                                {
                                                    cmb_bitrate_options.Items.Add(Lang.Get("original"));
                                                    cmb_bitrate_options.Items.AddRange(DefaultAudioBitRate.Cast<object>());
                                                }
                                        }
                                    else
                                        {
                                            cmb_channels_options.Items.Add(Lang.Get("original"));
                                            cmb_channels_options.Items.AddRange(DefaultAudioChannel.Cast<object>());
                                            cmb_sample_rate_options.Items.Add(Lang.Get("original"));
                                            cmb_sample_rate_options.Items.AddRange(DefaultAudioSampleRate.Cast<object>());
                                            cmb_bitrate_options.Items.Add(Lang.Get("original"));
                                            cmb_bitrate_options.Items.AddRange(DefaultAudioBitRate.Cast<object>());
                                        }
                                    //channels
                                    if (!cmb_channels_options.Items.OfType<DisplayString>().Select(ds => ds.ToString()).Contains(cmb_channels_options.Text))
                                        {
                                            cmb_channels_options.SelectedIndex = 0;
                                        }
                                    //sample rate
                                    if (!cmb_sample_rate_options.Items.Contains(cmb_sample_rate_options.Text))
                                        {
                                            cmb_sample_rate_options.SelectedIndex = 0;
                                        }
                                    //bit rate to 0
                                    if (!cmb_bitrate_options.Items.Contains(cmb_bitrate_options.Text))
                                        {
                                            cmb_bitrate_options.SelectedIndex = 0;
                                        }
                                };
                        }

                        #endregion
                    }

                    // Applies the preset's current settings when the form loads. The codec is
                    // selected first because its handler rebuilds the dependent lists; frame size,
                    // rate and bitrate are then selected within those rebuilt lists. The quality
                    // button is checked last, so a high or standard choice disables the video
                    // bitrate box after its value has been set.
                    Load += (sender, args) =>
                        {
                            #region 初始化

                            string videoCodec = CurProfile.Presets[0].Video == null ? null : CurProfile.Presets[0].Video.Codec;
                            if (!string.IsNullOrEmpty(videoCodec))
                                {
                                    cmb_encoder_video_options.SelectedItem = videoCodec;
                                    // Frame size text is built as "Width x Height" to match the
                                    // list entries, so 1280 and 720 give "1280 x 720". When both
                                    // are empty, the trimmed result is just "x", which is skipped,
                                    // as is any video flagged IsUseOriginal; the list then keeps
                                    // the selection the codec handler chose.
                                    string videoValue = CurProfile.Presets[0].Video == null || CurProfile.Presets[0].Video.IsUseOriginal ? null : String.Format("{0} x {1}", CurProfile.Presets[0].Video.Width, CurProfile.Presets[0].Video.Height).Trim();
                                    if (!string.IsNullOrEmpty(videoValue) && !"x".Equals(videoValue, StringComparison.OrdinalIgnoreCase))
                                        {
                                            cmb_frame_size_options.SelectedItem = videoValue;
                                        }
                                    videoValue = CurProfile.Presets[0].Video == null ? null : CurProfile.Presets[0].Video.FrameRate;
                                    if (!string.IsNullOrEmpty(videoValue))
                                        {
                                            cmb_frame_rate_options.SelectedItem = videoValue;
                                        }
                                    videoValue = CurProfile.Presets[0].Video == null ? null : CurProfile.Presets[0].Video.BitRate;
                                    if (!string.IsNullOrEmpty(videoValue))
                                        {
                                            // This is the video bitrate box, set before the
                                            // quality button is checked.
                                            cmb_bitrate_options.SelectedItem = videoValue;
                                        }
                                }

                            string audioCodec = CurProfile.Presets[0].Audio == null ? null : CurProfile.Presets[0].Audio.Codec;
                            if (!string.IsNullOrEmpty(audioCodec))
                                {
                                    cmb_encoder_audio_options.SelectedItem = audioCodec;
                                    string audioValue = CurProfile.Presets[0].Audio == null ? null : CurProfile.Presets[0].Audio.Channels;
                                    if (!string.IsNullOrEmpty(audioValue))
                                        {
                                            // Channels and audio bitrate are assigned as new
                                            // DisplayString values, matching the wrapped entries
                                            // those lists can hold. Sample rate is assigned as a
                                            // plain string.
                                            cmb_channels_options.SelectedItem = new DisplayString(audioValue);
                                        }
                                    audioValue = CurProfile.Presets[0].Audio == null ? null : CurProfile.Presets[0].Audio.SampleRate;
                                    if (!string.IsNullOrEmpty(audioValue))
                                        {
                                            cmb_sample_rate_options.SelectedItem = audioValue;
                                        }
                                    audioValue = CurProfile.Presets[0].Audio == null ? null : CurProfile.Presets[0].Audio.BitRate;
                                    if (!string.IsNullOrEmpty(audioValue))
                                        {
                                            cmb_audio_bitrate_options.SelectedItem = new DisplayString(audioValue);
                                        }
                                }


                            // Quality buttons are set only when the preset has a video codec.
                            // Otherwise none is checked here, and FormClosed reports Quality as 1.
                            if (!string.IsNullOrEmpty(videoCodec))
                                {
                                    switch (Quality)
                                    {
                                        // The default case is custom: any Quality other than 0 or
                                        // 1, including the -1 that FormClosed produces for custom.
                                        default:
                                            {
                                                rb_quality_low.Checked = true;
                                            }
                                            break;
                                        case 0:
                                            {
                                                rb_quality_middle.Checked = true;
                                            }
                                            break;
                                        case 1:
                                            {
                                                rb_quality_high.Checked = true;
                                            }
                                            break;
                                    }
                                }

                            #endregion
                        };
                    // Builds the result on every close. A box showing "original" keeps the
                    // preset's existing value, and any other box is written as its selected text.
                    // The cloned preset gets a fresh Guid and the Key "custom", and CurProfile is
                    // replaced by a cloned profile holding only that preset.
                    this.FormClosed += (sender, args) =>
                        {
                            #region 写入

                            // Splits the frame size selection into integers, with unreadable parts
                            // becoming 0, so "1280 x 720" yields [1280, 720]. When "original" is
                            // selected the array goes unused, because Width and Height keep the
                            // preset's values. A selection other than "original" must split into
                            // at least two parts so that Width and Height can be indexed.
                            var resolution = Convert.ToString(cmb_frame_size_options.SelectedItem).Split("x ".ToCharArray(),
                                StringSplitOptions.RemoveEmptyEntries).Select(s =>
                                {
                                    int value;
                                    return
                                        int.TryParse(s, out value)
                                            ? value
                                            : 0;
                                }).ToArray();

                            // Only Guid, Key, Video and Audio are assigned on the preset returned
                            // by DeepClone; its other fields stay as DeepClone returned them.
                            var newPreset = CurProfile.Presets[0].DeepClone();
                            newPreset.Guid = Guid.NewGuid();
                            newPreset.Key = "custom";
                            // Video is rebuilt only when the preset already had one; a null Video
                            // stays null whatever the boxes show. Width and Height come from the
                            // parsed resolution, and the other fields from the boxes' selected
                            // text.
                            newPreset.Video = CurProfile.Presets[0].Video == null
                                ? null
                                : new ProfileVideo
                                {
                                    Codec =
                                        Lang.Get("original").Equals(cmb_encoder_video_options.SelectedItem) ? CurProfile.Presets[0].Video.Codec : Convert.ToString(cmb_encoder_video_options.SelectedItem),
                                    FrameRate =
                                        Lang.Get("original").Equals(cmb_frame_rate_options.SelectedItem) ? CurProfile.Presets[0].Video.FrameRate : Convert.ToString(cmb_frame_rate_options.SelectedItem),
                                    BitRate =
                                        Lang.Get("original").Equals(cmb_bitrate_options.SelectedItem) ? CurProfile.Presets[0].Video.BitRate : Convert.ToString(cmb_bitrate_options.SelectedItem),
                                    Width = Lang.Get("original").Equals(cmb_frame_size_options.SelectedItem) ? CurProfile.Presets[0].Video.Width : resolution[0],
                                    Height = Lang.Get("original").Equals(cmb_frame_size_options.SelectedItem) ? CurProfile.Presets[0].Video.Height : resolution[1],
                                };
                            // The channel and audio bitrate selections may be DisplayString
                            // entries. So the "original" test compares their string form, and a
                            // wrapped value is stored as its Data, while plain string entries are
                            // written unchanged.
                            newPreset.Audio = CurProfile.Presets[0].Audio == null
                                ? null
                                : new ProfileAudio
                                {
                                    Codec =
                                        Lang.Get("original").Equals(cmb_encoder_audio_options.SelectedItem) ? CurProfile.Presets[0].Audio.Codec : Convert.ToString(cmb_encoder_audio_options.SelectedItem),
                                    Channels =
                                       Lang.Get("original").Equals(Convert.ToString(cmb_channels_options.SelectedItem)) ? CurProfile.Presets[0].Audio.Channels : Convert.ToString(cmb_channels_options.SelectedItem is DisplayString ? ((DisplayString)cmb_channels_options.SelectedItem).Data : cmb_channels_options.SelectedItem),
                                    SampleRate =
                                        Lang.Get("original").Equals(cmb_sample_rate_options.SelectedItem) ? CurProfile.Presets[0].Audio.SampleRate : Convert.ToString(cmb_sample_rate_options.SelectedItem),
                                    BitRate =
                                        Lang.Get("original").Equals(Convert.ToString(cmb_audio_bitrate_options.SelectedItem)) ? CurProfile.Presets[0].Audio.BitRate : Convert.ToString(cmb_audio_bitrate_options.SelectedItem is DisplayString ? ((DisplayString)cmb_audio_bitrate_options.SelectedItem).Data : cmb_audio_bitrate_options.SelectedItem),
                                };

                            // CurProfile now refers to the object returned by DeepClone, with
                            // Presets set to an array holding only the edited preset.
                            var newProfile = CurProfile.DeepClone();
                            newProfile.Presets = new ProfilePreset[] { newPreset };
                            CurProfile = newProfile;

                            // Checked in order: custom first, then standard. High, and the case
                            // where no button is checked, both give 1.
                            Quality = rb_quality_low.Checked ? -1 : rb_quality_middle.Checked ? 0 : 1;

                            #endregion
                        };
                }
                // Layout for the whole tree runs once here, and the base OnCreateControl is called
                // only after all the child controls exist.
                this.ResumeLayout();
                base.OnCreateControl();
            }
    }
}
