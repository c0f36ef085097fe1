// The polygon's curve cursor (FCursors), and a stand-in for its art: Resources.curve1 is a blank
// placeholder for the curve mark, which these sources do not hold.
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace DrawTool
{
    internal static class FCursors
    {
        /// <summary>
        /// Draws mark over cursor and makes a cursor of the result. A cursor made from an icon
        /// has its hot spot at the centre, so cursor is drawn with its own hot spot there. The icon
        /// goes through a stream, as Mono makes no X cursor of an icon handle.
        /// </summary>
        internal static Cursor GetCurveCursor(Cursor cursor, Bitmap mark)
        {
            using (Bitmap bmp = new Bitmap(32, 32))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    cursor.Draw(g, new Rectangle(16 - cursor.HotSpot.X, 16 - cursor.HotSpot.Y, cursor.Size.Width, cursor.Size.Height));
                    g.DrawImage(mark, 0, 0, bmp.Width, bmp.Height);
                }
                using (Icon icon = Icon.FromHandle(bmp.GetHicon()))
                using (MemoryStream stream = new MemoryStream())
                {
                    icon.Save(stream);
                    stream.Position = 0;
                    return new Cursor(stream);
                }
            }
        }
    }

    /// <summary>
    /// Stands in for the drawing tool's image resources, whose art these sources do not hold.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The curve mark of the polygon cursor: a blank 32 by 32 placeholder.
        /// </summary>
        internal static Bitmap curve1 { get; } = new Bitmap(32, 32);
    }
}
