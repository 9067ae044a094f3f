using System;

namespace Zenvitor.Infrastructure.Extension
{
    public static class Recursion
    {
        /// <summary>
        /// Makes a recursive action from a function that is given the action itself, e.g.
        /// self => (c, x) => { ...; self(child, x); }.
        /// </summary>
        public static Action<T1, T2> CreateRecursionAction<T1, T2>(Func<Action<T1, T2>, Action<T1, T2>> function)
        {
            Action<T1, T2> action = null;
            action = (arg1, arg2) => function(action)(arg1, arg2);
            return action;
        }
    }
}
