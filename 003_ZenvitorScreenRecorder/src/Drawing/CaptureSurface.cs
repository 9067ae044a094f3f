/*
 * Shows a captured screenshot as an editable crop region over a dimmed copy of the full capture.
 * The user can move or resize that region, draw elements on it, and bake finished elements into
 * the pixels. A full-size working bitmap holds all baked edits. The displayed Image is always
 * re-cut from it at the current image rectangle, whether through the WholeImage setter, SetImage
 * or OnPaint. Mouse down, move and up handlers share the start position, the current position and
 * the drag flags, and they decide between cropping, moving the canvas, moving an element and
 * drawing a new one. Every whole-image change records a memento before the bitmap is replaced, so
 * it can be undone.
 */
namespace Zenvitor.ScreenRecorder.Drawing
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Drawing.Imaging;
	using System.Windows.Forms;
    using Zenvitor.ScreenCaptureImage;
    using log4net;

	[Serializable]
	public class CaptureSurface : Surface
	{
		/// <summary>
		/// The capture as passed in. It is never written after construction, so CleanImage can
		/// reset to it and the zoomer can magnify it.
		/// </summary>
		[NonSerialized] private Image originalImage;
		/// <summary>
		/// Full-size working bitmap. Flattened elements and applied effects are written here, and
		/// the visible Image is a crop of it.
		/// </summary>
		[NonSerialized] private Image wholeImage;
		/// <summary>
		/// Dark grayscale copy of the capture. OnPaintBackground draws it everywhere, and OnPaint
		/// then covers the canvas area with the colour image, so everything outside the crop looks
		/// dimmed.
		/// </summary>
		[NonSerialized] private Image backgroundImage;
		[NonSerialized] private bool useDrawingMask;
        [NonSerialized] private bool showZoomer;
        [NonSerialized] private Rectangle zoomerRect = Rectangle.Empty;
        /// <summary>
        /// Last pointer position, updated on every move and on mouse up. EndDrawNewElement and the
        /// zoomer read it.
        /// </summary>
        [NonSerialized] private Point currentMousePos = Point.Empty;
        [NonSerialized] private bool canvasMoving;
        /// <summary>
        /// Canvas location when a canvas drag began. UpdateCanvasLocation adds the total mouse
        /// movement to it, rather than accumulating small steps.
        /// </summary>
        [NonSerialized] private Point canvasStartPos = Point.Empty;
        private ILog log = log4net.LogManager.GetLogger(typeof(CaptureSurface));

		/// <summary>
		/// Field initializers such as zoomer and sizeIndicator run before this body, so zoomer can
		/// be configured here even though it is declared below. The image and canvas rectangles
		/// start out covering the whole capture.
		/// </summary>
		public CaptureSurface(Image newImage)
		{
			originalImage = newImage;
			wholeImage = ImageOperator.Clone(originalImage as Bitmap);
			backgroundImage = ImageOperator.CreateGrayscaleDark(originalImage as Bitmap);

			Image = newImage;
			SetImageRect(new Rectangle(Point.Empty, newImage.Size));
			SetCanvasRect(imageRect);
			Width = imageRect.Width;
			Height = imageRect.Height;

            zoomer.ShowSize = true;
            zoomer.SourceImage = originalImage;

            ShowCanvasBorder = true;
            ShowSizingDots = true;
            ShowCanvasSize = true;
            EnableCanvasMoving = true;
		}

        /// <summary>
        /// Shows a magnified view of the original capture near the pointer while a sizing dot is
        /// being dragged.
        /// </summary>
        [NonSerialized] private Zoomer zoomer = new Zoomer();
        [NonSerialized] private SizeIndicator sizeIndicator = new SizeIndicator();
        public Image OriginalImage
        {
            get { return originalImage; }
        }

		public Image WholeImage
		{
			get { return wholeImage; }
			// Replacing the whole image immediately re-cuts the displayed Image at the current
			// image rectangle, so both stay consistent.
			set 
            {
                wholeImage = value;
                SetImage(imageRect);
            }
		}

		public Image CustomBackgroundImage
		{
			get { return backgroundImage; }
		}

		public bool UseDrawingMask
		{
			get { return useDrawingMask; }
			set { useDrawingMask = value; }
		}

		public Brush DrawingMaskBrush { get; set; }
        public bool ShowCanvasBorder { get; set; }
        public bool ShowSizingDots { get; set; }
        public bool ShowCanvasSize { get; set; }

		/// <summary>
		/// Set image in the specified region.
		/// </summary>
		public void SetImage(Rectangle imageRectangle)
		{
			// When CloneArea returns null, nothing changes: the image, the rectangles and the
			// modified flag all keep their previous values.
			Image image = ImageOperator.CloneArea(wholeImage, imageRectangle);
			if (image != null)
			{
				Image = image;
				SetImageRect(imageRectangle);
				SetCanvasRect(imageRect);
				modified = true;
			}
		}

        /// <summary>
        /// Resets the working bitmap to a copy of the original capture. The memento is built before
        /// WholeImage is replaced, so it is created from the pre-reset state.
        /// </summary>
        public void CleanImage()
        {
            Image image = ImageOperator.Clone(OriginalImage);
            if (image != null)
            {
                MakeUndoable(new SurfaceWholeImageChangeMemento(this), false);
                WholeImage = image;
                modified = true;
            }
        }

		/// <summary>
		/// Only the working and background bitmaps are disposed here. originalImage is left to the
		/// base class or to the caller.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				wholeImage.Dispose();
				backgroundImage.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Set the displayed image rectangle.
		/// </summary>
		private void SetImageRect(Rectangle rect)
		{
			// Assigning the rectangle only when it really differs keeps ImageRectUpdate listeners
			// from firing on every repaint.
			if (!imageRect.Equals(rect))
			{
				imageRect = rect;
				SendMessageEvent(this, SurfaceMessageType.ImageRectUpdate, "");
			}
		}

        /// <summary>
        /// Set the displayed canvas rectangle.
        /// </summary>
        public void SetCanvasRect(Rectangle rect)
        {
            // Sends CanvasRectUpdate only on a real change. UpdateCanvasSize and
            // UpdateCanvasLocation modify canvasRect directly and send the update themselves.
            if (!canvasRect.Equals(rect))
            {
                canvasRect = rect;
                SendMessageEvent(this, SurfaceMessageType.CanvasRectUpdate, "");
            }
        }

		/// <summary>
		/// Apply an effect to the surface.
		/// </summary>
        public override void ApplyBitmapEffect(IEffect effect)
        {
            // A null effect is ignored without logging and without recording any undo step.
            if (effect == null)
            {
                return;
            }

            try
            {
                Point offset = Point.Empty;
                // The effect runs on the cropped Image, not on the whole bitmap. It may report,
                // through offset, how far elements must shift to stay aligned.
                Image ret = ImageOperator.ApplyEffect(Image, effect, ref offset);
                if (ret != null)
                {
                    // Only size-preserving effects are accepted. Any other result is logged and
                    // discarded, and the surface stays unchanged.
                    if (Image.Size == ret.Size)
                    {
                        Bitmap retWhole = ImageOperator.Clone(wholeImage) as Bitmap;
                        if (retWhole == null)
                        {
                            return;
                        }

                        using (Graphics graphics = Graphics.FromImage(retWhole))
                        {
                            // SourceCopy replaces the destination pixels, including alpha, instead
                            // of blending over them. That way transparency produced by the effect
                            // reaches the working bitmap.
                            graphics.CompositingMode = CompositingMode.SourceCopy;
                            // Pastes the processed crop back at imageRect inside a copy of the
                            // whole bitmap. Assigning WholeImage below then re-cuts Image from
                            // that copy.
                            graphics.DrawImage(ret, imageRect, new Rectangle(Point.Empty, ret.Size), GraphicsUnit.Pixel);
                        }

                        elements.MoveBy(offset.X, offset.Y);
                        MakeUndoable(new SurfaceWholeImageChangeMemento(this), false);
                        WholeImage = retWhole;
                        Invalidate();
                    }
                    else
                    {
                        log.Error("Not support effects that changes the image size.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception leaves the surface as it was and is only logged. The memento is
                // created only after every drawing step has succeeded.
                log.Error("Failed to apply effect, " + ex.Message);
            }
        }

		public override void UndoImageChange(Image previous, Point offset, Rectangle preImageRect)
		{
			// Elements are shifted by the move from the previous rectangle to the current one. For
			// example, with the current image at (40,30) and the previous one at (10,10), every
			// element moves by (30,20).
			Point realOffset = new Point(imageRect.X - preImageRect.X, imageRect.Y - preImageRect.Y);
			Image = previous;
			// The canvas and image rectangles both return to the earlier region, and the restored
			// image is displayed as is.
			SetCanvasRect(preImageRect);
			SetImageRect(preImageRect);
			elements.MoveBy(realOffset.X, realOffset.Y);
			Invalidate();
		}

        public override void FlattenElement(IDrawableContainer element)
        {
            // Elements that do not belong to this surface, and containers that are not
            // DrawableContainer, are silently ignored.
            if (! elements.Contains(element))
            {
                return;
            }

            DrawableContainer drawableElement = element as DrawableContainer;
            if (drawableElement == null)
            {
                return;
            }

            try
            {
                Bitmap retImg = ImageOperator.Clone(wholeImage) as Bitmap;
                if (retImg == null)
                {
                    return;
                }

                using (Graphics graphics = Graphics.FromImage(retImg))
                {
                    // Draws in export mode onto a full-size copy of the working bitmap, using the
                    // whole bitmap as the bounds, so the element lands at its surface coordinates.
                    drawableElement.DrawContent(graphics, retImg, RenderMode.ForExport, new Rectangle(0, 0, retImg.Width, retImg.Height));
                }

                // Once an element is flatten on the image it is not an undo option anymore
                MakeUndoable(new SurfaceWholeImageChangeMemento(this), false);
                WholeImage = retImg;
                // The element is removed only after the new bitmap is in place. If drawing throws,
                // the element stays editable and the error is logged.
                RemoveElement(drawableElement, false);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Failed to flatten element, {0}, {1}.", element.GetType().ToString(), ex.Message);
            }
        }

        /// <summary>
        /// Same as FlattenElement, but draws the whole list in one pass. A null list does nothing.
        /// </summary>
        public override void FlattenElements(DrawableContainerList elements)
        {
            if (elements == null)
            {
                return;
            }

            try
            {
                Bitmap retImg = ImageOperator.Clone(wholeImage) as Bitmap;
                if (retImg == null)
                {
                    return;
                }

                using (Graphics graphics = Graphics.FromImage(retImg))
                {
                    elements.Draw(graphics, retImg, RenderMode.ForExport, new Rectangle(0, 0, retImg.Width, retImg.Height));
                }

                // Once an element is flatten on the image it is not an undo option anymore
                MakeUndoable(new SurfaceWholeImageChangeMemento(this), false);
                WholeImage = retImg;
                RemoveElements(elements, false);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Failed to flatten element, {0}.", ex.Message);
            }
        }

        protected override void SurfaceMouseDown(object sender, MouseEventArgs e)
        {
            // The start position is recorded even for right clicks, but right clicks go no
            // further; SurfaceClick handles context menus.
            mouseStartPos = e.Location;

            if (e.Button == MouseButtons.Right)
            {
                return;
            }

            isMouseDown = true;

            // Mouse-down checks run in priority order: sizing dots, then a text element under the
            // pointer, then drawing inside the canvas, then canvas moving. The first match
            // returns.
            if (CheckMouseInDots(mouseStartPos))
            {
                this.Focus();
                showZoomer = true;
                // Pressing a sizing dot takes focus and shows the zoomer at the last known pointer
                // position.
                VerifyZoomLocation(currentMousePos, true);
                this.Invalidate();
                return;
            }

            isSurfaceMoveMadeUndoable = false;
            // The hit element is cast with as, so only text containers become mouseDownElement. A
            // click on any other element leaves it null and falls through to the drawing and
            // moving checks.
            mouseDownElement = elements.ClickableElementAt(mouseStartPos.X, mouseStartPos.Y) as TextContainer;
            if (mouseDownElement != null)
            {
                SelectElement(mouseDownElement);
                mouseDownElement.Status = EditStatus.MOVING;
                mouseDownElement.Invalidate();
                elements.OnMouseDown(e);
                return;
            }

            // In a drawing mode, a press inside the canvas either starts a new element or, when no
            // new element may be drawn, clears the selection. In both cases the canvas does not
            // start moving.
            if (DrawingMode != DrawingModes.None && canvasRect.Contains(mouseStartPos))
            {
                if (CanDrawNewElement)
                {
                    BeginDrawNewElement();
                }
                else
                {
                    DeselectAllElements();
                }

                return;
            }

            if (EnableCanvasMoving)
            {
                canvasStartPos = canvasRect.Location;
                canvasMoving = true;
                SendMessageEvent(this, SurfaceMessageType.CanvasMovingStart, "");
            }
        }

        protected override void SurfaceMouseUp(object sender, MouseEventArgs e)
        {
            currentMousePos = e.Location;

            // Releasing the mouse always returns elements to idle and hides the zoomer, whichever
            // interaction was running.
            elements.Status = EditStatus.IDLE;
            if (mouseDownElement != null)
            {
                mouseDownElement.Status = EditStatus.IDLE;
                mouseDownElement.Invalidate();
                mouseDownElement = null;
                selectedElements.OnMouseUp(e);
            }

            showZoomer = false;
            isMouseDown = false;
            
            // Only one ending runs, chosen in this order: canvas drag, then manual crop, then
            // new-element drawing.
            if (canvasMoving)
            {
                canvasMoving = false;
                SendMessageEvent(this, SurfaceMessageType.CanvasMovingEnd, "");
            }
            else if (ManualCorping)
            {
                // A finished manual crop is recorded as a single undo step at release, not one per
                // mouse move.
                SurfaceImageChangeMemento imgChange = new SurfaceImageChangeMemento(this, Point.Empty);
                MakeUndoable(imgChange, false);

                ManualCorping = false;
                manualCorpDirection = Surface.CorpDirection.None;
                Invalidate();
            }
            else if (drawingElement != null)
            {
                EndDrawNewElement();
                drawingElement = null;
            }
        }

        protected override void SurfaceMouseMove(object sender, MouseEventArgs e)
        {
            currentMousePos = e.Location;

            // The zoomer follows the pointer whenever it is visible, whether or not a button is
            // held.
            if (showZoomer)
            {
                VerifyZoomLocation(currentMousePos, true);
            }

            if (isMouseDown)
            {
                // While cropping, each move reshapes the canvas edge chosen by
                // manualCorpDirection, and the handler returns before any canvas-move logic runs.
                if (ManualCorping)
                {
                    if (UpdateCanvasSize(currentMousePos, this.manualCorpDirection))
                    {
                        Invalidate();
                    }

                    return;
                }
                else if (mouseDownElement != null)
                {
                    MouseMoveOnElementWhileDown(currentMousePos);
                    this.Modified = true;
                    return;
                }
                else if (drawingElement != null && !drawingElement.DrawOnClick)
                {
                    drawingElement.HandleMouseMove(currentMousePos.X, currentMousePos.Y);
                    this.modified = true;
                }

                if (canvasMoving && UpdateCanvasLocation(currentMousePos))
                {
                    SendMessageEvent(this, SurfaceMessageType.CanvasRectUpdate, "");
                    Invalidate();
                }
            }
            else
            {
                // With no button held, only an autosize text container inside the canvas gets
                // hover events. Anywhere else the cursor shape is updated for the pointer
                // position.
                DrawableContainer container = elements.ClickableElementAt(e.X, e.Y) as AutosizeTextContainer;
                if (container != null && CanvasRectangle.Contains(currentMousePos))
                {
                    container.OnMouseMove(e);
                }
                else
                {
                    SetCursorStyle(currentMousePos);
                }
            }
        }

        /// <summary>
        /// Moves the pressed element or the selection during a drag. With MoveLock on, movement is
        /// delegated to MoveOnSpecialPoint.
        /// </summary>
        private void MouseMoveOnElementWhileDown(Point currentMousePos)
        {
            if (MoveLock)
            {
                selectedElements.MoveOnSpecialPoint(currentMousePos);
            }
            else
            {
                // Deltas are measured from the previous move event, not from the press, because
                // mouseStartPos is advanced at the end. For example, moving from (100,100) to
                // (103,98) shifts the selection by (3,-2), and (103,98) becomes the new reference.
                int eleOffsetX = currentMousePos.X - mouseStartPos.X;
                int eleOffsetY = currentMousePos.Y - mouseStartPos.Y;
                if (mouseDownElement.Selected)
                {
                    // Only the first non-zero move of a drag records the selection's bounds for
                    // undo. isSurfaceMoveMadeUndoable is reset on each mouse down.
                    if (!isSurfaceMoveMadeUndoable && (eleOffsetX != 0 || eleOffsetY != 0))
                    {
                        isSurfaceMoveMadeUndoable = true;
                        selectedElements.MakeBoundsChangeUndoable(false);
                    }

                    selectedElements.MoveBy(eleOffsetX, eleOffsetY);
                }

                mouseStartPos = currentMousePos;
            }
        }

        protected override void SurfaceClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A right click inside the canvas sends its position as an "x,y" string, for
                // example "120,45". Outside the canvas, a different message is sent with no
                // position.
                if (canvasRect.Contains(e.Location))
                {
                    SendMessageEvent(this, SurfaceMessageType.ShowContextMenu, e.Location.X.ToString() + "," + e.Location.Y.ToString());
                    this.Focus();
                }
                else
                {
                    SendMessageEvent(this, SurfaceMessageType.ShowContextMenuCanvasArea, "");
                }
            }
        }

        protected override void SurfaceDoubleClick(object sender, MouseEventArgs e)
        {
            // Only left double clicks inside the canvas are reported, with the position in the
            // same "x,y" form.
            if (e.Button == MouseButtons.Left)
            {
                if (canvasRect.Contains(e.Location))
                {
                    SendMessageEvent(this, SurfaceMessageType.DoubleClickOnCanvas, e.Location.X.ToString() + "," + e.Location.Y.ToString());
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics graphics = e.Graphics;
            Rectangle clipRect = e.ClipRectangle;

            // Once cropping has ended, the displayed Image is lazily re-cut to the canvas here,
            // instead of recording a memento on every resize.
            if (!ManualCorping && canvasRect != imageRect)
            {
                // for performance, don't create memento after every image change
                Image = ImageOperator.CloneArea(wholeImage, canvasRect, wholeImage.PixelFormat);
                SetImageRect(canvasRect);
            }

            // Filters need the real pixels beneath them, so the elements are drawn onto a copy of
            // the whole bitmap and the result is blitted. Without filters, the whole bitmap and
            // the elements are drawn straight to the screen.
            if (elements.HasIntersectingFilters(clipRect))
            {
                // check for filters because we need them to draw the effect
                using (Bitmap clone = ImageOperator.Clone(wholeImage, wholeImage.PixelFormat))
                {
                    Rectangle clip = clipRect;
                    clip.Intersect(imageRect);
                    using (Graphics graphics2 = Graphics.FromImage(clone))
                    {
                        // During manual cropping only the clipped area is redrawn. Otherwise the
                        // full canvas rectangle is rendered and copied.
                        if (ManualCorping)
                        {
                            elements.Draw(graphics2, clone, RenderMode.ForDisplay, clip);
                            graphics.DrawImage(clone, clip, clip, GraphicsUnit.Pixel);
                        }
                        else
                        {
                            elements.Draw(graphics2, clone, RenderMode.ForDisplay, canvasRect);
                            graphics.DrawImage(clone, canvasRect, canvasRect, GraphicsUnit.Pixel);
                        }
                    }
                }
            }
            else
            {
                // when there are no filters we don't need a bitmap, so we can save time & memory
                Rectangle imageSourceRect = new Rectangle(clipRect.Location, clipRect.Size);
                // Limits drawing to the part of the dirty region inside the canvas, so the dimmed
                // background stays visible outside the crop.
                imageSourceRect.Intersect(canvasRect);
                graphics.DrawImage(wholeImage, imageSourceRect, imageSourceRect, GraphicsUnit.Pixel);
                graphics.SetClip(imageSourceRect);
                elements.Draw(graphics, null, RenderMode.ForDisplay, imageSourceRect);
                // Restores the paint clip after the elements are drawn, so the mask, border, dots,
                // label and zoomer can still paint outside the canvas.
                graphics.SetClip(clipRect);
            }

            // draw the surface mask
            if (UseDrawingMask && DrawingMaskBrush != null)
            {
                graphics.FillRectangle(DrawingMaskBrush, CanvasRectangle);
            }

            if (ShowCanvasBorder)
            {
                using (Pen pen = new Pen(Color.FromArgb(255, 84, 170, 212)))
                {
                    // A dash-dot border shows that a manual crop is in progress. Otherwise the
                    // border is solid.
                    if (ManualCorping)
                    {
                        pen.DashStyle = DashStyle.DashDot;
                    }

                    graphics.DrawRectangle(pen, canvasRect.X, canvasRect.Y, canvasRect.Width, canvasRect.Height);
                }
            }

            if (ShowSizingDots)
            {
                DrawDotRects(graphics);
            }

            if (ShowCanvasSize)
            {
                DrawCanvasSize(graphics);
            }

            if (showZoomer)
            {
                Rectangle clipZoomRect = zoomerRect;
                // Converts the zoomer rectangle so it is relative to the pointer, which is the
                // form zoomer.Draw takes along with the pointer position.
                clipZoomRect.Offset(-currentMousePos.X, -currentMousePos.Y);
                zoomer.Draw(graphics, currentMousePos, clipZoomRect, canvasRect.Size);
            }
        }

        /// <summary>
        /// Only positions are set here. The handle sizes come from the rectDots entries themselves.
        /// </summary>
        private void DrawDotRects(Graphics graphic)
        {
            // Eight handles: 0 to 2 along the top, 3 and 4 at mid-height, 5 to 7 along the bottom.
            // Left and top handles sit one pixel plus DOT_SIDE_LEN outside the canvas, and right
            // and bottom handles one pixel outside it.
            rectDots[0].X = rectDots[3].X = rectDots[5].X = canvasRect.Left - DOT_SIDE_LEN - 1;
            rectDots[2].X = rectDots[4].X = rectDots[7].X = canvasRect.Right + 1;
            rectDots[0].Y = rectDots[1].Y = rectDots[2].Y = canvasRect.Top - DOT_SIDE_LEN - 1;
            rectDots[5].Y = rectDots[6].Y = rectDots[7].Y = canvasRect.Bottom + 1;

            // Middle handles sit at the edge midpoint minus 2. For example, a canvas with Left 100
            // and Width 200 puts handles 1 and 6 at X 198.
            rectDots[1].X = rectDots[6].X = canvasRect.Left + canvasRect.Width / 2 - 2;
            rectDots[3].Y = rectDots[4].Y = canvasRect.Top + canvasRect.Height / 2 - 2;

            using (Pen pen = new Pen(Color.FromArgb(255, 84, 170, 212)))
            {
                using (Brush br = new SolidBrush(Color.White))
                {
                    foreach (Rectangle rect in rectDots)
                    {
                        graphic.FillRectangle(br, rect);
                        graphic.DrawRectangle(pen, rect);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a label such as "10,20 300x200", showing the canvas position and size.
        /// </summary>
        private void DrawCanvasSize(Graphics graphics)
        {
            if (sizeIndicator == null)
            {
                return;
            }

            var drawLocation = new Point(canvasRect.X + 1, canvasRect.Y - 1 - sizeIndicator.HEIGHT);
            // If the label would go above the control, it moves just inside the canvas's top edge.
            // It is also pushed left so it stays within the client area.
            if (drawLocation.Y < 0)
            {
                drawLocation.Y = canvasRect.Y + 1;
            }

            if (drawLocation.X + sizeIndicator.WIDTH > ClientRectangle.Right)
            {
                drawLocation.X = ClientRectangle.Right - sizeIndicator.WIDTH;
            }

            sizeIndicator.Draw(graphics, drawLocation, string.Format("{0},{1} {2}x{3}", canvasRect.X, canvasRect.Y, canvasRect.Width, canvasRect.Height));
        }

        /// <summary>
        /// The base background is not painted. The dimmed capture fills every invalidated area
        /// instead, and nothing is drawn when backgroundImage is null.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (backgroundImage != null)
            {
                e.Graphics.DrawImage(backgroundImage, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Starts a drag-drawn element at the mouse-down point. It does nothing while another
        /// element is still being drawn.
        /// </summary>
        private void BeginDrawNewElement()
        {
            if (drawingElement != null)
            {
                return;
            }

            DeselectAllElements();
            if (undrawnElement == null)
            {
                CreateUndrawnElement();
            }

            // The pending element is handed over and undrawnElement is cleared, so this instance
            // cannot be reused for the next drawing.
            drawingElement = undrawnElement; // avoid the undrawn element is created again in SetUndrawnElement
            undrawnElement = null;

            if (drawingElement == null)
            {
                return;
            }

            drawingElement.DisableAllGrippers();
            drawingElement.Status = EditStatus.DRAWING;
            drawingElement.PropertyChanged += ElementPropertyChanged;
            // The element receives the press before it is added and selected, so its initial
            // position is the mouse-down point.
            drawingElement.HandleMouseDown(mouseStartPos.X, mouseStartPos.Y);
            AddElement(drawingElement, false);
            SelectElement(drawingElement);
        }

        /// <summary>
        /// Finishes the element being drawn when the mouse is released.
        /// </summary>
        private void EndDrawNewElement()
        {
            // A press and release within one pixel on both axes counts as a click, not a drag. The
            // element is then discarded and disposed, unless it is meant to be placed by a click.
            if (Math.Abs(currentMousePos.X - mouseStartPos.X) <= 1 && Math.Abs(currentMousePos.Y - mouseStartPos.Y) <= 1 && !drawingElement.DrawOnClick)
            {
                elements.Remove(drawingElement);
                drawingElement.Invalidate();
                drawingElement.Dispose();
                return;
            }

            // Elements whose content cannot be initialised are removed from the list and repainted
            // away.
            if (!drawingElement.InitContent())
            {
                elements.Remove(drawingElement);
                drawingElement.Invalidate();
                return;
            }

            // Use minimum sizes for darwing an element if they are smaller
            if (Math.Abs(drawingElement.Width) < 5 && Math.Abs(drawingElement.Height) < 5)
            {
                drawingElement.Width = 25;
                drawingElement.Height = 25;
            }

            drawingElement.HandleMouseUp(currentMousePos.X, currentMousePos.Y);
            drawingElement.Invalidate();
            // Drag-drawn elements are baked into the bitmap straight away. DrawOnClick elements
            // stay as editable elements.
            if (! drawingElement.DrawOnClick)
            {
                FlattenElement(drawingElement);
            }
        }

        /// <summary>
        /// Moves the dragged edges to the pointer and returns true only if the canvas changed.
        /// </summary>
        private bool UpdateCanvasSize(Point endPoint, Surface.CorpDirection direction)
        {
            int canvasLeft = canvasRect.X;
            int canvasRight = canvasRect.Right;
            int canvasTop = canvasRect.Y;
            int canvasBottom = canvasRect.Bottom;

            switch (direction)
            {
                case CorpDirection.LeftUp:
                    // Each moved edge is clamped so at least 1 pixel remains. For example, with
                    // Right at 200, dragging the left edge to 250 sets Left to 199.
                    canvasLeft = endPoint.X >= canvasRight ? canvasRight - 1 : endPoint.X;
                    canvasTop = endPoint.Y >= canvasBottom ? canvasBottom - 1 : endPoint.Y;
                    break;
                case CorpDirection.Up:
                    canvasTop = endPoint.Y >= canvasBottom ? canvasBottom - 1 : endPoint.Y;
                    break;
                case CorpDirection.RightUp:
                    canvasRight = endPoint.X <= canvasLeft ? canvasLeft + 1 : endPoint.X;
                    canvasTop = endPoint.Y >= canvasBottom ? canvasBottom - 1 : endPoint.Y;
                    break;
                case CorpDirection.Left:
                    canvasLeft = endPoint.X >= canvasRight ? canvasRight - 1 : endPoint.X;
                    break;
                case CorpDirection.Right:
                    canvasRight = endPoint.X <= canvasLeft ? canvasLeft + 1 : endPoint.X;
                    break;
                case CorpDirection.LeftDown:
                    canvasLeft = endPoint.X >= canvasRight ? canvasRight - 1 : endPoint.X;
                    canvasBottom = endPoint.Y <= canvasTop ? canvasTop + 1 : endPoint.Y;
                    break;
                case CorpDirection.Down:
                    canvasBottom = endPoint.Y <= canvasTop ? canvasTop + 1 : endPoint.Y;
                    break;
                case CorpDirection.RightDown:
                    canvasRight = endPoint.X <= canvasLeft ? canvasLeft + 1 : endPoint.X;
                    canvasBottom = endPoint.Y <= canvasTop ? canvasTop + 1 : endPoint.Y;
                    break;
            }

            bool updated = false;
            if (canvasLeft != canvasRect.X)
            {
                // X and Y are set before Width and Height, so the size correction keeps the
                // opposite edge fixed. For example, X 100 and Width 100 with Left moved to 120
                // gives X 120 and a provisional Right of 220, so Width shrinks by 20 to 80 and
                // Right stays at 200.
                canvasRect.X = canvasLeft;
                updated = true;
            }
            if (canvasRight != canvasRect.Right)
            {
                canvasRect.Width += (canvasRight - canvasRect.Right);
                updated = true;
            }
            if (canvasTop != canvasRect.Y)
            {
                canvasRect.Y = canvasTop;
                updated = true;
            }
            if (canvasBottom != canvasRect.Bottom)
            {
                canvasRect.Height += (canvasBottom - canvasRect.Bottom);
                updated = true;
            }

            if (updated)
            {
                // canvasRect was changed directly, so the update is announced here rather than
                // through SetCanvasRect.
                SendMessageEvent(this, SurfaceMessageType.CanvasRectUpdate, "");
            }

            return updated;
        }

        /// <summary>
        /// Places the canvas at its drag-start location plus the total mouse movement since the
        /// press, clamped within the control's Right and Bottom.
        /// </summary>
        private bool UpdateCanvasLocation(Point curPoint)
        {
            if (curPoint == mouseStartPos)
            {
                return false;
            }

            Point preLocation = canvasRect.Location;
            // For example, a canvas starting at (50,40), pressed at (200,200) and now at
            // (170,230), moves to (20,70). A negative X or Y is clamped to 0.
            int canvasX = canvasStartPos.X + (curPoint.X - mouseStartPos.X);
            int canvasY = canvasStartPos.Y + (curPoint.Y - mouseStartPos.Y);
            if (canvasX < 0)
            {
                canvasX = 0;
            }
            if (canvasX + canvasRect.Width > Right)
            {
                canvasX = Right - canvasRect.Width;
            }

            if (canvasY < 0)
            {
                canvasY = 0;
            }
            if (canvasY + canvasRect.Height > this.Bottom)
            {
                canvasY = Bottom - canvasRect.Height;
            }

            // Returns true only if the location actually changed. The mouse-move handler then
            // sends CanvasRectUpdate and repaints.
            if (canvasX != preLocation.X || canvasY != preLocation.Y)
            {
                canvasRect.X = canvasX;
                canvasRect.Y = canvasY;
                return true;
            }
            else 
            {
                return false;
            }
        }

        /// <summary>
        /// Places the zoomer rectangle near the pointer inside the client area. Every call in this
        /// class passes true for allowZoomOverCanvas.
        /// </summary>
        private void VerifyZoomLocation(Point pos, bool allowZoomOverCanvas)
        {
            if (!showZoomer)
            {
                return;
            }

            Size size = zoomer.Size;
            Point offset = new Point(0, 0);
            // With offset at zero, the first try places the zoomer's top-left corner on the
            // pointer.
            zoomerRect = new Rectangle(pos, size);
            zoomerRect.Offset(offset);

            if (! ClientRectangle.Contains(zoomerRect) 
                || (! allowZoomOverCanvas && canvasRect.IntersectsWith(zoomerRect)))
            {
                Point newOffset = Point.Empty;
                Rectangle newRect1 = new Rectangle(pos.X - (offset.X + size.Width), pos.Y - (offset.Y + size.Height), size.Width, size.Height);
                Rectangle newRect2 = new Rectangle(pos.X + offset.X, pos.Y - (offset.Y + size.Height), size.Width, size.Height);
                Rectangle newRect3 = new Rectangle(pos.X - (offset.X + size.Width), pos.Y + offset.Y, size.Width, size.Height);
                Rectangle newRect4 = new Rectangle(pos.X + offset.X, pos.Y + offset.Y, size.Width, size.Height);
                // If the first try does not fit, other corners are tried in order: below-right,
                // below-left, above-right, above-left of the pointer.
                if (ClientRectangle.Contains(newRect4) && (allowZoomOverCanvas || !canvasRect.IntersectsWith(newRect4)))
                {
                    newOffset = new Point(offset.X, offset.Y);
                }
                else if (ClientRectangle.Contains(newRect3) && (allowZoomOverCanvas || !canvasRect.IntersectsWith(newRect3)))
                {
                    newOffset = new Point(-offset.X - size.Width, offset.Y);
                }
                else if (ClientRectangle.Contains(newRect2) && (allowZoomOverCanvas || !canvasRect.IntersectsWith(newRect2)))
                {
                    newOffset = new Point(offset.X, -offset.Y - size.Width);
                }
                else if (ClientRectangle.Contains(newRect1) && (allowZoomOverCanvas || !canvasRect.IntersectsWith(newRect1)))
                {
                    newOffset = new Point(-offset.X - size.Width, -offset.Y - size.Width);
                }

                // If no placement fits and covering the canvas was not allowed, the method tries
                // again with overlap allowed. Otherwise the chosen offset is turned into absolute
                // coordinates.
                if (newOffset == Point.Empty && ! allowZoomOverCanvas)
                {
                    VerifyZoomLocation(pos, true);
                }
                else 
                {
                    newOffset.Offset(pos);
                    zoomerRect = new Rectangle(newOffset, size);
                }
            }
        }
	}
}
