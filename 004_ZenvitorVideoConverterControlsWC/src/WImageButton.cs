/*
 * Provides a flat WinForms button whose background image, foreground image and text colour switch
 * among normal, hover, pressed and disabled variants as mouse events arrive. The constructor
 * attaches handlers to the control's own events. Each handler picks a variant and falls back to
 * the normal one, and a swap happens only when the matching normal value is set. A separate
 * Disabled flag, kept in step with Enabled, drives the disabled look and makes the overridden
 * input methods drop mouse events and clicks. On resize, optional piece images are stretched into
 * full-size backgrounds, and a paint handler draws one-pixel borders on the chosen sides.
 */
namespace Zenvitor.VideoConverter.Controls.WControl
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Linq;
    using System.Windows.Forms;

    using Zenvitor.Infrastructure;
    using Zenvitor.Infrastructure.Extension;
    using Zenvitor.Infrastructure.Utility;

    public class WImageButton : System.Windows.Forms.Button
    {
        /// <summary>
        /// These back colours are kept here until a handle exists. The setters write FlatAppearance
        /// only once IsHandleCreated is true, and the HandleCreated handler copies the stored
        /// values over.
        /// </summary>
        private Color _mouseDownBackColor;
        private Color _mouseOverBackColor;

        /// <summary>
        /// Baseline text colour; when it is left empty, none of the state handlers touch ForeColor
        /// at all.
        /// </summary>
        private Color _normalForeColor;

        /// <summary>
        /// Baseline images; a null value turns off the matching image swaps in every state handler.
        /// </summary>
        private Image _normalImage, _backgroundNormalImage;

        /// <summary>
        /// Kept apart from Enabled so the look and the input blocking can be driven directly; the
        /// EnabledChanged handler keeps it equal to !Enabled.
        /// </summary>
        private volatile bool _disabled;

        public Color NormalForeColor
        {
            get
            {
                return _normalForeColor;
            }
            set
            {
                _normalForeColor = value;
                // An empty colour is stored but leaves the current ForeColor in place.
                if (!value.IsEmpty)
                {
                    ForeColor = value;
                }
            }
        }

        public Color DownForeColor { get; set; }
        public Color HoverForeColor { get; set; }
        public Color DisableForeColor { get; set; }

        public Image NormalImage
        {
            get { return _normalImage; }
            set
            {
                _normalImage = value;
                // While the control is not enabled the shown Image is left alone; the Disabled
                // setter or the HandleCreated handler picks DisableImage instead.
                if (Enabled)
                {
                    Image = value;
                }
            }
        }

        public Image DownImage { get; set; }
        public Image HoverImage { get; set; }
        public Image DisableImage { get; set; }


        public Image BackgroundNormalImage
        {
            get { return _backgroundNormalImage; }
            set
            {
                _backgroundNormalImage = value;
                // Unlike NormalImage, this always replaces the shown background, even while
                // disabled or hovered.
                BackgroundImage = value;
            }
        }


        /// <summary>
        /// Piece images are optional sources: the SizeChanged handler stretches each one into the
        /// full-size background for the same state.
        /// </summary>
        public Image BackgroundNormalImagePiece { get; set; }
        public Image BackgroundDownImage { get; set; }
        public Image BackgroundDownImagePiece { get; set; }
        public Image BackgroundHoverImage { get; set; }
        public Image BackgroundHoverImagePiece { get; set; }
        public Image BackgroundDisableImage { get; set; }

        /// <summary>
        /// Strip image whose pixel column 1 is drawn down the left edge and column 0 down the right
        /// edge of each built background.
        /// </summary>
        public Image BackgroundLine { get; set; }

        public Color CheckedBackColor { get; set; }

        /// <summary>
        /// Only the Left, Right, Top and Bottom flags are read, by the paint handler, and
        /// BorderColor must be non-empty for anything to be drawn.
        /// </summary>
        public AnchorStyles BorderSides { get; set; }
        public Color BorderColor { get; set; }

        public Color MouseDownBackColor
        {
            get { return _mouseDownBackColor; }
            set
            {
                _mouseDownBackColor = value;
                // Before a handle exists only the field is stored, and the HandleCreated handler
                // applies it.
                if (IsHandleCreated)
                {
                    FlatAppearance.MouseDownBackColor = MouseDownBackColor;
                }
            }
        }

        public Color MouseOverBackColor
        {
            get { return _mouseOverBackColor; }
            set
            {
                _mouseOverBackColor = value;
                if (IsHandleCreated)
                {
                    FlatAppearance.MouseOverBackColor = MouseOverBackColor;
                }
            }
        }

        public event EventHandler DisabledChanged;
        /// <summary>
        /// Setting this, even to the current value, recomputes the shown images and ForeColor when
        /// a live handle exists. It then raises DisabledChanged, which also happens when no handle
        /// exists yet.
        /// </summary>
        public bool Disabled
        {
            get
            {
                return _disabled;
            }
            set
            {
                _disabled = value;

                // Visual updates are skipped before the handle exists and during disposal, and the
                // HandleCreated handler reapplies them later.
                if (IsHandleCreated && !(Disposing || IsDisposed))
                {
                    if (value)
                    {
                        var pos = MousePosition;
                        OnMouseUp(new MouseEventArgs(MouseButtons, 1, pos.X, pos.Y, 0));
                        OnMouseLeave(new MouseEventArgs(MouseButtons, 1, pos.X, pos.Y, 0));
                    }

                    // Each part follows one rule: when disabled it uses the Disable variant,
                    // falling back to Normal; otherwise it uses Normal.
                    if (BackgroundNormalImage != null)
                    {
                        BackgroundImage = !Disabled ? BackgroundNormalImage : (BackgroundDisableImage ?? BackgroundNormalImage);
                    }

                    if (NormalImage != null)
                    {
                        Image = !Disabled ? NormalImage : (DisableImage ?? NormalImage);
                    }

                    if (!NormalForeColor.IsEmpty)
                    {
                        // Example: with Disabled true and DisableForeColor empty, NormalForeColor
                        // is kept.
                        ForeColor = !Disabled || DisableForeColor.IsEmpty ? NormalForeColor : DisableForeColor;
                    }

                    // Refresh repaints at once, so the new state shows without waiting for a later
                    // paint.
                    Refresh();
                }

                // The delegate is copied to a local before the null check, so the null check and
                // the call use the same snapshot.
                var handler = DisabledChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// When false, ProcessCmdKey swallows the Return key; AcceptSpace does the same for Space.
        /// </summary>
        public bool AcceptReturn { get; set; }

        public bool AcceptSpace { get; set; }

        /// <summary>
        /// Returning false suppresses the focus rectangle.
        /// </summary>
        protected override bool ShowFocusCues
        {
            get { return false; }
        }

        /// <summary>
        /// The hand cursor is used when no other cursor is set, and ResetCursor assigns it too.
        /// </summary>
        protected override Cursor DefaultCursor
        {
            get { return Cursors.Hand; }
        }

        /// <summary>
        /// The override only delegates to the base. It carries a DefaultValue that matches the
        /// constructor's MiddleRight, so the designer treats that value as unchanged.
        /// </summary>
        [System.ComponentModel.DefaultValue(ContentAlignment.MiddleRight)]
        public override ContentAlignment TextAlign {
            get {
                return base.TextAlign;
            }
            set {
                base.TextAlign = value;
            }
        }

        /// <summary>
        /// Assigns DefaultCursor explicitly, so a reset gives the hand cursor instead of an unset
        /// cursor.
        /// </summary>
        public override void ResetCursor()
        {
            Cursor = DefaultCursor;
        }

        /// <summary>
        /// Property assignments here go through the setters above. Because no handle exists yet,
        /// the FlatAppearance colours are only stored, and the HandleCreated handler applies them
        /// later.
        /// </summary>
        public WImageButton()
        {
            AcceptReturn = AcceptSpace = true;
            CheckedBackColor = Color.Transparent;
            MouseDownBackColor = Color.Transparent;
            MouseOverBackColor = Color.Transparent;

            AutoSize = false;
            AutoEllipsis = true;
            Font = GlobalFonts.Font12;

            DoubleBuffered = ResizeRedraw = true;
            // A transparent back colour needs this style, and with Opaque off the background
            // behind the button is painted first.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Opaque, false);

            Margin = Padding = System.Windows.Forms.Padding.Empty;
            BackColor = ForeColor = Color.Transparent;
            BackgroundImageLayout = ImageLayout.Center;
            base.TextAlign = ContentAlignment.MiddleRight;
            TextImageRelation = TextImageRelation.ImageBeforeText;
            UseMnemonic = false;
            FlatStyle = FlatStyle.Flat;
            // A flat style with a zero-width border leaves the look to the images and to the paint
            // handler's borders.
            FlatAppearance.BorderSize = 0;
            FlatAppearance.BorderColor = Color.FromArgb(0);

            // Runs once the window handle exists and brings FlatAppearance, the images and the
            // text colour in line with the current state. The final Disabled = Disabled replays
            // the state logic and raises DisabledChanged.
            HandleCreated += (sender, args) =>
            {
                FlatAppearance.CheckedBackColor = CheckedBackColor;
                FlatAppearance.MouseDownBackColor = MouseDownBackColor;
                FlatAppearance.MouseOverBackColor = MouseOverBackColor;

                // Unlike the state handlers, these two assignments are not gated on the normal
                // images, so a null normal image clears BackgroundImage or Image here.
                BackgroundImage = !Enabled ? (BackgroundDisableImage ?? BackgroundNormalImage) : BackgroundNormalImage;
                Image = !Enabled ? (DisableImage ?? NormalImage) : NormalImage;
                if (!NormalForeColor.IsEmpty)
                {
                    ForeColor = NormalForeColor;
                }

                Disabled = Disabled;
            };

            // Keeps Disabled as the inverse of Enabled, so toggling Enabled alone switches the
            // looks.
            EnabledChanged += (sender, args) =>
            {
                Disabled = !Enabled;
            };

            // Reached only when not Disabled, because the OnMouseEnter override does not raise the
            // event then; that is why this handler shows the hover variants without a disabled
            // check.
            MouseEnter += (sender, args) =>
            {
                if (IsHandleCreated && !(Disposing || IsDisposed))
                {
                    if (BackgroundNormalImage != null)
                    {
                        BackgroundImage = BackgroundHoverImage ?? BackgroundNormalImage;
                    }

                    if (NormalImage != null)
                    {
                        Image = HoverImage ?? NormalImage;
                    }

                    if (!NormalForeColor.IsEmpty)
                    {
                        ForeColor = HoverForeColor.IsEmpty ? NormalForeColor : HoverForeColor;
                    }
                }
            };

            // Makes the parent reset its own cursor each time the pointer enters this button.
            MouseEnter += (o, eventArgs) =>
            {
                if (IsHandleCreated && !(Disposing || IsDisposed) && o is Control && (o as Control).Parent != null)
                {
                    (o as Control).Parent.ResetCursor();
                }
            };

            // Restores the resting look for the current Disabled state, using the same rules as
            // the Disabled setter.
            MouseLeave += (sender, args) =>
            {
                if (IsHandleCreated && !(Disposing || IsDisposed))
                {
                    if (BackgroundNormalImage != null)
                    {
                        BackgroundImage = !Disabled ? BackgroundNormalImage : (BackgroundDisableImage ?? BackgroundNormalImage);
                    }

                    if (NormalImage != null)
                    {
                        Image = !Disabled ? NormalImage : (DisableImage ?? NormalImage);
                    }

                    if (!NormalForeColor.IsEmpty)
                    {
                        ForeColor = !Disabled || DisableForeColor.IsEmpty ? NormalForeColor : DisableForeColor;
                    }
                }
            };

            // The pressed look falls back step by step through Down, Hover and Normal. For
            // example, with only HoverImage set, the pressed Image is HoverImage.
            MouseDown += (sender, args) =>
            {
                if (IsHandleCreated && !(Disposing || IsDisposed))
                {
                    if (BackgroundNormalImage != null)
                    {
                        BackgroundImage = BackgroundDownImage ?? BackgroundHoverImage ?? BackgroundNormalImage;
                    }

                    if (NormalImage != null)
                    {
                        Image = DownImage ?? HoverImage ?? NormalImage;
                    }

                    if (!NormalForeColor.IsEmpty)
                    {
                        // The nested conditional reads as DownForeColor if set, else
                        // HoverForeColor if set, else NormalForeColor.
                        ForeColor = DownForeColor.IsEmpty ? HoverForeColor.IsEmpty ? NormalForeColor : HoverForeColor : DownForeColor;
                    }
                }
            };

            // After release, the look depends on where the pointer is now rather than where it was
            // pressed. Inside the client area it shows the hover variants, outside it shows the
            // normal ones, and it shows the disabled variants when Disabled.
            MouseUp += (sender, args) =>
            {
                if (IsHandleCreated && !(Disposing || IsDisposed))
                {
                    var form = FindForm();
                    // Skips updates while the owning form is being disposed; a button with no form
                    // still updates.
                    if (form == null || !(form.IsDisposed || form.Disposing))
                    {
                        // MousePosition is in screen coordinates, so it is converted before it is
                        // tested against ClientRectangle.
                        var pos = PointToClient(MousePosition);

                        if (BackgroundNormalImage != null)
                        {
                            BackgroundImage = !Disabled ? (!ClientRectangle.Contains(pos) ? BackgroundNormalImage : (BackgroundHoverImage ?? BackgroundNormalImage)) : (BackgroundDisableImage ?? BackgroundNormalImage);
                        }

                        if (NormalImage != null)
                        {
                            Image = !Disabled ? (!ClientRectangle.Contains(pos) ? NormalImage : (HoverImage ?? NormalImage)) : (DisableImage ?? NormalImage);
                        }

                        if (!NormalForeColor.IsEmpty)
                        {
                            ForeColor = !Disabled || DisableForeColor.IsEmpty ? (!ClientRectangle.Contains(pos) ? NormalForeColor : (HoverForeColor.IsEmpty ? NormalForeColor : HoverForeColor)) : DisableForeColor;
                        }
                    }
                }
            };

            // Rebuilds the full-size backgrounds from the piece images on every size change. The
            // three blocks differ only in which piece and target they use.
            SizeChanged += (sender, args) =>
            {
                var clientRectangle = ClientRectangle;
                // A zero or negative client size would make the Bitmap constructor throw, so
                // nothing is rebuilt in that case.
                if (clientRectangle.Width <= 0 || clientRectangle.Height <= 0)
                {
                    return;
                }
                //normal back image
                if (BackgroundNormalImagePiece != null)
                {
                    BackgroundNormalImage = new Bitmap(clientRectangle.Width, clientRectangle.Height, BackgroundNormalImagePiece.PixelFormat);
                    using (var g = Graphics.FromImage(BackgroundNormalImage))
                    {
                        // Worked example for a 100-pixel-wide client with BackgroundLine set: the
                        // edges go at x=0 and x=99, and the piece fills x=1 through x=98, which is
                        // 98 pixels.
                        var drawLineWidth = 0;
                        var drawPieceWidth = clientRectangle.Width;
                        if (BackgroundLine != null)
                        {
                            drawLineWidth += 1;
                            drawPieceWidth -= 2;

                            // The destination rectangles are one pixel wide and full height, so a
                            // single column of the line image is stretched vertically.
                            g.DrawImage(BackgroundLine, new Rectangle(0, 0, 1, clientRectangle.Height), new Rectangle(1, 0, 1, BackgroundLine.Height), GraphicsUnit.Pixel);
                            g.DrawImage(BackgroundLine, new Rectangle(clientRectangle.Right - 1, 0, 1, clientRectangle.Height), new Rectangle(0, 0, 1, BackgroundLine.Height), GraphicsUnit.Pixel);
                        }
                        // The piece's last pixel column is left out of the source, and the rest is
                        // stretched to drawPieceWidth by the client height.
                        g.DrawImage(BackgroundNormalImagePiece, new Rectangle(drawLineWidth, 0, drawPieceWidth, clientRectangle.Height), new Rectangle(0, 0, BackgroundNormalImagePiece.Width - 1, BackgroundNormalImagePiece.Height), GraphicsUnit.Pixel);
                    }
                    // Only the normal variant is shown at once; the down and hover variants wait
                    // for the mouse handlers.
                    BackgroundImage = BackgroundNormalImage;
                }
                //down back image
                if (BackgroundDownImagePiece != null)
                {
                    // Same construction as the normal background, for the pressed state.
                    BackgroundDownImage = new Bitmap(clientRectangle.Width, clientRectangle.Height,
                        BackgroundDownImagePiece.PixelFormat);
                    using (var g = Graphics.FromImage(BackgroundDownImage))
                    {
                        var drawLineWidth = 0;
                        var drawPieceWidth = clientRectangle.Width;
                        if (BackgroundLine != null)
                        {
                            drawLineWidth += 1;
                            drawPieceWidth -= 2;

                            g.DrawImage(BackgroundLine, new Rectangle(0, 0, 1, clientRectangle.Height),
                                new Rectangle(1, 0, 1, BackgroundLine.Height), GraphicsUnit.Pixel);
                            g.DrawImage(BackgroundLine,
                                new Rectangle(clientRectangle.Right - 1, 0, 1, clientRectangle.Height),
                                new Rectangle(0, 0, 1, BackgroundLine.Height), GraphicsUnit.Pixel);
                        }
                        g.DrawImage(BackgroundDownImagePiece,
                            new Rectangle(drawLineWidth, 0, drawPieceWidth, clientRectangle.Height),
                            new Rectangle(0, 0, BackgroundDownImagePiece.Width - 1, BackgroundDownImagePiece.Height),
                            GraphicsUnit.Pixel);
                    }
                }
                //hover back image
                if (BackgroundHoverImagePiece != null)
                {
                    // Same construction again, for the hover state.
                    BackgroundHoverImage = new Bitmap(clientRectangle.Width, clientRectangle.Height,
                        BackgroundHoverImagePiece.PixelFormat);
                    using (var g = Graphics.FromImage(BackgroundHoverImage))
                    {
                        var drawLineWidth = 0;
                        var drawPieceWidth = clientRectangle.Width;
                        if (BackgroundLine != null)
                        {
                            drawLineWidth += 1;
                            drawPieceWidth -= 2;

                            g.DrawImage(BackgroundLine, new Rectangle(0, 0, 1, clientRectangle.Height),
                                new Rectangle(1, 0, 1, BackgroundLine.Height), GraphicsUnit.Pixel);
                            g.DrawImage(BackgroundLine,
                                new Rectangle(clientRectangle.Right - 1, 0, 1, clientRectangle.Height),
                                new Rectangle(0, 0, 1, BackgroundLine.Height), GraphicsUnit.Pixel);
                        }
                        g.DrawImage(BackgroundHoverImagePiece,
                            new Rectangle(drawLineWidth, 0, drawPieceWidth, clientRectangle.Height),
                            new Rectangle(0, 0, BackgroundHoverImagePiece.Width - 1, BackgroundHoverImagePiece.Height),
                            GraphicsUnit.Pixel);
                    }
                }
            };

            // A font change reruns OnSizeChanged, which raises SizeChanged, so every size handler,
            // including those added by derived classes, rebuilds its backgrounds.
            FontChanged += (sender, args) =>
            {
                OnSizeChanged(EventArgs.Empty);
            };

            // Draws a one-pixel line along each side flagged in BorderSides. For a 100x30 client,
            // the right line runs at x=99 and the bottom line at y=29.
            Paint += (sender, args) => {
                var rect = ClientRectangle;

                #region border draw
                var g = args.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Each side is tested as a single flag, so several sides can be combined in
                // BorderSides.
                if ((BorderSides & AnchorStyles.Left) == AnchorStyles.Left)
                {
                    if (!BorderColor.IsEmpty)
                    {
                        g.DrawLine(new Pen(BorderColor), new Point(0, 0), new Point(0, rect.Bottom - 1));
                    }
                }

                if ((BorderSides & AnchorStyles.Right) == AnchorStyles.Right)
                {
                    if (!BorderColor.IsEmpty)
                    {
                        g.DrawLine(new Pen(BorderColor), new Point(rect.Right - 1, 0), new Point(rect.Right - 1, rect.Bottom - 1));
                    }
                }

                if ((BorderSides & AnchorStyles.Top) == AnchorStyles.Top)
                {
                    if (!BorderColor.IsEmpty)
                    {
                        g.DrawLine(new Pen(BorderColor), new Point(0, 0), new Point(rect.Right - 1, 0));
                    }
                }

                if ((BorderSides & AnchorStyles.Bottom) == AnchorStyles.Bottom)
                {
                    if (!BorderColor.IsEmpty)
                    {
                        g.DrawLine(new Pen(BorderColor), new Point(0, rect.Bottom - 1), new Point(rect.Right - 1, rect.Bottom - 1));
                    }
                } 
                #endregion
            };
        }

        /// <summary>
        /// Returning true marks the key as handled, so a rejected Return or Space never reaches the
        /// button. Because &amp;&amp; binds tighter than ||, each key is checked against its own
        /// flag.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (!AcceptReturn && keyData == Keys.Return || !AcceptSpace && keyData == Keys.Space)
            {
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Lets the base handle the message first; then, while Disabled, it replaces the result of
        /// message 132 with -1.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (Disabled)
            {
                switch (m.Msg)
                {
                    case 132:
                        {
                            m.Result = (IntPtr)(-1);
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Dropping the call while Disabled means Click is not raised, even though Enabled may
        /// still be true.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            if (!Disabled)
            {
                base.OnClick(e);
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            if (!Disabled)
            {
                base.OnMouseEnter(e);
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (!Disabled)
            {
                base.OnMouseLeave(e);
            }
        }

        /// <summary>
        /// Because these overrides return early, the constructor's mouse handlers never run while
        /// Disabled.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            if (!Disabled)
            {
                base.OnMouseUp(mevent);
            }
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            if (!Disabled)
            {
                base.OnMouseDown(mevent);
            }
        }
        protected override void OnMouseMove(MouseEventArgs mevent)
        {
            if (!Disabled)
            {
                base.OnMouseMove(mevent);
            }
        }

        /// <summary>
        /// Reflects only the last InvokeMouseEnter or InvokeMouseLeave call; real mouse movement
        /// does not change it.
        /// </summary>
        public bool MouseEntered { get; private set; }

        /// <summary>
        /// Lets outside code drive the hover look; the call still passes through the Disabled check
        /// in OnMouseEnter.
        /// </summary>
        public void InvokeMouseEnter(EventArgs eventArgs)
        {
            MouseEntered = true;
            OnMouseEnter(eventArgs);
        }

        public void InvokeMouseLeave(EventArgs eventArgs)
        {
            MouseEntered = false;
            OnMouseLeave(eventArgs);
        }

        /// <summary>
        /// Simulates a press through the same overridden path, so the pressed look follows;
        /// InvokeMouseUp does the same for the release look.
        /// </summary>
        public void InvokeMouseDown(MouseEventArgs mouseEventArgs)
        {
            OnMouseDown(mouseEventArgs);
        }

        public void InvokeMouseUp(MouseEventArgs mouseEventArgs)
        {
            OnMouseUp(mouseEventArgs);
        }
    }
}
