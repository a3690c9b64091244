// Plain stand-in of the SA.Common.Pattern library for this project: the singleton accessor that src
// calls (Singleton<T>.Instance). It hands out one instance per type and does nothing else.
using System;

namespace SA.Common.Pattern
{
    public static class Singleton<T> where T : class, new()
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => new T());

        public static T Instance => instance.Value;
    }
}
