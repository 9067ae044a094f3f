/*
 * Hosts an annotation layer as a layered window sized to all screens. A global mouse hook is
 * attached on load and detached on close. Its handlers convert screen points to client points and
 * route them in priority order: to a locking element, to an element being dragged, or to a new
 * element whose type comes from EditMode. UpdateShow redraws the whole element list clipped to
 * EditRegion after changes. With canUndo, additions and deletions push mementos; Undo and Redo pop
 * one, call Restore, and push the returned memento onto the opposite stack.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using Zenvitor.ScreenRecorder.Recording.Edit;

namespace Zenvitor.ScreenRecorder
{
    public class RecEditForm : BaseForms.LayeredForm, IEditElementParent
    {
        #region private vars

        #region edit
        /// <summary>
        /// Drawing
        /// </summary>
        private ElementsList Elements = new ElementsList();
        /// <summary>
        /// Element being created by a drag. It is set on left down, resized on moves, and finalized
        /// and cleared on left up.
        /// </summary>
        private EditElement drawingElement = null;
        /// <summary>
        /// Element hit by the last left down. It is dragged on moves while set and cleared on left
        /// up.
        /// </summary>
        private EditElement mouseDownElement = null;
        /// <summary>
        /// Client point of the last press; new element sizes are measured from it.
        /// </summary>
        private Point mouseStartPos = Point.Empty;
        /// <summary>
        /// Reference point for drag deltas. It is reset on each press and after every MoveElement.
        /// </summary>
        private Point mouseLastPos = Point.Empty;
        private EditMode editMode = EditMode.None;
        /// <summary>
        /// Screen coordinates: compared with raw hook coordinates, and shifted by Location in
        /// UpdateShow.
        /// </summary>
        private Rectangle editRegion = Rectangle.Empty;
        /// <summary>
        /// Also in screen coordinates, since it is tested against e.X and e.Y directly.
        /// </summary>
        private Rectangle controlRegion = Rectangle.Empty; //exculde mouse down and move event within this region for drawing

        #endregion        
        #endregion

        #region public properties

        /// <summary>
        /// Edit Mode, include shape type
        /// </summary>
        public EditMode EditMode
        {
            get { return this.editMode; }
            set
            {
                // Setting the same mode again does nothing, so it neither deselects, redraws nor
                // raises the event.
                if (this.editMode != value)
                {
                    this.editMode = value;
                    OnEditModeChanged();
                }
            }
        }

         /// <summary>
        /// Edit Region
        /// </summary>
        public Rectangle EditRegion
        {
            get { return this.editRegion; }
            set 
            {
                if(this.editRegion != value)
                { 
                    this.editRegion = value; 
                }
            }
        }

        /// <summary>
        /// Contorl Region
        /// </summary>
        public Rectangle ControlRegion
        {
            get { return this.controlRegion; }
            set { this.controlRegion = value; }
        }

        #endregion

        #region events

        /// <summary>
        /// The empty delegate lets OnEditModeChanged invoke the event without a null check.
        /// </summary>
        public event EventHandler EditModeChanged = delegate { };

        #endregion

        #region public member functions

        /// <summary>
        /// Elements operations enabled or not
        /// </summary>
        public bool EnableEditOperation { get; set; }

        /// <summary>
        /// element locked, other element cannot lock or update shape
        /// </summary>
        public bool ElementLock { get; private set; }

        /// <summary>
        /// current locking element
        /// </summary>
        public EditElement CurrentLockingElement { get; private set; }

        public RecEditForm()
        {
            this.InitializeComponent();
            this.ShowInTaskbar = false;
            this.TopMost = true;
            // Location set here is what UpdateShow subtracts to move EditRegion into client space.
            this.Bounds = ScreenProcessor.GetAllScreenBounds();
            
            ElementLock = false;
            DisableUserClose = true;
            EnableEditOperation = true;
            StartPosition = FormStartPosition.Manual;
        }

        /// <summary>
        /// While locked, mouse down, move and up go only to this element, bypassing hit-testing and
        /// new drawing.
        /// </summary>
        public void SetElementLock(EditElement lockingElement)
        {
            CurrentLockingElement = lockingElement;
            ElementLock = true;
        }

        public void CancelElementLock()
        {
            CurrentLockingElement = null;
            ElementLock = false;
        }

        /// <summary>
        /// Nothing is drawn while EditRegion is empty. Each call paints a new full-form bitmap, and
        /// the clip leaves everything outside EditRegion transparent. Example: with the form at
        /// (-1920,0) and EditRegion at (0,0,800,600), the clip becomes (1920,0,800,600).
        /// </summary>
        public void UpdateShow()
        {

            if (EditRegion.Width == 0 || EditRegion.Height == 0)
                return;

            using (Bitmap canvas = new Bitmap(this.Width, this.Height))
            {
                if (!System.Drawing.Image.IsCanonicalPixelFormat(canvas.PixelFormat) || !System.Drawing.Image.IsAlphaPixelFormat(canvas.PixelFormat))
                    return;

                using (var graph = Graphics.FromImage(canvas))
                {
                    Rectangle regionOffsetToParent = this.EditRegion;
                    regionOffsetToParent.Offset(-Location.X, -Location.Y);
                    graph.SetClip(regionOffsetToParent);
                    Elements.Draw(graph);
                    UpdateLayeredWindow(canvas);
                }                
            }

        }

        /// <summary>
        /// Each element is deselected. With canUndo, each one gets its own delete memento, in list
        /// order. The list is cleared only after the loop, so it is not changed while being
        /// enumerated.
        /// </summary>
        public void RemoveAllElements(bool canUndo)
        {
            foreach (EditElement ele in this.Elements)
            {
                ele.Selected = false;

                if (canUndo)
                {
                    MakeUndoable(new DeleteElementMemto(this, ele));
                }
            }

            Elements.Clear();
            UpdateShow();
        }

        #endregion

        #region event hander

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            try
            {
                // A failure is logged, not thrown, so the form still loads, just without global
                // mouse input.
                RegisterGloableMouseEvents();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error in RegisterGloableMouseEvents, {0}.", ex.Message);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // The hook is released only when no handler cancelled the close; a form that stays
            // open keeps receiving mouse events.
            if (e.Cancel)
                return;

            try
            {
                UnregisterGloableMouseEvents();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error in UnregisterGloableMouseEvents, {0}.", ex.Message);
            }
        }

        private log4net.ILog log = log4net.LogManager.GetLogger(typeof(RecEditForm));

        private void RegisterGloableMouseEvents()
        {
            //不完全占有,否则无法接受其他线程的鼠标消息，当然也无法模拟消息
            WindowsMouseHook.MouseHook.Monopolize = false;

            // Handlers are attached before the hook is enabled. Unregister disables the hook
            // before detaching them.
            WindowsMouseHook.MouseHook.GlobalMouseDown += this.OnGlobalMouseDown;
            WindowsMouseHook.MouseHook.GlobalMouseMove += this.OnGlobalMouseMove;
            WindowsMouseHook.MouseHook.GlobalMouseUp += this.OnGlobalMouseUp;
            WindowsMouseHook.MouseHook.GlobalMouseClick += this.OnGloablMouseClick;
            WindowsMouseHook.MouseHook.Enabled = true;
            log.Info("Gloable mouse events registered.");
        }

        private void UnregisterGloableMouseEvents()
        {
            WindowsMouseHook.MouseHook.Enabled = false;

            WindowsMouseHook.MouseHook.GlobalMouseDown -= this.OnGlobalMouseDown;
            WindowsMouseHook.MouseHook.GlobalMouseMove -= this.OnGlobalMouseMove;
            WindowsMouseHook.MouseHook.GlobalMouseUp -= this.OnGlobalMouseUp;
            WindowsMouseHook.MouseHook.GlobalMouseClick -= this.OnGloablMouseClick;
            log.Info("Gloable mouse events unregistered.");
        }

        /// <summary>
        /// Ignored when hidden, when editing is disabled, or when no mode is chosen. Positions are
        /// captured before the button checks, so the lock and drag logic sees this press.
        /// </summary>
        private void OnGlobalMouseDown(object sender, WindowsMouseHook.MouseHook.MouseEventArgs e)
        {
            if (!this.Visible || !EnableEditOperation || EditMode == EditMode.None)
                return;

            Point mouseDownPos = this.PointToClient(new Point(e.X, e.Y));
            this.mouseStartPos = mouseLastPos = mouseDownPos;

            if (e.Button == WindowsMouseHook.Buttons.Right)
            {
                // A right press outside EditRegion or inside ControlRegion notifies every element,
                // deselects them all and resets the mode to None, which fires EditModeChanged. A
                // right press inside the drawing area does nothing. The notification loop runs
                // over a copy of the list.
                if (!(EditRegion.Contains(this.PointToScreen(this.mouseLastPos)) &&
                    !ControlRegion.Contains(e.X, e.Y)))
                {
                    Elements.ToList().ForEach(element => element.OnParentMouseLeftDown(mouseDownPos.X, mouseDownPos.Y));
                    DeSelectAllElements();
                    EditMode = EditMode.None;
                }
                return;
            }

            if (e.Button != WindowsMouseHook.Buttons.Left)
                return;

                        
            // The hit test runs even under a lock, so a move can drag the locking element when it
            // was the one pressed.
            this.mouseDownElement = this.Elements.ClickableElementAt(mouseDownPos.X, mouseDownPos.Y);

            // Under a lock, presses outside ControlRegion are forwarded. Inside ControlRegion,
            // only a locked TextElement gets the press, and it is marked handled. Other elements
            // ignore presses on the controls.
            if (this.ElementLock && this.CurrentLockingElement != null)
            {
                if (!ControlRegion.Contains(e.X, e.Y))//不在操作控件中
                {
                    this.CurrentLockingElement.OnParentMouseLeftDown(mouseDownPos.X, mouseDownPos.Y);
                }
                else if (this.CurrentLockingElement is TextElement)
                {
                    this.CurrentLockingElement.OnParentMouseLeftDown(mouseDownPos.X, mouseDownPos.Y);
                    e.Handled = true;
                }
                return;
            }

            if (EditRegion.Contains(e.X, e.Y) && !ControlRegion.Contains(e.X, e.Y))
            {
                // The press is reported as handled only when it hit an element or created one.
                if (MouseDownInValidDrawingArea(mouseDownPos))
                    e.Handled = true;
            }
        }

        /// <summary>
        /// Returns true when the press lands on an existing element (which later moves drag) or
        /// when a new element is created. It returns false when EditMode maps to no element type.
        /// DrawOnClick elements are added with undo and shown at once, and drawingElement is
        /// cleared so later moves do not resize them. Other elements are added without undo;
        /// FinishDrawingNewElement re-adds them with undo on release.
        /// </summary>
        private bool MouseDownInValidDrawingArea(Point mouseDownPos)
        {
            if (this.mouseDownElement != null) //click on a existed element
            {
                return true;
            }

            //now should create
            this.drawingElement = CreateElement();
            if(this.drawingElement == null)
            {
                return false;
            }

            this.drawingElement.Location = mouseDownPos;
            this.drawingElement.HandleDrawingMouseDown(mouseDownPos);
            this.drawingElement.Selected = true;

            if (this.drawingElement.DrawOnClick) //TextElement
            {
                this.AddElement(this.drawingElement, true);
                this.drawingElement.Show(); //initial without mouse draw
                this.drawingElement = null;
            }
            else
            {
                this.AddElement(this.drawingElement, false);
            }

            return true;
        }

        private void OnGlobalMouseMove(object sender, WindowsMouseHook.MouseHook.MouseEventArgs e)
        {
            // Moves are handled in priority order: lock first, then drag, then sizing a new
            // element.
            if (!this.Visible || !EnableEditOperation)
                return;

            Point mouseMovelocation = this.PointToClient(new Point(e.X, e.Y));

            if (this.ElementLock && this.CurrentLockingElement != null)
            {
                this.CurrentLockingElement.OnParentMouseMove(mouseMovelocation.X, mouseMovelocation.Y);
                if (this.mouseDownElement == this.CurrentLockingElement && this.mouseDownElement.CanMove)
                {
                    this.MoveElement(this.mouseDownElement, mouseMovelocation);
                }
            }
            else if (this.mouseDownElement != null && this.mouseDownElement.CanMove)
            {
                MoveElement(this.mouseDownElement, mouseMovelocation);
                this.UpdateShow();
            }
            else if (this.drawingElement != null)
            {
                // The size can be negative when dragging up or left. Example: start (100,100), now
                // (60,130) gives (-40,30).
                this.drawingElement.Size = new Size(mouseMovelocation.X - this.mouseStartPos.X, mouseMovelocation.Y - this.mouseStartPos.Y);
                this.drawingElement.HandleDrawingMouseMove(mouseMovelocation);
                UpdateShow();
            }
        }

        private void OnGlobalMouseUp(object sender, WindowsMouseHook.MouseHook.MouseEventArgs e)
        {
            if (!this.Visible || !EnableEditOperation)
                return;

            Point mouseUpPos = this.PointToClient(new Point(e.X, e.Y));

            // Only the left button finishes a drag or a drawing, but UpdateShow runs for every
            // release.
            if (e.Button == WindowsMouseHook.Buttons.Left)
            {
                mouseDownElement = null;

                if (this.drawingElement != null)
                {
                    // FinishDrawingNewElement runs before HandleDrawingMouseUp, so drawingElement
                    // is still set during both calls and cleared afterwards.
                    FinishDrawingNewElement();

                    this.drawingElement.HandleDrawingMouseUp(mouseUpPos);
                    this.drawingElement = null;
                }

                if (this.ElementLock && this.CurrentLockingElement != null)
                {
                    this.CurrentLockingElement.OnParentMouseLeftUp(mouseUpPos.X, mouseUpPos.Y);
                }
                else
                {
                    // Client coordinates, as in the lock branch.
                    Elements.OnMouseLeftUp(mouseUpPos.X, mouseUpPos.Y);
                }
            }

            UpdateShow();
        }

        void FinishDrawingNewElement()
        {
            // The element is removed without undo or a redraw. It is re-added, with undo, only
            // when it has a nonzero width or height. Example: 0x0 is dropped, but 0x5 is kept and
            // deselected first.
            this.RemoveElement(this.drawingElement, false, false); //delay add rectangle element when update, avoiding magnification too large with empty/invalid rectangle when mouse down

            if (this.drawingElement.Width != 0 || this.drawingElement.Height != 0) //valid
            {
                this.drawingElement.Selected = false;
                this.AddElement(this.drawingElement, true);
            }
        }

        private void OnGloablMouseClick(object sender, WindowsMouseHook.MouseHook.MouseEventArgs e)
        {
            // Only the visibility check; clicks cause no action.
            if (!this.Visible)
                return;
        }

        #endregion

        #region private helper
        
        /// <summary>
        /// Modes without a case, including None, return null. Parent is set so the new element can
        /// call back into this form.
        /// </summary>
        private EditElement CreateElement()
        {
            EditElement element = null;
            switch (editMode)
            {
                case EditMode.Line:
                    element = new LineElement();
                    break;
                case EditMode.Rectangle:
                    element = new RectangleElement();
                    break;
                case EditMode.Text:
                    element = new TextElement();
                    break;
                case EditMode.Brush:
                    element = new BrushElement();
                    break;
                case EditMode.Highlighter:
                    element = new HighlighterElement();
                    break;
                case EditMode.Ellipse:
                    element = new EllipseElement();
                    break;
                case EditMode.Arrow:
                    element = new ArrowElement();
                    break;
            }

            if(element != null)
                element.Parent = this;

            return element;
        }

        private void DeSelectAllElements()
        {
            this.Elements.DeSelect();
        }

        private void OnEditModeChanged()
        {
            // Deselecting and redrawing happen only when there are elements; the event is always
            // raised.
            if (Elements.Count > 0)
            {
                DeSelectAllElements();
                UpdateShow();
            }

            EditModeChanged(this, EventArgs.Empty);
        }

        #region elements operation

        public void AddElement(EditElement element, bool canUndo)
        {
            // Every addition redraws at once, and with canUndo it pushes an add memento.
            Elements.Add(element);
            if (canUndo)
                MakeUndoable(new AddElementMemto(this, element));

            UpdateShow();
        }

        public void RemoveElement(EditElement element, bool canUndo)
        {
            // The public overload always redraws; only the private one can skip the redraw.
            RemoveElement(element, canUndo, true);
        }

        private void RemoveElement(EditElement element, bool canUndo, bool updateShow)
        {
            Elements.Remove(element);
            if (canUndo)
                MakeUndoable(new DeleteElementMemto(this, element));

            if(updateShow)
                UpdateShow();
        }

        /// <summary>
        /// Moves by the change since the last position. Example: from (50,50) to (55,48) calls
        /// MoveBy(5,-2).
        /// </summary>
        private void MoveElement(EditElement element, Point mouseMovePos)
        {
            if (element == null)
                return;

            int xdif = mouseMovePos.X - this.mouseLastPos.X;
            int ydif = mouseMovePos.Y - this.mouseLastPos.Y;
            this.mouseLastPos = mouseMovePos;
            element.MoveBy(xdif, ydif);
        }

        #endregion
        #endregion

        #region Edit Operations

        #region Undo

        /// <summary>
        /// Undo and redo each push the memento returned by Restore onto the opposite stack.
        /// </summary>
        private Stack<IEditMemto> undoStack = new Stack<IEditMemto>();
        private Stack<IEditMemto> redoStack = new Stack<IEditMemto>();

        public bool CanUndo
        {
            // False during an undo or redo, so re-entrant calls are ignored.
            get { return undoStack.Count > 0 && !isInUndoRedo; }
        }

        public bool CanRedo
        {
            get { return redoStack.Count > 0 && !isInUndoRedo; }
        }

        /// <summary>
        /// make sure this memto is undoable(store states)
        /// </summary>
        /// <param name="memto"></param>
        public void MakeUndoable(IEditMemto memto)
        {
            // Ignored during undo or redo, so add and remove calls made by Restore do not push new
            // entries. Any new action clears the redo history.
            if (isInUndoRedo || memto == null) return;
            redoStack.Clear();
            undoStack.Push(memto);
        }        

        public void ClearUndoRedoState()
        {
            // Waits for a running undo or redo, pumping messages every 50 ms, then clears both
            // stacks with the flag set.
            while (isInUndoRedo)
            {
                Thread.Sleep(50);
                Application.DoEvents();
            }
            isInUndoRedo = true;
            undoStack.Clear();
            redoStack.Clear();
            isInUndoRedo = false;
        }

        private bool isInUndoRedo = false;
        public void Undo()
        {
            if (!CanUndo)
                return;
            // The flag is set for the whole Restore call and cleared after it, even when an
            // exception is caught.
            isInUndoRedo = true;
            try
            {
                IEditMemto memto = undoStack.Pop();
                redoStack.Push(memto.Restore());
            }
            catch { }
            
            isInUndoRedo = false;
        }

        public void Redo()
        {
            if (!CanRedo)
                return;
            // Mirror of Undo: pops from redo and pushes the returned memento back onto undo.
            isInUndoRedo = true;
            try
            {
                IEditMemto memto = redoStack.Pop();
                undoStack.Push(memto.Restore());
            }
            catch { }
            
            isInUndoRedo = false;
        }

        #endregion

        #endregion
        #region Component Designer generated code
        /// <summary>
        /// Disposes the designer container, if one exists, before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Stays null unless the designer adds components; Dispose checks for that.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        //Required method for Designer support - do not modify
        //the contents of this method with the code editor.
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // RecEditForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "RecEditForm";
            this.ShowInTaskbar = false;
            this.Text = "RecEditForm";
            this.ResumeLayout(false);
        }

        #endregion
        #endregion
    }
}
