using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Zenvitor.Infrastructure.Extension
{
    public static class ExpressionExt
    {
        /// <summary>
        /// The property that the lambda reads, e.g. PropertyInfo of Keys for hotkeys => hotkeys.RecordingStart.
        /// </summary>
        public static PropertyInfo ExtractProperty<TDelegate>(Expression<TDelegate> expression)
        {
            // Fields are rejected here, although ExtractPropertyName accepts them.
            var property = ExtractMember(expression) as PropertyInfo;
            if (property == null)
            {
                throw new ArgumentException("The expression does not read a property.", "expression");
            }
            return property;
        }

        /// <summary>
        /// The name of the property or field that the lambda reads, e.g. "Value" for () => Value.
        /// </summary>
        public static string ExtractPropertyName<T>(this Expression<Func<T>> expression)
        {
            // For a nested access such as () => a.B.C this gives only "C".
            return ExtractMember(expression).Name;
        }

        public static string ExtractPropertyName<TType, TProperty>(this Expression<Func<TType, TProperty>> expression)
        {
            return ExtractMember(expression).Name;
        }

        private static MemberInfo ExtractMember(LambdaExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }
            var body = expression.Body;
            // A value-type member read through a lambda returning object is wrapped in Convert.
            // Unwrapping it lets x => (object)x.Count still give Count.
            while (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked)
            {
                body = ((UnaryExpression)body).Operand;
            }
            var member = body as MemberExpression;
            // Method calls, constants and parameters themselves are not member reads and throw.
            if (member == null)
            {
                throw new ArgumentException("The expression does not read a member.", "expression");
            }
            return member.Member;
        }
    }
}
