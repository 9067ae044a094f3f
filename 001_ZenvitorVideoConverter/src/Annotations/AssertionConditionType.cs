namespace Zenvitor.VideoConverter.Annotations
{
    /// <summary>
    /// Specifies an assertion type.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Condition is "true".
        /// </summary>
        IS_TRUE = 0,
        /// <summary>
        /// Condition is "false".
        /// </summary>
        IS_FALSE = 1,
        /// <summary>
        /// Condition is "null".
        /// </summary>
        IS_NULL = 2,
        /// <summary>
        /// Condition is "not null".
        /// </summary>
        IS_NOT_NULL = 3
    }
}
