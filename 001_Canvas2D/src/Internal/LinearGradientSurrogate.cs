/*
 * Saves a LinearGradientBrush as its rectangle, its start and end colours, the six elements of its
 * transform and its wrap mode, and rebuilds a brush from them when read. The rebuilt brush is made
 * at angle 0 and then given the stored transform, so any angle comes back through the matrix.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;

namespace Canvas2D.Internal
{
    /// <summary>
    /// Lets a formatter store a LinearGradientBrush through its rectangle, its two colours, its
    /// transform (which holds the gradient's angle) and its wrap mode.
    /// </summary>
    internal sealed class LinearGradientSurrogate : ISerializationSurrogate
    {
        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            LinearGradientBrush brush = (LinearGradientBrush)obj;
            info.AddValue("Rectangle", brush.Rectangle);
            info.AddValue("LinearColors", brush.LinearColors);
            // Elements lists the six matrix values in the order that the Matrix constructor in
            // SetObjectData takes them back.
            info.AddValue("Transform", brush.Transform.Elements);
            info.AddValue("WrapMode", brush.WrapMode);
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            Color[] colors = (Color[])info.GetValue("LinearColors", typeof(Color[]));
            float[] e = (float[])info.GetValue("Transform", typeof(float[]));
            // LinearColors holds the two end colours, so indexes 0 and 1 are the start and the
            // end.
            LinearGradientBrush brush = new LinearGradientBrush((RectangleF)info.GetValue("Rectangle", typeof(RectangleF)), colors[0], colors[1], 0f);
            brush.Transform = new Matrix(e[0], e[1], e[2], e[3], e[4], e[5]);
            brush.WrapMode = (WrapMode)info.GetValue("WrapMode", typeof(WrapMode));
            return brush;
        }
    }
}
