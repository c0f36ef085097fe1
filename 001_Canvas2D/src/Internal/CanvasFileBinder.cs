using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;

namespace Canvas2D.Internal
{
    /// <summary>
    /// Lets Open read only the types that a canvas file holds: Canvas2D's own, primitives, enums,
    /// strings, the drawing values, bitmaps and streams listed here, the types that the surrogates
    /// rebuild, and the generic collections and arrays of these. Any other type is refused.
    /// </summary>
    internal sealed class CanvasFileBinder : SerializationBinder
    {
        private static readonly Type[] Allowed =
        {
            typeof(MemoryStream), typeof(Bitmap), typeof(Color), typeof(Point), typeof(PointF), typeof(Size),
            typeof(SizeF), typeof(Rectangle), typeof(RectangleF),
        };

        private readonly SurrogateSelector _selector;

        internal CanvasFileBinder(SurrogateSelector selector)
        {
            _selector = selector;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
                throw new SerializationException("A canvas file does not hold the type " + typeName + ".");
            return type;
        }

        private bool IsAllowed(Type type)
        {
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            if (type.IsGenericType)
                return type.Namespace == "System.Collections.Generic" && Array.TrueForAll(type.GetGenericArguments(), IsAllowed);
            return type.Assembly == typeof(CanvasFileBinder).Assembly || type.IsPrimitive || type.IsEnum
                || type == typeof(string) || Array.IndexOf(Allowed, type) >= 0
                || _selector.GetSurrogate(type, new StreamingContext(StreamingContextStates.All), out _) != null;
        }
    }
}
