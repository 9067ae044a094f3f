/*
 * A combo box whose items are SubtitleStyleColors values. The closed control paints a sample
 * caption in the selected style on its background button, or shows the localized "none" text when
 * the selection is empty. Pressing the button builds a fresh popup grid of LabelExSubtitleStyle
 * cells, with a "none" cell on top and one column per style group below. Clicking or
 * double-clicking a cell, depending on CloseOnDoubleClick, sets SelectedItem and closes the popup.
 * The groups come from _stylesShow, which starts as three built-in groups made from _colors and is
 * replaced whenever Styles is assigned; Styles.Current follows every selection change.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter.Component;
using Zenvitor.VideoConverter.Controls.WControl;

namespace Zenvitor.VideoConverter.WControl
{
    internal class UCComboBoxSubtitleStyles:WUCComboBox<SubtitleStyleColors>
    {
        /// <summary>
        /// Jagged array: the first index is the grid column, the second the row below the "none"
        /// cell.
        /// </summary>
        private SubtitleStyleColors[][] _stylesShow;

        private SelectableList<SubtitleStyleColors> _styles;
        /// <summary>
        /// Sixteen opaque colors; each becomes one style in each of the three built-in groups,
        /// giving 48 built-in styles.
        /// </summary>
        private readonly Color[] _colors =
        {
            Color.FromArgb(255,0,0,0),
            Color.FromArgb(255,255,255,255),
            Color.FromArgb(255,22,56,16),
            Color.FromArgb(255,11,92,158),
            Color.FromArgb(255,18,130,134),
            Color.FromArgb(255,91,179,58),
            Color.FromArgb(255,158,183,36),
            Color.FromArgb(255,218,186,41),
            Color.FromArgb(255,213,147,34),
            Color.FromArgb(255,205,113,28),
            Color.FromArgb(255,200,61,35),
            Color.FromArgb(255,228,154,164),
            Color.FromArgb(255,142,13,99),
            Color.FromArgb(255,73,25,117),
            Color.FromArgb(255,53,38,122),
            Color.FromArgb(255,16,70,140)
        };

        /// <summary>
        /// Shared by every popup cell and used to measure the cell size; it is centered,
        /// single-line and ellipsis-trimmed, so long text stays on one line inside a cell.
        /// </summary>
        private readonly StringFormat _stringFormat = new StringFormat(StringFormat.GenericTypographic)
        {
            Alignment = StringAlignment.Center,
            LineAlignment = StringAlignment.Center,
            Trimming = StringTrimming.EllipsisCharacter,
            FormatFlags = StringFormatFlags.NoWrap
        };

        private const string SampleText = "Subtitle Style Sample";

        public UCComboBoxSubtitleStyles()
        {
            // Group 0 uses the color for both shadow and outline, group 1 only as a background
            // box, and group 2 only as an outline; e.g. the first color yields three styles:
            // shadow plus outline, box, and outline alone.
            _stylesShow = Enumerable.Range(0, 3).Select(i => _colors.Select(color => new SubtitleStyleColors
            {
                TextShadowColor = i==0?color:Color.Empty,
                TextBackColor = i==1?color:Color.Empty,
                TextBorderColor = i==1?Color.Empty:color,
            }).ToArray()).ToArray();

            // Keeps Styles.Current in step with the selection; nothing is copied until Styles has
            // been assigned.
            SelectedItemChanged += (sender, args) =>
            {
                if (Styles != null)
                    Styles.Current = args.NewValue;
            };
        }

        public SelectableList<SubtitleStyleColors> Styles
        {
            get { return _styles; }
            set
            {
                _styles = value;
                // The new list is grouped by GroupEvery with a size of Count/3, and each resulting
                // group becomes one popup column; Refresh repaints the button preview.
                _stylesShow =
                    _styles.GroupEvery(_styles.Count/3).Select(colorses => colorses).ToArray();
                Refresh();
            }
        }

        /// <summary>
        /// When left unset, the preview and the popup cells fall back to GlobalFonts.Font12 and to
        /// white.
        /// </summary>
        public Font SampleTextFont { get; set; }
        public Color SampleTextColor { get; set; }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            BtnBackground.Padding = DpiEx.GetScaledPadding(6, 0, 0, 0);
            // Hooks the preview painting onto the background button, whose left padding is set to
            // 6 scaled pixels.
            BtnBackground.Paint += BtnBackgroundOnPaint;
        }

        private void BtnBackgroundOnPaint(object sender, PaintEventArgs paintEventArgs)
        {
            // An empty selection draws no preview; BindText and SetText put the "none" text on the
            // button instead.
            if (!SelectedItem.IsEmpty)
            {
                var clientRectangle = ((Control) sender).ClientRectangle;
                var graphics = paintEventArgs.Graphics;
                graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.PixelOffsetMode = PixelOffsetMode.Half;

                var font = SampleTextFont ?? GlobalFonts.Font12;
                var textColor = !SampleTextColor.IsEmpty ? SampleTextColor : Color.White;
                // Only family and style come from the chosen font; the size is fixed at 10.5
                // points, as for the popup cells, so the preview matches them.
                using (var sampleFont = new Font(font.FontFamily, 10.5f, font.Style, GraphicsUnit.Point, font.GdiCharSet,
                        font.GdiVerticalFont))
                using (var sf = new StringFormat(_stringFormat) {Alignment = StringAlignment.Near})
                using (var path = new GraphicsPath())
                {
                    // The text area starts 10 scaled pixels in from the button's left edge, and
                    // the Near alignment of sf starts the sample there.
                    var rect =
                        Rectangle.FromLTRB(
                            clientRectangle.Left +
                            DpiEx.GetScaledValue(10, DpiEx.ScaleXY.X),
                            clientRectangle.Top, clientRectangle.Right,
                            clientRectangle.Bottom);
                    path.AddString(SampleText, sampleFont.FontFamily, (int) sampleFont.Style,
                        sampleFont.Size*sampleFont.Unit.UnitToPixelFactors().X, rect, sf);

                    if (!SelectedItem.TextBackColor.IsEmpty)
                    {
                        using (var brush = new SolidBrush(SelectedItem.TextBackColor))
                        {
                            // Unlike in the popup cells, the box starts at rect.Left because the
                            // text is left-aligned; it is centered only vertically.
                            var size = graphics.MeasureString(SampleText, sampleFont, PointF.Empty, sf);
                            var textBackRect = new RectangleF(
                                new PointF(rect.Left, rect.Top + (rect.Height - size.Height)/2),
                                size);
                            textBackRect.Inflate(DpiEx.GetScaledValue(3, DpiEx.ScaleXY.X), DpiEx.GetScaledValue(1, DpiEx.ScaleXY.Y));
                            graphics.FillRectangle(brush, textBackRect);
                        }
                    }

                    // Same layering as in the cells: three cumulative half-pixel shadow strokes, a
                    // transform reset, the outline, then the fill.
                    if (!SelectedItem.TextShadowColor.IsEmpty)
                    {
                        using (var shadowPen = new Pen(SelectedItem.TextShadowColor, DpiEx.GetScaledValue(2.5f, DpiEx.ScaleXY.X)))
                        {
                            graphics.TranslateTransform(DpiEx.GetScaledValue(0.5f, DpiEx.ScaleXY.X),
                                DpiEx.GetScaledValue(0.5f, DpiEx.ScaleXY.Y));
                            graphics.DrawPath(shadowPen, path);
                            graphics.TranslateTransform(DpiEx.GetScaledValue(0.5f, DpiEx.ScaleXY.X),
                                DpiEx.GetScaledValue(0.5f, DpiEx.ScaleXY.Y));
                            graphics.DrawPath(shadowPen, path);
                            graphics.TranslateTransform(DpiEx.GetScaledValue(0.5f, DpiEx.ScaleXY.X),
                                DpiEx.GetScaledValue(0.5f, DpiEx.ScaleXY.Y));
                            graphics.DrawPath(shadowPen, path);
                            graphics.ResetTransform();
                        }
                    }
                    if (!SelectedItem.TextBorderColor.IsEmpty)
                    {
                        using (var borderPen = new Pen(SelectedItem.TextBorderColor, DpiEx.GetScaledValue(2.5f, DpiEx.ScaleXY.X)))
                        {
                            graphics.DrawPath(borderPen, path);
                        }
                    }

                    using (var brush =new SolidBrush(textColor))
                    {
                        graphics.FillPath(brush, path);
                    }
                }
            }
        }

        protected override void BtnBackgroundOnMouseDown(object o, MouseEventArgs mouseEventArgs)
        {
            // While the popup is open, the press goes to the base handler; the Closing handler
            // below cancels a close caused by clicking this button, so the press arrives here with
            // DroppedDown still true.
            if (DroppedDown)
            {
                base.BtnBackgroundOnMouseDown(o, mouseEventArgs);
                return;
            }

            var control = o as Control;
            if (control == null)
            {
                return;
            }

            float dpix, dpiy;
            control.RefreshDpi(out dpix, out dpiy);

            RectangleF rectText;
            // Same fallbacks as the preview; sampleFont is not in a using block because every
            // style cell paints with it, so it is disposed in the popup's Closed handler.
            var font = SampleTextFont ?? GlobalFonts.Font12;
            var textColor = !SampleTextColor.IsEmpty ? SampleTextColor : Color.White;
            var sampleFont = new Font(font.FontFamily, 10.5f, font.Style, GraphicsUnit.Point, font.GdiCharSet,
                font.GdiVerticalFont);
            using (var graphics = CreateGraphics())
            {
                // Measured with the centered format the cells use; inflating by 12 and 6 scaled
                // pixels on each side gives the cell size, e.g. a 140x18 measurement becomes
                // 164x30 at 100% scale.
                var tempSize = graphics.MeasureString(SampleText, sampleFont, PointF.Empty, _stringFormat);
                rectText = new RectangleF(PointF.Empty, tempSize);
            }
            rectText.Inflate(DpiEx.GetScaledValue(12, DpiEx.ScaleXY.X), DpiEx.GetScaledValue(6, DpiEx.ScaleXY.Y));
            var panelStyles = new WImageTableLayoutPanel
            {
                AutoScroll = true,
                BackColor = Color.FromArgb(63, 73, 87),
                Padding = DpiEx.GetScaledPadding(new Padding(4))
            };
            panelStyles.Scroll += (sender, args) => ((Control) sender).Update();

            // One absolute column per group, plus a trailing percent column that takes the
            // leftover width.
            panelStyles.ColumnCount = _stylesShow.Length + 1;
            Enumerable.Range(0, panelStyles.ColumnCount - 1)
                .ForEach(i => panelStyles.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, rectText.Width)));
            panelStyles.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, DpiEx.GetScaledValue(8, DpiEx.ScaleXY.X)));

            // Row 0 holds the "none" cell, the next rows hold the styles, and an 8-pixel last row
            // adds a bottom margin; three groups of 16 give 18 rows.
            panelStyles.RowCount = _stylesShow.Max(colorses => colorses.Length) + 2;
            Enumerable.Range(0, panelStyles.RowCount - 1)
                .ForEach(i => panelStyles.RowStyles.Add(new RowStyle(SizeType.Absolute, rectText.Height)));
            panelStyles.RowStyles.Add(new RowStyle(SizeType.Absolute, DpiEx.GetScaledValue(8, DpiEx.ScaleXY.X)));

            var rect = RectangleToScreen(ClientRectangle);
            var workingArea = Screen.GetWorkingArea(this);
            // Height is the padding plus all absolute rows; tooBig records whether that exceeds
            // the space between the control's bottom and the bottom of the working area, and the
            // width below then reserves room for a vertical scrollbar.
            var height = panelStyles.Padding.Vertical +
                         (int)
                             Math.Ceiling(panelStyles.RowStyles.OfType<RowStyle>()
                                 .Where(style => style.SizeType == SizeType.Absolute).Sum(style => style.Height));
            var tooBig = height > workingArea.Bottom - rect.Bottom;
            // Passed through EnsureRange with 240 and the free space below the control, then
            // reduced by 20; the loop below adds those 20 back one pixel at a time.
            height = height.EnsureRange(240, (workingArea.Bottom - rect.Bottom))-20;

            // Only absolute columns count toward the width, so the trailing percent column adds
            // none.
            var width = panelStyles.Padding.Horizontal + (tooBig ? SystemInformation.VerticalScrollBarWidth : 0) +
                        (int)
                            Math.Ceiling(panelStyles.ColumnStyles.OfType<ColumnStyle>()
                                .Where(style => style.SizeType == SizeType.Absolute).Sum(style => style.Width));
            panelStyles.Size = new Size(width, height);
            Enumerable.Range(0,20).ForEach(i => panelStyles.Height++);

            // The popup hosts the panel with a 1-pixel padding and slides open downward and closed
            // upward.
            var dropDown = new WPopup(panelStyles)
            {
                Padding = new Padding(1),
                ShowingAnimation = PopupAnimations.TopToBottom | PopupAnimations.Slide,
                HidingAnimation = PopupAnimations.BottomToTop | PopupAnimations.Slide
            };
            dropDown.Host.BackColor = NormalBackColorDropDown;
            // Opened and Closed keep DroppedDown and the button's Tag in step with the popup, with
            // Tag holding the open popup.
            dropDown.Opened += (sender, args) =>
            {
                DroppedDown = true;
                control.Tag = sender;
            };
            dropDown.Closed += (sender, args) =>
            {
                DroppedDown = false;
                control.Tag = null;
                // The cells paint with sampleFont until the popup closes, so it is released only
                // here.
                sampleFont.Dispose();
            };
            dropDown.Closing += (sender, args) =>
            {
                // Cancels a close caused by an outside click or a focus change when the pointer is
                // over the background button, so that press is handled by BtnBackgroundOnMouseDown
                // instead of closing and reopening.
                args.Cancel =
                    (args.CloseReason == ToolStripDropDownCloseReason.AppFocusChange ||
                     args.CloseReason == ToolStripDropDownCloseReason.AppClicked ||
                     args.CloseReason == ToolStripDropDownCloseReason.ItemClicked) &&
                    BtnBackground.Parent.RectangleToScreen(BtnBackground.Bounds).Contains(MousePosition);
            };

            // Layout is suspended while the cells are added, so the table arranges them once on
            // ResumeLayout.
            panelStyles.SuspendLayout();
            try
            {
                panelStyles.Controls.Clear();
                
                //none
                var label = new LabelExSubtitleStyle
                {
                    StyleColors = SubtitleStyleColors.Empty,
                    Selected = SubtitleStyleColors.Empty == SelectedItem,
                    TextColor = Color.White,
                    Text = Lang.Get("none", false),
                    Font = GlobalFonts.Font12,
                    StringFormat = _stringFormat
                };
                // A single click selects only when CloseOnDoubleClick is false; otherwise the
                // double-click handler does it. Either way the sender's StyleColors becomes
                // SelectedItem and the popup closes.
                label.Click += (sender, args) =>
                {
                    if (!CloseOnDoubleClick)
                    {
                        SelectedItem = ((LabelExSubtitleStyle) sender).StyleColors;
                        dropDown.Close();
                    }
                };
                label.DoubleClick += (sender, args) =>
                {
                    if (CloseOnDoubleClick)
                    {
                        SelectedItem = ((LabelExSubtitleStyle) sender).StyleColors;
                        dropDown.Close();
                    }
                };

                // The "none" cell sits alone in row 0 and spans three columns.
                panelStyles.Controls.Add(label, 0, 0);
                panelStyles.SetColumnSpan(label, 3);

                //other styles
                for (var i = 0; i < panelStyles.ColumnCount - 1; i++)
                {
                    // Rows go up to the length of this column, so a shorter group leaves its lower
                    // cells empty.
                    for (var j = 0; j < _stylesShow[i].Length; j++)
                    {
                        // Selected is set by comparing each style with SelectedItem, so the
                        // current choice is framed when the popup opens.
                        var item = new LabelExSubtitleStyle
                        {
                            StyleColors = _stylesShow[i][j],
                            Selected = _stylesShow[i][j] == SelectedItem,
                            TextColor = textColor,
                            Text = SampleText,
                            Font = sampleFont,
                            StringFormat = _stringFormat
                        };
                        item.Click += (sender, args) =>
                        {
                            if (!CloseOnDoubleClick)
                            {
                                SelectedItem = ((LabelExSubtitleStyle) sender).StyleColors;
                                dropDown.Close();
                            }
                        };
                        item.DoubleClick += (sender, args) =>
                        {
                            if (CloseOnDoubleClick)
                            {
                                SelectedItem = ((LabelExSubtitleStyle) sender).StyleColors;
                                dropDown.Close();
                            }
                        };
                        // Row j+1 because row 0 holds the "none" cell.
                        panelStyles.Controls.Add(item, i, j+1);
                    }
                }
            }
            finally
            {
                panelStyles.ResumeLayout();
            }
            
            // Anchored 2 pixels below the button's bottom-right corner and opening below-left, so
            // the popup's right edge lines up with the button's.
            dropDown.Show(BtnBackground,
                new Point(BtnBackground.Width, BtnBackground.Height + 2),
                ToolStripDropDownDirection.BelowLeft);
        }


        protected override void BindText()
        {
            if (BtnBackground != null)
            {
                // Only the empty case gets text here; a non-empty selection is shown by the
                // painted preview.
                if (SelectedItem.IsEmpty)
                {
                    BtnBackground.Text = Lang.Get("none", false);
                }
            }
        }

        protected override void SetText()
        {
            // Text is cleared first, so a non-empty selection leaves both the control and the
            // button without text and the preview alone shows it.
            Text = null;
            if (SelectedItem.IsEmpty)
            {
                Text = Lang.Get("none", false);
            }
            if (BtnBackground != null)
                BtnBackground.Text = Text;
        }
    }
}
