using System.Drawing.Drawing2D;

namespace Helper
{
    internal static class PoolPath
    {
        /// <summary>
        /// Returns a new, empty path that the caller owns.
        /// </summary>
        internal static GraphicsPath Extract() => new GraphicsPath();
    }
}
