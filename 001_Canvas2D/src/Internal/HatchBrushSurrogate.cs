/*
 * Stores a HatchBrush as its HatchStyle and its two colours under three fixed keys, and builds a
 * new brush from them when read; GetObjectData and SetObjectData must use the same key names.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;

namespace Canvas2D.Internal
{
    /// <summary>
    /// Lets a formatter store a HatchBrush through its style and two colours.
    /// </summary>
    internal sealed class HatchBrushSurrogate : ISerializationSurrogate
    {
        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            HatchBrush brush = (HatchBrush)obj;
            info.AddValue("HatchStyle", brush.HatchStyle);
            info.AddValue("ForegroundColor", brush.ForegroundColor);
            info.AddValue("BackgroundColor", brush.BackgroundColor);
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            // The obj passed in is not filled; a new brush is built and returned, and the
            // formatter uses it as the read object.
            return new HatchBrush((HatchStyle)info.GetValue("HatchStyle", typeof(HatchStyle)),
                (Color)info.GetValue("ForegroundColor", typeof(Color)), (Color)info.GetValue("BackgroundColor", typeof(Color)));
        }
    }
}
