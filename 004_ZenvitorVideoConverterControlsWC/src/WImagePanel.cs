/*
 * Draws a panel that can sit transparently over its parent, with optional rounded corners, a
 * three-piece background and border sides, and a centred background image that follows the mouse.
 * The mouse handlers swap BackgroundImage between the normal, hover and down images.
 * OnPaintBackground hands all drawing to WImagePanelPainter, which paints the background first and
 * then the border on top. Change notification goes through the two OnPropertyChanged helpers,
 * which raise PropertyChanged with a name taken from a string or from a property expression.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq.Expressions;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Transparent panel that draws border sides, an optional rounded shape (CornerRadius, with
    /// BackBackColor outside it), a background of three pieces, and switches its background image
    /// between the normal, hover and down images as the mouse moves over it.
    /// </summary>
    public class WImagePanel : Panel, INotifyPropertyChanged
    {
        private Color _borderColor;
        private AnchorStyles _borderSides;
        private Image _backgroundNormalImage;

        public event PropertyChangedEventHandler PropertyChanged;

        public Color BorderColor
        {
            get { return _borderColor; }
            // Invalidate shows the new border at once, while BackBackColor and CornerRadius only
            // take effect at the next repaint.
            set
            {
                _borderColor = value;
                Invalidate();
            }
        }

        public AnchorStyles BorderSides
        {
            get { return _borderSides; }
            set
            {
                _borderSides = value;
                Invalidate();
            }
        }

        public Color BackBackColor { get; set; }

        public ArcRadiusF CornerRadius { get; set; }

        public Image BackgroundNormalImage
        {
            get { return _backgroundNormalImage; }
            // Setting the normal image also displays it. The mouse handlers swap images only while
            // this image is non-null, so a panel without it keeps whatever BackgroundImage holds.
            set
            {
                _backgroundNormalImage = value;
                BackgroundImage = value;
            }
        }

        public Image BackgroundHoverImage { get; set; }
        public Image BackgroundDownImage { get; set; }

        public Image LeftImagePiece { get; set; }
        public Image MiddleImagePiece { get; set; }
        public Image RightImagePiece { get; set; }

        protected override bool ShowFocusCues
        {
            get { return false; }
        }

        public WImagePanel()
        {
            Font = GlobalFonts.Font12;
            DoubleBuffered = ResizeRedraw = true;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Opaque, false);
            Margin = Padding = Padding.Empty;
            BackColor = ForeColor = Color.Transparent;
            BackgroundImageLayout = ImageLayout.Center;

            // On entry the parent's cursor is reset, and the hover image is shown, or the normal
            // image when no hover image is set.
            MouseEnter += (sender, args) =>
            {
                var control = sender as Control;
                if (control != null && control.Parent != null)
                    control.Parent.ResetCursor();
                if (BackgroundNormalImage != null)
                    BackgroundImage = BackgroundHoverImage ?? BackgroundNormalImage;
            };
            MouseLeave += (sender, args) =>
            {
                if (BackgroundNormalImage != null)
                    BackgroundImage = BackgroundNormalImage;
            };
            // The down image falls back to the hover image and then to the normal image.
            MouseDown += (sender, args) =>
            {
                if (BackgroundNormalImage != null)
                    BackgroundImage = BackgroundDownImage ?? BackgroundHoverImage ?? BackgroundNormalImage;
            };
            MouseUp += (sender, args) =>
            {
                // On release the hover image returns only if the pointer is still inside the
                // client area. For example, a press dragged off the panel and released outside
                // goes back to the normal image.
                if (BackgroundNormalImage != null)
                    BackgroundImage = ClientRectangle.Contains(PointToClient(MousePosition))
                        ? BackgroundHoverImage ?? BackgroundNormalImage
                        : BackgroundNormalImage;
            };
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // The background is painted first, so the border sides land on top of the pieces and
            // the rounded fill.
            WImagePanelPainter.PaintBackground(this, e, BackBackColor, CornerRadius,
                LeftImagePiece, MiddleImagePiece, RightImagePiece, base.OnPaintBackground);
            WImagePanelPainter.PaintBorder(this, e.Graphics, BorderSides, BorderColor, CornerRadius);
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            OnPropertyChanged(propertyExpression.ExtractPropertyName());
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local, so a subscriber detaching between the null check
            // and the call cannot cause a null call.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
