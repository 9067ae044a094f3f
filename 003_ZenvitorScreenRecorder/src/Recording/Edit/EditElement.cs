/*
 * Abstract base for the drawable annotation objects. It holds bounds as Location plus Size, whose
 * setters call OnLocationChanged and OnSizeChanged only on a real change, so subclasses can
 * rebuild derived geometry. While Selected is true, the element subscribes to EditConfig changes
 * and copies matching settings into its own fields as undoable edits. SetFieldValue with canUndo
 * first hands a FieldChangedMemto holding the old value to Parent, then stores the new value.
 * Mouse and show methods are empty hooks that subclasses override.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Zenvitor.ScreenCaptureImage;

namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    /// <summary>
    /// 处理各种编辑对象基类
    /// 画刷、矩形、椭圆、箭头、直线
    /// </summary>
    public abstract class EditElement : FieldsAggregater
        , INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as an empty delegate, so OnSelectedChanged can raise it without a null check.
        /// </summary>
        private PropertyChangedEventHandler _propertyChanged = delegate { };
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        /// <summary>
        /// 编辑对象是否被选中属性
        /// </summary>
        private bool selected;
        /// <summary>
        /// 编辑父类
        /// </summary>
        public IEditElementParent Parent { get; set; }
        /// <summary>
        /// 画时是否能点击
        /// </summary>
        public bool DrawOnClick { get; protected set; }
        /// <summary>
        /// 是否能够移动
        /// </summary>
        public bool CanMove { get; protected set; }
        /// <summary>
        /// 编辑对象是否被选中属性访问方法
        /// </summary>
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                // Repeated assignment of the same value is ignored, so the EditConfig handler is
                // never registered twice.
                if (this.selected != value)
                {
                    this.selected = value;
                    this.OnSelectedChanged();
                }
            }
        }
        /// <summary>
        /// 左端
        /// </summary>
        public int Left
        {
            get { return this.Location.X; }
        }
        /// <summary>
        /// 上端
        /// </summary>
        public int Top
        {
            get { return this.Location.Y; }
        }
        /// <summary>
        /// 宽度
        /// </summary>
        public int Width
        {
            get { return this.Size.Width; }
        }
        /// <summary>
        /// 高度
        /// </summary>
        public int Height
        {
            get { return this.Size.Height; }
        }
        /// <summary>
        /// 右端
        /// </summary>
        public int Right
        {
            // Right and Bottom are plain sums, so a negative Width or Height gives a Right or
            // Bottom before Left or Top. The arrow and line rely on this to point up or left.
            get { return this.Left + this.Width; }
        }
        /// <summary>
        /// 底端
        /// </summary>
        public int Bottom
        {
            get { return this.Top + this.Height; }
        }
        /// <summary>
        /// 坐标点属性
        /// </summary>
        private Point location = Point.Empty;
        /// <summary>
        /// 坐标点属性访问方法
        /// </summary>
        public Point Location
        {
            get
            {
                return location;
            }
            set
            {
                // Equal values skip the hook, so subclasses rebuild paths only when something
                // actually moved.
                if (location != value)
                {
                    location = value;
                    OnLocationChanged();
                }
            }
        }
        /// <summary>
        /// 对象大小属性
        /// </summary>
        private Size size = Size.Empty;
        /// <summary>
        /// 对象大小属性访问方法
        /// </summary>
        public Size Size
        {
            get
            {
                return size;
            }
            set
            {
                if (size != value)
                {
                    size = value;
                    OnSizeChanged();
                }
            }
        }
        /// <summary>
        /// 区域
        /// </summary>
        public Rectangle Bounds
        {
            get
            {
                return new Rectangle(Location, Size);
            }
        }
        /// <summary>
        /// 获取对象绘图时的位置
        /// </summary>
        public Rectangle DrawingBounds
        {
            get
            {
                // Unlike Bounds, this goes through GuiRectangle.GetGuiRectangle. Rectangle and
                // ellipse elements draw and hit-test with it, while TextElement uses Bounds.
                return GuiRectangle.GetGuiRectangle(Left, Top, Width, Height);
            }
        }
        /// <summary>
        /// 构造
        /// </summary>
        public EditElement()
        {
            // Elements are neither draw-on-click nor movable by default; subclasses opt in.
            DrawOnClick = false;
            CanMove = false;
        }

        public abstract void Draw(Graphics graphics);

        /// <summary>
        /// 虚函数，对象显示，让子类自己实现
        /// </summary>
        public virtual void Show()
        {

        }
        /// <summary>
        /// 虚函数，子类可以实现
        /// </summary>
        public virtual void HandleDrawingMouseDown(Point pt)
        {

        }
        /// <summary>
        /// 虚函数，子类可以实现
        /// </summary>
        public virtual void HandleDrawingMouseMove(Point pt)
        {

        }
        /// <summary>
        /// 虚函数，子类可以实现
        /// </summary>
        public virtual void HandleDrawingMouseUp(Point pt)
        {

        }
        /// <summary>
        /// 虚函数，处于父类左键点击
        /// </summary>
        public virtual void OnParentMouseLeftDown(int x, int y)
        {

        }
        /// <summary>
        /// 虚函数，处于父类左键抬起
        /// </summary>
        public virtual void OnParentMouseLeftUp(int x, int y)
        {

        }
        /// <summary>
        /// 虚函数，处于父类鼠标移动
        /// </summary>
        public virtual void OnParentMouseMove(int x, int y)
        {

        }
        /// <summary>
        /// 虚函数，点击对象判断，默认返回false
        /// </summary>
        public virtual bool ClickableAt(int x, int y)
        {
            return false;
        }
        /// <summary>
        /// 虚函数，x，y偏移量
        /// </summary>
        public virtual void MoveBy(int dx, int dy)
        {
            // Moving goes through the Location setter, so subclass location hooks run. TextElement
            // overrides this to keep the element inside the edit region.
            this.Location = new Point(this.Location.X + dx, this.Location.Y + dy);
        }
        /// <summary>
        /// 设置可编辑字段值
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        /// <param name="canUndo"></param>
        public void SetFieldValue(string fieldName, object fieldValue, bool canUndo)
        {
            // Unknown field names are ignored without error. The old value is captured before
            // overwriting, and FieldChangedMemto.Restore calls this with canUndo false so that
            // restoring does not push a new record.
            if (HasField(fieldName))
            {
                if (canUndo)
                {
                    this.MakeFieldChangedUndoable(fieldName, GetFieldValue(fieldName));
                }
                SetFieldValue(fieldName, fieldValue);
            }
        }
        /// <summary>
        /// 虚函数，绘图时区域，绘图类型
        /// </summary>
        protected virtual void DrawSelectionBorder(Graphics g, Rectangle bounds)
        {
            // Dashed outline (4 on, 3 off) in light blue, starting one pixel above and left of the
            // bounds.
            Rectangle rect = new Rectangle(bounds.X - 1, bounds.Y - 1, bounds.Width + 1, bounds.Height + 1);
            using (System.Drawing.Pen pen = new Pen(Color.FromArgb(84, 170, 212)))
            {
                pen.DashPattern = new float[] { 4, 3 };
                g.DrawRectangle(pen, rect);
            }
        }
        /// <summary>
        /// 虚函数，撤销
        /// </summary>
        protected virtual void MakeFieldChangedUndoable(string fieldName, object oldValue)
        {
            // With no parent the change is still applied, but no undo record exists for it.
            if (Parent != null)
            {
                Parent.MakeUndoable(new FieldChangedMemto(this, fieldName, oldValue));
            }
        }
        /// <summary>
        /// 虚函数，坐标发生变化时候触发
        /// </summary>
        protected virtual void OnLocationChanged()
        {

        }
        /// <summary>
        /// 虚函数，对象大小发生变化时候截获
        /// </summary>
        protected virtual void OnSizeChanged()
        {

        }
        /// <summary>
        /// 对象选中时，配置文件内容添加到编辑对象内容中来，比如颜色，选中时，对象重新绘制
        /// </summary>
        private void OnSelectedChanged()
        {
            // Config changes reach an element only while it is selected. Unregistering on deselect
            // stops a deselected element from following later toolbar changes.
            if (Selected)
            {
                EditConfig.RegisterPropertyChangedHanler(OnEditConfigChanged);
            }
            else
            {
                EditConfig.UnregisterPropertyChangedHanler(OnEditConfigChanged);
            }
            // Raised after the subscription switch; TextElement listens for it to close its input
            // window.
            _propertyChanged(this, new PropertyChangedEventArgs("Selected"));
        }

        protected void OnEditConfigChanged(EditConfigEventArgs e)
        {
            // Config properties the element has no field for are skipped. Matching ones are
            // applied as undoable changes.
            if (HasField(e.Name))
            {
                this.SetFieldValue(e.Name, e.Value, true);
            }
        }
    }
}
