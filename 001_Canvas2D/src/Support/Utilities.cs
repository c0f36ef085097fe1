using System.Drawing;
using System.Windows.Forms;

namespace Canvas2D
{
    /// <summary>
    /// General helpers. The VObject helpers are in Object/Utilities.Object.cs.
    /// </summary>
    internal static partial class Utilities
    {
        /// <summary>
        /// The cursor for the top-left and bottom-right handles.
        /// </summary>
        internal static Cursor CursorHVSize() => Cursors.SizeNWSE;

        /// <summary>
        /// The cursor for the top-right and bottom-left handles.
        /// </summary>
        internal static Cursor CursorHVRSize() => Cursors.SizeNESW;

        internal static PointF LocSumSizeF(PointF loc, SizeF size) => loc + size;

        internal static Region GetRegion(Rectangle rect) => new Region(rect);

        /// <summary>
        /// The cursor of the canvas control, which a polygon's curve cursor is built on.
        /// </summary>
        internal static Cursor GetIcon(Canvas canvas) => canvas.Cursor;

        internal static void DisposeImage(Image img) => img?.Dispose();

        /// <summary>
        /// Points every effect at the canvas's current image, as effects restored from a snapshot
        /// still refer to the image they were saved with.
        /// </summary>
        internal static void Invalidate(ImageEffects effects) => effects.UpdateTargetImage();
    }
}
