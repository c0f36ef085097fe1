using System;

namespace Canvas2D
{
    internal static class General
    {
        /// <summary>
        /// Disposes obj, if any, and clears the reference.
        /// </summary>
        internal static void Dispose<T>(ref T obj) where T : class, IDisposable
        {
            obj?.Dispose();
            obj = null;
        }
    }
}
