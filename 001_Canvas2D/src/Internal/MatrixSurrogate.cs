/*
 * Saves a Matrix as its six-element array and builds a new Matrix from that array on reading.
 */
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;

namespace Canvas2D.Internal
{
    /// <summary>
    /// Lets a formatter store a Matrix through its six elements.
    /// </summary>
    internal sealed class MatrixSurrogate : ISerializationSurrogate
    {
        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Elements", ((Matrix)obj).Elements);
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            float[] e = (float[])info.GetValue("Elements", typeof(float[]));
            // The array order, m11, m12, m21, m22, dx, dy, is also the order of the constructor's
            // parameters.
            return new Matrix(e[0], e[1], e[2], e[3], e[4], e[5]);
        }
    }
}
