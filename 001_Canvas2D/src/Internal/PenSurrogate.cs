/*
 * Writes a Pen's colour, width, dash style, line join, caps and alignment. On reading, it builds a
 * new Pen from colour and width and then sets the other five values on it. Any pen setting not
 * written here comes back as a newly constructed Pen has it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;

namespace Canvas2D.Internal
{
    /// <summary>
    /// Lets a formatter store a Pen through the settings that rebuild it.
    /// </summary>
    internal sealed class PenSurrogate : ISerializationSurrogate
    {
        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            Pen pen = (Pen)obj;
            info.AddValue("Color", pen.Color);
            info.AddValue("Width", pen.Width);
            info.AddValue("DashStyle", pen.DashStyle);
            info.AddValue("LineJoin", pen.LineJoin);
            info.AddValue("StartCap", pen.StartCap);
            info.AddValue("EndCap", pen.EndCap);
            info.AddValue("Alignment", pen.Alignment);
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            // Colour and width go through the constructor, and the remaining values are set
            // afterwards on the new instance.
            Pen pen = new Pen((Color)info.GetValue("Color", typeof(Color)), info.GetSingle("Width"));
            pen.DashStyle = (DashStyle)info.GetValue("DashStyle", typeof(DashStyle));
            pen.LineJoin = (LineJoin)info.GetValue("LineJoin", typeof(LineJoin));
            pen.StartCap = (LineCap)info.GetValue("StartCap", typeof(LineCap));
            pen.EndCap = (LineCap)info.GetValue("EndCap", typeof(LineCap));
            pen.Alignment = (PenAlignment)info.GetValue("Alignment", typeof(PenAlignment));
            return pen;
        }
    }
}
