/*
 * Serialization surrogate for PathGradientBrush that writes nothing when saving. On loading it
 * ignores the stored data and returns a new brush over a 1x1 rectangle path, so the saved brush's
 * own settings are not restored.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;

namespace Canvas2D.Internal
{
    /// <summary>
    /// PathGradientBrush を逆シリアル化時に代替生成する
    /// </summary>
    internal sealed class PathGradientSurrogate : ISerializationSurrogate
    {
        public PathGradientSurrogate()
        {
        }

        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            GraphicsPath gpath = new GraphicsPath();
            gpath.AddRectangle(new Rectangle(0, 0, 1, 1));
            PathGradientBrush brush = new PathGradientBrush(gpath);
            return brush;
        }
    }
}
