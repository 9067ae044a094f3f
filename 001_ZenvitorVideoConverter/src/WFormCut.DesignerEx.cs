/*
 * Builds the edit window's entire control tree in code when the form's control is first created.
 * It lays out a title bar with window buttons, a video player with a position track bar and
 * playback buttons, a five-tab editing column for trim, adjust, effect, watermark and subtitle,
 * and an OK/Cancel bar. Almost every input writes straight into one of the ConversionTask's edit
 * controllers, which hold the editing state. Data bindings keep window state, play state, mute and
 * tab selection in step with form properties. The handlers dereference ConversionTask and its
 * controllers with no null check, so the task must be assigned before any of them can fire.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.Media.FFMpeg.Resources;
using Zenvitor.VideoConverter.Controls.Component.gTrackBar;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.WControl;

namespace Zenvitor.VideoConverter
{
    partial class FormEdit
    {
        protected override void OnCreateControl()
        {
            var form = this;
            // Layout is suspended while several hundred controls are created and added, so the
            // table panels do not recompute their cells after every addition. The single
            // ResumeLayout call at the end of the method runs one layout pass over the finished
            // tree.
            this.SuspendLayout();

            PointF dpi, scale;
            // RefreshDpi fills two PointF values for this form. The scale value is passed further
            // down to size the track bar slider lines, the volume popup's track bar and every
            // numeric up-down control, so those parts grow with the display scaling.
            DpiEx.RefreshDpi(this, out dpi, out scale);

            //主界面
            var panelMain = new WImageTableLayoutPanel()
            {
                //主界面暂时用不到图片背景

                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 6
            };
            // Column 0 takes all the width left over and holds the player side; column 1 is a
            // fixed 350-pixel editing column. For a window 1200 pixels wide, the player column
            // gets 850 pixels.
            panelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 350));
            // The six rows hold, in order, the 30-pixel title bar, the 80-pixel edit-tab buttons,
            // a stretching middle row, the 64-pixel play control strip, the 39-pixel playback
            // buttons and the 42-pixel OK/Cancel bar. Rows 1 and 2 of column 0 are shared by the
            // player, which spans both.
            panelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            panelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 80));
            panelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            panelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 64));
            panelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 39));
            panelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 42));
            // The same pair of mouse handlers is attached here and to nearly every passive panel,
            // label and table created below. A press or drag on any bare area of the window
            // therefore reaches one shared handler pair, whatever child happens to sit under the
            // pointer.
            panelMain.MouseDown += OnMouseDownHandler;
            panelMain.MouseMove += OnMouseMoveHandler;
            form.Controls.Add(panelMain);

            //右上角背景
            panelUp = new WImagePanel()
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(0x48, 0x54, 0x64),
                BorderColor = Color.FromArgb(0x55, 0x63, 0x76),
                BorderSides = AnchorStyles.Bottom,
            };
            panelUp.MouseDown += OnMouseDownHandler;
            panelUp.MouseMove += OnMouseMoveHandler;
            // The title bar draws its own icon and caption on every paint, rather than hosting a
            // label, so the caption can be clipped with an ellipsis before it reaches the window
            // buttons.
            panelUp.Paint += (sender, args) =>
            {
                var g = args.Graphics;
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                float absoluteDx, absoluteDy;
                // The ScaleTransform extension applies the control's scaling to the Graphics and
                // reports the factors it used. All coordinates drawn below, such as the 7,7 icon
                // box and the 30,8 text origin, are therefore in unscaled units.
                g.ScaleTransform(sender as Control, out absoluteDx, out absoluteDy);

                // Icon.ToBitmap returns a new bitmap on each call, so the using block disposes the
                // copy after every paint.
                using (var icon = Icon.ToBitmap())
                    g.DrawImage(icon, new Rectangle(7, 7, 18, 18));

                // The text box width is the client width in unscaled units minus 116, which leaves
                // room for the window buttons on the right. With a client width of 1000 pixels and
                // a factor of 1.25, the caption gets 1000 / 1.25 - 116 = 684 units.
                using (var brush = new SolidBrush(Color.FromArgb(0xD8, 0xF2, 0xFE)))
                    g.DrawString(Text, GlobalFonts.Font12BoldFixed, brush,
                        new RectangleF(30, 8,
                            ((Control)sender).ClientSize.Width / absoluteDx - 116,
                            ((Control)sender).ClientSize.Height / absoluteDy),
                        new StringFormat(StringFormat.GenericTypographic)
                        {
                            FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap,
                            Trimming = StringTrimming.EllipsisPath
                        }
                    );

                // The transform is reset so that anything else painted with this Graphics
                // afterwards is not scaled a second time.
                g.ResetTransform();
            };
            panelMain.Controls.Add(panelUp, 0, 0);
            // The title bar spans both columns, covering the player side and the editing column.
            panelMain.SetColumnSpan(panelUp, 2);

            // The refresh timer is enabled at once and fires every 300 ms. With panelUp as its
            // SynchronizingObject, Elapsed is marshalled onto the UI thread through panelUp, so
            // OnTimerRefreshElapsed may touch controls directly.
            _timerRefresh = new System.Timers.Timer()
            {
                Interval = 300,
                Enabled = true,
                SynchronizingObject = panelUp
            };
            _timerRefresh.Elapsed += OnTimerRefreshElapsed;

            //最小化按钮
            var btMin = new WImageButton()
            {
                Bounds = new Rectangle(panelUp.ClientRectangle.Right - 86, panelUp.ClientRectangle.Top + 2, 28, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                NormalImage = Resources.Images.min_normal,
                DownImage = Resources.Images.min_down,
                HoverImage = Resources.Images.min_hover,
                Visible = false
            };
            ToolTip.SetToolTip(btMin, Lang.Get("main_tip_min"));
            btMin.Click += (sender, args) => WindowState = FormWindowState.Minimized;

            //最大化按钮
            var btMax = new WImageCheckBox()
            {
                Appearance = Appearance.Button,
                Bounds = new Rectangle(panelUp.ClientRectangle.Right - 58, panelUp.ClientRectangle.Top + 2, 28, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                NormalImage = Resources.Images.max_normal,
                DownImage = Resources.Images.max_down,
                HoverImage = Resources.Images.max_hover,
                NormalImageChecked = Resources.Images.restore_normal,
                DownImageChecked = Resources.Images.restore_down,
                HoverImageChecked = Resources.Images.restore_hover
            };
            ToolTip.SetToolTip(btMax, Lang.Get("main_tip_max"));
            // The tooltip follows the check state: checked, which means maximized, shows the
            // restore text; unchecked shows the maximize text.
            btMax.CheckedChanged += (sender, args) =>
                ToolTip.SetToolTip((CheckBox)sender, ((CheckBox)sender).Checked
                    ? Lang.Get("main_tip_restore")
                    : Lang.Get("main_tip_max"));
            // The maximize check box is bound two-way to the form's WindowState and is updated on
            // every property change. Clicking it resizes the form, and resizing the form by other
            // means updates the check box.
            var bindingMax = btMax.AddDataBinding(control => control.Checked,
                form, control => control.WindowState, false, DataSourceUpdateMode.OnPropertyChanged);
            bindingMax.Format += (sender, args) =>
            {
                // A Minimized state passes through Format unchanged and is not turned into a bool.
                // Maximized becomes true and Normal becomes false.
                if ((FormWindowState)args.Value != FormWindowState.Minimized)
                    args.Value = ((FormWindowState)args.Value == FormWindowState.Maximized);
            };
            // Parse turns the check box state back into a window state: checked gives Maximized,
            // unchecked gives Normal. This binding therefore never writes Minimized.
            bindingMax.Parse += (sender, args) => args.Value = Convert.ToBoolean(args.Value) ? FormWindowState.Maximized : FormWindowState.Normal;

            // 关闭按钮
            var btClose = new WImageButton()
            {
                Bounds = new Rectangle(panelUp.Right - 30, panelUp.Top + 2, 28, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                NormalImage = Resources.Images.close_normal,
                DownImage = Resources.Images.close_down,
                HoverImage = Resources.Images.close_hover
            };
            // Closing through base.Close raises the FormClosing handler at the end of this method.
            // DialogResult is not OK at that point, so the save-changes prompt is shown.
            btClose.Click += (sender, args) => base.Close();
            // Making the close button the CancelButton routes the Escape key to its Click, so
            // Escape also goes through the save prompt.
            CancelButton = btClose;
            panelUp.Controls.AddRange(new Control[] { btMin, btMax, btClose });

            // BORDER is the padding applied to both OK and Cancel buttons.
            const int BORDER = 2;
            var panelDown = new WImagePanel()
            {
                Dock = DockStyle.Fill,
                BorderColor = Color.FromArgb(0x35, 0x3E, 0x49),
                BorderSides = AnchorStyles.Top,
            };
            // The OK/Cancel bar takes row 5 and spans both columns.
            panelMain.Controls.Add(panelDown, 0, 5);
            panelMain.SetColumnSpan(panelDown, 2);
            panelDown.MouseDown += OnMouseDownHandler;
            panelDown.MouseMove += OnMouseMoveHandler;

            // OK starts at Right-218 and Cancel at Right-112, and each is 100 pixels wide. That
            // leaves a 6-pixel gap between them (218 - 112 - 100) and 12 pixels to the right edge
            // of Cancel. Right anchoring preserves both gaps when the bar widens.
            var btnOk = new WImageButtonRoundCorner()
            {
                Bounds = new Rectangle(panelDown.Right - 218 /*带边框*/, 5, 100, 32),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                Padding = new Padding(BORDER),
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(0x4e, 0x5a, 0x6c),
                HoverBackColor = Color.FromArgb(0x1c, 0xa3, 0xe9),
                DownBackColor = Color.FromArgb(0x17, 0x86, 0xbf),
                NormalForeColor = Color.FromArgb(0xcd, 0xcf, 0xd2),
                HoverForeColor = Color.FromArgb(0xff, 0xff, 0xff),
                DownForeColor = Color.FromArgb(0xd1, 0xe7, 0xf2),
                Text = Lang.Get("ok"),
                TextAlign = ContentAlignment.MiddleCenter,
                DialogResult = DialogResult.OK
            };

            var btnCancel = new WImageButtonRoundCorner()
            {
                Bounds = new Rectangle(panelDown.Right - 112 /*带边框*/, 5, 100, 32),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                Padding = new Padding(BORDER),
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(0x59, 0x5e, 0x64),
                HoverBackColor = Color.FromArgb(0x1c, 0xa3, 0xe9),
                DownBackColor = Color.FromArgb(0x17, 0x86, 0xbf),
                NormalForeColor = Color.FromArgb(0xcd, 0xcf, 0xd2),
                HoverForeColor = Color.FromArgb(0xff, 0xff, 0xff),
                DownForeColor = Color.FromArgb(0xd1, 0xe7, 0xf2),
                Text = Lang.Get("cancel"),
                TextAlign = ContentAlignment.MiddleCenter,
                DialogResult = DialogResult.Cancel
            };
            panelDown.Controls.AddRange(new Control[] { btnOk, btnCancel });

            //播放器
            _player = new WImagePictureBoxFFMpeg
            {
                Dock = DockStyle.Fill,
                BackColor = Color.Black,
                Image = Resources.Images.player_pic,
                SizeMode = PictureBoxSizeMode.CenterImage,
            };
            _player.MouseDown += OnMouseDownHandler;
            _player.MouseMove += OnMouseMoveHandler;
            // The player's Image is bound one-way to the form's Play property.
            // DataSourceUpdateMode.Never keeps the picture box from writing an image back into
            // Play.
            _player.AddDataBinding(control => control.Image,
                    this,
                    control => control.Play,
                    true,
                    DataSourceUpdateMode.Never)
                .Format += (sender, args) => args.Value = Convert.ToBoolean(args.Value) ? (ConversionTask?.EditController?.PlayAsAudio ?? false) ? Resources.Images.music_pic : null : Resources.Images.player_pic;
            // SizeMode is bound to the player's own Size. Every resize of the player recomputes
            // whether the current image must be zoomed.
            _player.AddDataBinding(control => control.SizeMode,
                    _player,
                    control => control.Size,
                    false,
                    DataSourceUpdateMode.Never)
                .Format += (sender, args) =>
                {
                    var controlSize = (Size)args.Value;
                    var image = this._player.Image;
                    // Zoom is chosen only when there is an image and it is wider or taller than
                    // the control; otherwise the image is centred at its natural size. For
                    // example, a 640x360 control showing an 800x450 image gets Zoom, while a
                    // 1280x720 control showing the same image gets CenterImage.
                    args.Value = image != null && (controlSize.Width < this._player.Image.Width || controlSize.Height < this._player.Image.Height) ? PictureBoxSizeMode.Zoom : PictureBoxSizeMode.CenterImage;
                };
            panelMain.Controls.Add(_player, 0, 1);
            // The player occupies column 0 of rows 1 and 2, beside the edit-tab buttons and the
            // top of the editing column.
            panelMain.SetRowSpan(_player, 2);

            //播放器组件
            var formWatermarksMask = new WFormWatermarksMask(_player);
            formWatermarksMask.Visible = false;
            formWatermarksMask.Enabled = false;
            _player.Tag = formWatermarksMask;

            //底部滑块
            var panelPlayControl = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(8, 0, 8, 0),
                ColumnCount = 2,
                RowCount = 2,
                BackColor = Color.FromArgb(0x22, 0x27, 0x2E),
                BorderColor = Color.FromArgb(0x27, 0x2E, 0x36),
                BorderSides = AnchorStyles.Top | AnchorStyles.Bottom,
            };
            panelPlayControl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelPlayControl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 32));
            panelPlayControl.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            panelPlayControl.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));
            panelPlayControl.MouseDown += OnMouseDownHandler;
            panelPlayControl.MouseMove += OnMouseMoveHandler;
            panelMain.Controls.Add(panelPlayControl, 0, 3);

            //播放条
            _trackBarPlay = new WImageTrackBar()
            {
                Dock = DockStyle.Fill,
                JumpToMouse = true,
                ChangeSmall = (int)(1000),
                ChangeLarge = 10000,
                ChangeLargeLarge = 60000,
                FloatValue = false,
                SliderWidthHigh = 3 * scale.Y,
                SliderWidthLow = 3 * scale.Y,
                SliderCapStart = System.Drawing.Drawing2D.LineCap.Round,
                SliderCapEnd = System.Drawing.Drawing2D.LineCap.Round,
                SliderColorHigh = new ColorLinearGradient(Color.FromArgb(0x36, 0x3a, 0x42)),
                SliderColorLow = new ColorLinearGradient(Color.FromArgb(0x1c, 0xc9, 0xc6), Color.FromArgb(0x38, 0x71, 0x8a)),
                ThumbImage = Resources.Images.control_video_bar,
                ClipRangeImageLow = Resources.Images.edit_play_select_left,
                ClipRangeImageHigh = Resources.Images.edit_play_select_right
            };
            // Every relevant property change on the track bar is pushed into the trim controller.
            // The track bar holds the live values and the controller mirrors them.
            _trackBarPlay.PropertyChanged += (sender, args) =>
            {
                var control = (WImageTrackBar)sender;
                switch (args.PropertyName)
                {
                    // Moving the thumb writes the new position straight into the controller's
                    // PlayPosition.
                    case "Value":
                        this.ConversionTask.EditTrimController.PlayPosition = control.Value;
                        break;
                    case "MinValue":
                        this.ConversionTask.EditTrimController.MinPlayPosition = control.MinValue;
                        break;
                    case "MaxValue":
                        this.ConversionTask.EditTrimController.MaxPlayPosition = control.MaxValue;
                        break;
                    // Selecting a different clip range on the bar makes that range the
                    // controller's current one.
                    case "SelectedClipRange":
                        this.ConversionTask.EditTrimController.CurrentClipRange = control.SelectedClipRange;
                        break;
                    // A change to any clip-range bound does not copy a value. It only makes the
                    // controller raise a CurrentClipRange change, so anything listening to the
                    // controller re-reads the range that was just edited on the bar.
                    case "ClipRangeLow":
                    case "ClipRangeHigh":
                    case "MinClipRangeLow":
                    case "MaxClipRangeLow":
                    case "MinClipRangeHigh":
                    case "MaxClipRangeHigh":
                        this.ConversionTask.EditTrimController.OnPropertyChanged("CurrentClipRange");
                        break;
                }
            };
            panelPlayControl.Controls.Add(_trackBarPlay, 0, 0);

            //静音按钮
            btMute = new WImageCheckBox()
            {
                Appearance = Appearance.Button,
                Dock = DockStyle.Fill,
                NormalImage = Resources.Images.volume_normal,
                DownImage = Resources.Images.volume_down,
                HoverImage = Resources.Images.volume_hover,
                NormalImageChecked = Resources.Images.volume_disable,
            };
            // Checked is bound two-way to the form's Mute property, so clicking the button sets
            // Mute and a Mute change updates the button.
            btMute.AddDataBinding(control => control.Checked, this, control => control.Mute, false, DataSourceUpdateMode.OnPropertyChanged);
            // The button's Text is derived from its own Checked state through MuteChanged.
            // Never-update mode keeps a text change from feeding back into Checked.
            btMute.AddDataBinding(control => control.Text, btMute, control => control.Checked, true, DataSourceUpdateMode.Never)
                .Format += MuteChanged;
            panelPlayControl.Controls.Add(btMute, 1, 0);

            //选中时间
            var labelSelectedRangeCopy = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.TopCenter,
                ForeColor = Color.FromArgb(205, 207, 210)
            };
            labelSelectedRangeCopy.MouseDown += OnMouseDownHandler;
            labelSelectedRangeCopy.MouseMove += OnMouseMoveHandler;
            labelSelectedRangeCopy.AddDataBinding(control => control.Text,
                this, control => control.Duration, true, DataSourceUpdateMode.Never);
            panelPlayControl.Controls.Add(labelSelectedRangeCopy, 0, 1);
            panelPlayControl.SetColumnSpan(labelSelectedRangeCopy, 2);

            //静音滑块
            _trackBarVolume = new WImageTrackBar()
            {
                Orientation = Orientation.Vertical,
                JumpToMouse = true,
                MaxValue = 100,
                Value = 100,
                FloatValue = false,
                SliderWidthHigh = 3 * scale.Y,
                SliderWidthLow = 3 * scale.Y,
                SliderCapStart = System.Drawing.Drawing2D.LineCap.Round,
                SliderCapEnd = System.Drawing.Drawing2D.LineCap.Round,
                SliderColorHigh = new ColorLinearGradient(Color.FromArgb(31, 36, 44)),
                SliderColorLow = new ColorLinearGradient(Color.FromArgb(28, 163, 233)),
                ThumbImage = Resources.Images.control_video_bar,
                Size = Size.Round(new SizeF(20f * scale.X, 80f * scale.Y))
            };
            _trackBarVolume.MouseWheel += (sender, args) =>
            {
                // The wheel delta is 120 per notch, so steps = delta × scroll lines / 120, and the
                // value moves by that many small changes. One notch up with three scroll lines
                // gives 3 steps; one notch down gives -3. Integer division means a delta of 40
                // with three lines gives exactly 1 step.
                var steps = args.Delta * SystemInformation.MouseWheelScrollLines / 120;
                var trackBar = (WImageTrackBar)sender;
                trackBar.Value = trackBar.Value + ((WImageTrackBar)sender).ChangeSmall * steps;
            };

            // The popup wraps the volume track bar and fades in and out. Its Closing event goes to
            // OnDropDownVolumeClosing.
            dropDownVolume = new WPopup(_trackBarVolume)
            {
                BackColor = Color.FromArgb(48, 56, 66),
                ShowingAnimation = PopupAnimations.Blend,
                HidingAnimation = PopupAnimations.Blend
            };
            dropDownVolume.Closing += OnDropDownVolumeClosing;
            // Click and pointer entry on the mute button go to named handlers. The wheel on the
            // mute button changes the popup's track bar directly, using the same step formula, so
            // volume can change while the popup is closed.
            btMute.Click += OnMuteClick;
            btMute.MouseEnter += OnMuteMouseEnter;
            btMute.MouseWheel += (sender, args) =>
            {
                var steps = args.Delta * SystemInformation.MouseWheelScrollLines / 120;
                _trackBarVolume.Value = _trackBarVolume.Value + _trackBarVolume.ChangeSmall * steps;
            };

            //播放按钮
            var panelPlayButtons = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                ColumnCount = 7,
                BackColor = Color.FromArgb(34, 39, 46)
            };
            panelPlayButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelPlayButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40));
            panelPlayButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40));
            panelPlayButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40));
            panelPlayButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40));
            panelPlayButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40));
            panelPlayButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelPlayButtons.MouseDown += OnMouseDownHandler;
            panelPlayButtons.MouseMove += OnMouseMoveHandler;
            panelMain.Controls.Add(panelPlayButtons, 0, 4);

            // The previous-file and next-file buttons are hidden but still sit in columns 1 and 5,
            // so those 40-pixel columns stay reserved and the visible buttons remain centred.
            var btPreFile = new WImageButton()
            {
                Dock = DockStyle.Fill,
                NormalImage = Resources.Images.edit_play_pre_file,
                DownImage = Resources.Images.edit_play_pre_file_down,
                HoverImage = Resources.Images.edit_play_pre_file_hover,
                DisableImage = Resources.Images.edit_play_pre_file_disable,
                Visible = false
            };

            btPreVideo = new WImageButton()
            {
                Dock = DockStyle.Fill,
                NormalImage = Resources.Images.edit_play_pre_video,
                DownImage = Resources.Images.edit_play_pre_video_down,
                HoverImage = Resources.Images.edit_play_pre_video_hover
            };
            ToolTip.SetToolTip(btPreVideo, Lang.Get("fast_backward"));
            // The fast-backward repeat timer ticks every 200 ms on the form's UI thread. Enabled
            // is never set here, so it starts stopped. It is wired only to the button's mouse-down
            // and mouse-up handlers and to its own Elapsed handler.
            timerPreVideo = new System.Timers.Timer()
            {
                Interval = 200,
                SynchronizingObject = this
            };
            timerPreVideo.Elapsed += OnTimerPreVideoElapsed;
            btPreVideo.MouseDown += OnPreVideoMouseDown;
            btPreVideo.MouseUp += OnPreVideoMouseUp;

            // With AutoCheck false, a click does not toggle the box on its own; the Click handler
            // below decides the new state.
            btPlay = new WImageCheckBox()
            {
                Appearance = Appearance.Button,
                AutoCheck = false,
                Dock = DockStyle.Fill,
                NormalImage = Resources.Images.play_normal,
                HoverImage = Resources.Images.play_hover,
                DownImage = Resources.Images.play_down,
                NormalImageChecked = Resources.Images.edit_play_stop_down,
                HoverImageChecked = Resources.Images.edit_play_stop_hover,
                DownImageChecked = Resources.Images.edit_play_stop_down
            };
            btPlay.AddDataBinding(control => control.Text, btPlay, control => control.Checked, true, DataSourceUpdateMode.Never)
                .Format += OnPlayTextFormat;
            btPlay.Click += (sender, args) =>
            {
                var checkBox = sender as CheckBox;
                if (checkBox != null && !checkBox.AutoCheck)
                {
                    // Playback turns on only when both conversion parameter events are null, a
                    // task exists whose state is Ready or later, and the box is currently
                    // unchecked. Every other click unchecks it. So a click while playing always
                    // stops, and a click while converting never starts playback.
                    checkBox.CheckState = ConversionParameter.Instance.InitializeEvent == null
                                          && ConversionParameter.Instance.ConvertEvent == null
                                          && ConversionTask != null
                                          && ConversionTask.State >= TaskState.Ready
                                          && checkBox.CheckState == CheckState.Unchecked
                        ? CheckState.Checked
                        : CheckState.Unchecked;
                }
            };
            // Checked is bound two-way to the form's Play property and updated on each change, so
            // the Click handler's new state becomes Play. Format turns a null Play value into
            // unchecked.
            btPlay.AddDataBinding(control => control.Checked, this, control => control.Play, true, DataSourceUpdateMode.OnPropertyChanged)
                .Format += (sender, args) => args.Value = (args.Value as bool?) ?? false;

            // The fast-forward button mirrors the fast-backward setup: a tooltip, a stopped 200 ms
            // timer on the form's thread, and mouse-down and mouse-up handlers.
            btNextVideo = new WImageButton()
            {
                Dock = DockStyle.Fill,
                NormalImage = Resources.Images.edit_play_next_video,
                DownImage = Resources.Images.edit_play_next_video_down,
                HoverImage = Resources.Images.edit_play_next_video_hover
            };
            ToolTip.SetToolTip(btNextVideo, Lang.Get("fast_forward"));
            timerNextVideo = new System.Timers.Timer()
            {
                Interval = 200,
                SynchronizingObject = this
            };
            timerNextVideo.Elapsed += OnTimerNextVideoElapsed;
            btNextVideo.MouseDown += OnNextVideoMouseDown;
            btNextVideo.MouseUp += OnNextVideoMouseUp;

            var btNextFile = new WImageButton()
            {
                Dock = DockStyle.Fill,
                NormalImage = Resources.Images.edit_play_next_file,
                DownImage = Resources.Images.edit_play_next_file_down,
                HoverImage = Resources.Images.edit_play_next_file_hover,
                DisableImage = Resources.Images.edit_play_next_file_disable,
                Visible = false
            };
            // The play buttons fill columns 1 to 5 in order: previous file, fast backward,
            // play/stop, fast forward, next file. Columns 0 and 6 stay empty as spacers.
            panelPlayButtons.Controls.Add(btPreFile, 1, 0);
            panelPlayButtons.Controls.Add(btPreVideo, 2, 0);
            panelPlayButtons.Controls.Add(btPlay, 3, 0);
            panelPlayButtons.Controls.Add(btNextVideo, 4, 0);
            panelPlayButtons.Controls.Add(btNextFile, 5, 0);

            //编辑选项卡按钮
            panelEditButtons = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                ColumnCount = 5,
                BackColor = Color.FromArgb(57, 67, 80),
                BorderColor = Color.FromArgb(85, 99, 118),
                BorderSides = AnchorStyles.Bottom
            };
            panelEditButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelEditButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelEditButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelEditButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelEditButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelEditButtons.MouseDown += OnMouseDownHandler;
            panelEditButtons.MouseMove += OnMouseMoveHandler;
            panelMain.Controls.Add(panelEditButtons, 1, 1);

            // Only the second and fourth tab buttons, adjust and watermark, get left and right
            // borders. Between the plain first, third and fifth buttons, these act as the dividers
            // of the row.
            var btEditTrim = new WImageRadioButtonEditTab()
            {
                NormalImage = Resources.Images.edit_trim,
                DisableImage = Resources.Images.edit_trim_disable
            };
            ToolTip.SetToolTip(btEditTrim, Lang.Get("trim"));

            btEditAdjust = new WImageRadioButtonEditTab()
            {
                NormalImage = Resources.Images.edit_adjust,
                DisableImage = Resources.Images.edit_adjust_disable,
                BorderColor = Color.FromArgb(72, 84, 100),
                BorderSides = AnchorStyles.Left | AnchorStyles.Right
            };
            ToolTip.SetToolTip(btEditAdjust, Lang.Get("adjust"));

            btEditEffect = new WImageRadioButtonEditTab()
            {
                NormalImage = Resources.Images.edit_effect,
                DisableImage = Resources.Images.edit_effect_disable
            };
            ToolTip.SetToolTip(btEditEffect, Lang.Get("effect"));

            btEditWatermark = new WImageRadioButtonEditTab()
            {
                NormalImage = Resources.Images.edit_watermark,
                DisableImage = Resources.Images.edit_watermark_disable,
                BorderColor = Color.FromArgb(72, 84, 100),
                BorderSides = AnchorStyles.Left | AnchorStyles.Right
            };
            ToolTip.SetToolTip(btEditWatermark, Lang.Get("watermark"));

            btEditSubtitle = new WImageRadioButtonEditTab()
            {
                NormalImage = Resources.Images.edit_subtitle,
                DisableImage = Resources.Images.edit_subtitle_disable
            };
            ToolTip.SetToolTip(btEditSubtitle, Lang.Get("subtitle"));
            // AddRange places the five buttons into columns 0 to 4 in this order. That order must
            // match the tab page order below, because the binding loop maps button i to page index
            // i.
            panelEditButtons.Controls.AddRange(new Control[] { btEditTrim, btEditAdjust, btEditEffect, btEditWatermark, btEditSubtitle });

            //编辑面板
            panelEdit = new WImagePanel()
            {
                Dock = DockStyle.Fill
            };
            panelEdit.MouseDown += OnMouseDownHandler;
            panelEdit.MouseMove += OnMouseMoveHandler;
            panelMain.Controls.Add(panelEdit, 1, 2);
            panelMain.SetRowSpan(panelEdit, 3);

            var rect = panelEdit.ClientRectangle;
            // The tab control is made 8 pixels larger than the panel on the left, right and bottom
            // and 40 pixels taller at the top. Its header strip and borders therefore lie outside
            // the panel and are clipped away, and page selection happens only through the radio
            // buttons above.
            tabEdit = new WImageTabControl()
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Bounds = Rectangle.FromLTRB(rect.Left - 8, rect.Top - 40, rect.Right + 8, rect.Bottom + 8)
            };
            tabEdit.MouseDown += OnMouseDownHandler;
            tabEdit.MouseMove += OnMouseMoveHandler;
            // Repainting the tab control on every selection change keeps its owner-drawn surface
            // current.
            tabEdit.SelectedIndexChanged += (sender, args) => ((Control)sender).Invalidate();
            panelEdit.Controls.Add(tabEdit);
            // A second Shown handler is attached at the end of the method; the two run in the
            // order they were subscribed.
            Shown += OnShownTabEdit;

            // Each page is created with one of the Key constants, and the pages are later fetched
            // with TabPages[Key...]. The order is trim, adjust, effect, watermark, subtitle,
            // giving indexes 0 to 4.
            tabEdit.TabPages.AddRange(new TabPage[]
            {
                new WImageTabPage(KeyTrim) { BackColor = BackColor },
                new WImageTabPage(KeyAdjust) { BackColor = BackColor },
                new WImageTabPage(KeyEffect) { BackColor = BackColor },
                new WImageTabPage(KeyWatermark) { BackColor = BackColor },
                new WImageTabPage(KeySubtitle) { BackColor = BackColor }
            });

            // Each tab button's Checked is bound two-way to the tab control's SelectedIndex, with
            // its own index as the pivot.
            var editTabs = new[] { btEditTrim, btEditAdjust, btEditEffect, btEditWatermark, btEditSubtitle };
            for (var i = 0; i < editTabs.Length; i++)
            {
                // The copy is needed because a for-loop variable is one variable shared by every
                // iteration. Lambdas that captured i directly would all see 5 once the loop ends,
                // and no button would ever match.
                var index = i;
                var bindingTab = editTabs[i].AddDataBinding(control => control.Checked, tabEdit, control => control.SelectedIndex, false, DataSourceUpdateMode.OnPropertyChanged);
                // Format checks only the button whose index equals SelectedIndex. With
                // SelectedIndex 2, only the effect button is checked.
                bindingTab.Format += (sender, args) => args.Value = Convert.ToInt32(args.Value) == index;
                // Parse sends the button's own index when it becomes checked. When it becomes
                // unchecked, Parse returns the tab control's current SelectedIndex, so unchecking
                // a button never moves the selection.
                bindingTab.Parse += (sender, args) => args.Value = Convert.ToBoolean(args.Value) ? index : ((TabControl)((Binding)sender).DataSource).SelectedIndex;
            }

            // Every tab page gets a panel with 32 pixels of padding on all sides, and each page's
            // table is docked inside that panel.
            var panelTrim = new WImagePanel() { Dock = DockStyle.Fill, Padding = new Padding(32) };
            panelTrim.MouseDown += OnMouseDownHandler;
            panelTrim.MouseMove += OnMouseMoveHandler;
            tabEdit.TabPages[KeyTrim].Controls.Add(panelTrim);

            var panelAdjust = new WImagePanel() { Dock = DockStyle.Fill, Padding = new Padding(32) };
            panelAdjust.MouseDown += OnMouseDownHandler;
            panelAdjust.MouseMove += OnMouseMoveHandler;
            tabEdit.TabPages[KeyAdjust].Controls.Add(panelAdjust);

            var panelEffect = new WImagePanel() { Dock = DockStyle.Fill, Padding = new Padding(32) };
            panelEffect.MouseDown += OnMouseDownHandler;
            panelEffect.MouseMove += OnMouseMoveHandler;
            tabEdit.TabPages[KeyEffect].Controls.Add(panelEffect);

            var panelWatermark = new WImagePanel() { Dock = DockStyle.Fill, Padding = new Padding(32) };
            panelWatermark.MouseDown += OnMouseDownHandler;
            panelWatermark.MouseMove += OnMouseMoveHandler;
            tabEdit.TabPages[KeyWatermark].Controls.Add(panelWatermark);

            var panelSubtitle = new WImagePanel() { Dock = DockStyle.Fill, Padding = new Padding(32) };
            panelSubtitle.MouseDown += OnMouseDownHandler;
            panelSubtitle.MouseMove += OnMouseMoveHandler;
            tabEdit.TabPages[KeySubtitle].Controls.Add(panelSubtitle);

            //剪切
            tabEdit.TabPages[KeyTrim].VisibleChanged += (sender, args) =>
                ConversionTask.EditTrimController.IsShowClipRanges = ((Control)sender).Visible;

            // The trim table has 8 rows and 3 columns. Row 0 holds the add-marker button, rows 2
            // and 3 the begin and end times, row 5 the keep/delete choice, and row 7 the reset and
            // hidden preview buttons. Rows 1 and 4 are spacers and row 6 stretches.
            var tableTrim = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                RowCount = 8,
                ColumnCount = 3
            };
            tableTrim.MouseDown += OnMouseDownHandler;
            tableTrim.MouseMove += OnMouseMoveHandler;
            tableTrim.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            tableTrim.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            tableTrim.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            tableTrim.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            tableTrim.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));
            tableTrim.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            tableTrim.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableTrim.RowStyles.Add(new RowStyle(SizeType.Absolute, 27));
            tableTrim.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableTrim.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableTrim.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            var btAddTrimMarker = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(2, 0, 0, 0),
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                Text = Lang.Get("add_trim_marker"),
                Font = GlobalFonts.Font13Bold,
                NormalImage = Resources.Images.edit_add,
                HoverImage = Resources.Images.edit_add_hover,
                DownImage = Resources.Images.edit_add_down
            };
            btAddTrimMarker.Click += (sender, args) =>
            {
                // The smallest marker length equals ten pixels of track width in track units. For
                // example, a range of 600000 units on a 600-pixel slider gives 10 × 600000 / 600 =
                // 10000. The integer arithmetic multiplies before dividing, so narrow ranges are
                // not rounded down to zero first.
                var minLength = 10 * (_trackBarPlay.MaxValue - _trackBarPlay.MinValue) / _trackBarPlay.SliderRectangle.Width;
                ConversionTask.EditTrimController.AddTrimMarker(minLength);
            };
            tableTrim.Controls.Add(btAddTrimMarker, 0, 0);
            tableTrim.SetColumnSpan(btAddTrimMarker, 3);

            var lblTrimBegin = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Padding = new Padding(0, 0, 0, 2),
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleLeft,
                Text = Lang.Get("start_time") + ":"
            };
            lblTrimBegin.MouseDown += OnMouseDownHandler;
            lblTrimBegin.MouseMove += OnMouseMoveHandler;
            tableTrim.Controls.Add(lblTrimBegin, 0, 2);

            var lblTrimEnd = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Padding = new Padding(0, 0, 0, 2),
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleLeft,
                Text = Lang.Get("end_time") + ":"
            };
            lblTrimEnd.MouseDown += OnMouseDownHandler;
            lblTrimEnd.MouseMove += OnMouseMoveHandler;
            tableTrim.Controls.Add(lblTrimEnd, 0, 3);

            timeTrimBegin = new WUCUpDownTime()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 5, 0, 5)
            };
            // Changing the begin time moves the left edge of the current clip range in the
            // controller.
            timeTrimBegin.ValueChanged += (sender, args) => ConversionTask.EditTrimController.SetClipRangeLeft(args.Data);
            tableTrim.Controls.Add(timeTrimBegin, 1, 2);
            tableTrim.SetColumnSpan(timeTrimBegin, 2);

            timeTrimEnd = new WUCUpDownTime()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 5, 0, 5)
            };
            // Changing the end time moves the right edge of the current clip range in the
            // controller.
            timeTrimEnd.ValueChanged += (sender, args) => ConversionTask.EditTrimController.SetClipRangeRight(args.Data);
            tableTrim.Controls.Add(timeTrimEnd, 1, 3);
            tableTrim.SetColumnSpan(timeTrimEnd, 2);

            var lblTrimPreference = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Padding = new Padding(0, 0, 0, 2),
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleLeft,
                Text = Lang.Get("preferences") + ":"
            };
            lblTrimPreference.MouseDown += OnMouseDownHandler;
            lblTrimPreference.MouseMove += OnMouseMoveHandler;
            tableTrim.Controls.Add(lblTrimPreference, 0, 5);

            // The keep/delete choice is a styled combo box with a 24-pixel item height and
            // separate colours for the drop-down list.
            comboTrimPreference = new WUCComboBox<string>()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 4, 0, 4),
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(255, 255, 255),
                CornerRadiusDropDown = new ArcRadiusF(4.5f),
                NormalBackColorDropDown = Color.FromArgb(78, 90, 108),
                HoverBackColorDropDown = Color.FromArgb(28, 163, 233),
                DownBackColorDropDown = Color.FromArgb(23, 134, 191),
                NormalForeColorDropDown = Color.FromArgb(205, 207, 210),
                HoverForeColorDropDown = Color.FromArgb(255, 255, 255),
                DownForeColorDropDown = Color.FromArgb(255, 255, 255),
                ArrowImage = Resources.Images.arrow_single,
                ItemHeight = 24
            };
            // Item order matters: index 0 keeps the marked sections and index 1 deletes them.
            comboTrimPreference.Items.AddRange(new[] { Lang.Get("keep_sections"), Lang.Get("delete_sections") });
            // IsKeepTrim is true only while index 0 is selected; index 1, or any other index, sets
            // it to false.
            comboTrimPreference.SelectedItemChanged += (sender, args) =>
                ConversionTask.EditTrimController.IsKeepTrim = ((WUCComboBox<string>)sender).SelectedIndex == 0;
            tableTrim.Controls.Add(comboTrimPreference, 1, 5);
            tableTrim.SetColumnSpan(comboTrimPreference, 2);

            var btTrimReset = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                Text = Lang.Get("reset"),
                Font = GlobalFonts.Font12Bold,
                NormalImage = Resources.Images.edit_reset,
                HoverImage = Resources.Images.edit_reset_hover
            };
            tableTrim.Controls.Add(btTrimReset, 2, 7);
            // Reset hands the whole trim state back to the controller's Reset.
            btTrimReset.Click += (sender, args) => ConversionTask.EditTrimController.Reset();

            // The preview check box is created hidden, docked right with a 36-pixel width, and
            // carries -2 in its Tag.
            var cbTrimPreview = new WImageCheckBoxRoundCorner()
            {
                Visible = false,
                Dock = DockStyle.Right,
                Margin = new Padding(0, 0, 12, 0),
                Width = 36,
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalImage = Resources.Images.edit_play_select,
                HoverImage = Resources.Images.edit_play_select_hover,
                NormalImageChecked = Resources.Images.edit_stop_select,
                DisableImage = Resources.Images.edit_play_select_disable,
                Tag = -2
            };
            tableTrim.Controls.Add(cbTrimPreview, 0, 7);
            tableTrim.SetColumnSpan(cbTrimPreview, 2);
            ToolTip.SetToolTip(cbTrimPreview, Lang.Get("preview"));
            // The chained assignment writes the checked state into IsPlaybackOnlyTrim first and
            // then the same value into Play. Checking the box starts trimmed-only playback, and
            // unchecking it stops playback.
            cbTrimPreview.CheckedChanged += (sender, args) =>
                Play = ConversionTask.EditTrimController.IsPlaybackOnlyTrim = ((CheckBox)sender).Checked;
            panelTrim.Controls.Add(tableTrim);

            //调整
            var tableAdjust = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                RowCount = 10,
                ColumnCount = 3
            };
            tableAdjust.MouseDown += OnMouseDownHandler;
            tableAdjust.MouseMove += OnMouseMoveHandler;
            tableAdjust.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            tableAdjust.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            tableAdjust.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            tableAdjust.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableAdjust.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            tableAdjust.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            tableAdjust.RowStyles.Add(new RowStyle(SizeType.Absolute, 26));
            tableAdjust.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            tableAdjust.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableAdjust.RowStyles.Add(new RowStyle(SizeType.Absolute, 27));
            tableAdjust.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableAdjust.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableAdjust.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            // Four equal columns give the rotate and flip buttons a quarter of the width each.
            var panelRotate = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(2, 0, 0, 0),
                ColumnCount = 4
            };
            panelRotate.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelRotate.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelRotate.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelRotate.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelRotate.MouseDown += OnMouseDownHandler;
            panelRotate.MouseMove += OnMouseMoveHandler;

            // Only the first and last buttons of the strip get rounded corners, each through an
            // ArcRadiusF with two zero radii. The borders on their inner sides separate the four
            // buttons.
            var btRotateLeft = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                CornerRadius = new ArcRadiusF(4.5f, 0f, 4.5f, 0f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(62, 72, 85),
                DownBackColor = Color.FromArgb(57, 66, 78),
                NormalImage = Resources.Images.rotate_left,
                BorderColor = Color.FromArgb(62, 72, 85),
                BorderSides = AnchorStyles.Right
            };
            ToolTip.SetToolTip(btRotateLeft, Lang.Get("rotate_left"));

            var btRotateRight = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(62, 72, 85),
                DownBackColor = Color.FromArgb(57, 66, 78),
                NormalImage = Resources.Images.rotate_right,
                BorderColor = Color.FromArgb(62, 72, 85),
                BorderSides = AnchorStyles.Left | AnchorStyles.Right
            };
            ToolTip.SetToolTip(btRotateRight, Lang.Get("rotate_right"));

            var btFlipHorizontal = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(62, 72, 85),
                DownBackColor = Color.FromArgb(57, 66, 78),
                NormalImage = Resources.Images.mirror_right,
                BorderColor = Color.FromArgb(62, 72, 85),
                BorderSides = AnchorStyles.Left | AnchorStyles.Right
            };
            ToolTip.SetToolTip(btFlipHorizontal, Lang.Get("flip_horizontal"));

            var btFlipVertical = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                CornerRadius = new ArcRadiusF(0f, 4.5f, 0f, 4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(62, 72, 85),
                DownBackColor = Color.FromArgb(57, 66, 78),
                NormalImage = Resources.Images.mirror_down,
                BorderColor = Color.FromArgb(62, 72, 85),
                BorderSides = AnchorStyles.Left
            };
            ToolTip.SetToolTip(btFlipVertical, Lang.Get("flip_vertical"));
            panelRotate.Controls.AddRange(new Control[] { btRotateLeft, btRotateRight, btFlipHorizontal, btFlipVertical });
            tableAdjust.Controls.Add(panelRotate, 0, 0);
            tableAdjust.SetColumnSpan(panelRotate, 3);

            // The crop check box spans the table's three columns. Its checked state drives the
            // controller's crop editing flag through the CheckedChanged handler further down.
            btAdjustCrop = new WImageCheckBoxRoundCorner()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(2, 0, 0, 0),
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                Text = Lang.Get("crop"),
                TextAlign = ContentAlignment.MiddleRight,
                Font = GlobalFonts.Font13Bold,
                NormalImage = Resources.Images.edit_crop,
                HoverImage = Resources.Images.edit_crop_hover,
                DownImage = Resources.Images.edit_crop_down
            };
            tableAdjust.Controls.Add(btAdjustCrop, 0, 2);
            tableAdjust.SetColumnSpan(btAdjustCrop, 3);

            // Each rotate or flip click calls one controller method and passes no arguments, so
            // the controller keeps the accumulated orientation.
            btRotateLeft.Click += (sender, args) => ConversionTask.EditAdjustController.RotateLeft();
            btRotateRight.Click += (sender, args) => ConversionTask.EditAdjustController.RotateRight();
            btFlipHorizontal.Click += (sender, args) => ConversionTask.EditAdjustController.FlipHorizontal();
            btFlipVertical.Click += (sender, args) => ConversionTask.EditAdjustController.FlipVertical();
            // Leaving the adjust page always ends crop editing. Showing the page again does not
            // restart it.
            tabEdit.TabPages[KeyAdjust].VisibleChanged += (sender, args) =>
            {
                if (!((Control)sender).Visible)
                    ConversionTask.EditAdjustController.IsEditingCrop = false;
            };

            // The crop rectangle editor starts hidden. Its two percent rows hold location and
            // size, and its 34-pixel row holds the reset and OK buttons. The numeric columns
            // stretch and the caption and separator columns size to their text.
            panelAdjustTargetRectangle = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                Height = 110,
                Margin = new Padding(6, 0, 4, 0),
                BackColor = Color.FromArgb(34, 39, 46),
                RowCount = 3,
                ColumnCount = 4,
                Visible = false
            };
            panelAdjustTargetRectangle.MouseDown += OnMouseDownHandler;
            panelAdjustTargetRectangle.MouseMove += OnMouseMoveHandler;
            panelAdjustTargetRectangle.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            panelAdjustTargetRectangle.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            panelAdjustTargetRectangle.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            panelAdjustTargetRectangle.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelAdjustTargetRectangle.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelAdjustTargetRectangle.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelAdjustTargetRectangle.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableAdjust.Controls.Add(panelAdjustTargetRectangle, 0, 3);
            tableAdjust.SetColumnSpan(panelAdjustTargetRectangle, 3);

            var lblAdjustLocation = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Margin = new Padding(6, 4, 0, 0),
                Padding = new Padding(0, 0, 0, 2),
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleLeft,
                Text = Lang.Get("location") + ":"
            };
            lblAdjustLocation.MouseDown += OnMouseDownHandler;
            lblAdjustLocation.MouseMove += OnMouseMoveHandler;
            panelAdjustTargetRectangle.Controls.Add(lblAdjustLocation, 0, 0);

            var lblAdjustLocationSeparator = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Margin = new Padding(0, 4, 0, 0),
                Padding = new Padding(0, 0, 0, 2),
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = ":"
            };
            lblAdjustLocationSeparator.MouseDown += OnMouseDownHandler;
            lblAdjustLocationSeparator.MouseMove += OnMouseMoveHandler;
            panelAdjustTargetRectangle.Controls.Add(lblAdjustLocationSeparator, 2, 0);

            var lblAdjustSize = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Margin = new Padding(6, 0, 0, 4),
                Padding = new Padding(0, 0, 0, 2),
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleLeft,
                Text = Lang.Get("size") + ":"
            };
            lblAdjustSize.MouseDown += OnMouseDownHandler;
            lblAdjustSize.MouseMove += OnMouseMoveHandler;
            panelAdjustTargetRectangle.Controls.Add(lblAdjustSize, 0, 1);

            var lblAdjustSizeSeparator = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Margin = new Padding(0, 0, 0, 4),
                Padding = new Padding(0, 0, 0, 2),
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "×"
            };
            lblAdjustSizeSeparator.MouseDown += OnMouseDownHandler;
            lblAdjustSizeSeparator.MouseMove += OnMouseMoveHandler;
            panelAdjustTargetRectangle.Controls.Add(lblAdjustSizeSeparator, 2, 1);

            // Each numeric up-down takes the display scale, like the other up-downs built in this
            // method.
            numberAdjustTargetX = new WUCUpDownInt(scale)
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(8, 9, 2, 3)
            };
            panelAdjustTargetRectangle.Controls.Add(numberAdjustTargetX, 1, 0);

            numberAdjustTargetY = new WUCUpDownInt(scale)
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 9, 10, 3)
            };
            panelAdjustTargetRectangle.Controls.Add(numberAdjustTargetY, 3, 0);

            // Width and height cannot go below 2; X and Y keep the control's default minimum.
            numberAdjustTargetW = new WUCUpDownInt(scale)
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(8, 5, 2, 7),
                MinValue = 2
            };
            panelAdjustTargetRectangle.Controls.Add(numberAdjustTargetW, 1, 1);

            numberAdjustTargetH = new WUCUpDownInt(scale)
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 5, 10, 7),
                MinValue = 2
            };
            panelAdjustTargetRectangle.Controls.Add(numberAdjustTargetH, 3, 1);

            // One delegate instance handles all four crop numbers, so OnAdjustTargetValueChanged
            // must tell them apart by sender or read all four values itself.
            EventHandler<DataEventArgs<int>> adjustTargetValueChanged = OnAdjustTargetValueChanged;
            numberAdjustTargetX.ValueChanged += adjustTargetValueChanged;
            numberAdjustTargetY.ValueChanged += adjustTargetValueChanged;
            numberAdjustTargetW.ValueChanged += adjustTargetValueChanged;
            numberAdjustTargetH.ValueChanged += adjustTargetValueChanged;

            var panelAdjustTargetButtons = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(8, 4, 8, 6),
                ColumnCount = 2
            };
            panelAdjustTargetButtons.MouseDown += OnMouseDownHandler;
            panelAdjustTargetButtons.MouseMove += OnMouseMoveHandler;
            panelAdjustTargetButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelAdjustTargetButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            // The two crop buttons share the editor's third row across all four columns, half the
            // width each.
            panelAdjustTargetRectangle.Controls.Add(panelAdjustTargetButtons, 0, 2);
            panelAdjustTargetRectangle.SetColumnSpan(panelAdjustTargetButtons, 4);

            var btAdjustTargetReset = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(16, 0, 12, 0),
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(89, 94, 100),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                Text = Lang.Get("reset"),
                TextAlign = ContentAlignment.MiddleCenter
            };
            // The crop reset button goes to a named handler rather than to the controller's Reset,
            // which resets the whole adjust state.
            btAdjustTargetReset.Click += OnAdjustTargetResetClick;

            var btAdjustTargetOk = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(12, 0, 16, 0),
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(89, 94, 100),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                Text = Lang.Get("ok"),
                TextAlign = ContentAlignment.MiddleCenter
            };
            // OK in the crop editor only ends crop editing; it does not close the form.
            btAdjustTargetOk.Click += (sender, args) => ConversionTask.EditAdjustController.IsEditingCrop = false;
            panelAdjustTargetButtons.Controls.AddRange(new Control[] { btAdjustTargetReset, btAdjustTargetOk });

            var lblAspectRatio = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Padding = new Padding(0, 0, 0, 2),
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleLeft,
                Text = Lang.Get("aspect_ratio") + ":"
            };
            lblAspectRatio.MouseDown += OnMouseDownHandler;
            lblAspectRatio.MouseMove += OnMouseMoveHandler;
            tableAdjust.Controls.Add(lblAspectRatio, 0, 5);

            comboAdjustAspectRatio = new WUCComboBox<string>()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 4, 0, 4),
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(255, 255, 255),
                CornerRadiusDropDown = new ArcRadiusF(4.5f),
                NormalBackColorDropDown = Color.FromArgb(78, 90, 108),
                HoverBackColorDropDown = Color.FromArgb(39, 111, 153),
                DownBackColorDropDown = Color.FromArgb(53, 127, 171),
                NormalForeColorDropDown = Color.FromArgb(205, 207, 210),
                HoverForeColorDropDown = Color.FromArgb(255, 255, 255),
                DownForeColorDropDown = Color.FromArgb(255, 255, 255),
                ArrowImage = Resources.Images.arrow_single,
                ItemHeight = 24
            };
            // The five entries map to SelectedAspectRatioIndex 0 to 4: two localized entries
            // first, then three fixed ratios. Inserting or reordering items changes which ratio
            // each index means to the controller.
            comboAdjustAspectRatio.Items.AddRange(new[] { Lang.Get("original_size"), Lang.Get("croparea_size"), "16:9", "4:3", "2.35:1" });
            tableAdjust.Controls.Add(comboAdjustAspectRatio, 1, 5);
            tableAdjust.SetColumnSpan(comboAdjustAspectRatio, 2);
            // The combo's new index is passed to the controller unchanged.
            comboAdjustAspectRatio.SelectedIndexChanged += (sender, args) =>
                ConversionTask.EditAdjustController.SelectedAspectRatioIndex = args.NewValue;
            // A sender that is not a CheckBox turns crop editing off instead of throwing.
            btAdjustCrop.CheckedChanged += (sender, args) =>
                ConversionTask.EditAdjustController.IsEditingCrop = (sender as CheckBox)?.Checked ?? false;

            var lblAudioDelay = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Padding = new Padding(0, 0, 0, 2),
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleLeft,
                Text = Lang.Get("synchronize") + ":"
            };
            lblAudioDelay.MouseDown += OnMouseDownHandler;
            lblAudioDelay.MouseMove += OnMouseMoveHandler;
            tableAdjust.Controls.Add(lblAudioDelay, 0, 7);

            timeAudioDelay = new WUCUpDownTimeDelay(scale)
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 5, 0, 5)
            };
            tableAdjust.Controls.Add(timeAudioDelay, 1, 7);
            tableAdjust.SetColumnSpan(timeAudioDelay, 2);
            // The delay value is scaled by 1000 and its sign is flipped before it reaches Adelay.
            // A value of 2 becomes -2000, and -0.5 becomes 500.
            timeAudioDelay.ValueChanged += (sender, args) =>
                ConversionTask.EditAdjustController.Adelay = args.Data * -1000L;

            var btAdjustReset = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                Text = Lang.Get("reset"),
                Font = GlobalFonts.Font12Bold,
                NormalImage = Resources.Images.edit_reset,
                HoverImage = Resources.Images.edit_reset_hover
            };
            tableAdjust.Controls.Add(btAdjustReset, 2, 9);
            // The adjust reset calls the controller's Reset and leaves the crop editor's own reset
            // to its separate handler.
            btAdjustReset.Click += (sender, args) => ConversionTask.EditAdjustController.Reset();

            var btAdjustApplyAll = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                Text = "Apply to all",
                TextAlign = ContentAlignment.MiddleCenter,
                Font = GlobalFonts.Font13Bold,
                Visible = false
            };
            tableAdjust.Controls.Add(btAdjustApplyAll, 0, 9);
            tableAdjust.SetColumnSpan(btAdjustApplyAll, 2);
            panelAdjust.Controls.Add(tableAdjust);

            //效果
            var tableEffect = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                RowCount = 12,
                ColumnCount = 2
            };
            tableEffect.MouseDown += OnMouseDownHandler;
            tableEffect.MouseMove += OnMouseMoveHandler;
            tableEffect.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableEffect.RowStyles.Add(new RowStyle(SizeType.Absolute, 26));
            tableEffect.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            tableEffect.RowStyles.Add(new RowStyle(SizeType.Absolute, 26));
            tableEffect.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            tableEffect.RowStyles.Add(new RowStyle(SizeType.Absolute, 26));
            tableEffect.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            tableEffect.RowStyles.Add(new RowStyle(SizeType.Absolute, 26));
            tableEffect.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            tableEffect.RowStyles.Add(new RowStyle(SizeType.Absolute, 26));
            tableEffect.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableEffect.RowStyles.Add(new RowStyle(SizeType.Absolute, 27));
            tableEffect.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableEffect.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            var lblSpeed = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.BottomLeft,
                Text = Lang.Get("media_speed")
            };
            lblSpeed.MouseDown += OnMouseDownHandler;
            lblSpeed.MouseMove += OnMouseMoveHandler;
            tableEffect.Controls.Add(lblSpeed, 0, 0);
            tableEffect.SetColumnSpan(lblSpeed, 2);

            var panelSpeed = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2
            };
            panelSpeed.MouseDown += OnMouseDownHandler;
            panelSpeed.MouseMove += OnMouseMoveHandler;
            panelSpeed.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelSpeed.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 56));
            tableEffect.Controls.Add(panelSpeed, 0, 1);
            tableEffect.SetColumnSpan(panelSpeed, 2);

            // The speed track bar runs from -2000 to 2000, starts at 0 and steps by 50, 200 or
            // 500.
            trackBarSpeed = new WImageTrackBar()
            {
                Dock = DockStyle.Fill,
                JumpToMouse = true,
                FloatValue = false,
                MinValue = -2000,
                MaxValue = 2000,
                Value = 0,
                ChangeSmall = 50,
                ChangeLarge = 200,
                ChangeLargeLarge = 500,
                ThumbImage = Resources.Images.edit_effect_control,
                TrackImageHigh = Resources.Images.edit_effect_control_bg,
                TrackImageLow = Resources.Images.edit_effect_control_bar,
                SliderScaleRectangle = new Rectangle(3, 0, 3, 0)
            };

            // The numeric speed box runs from 0.5 to 2 in steps of 0.05 with two decimals, so it
            // uses a different scale from the track bar beside it.
            numberSpeed = new WUCUpDownDouble(scale)
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(2, 2, 0, 2),
                MinValue = 0.5,
                MaxValue = 2,
                Value = 1,
                Increment = 0.05,
                DecimalPlaces = 2
            };
            // The box and the track bar write two different controller properties, Speed and
            // SpeedOfTrackBar. Neither control updates the other here, so any conversion between
            // the two scales happens in the controller.
            numberSpeed.ValueChanged += (sender, args) => ConversionTask.EditEffectController.Speed = args.Data;
            trackBarSpeed.ValueChanged += (sender, args) =>
                ConversionTask.EditEffectController.SpeedOfTrackBar = ((WImageTrackBar)sender).Value;
            panelSpeed.Controls.AddRange(new Control[] { trackBarSpeed, numberSpeed });

            var lblVolume = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.BottomLeft,
                Text = Lang.Get("volume")
            };
            lblVolume.MouseDown += OnMouseDownHandler;
            lblVolume.MouseMove += OnMouseMoveHandler;
            tableEffect.Controls.Add(lblVolume, 0, 2);
            tableEffect.SetColumnSpan(lblVolume, 2);

            var panelVolume = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2
            };
            panelVolume.MouseDown += OnMouseDownHandler;
            panelVolume.MouseMove += OnMouseMoveHandler;
            panelVolume.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelVolume.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 56));
            tableEffect.Controls.Add(panelVolume, 0, 3);
            tableEffect.SetColumnSpan(panelVolume, 2);

            // Volume runs from 0 to 1000 with 100 as the starting value on both the track bar and
            // the number box.
            trackBarVolume = new WImageTrackBar()
            {
                Dock = DockStyle.Fill,
                JumpToMouse = true,
                FloatValue = false,
                MinValue = 0,
                MaxValue = 1000,
                Value = 100,
                ThumbImage = Resources.Images.edit_effect_control,
                TrackImageHigh = Resources.Images.edit_effect_control_bg,
                TrackImageLow = Resources.Images.edit_effect_control_bar,
                SliderScaleRectangle = new Rectangle(3, 0, 3, 0)
            };

            numberVolume = new WUCUpDownInt(scale)
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(2, 2, 0, 2),
                MinValue = 0,
                MaxValue = 1000,
                Value = 100
            };
            // The number box and the track bar both write the same Volume property, so the last
            // control changed wins.
            numberVolume.ValueChanged += (sender, args) => ConversionTask.EditEffectController.Volume = args.Data;
            trackBarVolume.ValueChanged += (sender, args) =>
                ConversionTask.EditEffectController.Volume = ((WImageTrackBar)sender).Value;
            panelVolume.Controls.AddRange(new Control[] { trackBarVolume, numberVolume });

            lblEffectContrast = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.BottomLeft,
                Text = Lang.Get("contrast")
            };
            lblEffectContrast.MouseDown += OnMouseDownHandler;
            lblEffectContrast.MouseMove += OnMouseMoveHandler;
            tableEffect.Controls.Add(lblEffectContrast, 0, 4);
            tableEffect.SetColumnSpan(lblEffectContrast, 2);

            panelEditEffectContrast = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2
            };
            panelEditEffectContrast.MouseDown += OnMouseDownHandler;
            panelEditEffectContrast.MouseMove += OnMouseMoveHandler;
            panelEditEffectContrast.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelEditEffectContrast.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 56));
            tableEffect.Controls.Add(panelEditEffectContrast, 0, 5);
            tableEffect.SetColumnSpan(panelEditEffectContrast, 2);

            // Contrast, brightness and saturation each run from -100 to 100 and start at 0, with a
            // track bar and a number box writing the same controller property.
            trackBarContrast = new WImageTrackBar()
            {
                Dock = DockStyle.Fill,
                JumpToMouse = true,
                FloatValue = false,
                MinValue = -100,
                MaxValue = 100,
                Value = 0,
                ThumbImage = Resources.Images.edit_effect_control,
                TrackImageHigh = Resources.Images.edit_effect_control_bg,
                TrackImageLow = Resources.Images.edit_effect_control_bar,
                SliderScaleRectangle = new Rectangle(3, 0, 3, 0)
            };

            numberContrast = new WUCUpDownInt(scale)
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(2, 2, 0, 2),
                MinValue = -100,
                MaxValue = 100
            };
            // As with volume, either contrast control sets Contrast directly; keeping the two in
            // step is left to whoever handles the controller's change notifications.
            numberContrast.ValueChanged += (sender, args) => ConversionTask.EditEffectController.Contrast = args.Data;
            trackBarContrast.ValueChanged += (sender, args) =>
                ConversionTask.EditEffectController.Contrast = ((WImageTrackBar)sender).Value;
            panelEditEffectContrast.Controls.AddRange(new Control[] { trackBarContrast, numberContrast });

            lblEffectBrightness = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.BottomLeft,
                Text = Lang.Get("brightness")
            };
            lblEffectBrightness.MouseDown += OnMouseDownHandler;
            lblEffectBrightness.MouseMove += OnMouseMoveHandler;
            tableEffect.Controls.Add(lblEffectBrightness, 0, 6);
            tableEffect.SetColumnSpan(lblEffectBrightness, 2);

            panelEditEffectBrightness = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2
            };
            panelEditEffectBrightness.MouseDown += OnMouseDownHandler;
            panelEditEffectBrightness.MouseMove += OnMouseMoveHandler;
            panelEditEffectBrightness.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelEditEffectBrightness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 56));
            tableEffect.Controls.Add(panelEditEffectBrightness, 0, 7);
            tableEffect.SetColumnSpan(panelEditEffectBrightness, 2);

            trackBarBrightness = new WImageTrackBar()
            {
                Dock = DockStyle.Fill,
                JumpToMouse = true,
                FloatValue = false,
                MinValue = -100,
                MaxValue = 100,
                Value = 0,
                ThumbImage = Resources.Images.edit_effect_control,
                TrackImageHigh = Resources.Images.edit_effect_control_bg,
                TrackImageLow = Resources.Images.edit_effect_control_bar,
                SliderScaleRectangle = new Rectangle(3, 0, 3, 0)
            };

            numberBrightness = new WUCUpDownInt(scale)
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(2, 2, 0, 2),
                MinValue = -100,
                MaxValue = 100
            };
            numberBrightness.ValueChanged += (sender, args) => ConversionTask.EditEffectController.Brightness = args.Data;
            trackBarBrightness.ValueChanged += (sender, args) =>
                ConversionTask.EditEffectController.Brightness = ((WImageTrackBar)sender).Value;
            panelEditEffectBrightness.Controls.AddRange(new Control[] { trackBarBrightness, numberBrightness });

            lblEffectSaturation = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.BottomLeft,
                Text = Lang.Get("saturation")
            };
            lblEffectSaturation.MouseDown += OnMouseDownHandler;
            lblEffectSaturation.MouseMove += OnMouseMoveHandler;
            tableEffect.Controls.Add(lblEffectSaturation, 0, 8);
            tableEffect.SetColumnSpan(lblEffectSaturation, 2);

            panelEditEffectSaturation = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2
            };
            panelEditEffectSaturation.MouseDown += OnMouseDownHandler;
            panelEditEffectSaturation.MouseMove += OnMouseMoveHandler;
            panelEditEffectSaturation.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelEditEffectSaturation.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 56));
            tableEffect.Controls.Add(panelEditEffectSaturation, 0, 9);
            tableEffect.SetColumnSpan(panelEditEffectSaturation, 2);

            trackBarSaturation = new WImageTrackBar()
            {
                Dock = DockStyle.Fill,
                JumpToMouse = true,
                FloatValue = false,
                MinValue = -100,
                MaxValue = 100,
                Value = 0,
                ThumbImage = Resources.Images.edit_effect_control,
                TrackImageHigh = Resources.Images.edit_effect_control_bg,
                TrackImageLow = Resources.Images.edit_effect_control_bar,
                SliderScaleRectangle = new Rectangle(3, 0, 3, 0)
            };

            numberSaturation = new WUCUpDownInt(scale)
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(2, 2, 0, 2),
                MinValue = -100,
                MaxValue = 100
            };
            numberSaturation.ValueChanged += (sender, args) => ConversionTask.EditEffectController.Saturation = args.Data;
            trackBarSaturation.ValueChanged += (sender, args) =>
                ConversionTask.EditEffectController.Saturation = ((WImageTrackBar)sender).Value;
            panelEditEffectSaturation.Controls.AddRange(new Control[] { trackBarSaturation, numberSaturation });

            var btEffectReset = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                Text = Lang.Get("reset"),
                Font = GlobalFonts.Font12Bold,
                NormalImage = Resources.Images.edit_reset,
                HoverImage = Resources.Images.edit_reset_hover
            };
            // The effect reset goes straight to the controller's Reset.
            btEffectReset.Click += (sender, args) => ConversionTask.EditEffectController.Reset();
            tableEffect.Controls.Add(btEffectReset, 1, 11);

            var btEffectApplyAll = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                Text = "Apply to all",
                TextAlign = ContentAlignment.MiddleCenter,
                Font = GlobalFonts.Font13Bold,
                Visible = false
            };
            tableEffect.Controls.Add(btEffectApplyAll, 0, 11);
            panelEffect.Controls.Add(tableEffect);

            //水印
            tabEdit.TabPages[KeyWatermark].VisibleChanged += (sender, args) =>
                ConversionTask.EditWatermarkController.IsEnabledMaskEditing = ((Control)sender).Visible;

            // The watermark table holds the button strip, a 4-pixel gap, the auto-sized watermark
            // list, the location and size editor, the transparency slider, a stretching row, and
            // finally the reset button.
            var tableWatermark = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                RowCount = 7,
                ColumnCount = 2
            };
            tableWatermark.MouseDown += OnMouseDownHandler;
            tableWatermark.MouseMove += OnMouseMoveHandler;
            tableWatermark.RowStyles.Add(new RowStyle(SizeType.Absolute, 25));
            tableWatermark.RowStyles.Add(new RowStyle(SizeType.Absolute, 4));
            tableWatermark.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableWatermark.RowStyles.Add(new RowStyle(SizeType.Absolute, 76));
            tableWatermark.RowStyles.Add(new RowStyle(SizeType.Absolute, 56));
            tableWatermark.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableWatermark.RowStyles.Add(new RowStyle(SizeType.Absolute, 27));
            tableWatermark.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableWatermark.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            // The first percent column pushes the buttons to the right. The 28-pixel columns 1, 2,
            // 4, 6 and 7 hold add image, add text, remove, move up and move down, and the 4-pixel
            // columns 3 and 5 separate the three groups.
            var panelWatermarkButtons = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                ColumnCount = 8
            };
            panelWatermarkButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelWatermarkButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 28));
            panelWatermarkButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 28));
            panelWatermarkButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 4));
            panelWatermarkButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 28));
            panelWatermarkButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 4));
            panelWatermarkButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 28));
            panelWatermarkButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 28));
            panelWatermarkButtons.MouseDown += OnMouseDownHandler;
            panelWatermarkButtons.MouseMove += OnMouseMoveHandler;
            tableWatermark.Controls.Add(panelWatermarkButtons, 0, 0);
            tableWatermark.SetColumnSpan(panelWatermarkButtons, 2);

            var btWatermarkAddImage = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(62, 72, 85),
                DownBackColor = Color.FromArgb(57, 66, 78),
                NormalImage = Resources.Images.edit_wartermark_fold,
                HoverImage = Resources.Images.edit_wartermark_fold_hover,
                DownImage = Resources.Images.edit_wartermark_fold_down
            };
            ToolTip.SetToolTip(btWatermarkAddImage, Lang.Get("watermark_add_image"));
            panelWatermarkButtons.Controls.Add(btWatermarkAddImage, 1, 0);

            var btWatermarkAddText = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(62, 72, 85),
                DownBackColor = Color.FromArgb(57, 66, 78),
                NormalImage = Resources.Images.edit_wartermark_font,
                HoverImage = Resources.Images.edit_wartermark_font_hover,
                DownImage = Resources.Images.edit_wartermark_font_down
            };
            ToolTip.SetToolTip(btWatermarkAddText, Lang.Get("watermark_add_text"));
            panelWatermarkButtons.Controls.Add(btWatermarkAddText, 2, 0);

            var btWatermarkRemove = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(62, 72, 85),
                DownBackColor = Color.FromArgb(57, 66, 78),
                NormalImage = Resources.Images.close_normal
            };
            ToolTip.SetToolTip(btWatermarkRemove, Lang.Get("remove_selected"));
            panelWatermarkButtons.Controls.Add(btWatermarkRemove, 4, 0);

            var btWatermarkMoveUp = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(62, 72, 85),
                DownBackColor = Color.FromArgb(57, 66, 78),
                NormalImage = Resources.Images.arrow_up
            };
            ToolTip.SetToolTip(btWatermarkMoveUp, Lang.Get("watermark_move_up"));
            panelWatermarkButtons.Controls.Add(btWatermarkMoveUp, 6, 0);

            var btWatermarkMoveDown = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(62, 72, 85),
                DownBackColor = Color.FromArgb(57, 66, 78),
                NormalImage = Resources.Images.arrow_down
            };
            ToolTip.SetToolTip(btWatermarkMoveDown, Lang.Get("watermark_move_down"));
            panelWatermarkButtons.Controls.Add(btWatermarkMoveDown, 7, 0);

            // The watermark list is 180 pixels high with a border on all four sides and spans both
            // table columns.
            panelListWatermark = new WImageFlowLayoutPanelStartAreaPage()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(2, 1, 0, 8),
                Height = 180,
                BackColor = Color.FromArgb(72, 84, 100),
                BorderColor = Color.FromArgb(63, 73, 87),
                BorderSides = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            tableWatermark.Controls.Add(panelListWatermark, 0, 2);
            tableWatermark.SetColumnSpan(panelListWatermark, 2);

            var panelWatermarkTarget = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                RowCount = 2,
                ColumnCount = 4
            };
            panelWatermarkTarget.MouseDown += OnMouseDownHandler;
            panelWatermarkTarget.MouseMove += OnMouseMoveHandler;
            panelWatermarkTarget.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            panelWatermarkTarget.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            panelWatermarkTarget.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelWatermarkTarget.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelWatermarkTarget.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelWatermarkTarget.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableWatermark.Controls.Add(panelWatermarkTarget, 0, 3);
            tableWatermark.SetColumnSpan(panelWatermarkTarget, 2);

            var lblWatermarkLocation = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Margin = new Padding(0, 4, 0, 0),
                Padding = new Padding(0, 0, 0, 2),
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleLeft,
                Text = Lang.Get("location") + ":"
            };
            lblWatermarkLocation.MouseDown += OnMouseDownHandler;
            lblWatermarkLocation.MouseMove += OnMouseMoveHandler;
            panelWatermarkTarget.Controls.Add(lblWatermarkLocation, 0, 0);

            var lblWatermarkLocationSeparator = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Margin = new Padding(0, 4, 0, 0),
                Padding = new Padding(0, 0, 0, 2),
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = ":"
            };
            lblWatermarkLocationSeparator.MouseDown += OnMouseDownHandler;
            lblWatermarkLocationSeparator.MouseMove += OnMouseMoveHandler;
            panelWatermarkTarget.Controls.Add(lblWatermarkLocationSeparator, 2, 0);

            var lblWatermarkSize = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Margin = new Padding(0, 0, 0, 4),
                Padding = new Padding(0, 0, 0, 2),
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleLeft,
                Text = Lang.Get("size") + ":"
            };
            lblWatermarkSize.MouseDown += OnMouseDownHandler;
            lblWatermarkSize.MouseMove += OnMouseMoveHandler;
            panelWatermarkTarget.Controls.Add(lblWatermarkSize, 0, 1);

            var lblWatermarkSizeSeparator = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Margin = new Padding(0, 0, 0, 4),
                Padding = new Padding(0, 0, 0, 2),
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "×"
            };
            lblWatermarkSizeSeparator.MouseDown += OnMouseDownHandler;
            lblWatermarkSizeSeparator.MouseMove += OnMouseMoveHandler;
            panelWatermarkTarget.Controls.Add(lblWatermarkSizeSeparator, 2, 1);

            // The watermark rectangle uses long up-downs. Width and height cannot go below 2.
            numberWatermarkTargetX = new WUCUpDownLong(scale)
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 10, 0, 5)
            };
            panelWatermarkTarget.Controls.Add(numberWatermarkTargetX, 1, 0);

            numberWatermarkTargetY = new WUCUpDownLong(scale)
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 10, 0, 5)
            };
            panelWatermarkTarget.Controls.Add(numberWatermarkTargetY, 3, 0);

            numberWatermarkTargetW = new WUCUpDownLong(scale)
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 6, 0, 9),
                MinValue = 2L
            };
            panelWatermarkTarget.Controls.Add(numberWatermarkTargetW, 1, 1);

            numberWatermarkTargetH = new WUCUpDownLong(scale)
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 6, 0, 9),
                MinValue = 2L
            };
            panelWatermarkTarget.Controls.Add(numberWatermarkTargetH, 3, 1);

            // All four watermark numbers share one handler instance, so
            // OnWatermarkTargetValueChanged must work out which value changed.
            EventHandler<DataEventArgs<long>> watermarkTargetValueChanged = OnWatermarkTargetValueChanged;
            numberWatermarkTargetX.ValueChanged += watermarkTargetValueChanged;
            numberWatermarkTargetY.ValueChanged += watermarkTargetValueChanged;
            numberWatermarkTargetW.ValueChanged += watermarkTargetValueChanged;
            numberWatermarkTargetH.ValueChanged += watermarkTargetValueChanged;
            // When a watermark rectangle changes on the player's mask, the controller raises a
            // CurrentWatermark change so the number boxes and list can refresh.
            formWatermarksMask.OneTargetRectangleChanged += (sender, args) =>
                ConversionTask.EditWatermarkController.OnPropertyChanged("CurrentWatermark");

            var panelWatermarkTransparency = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                RowCount = 2,
                ColumnCount = 3
            };
            panelWatermarkTransparency.MouseDown += OnMouseDownHandler;
            panelWatermarkTransparency.MouseMove += OnMouseMoveHandler;
            panelWatermarkTransparency.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            panelWatermarkTransparency.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
            panelWatermarkTransparency.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelWatermarkTransparency.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelWatermarkTransparency.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableWatermark.Controls.Add(panelWatermarkTransparency, 0, 4);
            tableWatermark.SetColumnSpan(panelWatermarkTransparency, 2);

            var lblWatermarkTransparency = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.BottomLeft,
                Text = Lang.Get("transparency")
            };
            lblWatermarkTransparency.MouseDown += OnMouseDownHandler;
            lblWatermarkTransparency.MouseMove += OnMouseMoveHandler;
            panelWatermarkTransparency.Controls.Add(lblWatermarkTransparency, 0, 0);
            panelWatermarkTransparency.SetColumnSpan(lblWatermarkTransparency, 3);

            var lblWatermarkTransparency0 = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "0"
            };
            lblWatermarkTransparency0.MouseDown += OnMouseDownHandler;
            lblWatermarkTransparency0.MouseMove += OnMouseMoveHandler;
            panelWatermarkTransparency.Controls.Add(lblWatermarkTransparency0, 0, 1);

            var lblWatermarkTransparency100 = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "100"
            };
            lblWatermarkTransparency100.MouseDown += OnMouseDownHandler;
            lblWatermarkTransparency100.MouseMove += OnMouseMoveHandler;
            panelWatermarkTransparency.Controls.Add(lblWatermarkTransparency100, 2, 1);

            // Watermark transparency runs from 0 to 100. FloatValue shows the value near the thumb
            // in white, in the 9-point font.
            trackBarWatermarkTransparency = new WImageTrackBar()
            {
                Dock = DockStyle.Fill,
                MaxValue = 100,
                JumpToMouse = true,
                FloatValue = true,
                FloatValueFont = GlobalFonts.Font9,
                FloatValueFontColor = Color.White,
                ThumbImage = Resources.Images.edit_effect_control,
                TrackImageHigh = Resources.Images.edit_effect_control_bg,
                TrackImageLow = Resources.Images.edit_effect_control_bar,
                SliderScaleRectangle = new Rectangle(3, 0, 3, 0)
            };
            panelWatermarkTransparency.Controls.Add(trackBarWatermarkTransparency, 1, 1);
            trackBarWatermarkTransparency.ValueChanged += (sender, args) =>
                ConversionTask.EditWatermarkController.Transparency = ((WImageTrackBar)sender).Value;

            btWatermarkAddImage.Click += (sender, args) =>
            {
                // The Aggregate builds a dialog filter string. A caption line is appended as-is,
                // and a pattern line is appended as "(pattern)|pattern|". With a caption "Images"
                // and the pattern "*.jpg;*.png", the result is "Images(*.jpg;*.png)|*.jpg;*.png|".
                // Trim then removes the trailing bar.
                var filter = new[] { Lang.Get("supported_image"), "*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.emf;*.wmf;*.exif;*.ico;*.tiff" }
                    .Aggregate(string.Empty, (result, line) => !string.IsNullOrEmpty(line) && line.StartsWith("*.")
                        ? string.Format("{0}({1})|{1}|", result, line)
                        : string.Format("{0}{1}", result, line))
                    .Trim("| ".ToCharArray());
                // The dialog takes a single existing file and restores the current directory when
                // it closes.
                using (var dialog = new OpenFileDialog
                {
                    RestoreDirectory = true,
                    Multiselect = false,
                    CheckFileExists = true,
                    SupportMultiDottedExtensions = true,
                    Filter = filter,
                    AutoUpgradeEnabled = false
                })
                {
                    // Only OK adds the chosen file as an image watermark; Cancel adds nothing.
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        ConversionTask.EditWatermarkController.AddWatermarkImage(dialog.FileName);
                }
            };
            // Add text, remove, move up and move down each map directly to one controller method
            // with no arguments, acting on the current watermark.
            btWatermarkAddText.Click += (sender, args) => ConversionTask.EditWatermarkController.AddWatermarkText();
            btWatermarkRemove.Click += (sender, args) => ConversionTask.EditWatermarkController.RemoveCurrentWatermark();
            btWatermarkMoveUp.Click += (sender, args) => ConversionTask.EditWatermarkController.MoveUpCurrentWatermark();
            btWatermarkMoveDown.Click += (sender, args) => ConversionTask.EditWatermarkController.MoveDownCurrentWatermark();

            var btWatermarkReset = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                Text = Lang.Get("reset"),
                Font = GlobalFonts.Font12Bold,
                NormalImage = Resources.Images.edit_reset,
                HoverImage = Resources.Images.edit_reset_hover
            };
            btWatermarkReset.Click += (sender, args) => ConversionTask.EditWatermarkController.Reset();
            tableWatermark.Controls.Add(btWatermarkReset, 1, 6);

            var btWatermarkApplyAll = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                Text = "Apply to all",
                TextAlign = ContentAlignment.MiddleCenter,
                Font = GlobalFonts.Font13Bold,
                Visible = false
            };
            tableWatermark.Controls.Add(btWatermarkApplyAll, 0, 6);
            panelWatermark.Controls.Add(tableWatermark);

            //字幕
            var tableSubtitle = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                RowCount = 13,
                ColumnCount = 3
            };
            tableSubtitle.MouseDown += OnMouseDownHandler;
            tableSubtitle.MouseMove += OnMouseMoveHandler;
            tableSubtitle.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableSubtitle.RowStyles.Add(new RowStyle(SizeType.Absolute, 25));
            tableSubtitle.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            tableSubtitle.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            tableSubtitle.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            tableSubtitle.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
            tableSubtitle.RowStyles.Add(new RowStyle(SizeType.Absolute, 72));
            tableSubtitle.RowStyles.Add(new RowStyle(SizeType.Absolute, 64));
            tableSubtitle.RowStyles.Add(new RowStyle(SizeType.Absolute, 26));
            tableSubtitle.RowStyles.Add(new RowStyle(SizeType.Absolute, 26));
            tableSubtitle.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            tableSubtitle.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableSubtitle.RowStyles.Add(new RowStyle(SizeType.Absolute, 27));
            tableSubtitle.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableSubtitle.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableSubtitle.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            var lblSubtitle = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.BottomLeft,
                Text = Lang.Get("subtitle")
            };
            lblSubtitle.MouseDown += OnMouseDownHandler;
            lblSubtitle.MouseMove += OnMouseMoveHandler;
            tableSubtitle.Controls.Add(lblSubtitle, 0, 0);
            tableSubtitle.SetColumnSpan(lblSubtitle, 3);

            var panelSubtitleFile = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(2, 0, 0, 0),
                ColumnCount = 4
            };
            // The file row is a stretching path box followed by three 26-pixel buttons: add file,
            // font and charset, in AddRange order.
            panelSubtitleFile.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelSubtitleFile.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 26));
            panelSubtitleFile.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 26));
            panelSubtitleFile.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 26));
            panelSubtitleFile.MouseDown += OnMouseDownHandler;
            panelSubtitleFile.MouseMove += OnMouseMoveHandler;

            _btSubtitleSelectFont = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(62, 72, 85),
                DownBackColor = Color.FromArgb(57, 66, 78),
                NormalImage = Resources.Images.edit_wartermark_font,
                HoverImage = Resources.Images.edit_wartermark_font_hover,
                DownImage = Resources.Images.edit_wartermark_font_down
            };
            // The font dialog edits the controller's Font and FontColor together, and only when
            // the user confirms with OK.
            _btSubtitleSelectFont.Click += (sender, args) =>
            {
                var controller = ConversionTask.EditSubtitleController;
                using (var dialog = new FontDialog
                {
                    FontMustExist = true,
                    ShowColor = true,
                    AllowVerticalFonts = false,
                    AllowScriptChange = false,
                    Font = controller.Font ?? new Font(Global.DefaultSubtitleFontFamily, 48f),
                    Color = controller.FontColor ?? Color.White
                })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        controller.Font = dialog.Font;
                        controller.FontColor = dialog.Color;
                    }
                }
            };
            ToolTip.SetToolTip(_btSubtitleSelectFont, Lang.Get("subtitle_select_font"));

            // The path box is read-only with a hidden caret, so only code changes its text.
            _textBoxSubtitlePath = new WImageTextBox()
            {
                Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.None,
                BackColor = Color.FromArgb(78, 90, 108),
                ForeColor = Color.FromArgb(205, 207, 210),
                ReadOnly = true,
                HideCaret = true
            };
            // Any change to the path box text, including one made by code, inserts that text as
            // the top external subtitle. Assigning the text therefore has the same effect as
            // adding the file.
            _textBoxSubtitlePath.TextChanged += (sender, args) =>
                ConversionTask.EditSubtitleController.InsertTopExternalSubtitle(((TextBox)sender).Text);

            var panelSubtitlePath = new WImagePanel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Padding = new Padding(3, 5, 3, 3),
                BackColor = Color.FromArgb(78, 90, 108),
                BorderColor = Color.FromArgb(63, 73, 87),
                BorderSides = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            panelSubtitlePath.Controls.Add(_textBoxSubtitlePath);

            var btSubtitleAddFile = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(62, 72, 85),
                DownBackColor = Color.FromArgb(57, 66, 78),
                NormalImage = Resources.Images.edit_wartermark_fold,
                HoverImage = Resources.Images.edit_wartermark_fold_hover,
                DownImage = Resources.Images.edit_wartermark_fold_down
            };
            // The add-file button builds its filter the same way as the image picker, for .ass,
            // .ssa and .srt. It passes the chosen file name straight to the controller and does
            // not go through the path box.
            btSubtitleAddFile.Click += (sender, args) =>
            {
                var filter = new[] { Lang.Get("supported_subtitle"), "*.ass;*.ssa;*.srt" }
                    .Aggregate(string.Empty, (result, line) => !string.IsNullOrEmpty(line) && line.StartsWith("*.")
                        ? string.Format("{0}({1})|{1}|", result, line)
                        : string.Format("{0}{1}", result, line))
                    .Trim("| ".ToCharArray());
                using (var dialog = new OpenFileDialog
                {
                    RestoreDirectory = true,
                    Multiselect = false,
                    SupportMultiDottedExtensions = true,
                    Filter = filter,
                    AutoUpgradeEnabled = false
                })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        ConversionTask.EditSubtitleController.InsertTopExternalSubtitle(dialog.FileName);
                }
            };
            ToolTip.SetToolTip(btSubtitleAddFile, Lang.Get("add_subtitle_file"));

            // The charset button carries the string "-1" in its Tag.
            _btSubtitleCharset = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(62, 72, 85),
                DownBackColor = Color.FromArgb(57, 66, 78),
                NormalImage = Resources.Images.subtitle_charset_normal,
                HoverImage = Resources.Images.subtitle_charset_hover,
                DownImage = Resources.Images.subtitle_charset_down,
                Tag = "-1"
            };
            _btSubtitleCharset.Click += (sender, args) =>
            {
                var editSubtitleController = ConversionTask.EditSubtitleController;
                var control = sender as Control;
                // Without a sender control or any configured charsets, no menu is shown.
                if (control == null || XmlCharset.Instance.CharSets == null || XmlCharset.Instance.CharSets.Length == 0)
                    return;

                // A fresh menu is built on each click, so the check marks always reflect the
                // current CodePage. The menu is registered in the form's Components container.
                var menu = new ContextMenuStrip(Components) { Font = GlobalFonts.Font12Fixed };
                menu.HandleCreated += (o, eventArgs) =>
                {
                    var strip = o as ContextMenuStrip;
                    if (strip != null)
                    {
                        float dpiX, dpiY;
                        DpiEx.RefreshDpi(strip, out dpiX, out dpiY);
                        // Once the menu's handle exists, its font is rebuilt with the size
                        // multiplied by the first value RefreshDpi returns. A 9-point font with a
                        // value of 1.5 becomes 13.5 points, with the family, style, unit and
                        // charset kept.
                        strip.Font = new Font(strip.Font.FontFamily, strip.Font.Size * dpiX, strip.Font.Style, strip.Font.Unit, strip.Font.GdiCharSet);
                    }
                };
                // Each item added to the menu has image scaling switched off.
                menu.ItemAdded += (o, eventArgs) => eventArgs.Item.ImageScaling = ToolStripItemImageScaling.None;

                var fixedItems = new ToolStripItem[]
                {
                    new ToolStripMenuItem(Lang.Get("charset_auto"), null, (o, eventArgs) => editSubtitleController.CodePage = null)
                    {
                        // The automatic item is checked when no code page is stored, which is
                        // either null or an empty string. Choosing it sets CodePage to null.
                        Checked = string.IsNullOrEmpty(editSubtitleController.CodePage)
                    },
                    new ToolStripSeparator()
                };
                var charsetItems = XmlCharset.Instance.CharSets
                    .Select(charset =>
                    {
                        // A charset with no encodings produces null, and the Where below drops it,
                        // so empty groups never appear.
                        if (charset.Encodings == null || charset.Encodings.Length == 0)
                            return (ToolStripItem)null;
                        var menuItem = new ToolStripMenuItem(Lang.Get(string.Format("charset_{0}", charset.Key)), null,
                            charset.Encodings.Select(encoding => (ToolStripItem)new ToolStripMenuItem(encoding.Name, null,
                                (o, eventArgs) => editSubtitleController.CodePage = encoding.CodecPage)
                            {
                                // Code pages are compared without regard to case, so a stored
                                // value differing only in letter case still gets its check mark.
                                Checked = string.Equals(encoding.CodecPage, editSubtitleController.CodePage, StringComparison.OrdinalIgnoreCase)
                            }).ToArray());
                        // A group item is checked when any of its encodings is checked, which
                        // marks the group holding the current code page.
                        menuItem.Checked = menuItem.DropDownItems.OfType<ToolStripMenuItem>().Any(item => item.Checked);
                        return menuItem;
                    })
                    .Where(item => item != null);
                // The finished menu shows the automatic item, a separator, then one submenu per
                // charset that has encodings.
                menu.Items.AddRange(fixedItems.Concat(charsetItems).ToArray());
                // The menu is anchored at the button's bottom-right corner and opens below and to
                // the left, so its right edge lines up with the button's.
                menu.Show(control, new Point(control.Width, control.Height), ToolStripDropDownDirection.BelowLeft);
            };
            ToolTip.SetToolTip(_btSubtitleCharset, Lang.Get("subtitle_select_charset"));
            panelSubtitleFile.Controls.AddRange(new Control[] { panelSubtitlePath, btSubtitleAddFile, _btSubtitleSelectFont, _btSubtitleCharset });
            tableSubtitle.Controls.Add(panelSubtitleFile, 0, 1);
            tableSubtitle.SetColumnSpan(panelSubtitleFile, 3);

            var lblSubtitleSearch = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.BottomLeft,
                Text = Lang.Get("search")
            };
            lblSubtitleSearch.MouseDown += OnMouseDownHandler;
            lblSubtitleSearch.MouseMove += OnMouseMoveHandler;
            tableSubtitle.Controls.Add(lblSubtitleSearch, 0, 2);
            tableSubtitle.SetColumnSpan(lblSubtitleSearch, 3);

            btSubtitleSearch = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(2, 0, 0, 0),
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                DisableForeColor = Color.FromArgb(110, 119, 132),
                Text = Lang.Get("search_subtitle"),
                TextAlign = ContentAlignment.MiddleCenter,
                Font = GlobalFonts.Font12Bold
            };
            btSubtitleSearch.Click += (sender, args) =>
            {
                // Any exception from the subtitle search is logged and swallowed, so a failed
                // search leaves the form open and usable.
                try
                {
                    ConversionTask.EditSubtitleController.SearchSubtitle();
                }
                catch (Exception e)
                {
                    Log.E(e);
                }
            };
            tableSubtitle.Controls.Add(btSubtitleSearch, 0, 3);
            tableSubtitle.SetColumnSpan(btSubtitleSearch, 3);

            lblSubtitleStyle = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                NormalForeColor = Color.FromArgb(126, 130, 135),
                DisableForeColor = Color.FromArgb(110, 119, 132),
                TextAlign = ContentAlignment.BottomLeft,
                Text = Lang.Get("subtitle_style")
            };
            lblSubtitleStyle.MouseDown += OnMouseDownHandler;
            lblSubtitleStyle.MouseMove += OnMouseMoveHandler;
            tableSubtitle.Controls.Add(lblSubtitleStyle, 0, 4);
            tableSubtitle.SetColumnSpan(lblSubtitleStyle, 3);

            // The subtitle style box receives the shared mouse handlers directly, like the passive
            // panels and labels.
            _comboBoxSubtitleStyle = new UCComboBoxSubtitleStyles()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 2, 0, 2),
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(255, 255, 255),
                DisableForeColor = Color.FromArgb(110, 119, 132),
                CornerRadiusDropDown = new ArcRadiusF(4.5f),
                NormalBackColorDropDown = Color.FromArgb(78, 90, 108),
                HoverBackColorDropDown = Color.FromArgb(39, 111, 153),
                DownBackColorDropDown = Color.FromArgb(53, 127, 171),
                NormalForeColorDropDown = Color.FromArgb(205, 207, 210),
                HoverForeColorDropDown = Color.FromArgb(255, 255, 255),
                DownForeColorDropDown = Color.FromArgb(255, 255, 255),
                ArrowImage = Resources.Images.arrow_single
            };
            _comboBoxSubtitleStyle.MouseDown += OnMouseDownHandler;
            _comboBoxSubtitleStyle.MouseMove += OnMouseMoveHandler;
            tableSubtitle.Controls.Add(_comboBoxSubtitleStyle, 0, 5);
            tableSubtitle.SetColumnSpan(_comboBoxSubtitleStyle, 3);

            var panelSubtitleTransparency = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                RowCount = 2,
                ColumnCount = 3
            };
            panelSubtitleTransparency.MouseDown += OnMouseDownHandler;
            panelSubtitleTransparency.MouseMove += OnMouseMoveHandler;
            panelSubtitleTransparency.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            panelSubtitleTransparency.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
            panelSubtitleTransparency.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelSubtitleTransparency.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelSubtitleTransparency.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableSubtitle.Controls.Add(panelSubtitleTransparency, 0, 6);
            tableSubtitle.SetColumnSpan(panelSubtitleTransparency, 3);

            lblSubtitleTransparencyCaption = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                NormalForeColor = Color.FromArgb(126, 130, 135),
                DisableForeColor = Color.FromArgb(110, 119, 132),
                TextAlign = ContentAlignment.BottomLeft,
                Text = Lang.Get("transparency")
            };
            lblSubtitleTransparencyCaption.MouseDown += OnMouseDownHandler;
            lblSubtitleTransparencyCaption.MouseMove += OnMouseMoveHandler;
            panelSubtitleTransparency.Controls.Add(lblSubtitleTransparencyCaption, 0, 0);
            panelSubtitleTransparency.SetColumnSpan(lblSubtitleTransparencyCaption, 3);

            lblSubtitleTransparency0 = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                NormalForeColor = Color.FromArgb(126, 130, 135),
                DisableForeColor = Color.FromArgb(110, 119, 132),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "0"
            };
            lblSubtitleTransparency0.MouseDown += OnMouseDownHandler;
            lblSubtitleTransparency0.MouseMove += OnMouseMoveHandler;
            panelSubtitleTransparency.Controls.Add(lblSubtitleTransparency0, 0, 1);

            lblSubtitleTransparency100 = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                NormalForeColor = Color.FromArgb(126, 130, 135),
                DisableForeColor = Color.FromArgb(110, 119, 132),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "100"
            };
            lblSubtitleTransparency100.MouseDown += OnMouseDownHandler;
            lblSubtitleTransparency100.MouseMove += OnMouseMoveHandler;
            panelSubtitleTransparency.Controls.Add(lblSubtitleTransparency100, 2, 1);

            // Subtitle transparency runs from 0 to 100 and writes the controller's Transparency on
            // every change.
            _trackBarSubtitleTransparency = new WImageTrackBar()
            {
                Dock = DockStyle.Fill,
                MinValue = 0,
                MaxValue = 100,
                JumpToMouse = true,
                FloatValue = true,
                FloatValueFont = GlobalFonts.Font9,
                FloatValueFontColor = Color.White,
                ThumbImage = Resources.Images.edit_effect_control,
                TrackImageHigh = Resources.Images.edit_effect_control_bg,
                TrackImageLow = Resources.Images.edit_effect_control_bar,
                SliderScaleRectangle = new Rectangle(3, 0, 3, 0)
            };
            _trackBarSubtitleTransparency.ValueChanged += (sender, args) =>
                ConversionTask.EditSubtitleController.Transparency = ((WImageTrackBar)sender).Value;
            panelSubtitleTransparency.Controls.Add(_trackBarSubtitleTransparency, 1, 1);

            var panelSubtitlePosition = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                RowCount = 2,
                ColumnCount = 3
            };
            panelSubtitlePosition.MouseDown += OnMouseDownHandler;
            panelSubtitlePosition.MouseMove += OnMouseMoveHandler;
            panelSubtitlePosition.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            panelSubtitlePosition.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
            panelSubtitlePosition.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelSubtitlePosition.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelSubtitlePosition.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableSubtitle.Controls.Add(panelSubtitlePosition, 0, 7);
            tableSubtitle.SetColumnSpan(panelSubtitlePosition, 3);

            lblSubtitlePositionCaption = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                NormalForeColor = Color.FromArgb(126, 130, 135),
                DisableForeColor = Color.FromArgb(110, 119, 132),
                TextAlign = ContentAlignment.BottomLeft,
                Text = Lang.Get("position")
            };
            lblSubtitlePositionCaption.MouseDown += OnMouseDownHandler;
            lblSubtitlePositionCaption.MouseMove += OnMouseMoveHandler;
            panelSubtitlePosition.Controls.Add(lblSubtitlePositionCaption, 0, 0);
            panelSubtitlePosition.SetColumnSpan(lblSubtitlePositionCaption, 3);

            lblSubtitlePosition0 = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                NormalForeColor = Color.FromArgb(126, 130, 135),
                DisableForeColor = Color.FromArgb(110, 119, 132),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "0"
            };
            lblSubtitlePosition0.MouseDown += OnMouseDownHandler;
            lblSubtitlePosition0.MouseMove += OnMouseMoveHandler;
            panelSubtitlePosition.Controls.Add(lblSubtitlePosition0, 0, 1);

            lblSubtitlePosition100 = new WImageLabel()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                NormalForeColor = Color.FromArgb(126, 130, 135),
                DisableForeColor = Color.FromArgb(110, 119, 132),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = "100"
            };
            lblSubtitlePosition100.MouseDown += OnMouseDownHandler;
            lblSubtitlePosition100.MouseMove += OnMouseMoveHandler;
            panelSubtitlePosition.Controls.Add(lblSubtitlePosition100, 2, 1);

            // Subtitle position runs from 0 to 100 and writes the numeric PositionValue. The
            // top/middle/bottom choice below is written separately to Position.
            _trackBarSubtitlePosition = new WImageTrackBar()
            {
                Dock = DockStyle.Fill,
                MinValue = 0,
                MaxValue = 100,
                JumpToMouse = true,
                FloatValue = true,
                FloatValueFont = GlobalFonts.Font9,
                FloatValueFontColor = Color.White,
                ThumbImage = Resources.Images.edit_effect_control,
                TrackImageHigh = Resources.Images.edit_effect_control_bg,
                TrackImageLow = Resources.Images.edit_effect_control_bar,
                SliderScaleRectangle = new Rectangle(3, 0, 3, 0)
            };
            _trackBarSubtitlePosition.ValueChanged += (sender, args) =>
                ConversionTask.EditSubtitleController.PositionValue = ((WImageTrackBar)sender).Value;
            panelSubtitlePosition.Controls.Add(_trackBarSubtitlePosition, 1, 1);

            var panelSubtitlePositionButtons = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(2, 0, 0, 0),
                ColumnCount = 3
            };
            panelSubtitlePositionButtons.MouseDown += OnMouseDownHandler;
            panelSubtitlePositionButtons.MouseMove += OnMouseMoveHandler;
            panelSubtitlePositionButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelSubtitlePositionButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panelSubtitlePositionButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableSubtitle.Controls.Add(panelSubtitlePositionButtons, 0, 8);
            tableSubtitle.SetColumnSpan(panelSubtitlePositionButtons, 3);

            // The three position radio buttons share one row in equal columns. Only the outer two
            // have rounded corners, and their inner borders act as dividers.
            _rbSubtitlePositionTop = new WImageRadioButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                CornerRadius = new ArcRadiusF(4.5f, 0f, 4.5f, 0f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(62, 72, 85),
                DownBackColor = Color.FromArgb(57, 66, 78),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                DisableForeColor = Color.FromArgb(110, 119, 132),
                BorderColor = Color.FromArgb(62, 72, 85),
                BorderSides = AnchorStyles.Right,
                Text = Lang.Get("top_position"),
                TextAlign = ContentAlignment.MiddleCenter
            };

            _rbSubtitlePositionMiddle = new WImageRadioButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(62, 72, 85),
                DownBackColor = Color.FromArgb(57, 66, 78),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                DisableForeColor = Color.FromArgb(110, 119, 132),
                BorderColor = Color.FromArgb(62, 72, 85),
                BorderSides = AnchorStyles.Left | AnchorStyles.Right,
                Text = Lang.Get("middle_position"),
                TextAlign = ContentAlignment.MiddleCenter
            };

            rbSubtitlePositionBottom = new WImageRadioButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                CornerRadius = new ArcRadiusF(0f, 4.5f, 0f, 4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(62, 72, 85),
                DownBackColor = Color.FromArgb(57, 66, 78),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                DisableForeColor = Color.FromArgb(110, 119, 132),
                BorderColor = Color.FromArgb(62, 72, 85),
                BorderSides = AnchorStyles.Left,
                Text = Lang.Get("bottom_position"),
                TextAlign = ContentAlignment.MiddleCenter
            };
            panelSubtitlePositionButtons.Controls.AddRange(new Control[] { _rbSubtitlePositionTop, _rbSubtitlePositionMiddle, rbSubtitlePositionBottom });

            EventHandler subtitlePositionChanged = (sender, args) =>
                ConversionTask.EditSubtitleController.Position = _rbSubtitlePositionTop.Checked ? 2 : _rbSubtitlePositionMiddle.Checked ? 1 : 0;
            // All three buttons share one handler, which fires on both the unchecked and the newly
            // checked button. The second call sees the final state.
            _rbSubtitlePositionTop.CheckedChanged += subtitlePositionChanged;
            _rbSubtitlePositionMiddle.CheckedChanged += subtitlePositionChanged;
            rbSubtitlePositionBottom.CheckedChanged += subtitlePositionChanged;

            // The subtitle delay caption and input are created hidden in row 10.
            var lblSubtitleDelay = new WImageLabel()
            {
                Visible = false,
                Dock = DockStyle.Fill,
                AutoSize = true,
                Padding = new Padding(0, 0, 0, 2),
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleLeft,
                Text = Lang.Get("synchronize") + ":"
            };
            lblSubtitleDelay.MouseDown += OnMouseDownHandler;
            lblSubtitleDelay.MouseMove += OnMouseMoveHandler;
            tableSubtitle.Controls.Add(lblSubtitleDelay, 0, 10);

            _timeSubtitleDelay = new WUCUpDownTimeDelay(scale)
            {
                Visible = false,
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 5, 0, 5)
            };
            // The delay value is narrowed to int with Convert.ToInt32 before it is stored in
            // Sdelay.
            _timeSubtitleDelay.ValueChanged += (sender, args) =>
                ConversionTask.EditSubtitleController.Sdelay = Convert.ToInt32(args.Data);
            tableSubtitle.Controls.Add(_timeSubtitleDelay, 1, 10);
            tableSubtitle.SetColumnSpan(_timeSubtitleDelay, 2);

            var btSubtitleReset = new WImageButtonRoundCorner()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                Text = Lang.Get("reset"),
                Font = GlobalFonts.Font12Bold,
                NormalImage = Resources.Images.edit_reset,
                HoverImage = Resources.Images.edit_reset_hover
            };
            tableSubtitle.Controls.Add(btSubtitleReset, 2, 12);
            // The subtitle reset goes straight to the controller's Reset.
            btSubtitleReset.Click += (sender, args) => ConversionTask.EditSubtitleController.Reset();
            panelSubtitle.Controls.Add(tableSubtitle);

            PropertyChangedEventHandler editTrimControllerOnPropertyChanged = this.editTrimControllerOnPropertyChanged;
            PropertyChangedEventHandler editAdjustControllerOnPropertyChanged = this.editAdjustControllerOnPropertyChanged;
            PropertyChangedEventHandler editEffectControllerOnPropertyChanged = this.editEffectControllerOnPropertyChanged;
            PropertyChangedEventHandler editWatermarkControllerOnPropertyChanged = this.editWatermarkControllerOnPropertyChanged;
            PropertyChangedEventHandler editSubtitleControllerOnPropertyChanged = this.editSubtitleControllerOnPropertyChanged;
            // The three hook handlers are stored in fields as fixed delegate instances, so later
            // code can refer to these exact instances.
            mouseHookerWatermarkOnMouseMove = OnMouseHookerWatermarkMouseMove;
            mouseHookerWatermarkOnMouseDown = OnMouseHookerWatermarkMouseDown;
            mouseHookerWatermarkOnMouseUp = OnMouseHookerWatermarkMouseUp;

            // Load, FormClosed, the dialog key press and Shown go to named handlers. FormClosed
            // gets a second handler below, and the two run in subscription order.
            Load += OnFormEditLoad;
            FormClosed += OnFormEditClosed;
            DialogKeyPress += OnFormEditDialogKeyPress;
            Shown += OnFormEditShown;
            // The closing handler always ends crop editing first. It then asks to save unless the
            // form is already closing with OK.
            FormClosing += (sender, args) =>
            {
                ConversionTask.EditAdjustController.IsEditingCrop = false;
                if (DialogResult != DialogResult.OK)
                {
                    switch (WMessageBox.Show(Lang.Get("save_change_confirm"), Lang.Get("confirm"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
                    {
                        // Cancel aborts the close. If playback had been stopped internally, it is
                        // restarted, so the user returns to the same playing state.
                        case DialogResult.Cancel:
                            args.Cancel = true;
                            if (InnerStopped)
                                Play = true;
                            return;
                        // Yes turns the close into an OK result, so the caller treats the edits as
                        // accepted.
                        case DialogResult.Yes:
                            DialogResult = DialogResult.OK;
                            return;
                    }
                    // No, or any other answer, closes with a Cancel result.
                    DialogResult = DialogResult.Cancel;
                }
            };
            // The release handler is subscribed after OnFormEditClosed, so it runs second when the
            // form closes.
            FormClosed += OnFormEditClosedRelease;
            this.SizeChanged += (sender, args) =>
            {
                // Assigning WindowState to itself is kept as a step of every resize. The margin
                // that follows gives the player a 2-pixel left margin only while maximized.
                WindowState = WindowState;
                _player.Margin = WindowState == FormWindowState.Maximized ? new Padding(2, 0, 0, 0) : Padding.Empty;
            };
            // Title changes go to OnFormEditTextChanged.
            this.TextChanged += OnFormEditTextChanged;

            this.ResumeLayout();
            // The base call comes after every child exists and layout has resumed.
            base.OnCreateControl();
        }
    }
}
