/*
 * Holds elements in drawing order and passes drawing and parent mouse events on to each one. It
 * can also clear every selection and find the first element that accepts a click at a point. Null
 * entries are skipped everywhere.
 */
using System.Collections.Generic;
using System.Drawing;
using Zenvitor.ScreenCaptureImage;

namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    /// <summary>
    /// 编辑对象列表
    /// </summary>
    public class ElementsList : List<EditElement>
    {
        /// <summary>
        /// 重绘
        /// </summary>
        public void Draw(Graphics graphics)
        {
            // Elements draw in list order, so later entries paint over earlier ones.
            foreach (EditElement element in this)
            {
                if (element != null)
                {
                    element.Draw(graphics);
                }
            }
        }
        /// <summary>
        /// 鼠标左键按下事件
        /// </summary>
        public void OnMouseLeftDown(int x, int y)
        {
            foreach (EditElement element in this)
            {
                if (element != null)
                {
                    // Every element gets the event, not just the selected one; TextElement uses
                    // this to end editing on a click outside its box.
                    element.OnParentMouseLeftDown(x, y);
                }
            }
        }
        /// <summary>
        /// 鼠标左键移动事件
        /// </summary>
        public void OnMouseMove(int x, int y)
        {
            foreach (EditElement element in this)
            {
                if (element != null)
                {
                    element.OnParentMouseMove(x, y);
                }
            }
        }
        /// <summary>
        /// 鼠标左键抬起事件
        /// </summary>
        public void OnMouseLeftUp(int x, int y)
        {
            foreach (EditElement element in this)
            {
                if (element != null)
                {
                    element.OnParentMouseLeftUp(x, y);
                }
            }
        }
        /// <summary>
        /// 取消所有编辑对象选中状态
        /// </summary>
        public void DeSelect()
        {
            foreach (EditElement element in this)
            {
                if (element != null)
                {
                    // Clearing goes through the Selected setter, so each previously selected
                    // element unregisters from EditConfig and raises PropertyChanged.
                    element.Selected = false;
                }
            }
        }
        /// <summary>
        /// 某个位置上是否有编辑对象
        /// </summary>
        public EditElement ClickableElementAt(int x, int y)
        {
            // Returns the first hit in list order, which is the bottom-most of any overlapping
            // elements, or null when nothing is hit. Elements that keep the base ClickableAt never
            // match.
            foreach (EditElement element in this)
            {
                if (element != null
                    && element.ClickableAt(x, y))
                {
                    return element;
                }
            }
            return null;
        }
    }
}
