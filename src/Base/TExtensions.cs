/*
 * Also runs the given action, then returns its receiver unchanged.
 */
using System;

namespace ObdaLin.Base
{
    public static class TExtensions
    {
        public static T Also<T>(this T obj, Action onSuccess)
        {
            onSuccess();
            return obj;
        }
    }
}
