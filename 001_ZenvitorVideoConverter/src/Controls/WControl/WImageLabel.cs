/*
 * Extends Label with a three-piece image background, optional one-pixel borders, an optional
 * underline drawn beneath the measured text, and an AutoSizeHeightOnly mode that grows the height
 * to fit the text. The Paint handler measures the text by the label's own alignment, direction,
 * ellipsis and mnemonic settings to find the rectangle the text occupies. Both the underline and
 * the height growth use that rectangle. Disabled, kept in step with Enabled, swaps ForeColor
 * between NormalForeColor and DisableForeColor. When ExStyleTransparent is set, the label adds an
 * extended window style and answers hit tests as transparent.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    public class WImageLabel : Label
    {
        #region Attr

        public bool ExStyleTransparent { get; set; }
        private bool _autoSizeHight;

        /// <summary>
        /// 获取或设置一个值，指示控件的高度是否根据内容自动调整，而宽度不被修改。
        /// 详情请参阅 <see cref="Label.AutoSize"/>。
        /// </summary>
        public virtual bool AutoSizeHeightOnly
        {
            get { return _autoSizeHight; }
            set
            {
                _autoSizeHight = value;
                if (value)
                {
                    AutoSize = false;
                    PerformLayout();
                    Invalidate();
                }
            }
        }

        public Image LeftImagePiece { get; set; }

        public Image MiddleImagePiece { get; set; }

        public Image RightImagePiece { get; set; }

        public AnchorStyles BorderSides { get; set; }

        public Color BorderColor { get; set; }

        public Pen UnderlinePen { get; set; }

        public Cursor CursorDefault { get; set; }

        /// <summary>
        /// Captured from Padding when the handle is created.
        /// </summary>
        public Padding PaddingDefault { get; private set; }

        protected override Cursor DefaultCursor
        {
            // A non-null CursorDefault replaces the default cursor.
            get { return CursorDefault ?? base.DefaultCursor; }

        }

        protected override bool ShowFocusCues
        {
            get { return false; }
        }
        #endregion

        #region Control State Color

        private Color _normalForeColor;
        public Color NormalForeColor
        {
            get { return _normalForeColor; }
            // A non-empty colour is also applied to ForeColor at once; Color.Empty is only stored.
            set
            {
                _normalForeColor = value;
                if (!value.IsEmpty)
                    ForeColor = value;
            }
        }

        public Color DownForeColor { get; set; }

        public Color HoverForeColor { get; set; }

        public Color DisableForeColor { get; set; }

        private bool _disabled;

        /// <summary>
        /// 获取或设置一个值，指示是否禁用该控件
        /// 并根据状态更新对应的 <see cref="Control.ForeColor"/>
        /// </summary>
        public bool Disabled
        {
            get { return _disabled; }
            // DisabledChanged is raised on every set, even before the handle exists and even when
            // the value is unchanged.
            set
            {
                _disabled = value;
                if (IsHandleCreated && !Disposing && !IsDisposed)
                {
                    // On disabling, a MouseUp and a MouseLeave are raised at the current pointer
                    // position, so any pressed or hover handling attached to those events is
                    // cleared.
                    if (value)
                    {
                        var mousePos = MousePosition;
                        OnMouseUp(new MouseEventArgs(MouseButtons, 1, mousePos.X, mousePos.Y, 0));
                        OnMouseLeave(new MouseEventArgs(MouseButtons, 1, mousePos.X, mousePos.Y, 0));
                    }
                    // Colours switch only when NormalForeColor is set; a disabled label with no
                    // DisableForeColor keeps NormalForeColor.
                    if (!NormalForeColor.IsEmpty)
                        ForeColor = Disabled ? (DisableForeColor.IsEmpty ? NormalForeColor : DisableForeColor) : NormalForeColor;
                    Invalidate();
                }
                var handler = DisabledChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler DisabledChanged;

        #endregion

        #region CTor

        public WImageLabel()
        {
            BorderSides = AnchorStyles.None;
            AutoSize = false;
            Font = GlobalFonts.Font12;
            DoubleBuffered = ResizeRedraw = true;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Opaque, false);
            Margin = Padding = Padding.Empty;
            BackColor = Color.Transparent;
            BorderStyle = BorderStyle.None;
            HandleCreated += (sender, args) =>
            {
                PaddingDefault = Padding;
                // Subscribed only once the handle exists; each ForeColor change replaces
                // UnderlinePen with a pen in the new colour that copies the old dash pattern and
                // cap.
                ForeColorChanged += (o, eventArgs) =>
                {
                    if (UnderlinePen != null)
                    {
                        var temp = UnderlinePen;
                        UnderlinePen = new Pen(((Label)o).ForeColor)
                        {
                            DashPattern = temp.DashPattern,
                            DashCap = temp.DashCap
                        };
                        // The old pen is disposed only when its colour is not a system, known or
                        // named colour, the same rule Dispose uses.
                        if (temp != null && !temp.Color.IsSystemColor && !temp.Color.IsKnownColor && !temp.Color.IsNamedColor)
                            temp.Dispose();
                    }
                };
            };
            EnabledChanged += (sender, args) =>
            {
                // Keeps Disabled the inverse of Enabled, so enabling or disabling the control also
                // updates ForeColor and raises DisabledChanged.
                Disabled = !Enabled;
            };
            MouseEnter += (o, eventArgs) =>
            {
                var ctrl = o as Control;
                if (ctrl != null && ctrl.Parent != null) 
                    ctrl.Parent.ResetCursor();
            };
            Paint += (sender, args) =>
            {
                // Custom measuring runs only when there is an underline to draw or the height must
                // fit the text; otherwise the label paints as usual.
                if (UnderlinePen != null || AutoSizeHeightOnly)
                {
                    var g = args.Graphics;
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    float intercept;
                    float slope;
                    // The intercept returned here later scales the underline width.
                    DpiEx.RefreshDpi(sender as Control, out intercept, out slope);
                    var rc = ClientRectangle;
                    var m = Padding;
                    // Text area is the client rectangle inside Padding.
                    rc = Rectangle.FromLTRB(rc.Left + m.Left, rc.Top + m.Top, rc.Right - m.Right, rc.Bottom - m.Bottom);
                    using (var format = new StringFormat())
                    {
                        // Maps TextAlign onto horizontal (Alignment) and vertical (LineAlignment)
                        // StringFormat settings, so the measured box lines up with where the label
                        // draws its text.
                        switch (TextAlign)
                        {
                            case ContentAlignment.TopLeft:
                                format.Alignment = StringAlignment.Near;
                                format.LineAlignment = StringAlignment.Near;
                                break;
                            case ContentAlignment.TopCenter:
                                format.Alignment = StringAlignment.Center;
                                format.LineAlignment = StringAlignment.Near;
                                break;
                            case ContentAlignment.TopRight:
                                format.Alignment = StringAlignment.Far;
                                format.LineAlignment = StringAlignment.Near;
                                break;
                            case ContentAlignment.MiddleLeft:
                                format.Alignment = StringAlignment.Near;
                                format.LineAlignment = StringAlignment.Center;
                                break;
                            case ContentAlignment.MiddleCenter:
                                format.Alignment = StringAlignment.Center;
                                format.LineAlignment = StringAlignment.Center;
                                break;
                            case ContentAlignment.MiddleRight:
                                format.Alignment = StringAlignment.Far;
                                format.LineAlignment = StringAlignment.Center;
                                break;
                            case ContentAlignment.BottomLeft:
                                format.Alignment = StringAlignment.Near;
                                format.LineAlignment = StringAlignment.Far;
                                break;
                            case ContentAlignment.BottomCenter:
                                format.Alignment = StringAlignment.Center;
                                format.LineAlignment = StringAlignment.Far;
                                break;
                            case ContentAlignment.BottomRight:
                                format.Alignment = StringAlignment.Far;
                                format.LineAlignment = StringAlignment.Far;
                                break;
                        }
                        if (RightToLeft == RightToLeft.Yes)
                        {
                            format.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
                        }
                        if (AutoEllipsis)
                        {
                            format.Trimming = StringTrimming.EllipsisCharacter;
                            format.FormatFlags |= StringFormatFlags.LineLimit;
                        }
                        if (!UseMnemonic)
                        {
                            format.HotkeyPrefix = HotkeyPrefix.None;
                        }
                        else if (ShowKeyboardCues)
                        {
                            format.HotkeyPrefix = HotkeyPrefix.Show;
                        }
                        else
                        {
                            format.HotkeyPrefix = HotkeyPrefix.Hide;
                        }
                        // Under auto-sizing, trailing spaces count toward the measured width.
                        if (AutoSize || AutoSizeHeightOnly)
                        {
                            format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                        }
                        // Height-only mode limits measuring by width alone, so the text can wrap
                        // to any height; otherwise it is bounded by the text area.
                        var prefSize = AutoSizeHeightOnly
                            ? Size.Ceiling(g.MeasureString(Text, Font, rc.Width, format))
                            : Size.Ceiling(g.MeasureString(Text, Font, rc.Size, format));
                        // Positions the measured box in the text area, e.g. left 5, width 100 and
                        // text width 40 centred give left = 5 + 30 = 35; in right-to-left text
                        // Near and Far swap sides.
                        int left = rc.Left, top = rc.Top;
                        switch (format.Alignment)
                        {
                            case StringAlignment.Near:
                                left = (format.FormatFlags & StringFormatFlags.DirectionRightToLeft) !=
                                       StringFormatFlags.DirectionRightToLeft
                                    ? rc.Left
                                    : rc.Left + (rc.Size.Width - prefSize.Width);
                                break;
                            case StringAlignment.Center:
                                left = rc.Left + (rc.Size.Width - prefSize.Width) / 2;
                                break;
                            case StringAlignment.Far:
                                left = (format.FormatFlags & StringFormatFlags.DirectionRightToLeft) !=
                                       StringFormatFlags.DirectionRightToLeft
                                    ? rc.Left + (rc.Size.Width - prefSize.Width)
                                    : rc.Left;
                                break;
                        }
                        switch (format.LineAlignment)
                        {
                            case StringAlignment.Near:
                                top = rc.Top;
                                break;
                            case StringAlignment.Center:
                                top = rc.Top + (rc.Size.Height - prefSize.Height) / 2;
                                break;
                            case StringAlignment.Far:
                                top = rc.Top + (rc.Size.Height - prefSize.Height);
                                break;
                        }

                        // From here rc is the text's own box, not the text area.
                        rc = new Rectangle(new Point(left, top), prefSize);
                    }
                    // 自动扩展高度
                    if (AutoSizeHeightOnly)
                    {
                        // Needed height is the text height plus vertical padding, e.g. 34 + 4 + 4
                        // = 42; a label 30 high grows to 42, while a taller one keeps its height.
                        var newHight = rc.Height + m.Vertical;
                        if (Height < newHight)
                            Height = newHight;
                    }
                    if (UnderlinePen != null)
                    {
                        // A temporary pen of the same colour and dash pattern, its width scaled by
                        // the intercept, is disposed after drawing, so UnderlinePen itself is
                        // never changed here.
                        using (var p = new Pen(UnderlinePen.Color, UnderlinePen.Width * intercept) { DashPattern = UnderlinePen.DashPattern })
                        {
                            // The underline runs along the bottom of the text box, from its left
                            // edge to its right edge.
                            g.DrawLine(p, rc.Left, rc.Bottom, rc.Right, rc.Bottom);
                        }
                    }
                }
            };
        }

        #endregion

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // The extra style is read only when the handle is created, so changing
                // ExStyleTransparent later does not affect an existing window.
                cp.ExStyle |= ExStyleTransparent ? 0x20 : 0;
                return cp;
            }
        }

        protected override void WndProc(ref Message m)
        {
            // The default processing runs first, and its hit-test answer is then replaced.
            base.WndProc(ref m);
            const int wmNcHitTest = 0x84;
            const int htTransparent = -1;
            if (m.Msg == wmNcHitTest)
            {
                if (ExStyleTransparent)
                {
                    // With ExStyleTransparent set, every hit test answers transparent, so the
                    // label does not take mouse input at any point.
                    m.Result = new IntPtr(htTransparent);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && UnderlinePen != null)
            {
                // Pens whose colour is a system, known or named colour are left undisposed.
                if (!UnderlinePen.Color.IsSystemColor && !UnderlinePen.Color.IsKnownColor && !UnderlinePen.Color.IsNamedColor)
                    UnderlinePen.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Draws the left and right image pieces at their own widths stretched to full height, each
        /// replaced by a one-pixel border line when absent. The middle piece is stretched over what
        /// remains, e.g. width 200 with pieces 10 and 12 wide gives a middle at x 10, 178 wide. Top
        /// and bottom borders are drawn last, over the images.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            Rectangle rect = ClientRectangle;
            Graphics g = e.Graphics;
            int x = 0, width = rect.Width;
            if (LeftImagePiece != null)
            {
                int imageWidth = LeftImagePiece.Width;
                x += imageWidth;
                width -= imageWidth;
                g.DrawImage(LeftImagePiece, new Rectangle(0, 0, imageWidth, rect.Height),
                    new Rectangle(0, 0, LeftImagePiece.Width, LeftImagePiece.Height), GraphicsUnit.Pixel);
            }
            else if ((BorderSides & AnchorStyles.Left) == AnchorStyles.Left)
            {
                if (!BorderColor.IsEmpty)
                {
                    // A drawn left border shifts the middle image one pixel right.
                    x += 1;
                    width -= 1;
                    g.DrawLine(new Pen(BorderColor), new Point(0, 0), new Point(0, rect.Bottom - 1));
                }
            }
            if (RightImagePiece != null)
            {
                int imageWidth = RightImagePiece.Width;
                width -= imageWidth;
                g.DrawImage(RightImagePiece,
                    new Rectangle(rect.Right - imageWidth, 0, imageWidth, rect.Height),
                    new Rectangle(0, 0, RightImagePiece.Width, RightImagePiece.Height), GraphicsUnit.Pixel);
            }
            else if ((BorderSides & AnchorStyles.Right) == AnchorStyles.Right)
            {
                if (!BorderColor.IsEmpty)
                {
                    width -= 1;
                    g.DrawLine(new Pen(BorderColor), new Point(rect.Right - 1, 0),
                        new Point(rect.Right - 1, rect.Bottom - 1));
                }
            }
            // Draw Middle BackgroundImage.
            if (MiddleImagePiece != null)
            {
                // Middle piece fills from x over the remaining width, which left and right pieces
                // or border lines have reduced.
                g.DrawImage(MiddleImagePiece, new Rectangle(x, 0, width, rect.Height),
                    new Rectangle(0, 0, MiddleImagePiece.Width - 1, MiddleImagePiece.Height), GraphicsUnit.Pixel);
            }
            if ((BorderSides & AnchorStyles.Top) == AnchorStyles.Top)
            {
                if (!BorderColor.IsEmpty)
                    g.DrawLine(new Pen(BorderColor), new Point(0, 0), new Point(rect.Right - 1, 0));
            }
            if ((BorderSides & AnchorStyles.Bottom) == AnchorStyles.Bottom)
            {
                if (!BorderColor.IsEmpty)
                    g.DrawLine(new Pen(BorderColor), new Point(0, rect.Bottom - 1),
                        new Point(rect.Right - 1, rect.Bottom - 1));
            }
        }
    }
}
