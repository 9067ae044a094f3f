/*
 * Builds a floating, always-on-top toolbar for a running recording. Its caption is painted by the
 * form itself and shows the paused or recording state with the elapsed time. The toolbar offers
 * pause/resume, stop, mute and volume controls, an optional webcam toggle, and a panel that
 * expands to hold drawing tools driving a separate RecEditForm layer. Controls and handlers are
 * created as locals in OnCreateControl and reached later only through the lambdas that capture
 * them. Recorder callbacks are brought onto the UI thread and all pass through one UpdateControls
 * closure that remembers the last paused flag and time. The Editing property ties together the
 * edit button, the window height and the drawing layer, while move, resize and visibility changes
 * keep that layer's ControlRegion matched to the toolbar.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.ScreenRecorder;
using Zenvitor.ScreenRecorder.Controls;
using Zenvitor.ScreenRecorder.Recording.Edit;
using Zenvitor.Utils.Record;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Resources;

namespace Zenvitor.VideoConverter.SubForm
{
    /// <summary>
    /// Window for one recording toolbar. The constructor sets only the window style, the VU meter
    /// and region tracking. The visible layout, the recorder subscriptions and the language hooks
    /// are all built on first control creation and removed again in FormClosed.
    /// </summary>
    internal class FormRecordToolbarVideo : WFormBase
    {
        /// <summary>
        /// Fixed at construction. When false, column 5 of the toolbar gets an empty zero-width
        /// placeholder instead of the webcam split button, and no webcam menu or tooltip is
        /// created.
        /// </summary>
        private readonly bool _hasWebcam;

        /// <summary>
        /// Drawing layer driven by the edit tools. It is created with the toolbar, made owned by it
        /// and hidden during Load, shown only while Editing is true, and closed through DoClose
        /// when the toolbar closes.
        /// </summary>
        private readonly RecEditForm _editForm = new RecEditForm();

        /// <summary>
        /// Starts true because the setter only reacts to a real change. This lets the Load
        /// handler's Editing = false run the full path, which hides the drawing layer and shrinks
        /// the window to its compact height.
        /// </summary>
        private bool _editing = true;

        /// <summary>
        /// Public and created in the constructor, so it exists before OnCreateControl places it in
        /// column 2 of the control row. During Load it is handed to Rec.Options as the audio
        /// feedback display when no audio input is in use.
        /// </summary>
        public readonly PictureBox AudioVuMeter;

        /// <summary>
        /// hasWebcam defaults to true. The window starts as a topmost fixed dialog, centred, with
        /// the paused caption. The handlers below keep _editForm.ControlRegion equal to the
        /// toolbar's bounds, which are screen coordinates for a top-level form.
        /// </summary>
        public FormRecordToolbarVideo(bool hasWebcam = true)
        {
            _hasWebcam = hasWebcam;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            TopMost = true;
            BackColor = Color.White;
            // Initial caption only. Once the recorder starts or reports progress, UpdateControls
            // replaces it with the state word and the elapsed time.
            Text = Lang.Get("RecRecordPaused");
            // No edit region until a caller sets one. The current value is copied to the drawing
            // layer each time Editing turns on.
            EditRegion = Rectangle.Empty;

            AudioVuMeter = new WImagePictureBox
            {
                Dock = DockStyle.Fill,
                Width = 26,
                Margin = new Padding(16, 10, 16, 10)
            };

            if (_editForm != null)
            {
                // Each move republishes the toolbar rectangle so the drawing layer's ControlRegion
                // follows the window.
                LocationChanged += (a, b) =>
                {
                    if (_editForm != null)
                    {
                        _editForm.ControlRegion = new Rectangle(Location, Size);
                    }
                };
                // A resize republishes the rectangle too, and this also covers the height change
                // made when Editing flips.
                SizeChanged += (a, b) =>
                {
                    if (_editForm != null)
                    {
                        _editForm.ControlRegion = new Rectangle(Location, Size);
                    }
                };
                // While the toolbar is hidden, the region is cleared to Rectangle.Empty rather
                // than left at the last bounds. It comes back as soon as the toolbar is visible
                // again.
                VisibleChanged += (a, b) =>
                {
                    if (_editForm != null)
                    {
                        _editForm.ControlRegion = Visible
                            ? new Rectangle(Location, Size)
                            : Rectangle.Empty;
                    }
                };
            }
        }

        /// <summary>
        /// Private signal raised after Editing really changes. Its single subscriber, added in
        /// OnCreateControl, resizes the window and shows or hides the drawing layer.
        /// </summary>
        private event EventHandler EditingChanged;

        public Rectangle EditRegion { get; set; }

        /// <summary>
        /// Raised by the SelectedWebcam setter with the previous and the new device. It reuses the
        /// event-args type declared on FormRecordToolbarWebcam.
        /// </summary>
        public event EventHandler<FormRecordToolbarWebcam.SelectedWebcamChangedEventArgs> SelectedWebcamChanged;

        private WebCamDevice _selectedWebcam;

        /// <summary>
        /// The event fires only when != reports a different value, so assigning the same device, or
        /// null when already null, is silent. Inside this toolbar the webcam button toggles it
        /// between null and the checked menu device.
        /// </summary>
        public WebCamDevice SelectedWebcam
        {
            get { return _selectedWebcam; }
            set
            {
                if (_selectedWebcam != value)
                {
                    var oldValue = _selectedWebcam;
                    _selectedWebcam = value;
                    // The delegate is copied to a local before the null check and the call, so an
                    // unsubscribe between the two cannot leave a null to invoke.
                    var handler = SelectedWebcamChanged;
                    if (handler != null)
                    {
                        handler(this,
                            new FormRecordToolbarWebcam.SelectedWebcamChangedEventArgs(oldValue, SelectedWebcam));
                    }
                }
            }
        }

        /// <summary>
        /// Each real change sends two notifications. OnPropertyChanged reports Editing for data
        /// binding, which the edit button's Checked binding relies on. EditingChanged then drives
        /// the resize and the showing or hiding of the drawing layer.
        /// </summary>
        public bool Editing
        {
            get { return _editing; }
            set
            {
                if (_editing != value)
                {
                    _editing = value;
                    OnPropertyChanged(() => Editing);
                    var handler = EditingChanged;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Size used before Load. The Load handler's Editing change replaces the height with a
        /// DPI-scaled 72 or 154, so only the width is kept from here.
        /// </summary>
        protected override Size DefaultSize
        {
            get { return new Size(376, 190); }
        }

        /// <summary>
        /// Builds the whole UI between SuspendLayout and ResumeLayout so that the many Controls.Add
        /// calls lay out once. Every Load and FormClosed handler is also attached here, because the
        /// controls they touch exist only as locals of this method.
        /// </summary>
        protected override void OnCreateControl()
        {
            SuspendLayout();

            // main
            var mainPanel = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 2
            };
            // Row 0 is a fixed 30-unit caption strip, and row 1 takes all the remaining height for
            // the controls and the edit area.
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            // The base form's mouse-down and mouse-move handlers are attached to the panels and
            // passive controls throughout. This lets a press on empty toolbar space reach them
            // instead of stopping at a child control.
            mainPanel.MouseDown += OnMouseDownHandler;
            mainPanel.MouseMove += OnMouseMoveHandler;
            Controls.Add(mainPanel);

            // title
            var panelUp = new WImagePanel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(72, 84, 100),
                BorderColor = Color.FromArgb(85, 99, 118),
                BorderSides = AnchorStyles.Bottom
            };
            panelUp.MouseDown += OnMouseDownHandler;
            panelUp.MouseMove += OnMouseMoveHandler;
            // The caption is drawn here: the form icon in an 18-unit square at (7,7) and the
            // current Text at (30,8). Both are drawn under the transform set by the ScaleTransform
            // extension, which is reset afterwards so no later drawing inherits it.
            panelUp.Paint += (sender, args) =>
            {
                var g = args.Graphics;
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                g.ScaleTransform(sender as Control);
                // Icon.ToBitmap makes a new bitmap on every paint, so it is disposed right after
                // drawing.
                using (var bmp = Icon.ToBitmap())
                {
                    g.DrawImage(bmp, new Rectangle(7, 7, 18, 18));
                }
                using (var brush = new SolidBrush(Color.FromArgb(216, 242, 254)))
                {
                    g.DrawString(Text, GlobalFonts.Font12BoldFixed, brush, new Point(30, 8));
                }
                g.ResetTransform();
            };
            mainPanel.Controls.Add(panelUp, 0, 0);

            // title button
            var btMin = new WImageButton
            {
                TabStop = false,
                Bounds = new Rectangle(panelUp.Right - 29 - 28, panelUp.Top + 1, 28, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                NormalImage = Images.min_normal,
                DownImage = Images.min_down,
                HoverImage = Images.min_hover
            };
            // Minimise only changes WindowState. Editing and the drawing layer are left as they
            // are.
            btMin.Click += (sender, args) => { WindowState = FormWindowState.Minimized; };
            // Close sits 29 units from panelUp's right edge and minimise sits 28 units further
            // left. The Top|Right anchor keeps both pinned to that edge when the docked panel is
            // stretched later.
            var btClose = new WImageButton
            {
                TabStop = false,
                Bounds = new Rectangle(panelUp.Right - 29, panelUp.Top + 1, 28, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                NormalImage = Images.close_normal,
                DownImage = Images.close_down,
                HoverImage = Images.close_hover
            };
            // This hides the toolbar rather than closing it, so the recorder subscriptions stay
            // attached. Editing is turned off first, which clears and hides the drawing layer
            // before the window disappears.
            btClose.Click += (sender, args) =>
            {
                Editing = false;
                Hide();
            };
            panelUp.Controls.AddRange(new Control[] { btMin, btClose });

            // toolbar
            var panelDown = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 8,
                RowCount = 3
            };
            panelDown.MouseDown += OnMouseDownHandler;
            panelDown.MouseMove += OnMouseMoveHandler;
            // Row 0 is the 44-unit control strip, row 1 is a zero-height spacer, and row 2 takes
            // the rest for the edit panel, which spans all 8 columns. Columns 0–6 size to their
            // controls and column 7 takes the spare width.
            panelDown.RowStyles.Add(new RowStyle(SizeType.Absolute, 44));
            panelDown.RowStyles.Add(new RowStyle(SizeType.Absolute, 0));
            panelDown.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panelDown.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelDown.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelDown.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelDown.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelDown.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelDown.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelDown.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelDown.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            mainPanel.Controls.Add(panelDown, 0, 1);

            // button play/pause
            var btPlay = new WImageCheckBox
            {
                Appearance = Appearance.Button,
                TabStop = false,
                AutoCheck = false,
                AcceptReturn = false,
                AcceptSpace = false,
                Dock = DockStyle.Fill,
                Margin = new Padding(2, 0, 0, 0),
                Width = 44,
                NormalImageChecked = Images.recording_pause,
                NormalImage = Images.recording_start,
                HoverImageChecked = Images.recording_pause_hover,
                HoverImage = Images.recording_start_hover,
                DisableImageChecked = Images.recording_pause.GrayImage(),
                DisableImage = Images.recording_start.GrayImage()
            };
            // Text is bound to the button's own Checked value only to get a callback on each
            // Checked change. The Format handler sets the tooltip, showing pause while recording
            // and resume while paused, then sets the value to null so no caption text comes from
            // the binding.
            btPlay.AddDataBinding(control => control.Text, btPlay, control => control.Checked, true, DataSourceUpdateMode.Never)
                .Format += (sender, args) =>
                {
                    ToolTip.SetToolTip(btPlay, Convert.ToBoolean(args.Value) ? Lang.Get("pause") : Lang.Get("RecRecordResume"));
                    args.Value = null;
                };
            // The language event is static, so the handler is removed when the toolbar closes.
            Lang.CurrentLanguageChangedEventHandler playTextChanged = (sender, args) =>
            {
                // InvokeIfRequired marshals the update when the language event arrives on another
                // thread. The tooltip is rebuilt from the current Checked state, not from a stored
                // string.
                btPlay.InvokeIfRequired(new Action(() =>
                {
                    ToolTip.SetToolTip(btPlay, btPlay.Checked ? Lang.Get("pause") : Lang.Get("RecRecordResume"));
                }));
            };
            Lang.CurrentLanguageChanged += playTextChanged;
            FormClosed += (sender, args) => Lang.CurrentLanguageChanged -= playTextChanged;
            panelDown.Controls.Add(btPlay, 0, 0);

            // button stop
            var btStop = new WImageButton
            {
                TabStop = false,
                AcceptReturn = false,
                AcceptSpace = false,
                Dock = DockStyle.Fill,
                Width = 44,
                NormalImage = Images.recording_stop,
                HoverImage = Images.recording_stop_hover,
                DisableImage = Images.recording_stop.GrayImage()
            };
            // Stop sits in column 1. Its Disabled flag is always set together with btPlay's, by
            // OnRecStart, by the stop click and by OnRecStopping.
            panelDown.Controls.Add(btStop, 1, 0);

            // volume feedback
            AudioVuMeter.MouseDown += OnMouseDownHandler;
            AudioVuMeter.MouseMove += OnMouseMoveHandler;
            // The meter sits in column 2, between stop and mute, and forwards mouse presses like
            // the panels do.
            panelDown.Controls.Add(AudioVuMeter, 2, 0);

            // speaker
            var checkBox = new WImageCheckBox
            {
                Appearance = Appearance.Button,
                AcceptReturn = false,
                AcceptSpace = false,
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 10, 0, 10),
                Width = 24,
                NormalImage = Images.recording_sound,
                NormalImageChecked = Images.recording_sound_none,
                DisableImage = Images.recording_sound_none,
                HoverBackColor = Color.FromArgb(142, 213, 247),
                DownBackColor = Color.FromArgb(153, 204, 255)
            };
            // Checked means muted, shown by the 'sound none' image, which is also the disabled
            // image, so a toolbar without audio input looks muted. As with btPlay, the binding
            // only refreshes the tooltip: 'unmute' while muted and 'mute' otherwise.
            checkBox.AddDataBinding(control => control.Text, checkBox, control => control.Checked, true, DataSourceUpdateMode.Never)
                .Format += (sender, args) =>
                {
                    ToolTip.SetToolTip(checkBox, Convert.ToBoolean(args.Value) ? Lang.Get("unmute") : Lang.Get("mute"));
                    args.Value = null;
                };
            panelDown.Controls.Add(checkBox, 3, 0);

            // volume
            var tkbVolume = new VolumeTrackbar
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                Margin = new Padding(0, 16, 0, 0),
                Padding = Padding.Empty,
                Minimum = 0,
                Maximum = 100
            };
            // The trackbar is the one place the volume is applied. With enumAudioInput.Both the
            // same value goes to system audio (false) and to the microphone (true), and with None
            // neither call runs. The mute box then follows the value, and any level above 0 is
            // kept in checkBox.Tag as the level to restore.
            tkbVolume.ValueChanged += (sender, args) =>
            {
                var val = ((TrackBar)sender).Value;
                if (RecordEnv.UsingAudioInput == enumAudioInput.System || RecordEnv.UsingAudioInput == enumAudioInput.Both)
                {
                    FormRecordToolbarAudio.SetAudioVolume(val, false);
                }
                if (RecordEnv.UsingAudioInput == enumAudioInput.Microphone || RecordEnv.UsingAudioInput == enumAudioInput.Both)
                {
                    FormRecordToolbarAudio.SetAudioVolume(val, true);
                }
                // Example: dragging to 60 with Both sets both volumes to 60, unchecks mute and
                // stores 60 in Tag. Dragging to 0 checks mute and leaves Tag at 60.
                checkBox.Checked = val <= 0;
                if (val > 0)
                {
                    checkBox.Tag = val;
                }
            };
            panelDown.Controls.Add(tkbVolume, 4, 0);
            // Mute works through the trackbar. Checking sets Value to 0 and unchecking restores
            // the level in Tag, so the ValueChanged handler above applies the audio change.
            // Convert.ToInt32(null) is 0, so with no level stored yet, unmuting yields 0.
            checkBox.CheckedChanged += (sender, args) =>
            {
                var btn = sender as CheckBox;
                if (btn != null)
                {
                    tkbVolume.Value = btn.Checked
                        ? 0
                        : Convert.ToInt32(btn.Tag);
                }
            };

            // webcam

            UCDropDownButton tsbtWebcams = null;
            if (_hasWebcam)
            {
                tsbtWebcams = new UCDropDownButton
                {
                    SplitMode = true,
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Margin = new Padding(12, 0, 0, 0),
                    Padding = new Padding(2, 6, 2, 6),
                    NormalImage = Images.recording_camera_add,
                    DisableImage = Images.recording_camera_none,
                    DropDownButtonImage = Images.recording_camera_arrow,
                    HoverBackColor = Color.FromArgb(142, 213, 247),
                    DownBackColor = Color.FromArgb(153, 204, 255)
                };
                // The main part of the split button toggles capture. With a webcam active it
                // clears SelectedWebcam. Otherwise it takes the device of the first checked menu
                // item whose Tag is a WebCamDevice, which stays null if no item qualifies. The
                // icon then shows 'remove' while a webcam is selected and 'add' otherwise.
                tsbtWebcams.ButtonClick += (sender, args) =>
                {
                    var btn = sender as UCDropDownButton;
                    if (btn != null)
                    {
                        SelectedWebcam = SelectedWebcam != null ? null : btn.DropDownItems.OfType<ToolStripMenuItem>().Where(item => item.Checked).Select(item => item.Tag as WebCamDevice).FirstOrDefault(device => device != null);
                        btn.NormalImage = SelectedWebcam == null ? Images.recording_camera_add : Images.recording_camera_remove;
                    }
                    else
                    {
                        // Reached only if the sender is not a UCDropDownButton. The selection is
                        // cleared and no image changes.
                        SelectedWebcam = null;
                    }
                };
                panelDown.Controls.Add(tsbtWebcams, 5, 0);
            }
            else
            {
                // A zero-width placeholder keeps column 5 filled, so the edit button stays in
                // column 6 whether or not a webcam button exists.
                panelDown.Controls.Add(new Control { Width = 0 }, 5, 0);
            }

            // button edit
            var btEdit = new WImageCheckBox
            {
                Appearance = Appearance.Button,
                Dock = DockStyle.Fill,
                Width = 44,
                HoverBackColor = Color.FromArgb(142, 213, 247),
                DownBackColor = Color.FromArgb(153, 204, 255),
                NormalImage = Images.recording_edit
            };
            // Checked follows this form's Editing property. The OnPropertyChanged update mode
            // writes the user's toggle back into Editing, which then raises EditingChanged and
            // resizes the window.
            btEdit.AddDataBinding(control => control.Checked, this, control => control.Editing, false, DataSourceUpdateMode.OnPropertyChanged);
            panelDown.Controls.Add(btEdit, 6, 0);

            // toolbar:edit
            var panelEdit = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 10,
                RowCount = 3,
                BackColor = Color.FromArgb(230, 244, 251)
            };
            panelEdit.MouseDown += OnMouseDownHandler;
            panelEdit.MouseMove += OnMouseMoveHandler;
            // Edit area layout. Row 0 (36 units) holds the seven tool boxes plus undo and clear in
            // columns 0–8. Row 1 (6 units) holds the indicator labels that draw the pointer under
            // the active tool. Row 2 holds the property panel, which spans all 10 columns, and
            // column 9 takes the spare width.
            panelEdit.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
            panelEdit.RowStyles.Add(new RowStyle(SizeType.Absolute, 6));
            panelEdit.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panelEdit.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelEdit.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelEdit.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelEdit.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelEdit.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelEdit.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelEdit.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelEdit.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelEdit.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelEdit.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panelDown.Controls.Add(panelEdit, 0, 2);
            panelDown.SetColumnSpan(panelEdit, 8);

            // edit:rectangle
            var btEditRectangle = new WImageCheckBoxRoundCorner
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(8, 6, 1, 0),
                Width = 32,
                Tag = EditMode.Rectangle,
                CornerRadius = new ArcRadiusF(2.0f),
                NormalImage = Images.recording_square,
                HoverImage = Images.recording_square_hover,
                NormalImageChecked = Images.recording_square_hover
            };
            // Each tool box carries its EditMode in Tag. onEditModeChanged reads only that Tag, so
            // the Tag alone decides which mode a click selects.
            panelEdit.Controls.Add(btEditRectangle, 0, 0);

            // edit:ellipse
            var btEditEllipse = new WImageCheckBoxRoundCorner
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 6, 1, 0),
                Width = 32,
                Tag = EditMode.Ellipse,
                CornerRadius = new ArcRadiusF(2.0f),
                NormalImage = Images.recording_ellipse,
                HoverImage = Images.recording_ellipse_hover,
                NormalImageChecked = Images.recording_ellipse_hover
            };
            // Ellipse tool, with the same Tag-driven pattern. The remaining tools differ only in
            // Tag, image and column.
            panelEdit.Controls.Add(btEditEllipse, 1, 0);

            // edit:line
            var btEditLine = new WImageCheckBoxRoundCorner
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 6, 1, 0),
                Width = 32,
                Tag = EditMode.Line,
                CornerRadius = new ArcRadiusF(2.0f),
                NormalImage = Images.recording_line,
                HoverImage = Images.recording_line_hover,
                NormalImageChecked = Images.recording_line_hover
            };
            panelEdit.Controls.Add(btEditLine, 2, 0);

            // edit:arrow
            var btEditArrow = new WImageCheckBoxRoundCorner
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 6, 1, 0),
                Width = 32,
                Tag = EditMode.Arrow,
                CornerRadius = new ArcRadiusF(2.0f),
                NormalImage = Images.recording_arrow,
                HoverImage = Images.recording_arrow_hover,
                NormalImageChecked = Images.recording_arrow_hover
            };
            panelEdit.Controls.Add(btEditArrow, 3, 0);

            // edit:brush
            var btEditBrush = new WImageCheckBoxRoundCorner
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 6, 1, 0),
                Width = 32,
                Tag = EditMode.Brush,
                CornerRadius = new ArcRadiusF(2.0f),
                NormalImage = Images.recording_brush,
                HoverImage = Images.recording_brush_hover,
                NormalImageChecked = Images.recording_brush_hover
            };
            panelEdit.Controls.Add(btEditBrush, 4, 0);

            // edit:highlighter
            var btEditHighlighter = new WImageCheckBoxRoundCorner
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 6, 1, 0),
                Width = 32,
                Tag = EditMode.Highlighter,
                CornerRadius = new ArcRadiusF(2.0f),
                NormalImage = Images.recording_marker_pen,
                HoverImage = Images.recording_marker_pen_hover,
                NormalImageChecked = Images.recording_marker_pen_hover
            };
            panelEdit.Controls.Add(btEditHighlighter, 5, 0);

            // edit:text
            var btEditText = new WImageCheckBoxRoundCorner
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 6, 1, 0),
                Width = 32,
                Tag = EditMode.Text,
                CornerRadius = new ArcRadiusF(2.0f),
                NormalImage = Images.recording_font,
                HoverImage = Images.recording_font_hover,
                NormalImageChecked = Images.recording_font_hover
            };
            panelEdit.Controls.Add(btEditText, 6, 0);

            // edit:undo
            var btEditUndo = new WImageButton
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(2, 6, 1, 0),
                Width = 32,
                NormalImage = Images.recording_back,
                HoverImage = Images.recording_back_hover,
                DownImage = Images.recording_back_hover
            };
            // Undo and clear act directly on the drawing layer. The clear button passes true to
            // RemoveAllElements, whereas leaving edit mode passes false and then also calls
            // ClearUndoRedoState.
            btEditUndo.Click += (sender, args) =>
            {
                if (_editForm != null)
                {
                    _editForm.Undo();
                }
            };
            panelEdit.Controls.Add(btEditUndo, 7, 0);

            // edit:clear
            var btEditClear = new WImageButton
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 6, 0, 0),
                Width = 32,
                NormalImage = Images.recording_eraser,
                HoverImage = Images.recording_eraser_hover,
                DownImage = Images.recording_eraser_hover
            };
            btEditClear.Click += (sender, args) =>
            {
                if (_editForm != null)
                {
                    _editForm.RemoveAllElements(true);
                }
            };
            panelEdit.Controls.Add(btEditClear, 8, 0);

            // Shared paint routine for the ten indicator labels in row 1. Every label draws a
            // bottom rule 2 × fontScale thick, so side by side they form one line. Only an enabled
            // label adds a white triangle, with its apex at the top and centred within the padded
            // width, and a half-base equal to the label height.
            PaintEventHandler onPaint = (sender, args) =>
            {
                var panel = sender as Control;
                if (panel != null)
                {
                    float scale, fontScale;
                    DpiEx.RefreshDpi(panel, out scale, out fontScale);

                    // draw-line-bottom
                    var rect = panel.ClientRectangle;
                    var g = args.Graphics;
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.PixelOffsetMode = PixelOffsetMode.Half;

                    using (var pen = new Pen(Color.FromArgb(208, 234, 247), 2.0f * fontScale))
                    {
                        g.DrawLine(pen, rect.Left, rect.Bottom, rect.Right, rect.Bottom);
                    }

                    // draw-arrow-triangle
                    if (panel.Enabled)
                    {
                        var panelPadding = panel.Padding;
                        var maxTriSide = rect.Height;
                        // Unscaled example: a label 40 wide and 6 high with padding 8 left and 1
                        // right has its centre at 8 + (40 − 9) × 0.5 = 23.5. The base corners are
                        // then (17.5, 6) and (29.5, 6), and the apex is (23.5, 0).
                        var tri1 = new PointF(rect.Left + panelPadding.Left + ((rect.Width - panelPadding.Left - panelPadding.Right) * 0.5f) - maxTriSide, rect.Bottom);
                        var tri2 = new PointF(rect.Left + panelPadding.Left + ((rect.Width - panelPadding.Left - panelPadding.Right) * 0.5f) + maxTriSide, rect.Bottom);
                        var tri3 = new PointF(rect.Left + panelPadding.Left + ((rect.Width - panelPadding.Left - panelPadding.Right) * 0.5f), rect.Top);
                        g.FillPolygon(Brushes.White, new[] { tri1, tri2, tri3 });
                    }
                }
            };

            // edit-property:rectangle
            var lblEditRectangleProperty = new WImageLabel
            {
                Dock = DockStyle.Fill,
                Width = 40,
                Padding = new Padding(8, 0, 1, 0),
                ExStyleTransparent = true
            };
            // Enabled follows the rectangle box's Checked state one way only (Never), so the
            // triangle appears only under the active tool. The extra left padding of 8 matches the
            // button's left margin of 8, which centres the pointer under the icon.
            lblEditRectangleProperty.AddDataBinding(control => control.Enabled, btEditRectangle, control => control.Checked, false, DataSourceUpdateMode.Never);
            lblEditRectangleProperty.Paint += onPaint;
            panelEdit.Controls.Add(lblEditRectangleProperty, 0, 1);

            // edit-property:ellipse
            var lblEditEllipseProperty = new WImageLabel
            {
                Dock = DockStyle.Fill,
                Width = 32,
                Padding = new Padding(0, 0, 1, 0),
                ExStyleTransparent = true
            };
            // The same one-way Enabled binding links each remaining tool label to its own button.
            lblEditEllipseProperty.AddDataBinding(control => control.Enabled, btEditEllipse, control => control.Checked, false, DataSourceUpdateMode.Never);
            lblEditEllipseProperty.Paint += onPaint;
            panelEdit.Controls.Add(lblEditEllipseProperty, 1, 1);

            // edit-property:line
            var lblEditLineProperty = new WImageLabel
            {
                Dock = DockStyle.Fill,
                Width = 32,
                Padding = new Padding(0, 0, 1, 0),
                ExStyleTransparent = true
            };
            lblEditLineProperty.AddDataBinding(control => control.Enabled, btEditLine, control => control.Checked, false, DataSourceUpdateMode.Never);
            lblEditLineProperty.Paint += onPaint;
            panelEdit.Controls.Add(lblEditLineProperty, 2, 1);

            // edit-property:arrow
            var lblEditArrowProperty = new WImageLabel
            {
                Dock = DockStyle.Fill,
                Width = 32,
                Padding = new Padding(0, 0, 1, 0),
                ExStyleTransparent = true
            };
            lblEditArrowProperty.AddDataBinding(control => control.Enabled, btEditArrow, control => control.Checked, false, DataSourceUpdateMode.Never);
            lblEditArrowProperty.Paint += onPaint;
            panelEdit.Controls.Add(lblEditArrowProperty, 3, 1);

            // edit-property:brush
            var lblEditBrushProperty = new WImageLabel
            {
                Dock = DockStyle.Fill,
                Width = 32,
                Padding = new Padding(0, 0, 1, 0),
                ExStyleTransparent = true
            };
            lblEditBrushProperty.AddDataBinding(control => control.Enabled, btEditBrush, control => control.Checked, false, DataSourceUpdateMode.Never);
            lblEditBrushProperty.Paint += onPaint;
            panelEdit.Controls.Add(lblEditBrushProperty, 4, 1);

            // edit-property:highlighter
            var lblEditHighlighterProperty = new WImageLabel
            {
                Dock = DockStyle.Fill,
                Width = 32,
                Padding = new Padding(0, 0, 1, 0),
                ExStyleTransparent = true
            };
            lblEditHighlighterProperty.AddDataBinding(control => control.Enabled, btEditHighlighter, control => control.Checked, false, DataSourceUpdateMode.Never);
            lblEditHighlighterProperty.Paint += onPaint;
            panelEdit.Controls.Add(lblEditHighlighterProperty, 5, 1);

            // edit-property:text
            var lblEditTextProperty = new WImageLabel
            {
                Dock = DockStyle.Fill,
                Width = 32,
                Padding = new Padding(0, 0, 1, 0),
                ExStyleTransparent = true
            };
            lblEditTextProperty.AddDataBinding(control => control.Enabled, btEditText, control => control.Checked, false, DataSourceUpdateMode.Never);
            lblEditTextProperty.Paint += onPaint;
            panelEdit.Controls.Add(lblEditTextProperty, 6, 1);

            // edit-property:undo
            var lblEditUndoProperty = new WImageLabel
            {
                Dock = DockStyle.Fill,
                Width = 32,
                Enabled = false,
                ExStyleTransparent = true
            };
            // The undo, clear and trailing width cells get no binding and start disabled, so they
            // draw only the bottom rule.
            lblEditUndoProperty.Paint += onPaint;
            panelEdit.Controls.Add(lblEditUndoProperty, 7, 1);

            // edit-property:clear
            var lblEditClearProperty = new WImageLabel
            {
                Dock = DockStyle.Fill,
                Width = 32,
                Enabled = false,
                ExStyleTransparent = true
            };
            lblEditClearProperty.Paint += onPaint;
            panelEdit.Controls.Add(lblEditClearProperty, 8, 1);

            // edit-property:width
            var lblEditWidthProperty = new WImageLabel
            {
                Dock = DockStyle.Fill,
                Width = 32,
                Enabled = false,
                ExStyleTransparent = true
            };
            lblEditWidthProperty.Paint += onPaint;
            panelEdit.Controls.Add(lblEditWidthProperty, 9, 1);

            // toolbar:edit:property
            var panelEditProperty = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 7,
                BackColor = Color.White
            };
            panelEditProperty.MouseDown += OnMouseDownHandler;
            panelEditProperty.MouseMove += OnMouseMoveHandler;
            // Columns 0–2 hold the width radios. Columns 3–4 hold the text icon and the font-size
            // list, which are hidden until Text mode. Column 5 holds the menu strip with the
            // colour box, and column 6 takes the spare width.
            panelEditProperty.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelEditProperty.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelEditProperty.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelEditProperty.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelEditProperty.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelEditProperty.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelEditProperty.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panelEdit.Controls.Add(panelEditProperty, 0, 2);
            panelEdit.SetColumnSpan(panelEditProperty, 10);

            // edit-property:width:thin
            var rbEditOptionThin = new WImageRadioButtonRoundCorner
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(10, 4, 2, 4),
                Width = 30,
                CornerRadius = new ArcRadiusF(2.0f),
                HoverBackColor = Color.FromArgb(230, 244, 251),
                DownBackColor = Color.FromArgb(230, 244, 251),
                NormalImage = Images.recording_pen_small
            };
            // Each width radio sets two values: the shared EditConfig.LineWidth from
            // RecorderConfig, and a highlighter width of 5, 12 or 20 for thin, middle and thick.
            // Only the radio becoming checked acts; the sibling being unchecked also fires
            // CheckedChanged and is ignored.
            rbEditOptionThin.CheckedChanged += (sender, args) =>
            {
                if (((RadioButton)sender).Checked)
                {
                    EditConfig.LineWidth = RecorderConfig.EditThinLineWidth;
                    RecorderConfig.EditHightlightBrushWidth = 5;
                }
            };
            panelEditProperty.Controls.Add(rbEditOptionThin, 0, 0);

            // edit-property:width:middle
            var rbEditOptionMiddle = new WImageRadioButtonRoundCorner
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(2, 4, 2, 4),
                Width = 30,
                CornerRadius = new ArcRadiusF(2.0f),
                HoverBackColor = Color.FromArgb(230, 244, 251),
                DownBackColor = Color.FromArgb(230, 244, 251),
                NormalImage = Images.recording_pen_middle
            };
            rbEditOptionMiddle.CheckedChanged += (sender, args) =>
            {
                if (((RadioButton)sender).Checked)
                {
                    EditConfig.LineWidth = RecorderConfig.EditMiddleLineWidth;
                    RecorderConfig.EditHightlightBrushWidth = 12;
                }
            };
            panelEditProperty.Controls.Add(rbEditOptionMiddle, 1, 0);

            // edit-property:width:thick
            var rbEditOptionThick = new WImageRadioButtonRoundCorner
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(2, 4, 3, 4),
                Width = 30,
                CornerRadius = new ArcRadiusF(2.0f),
                HoverBackColor = Color.FromArgb(230, 244, 251),
                DownBackColor = Color.FromArgb(230, 244, 251),
                NormalImage = Images.recording_pen_large
            };
            rbEditOptionThick.CheckedChanged += (sender, args) =>
            {
                if (((RadioButton)sender).Checked)
                {
                    EditConfig.LineWidth = RecorderConfig.EditThickLineWidth;
                    RecorderConfig.EditHightlightBrushWidth = 20;
                }
            };
            panelEditProperty.Controls.Add(rbEditOptionThick, 2, 0);

            // edit-property:text:image
            var lblTextA = new WImageLabel
            {
                Visible = false,
                Dock = DockStyle.Fill,
                Width = 36,
                Margin = new Padding(6, 0, 0, 0),
                Image = Images.recording_font
            };
            lblTextA.MouseDown += OnMouseDownHandler;
            lblTextA.MouseMove += OnMouseMoveHandler;
            // Font icon shown only in Text mode, in place of the width radios. It forwards mouse
            // presses like the panels do.
            panelEditProperty.Controls.Add(lblTextA, 3, 0);

            // edit-property:text:fontsize
            var comboBoxFontSize = new ComboBox
            {
                Visible = false,
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 6, 9, 0),
                Padding = Padding.Empty,
                Width = 62,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            // SelectedItem holds a boxed int, so the cast to int? yields the size. With no
            // selection it is null and the font size falls back to 18.
            comboBoxFontSize.SelectedIndexChanged += (o, eventArgs) =>
            {
                var val = comboBoxFontSize.SelectedItem as int?;
                EditConfig.FontSize = val != null ? val.GetValueOrDefault() : 18;
            };
            // Editing on the drawing layer is switched off while the list is open and switched
            // back on by DropDownClosed.
            comboBoxFontSize.DropDown += (a, b) =>
            {
                if (_editForm != null)
                {
                    _editForm.EnableEditOperation = false;
                }
            };
            comboBoxFontSize.DropDownClosed += (a, b) =>
            {
                if (_editForm != null)
                {
                    _editForm.EnableEditOperation = true;
                }
            };
            panelEditProperty.Controls.Add(comboBoxFontSize, 4, 0);

            // edit-property:text:color
            var tsColorEditCfg = new ToolStripColorBox
            {
                Dock = DockStyle.Fill,
                AutoSize = false,
                Margin = Padding.Empty,
                Padding = Padding.Empty
            };
            // One colour box serves two settings. In Highlighter mode a pick goes to
            // EditConfig.HighlightColor, and in every other mode, including no mode, it goes to
            // EditConfig.LineColor. The EditModeChanged handler reloads the box from the matching
            // setting whenever the tool changes.
            tsColorEditCfg.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "SelectedColor")
                {
                    if (_editForm != null && _editForm.EditMode == EditMode.Highlighter)
                    {
                        EditConfig.HighlightColor = tsColorEditCfg.SelectedColor;
                    }
                    else
                    {
                        EditConfig.LineColor = tsColorEditCfg.SelectedColor;
                    }
                }
            };
            // The colour picker uses the same bracketing as the font list: drawing-layer editing
            // is off between BeginChoosingColor and EndChoosingColor.
            tsColorEditCfg.BeginChoosingColor += (a, b) =>
            {
                if (_editForm != null)
                {
                    _editForm.EnableEditOperation = false;
                }
            };
            tsColorEditCfg.EndChoosingColor += (a, b) =>
            {
                if (_editForm != null)
                {
                    _editForm.EnableEditOperation = true;
                }
            };
            // The colour box is a ToolStrip item, so it is hosted in a 240-unit menu strip behind
            // a separator.
            var msEditCfg = new WImageMenuStrip
            {
                Dock = DockStyle.Fill,
                Width = 240,
                Margin = Padding.Empty,
                Padding = Padding.Empty
            };
            msEditCfg.MouseDown += OnMouseDownHandler;
            msEditCfg.MouseMove += OnMouseMoveHandler;
            msEditCfg.Items.AddRange(new ToolStripItem[]
            {
                new ToolStripSeparator(),
                tsColorEditCfg
            });
            panelEditProperty.Controls.Add(msEditCfg, 5, 0);

            // Layout resumes here. The code below only wires behaviour and adds no controls.
            ResumeLayout();

            // Captured by UpdateControls and kept between calls. A caller passes null for the flag
            // or a negative time to keep the previous value.
            bool lastPaused = false;
            long lastTime = 0;
            // Single place where play state and caption are refreshed. btPlay is checked whenever
            // the state is not paused, and Text gets the localized state word followed by the
            // time.
            Action<bool?, long> UpdateControls = (paused, time) =>
            {
                lastPaused = paused ?? lastPaused;
                lastTime = time < 0 ? lastTime : time;
                var span = TimeSpan.FromMilliseconds(lastTime);
                btPlay.Checked = !lastPaused;
                // Example: 3723456 ms is 1 h 2 min 3 s 456 ms, shown as the state word, two
                // spaces, then 01:02:03.456. Hours come from (int)TotalHours, so 90000000 ms
                // prints 25:00:00.000 rather than wrapping.
                Text = string.Format("{4}  {0:D2}:{1:D2}:{2:D2}.{3:D3}", (int)span.TotalHours, span.Minutes, span.Seconds, span.Milliseconds, lastPaused ? Lang.Get("RecRecordPaused") : Lang.Get("RecRecordRecording"));
            };

            // init event handler
            Rec.onStartEventHandler OnRecStart = delegate(string id)
            {
                // On start, play and stop are enabled and volume is enabled only if an audio input
                // is in use. The state switches to recording while the last known time is kept.
                this.InvokeIfRequired(new Action(() =>
                {
                    btPlay.Disabled = btStop.Disabled = false;
                    tkbVolume.Enabled = RecordEnv.UsingAudioInput != enumAudioInput.None;
                    UpdateControls(false, -1);
                }));
            };
            Rec.onErrorEventHandler OnRecError = delegate (string id, enumErrorCode code, string message)
            {
                // Any recorder error closes the toolbar, which runs the FormClosed cleanup.
                this.InvokeIfRequired(new Action(Close));
            };
            Rec.onRecordingEventHandler OnRecRecording = delegate (string id, long millisecond)
            {
                // Progress ticks pass null for the flag, so only the time changes. They go through
                // BeginInvokeIfRequired, while the other callbacks use InvokeIfRequired.
                this.BeginInvokeIfRequired(new Action(() => UpdateControls(null, millisecond)));
            };
            Rec.onPausedEventHandler OnRecPaused = delegate (string id, long millisecond)
            {
                // Pause carries the recorder's time, so the caption stops at the reported pause
                // position.
                this.InvokeIfRequired(new Action(() => UpdateControls(true, millisecond)));
            };
            Rec.onResumeEventHandler OnRecResumed = delegate (string id)
            {
                // Resume passes -1 and keeps the last reported time until the next tick arrives.
                this.InvokeIfRequired(new Action(() => UpdateControls(false, -1)));
            };
            Rec.onStoppingEventHandler OnRecStopping = delegate (string id, enumRecStopType type, string outputFile, long millisecond)
            {
                // On stopping, both buttons are disabled, the final time is shown and the toolbar
                // closes, which removes all subscriptions.
                this.InvokeIfRequired(new Action(() =>
                {
                    btPlay.Disabled = btStop.Disabled = true;
                    UpdateControls(false, millisecond);
                    Close();
                }));
            };
            // btPlay has AutoCheck off, so a click does not flip it and this handler does instead.
            // Unchecked means paused, so the click resumes: the caption is marked as recording,
            // ResumeRecording is called and the box is checked. A checked box does the reverse.
            // The caption updates before the recorder call returns, and later callbacks overwrite
            // it.
            btPlay.Click += (sender, args) =>
            {
                var btn = sender as CheckBox;
                if (btn != null && !btn.AutoCheck)
                {
                    if (btn.CheckState == CheckState.Unchecked)
                    {
                        UpdateControls(false, -1);
                        RecordProcessor.ResumeRecording();
                        btn.CheckState = CheckState.Checked;
                    }
                    else
                    {
                        UpdateControls(true, -1);
                        RecordProcessor.PauseRecording();
                        btn.CheckState = CheckState.Unchecked;
                    }
                }
            };
            // Both buttons are disabled before stopping and stay inert until OnRecStopping closes
            // the toolbar.
            btStop.Click += (sender, args) =>
            {
                btPlay.Disabled = btStop.Disabled = true;
                RecordProcessor.StopRecording();
            };
            // Shared by all seven tool boxes. With automatic toggling, Checked already holds the
            // new state when Click fires, so a checked box selects the mode in its Tag (None if
            // the Tag is null), and unchecking the active box returns to None. The EditModeChanged
            // handler added on Load then leaves at most one box checked.
            EventHandler onEditModeChanged = (sender, args) =>
            {
                if (_editForm != null)
                {
                    var btn = sender as CheckBox;
                    if (btn != null)
                    {
                        _editForm.EditMode = btn.Checked
                            ? (EditMode?)btn.Tag ?? EditMode.None
                            : EditMode.None;
                    }
                    else
                    {
                        _editForm.EditMode = EditMode.None;
                    }
                }
            };
            btEditRectangle.Click += onEditModeChanged;
            btEditEllipse.Click += onEditModeChanged;
            btEditLine.Click += onEditModeChanged;
            btEditArrow.Click += onEditModeChanged;
            btEditBrush.Click += onEditModeChanged;
            btEditHighlighter.Click += onEditModeChanged;
            btEditText.Click += onEditModeChanged;
            // Height switches between 154 and 72 units times the font scale from DpiEx.RefreshDpi;
            // at fontScale 1.5 that gives 231 or 108. Entering edit mode gives the layer the
            // current EditRegion and toolbar bounds before showing it. Leaving clears its elements
            // and undo/redo history and hides it, then shrinks the window.
            EditingChanged += (sender, args) =>
            {
                this.InvokeIfRequired(new Action(() =>
                {
                    float scale, fontScale;
                    DpiEx.RefreshDpi(this, out scale, out fontScale);
                    if (Editing)
                    {
                        Height = Convert.ToInt32(154 * fontScale);
                        if (_editForm != null)
                        {
                            _editForm.EditRegion = EditRegion;
                            _editForm.ControlRegion = new Rectangle(Location, Size);
                            _editForm.Show();
                        }
                    }
                    else
                    {
                        if (_editForm != null)
                        {
                            _editForm.RemoveAllElements(false);
                            _editForm.ClearUndoRedoState();
                            _editForm.Hide();
                        }
                        Height = Convert.ToInt32(72 * fontScale);
                    }
                }));
            };
            // When hotkeys are enabled, a key matching RecordingMute toggles the mute box. Its
            // CheckedChanged handler then zeroes or restores the volume. KeyData is passed in as
            // the argument when the action is posted.
            KeyEventHandler onHotKey = delegate (object sender, KeyEventArgs args)
            {
                if (Program.AppSettings.Hotkeys.Enabled)
                {
                    this.BeginInvokeIfRequired(new Action<Keys>(delegate (Keys key)
                    {
                        if (key == Program.AppSettings.Hotkeys.RecordingMute)
                        {
                            checkBox.Checked = !checkBox.Checked;
                        }
                    }), args.KeyData);
                }
            };

            // First Load handler, run after every control exists. Editing = false here collapses
            // the window because the field started true.
            Load += (sender, args) =>
            {
                Editing = false;

                // init volume
                tkbVolume.Enabled = RecordEnv.UsingAudioInput != enumAudioInput.None;
                // With no audio input, mute is disabled together with the trackbar. Otherwise the
                // trackbar and the restore level in Tag start from the stored volume. That volume
                // is read from the microphone only when the microphone is the sole input, and from
                // system audio in every other case, Both included.
                checkBox.Disabled = !tkbVolume.Enabled;
                if (tkbVolume.Enabled)
                {
                    checkBox.Tag = tkbVolume.Value = FormRecordToolbarAudio.GetAudioVolume(RecordEnv.UsingAudioInput == enumAudioInput.Microphone);
                }

                // Without an audio input, the meter box is registered with Rec.Options as the
                // feedback display with 5 bands, and the spectrum background is reset.
                if (!tkbVolume.Enabled)
                {
                    // init volume-feedback
                    Rec.Options.AudioFeedbackAlwaysDrawBackgroundColor = true;
                    Rec.Options.AudioFeedbackDisplayBox = AudioVuMeter;
                    Rec.Options.AudioFeedbackBandsCount = 5;
                    Rec.ResetVolumeSpectrumBackgroundColor();
                }

                // init edit-property
                if (EditConfig.LineWidth == RecorderConfig.EditMiddleLineWidth)
                {
                    // The width radio is chosen from the stored line width. Any value other than
                    // the middle or thick width falls through to thin, and checking thin writes
                    // the thin width and a highlighter width of 5 back through its handler.
                    rbEditOptionMiddle.Checked = true;
                }
                else if (EditConfig.LineWidth == RecorderConfig.EditThickLineWidth)
                {
                    rbEditOptionThick.Checked = true;
                }
                else
                {
                    rbEditOptionThin.Checked = true;
                }
                // The colour box starts from the line colour, since no tool is active yet.
                tsColorEditCfg.SelectedColor = EditConfig.LineColor;
                if (_editForm != null)
                {
                    // The toolbar becomes the owner of the drawing layer, which starts hidden
                    // until Editing turns on.
                    _editForm.Owner = this;
                    _editForm.Visible = false;
                    // When the drawing layer reports a new mode, each tool box is checked only if
                    // it matches that mode, so at most one stays checked. FreezePainting brackets
                    // the updates so the edit panel repaints once, and finally unfreezes it even
                    // if an update throws.
                    _editForm.EditModeChanged += (o, eventArgs) =>
                    {
                        if (_editForm != null && o == _editForm)
                        {
                            panelEdit.FreezePainting(true);
                            try
                            {
                                btEditRectangle.Checked = _editForm.EditMode == EditMode.Rectangle;
                                btEditEllipse.Checked = _editForm.EditMode == EditMode.Ellipse;
                                btEditLine.Checked = _editForm.EditMode == EditMode.Line;
                                btEditArrow.Checked = _editForm.EditMode == EditMode.Arrow;
                                btEditBrush.Checked = _editForm.EditMode == EditMode.Brush;
                                btEditHighlighter.Checked = _editForm.EditMode == EditMode.Highlighter;
                                btEditText.Checked = _editForm.EditMode == EditMode.Text;
                                // For a real tool, the property row swaps: Text shows the font
                                // icon and size list and hides the width radios, and other tools
                                // do the reverse. The colour box is reloaded from the setting that
                                // tool edits. With None the row is left unchanged.
                                if (_editForm.EditMode != EditMode.None)
                                {
                                    rbEditOptionThin.Visible = rbEditOptionMiddle.Visible = rbEditOptionThick.Visible = _editForm.EditMode != EditMode.Text;
                                    lblTextA.Visible = comboBoxFontSize.Visible = _editForm.EditMode == EditMode.Text;
                                    tsColorEditCfg.SelectedColor = _editForm.EditMode == EditMode.Highlighter
                                        ? EditConfig.HighlightColor
                                        : EditConfig.LineColor;
                                }
                            }
                            finally
                            {
                                panelEdit.FreezePainting(false);
                            }
                        }
                    };
                }

                // init webcam-list
                if (tsbtWebcams != null)
                {
                    // The webcam menu is created in the form's Components and gets one item per
                    // RecordEnv.WebCamDevices entry. Each item is tagged with its device, and the
                    // first starts checked.
                    tsbtWebcams.DropDownMenu = new ContextMenuStrip(Components);
                    tsbtWebcams.DropDownMenu.Items.AddRange(RecordEnv.WebCamDevices.Select((device, i) => new ToolStripMenuItem(device.Name, null, (o, eventArgs) =>
                    {
                        var item = o as ToolStripMenuItem;
                        if (item != null)
                        {
                            // Clicking an item checks it and unchecks its siblings, so the main
                            // button finds at most one checked device. Picking another item does
                            // not change a webcam that is already selected.
                            item.Owner.Items.OfType<ToolStripMenuItem>().ForEach(menuItem => { menuItem.Checked = menuItem == item; });
                        }
                    })
                    {
                        Tag = device,
                        Checked = i == 0
                    } as ToolStripItem).ToArray());
                    // With no devices, the whole webcam button is disabled.
                    tsbtWebcams.Enabled = tsbtWebcams.DropDownItems.Length > 0;
                }

                // init font-size
                var fontSizeList = new[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 28, 32, 36, 40, 44, 48, 56, 64, 72, 96 };
                // The list is refilled on each Load with fixed sizes from 8 to 96. They are boxed
                // as objects so that SelectedItem later casts back to int?.
                comboBoxFontSize.Items.Clear();
                comboBoxFontSize.Items.AddRange(fontSizeList.Cast<object>().ToArray());
                // The stored size is preselected. When it has no entry, the selection stays -1 and
                // both the config and the list are reset to 18; the boxed 18 equals the list
                // entry, so the list selects it. Example: a stored 15 becomes 18.
                comboBoxFontSize.SelectedIndex = fontSizeList.IndexOf(EditConfig.FontSize);
                if (comboBoxFontSize.SelectedIndex == -1)
                {
                    comboBoxFontSize.SelectedItem = EditConfig.FontSize = 18;
                }

                // init event handler
                Rec.onStart += OnRecStart;
                // Recorder and hotkey subscriptions are made on Load and each is removed in
                // FormClosed, so a closed toolbar receives no further callbacks.
                Rec.onError += OnRecError;
                Rec.onRecording += OnRecRecording;
                Rec.onPaused += OnRecPaused;
                Rec.onResume += OnRecResumed;
                Rec.onStopping += OnRecStopping;
                Program.MainForm.HotKey += onHotKey;
            };
            FormClosed += (sender, args) =>
            {
                // Cleanup mirrors the Load subscriptions one for one.
                Rec.onStart -= OnRecStart;
                Rec.onError -= OnRecError;
                Rec.onRecording -= OnRecRecording;
                Rec.onPaused -= OnRecPaused;
                Rec.onResume -= OnRecResumed;
                Rec.onStopping -= OnRecStopping;
                Program.MainForm.HotKey -= onHotKey;
                // The drawing layer ends with the toolbar (Mono does not close owned forms).
                _editForm.DoClose();
            };

            // language
            TextChanged += (sender, args) =>
            {
                // panelUp paints the caption, so every Text change, including each elapsed-time
                // tick, repaints that panel.
                panelUp.Invalidate();
            };

            // Sets every fixed tooltip from the current language. btPlay and the mute box are left
            // out because their tooltips depend on state and are set by their binding handlers.
            Action LoadText = () =>
            {
                ToolTip.SetToolTip(btMin, Lang.Get("main_tip_min"));
                ToolTip.SetToolTip(btClose, Lang.Get("main_tip_close"));
                ToolTip.SetToolTip(btStop, Lang.Get("stop"));
                ToolTip.SetToolTip(tkbVolume, Lang.Get("RecRecordVolume"));
                ToolTip.SetToolTip(btEdit, Lang.Get("edit"));
                ToolTip.SetToolTip(btEditRectangle, Lang.Get("RecPaintEditRectangle"));
                ToolTip.SetToolTip(btEditEllipse, Lang.Get("RecPaintEditEllipse"));
                ToolTip.SetToolTip(btEditLine, Lang.Get("RecPaintEditLine"));
                ToolTip.SetToolTip(btEditArrow, Lang.Get("RecPaintEditArrow"));
                ToolTip.SetToolTip(btEditBrush, Lang.Get("RecPaintEditPencil"));
                ToolTip.SetToolTip(btEditHighlighter, Lang.Get("RecPaintEditHighLight"));
                ToolTip.SetToolTip(btEditText, Lang.Get("RecPaintEditText"));
                ToolTip.SetToolTip(btEditUndo, Lang.Get("RecPaintEditUndo"));
                ToolTip.SetToolTip(btEditClear, Lang.Get("RecPaintEditClear"));
                ToolTip.SetToolTip(rbEditOptionThin, Lang.Get("RecPaintEditThin"));
                ToolTip.SetToolTip(rbEditOptionMiddle, Lang.Get("RecPaintEditMedium"));
                ToolTip.SetToolTip(rbEditOptionThick, Lang.Get("RecPaintEditThick"));
                if (tsbtWebcams != null)
                {
                    ToolTip.SetToolTip(tsbtWebcams, Lang.Get("RecRecordWebCamera"));
                }
            };
            // The tooltips are set once on load and then again on every later language change
            // until the toolbar closes.
            Lang.CurrentLanguageChangedEventHandler textChanged = (_s, _a) =>
            {
                LoadText();
            };
            Load += (sender, args) =>
            {
                Lang.CurrentLanguageChanged += textChanged;
                LoadText();
            };
            FormClosed += (sender, args) => Lang.CurrentLanguageChanged -= textChanged;

            // Left as the last step, so every Load and FormClosed handler is already attached when
            // base creation continues.
            base.OnCreateControl();
        }
    }
}
