/*
 * Undo record for a single field change. It keeps the old value, and on restore it puts that value
 * back and returns a new record holding the value it replaced, so successive restores toggle
 * between the two values.
 */
namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    /// <summary>
    /// 编辑对象字段发生变化时候
    /// </summary>
    public class FieldChangedMemto : IEditMemto
    {
        /// <summary>
        /// 编辑对象
        /// </summary>
        private EditElement element;
        /// <summary>
        /// 成员值
        /// </summary>
        private object fieldValue;
        /// <summary>
        /// 成员名称
        /// </summary>
        private string fieldName = "";
        /// <summary>
        /// 构造
        /// </summary>
        public FieldChangedMemto(EditElement element, string fieldName, object fieldValue)
        {
            this.element = element;
            this.fieldName = fieldName;
            this.fieldValue = fieldValue;
        }
        /// <summary>
        /// 还原方法
        /// </summary>
        public IEditMemto Restore()
        {
            // No inverse record is produced when the element is missing or no longer has the
            // field.
            if (element == null
                || !element.HasField(fieldName))
            {
                return null;
            }
            // The current value is captured before it is overwritten. Passing canUndo false keeps
            // the restore itself from pushing another record through MakeFieldChangedUndoable.
            FieldChangedMemto toReturn = new FieldChangedMemto(element, fieldName,
                element.GetFieldValue(fieldName));
            element.SetFieldValue(fieldName, this.fieldValue, false);
            return toReturn;
        }
    }
}
