using System;
using System.Reflection;

namespace Zenvitor.Infrastructure.Extension
{
    public static class RuntimeExt
    {
        /// <summary>
        /// The value of the property on obj (null for a static property), whatever its accessibility.
        /// </summary>
        public static object GetValue(PropertyInfo property, object obj, object[] index)
        {
            var getter = property.GetGetMethod(true);
            return getter == null ? null : getter.Invoke(getter.IsStatic ? null : obj, index);
        }

        /// <summary>
        /// The value of the static property of that name on type, public or not; null when there is none.
        /// </summary>
        public static object InvokeStaticGetProperty(string name, Type type, object[] index)
        {
            var property = type.GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return property == null ? null : GetValue(property, null, index);
        }
    }
}
