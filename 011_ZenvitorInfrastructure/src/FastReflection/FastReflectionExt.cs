/*
 * Extension methods that read and write a property or field through the plain reflection calls;
 * the property forms pass a null index array, so they suit only properties without index
 * parameters.
 */
using System.Reflection;

namespace Zenvitor.Infrastructure.FastReflection
{
    /// <summary>
    /// Reading and writing properties and fields found by reflection, public or not.
    /// </summary>
    public static class FastReflectionExt
    {
        public static object FastGetValue(this PropertyInfo property, object instance)
        {
            return property.GetValue(instance, null);
        }

        public static void FastSetValue(this PropertyInfo property, object instance, object value)
        {
            property.SetValue(instance, value, null);
        }

        /// <summary>
        /// For a static field the instance argument is ignored by FieldInfo, so null may be passed.
        /// </summary>
        public static object FastGetValue(this FieldInfo field, object instance)
        {
            return field.GetValue(instance);
        }

        public static void FastSetValue(this FieldInfo field, object instance, object value)
        {
            field.SetValue(instance, value);
        }
    }
}
