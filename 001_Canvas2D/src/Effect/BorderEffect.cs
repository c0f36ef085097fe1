using System;
using System.Drawing;

namespace Canvas2D.Effect {
    /// <summary>
    /// Border effect: a black frame line size pixels wide along the inside of the image.
    /// </summary>
    [Serializable()]
    public sealed class BorderEffect : ImageEffect {

        public BorderEffect(Image image)
            : base(image) {
        }

        public static Bitmap Apply(Bitmap bmp, float size) {
            if (size < 0f)
                throw new ArgumentException(); // Invalid Argument.

            // A size of zero leaves the bitmap untouched. Otherwise bmp is drawn on in place and
            // the same instance is returned.
            if (size > 0f) {
                RectangleF rect = new RectangleF(0f, 0f, bmp.Width, bmp.Height);
                using (Graphics g = Graphics.FromImage(bmp))
                using (var region = new Region(rect)) {
                    rect.Inflate(-size, -size);
                    region.Exclude(rect);
                    g.FillRegion(Brushes.Black, region);
                }
            }
            return bmp;
        }

        protected override Image Apply(Bitmap bmp) {
            return Apply(bmp, _size);
        }
    }
}
