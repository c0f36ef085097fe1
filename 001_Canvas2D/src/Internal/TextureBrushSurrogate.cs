/*
 * Saves a TextureBrush as its image, wrap mode and transform. On reading, it builds a brush from
 * the image and wrap mode and then sets the transform from the six stored elements.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;

namespace Canvas2D.Internal
{
    /// <summary>
    /// Lets a formatter store a TextureBrush through its image, wrap mode and transform.
    /// </summary>
    internal sealed class TextureBrushSurrogate : ISerializationSurrogate
    {
        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            TextureBrush brush = (TextureBrush)obj;
            info.AddValue("Image", brush.Image);
            info.AddValue("WrapMode", brush.WrapMode);
            // The transform is stored as its six-element array, not as a Matrix object.
            info.AddValue("Transform", brush.Transform.Elements);
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            float[] e = (float[])info.GetValue("Transform", typeof(float[]));
            TextureBrush brush = new TextureBrush((Image)info.GetValue("Image", typeof(Image)), (WrapMode)info.GetValue("WrapMode", typeof(WrapMode)));
            // The transform is set after construction because the constructor taking an image and
            // a wrap mode has no matrix parameter.
            brush.Transform = new Matrix(e[0], e[1], e[2], e[3], e[4], e[5]);
            return brush;
        }
    }
}
