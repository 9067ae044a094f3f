/*
 * Keeps a radio button's look in step with its state. The mouse handlers set _hover and _down,
 * Enabled and handle creation feed Disabled, and CheckedChanged runs UpdateState again.
 * UpdateState picks images and colours for the combined state through fallback chains, applies
 * them to Image, BackgroundImage and ForeColor, and stores the fill colour for OnPaint. While
 * Disabled, clicks, mouse moves and hover or press changes are swallowed, and AcceptReturn and
 * AcceptSpace can keep those keys from reaching the button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Owner-drawn radio button, the counterpart of WImageCheckBox. As a button (Appearance.Button)
    /// its Image, BackgroundImage, fore and fill colour follow the normal, hover, down and disabled
    /// states, each with a checked variant; as a plain radio button it draws its circle in
    /// RadioButtonColor and RadioButtonBackColor with the dot in CheckedColor. BorderSides are
    /// drawn in BorderColor, and PressOffset shifts the content by a pixel while pressed.
    /// </summary>
    public class WImageRadioButton : RadioButton
    {
        /// <summary>
        /// The EnabledChanged handler mirrors this flag from Enabled. Disabled can also be set
        /// directly, which gives the disabled look and blocks clicks while the control stays
        /// enabled.
        /// </summary>
        private volatile bool _disabled;
        /// <summary>
        /// OnMouseEnter, OnMouseLeave, OnMouseDown and OnMouseUp set _hover and _down, UpdateState
        /// reads them, and setting Disabled clears both.
        /// </summary>
        private bool _hover;
        private bool _down;
        /// <summary>
        /// Holds the fill chosen by UpdateState for OnPaint. It is kept apart from BackColor, which
        /// stays Transparent.
        /// </summary>
        private Color _stateBackColor;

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
        public Color CheckedForeColor { get; set; }
        public Color DisableCheckedForeColor { get; set; }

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
        public Color RadioButtonColor { get; set; }
        public Color RadioButtonBackColor { get; set; }

        public Color BorderColor { get; set; }
        public AnchorStyles BorderSides { get; set; }

        /// <summary>
        /// Moves image and text one pixel right and down while the button is pressed.
        /// </summary>
        public bool PressOffset { get; set; }

        /// <summary>
        /// Pixels between the image (or the circle) and the text.
        /// </summary>
        public int TextImageSpace { get; set; }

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
                    // Clearing both flags means a button that is enabled again starts from the
                    // normal look, even with the pointer over it, until the next mouse event.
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

        public WImageRadioButton()
        {
            AcceptReturn = AcceptSpace = true;
            CheckedColor = Color.FromArgb(51, 161, 224);
            RadioButtonColor = SystemColors.ControlDarkDark;
            RadioButtonBackColor = SystemColors.ControlLightLight;
            TextImageSpace = 2;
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

            // Assigning Disabled to itself runs UpdateState once the window exists, which applies
            // the first state look. EnabledChanged keeps Disabled the inverse of Enabled.
            HandleCreated += (sender, args) => Disabled = Disabled;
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
            if (Disabled)
            {
                // Disabled outranks down and hover. Each chain falls back to less specific images;
                // for example, a checked disabled button with only BackgroundDisableImage set uses
                // that image.
                background = Checked ? (BackgroundDisableCheckedImage ?? BackgroundDisableImage ?? BackgroundNormalImage) : (BackgroundDisableImage ?? BackgroundNormalImage);
                image = Checked ? (DisableImageChecked ?? NormalImageChecked ?? DisableImage ?? NormalImage) : (DisableImage ?? NormalImage);
                fore = Checked ? First(DisableCheckedForeColor, DisableForeColor, NormalForeColor) : First(DisableForeColor, NormalForeColor);
                back = Checked ? First(DisableCheckedBackColor, DisableBackColor, NormalBackColor) : First(DisableBackColor, NormalBackColor);
            }
            else if (_down)
            {
                // While pressed, the background ignores Checked, and the fore and fill colours
                // fall back from down to hover to normal.
                background = BackgroundDownImage ?? BackgroundHoverImage ?? BackgroundNormalImage;
                image = Checked ? (DownImageChecked ?? HoverImageChecked ?? NormalImageChecked ?? DownImage ?? HoverImage ?? NormalImage) : (DownImage ?? HoverImage ?? NormalImage);
                fore = First(DownForeColor, HoverForeColor, NormalForeColor);
                back = First(DownBackColor, HoverBackColor, NormalBackColor);
            }
            else if (_hover)
            {
                // A hovered checked button borrows the down image and the down fill when no
                // hover-checked variants are set.
                background = Checked ? (BackgroundHoverCheckedImage ?? BackgroundDownImage ?? BackgroundNormalImage) : (BackgroundHoverImage ?? BackgroundNormalImage);
                image = Checked ? (HoverImageChecked ?? NormalImageChecked ?? HoverImage ?? NormalImage) : (HoverImage ?? NormalImage);
                fore = Checked ? First(CheckedForeColor, HoverForeColor, NormalForeColor) : First(HoverForeColor, NormalForeColor);
                back = Checked ? First(HoverCheckedBackColor, DownBackColor, HoverBackColor, NormalBackColor) : First(HoverBackColor, NormalBackColor);
            }
            else
            {
                // The down look doubles as the checked look.
                background = Checked ? (BackgroundDownImage ?? BackgroundNormalImage) : BackgroundNormalImage;
                image = Checked ? (NormalImageChecked ?? NormalImage) : NormalImage;
                fore = Checked ? First(CheckedForeColor, NormalForeColor) : NormalForeColor;
                back = Checked ? First(DownBackColor, NormalBackColor) : NormalBackColor;
            }

            // BackgroundImage is assigned only when at least one background image is configured,
            // so a button with none keeps a BackgroundImage set from outside. The same rule
            // applies to Image below.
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
            // An empty colour leaves ForeColor as it was, so a state with no colours configured
            // keeps the previous text colour.
            if (!fore.IsEmpty)
            {
                ForeColor = fore;
            }
            // When back is Color.Empty, OnPaint draws no fill and the transparent background shows
            // through.
            _stateBackColor = back;
            Invalidate();
        }

        /// <summary>
        /// Returns the first non-empty colour, or Color.Empty when all are empty. For example,
        /// First(Empty, Red, Blue) is Red.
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
            if (BackgroundImage == null && !_stateBackColor.IsEmpty)
            {
                using (var brush = new SolidBrush(_stateBackColor))
                    g.FillRectangle(brush, rect);
            }

            // Content is laid out inside Padding. For example, a 100x30 control with Padding 5 on
            // every side draws into the 90x20 rectangle starting at (5,5).
            var area = Rectangle.FromLTRB(rect.Left + Padding.Left, rect.Top + Padding.Top, rect.Right - Padding.Right, rect.Bottom - Padding.Bottom);
            // The shift is applied after padding, so pressed content can reach one pixel into the
            // right and bottom padding.
            if (PressOffset && _down)
            {
                area.Offset(1, 1);
            }
            if (Appearance == Appearance.Button)
            {
                WImageButtonPainter.DrawContent(g, this, area, Image, ForeColor, TextImageSpace);
            }
            else
            {
                float scaleX, scaleY;
                DpiEx.RefreshDpi(this, out scaleX, out scaleY);
                Rectangle content;
                // The space passed to GlyphRectangle is scaled by the horizontal DPI factor; for
                // example, TextImageSpace 2 at scaleX 1.5 gives Math.Round(3.0) = 3 pixels.
                // DrawContent below still gets the unscaled value.
                var circle = WImageButtonPainter.GlyphRectangle(area, CheckAlign, scaleX, (int)Math.Round(TextImageSpace * scaleX), out content);
                WImageButtonPainter.DrawRadioGlyph(g, circle, Checked, RadioButtonColor, RadioButtonBackColor, CheckedColor);
                WImageButtonPainter.DrawContent(g, this, content, Image, ForeColor, TextImageSpace);
            }
            WImageButtonPainter.DrawBorder(g, rect, BorderSides, BorderColor);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Returning true marks the key as handled, so the button never acts on it. Because &&
            // binds tighter than ||, each key is checked only against its own flag.
            if (!AcceptReturn && keyData == Keys.Return || !AcceptSpace && keyData == Keys.Space)
            {
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Marking Space handled here, as well as in ProcessCmdKey, also stops the base
            // key-down handling for that key.
            if (!AcceptSpace && e.KeyCode == Keys.Space)
            {
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        protected override void OnClick(EventArgs e)
        {
            // Skipping base.OnClick while Disabled means Checked does not change and Click is not
            // raised, even when the control is still Enabled.
            if (!Disabled)
            {
                base.OnClick(e);
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            // While Disabled, neither the hover flag nor the base MouseEnter and MouseLeave events
            // change or fire.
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
                // Only the left button gives the pressed look, but base.OnMouseDown runs for any
                // button.
                if (mevent.Button == MouseButtons.Left)
                {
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
                if (IsHandleCreated)
                {
                    // Hover is recomputed from the cursor, so a release outside the control shows
                    // the normal look. Without a handle, PointToClient is skipped and _hover keeps
                    // its value.
                    _hover = ClientRectangle.Contains(PointToClient(MousePosition));
                }
                UpdateState();
                base.OnMouseUp(mevent);
            }
        }

        protected override void OnMouseMove(MouseEventArgs mevent)
        {
            // Mouse moves are swallowed while Disabled, so MouseMove handlers do not run.
            if (!Disabled)
            {
                base.OnMouseMove(mevent);
            }
        }
    }
}
