using Canvas2D.Object;

namespace FinalLI
{
    internal static class DC
    {
        /// <summary>
        /// Repaints obj on its canvas.
        /// </summary>
        internal static void Refresh(VObject obj) => obj.Invalidate();
    }
}
