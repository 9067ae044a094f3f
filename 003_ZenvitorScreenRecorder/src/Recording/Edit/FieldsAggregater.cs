/*
 * Base class that keeps named values in a dictionary. Subclasses declare fields with AddField and
 * then change them with SetFieldValue, which raises the OnFieldValueChanged hook.
 */
using System.Collections.Generic;

namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    public abstract class FieldsAggregater
    {
        private Dictionary<string, object> fields = new Dictionary<string, object>();

        public bool HasField(string fieldName)
        {
            return this.fields.ContainsKey(fieldName);
        }

        public object GetFieldValue(string fieldName)
        {
            // A missing name returns null, which looks the same as a field that stores null. Use
            // HasField to tell them apart.
            if (this.fields.ContainsKey(fieldName))
            {
                return this.fields[fieldName];
            }

            return null;
        }

        protected void SetFieldValue(string fieldName, object fieldValue)
        {
            // Unknown names are silently ignored: this method never creates a field and notifies
            // only after a stored value is replaced.
            if (this.fields.ContainsKey(fieldName))
            {
                this.fields[fieldName] = fieldValue;

                OnFieldValueChanged(fieldName);
            }
        }

        /// <summary>
        /// Creates the field or overwrites it, without calling OnFieldValueChanged.
        /// </summary>
        protected void AddField(string fieldName, object fieldValue)
        {
            if (this.fields.ContainsKey(fieldName))
            {
                this.fields[fieldName] = fieldValue;
            }
            else
            {
                this.fields.Add(fieldName, fieldValue);
            }
        }

        protected bool GetFieldValueAs<T>(string fieldName, ref T val)
        {
            // A failed cast is swallowed, so the method returns false and leaves val unchanged.
            try
            {
                if (fields.ContainsKey(fieldName))
                {
                    val = (T)this.fields[fieldName];
                    return true;
                }
            }
            catch
            { }

            return false;
        }

        protected virtual void OnFieldValueChanged(string fieldName)
        { }
    }
}
