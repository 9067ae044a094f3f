using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;

using log4net;

using Zenvitor.WinApi;
using Zenvitor.ScreenCaptureImage;

namespace Zenvitor.ScreenRecorder.Drawing
{
	public abstract class Surface : Control, ISurface
	{
        [NonSerialized]
        private ILog log = LogManager.GetLogger(typeof(Surface));

        /// <summary>
        /// Count the number of living surfaces (for unit-testing)
        /// </summary>
        public static int Count = 0;

        /// <summary>
        /// This field is used when a container control (like the PropertyGrid) needs to know the surface id.
        /// </summary>
		private Guid uniqueID = Guid.NewGuid();
        public Guid ID
        {
			get { return uniqueID; }
			set { uniqueID = value; }
        }

        #region Member Variables

        /// <summary>
        /// lock the moving progress.
        /// </summary>
        public bool MoveLock { get; set; }
	
		[NonSerialized]
		private Brush canvasBackgroundBrush;

        [NonSerialized]
        protected bool isSurfaceMoveMadeUndoable;
		
		/// <summary>
		/// if true, this indicates that the mouse button is still down
		/// </summary>
		[NonSerialized]
		protected bool isMouseDown = false;

		/// <summary>
		/// The undo-stack
		/// </summary>
		[NonSerialized]
		private Stack<IMemento> undoStack = new Stack<IMemento>();
	
		/// <summary>
		/// The redo-stack, filled when the undo is executed, cleared when a new undo memento is added
		/// </summary>
		[NonSerialized]
		private Stack<IMemento> redoStack = new Stack<IMemento>();

		/// <summary>
		/// if an undo/redo is executed, this is true.<br />
		/// This can be used to block actions like fullsurfacesizechanged
		/// </summary>
		[NonSerialized]
		private bool isInUndoRedo = false;
		
		/// <summary>
		/// Current start of the surface
		/// </summary>
		[NonSerialized]
		protected Point mouseStartPos = Point.Empty;

		/// <summary>
		/// Container that'd recently receive MouseDown envent .
		/// </summary>
		[NonSerialized]
		protected IDrawableContainer mouseDownElement = null;

		/// <summary>
		/// All elements on the surface, use SurfaceElementList implement Save & Read Serilizale.
		/// </summary>
		protected DrawableContainerList elements = null;  
	
		/// <summary>
		/// SelectedElemnents contains the element which Gripper is shown.
		/// </summary>
		[NonSerialized]
		protected DrawableContainerList selectedElements = null;
	
		/// <summary>
		/// Surface is overlay drawing with a container. drawingElement only accord with the container.
		/// </summary>
		[NonSerialized]
		protected DrawableContainer drawingElement = null;

		/// <summary>
		/// Field-values are only read/set here, when an element needs to draw we check here first
		/// </summary>
        [NonSerialized]
        protected DrawableContainer undrawnElement = null;

        /// <summary>
        /// size of the dots
        /// </summary>
        [NonSerialized]
        protected readonly int DOT_SIDE_LEN = 5;

        [NonSerialized]
        protected Rectangle[] rectDots = new Rectangle[8];

        /// <summary>
        /// main image, it inserts the size and pixel of 
        /// </summary>
        [NonSerialized]
        protected Image image;

        [NonSerialized]
        protected Rectangle imageRect = Rectangle.Empty;

        [NonSerialized]
        protected Rectangle canvasRect = Rectangle.Empty;
		
		/// <summary>
		/// the backgroundcolor is sent to each container ceated
		/// </summary>
		[NonSerialized]
		private Color canvasBackgroundColor = Color.Transparent;
	        
        /// <summary>
        /// Surface FieldAggregator i.e. LineShader(Color,Width). 
        /// Set corresponding FieldValue (only when a container selected)
        /// One element control panel set and change corresponding field value
        /// </summary>
        private FieldAggregator fieldAggregator = new FieldAggregator();

        #region Modified
        /// <summary>
        /// We store the modified state, so we know if the surface changed
        /// and if it needs to be saved.
        /// </summary>
        protected bool modified = true;
        #endregion

        #region Keys Locked

        [NonSerialized]
		private bool keysLocked = false;
	
		#endregion //keysLocked

        #region Manual Corp

        /// <summary>
        /// Drag corp dots to get corp effect
        /// </summary>
        [NonSerialized]
        protected CorpDirection manualCorpDirection = CorpDirection.None;

        [NonSerialized]
        private bool manualCorping = false;

        /// <summary>
        /// are we manual cropping. Changing it sends the corresponding surface message.
        /// </summary>
        protected bool ManualCorping
        {
            get { return manualCorping; }
            set
            {
                if (manualCorping == true && value == false)
                {
                    manualCorping = value;

                    SendMessageEvent(this, SurfaceMessageType.ManualCorpEnded, "");
                }
                else if (manualCorping == false && value == true)
                {
                    manualCorping = value;
                    SendMessageEvent(this, SurfaceMessageType.ManualCorpStarted, "");
                }
            }
        }

        #endregion

        /// <summary>
        /// the scalefactor to draw with, after the recalculation
        /// </summary>
        [NonSerialized]
        private float showScale = 100f;
        public float ShowScale
        {
            get { return showScale; }
            set
            {
                if (showScale != value)
                {
                    showScale = value;
                    OnShowScaleChanged();
                }
            }
        }

        /// <summary>
        /// The surface's drawing mode indicates what we are drawing.
        /// </summary>
        [NonSerialized]
        protected DrawingModes drawingMode;

        public event SurfaceDrawingModeEventHandler DrawingModeChanged = delegate { };

        #endregion

        #region Canvas Style Property

        public bool EnableCanvasMoving { get; set; }
		public Color CanvasBackgroundColor
		{
			get { return canvasBackgroundColor; }
			set
			{
				if (canvasBackgroundColor != value)
				{
					canvasBackgroundColor = value;
					OnCanvasBackgroundColorChanged();
					Invalidate();
				}
			}
		}

		public Brush CanvasBackgroundBrush
		{
			get { return canvasBackgroundBrush; }
		}
		
		public DrawableContainerList Elements
		{
			get { return elements; }
		}
		
		public DrawableContainerList SelectedElements
		{
			get { return selectedElements; }
        }

        public bool HasSelectedElements
        {
            get { return selectedElements != null && selectedElements.Count > 0; }
        }
		
		public DrawableContainer UndrawnElement
		{
			get { return undrawnElement; }
        }	

        public Rectangle ImageRectangle
        {
            get { return imageRect; }
        }

        public Rectangle CanvasRectangle
        {
			get { return canvasRect; }
		}
		
		public virtual Image Image
        {
            get { return image; }
            set
            {
                if (value == null)
                {
                    throw new Exception("Image or surface is null.");
                }
                else
                {
                    if (image != value)
                    {
                        image = value;
                        OnImageChanged();
                    }
                }
            }
        }

        #endregion //Property

        #region Field Aggregator

        /// <summary>
		/// Gets the master Aggregator
		/// </summary>
		public FieldAggregator FieldAggregator
		{
			get { return fieldAggregator; }
		}
		
        #endregion //Field Aggregator

        #region Properties

		public bool KeysLocked
		{
			get { return keysLocked; }
			set { keysLocked = value; }
		}
	
		public bool Modified
		{
			get { return modified; }
			set 
			{
				if(modified != value)
				{
					modified = value;
                    SendMessageEvent(this, SurfaceMessageType.Change, "");
				}
			}
		}

		public DrawingModes DrawingMode
		{
			get { return drawingMode; }
			set 
			{
                if (drawingMode != value)
                {
                    drawingMode = value;
                    OnDrawingModeChanged();
                }
			}
		}
		
        public int LineWidth { get; set; }
		public bool CanDrawNewElement { get; set; }

        #endregion //Properties

        #region Event Handling
        public event SurfaceMessageEventHandler SurfaceMessage = delegate { };
        #endregion

        #region Abstract Members
        public abstract void ApplyBitmapEffect(IEffect effect);
        protected abstract void SurfaceMouseDown(object sender, MouseEventArgs e);
        protected abstract void SurfaceMouseUp(object sender, MouseEventArgs e);
        protected abstract void SurfaceMouseMove(object sender, MouseEventArgs e);
        protected abstract void SurfaceClick(object sender, MouseEventArgs e);
        protected abstract void SurfaceDoubleClick(object sender, MouseEventArgs e);
        #endregion

		#region Constructor & Destructor
        /// <summary>
		/// Base Surface Constructor
		/// base is always Control, which not write to memeotryStream.
		/// </summary>
		public Surface() : base()
		{
            Count++;
            elements = new DrawableContainerList(this.uniqueID);
            selectedElements = new DrawableContainerList(this.uniqueID);

			this.MouseDown += new MouseEventHandler(this.SurfaceMouseDown);
			this.MouseUp += new MouseEventHandler(this.SurfaceMouseUp);
			this.MouseMove += new MouseEventHandler(this.SurfaceMouseMove);
			this.MouseClick += new MouseEventHandler(this.SurfaceClick);
			this.MouseDoubleClick += new MouseEventHandler(this.SurfaceDoubleClick);

			// Make sure people know we are the parent of the elements and selectedElements
			this.selectedElements.Parent = this;
			this.elements.Parent = this;
			this.Visible = true;
			this.TabStop = false;
			this.SetStyle(ControlStyles.ContainerControl |
						  ControlStyles.UserPaint | 
					  	  ControlStyles.ResizeRedraw | 
                          ControlStyles.SupportsTransparentBackColor |
                          ControlStyles.AllPaintingInWmPaint |
                          ControlStyles.OptimizedDoubleBuffer,
						  true);
            UpdateStyles();
            for (int i = 0; i < 8; i++) rectDots[i] = new Rectangle(0, 0, DOT_SIDE_LEN, DOT_SIDE_LEN);

            LineWidth = 2;
            CanDrawNewElement = true;
            EnableCanvasMoving = false;
			UpdateCanvasBackgroundBrush();
			
        }

        /// <summary>
        /// Set new image on surface, set dispose to true if that should happen
        /// For example with a crop
        /// </summary>
        /// <param name="newImage">Image to set, this bitmap should have the correct PixelFormat</param>
        /// <param name="disposeOldImage">Boolean if the old image needs to be disposed</param>
        public void SetImage(Image newImage, bool disposeOldImage)
        {
            if (newImage == null)
            {
                log.Error("Trying to set null image for surface.");
                return;
            }
            if (Image != null)
            {
                if (disposeOldImage)
                {
                    Image.Dispose();
                }
                else
                {
                    // Make the change undoable
                    MakeUndoable(new SurfaceImageChangeMemento(this, Point.Empty), false);
                }
            }
            Image = newImage;
            Modified = true;
        }
        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
		{
			if(disposing) 
			{	
                Count--;

				//clean undo/redo stack
				while(this.undoStack != null && this.undoStack.Count > 0)
				{
					this.undoStack.Pop().Dispose();	
				}
				while(this.redoStack != null && this.redoStack.Count > 0) 
				{
					this.redoStack.Pop().Dispose();	
				}
				//clean elements
				foreach(IDrawableContainer container in this.elements)
				{
					container.Dispose();
				}
				//clean responsible brushes/pens
                if (this.undrawnElement != null)
                {
					this.undrawnElement.Dispose();
					this.undrawnElement = null;
				}
                if (this.canvasBackgroundBrush != null)
                {
                    this.canvasBackgroundBrush.Dispose();
                    this.canvasBackgroundBrush = null;
                }
                if (Image != null)
                {
                    Image.Dispose();
                }
			}
			base.Dispose(disposing);
		}
        #endregion

       
        #region Undo/Redo
        /// <summary>
        /// undo Last memento
        /// </summary>
        public void Undo()
        {
            if (this.undoStack.Count > 0 && !this.isInUndoRedo)
            {
                this.isInUndoRedo = true;
                IMemento previous = undoStack.Pop();
                redoStack.Push(previous.Restore());
                this.isInUndoRedo = false;

                SendMessageEvent(this, SurfaceMessageType.RefreshEditorStatus, "UodoRedoChanged");
            }
        }

        /// <summary>
        /// redo the last undone memento
        /// </summary>
        public void Redo()
        {
            if (this.redoStack.Count > 0 && !this.isInUndoRedo)
            {
                this.isInUndoRedo = true;
                IMemento next = this.redoStack.Pop();
                this.undoStack.Push(next.Restore());
                this.isInUndoRedo = false;

                SendMessageEvent(this, SurfaceMessageType.RefreshEditorStatus, "UodoRedoChanged");
            }
        }

        /// <summary>
        /// Boolean to check if there is something to redo
        /// </summary>
        public bool CanRedo
        {
            get { return this.redoStack.Count > 0; }
        }

        /// <summary>
        /// Boolean to check if there is something to undo
        /// </summary>
        public bool CanUndo
        {
            get { return this.undoStack.Count > 0; }
        }

        /// <summary>
        /// Memento made, with its type, undo/redo operate conduct only.
        /// </summary>	
        public void MakeUndoable(IMemento memento, bool allowMerge)
        {
            if (this.isInUndoRedo)
                throw new InvalidOperationException("Invoking do within an undo/redo action.");
            if (memento != null)
            {
                bool makeMementoUndoable = true;
                if (this.undoStack.Count > 0)
                {
                    if (allowMerge)
                        makeMementoUndoable = !this.undoStack.Peek().Merge(memento);
                }
                if (makeMementoUndoable)
                {
                    while (this.redoStack.Count > 0)
                        this.redoStack.Pop().Dispose();
                    this.undoStack.Push(memento);

                    SendMessageEvent(this, SurfaceMessageType.RefreshEditorStatus, "UndoRedoChanged");
                }
            }
        }

        #endregion

        /// <summary>
        /// save all elements to a stream
        /// </summary>
        /// <param name="streamWrite">Stream to write the elements to</param>
        public long SaveElementsToStream(Stream streamWrite)
        {
            long elementSize = 0;
            try
            {
                long now = streamWrite.Length;

                BinaryFormatter binaryWrite = new BinaryFormatter();
                binaryWrite.Serialize(streamWrite, this.elements);

                elementSize = streamWrite.Length - now;
            }
            catch (Exception e)
            {
                log.Error("Failed to SaveElementsToStream, " + e.Message);
            }

            return elementSize;
        }

        public void LoadElementsFromStream(Stream streamRead)
        {
            try
            {
                BinaryFormatter binaryRead = new BinaryFormatter { Binder = new ElementsBinder() };
                DrawableContainerList loadedElements = (DrawableContainerList)binaryRead.Deserialize(streamRead);
                if (loadedElements != null)
                {
                    loadedElements.Parent = this;

                    DeselectAllElements();
                    AddElements(loadedElements);
                    SelectElements(loadedElements);
                    this.FieldAggregator.BindElements(loadedElements);
                }
            }
            catch (Exception e)
            {
                log.Error("Failed to LoadElementsFromStream, " + e.Message);
            }
        }

        /// <summary>
        /// Lets a saved element list bring back only the types of the elements' own assembly and
        /// of System.Drawing, and from mscorlib plain values, strings, enums and collections of
        /// them. Any other type stops the load.
        /// </summary>
        private sealed class ElementsBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsElementType(type))
                {
                    throw new SerializationException("Type not allowed in an element list: " + typeName);
                }
                return type;
            }

            private static bool IsElementType(Type type)
            {
                if (type.HasElementType)
                    return IsElementType(type.GetElementType());
                if (type.IsGenericType && !Array.TrueForAll(type.GetGenericArguments(), IsElementType))
                    return false;
                if (type.Assembly == typeof(Surface).Assembly || type.Assembly == typeof(Color).Assembly)
                    return true;
                return type.Assembly == typeof(object).Assembly && (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid)
                    || type.Namespace == "System.Collections" || type.Namespace == "System.Collections.Generic");
            }
        }

        /// <summary>
        /// Create the undrawn element only which called "DrawingElement" in previous version.
        /// </summary>
        protected virtual void CreateUndrawnElement()
        {
            if (undrawnElement != null)
            {
                this.FieldAggregator.UnbindElement(undrawnElement);
                undrawnElement.Dispose();
            }

            undrawnElement = CreateNewElementByDrawingMode(DrawingMode);
            if (undrawnElement != null) this.FieldAggregator.BindElement(undrawnElement);

            SendMessageEvent(this, SurfaceMessageType.UndrawnElementCreated, "UndrawnElementCreated");
        }

        /// <summary>
        /// Create new Container by drawing mode.
        /// </summary>
        protected DrawableContainer CreateNewElementByDrawingMode(DrawingModes dm)
        {
            DrawableContainer newElement = null;

            switch (dm)
            {
                case DrawingModes.Rectangle:
                    newElement = new RectangleContainer(this);
                    break;
                case DrawingModes.Ellipse:
                    newElement = new EllipseContainer(this);
                    break;
                case DrawingModes.Text:
                    newElement = new AutosizeTextContainer(this);
                    break;
                case DrawingModes.Line:
                    newElement = new LineContainer(this);
                    break;
                case DrawingModes.Arrow:
                    newElement = new ArrowContainer(this);
                    break;
                case DrawingModes.Highlight:
                    newElement = new HighlightContainer(this);
                    break;
                case DrawingModes.BrushHighlight:
                    newElement = new BrushHighlightContainer(this);
                    break;
                case DrawingModes.Obfuscate:
                    newElement = new ObfuscateContainer(this);
                    break;
                case DrawingModes.Pixelate:
                    newElement = new PixelateContainer(this);
                    break;
                case DrawingModes.Freehand:
                    newElement = new FreehandContainer(this);
                    newElement.SetFieldValue(FieldType.HEADEND_STYLE, HeadEndStyle.Open);
                    break;
                case DrawingModes.PolygonFreehand:
                    newElement = new FreehandContainer(this);
                    newElement.SetFieldValue(FieldType.HEADEND_STYLE, HeadEndStyle.Closed);
                    break;
                case DrawingModes.FlattenBrush:
                    newElement = new FlattenBrushContainer(this);
                    break;
            }

            return newElement;
        }

        /// <summary>
        /// Get the cursor matching the drawing mode and line width
        /// </summary>
        private static Cursor GetDrawingCursor(DrawingModes drawingMode, int lineWidth)
        {
            Cursor cursor = null;

            switch (drawingMode)
            {
                case DrawingModes.TextBox:
                case DrawingModes.Text:
                    cursor = CustomCursors.Text;
                    break;
                case DrawingModes.BrushHighlight:
                    cursor = CustomCursors.HighlighterPen;
                    break;
                case DrawingModes.Line:
                case DrawingModes.Arrow:
                case DrawingModes.Freehand:
                case DrawingModes.PolygonFreehand:
                case DrawingModes.Polyline:
                    if (lineWidth < RecorderConfig.EditThinLineWidth + (RecorderConfig.EditMiddleLineWidth - RecorderConfig.EditThinLineWidth) / 2)
                    {
                        cursor = CustomCursors.SmallDot;
                    }
                    else if (lineWidth > RecorderConfig.EditMiddleLineWidth + (RecorderConfig.EditThickLineWidth - RecorderConfig.EditMiddleLineWidth) / 2)
                    {
                        cursor = CustomCursors.LargeDot;
                    }
                    else
                    {
                        cursor = CustomCursors.MidDot;
                    }
                    break;
                case DrawingModes.FlattenBrush:
                    cursor = CustomCursors.Pen;
                    break;
                default:
                    cursor = CustomCursors.Cross;
                    break;
            }

            return cursor;
        }

        /// <summary>
        /// Restore a previous image and move the elements back by the difference of the image rectangles
        /// </summary>
        public virtual void UndoImageChange(Image previous, Point offset, Rectangle preImageRect)
        {
            Point moveBy = new Point(imageRect.X - preImageRect.X, imageRect.Y - preImageRect.Y);
            Image = previous;
            canvasRect = preImageRect;
            imageRect = preImageRect;
            elements.MoveBy(moveBy.X, moveBy.Y);
        }

        /// <summary>
		/// Create a bitmap of the complete surface
		/// </summary>
		/// <param name="renderMode">Specify how the product should be rendered</param>
		/// <returns>Bitmap with the contents of the surface</returns>
        protected virtual Image GetImage(RenderMode renderMode)
        {
			// fix scale to 100%
			float scaleFactor = this.ShowScale;
            
			this.SuspendLayout();
            this.ShowScale = 100f;

			Image tmpImage;
			using (Bitmap bmp = ImageOperator.CreateEmptyBitmap(this.Width, this.Height, this.Image.PixelFormat, Color.Empty, this.Image.HorizontalResolution, this.Image.VerticalResolution)) 
			{
				using (Graphics graphics = Graphics.FromImage(bmp)) 
				{
                    graphics.DrawImage(this.Image, imageRect);
					this.elements.Draw(graphics, bmp, renderMode, new Rectangle(Point.Empty, bmp.Size));
				}

				tmpImage = ImageOperator.CloneArea(bmp, this.canvasRect, System.Drawing.Imaging.PixelFormat.Undefined);
			}

			// Reset the scale level to what it was.
            this.ShowScale = scaleFactor;
			
			this.ResumeLayout();
			return tmpImage;
		}

		/// <summary>
		/// Get the surface image clipped to the canvas (the surface can be larger!)
		/// </summary>
		public Image GetImageForExport()
		{
			return this.GetImage(RenderMode.EXPORT);
		}

		/// <summary>
		/// Add an element to the list and make it undoable
		/// </summary>
		/// <param name="element"></param>
		public void AddElement(IDrawableContainer element)
		{
			this.AddElement(element, true);
		}

		/// <summary>
		/// Add an element to the list
		/// </summary>
		/// <param name="element">container to add</param>
		/// <param name="makeUndoable">true if the adding needs to be undoable</param>
        public void AddElement(IDrawableContainer element, bool makeUndoable)
        {
            this.elements.Add(element);

            DrawableContainer container = element as DrawableContainer;
            if (container != null) container.FieldChanged += new FieldChangedEventHandler(this.element_FieldChanged);

            element.PropertyChanged += new PropertyChangedEventHandler(this.ElementPropertyChanged);
            if (element.Status == EditStatus.UNDRAWN)
                element.Status = EditStatus.DRAWING;
            element.Invalidate();
            if (makeUndoable)
            {
                this.MakeUndoable(new AddElementMemento(this, element), false);
            }
            this.Modified = true;

        }

        /// <summary>
		/// Remove the supplied container
		/// </summary>
		/// <param name="elementToRemove">container to remote</param>
		/// <param name="makeUndoable">true if the removing needs to be undoable</param>
		public void RemoveElement(IDrawableContainer elementToRemove, bool makeUndoable) 
		{
			if(elementToRemove is DrawableContainer)
			{
				DrawableContainer container = (DrawableContainer)elementToRemove;
                //clean responsible brushes/pens
                container.FieldChanged -= new FieldChangedEventHandler(element_FieldChanged);
                container.PropertyChanged -= new PropertyChangedEventHandler(ElementPropertyChanged);
                container.OnParentRemovingSelf();
			}
			this.DeselectElement(elementToRemove);
			this.elements.Remove(elementToRemove);
			elementToRemove.Invalidate();

			if (makeUndoable)
			{
				this.MakeUndoable(new DeleteElementMemento(this, elementToRemove), false);
			}
			this.Modified = true;
		}

        /// <summary>
        /// remove an array of elements.
        /// </summary>
        /// <param name="elements">not support list</param>
        /// <param name="makeUndoable"></param>
        public void RemoveElements(DrawableContainerList elements, bool makeUndoable) 
		{
            foreach (IDrawableContainer element in elements)
            {
                RemoveElement(element, makeUndoable);
            }
        }

		public void RemoveAllElements(bool makeUndoable) 
		{
            foreach (DrawableContainer container in elements)
            {
                if (container != null)
                {
                    container.OnParentRemovingSelf();
                    DeselectElement(container);
                    container.FieldChanged -= new FieldChangedEventHandler(element_FieldChanged);
                    container.PropertyChanged -= new PropertyChangedEventHandler(ElementPropertyChanged);
                    container.Invalidate();
                    if (makeUndoable)
                    {
                        MakeUndoable(new DeleteElementMemento(this, container), false);
                    }

                }
            }
            elements.Clear();
			this.Modified = true;
		}

        public void AddElements(DrawableContainerList elementsToAdd)
        {
            foreach (IDrawableContainer container in elementsToAdd)
            {
                container.ShowScale = ShowScale;
                AddElement(container);
            }
        }

		/// <summary>
		/// function remove all the selected elements
		/// </summary>
		public void RemoveSelectedElements() 
		{
			if(this.HasSelectedElements) 
			{
                List<DrawableContainer> copiedElements = new List<DrawableContainer>();
                foreach (DrawableContainer element in selectedElements)
                {
                    copiedElements.Add(element);
                }
                foreach (DrawableContainer element in copiedElements)
                {
                    RemoveElement(element, true);
                }

                this.selectedElements.Clear();

                SendMessageEvent(this, SurfaceMessageType.SelectedElementsChanged, "SelectedElementsChanged");
			}
		}

		public void CutSelectedElements()
		{
			if(this.HasSelectedElements)
			{
				// Copy to the selection to the clipboard
				this.CopyElementsToClipboard(this.selectedElements);
				this.RemoveSelectedElements();
			}
		}
		public void CopySelectedElements() 
		{
			if(this.HasSelectedElements) 
			{
				// Copy to the selection to the clipboard
				this.CopyElementsToClipboard(this.selectedElements);
			}
		}

		/// <summary>
		/// Copy the supplied elements to the clipboard
		/// The dataobject should keep the order of the elements.
		/// </summary>
		private void CopyElementsToClipboard(DrawableContainerList elements)
		{
			try
			{
				DrawableContainerList selectedClipboardElements = new DrawableContainerList();
				foreach(IDrawableContainer container in elements)
				{
					if(container.CanCopy)
					{
						selectedClipboardElements.Add(container);
					}
				}

				ClipboardProcessor.SetClipboardData(typeof(DrawableContainerList), new object());
				DrawableContainerList.VirtualClipboardSetData(selectedClipboardElements);
			}
			catch (Exception e)
			{
				log.ErrorFormat("Failed to copy elements, " + e.Message);
			}
		}

		public void PasteElementFromClipboard() 
		{
			// Retrieve data from clipboard
            IDataObject clipboard = ClipboardProcessor.GetDataObject();
            List<String> formatsInClipboard = ClipboardProcessor.GetFormats(clipboard);
			if(formatsInClipboard == null || formatsInClipboard.Count == 0) 
			{
				return;
			}
            if (formatsInClipboard.Contains(typeof(DrawableContainerList).FullName))
			{
				this.PasteDrawingElements(clipboard);
				this.Invalidate();
			} 
			else if(ClipboardProcessor.ContainsImage(clipboard))
			{
				this.PasteImages(clipboard);
				this.Invalidate();
			}
		}

        public void DuplicateSelectedElements()
        {
        }

		public void DeselectElement(IDrawableContainer container) 
		{
			container.HideGrippers();
			container.Selected = false;
			selectedElements.Remove(container);
			this.FieldAggregator.UnbindElement(container);
			
			SendMessageEvent(this, SurfaceMessageType.SelectedElementsChanged, "SelectedElementsChanged");
		}

		public void DeselectAllElements() 
		{
			if(this.HasSelectedElements) 
			{
				while(selectedElements.Count > 0) 
				{
					IDrawableContainer container = selectedElements[0];
					container.Invalidate();
					container.HideGrippers();
					container.Selected = false;
					this.selectedElements.Remove(container);
					this.FieldAggregator.UnbindElement(container);
		
					SendMessageEvent(this, SurfaceMessageType.SelectedElementsChanged, "SelectedElementsChanged");
				}
			}
		}

		public void SelectElement(IDrawableContainer container) 
		{
			if(!selectedElements.Contains(container))
			{
				selectedElements.Add(container);
				container.ShowGrippers();
				container.Selected = true;
				this.FieldAggregator.BindElement(container);
				container.Invalidate();

				SendMessageEvent(this, SurfaceMessageType.SelectedElementsChanged, "SelectedElementsChanged");
			}
		}

		public void SelectAllElements() 
		{
            this.SelectElements(this.elements);
		}

        public void SelectElements(DrawableContainerList elements)
        {
            foreach (DrawableContainer container in elements)
            {
                this.SelectElement(container);
            }
        }

        /// <summary>
		/// Flatten all elements, and Generate a new Image and SetImage.
		/// </summary>
		public void FlattenAllElements() 
		{
			if (this.elements == null) return;

            Image tmp = this.GetImageForExport();
            if (tmp != null) SetImage(tmp, false);

            RemoveAllElements(false);
        }

        /// <summary>
        /// If possible move the selected elements up one level in the hierarchy
        /// </summary>
        public void PullElementsUp()
        {
            this.elements.PullElementsUp(selectedElements);
            this.elements.Invalidate();
        }

        /// <summary>
        /// If possible move the selected elements all the way up in the hierarchy
        /// </summary>
        public void PullElementsToTop()
        {
            this.elements.PullElementsToTop(selectedElements);
            this.elements.Invalidate();
        }

        /// <summary>
        /// If possible move the selected elements one level down in the hierarchy
        /// </summary>
        public void PushElementsDown()
        {
            this.elements.PushElementsDown(selectedElements);
            this.elements.Invalidate();
        }

        /// <summary>
        /// If possible move the selected elements all the way down in the hierarchy
        /// </summary>
        public void PushElementsToBottom()
        {
            this.elements.PushElementsToBottom(selectedElements);
            this.elements.Invalidate();
        }

        /// <summary>
        /// Checks if the selected elements can be pulled up.
        /// </summary>
        /// <returns>true if this selection can be pulled up</returns>
        public bool CanPullSelectionUp()
        {
            return this.elements.CanPullUp(selectedElements);
        }

        /// <summary>
        /// Checks if the selected elements can be pushed down.
        /// </summary>
        /// <returns>true if this selection can be pulled down</returns>
        public bool CanPushSelectionDown()
        {
            return this.elements.CanPushDown(selectedElements);
        }

        #region Callback from Elements
        public void ElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// FieldAggregator.cs defines FieldType which describe the role and property of that element 
		/// </summary>
        public void element_FieldChanged(object sender, FieldChangedEventArgs e) 
		{
            this.selectedElements.HandleFieldChangedEvent(sender, e);
		}
		#endregion

        #region Keyboard Process
        public bool ProcessCmdKey(Keys k)
        {
            if (selectedElements.Count > 0)
            {
                bool SHIFT = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
                int dist = SHIFT ? 10 : 1;
                Point target = Point.Empty;
                switch (k)
                {
                    case Keys.Left:
                    case Keys.Left | Keys.Shift:
                        {
                            target = new Point(-dist, 0);
                            break;
                        }
                    case Keys.Up:
                    case Keys.Up | Keys.Shift:
                        {
                            target = new Point(0, -dist);
                            break;
                        }
                    case Keys.Right:
                    case Keys.Right | Keys.Shift:
                        {
                            target = new Point(dist, 0);
                            break;
                        }
                    case Keys.Down:
                    case Keys.Down | Keys.Shift:
                        {
                            target = new Point(0, dist);
                            break;
                        }
                    default: return false;
                }

                if (!target.Equals(Point.Empty))
                {
                    selectedElements.MakeBoundsChangeUndoable(true);
                    selectedElements.MoveBy(target.X, target.Y);
                }

                return true;
            }

            return false;
        }
        #endregion

        #region ManualCorp
        protected bool CheckMouseInDots(Point mousePoint)
        {
            manualCorpDirection = CorpDirection.None;
            for (int i = 0; i < 8; i++)
            {
                if (rectDots[i].Contains(mousePoint))
                {
                    ManualCorping = true;
                    manualCorpDirection = (CorpDirection)(-1 + i + 1);                     
                    return true;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Set the cursor according to the location of the mouse
        /// </summary>
        /// <param name="cursorLocation">the location of the mouse</param>
        protected void SetCursorStyle(Point cursorLocation)
		{
		    if (isMouseDown) return;

            if (rectDots[0].Contains(cursorLocation) || rectDots[7].Contains(cursorLocation))
            {
                Cursor = Cursors.SizeNWSE;
            }
            else if (rectDots[1].Contains(cursorLocation) || rectDots[6].Contains(cursorLocation))
            {
                Cursor = Cursors.SizeNS;
            }
            else if (rectDots[2].Contains(cursorLocation) || rectDots[5].Contains(cursorLocation))
            {
                Cursor = Cursors.SizeNESW;
            }
            else if (rectDots[3].Contains(cursorLocation) || rectDots[4].Contains(cursorLocation))
            {
                Cursor = Cursors.SizeWE;
            }
            else if(canvasRect.Contains(cursorLocation))
            {
                if (DrawingMode != DrawingModes.None)
                {
                    Cursor cursor = GetDrawingCursor(drawingMode, LineWidth);
                    Cursor = cursor != null ? cursor : Cursors.Cross;
                }
                else if (EnableCanvasMoving)
                {
                    Cursor = Cursors.SizeAll;
                }
                else
                {
                    Cursor = Cursors.Default;
                }
            } 
            else
            {
                Cursor = Cursors.Default;
            }
		}

        #region Direct Change and Read
        public void DirectlyChangeField(FieldType fieldType, object value)
        {
            if (UndrawnElement == null)
            {
                CreateUndrawnElement();
            }
            FieldAggregator.SetFieldValue(fieldType, value);
        }

        public Color DirectlyGetFieldValueAsColor(FieldType fieldType)
        {
            Color color = FieldAggregator.GetFieldValueAsColor(fieldType);
            return color;
        }

        public int DirectlyGetFieldValueAsInt(FieldType fieldType)
        {
            if (UndrawnElement == null)
            {
                CreateUndrawnElement();
            }
            return FieldAggregator.GetFieldValueAsInt(fieldType);
        }
        #endregion

        #region Event definition and surface owner override

        protected virtual void OnDrawingModeChanged()
        {
            if (drawingMode != DrawingModes.None)
            {
                DeselectAllElements();
            }
            CreateUndrawnElement();

            SurfaceDrawingModeEventArgs eventArgs = new SurfaceDrawingModeEventArgs();
            eventArgs.DrawingMode = drawingMode;
            DrawingModeChanged.Invoke(this, eventArgs);
        }

		/// <summary>
		/// Called when the image of the surface has changed
		/// </summary>
		protected virtual void OnImageChanged()
        {
            Invalidate();
        }

        protected virtual void OnShowScaleChanged()
        {
        }

        protected virtual void OnPastedImageLarger()
        {
        }

        protected virtual void OnCanvasBackgroundColorChanged()
        {
            UpdateCanvasBackgroundBrush();
        }

        private void UpdateCanvasBackgroundBrush()
        {
            if (canvasBackgroundBrush != null) canvasBackgroundBrush.Dispose();
            canvasBackgroundBrush = new SolidBrush(canvasBackgroundColor);
        }

        public abstract void FlattenElement(IDrawableContainer containter);
        public abstract void FlattenElements(DrawableContainerList elements);

        #endregion

        #region Send Message
        /// <summary>
        /// Send a message
        /// </summary>
        /// <param name="source">Object</param>
        /// <param name="messageType">string</param>
        /// <param name="message">string</param>
        public void SendMessageEvent(object source, SurfaceMessageType messageType, string message)
        {
            SurfaceMessageEventHandler eventHandler = SurfaceMessage;
            if (eventHandler != null)
            {
                SurfaceMessageEventArgs eventArgs = new SurfaceMessageEventArgs();
                eventArgs.Message = message;
                eventArgs.MessageType = messageType;
                eventArgs.Surface = this;
                eventHandler(source, eventArgs);
            }
        }
        #endregion

        #region ISurface
        void ISurface.Invalidate(Rectangle rectangle)
        {
            this.Invalidate(rectangle);
        }

        void ISurface.Invalidate()
        {
            this.Invalidate();
        }

        #endregion

        #region InitializeComponent
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Surface
            // 
            this.ResumeLayout(false);
        }
        #endregion

        #region Clipboard - Copy/Paste

        private Point CalculatePastePosition()
        {
            Point mousePosition = PointToClient(Control.MousePosition);

            // Make sure element is pasted inside the canvas Rectangle
            int x = mousePosition.X - CanvasRectangle.X;
            if (x < 0) x = 0;
            int y = mousePosition.Y - CanvasRectangle.Y;
            if (y < 0) y = 0;

            return new Point(x, y);
        }

        /// <summary>
        /// Paste material of drawing container into surface.
        /// Add all Drawing Containers to drawing surface and select it.(make undoable)
        /// When the surface has selected elements, call DeselectAllElements
        /// Use supplied dataObject's data if specified, if no data specified use data from Clipboard.
        /// </summary>
        private void PasteDrawingElements(IDataObject clipboard)
        {
            DeselectAllElements();
            DrawableContainerList dcs = DrawableContainerList.VirtualClipboardGetData();
            if (dcs == null || dcs.Count == 0)
            {
                return;
            }
            dcs.Parent = this;
            AdjustElementsPosition(dcs);
            AddElements(dcs);
            FieldAggregator.BindElements(dcs);
            SelectElements(dcs);
        }

        /// <summary>
        /// Adjust all elements after paste to correct position: center at mouse.
        /// </summary>
        private void AdjustElementsPosition(DrawableContainerList dcs)
        {
            if(dcs == null) return;
            Rectangle bound = Rectangle.Empty;
            foreach (IDrawableContainer container in dcs)
            {
                if (bound == Rectangle.Empty)
                {
                    bound = container.DrawingBounds;
                }
                else
                {
                    bound = Rectangle.Union(bound, container.DrawingBounds);
                }
            }
            Point center = new Point(bound.Left + bound.Width / 2, bound.Top + bound.Height / 2);
            Point mouse = PointToClient(Control.MousePosition);
            dcs.MoveBy(mouse.X - center.X, mouse.Y - center.Y);
        }

		/// <summary>
		/// Paste the images from the clipboard as image containers
		/// </summary>
		/// <param name="clipboard"></param>
		private void PasteImages(IDataObject clipboard)
		{
            log.DebugFormat("Pasting image to location {0}, canvasRect {1}.", Control.MousePosition.ToString(), CanvasRectangle.ToString());

            Point pastePosition = CalculatePastePosition();
            // first find the top left coordinate
            int curX = pastePosition.X;
            int curY = pastePosition.Y;
            
            log.DebugFormat("Target postion: {0}, {1}.", curX, curY);

            foreach (Image pastedImage in ClipboardProcessor.GetImages(clipboard))
            {
                if (pastedImage == null) continue;
                
                bool imageLargerCanvas = false;
                if (imageLargerCanvas) OnPastedImageLarger();
                this.DeselectAllElements();

                //if there are several pictures, they assume to be previously copied from same source.
                IImageContainer textContainer = AddImageContainer(pastedImage as Bitmap, canvasRect.Left + curX, canvasRect.Top + curY);
                if (textContainer != null) SelectElement(textContainer);
                pastedImage.Dispose();

                // prepare to paste next image
                curX += 10; curY += 10;  
            }
        }

        public IImageContainer AddImageContainer(Image image, int x, int y)
        {
            return null;
        }

        #endregion
        #region Aggregation

        protected enum CorpDirection
        {
            None = -1,

            LeftUp = 0,
            Up = 1,
            RightUp = 2,

            Left = 3,
            Right = 4,

            LeftDown = 5,
            Down = 6,
            RightDown = 7
        }

        #endregion
    }
}
