using System.Drawing.Drawing2D;

namespace Canvas2D {
    public static partial class GdiNative {
        private partial struct Transform {
            /// <summary>
            /// Copies the six elements of m, which are already in SetWorldTransform's order.
            /// </summary>
            public static Transform CreateByMatrix(Matrix m) {
                float[] e = m.Elements;
                return new Transform(e[0], e[1], e[2], e[3], e[4], e[5]);
            }
        }
    }
}
