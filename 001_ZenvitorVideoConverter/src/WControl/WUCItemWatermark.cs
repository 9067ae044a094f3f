/*
 * A WinForms row control that edits one Watermark object. A check box turns the watermark on or
 * off, a text box holds either its text or an image file path, and a side button opens a font
 * dialog or an image file picker. The child controls are built in OnCreateControl rather than in
 * the constructor, so _textBoxWatermarkText and _chkEnabled stay null until the control is
 * created. Edits write straight into the shared Watermark and then raise ParameterChanged, while
 * the watermark's rectangle is recomputed as fractions of Watermark.InitialSize. Selection is
 * exclusive among sibling rows in a FlowLayoutPanel, and a change to Selected flows through
 * PropertyChanged into a data binding that recolours the border.
 */
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.Resources;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Zenvitor.VideoConverter.WControl
{
    /// <summary>
    /// Implements INotifyPropertyChanged so that its own Selected and WatermarkEnabled properties
    /// can act as data-binding sources for the child controls it creates.
    /// </summary>
    internal class WUCItemWatermark : UserControl, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Per-axis multiplier for sizes, margins and paddings. A zero or empty value passed to the
        /// constructor becomes (1, 1), so multiplying by it never collapses a dimension to zero.
        /// </summary>
        private readonly PointF _scale;
        /// <summary>
        /// Owns the tooltip and is disposed in Dispose.
        /// </summary>
        private readonly IContainer _components;
        private readonly ToolTip _toolTip;
        private TextBox _textBoxWatermarkText;
        private WImageCheckBox _chkEnabled;
        /// <summary>
        /// Backing field for Selected; volatile, so every read sees the latest write.
        /// </summary>
        private volatile bool _selected;
        private volatile bool _checked;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Base size at scale 1. Only its height is used, scaled by _scale.Y in the constructor: at
        /// scale 1.5, 25 becomes 37.5, which Convert.ToInt32 rounds to the even value 38.
        /// </summary>
        protected override Size DefaultSize { get { return new Size(200, 25); } }

        protected override bool ShowFocusCues { get { return true; } }

        /// <summary>
        /// True only for a text watermark whose text box has focus. Image rows never count as
        /// editing, because their text box only shows a path.
        /// </summary>
        public bool Editing { get { return Watermark.Type == WatermarkType.Text && _textBoxWatermarkText.Focused; } }

        /// <summary>
        /// Output frame size. The font dialog copies it into Watermark.InitialSize before
        /// recomputing the text rectangle, so it must be set before the user picks a font, or no
        /// size is computed.
        /// </summary>
        public Size OutSize { get; set; }

        /// <summary>
        /// Acts only on an actual change: it raises PropertyChanged, and SelectedEvent only when
        /// turning true, so setting the same value twice fires nothing. The PropertyChanged
        /// notification drives the border-colour binding built in OnCreateControl.
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set
            {
                var oldValue = Selected;

                _selected = value;

                if (oldValue != value)
                {
                    OnPropertyChanged(() => Selected);

                    if (Selected)
                    {
                        SelectedEvent?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        public event EventHandler SelectedEvent;

        public event EventHandler ParameterChanged;

        /// <summary>
        /// Unlike Selected, this raises PropertyChanged on every set, even when the value is
        /// unchanged.
        /// </summary>
        public bool Checked { get { return _checked; } set { _checked = value; OnPropertyChanged(() => Checked); } }

        public Watermark Watermark { get; }

        /// <summary>
        /// Bound two-way to the check box. The setter calls OnParameterChanged, which writes the
        /// value back into the check box, so the box and the model stay in step even when set from
        /// code.
        /// </summary>
        public bool WatermarkEnabled
        {
            get { return Watermark.Enabled; }
            set
            {
                Watermark.Enabled = value;

                OnParameterChanged();
            }
        }

        /// <summary>
        /// RectangleF is a value type, so each coordinate setter rebuilds the whole rectangle from
        /// the current one with one component replaced, then raises ParameterChanged. Elsewhere in
        /// this class the rectangle is computed as fractions of Watermark.InitialSize, where 0 to 1
        /// spans the frame.
        /// </summary>
        public float WatermarkX
        {
            get { return Watermark.Rectangle.X; }
            set
            {
                Watermark.Rectangle = new RectangleF(new PointF(value, Watermark.Rectangle.Y), Watermark.Rectangle.Size);

                OnParameterChanged();
            }
        }

        public float WatermarkY
        {
            get { return Watermark.Rectangle.Y; }
            set
            {
                Watermark.Rectangle = new RectangleF(new PointF(Watermark.Rectangle.X, value), Watermark.Rectangle.Size);

                OnParameterChanged();
            }
        }

        public float WatermarkWidth
        {
            get { return Watermark.Rectangle.Width; }
            set
            {
                Watermark.Rectangle = new RectangleF(Watermark.Rectangle.Location, new SizeF(value, Watermark.Rectangle.Height));

                OnParameterChanged();
            }
        }

        public float WatermarkHeight
        {
            get { return Watermark.Rectangle.Height; }
            set
            {
                Watermark.Rectangle = new RectangleF(Watermark.Rectangle.Location, new SizeF(Watermark.Rectangle.Width, value));

                OnParameterChanged();
            }
        }

        /// <summary>
        /// Passed through to the model as given; no range is enforced here.
        /// </summary>
        public int WatermarkTransparency
        {
            get { return Watermark.Transparency; }
            set
            {
                Watermark.Transparency = value;

                OnParameterChanged();
            }
        }

        /// <summary>
        /// When the font dialog sets this, ParameterChanged fires before the rectangle is
        /// recomputed for the new font; WatermarkTextColor raises it again afterwards.
        /// </summary>
        public Font WatermarkTextFont
        {
            get { return Watermark.TextFont; }
            set
            {
                Watermark.TextFont = value;

                OnParameterChanged();
            }
        }

        public Color WatermarkTextColor
        {
            get { return Watermark.TextColor; }
            set
            {
                Watermark.TextColor = value;

                OnParameterChanged();
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Only records state and sets appearance; child controls are not created until
        /// OnCreateControl. A null watermark throws ArgumentNullException, because almost every
        /// member reads it.
        /// </summary>
        public WUCItemWatermark(Watermark watermark, PointF scale = default(PointF))
        {
            if (watermark == null)
            {
                throw new ArgumentNullException("watermark");
            }

            // Covers the default parameter value, so callers that pass no scale get (1, 1).
            if (scale.IsEmpty || scale == default(PointF))
            {
                scale = new PointF(1, 1);
            }

            _scale = scale;

            Watermark = watermark;

            // The tooltip is registered in the container, so disposing the container disposes it.
            _components = new System.ComponentModel.Container();
            _toolTip = new ToolTip(_components) { ShowAlways = true };

            AutoSize = false;

            Font = GlobalFonts.Font12;

            DoubleBuffered = ResizeRedraw = true;

            // Makes the row focusable and allows a transparent back colour; Opaque is cleared so
            // the background still gets painted.
            SetStyle(ControlStyles.Selectable | ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Opaque, false);

            Margin = Padding = Padding.Empty;

            BackColor = Color.FromArgb(78, 90, 108);
            ForeColor = Color.FromArgb(48, 56, 66);

            // Only the height is fixed here; the width is left to the parent layout.
            Height = Convert.ToInt32(DefaultSize.Height * _scale.Y);

            // A mouse press on the row's own surface selects it and deselects its siblings.
            // Presses on child controls go to those controls instead.
            MouseDown += (sender, args) =>
                {
                    var container = sender as WUCItemWatermark;
                    if (container != null)
                    {
                        container.SelectThis();
                    }
                };
        }

        #endregion Constructors

        #region Overrides

        /// <summary>
        /// Builds the child controls on first creation, since they depend on Watermark.Type and
        /// _scale. Layout is suspended while they are assembled.
        /// </summary>
        protected override void OnCreateControl()
        {
            SuspendLayout();

            // Table panel.
            var tablePanel = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 3,
                BorderColor = Selected ? Color.FromArgb(28, 163, 233) : Color.FromArgb(63, 73, 87),
                BorderSides = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            // Three columns: the check box sized to its content, the text area taking the rest,
            // and the button at 28 pixels times the horizontal scale.
            tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 28 * _scale.X));
            {
                // One-way binding from Selected to BorderColor. The Format handler turns the
                // boolean into the highlight or normal colour, matching the initial colour set
                // above, and queues an Invalidate so the new border gets painted.
                tablePanel.AddDataBinding(control => control.BorderColor, this, control => control.Selected, false, DataSourceUpdateMode.Never).Format += (sender, args) =>
                {
                    args.Value = Convert.ToBoolean(args.Value) ? Color.FromArgb(28, 163, 233) : Color.FromArgb(63, 73, 87);

                    tablePanel.BeginInvokeIfRequired(
                        new Action<Control>(control =>
                            {
                                control.Invalidate();
                            })
                        , tablePanel);
                };
            }
            Controls.Add(tablePanel);

            // Check box control.
            _chkEnabled = new WImageCheckBox
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Margin = new Padding(Convert.ToInt32(4 * _scale.X), 0, 0, 0),
                CheckBoxColor = Color.FromArgb(76, 83, 91),
                CheckBoxBackColor = Color.FromArgb(34, 43, 47)
            };

            // Two-way binding. Toggling the box writes WatermarkEnabled at once, because of the
            // OnPropertyChanged update mode, and that setter raises ParameterChanged.
            _chkEnabled.AddDataBinding(control => control.Checked, this, control => control.WatermarkEnabled, false, DataSourceUpdateMode.OnPropertyChanged);

            // Text box control.
            _textBoxWatermarkText = new WImageTextBox
            {
                Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.None,
                BackColor = Color.FromArgb(78, 90, 108),
                ForeColor = Color.FromArgb(205, 207, 210),
                ReadOnly = Watermark.Type == WatermarkType.Image,
                HideCaret = Watermark.Type == WatermarkType.Image,
                Multiline = Watermark.Type == WatermarkType.Text
            };

            // Subscribed before the Load handler's TextChanged handler, and handlers run in
            // subscription order, so Watermark.Text already holds the new text when that later
            // handler measures it or opens it as an image. For image rows the text is a file path,
            // shown read-only with no caret and mirrored in the tooltip so a long path can be read
            // in full.
            _textBoxWatermarkText.TextChanged += (sender, args) =>
                {
                    var text = ((TextBox)sender).Text;

                    Watermark.Text = text;

                    _toolTip.SetToolTip((Control)sender, text);
                };

            // Layout panel.
            var layoutPanel = new WImagePanel { Dock = DockStyle.Fill, AutoSize = true };
            {
                layoutPanel.Margin = new Padding(Convert.ToInt32(1 * _scale.X), Convert.ToInt32(1 * _scale.Y), 0, Convert.ToInt32(1 * _scale.Y));
                layoutPanel.Padding = new Padding(Convert.ToInt32(3 * _scale.X), Convert.ToInt32(3 * _scale.Y), Convert.ToInt32(3 * _scale.X), Convert.ToInt32(1 * _scale.Y));
                layoutPanel.BackColor = Color.FromArgb(78, 90, 108);
                layoutPanel.BorderColor = Color.FromArgb(63, 73, 87);
                layoutPanel.BorderSides = AnchorStyles.Left | AnchorStyles.Right;
            }
            // Clicks on the padding around the text box, or on the table itself, move focus into
            // the text box.
            layoutPanel.Click += (sender, args) =>
                {
                    _textBoxWatermarkText.Focus();
                };
            tablePanel.Click += (sender, args) =>
                {
                    _textBoxWatermarkText.Focus();
                };
            layoutPanel.Controls.Add(_textBoxWatermarkText);

            // Button.
            var button = new WImageButtonRoundCorner { Dock = DockStyle.Fill };
            {
                button.Margin = new Padding(0, Convert.ToInt32(1 * _scale.Y), Convert.ToInt32(1 * _scale.X), Convert.ToInt32(1 * _scale.Y));
                button.NormalBackColor = Color.FromArgb(78, 90, 108);
                button.HoverBackColor = Color.FromArgb(62, 72, 85);
                button.DownBackColor = Color.FromArgb(57, 66, 78);
                button.NormalBorderColor = Color.FromArgb(78, 90, 108);
                button.HoverBorderColor = Color.FromArgb(62, 72, 85);
                button.DownBorderColor = Color.FromArgb(57, 66, 78);
                // Icons and tooltip follow Watermark.Type, which is read once here when the
                // controls are built.
                button.NormalImage = Watermark.Type == WatermarkType.Image ? Images.edit_wartermark_fold : Images.edit_wartermark_font;
                button.HoverImage = Watermark.Type == WatermarkType.Image ? Images.edit_wartermark_fold_hover : Images.edit_wartermark_font_hover;
                button.DownImage = Watermark.Type == WatermarkType.Image ? Images.edit_wartermark_fold_down : Images.edit_wartermark_font_down;
            }
            _toolTip.SetToolTip(button, Watermark.Type == WatermarkType.Image ? Lang.Get("watermark_select_image") : Lang.Get("watermark_select_font"));
            button.Click += (sender, args) =>
                {
                    switch (Watermark.Type)
                    {
                        case WatermarkType.Image:
                            {
                                // Builds a dialog filter from a label and one pattern string. The
                                // label is appended as is, and the entry starting with "*."
                                // becomes "(patterns)|patterns|". With label L the result is
                                // "L(*.jpg;...;*.tiff)|*.jpg;...;*.tiff|", and Trim drops the
                                // trailing pipe to leave the description|pattern pair.
                                var filter = new[]
                                    {
                                        Lang.Get("supported_image"),
                                        "*.jpg;" +
                                        "*.jpeg;" +
                                        "*.png;" +
                                        "*.bmp;" +
                                        "*.gif;" +
                                        "*.emf;" +
                                        "*.wmf;" +
                                        "*.exif;" +
                                        "*.ico;" +
                                        "*.tiff"
                                    }
                                        .Aggregate(string.Empty, (result, line) =>
                                            {
                                                return !string.IsNullOrEmpty(line) && line.StartsWith("*.") ? string.Format("{0}({1})|{1}|", result, line) : string.Format("{0}{1}", result, line);
                                            })
                                        .Trim("| ".ToCharArray());
                                using (var filterDialog = new OpenFileDialog
                                    {
                                        RestoreDirectory = true,
                                        Multiselect = false,
                                        CheckFileExists = true,
                                        SupportMultiDottedExtensions = true,
                                        Filter = filter,
                                        AutoUpgradeEnabled = false
                                    })
                                {
                                    // Writing the chosen path into the text box raises
                                    // TextChanged, which stores it in Watermark.Text and, once
                                    // loaded, sizes the image rectangle.
                                    if (filterDialog.ShowDialog(this) == DialogResult.OK)
                                    {
                                        _textBoxWatermarkText.Text = filterDialog.FileName;
                                    }
                                }
                                break;
                            }
                        case WatermarkType.Text:
                            {
                                // Opens pre-filled with the current font and colour; cancelling
                                // changes nothing.
                                using (var fontDialog = new FontDialog { FontMustExist = true, ShowColor = true, AllowScriptChange = false, Font = WatermarkTextFont, Color = WatermarkTextColor })
                                {
                                    if (fontDialog.ShowDialog(this) == DialogResult.OK)
                                    {
                                        WatermarkTextFont = fontDialog.Font;

                                        // The rectangle is sized against the output frame, so
                                        // InitialSize is refreshed from OutSize first. With an
                                        // empty OutSize or empty text the rectangle is left as it
                                        // is.
                                        Watermark.InitialSize = OutSize;

                                        if (!Watermark.InitialSize.IsEmpty && !string.IsNullOrEmpty(Watermark.Text))
                                        {
                                            using (var graphics = CreateGraphics())
                                            {
                                                using (var stringFormat = new StringFormat(StringFormat.GenericTypographic) { FormatFlags = StringFormatFlags.MeasureTrailingSpaces | (Watermark.TextFont.GdiVerticalFont ? StringFormatFlags.DirectionVertical : 0) })
                                                {
                                                    // Measures with the typographic format plus trailing
                                                    // spaces, and in the vertical direction when the
                                                    // font is a GDI vertical font.
                                                    var textSize = graphics.MeasureString(Watermark.Text, WatermarkTextFont, PointF.Empty, stringFormat);
                                                    var newSize = SizeF.Empty;
                                                    // Whichever branch runs, the result keeps the
                                                    // measured width, height and their ratio; the
                                                    // comparison only picks which dimension drives the
                                                    // other.
                                                    if ((decimal)textSize.Width / (decimal)Watermark.InitialSize.Width > (decimal)textSize.Height / (decimal)Watermark.InitialSize.Height)
                                                    {
                                                        newSize.Width = textSize.Width;
                                                        newSize.Height = newSize.Width * textSize.Height / textSize.Width;
                                                    }
                                                    else
                                                    {
                                                        newSize.Height = textSize.Height;
                                                        newSize.Width = newSize.Height * textSize.Width / textSize.Height;
                                                    }

                                                    // Converts pixels to fractions of the frame, capped
                                                    // at 1: text measuring 200 by 50 in an 800 by 400
                                                    // frame gives 0.25 by 0.125.
                                                    newSize = new SizeF(Math.Min(1, newSize.Width / Watermark.InitialSize.Width), Math.Min(1, newSize.Height / Watermark.InitialSize.Height));

                                                    var newLocation = Watermark.Rectangle.Location;
                                                    // A rectangle the user has not positioned is
                                                    // centred; for 0.25 by 0.125 that is (0.375,
                                                    // 0.4375).
                                                    if (!Watermark.IsSetRectangle)
                                                    {
                                                        newLocation = new PointF((1 - newSize.Width) * 0.5f, (1 - newSize.Height) * 0.5f);
                                                    }

                                                    // Pulls the location back so the box ends inside the
                                                    // frame: an X of 0.9 with width 0.25 becomes 0.75.
                                                    // Only the upper bound is clamped.
                                                    newLocation = new PointF(Math.Min(1 - newSize.Width, newLocation.X), Math.Min(1 - newSize.Height, newLocation.Y));

                                                    Watermark.Rectangle = new RectangleF(newLocation, newSize);
                                                }
                                            }
                                        }

                                        // Set last, so ParameterChanged fires again after the new
                                        // rectangle is in place.
                                        WatermarkTextColor = fontDialog.Color;
                                    }
                                }
                                break;
                            }
                    }
                };

            // Set controls location.
            tablePanel.Controls.AddRange(new Control[] { _chkEnabled, layoutPanel, button });

            // Runs when the control loads. It attaches the sizing handler, then pushes the model
            // text into the empty text box, which raises both TextChanged handlers when that text
            // differs so the initial rectangle is computed. Finally it moves focus to the check
            // box.
            Load += (sender, args) =>
                {
                    _textBoxWatermarkText.TextChanged += (sender1, args1) =>
                    {
                        switch (Watermark.Type)
                        {
                            // Image rows are sized only when the user has not set a rectangle and
                            // a frame size is known. A path that does not exist, or a file that
                            // fails to load, leaves the rectangle unchanged.
                            case WatermarkType.Image:
                                if (!Watermark.IsSetRectangle)
                                {
                                    if (!Watermark.InitialSize.IsEmpty)
                                    {
                                        if (File.Exists(Watermark.Text))
                                        {
                                            try
                                            {
                                                // The stream and the bitmap are both disposed right
                                                // after sizing, so the file is not held open.
                                                using (var fileStream = new FileInfo(Watermark.Text).OpenRead())
                                                {
                                                    using (var bitmap = new Bitmap(fileStream))
                                                    {
                                                        var newSize = default(SizeF);
                                                        // Fits the image to half the frame along the side
                                                        // where it is relatively larger, keeping its aspect
                                                        // ratio. A 400 by 100 image in an 800 by 600 frame
                                                        // compares 0.5 with about 0.167, so the width
                                                        // becomes 400 and the height 400 × 100 / 400 = 100.
                                                        if ((decimal)bitmap.Width / (decimal)Watermark.InitialSize.Width > (decimal)bitmap.Height / (decimal)Watermark.InitialSize.Height)
                                                        {
                                                            newSize.Width = Watermark.InitialSize.Width * 0.5f;
                                                            newSize.Height = newSize.Width * bitmap.Height / bitmap.Width;
                                                        }
                                                        else
                                                        {
                                                            newSize.Height = Watermark.InitialSize.Height * 0.5f;
                                                            newSize.Width = newSize.Height * bitmap.Width / bitmap.Height;
                                                        }

                                                        // Centres the box and stores it as fractions of the
                                                        // frame; for the 400 by 100 example that is (0.25,
                                                        // about 0.4167, 0.5, about 0.1667).
                                                        Watermark.Rectangle = new RectangleF((Watermark.InitialSize.Width - newSize.Width) * 0.5f / Watermark.InitialSize.Width, (Watermark.InitialSize.Height - newSize.Height) * 0.5f / Watermark.InitialSize.Height, newSize.Width / Watermark.InitialSize.Width, newSize.Height / Watermark.InitialSize.Height);
                                                    }
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }

                                        ((TextBoxBase)sender1).SelectionStart = int.MaxValue;
                                    }
                                }
                                break;
                            // Same measuring and fitting as the font-dialog path, but against the
                            // existing InitialSize rather than OutSize. Typing therefore resizes
                            // the box for the current frame, keeping a user-set position clamped
                            // inside it.
                            case WatermarkType.Text:
                                if (!Watermark.InitialSize.IsEmpty && !string.IsNullOrEmpty(Watermark.Text))
                                {
                                    using (var graphics = CreateGraphics())
                                    {
                                        using (var stringFormat = new StringFormat(StringFormat.GenericTypographic) { FormatFlags = StringFormatFlags.MeasureTrailingSpaces | (Watermark.TextFont.GdiVerticalFont ? StringFormatFlags.DirectionVertical : 0) })
                                        {
                                            var textSize = graphics.MeasureString(Watermark.Text, WatermarkTextFont, PointF.Empty, stringFormat);
                                            var newSize = SizeF.Empty;
                                            if ((decimal)textSize.Width / (decimal)Watermark.InitialSize.Width > (decimal)textSize.Height / (decimal)Watermark.InitialSize.Height)
                                            {
                                                newSize.Width = textSize.Width;
                                                newSize.Height = newSize.Width * textSize.Height / textSize.Width;
                                            }
                                            else
                                            {
                                                newSize.Height = textSize.Height;
                                                newSize.Width = newSize.Height * textSize.Width / textSize.Height;
                                            }

                                            newSize = new SizeF(Math.Min(1, newSize.Width / Watermark.InitialSize.Width), Math.Min(1, newSize.Height / Watermark.InitialSize.Height));

                                            var newLocation = Watermark.Rectangle.Location;
                                            if (!Watermark.IsSetRectangle)
                                            {
                                                newLocation = new PointF((1 - newSize.Width) * 0.5f, (1 - newSize.Height) * 0.5f);
                                            }

                                            newLocation = new PointF(Math.Min(1 - newSize.Width, newLocation.X), Math.Min(1 - newSize.Height, newLocation.Y));

                                            Watermark.Rectangle = new RectangleF(newLocation, newSize);
                                        }
                                    }
                                }
                            break;
                        }

                        // Raised for every text change of either type, whether or not the
                        // rectangle was recomputed.
                        OnParameterChanged();
                    };

                    _textBoxWatermarkText.Text = Watermark.Text;

                    _chkEnabled.Focus();
                };

            // Layout resumes before the base call, so the finished child tree is laid out
            // together.
            ResumeLayout();

            base.OnCreateControl();
        }

        /// <summary>
        /// Adds extra window style bits on top of those the base class supplies; they take effect
        /// when the window handle is created.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                var createParams = base.CreateParams;
                createParams.Style |= 0x06000000;
                return createParams;
            }
        }

        /// <summary>
        /// Disposes the component container, and with it the tooltip, only on an explicit dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (_components != null))
            {
                _components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion Overrides

        #region Methods

        /// <summary>
        /// Makes selection exclusive among WUCItemWatermark siblings in a FlowLayoutPanel. Each
        /// other row is set unselected through InvokeAllways, then this row is selected, which
        /// raises SelectedEvent only if it was not already selected. Outside a FlowLayoutPanel only
        /// this row changes. The null check covers calls made before OnCreateControl has built the
        /// text box.
        /// </summary>
        public void SelectThis(bool focusTextBox = false)
        {
            var flowLayoutPanel = Parent as FlowLayoutPanel;
            if (flowLayoutPanel != null)
            {
                flowLayoutPanel.Controls.OfType<WUCItemWatermark>().Where(item => item != this).ForEach(
                    item => item.InvokeAllways(
                        new Action<WUCItemWatermark>(
                            ctrl =>
                                {
                                    ctrl.Selected = false;
                                }),
                                item));
            }
            Selected = true;

            if (_textBoxWatermarkText != null && focusTextBox)
            {
                _textBoxWatermarkText.Focus();
            }
        }

        /// <summary>
        /// Notifies listeners first, then pushes WatermarkEnabled into the check box so a change
        /// made through any setter shows in the box. The null check covers setters called before
        /// the child controls exist.
        /// </summary>
        private void OnParameterChanged()
        {
            ParameterChanged?.Invoke(this, EventArgs.Empty);

            if (_chkEnabled != null)
            {
                _chkEnabled.Checked = WatermarkEnabled;
            }
        }

        #endregion Methods

        #region Event Invokers

        /// <summary>
        /// Hover state set only through the forwarding methods below; enter and leave events the
        /// control raises on its own do not update it.
        /// </summary>
        internal bool MouseEntered { get; private set; }

        /// <summary>
        /// Lets other code forward mouse events into this row, raising the same events and
        /// overrides that real input would. InvokeMouseDown therefore also runs the selecting
        /// MouseDown handler from the constructor.
        /// </summary>
        internal void InvokeMouseEnter(EventArgs eventArgs)
        {
            MouseEntered = true;
            OnMouseEnter(eventArgs);
        }

        internal void InvokeMouseLeave(EventArgs eventArgs)
        {
            MouseEntered = false;
            OnMouseLeave(eventArgs);
        }

        internal void InvokeMouseDown(MouseEventArgs mouseEventArgs)
        {
            OnMouseDown(mouseEventArgs);
        }

        internal void InvokeMouseUp(MouseEventArgs mouseEventArgs)
        {
            OnMouseUp(mouseEventArgs);
        }

        #endregion Event Invokers

        #region Interface INotifyPropertyChanged Implements

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes a lambda such as () =&gt; Selected and raises PropertyChanged with the name that
        /// ExtractPropertyName returns for it.
        /// </summary>
        protected void OnPropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> propertyExpression)
        {
            OnPropertyChanged(propertyExpression.ExtractPropertyName());
        }

        /// <summary>
        /// The Selected binding in OnCreateControl listens here; the border refreshes only when the
        /// raised name matches that bound property.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Interface INotifyPropertyChanged Implements
    }
}
