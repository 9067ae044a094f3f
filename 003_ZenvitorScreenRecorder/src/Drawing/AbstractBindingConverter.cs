/*
 * Base for two-way converters between types T1 and T2. The public Convert(object) checks the
 * runtime type of its argument and calls the matching typed overload. It returns null for null,
 * and throws for any other type.
 */
using System;
using Zenvitor.ScreenCaptureImage;

namespace Zenvitor.ScreenRecorder.Drawing
{
    public abstract class AbstractBindingConverter<T1, T2> : IBindingConverter
    {
        protected abstract T2 Convert(T1 o);

        protected abstract T1 Convert(T2 o);

        public object Convert(object o)
        {
            if (o == null)
            {
                return null;
            }

            // T1 is tested first, so a value that is both T1 and T2 is converted to T2.
            if (o is T1)
            {
                return Convert((T1)o);
            }

            if (o is T2)
            {
                return Convert((T2)o);
            }

            throw new ArgumentException("Cannot handle argument of type " + o.GetType());
        }
    }
}
