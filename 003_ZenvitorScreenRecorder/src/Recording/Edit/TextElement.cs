/*
 * Text annotation that is typed into a separate RecTextInputForm window and painted onto the
 * canvas once that window is hidden. Show places the form over the element's bounds and locks the
 * parent for input. Any deselection, including a click outside the form while the parent is
 * locked, hides the form, releases the lock and turns off moving. The element's Size follows the
 * form's size, and ScreenProcessor conversions between all-screen and client coordinates keep the
 * form and the element aligned.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using Zenvitor.ScreenCaptureImage;

namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    /// <summary>
    /// 文本类
    /// </summary>
    public class TextElement : EditElement
    {
        /// <summary>
        /// 文本输入窗体
        /// </summary>
        private RecTextInputForm controlForm = null;
        /// <summary>
        /// 文本输入字体
        /// </summary>
        private Font font = null;
        /// <summary>
        /// 文本输入刷
        /// </summary>
        private Brush textBrush = null;
        /// <summary>
        /// 文本编辑访问方法
        /// </summary>
        public string Text
        {
            get
            {
                // Without a form the text is empty; otherwise it is whatever has been typed into
                // the form.
                if (controlForm == null)
                {
                    return "";
                }
                return controlForm.InputedText;
            }
        }
        /// <summary>
        /// 构造
        /// </summary>
        public TextElement()
        {
            this.AddField("LineColor", EditConfig.LineColor);
            this.AddField("FontSize", EditConfig.FontSize);
            this.DrawOnClick = true;
            this.CanMove = true;
            // The element listens to its own PropertyChanged to close input when it is deselected.
            this.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnPropertyChanged);
            // UpdateFont runs before the form exists and is handed to it at creation.
            // UpdateTextColor runs after, so the form also gets the colour.
            UpdateFont();
            CreateTextInputForm();
            UpdateTextColor();
        }

        public override void Draw(System.Drawing.Graphics graphics)
        {
            // Nothing is painted while the form is visible, because the form itself shows the text
            // during editing.
            if (controlForm == null
                || controlForm.Visible)
            {
                return;
            }
            // The selection border appears only around non-empty text.
            if (Selected
                && !string.IsNullOrEmpty(Text))
            {
                DrawSelectionBorder(graphics, this.Bounds);
            }
            if (textBrush == null)
            {
                return;
            }
            // The container keeps the TextRenderingHint change from affecting later drawing.
            GraphicsContainer container = graphics.BeginContainer();
            try
            {
                graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                // Text is drawn into the form's area converted to client coordinates and shrunk by
                // its padding. It uses the form's font and string format, so the painted text
                // lines up with what was typed.
                Rectangle bounds = ScreenProcessor.AllScreenToClient(controlForm.Bounds);
                bounds.Inflate(-controlForm.TextPadding, -controlForm.TextPadding);
                graphics.DrawString(Text, controlForm.EditTextFont, textBrush,
                    bounds, controlForm.StrFormat);
            }
            finally
            {
                graphics.EndContainer(container);
            }
        }
        /// <summary>
        /// 编辑对象显示方法
        /// </summary>
        public override void Show()
        {
            EnableInput();
        }
        /// <summary>
        /// 重载父类OnParentMouseLeftDown()方法
        /// </summary>
        public override void OnParentMouseLeftDown(int x, int y)
        {
            base.OnParentMouseLeftDown(x, y);
            // Only a selected text element reacts to outside clicks.
            if (!Selected)
            {
                return;
            }
            // Parent is non-null here, because IsParentLockedForInput is true only with a parent.
            if (!PointInControlForm(x, y)
                && IsParentLockedForInput())
            {
                DisableInput();
                Selected = false;
                Parent.UpdateShow();
            }
        }
        /// <summary>
        /// 是否能被点击判定
        /// </summary>
        public override bool ClickableAt(int x, int y)
        {
            // Once DisableInput has cleared CanMove, clicks no longer pick this element.
            if (!CanMove)
            {
                return false;
            }
            Point pt = new Point(x, y);
            // When Parent is a Form, the parent-relative point is converted to screen coordinates
            // before the form's moving-area test; otherwise it is passed unchanged.
            System.Windows.Forms.Form form = Parent as System.Windows.Forms.Form;
            if (form != null)
            {
                pt = form.PointToScreen(pt);
            }
            return this.controlForm != null &&
                controlForm.PointInMovingArea(pt);
        }
        /// <summary>
        /// 编辑对象移动方法
        /// </summary>
        public override void MoveBy(int dx, int dy)
        {
            if (this.Parent == null)
            {
                return;
            }
            Rectangle newBounds;
            Point newLocation = this.Location;
            // The would-be bounds are converted to all-screen coordinates to compare them with
            // EditRegion. newLocation.X is just the current Location.X.
            newBounds = GuiRectangle.GetGuiRectangle(newLocation.X + dx,
                this.Location.Y + dy, Width, Height);
            newBounds = ScreenProcessor.ClientToAllScreen(newBounds);
            // A step that would cross an edge is cancelled on that axis rather than clamped to it.
            // With the right edge 5 pixels inside the region and dx 10, the element does not move
            // horizontally, while moving back away from the edge is still allowed.
            if ((newBounds.Left < this.Parent.EditRegion.Left && dx < 0)
                || (newBounds.Right > this.Parent.EditRegion.Right && dx > 0))
            {
                dx = 0;
            }
            if ((newBounds.Bottom > this.Parent.EditRegion.Bottom && dy > 0)
                || (newBounds.Top < this.Parent.EditRegion.Top && dy < 0))
            {
                dy = 0;
            }
            this.Location = new Point(this.Location.X + dx, this.Location.Y + dy);
            if (this.controlForm != null)
            {
                // The form is moved along with the element so it stays over it.
                controlForm.Location = ScreenProcessor.ClientToAllScreen(
                    new Point(this.Left, this.Top));
            }
        }
        /// <summary>
        /// 重载父类OnFieldValueChanged()方法
        /// </summary>
        protected override void OnFieldValueChanged(string fieldName)
        {
            base.OnFieldValueChanged(fieldName);
            switch (fieldName)
            {
                case "FontSize":
                    UpdateFont();
                    break;
                case "LineColor":
                    UpdateTextColor();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 创建文本输入窗体
        /// </summary>
        private void CreateTextInputForm()
        {
            controlForm = new RecTextInputForm();
            if (font != null)
            {
                controlForm.EditTextFont = font;
            }
            // Size is copied from the form, and the SizeChanged handler keeps it in step, so
            // Bounds always matches the form.
            this.Size = controlForm.Size;
            controlForm.SizeChanged += (object sender, EventArgs e) =>
            {
                this.Size = controlForm.Size;
            };
        }
        /// <summary>
        /// 锁定父类输入接口
        /// </summary>
        private void LockParentForInput(bool locked)
        {
            // With no parent, locking and unlocking do nothing.
            if (this.Parent != null)
            {
                if (locked)
                {
                    this.Parent.SetElementLock(this);
                }
                else
                {
                    this.Parent.CancelElementLock();
                }
            }
        }
        /// <summary>
        /// 父类输入是否被锁定判定
        /// </summary>
        private bool IsParentLockedForInput()
        {
            return (Parent != null && Parent.ElementLock);
        }
        /// <summary>
        /// 点是否在文本输入框内
        /// </summary>
        private bool PointInControlForm(int x, int y)
        {
            if (controlForm != null)
            {
                // The form's bounds are in all-screen coordinates and are converted to client
                // coordinates before testing the point.
                return ScreenProcessor.AllScreenToClient(controlForm.Bounds).Contains(x, y);
            }
            return false;
        }
        /// <summary>
        /// 允许输入
        /// </summary>
        private void EnableInput()
        {
            if (controlForm != null)
            {
                // The owner is set only when Parent is a Form. Without a parent, the edit region
                // falls back to the bounds of all screens.
                controlForm.Owner = Parent as Form;
                controlForm.Bounds = ScreenProcessor.ClientToAllScreen(this.Bounds);
                controlForm.ParentEditRegion = Parent != null ? Parent.EditRegion : ScreenProcessor.GetAllScreenBounds();
                controlForm.Show();
                controlForm.BringToFront();
            }
            // The parent is locked even when there is no form.
            LockParentForInput(true);
        }
        /// <summary>
        /// 不允许输入
        /// </summary>
        private void DisableInput()
        {
            // Clearing CanMove makes ClickableAt return false from now on.
            CanMove = false;
            if (controlForm != null)
            {
                controlForm.Hide();
            }
            LockParentForInput(false);
        }
        /// <summary>
        /// 属性发生变化
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any deselection closes input, including ElementsList.DeSelect.
            if (e.PropertyName == "Selected" && !this.Selected)
            {
                DisableInput();
            }
        }
        /// <summary>
        /// 刷新字体默认值
        /// </summary>
        private void UpdateFont()
        {
            int size = 18;
            this.GetFieldValueAs("FontSize", ref size);
            // The font size is in pixels, so FontSize 18 gives 18-pixel text in the caption font's
            // family. A new Font is created on each change.
            font = new Font(SystemFonts.CaptionFont.FontFamily, size, FontStyle.Regular, GraphicsUnit.Pixel);
            if (this.controlForm != null)
            {
                controlForm.EditTextFont = font;
            }
        }
        /// <summary>
        /// 刷新文本颜色默认值
        /// </summary>
        private void UpdateTextColor()
        {
            Color c = Color.Red;
            this.GetFieldValueAs("LineColor", ref c);
            // A new brush is made for each colour, and the form's text colour is updated too, so
            // typed and painted text match.
            textBrush = new SolidBrush(c);
            if (controlForm != null)
            {
                controlForm.EditTextColor = c;
            }
        }
    }
}
