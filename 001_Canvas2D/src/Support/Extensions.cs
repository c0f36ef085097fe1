using System.Collections.Generic;
using System.Drawing;

namespace Canvas2D
{
    internal static class ImageExtensions
    {
        /// <summary>
        /// The horizontal and vertical resolution in dots per inch.
        /// </summary>
        internal static SizeF GetDpi(this Image img) => new SizeF(img.HorizontalResolution, img.VerticalResolution);

        /// <summary>
        /// Only a Bitmap's resolution can be set; other images keep theirs, and so does a Bitmap
        /// given no resolution (0, as a new canvas has and as libgdiplus reports for new bitmaps).
        /// </summary>
        internal static void SetDpi(this Image img, SizeF dpi)
        {
            if (dpi.Width > 0 && dpi.Height > 0) (img as Bitmap)?.SetResolution(dpi.Width, dpi.Height);
        }
    }
}

namespace Canvas2D.Object.Effect
{
    internal static class RectangleExtensions
    {
        internal static Rectangle ToRectangle(this RectangleF rect) => Rectangle.Round(rect);
    }
}

namespace Helper
{
    internal static class Extensions
    {
        internal static Rectangle GetRect(this Bitmap bmp) => new Rectangle(Point.Empty, bmp.Size);

        /// <summary>
        /// False for an index past the end.
        /// </summary>
        internal static bool GetValueOrDefault(this List<bool> list, int index) => index >= 0 && index < list.Count && list[index];

        internal static void SetValue(this List<bool> list, int index, bool value) => list[index] = value;

        /// <summary>
        /// Adds one entry, for one new polygon vertex.
        /// </summary>
        internal static void Fill(this List<bool> list, bool value) => list.Add(value);
    }
}
