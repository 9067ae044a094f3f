/*
 * A CheckBox that paints itself and tracks its own hover, down and disabled flags. Mouse enter,
 * leave, down and up, a change of Checked and each assignment of Disabled run UpdateState. It
 * picks an image, background image, fore colour and fill for the state by walking fallback chains,
 * stores the fill in _stateBackColor and invalidates. OnPaint then draws from those values with
 * WImageButtonPainter. Enabled is mirrored into Disabled, and while Disabled is true the click and
 * mouse overrides swallow their events; the Accept flags let Return and Space be ignored as keys.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Owner-drawn check box. As a button (Appearance.Button) its Image, BackgroundImage, fore and
    /// fill colour follow the normal, hover, down and disabled states, each with a checked variant;
    /// an unset state falls back to a related one and finally to the normal one. As a plain check
    /// box it draws its square in CheckBoxColor and CheckBoxBackColor with the mark in
    /// CheckedColor. Disabled is kept apart from Enabled like WImageButton.Disabled.
    /// </summary>
    public class WImageCheckBox : CheckBox
    {
        /// <summary>
        /// Kept apart from Enabled and set through Disabled, which the EnabledChanged handler also
        /// assigns.
        /// </summary>
        private volatile bool _disabled;
        /// <summary>
        /// Pointer state read by UpdateState; it changes only while the control is not Disabled,
        /// and Disabled = true clears both flags.
        /// </summary>
        private bool _hover;
        private bool _down;
        /// <summary>
        /// Fill chosen by UpdateState for the current state; it may be Color.Empty, and then
        /// OnPaint draws no fill.
        /// </summary>
        private Color _stateBackColor;

        /// <summary>
        /// Null state images fall back along the chains in UpdateState.
        /// </summary>
        public Image NormalImage { get; set; }
        public Image HoverImage { get; set; }
        public Image DownImage { get; set; }
        public Image DisableImage { get; set; }
        public Image NormalImageChecked { get; set; }
        public Image HoverImageChecked { get; set; }
        public Image DownImageChecked { get; set; }
        public Image DisableImageChecked { get; set; }

        public Image BackgroundNormalImage { get; set; }
        public Image BackgroundHoverImage { get; set; }
        public Image BackgroundDownImage { get; set; }
        public Image BackgroundDisableImage { get; set; }
        public Image BackgroundHoverCheckedImage { get; set; }
        public Image BackgroundDisableCheckedImage { get; set; }

        public Color NormalForeColor { get; set; }
        public Color HoverForeColor { get; set; }
        public Color DownForeColor { get; set; }
        public Color DisableForeColor { get; set; }

        /// <summary>
        /// Fill colours of the states; a fill is drawn only while no background image is shown.
        /// </summary>
        public Color NormalBackColor { get; set; }
        public Color HoverBackColor { get; set; }
        public Color DownBackColor { get; set; }
        public Color DisableBackColor { get; set; }
        public Color HoverCheckedBackColor { get; set; }
        public Color DisableCheckedBackColor { get; set; }

        public Color CheckedColor { get; set; }
        public Color CheckBoxColor { get; set; }
        public Color CheckBoxBackColor { get; set; }

        public bool AcceptReturn { get; set; }
        public bool AcceptSpace { get; set; }

        public event EventHandler DisabledChanged;

        public bool Disabled
        {
            get { return _disabled; }
            set
            {
                // No equality check: assigning the same value applies the state look again, which
                // the derived classes use after rebuilding their images.
                _disabled = value;
                if (value)
                {
                    // Clearing both means re-enabling starts from the normal look, not from a
                    // hover or press that was cut off.
                    _hover = _down = false;
                }
                UpdateState();
                var handler = DisabledChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        protected override bool ShowFocusCues
        {
            get { return false; }
        }

        public WImageCheckBox()
        {
            AcceptReturn = AcceptSpace = true;
            CheckedColor = Color.FromArgb(51, 161, 224);
            CheckBoxColor = SystemColors.ControlDarkDark;
            CheckBoxBackColor = SystemColors.ControlLightLight;
            Font = GlobalFonts.Font12;
            DoubleBuffered = ResizeRedraw = true;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Opaque, false);
            Margin = Padding = Padding.Empty;
            BackColor = Color.Transparent;
            BackgroundImageLayout = ImageLayout.Center;
            UseMnemonic = false;
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;

            // Disabled may have been set before the handle existed; assigning it to itself
            // reapplies the state look and raises DisabledChanged again.
            HandleCreated += (sender, args) => Disabled = Disabled;
            // Enabled is mirrored into Disabled, so disabling the control also gives it the
            // disabled images and colours.
            EnabledChanged += (sender, args) => Disabled = !Enabled;
            CheckedChanged += (sender, args) => UpdateState();
        }

        /// <summary>
        /// Picks the images and colours of the current state. Image and BackgroundImage are set
        /// only when an image of their kind was given, and ForeColor only from a non-empty colour.
        /// </summary>
        protected void UpdateState()
        {
            if (Disposing || IsDisposed)
                return;
            Image background, image;
            Color fore, back;
            // Disabled wins over down and down over hover, so a press keeps the down look while
            // the pointer is over the box.
            if (Disabled)
            {
                // Example: disabled and checked with only BackgroundNormalImage set falls through
                // both disabled images to BackgroundNormalImage.
                background = Checked ? (BackgroundDisableCheckedImage ?? BackgroundDisableImage ?? BackgroundNormalImage) : (BackgroundDisableImage ?? BackgroundNormalImage);
                image = Checked ? (DisableImageChecked ?? NormalImageChecked ?? DisableImage ?? NormalImage) : (DisableImage ?? NormalImage);
                fore = First(DisableForeColor, NormalForeColor);
                back = Checked ? First(DisableCheckedBackColor, DisableBackColor, NormalBackColor) : First(DisableBackColor, NormalBackColor);
            }
            else if (_down)
            {
                // The down background does not depend on Checked.
                background = BackgroundDownImage ?? BackgroundHoverImage ?? BackgroundNormalImage;
                image = Checked ? (DownImageChecked ?? HoverImageChecked ?? NormalImageChecked ?? DownImage ?? HoverImage ?? NormalImage) : (DownImage ?? HoverImage ?? NormalImage);
                fore = First(DownForeColor, HoverForeColor, NormalForeColor);
                back = First(DownBackColor, HoverBackColor, NormalBackColor);
            }
            else if (_hover)
            {
                background = Checked ? (BackgroundHoverCheckedImage ?? BackgroundDownImage ?? BackgroundNormalImage) : (BackgroundHoverImage ?? BackgroundNormalImage);
                // Checked images are tried before unchecked ones: with only NormalImageChecked and
                // HoverImage set, a hovered checked box shows NormalImageChecked.
                image = Checked ? (HoverImageChecked ?? NormalImageChecked ?? HoverImage ?? NormalImage) : (HoverImage ?? NormalImage);
                fore = First(HoverForeColor, NormalForeColor);
                // A hovered checked box borrows DownBackColor when HoverCheckedBackColor is empty.
                back = Checked ? First(HoverCheckedBackColor, DownBackColor, HoverBackColor, NormalBackColor) : First(HoverBackColor, NormalBackColor);
            }
            else
            {
                // The down look doubles as the checked look.
                background = Checked ? (BackgroundDownImage ?? BackgroundNormalImage) : BackgroundNormalImage;
                image = Checked ? (NormalImageChecked ?? NormalImage) : NormalImage;
                fore = NormalForeColor;
                back = Checked ? First(DownBackColor, NormalBackColor) : NormalBackColor;
            }

            // BackgroundImage is replaced only when at least one background state image was given,
            // so one set directly stays while none of these are used; the same holds for Image
            // below.
            if (BackgroundNormalImage != null || BackgroundHoverImage != null || BackgroundDownImage != null
                || BackgroundDisableImage != null || BackgroundHoverCheckedImage != null || BackgroundDisableCheckedImage != null)
            {
                BackgroundImage = background;
            }
            if (NormalImage != null || HoverImage != null || DownImage != null || DisableImage != null
                || NormalImageChecked != null || HoverImageChecked != null || DownImageChecked != null || DisableImageChecked != null)
            {
                Image = image;
            }
            // An empty fore colour leaves ForeColor as it was.
            if (!fore.IsEmpty)
            {
                ForeColor = fore;
            }
            _stateBackColor = back;
            Invalidate();
        }

        /// <summary>
        /// First non-empty colour in the given order, or Color.Empty when all are empty.
        /// </summary>
        private static Color First(params Color[] colors)
        {
            foreach (var color in colors)
            {
                if (!color.IsEmpty)
                    return color;
            }
            return Color.Empty;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            var rect = ClientRectangle;
            // The state fill is skipped whenever a BackgroundImage is present.
            if (BackgroundImage == null && !_stateBackColor.IsEmpty)
            {
                using (var brush = new SolidBrush(_stateBackColor))
                    g.FillRectangle(brush, rect);
            }

            // Padding is taken off every side before layout.
            var area = Rectangle.FromLTRB(rect.Left + Padding.Left, rect.Top + Padding.Top, rect.Right - Padding.Right, rect.Bottom - Padding.Bottom);
            if (Appearance == Appearance.Button)
            {
                // As a button there is no glyph; image and text share the padded area with a
                // 2-pixel gap.
                WImageButtonPainter.DrawContent(g, this, area, Image, ForeColor, 2);
            }
            else
            {
                float scaleX, scaleY;
                DpiEx.RefreshDpi(this, out scaleX, out scaleY);
                Rectangle content;
                // The square is 13 units scaled by the DPI factor, with a gap of 4 scaled units to
                // the content: 20 and 6 at scale 1.5.
                var box = WImageButtonPainter.GlyphRectangle(area, CheckAlign, scaleX, (int)Math.Round(4 * scaleX), out content);
                WImageButtonPainter.DrawCheckGlyph(g, box, CheckState, CheckBoxColor, CheckBoxBackColor, CheckedColor, scaleX);
                WImageButtonPainter.DrawContent(g, this, content, Image, ForeColor, 2);
            }
        }

        /// <summary>
        /// A CheckBox has no PerformClick of its own; this clicks it as the mouse would.
        /// </summary>
        public void PerformClick()
        {
            // Does nothing while the control cannot take focus or is Disabled; CheckBox.OnClick
            // raises Click and toggles Checked when AutoCheck is on.
            if (CanSelect && !Disabled)
            {
                OnClick(EventArgs.Empty);
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // && binds tighter than ||, so this reads as (Return refused) or (Space refused);
            // returning true marks the key as handled and the base class never sees it.
            if (!AcceptReturn && keyData == Keys.Return || !AcceptSpace && keyData == Keys.Space)
            {
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Space is also stopped at KeyDown so the base key handling does not receive it.
            if (!AcceptSpace && e.KeyCode == Keys.Space)
            {
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        protected override void OnClick(EventArgs e)
        {
            // Clicks are dropped while Disabled, so Checked does not toggle and Click is not
            // raised.
            if (!Disabled)
            {
                base.OnClick(e);
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            // While Disabled the look does not change and MouseEnter is not raised, since the base
            // handler is not called; OnMouseLeave below works the same way.
            if (!Disabled)
            {
                _hover = true;
                UpdateState();
                base.OnMouseEnter(e);
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (!Disabled)
            {
                _hover = false;
                UpdateState();
                base.OnMouseLeave(e);
            }
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            if (!Disabled)
            {
                if (mevent.Button == MouseButtons.Left)
                {
                    // Only the left button gives the down look, but the release of any button
                    // clears it in OnMouseUp.
                    _down = true;
                    UpdateState();
                }
                base.OnMouseDown(mevent);
            }
        }

        /// <summary>
        /// Also called by derived classes after a resize with the screen cursor position, so the
        /// hover look is taken from where the cursor is now.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            if (!Disabled)
            {
                _down = false;
                // Only with a handle is the hover state recomputed from the cursor; otherwise
                // _hover keeps its value.
                if (IsHandleCreated)
                {
                    // MousePosition is in screen coordinates; a release outside the control ends
                    // without the hover look.
                    _hover = ClientRectangle.Contains(PointToClient(MousePosition));
                }
                UpdateState();
                base.OnMouseUp(mevent);
            }
        }

        protected override void OnMouseMove(MouseEventArgs mevent)
        {
            // MouseMove is not raised while Disabled.
            if (!Disabled)
            {
                base.OnMouseMove(mevent);
            }
        }
    }
}
