using System;

namespace Zenvitor.Infrastructure.SystemEx
{
    /// <summary>
    /// One shared instance of T, created on first use (also through a non-public constructor).
    /// Release disposes it when it is disposable; the next use creates a new one.
    /// </summary>
    public static class Singleton<T> where T : class
    {
        private static readonly object SyncRoot = new object();

        private static T _instance;

        public static T Instance
        {
            get
            {
                lock (SyncRoot)
                {
                    return _instance ?? (_instance = (T)Activator.CreateInstance(typeof(T), true));
                }
            }
        }

        public static void Release()
        {
            T instance;
            lock (SyncRoot)
            {
                instance = _instance;
                _instance = null;
            }
            var disposable = instance as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
