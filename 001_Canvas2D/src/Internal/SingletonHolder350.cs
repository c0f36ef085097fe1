/*
 * Hands out the objects carried by a canvas event's arguments.
 */
using Canvas2D.Object;

namespace Canvas2D.Internal
{
    internal static class SingletonHolder350
    {
        internal static VObject[] GetObjects(CanvasEventArgs e) => e.Objects;
    }
}
