/*
 * Undo record for an element that was added. Restoring it removes the element from its parent
 * without recording another undo step. It returns a DeleteElementMemto, so the undo and redo
 * records for add and delete swap back and forth.
 */
namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    /// <summary>
    /// 新增编辑对象接口类
    /// </summary>
    public class AddElementMemto : IEditMemto
    {
        /// <summary>
        /// 父类接口成员
        /// </summary>
        private IEditElementParent parent;
        /// <summary>
        /// 编辑对象成员
        /// </summary>
        private EditElement element;
        /// <summary>
        /// 构造
        /// </summary>
        public AddElementMemto(IEditElementParent parent, EditElement element)
        {
            this.parent = parent;
            this.element = element;
        }
        /// <summary>
        /// 还原操作，里面具体由接口对象实现
        /// </summary>
        public IEditMemto Restore()
        {
            // The inverse record is built before the removal and holds the same parent and element
            // instance, so redoing re-adds exactly this element.
            DeleteElementMemto toReturn = new DeleteElementMemto(parent, element);
            parent.RemoveElement(element, false);
            return toReturn;
        }
    }
}
