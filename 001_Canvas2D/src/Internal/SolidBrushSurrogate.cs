/*
 * Saves a SolidBrush as its colour alone and creates a new SolidBrush of that colour on reading,
 * so nothing else about the brush is kept.
 */
using System.Drawing;
using System.Runtime.Serialization;

namespace Canvas2D.Internal
{
    /// <summary>
    /// Lets a formatter store a SolidBrush through its colour.
    /// </summary>
    internal sealed class SolidBrushSurrogate : ISerializationSurrogate
    {
        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Color", ((SolidBrush)obj).Color);
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            // Returns a new brush; the incoming obj argument is not used.
            return new SolidBrush((Color)info.GetValue("Color", typeof(Color)));
        }
    }
}
