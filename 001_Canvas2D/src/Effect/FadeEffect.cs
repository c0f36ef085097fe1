using System;
using System.Drawing;

namespace Canvas2D.Effect {
    /// <summary>
    /// Fade effect: alpha falls off linearly to zero within size pixels of the chosen edges.
    /// </summary>
    [Serializable()]
    public sealed class FadeEffect : EdgeEffect {

        public FadeEffect(Image image)
            : base(image) {
        }

        public unsafe static Bitmap Apply(Bitmap bmp, Edge edges, float size) {
            if (size < 0f)
                throw new ArgumentException(); // Invalid Argument.

            // A size of zero leaves the bitmap untouched. Otherwise a faded copy is returned.
            if (size > 0f) {
                bmp = new Bitmap(bmp);
                using (RawBitmap rawBmp = RawBitmap.FromImage(bmp)) {
                    byte* ptr = rawBmp.Pixels;
                    for (int i = 0; i < rawBmp.Height; i++) {
                        for (int j = 0; j < rawBmp.Width; j++) {
                            // Distance to the nearest chosen edge; a pixel on the edge counts
                            // as half a pixel in.
                            float dist = size;
                            if (edges.HasFlag(Edge.Top))
                                dist = Math.Min(dist, i + 0.5f);
                            if (edges.HasFlag(Edge.Right))
                                dist = Math.Min(dist, rawBmp.Width - j - 0.5f);
                            if (edges.HasFlag(Edge.Bottom))
                                dist = Math.Min(dist, rawBmp.Height - i - 0.5f);
                            if (edges.HasFlag(Edge.Left))
                                dist = Math.Min(dist, j + 0.5f);
                            // Only alpha, the fourth byte, changes.
                            ptr[3] = (byte)(ptr[3] * dist / size);
                            ptr += 4;
                        }
                        ptr += rawBmp.Stride;
                    }
                }
            }
            return bmp;
        }

        protected override Image Apply(Bitmap bmp) {
            return Apply(bmp, _edges, _size);
        }
    }
}
