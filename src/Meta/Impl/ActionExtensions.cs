/*
 * Wraps Action delegates of zero to two parameters as Func delegates that run the action and
 * return null, for code that expects a result.
 */
using System;

namespace Meta.Impl
{
    static class ActionExtensions
    {
        public static Func<object> ToFunc(this Action a)
        {
            return () => {a(); return null;};
        }

        public static Func<P1, object> ToFunc<P1>(this Action<P1> a)
        {
            return p1 => {a(p1); return null;};
        }

        public static Func<P1, P2, object> ToFunc<P1, P2>(this Action<P1, P2> a)
        {
            return (p1, p2) => {a(p1, p2); return null;};
        }
    }
}
