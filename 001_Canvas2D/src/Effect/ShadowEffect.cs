using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Canvas2D.Effect {
    /// <summary>
    /// Shadow effect for an image.
    /// </summary>
    [Serializable()]
    public sealed class ShadowEffect : ImageEffect {
        #region Fields
        /// <summary>
        /// Angle
        /// </summary>
        protected float _angle; //[0–360]
        /// <summary>
        /// Blur
        /// </summary>
        protected float _blur;
        /// <summary>
        /// Color of a shadow
        /// </summary>
        protected Color _color;
        /// <summary>
        /// Distance from an image
        /// </summary>
        protected float _distance;

        #endregion
        /// <summary>
        /// Initializes a new instance of the ShadowEffect class.
        /// </summary>
        public ShadowEffect(Image image)
            : base(image) {
        }

        #region Properties
        /// <summary>
        /// Angle of a shadow
        /// </summary>
        public float Angle {
            get {
                return _angle;
            }
            set {
                // C# % keeps the dividend's sign, so negatives are shifted up. -90 becomes 270 and
                // 450 becomes 90, keeping the angle in [0, 360).
                value %= 360;
                _angle = value < 0 ? value + 360 : value;
            }
        }
        /// <summary>
        /// Strength of blur effect
        /// </summary>
        public float Blur {
            get {
                return _blur;
            }
            set {
                if (value < 0) {
                    throw new ArgumentOutOfRangeException();
                }
                _blur = value;
            }
        }
        /// <summary>
        /// Color of shadow
        /// </summary>
        public Color Color {
            get {
                return _color;
            }
            set {
                _color = value;
            }
        }
        /// <summary>
        /// Distance from an image
        /// </summary>
        public float Distance {
            get {
                return _distance;
            }
            set {
                if (value < 0) {
                    throw new ArgumentOutOfRangeException();
                }
                _distance = value;
            }
        }
        /// <summary>
        /// Opacity 
        /// </summary>
        public float Opacity {
            get {
                // Opacity is alpha as a percentage. A = 128 gives about 50.2.
                return ((float)_color.A / 255) * 100;
            }
            set {
                if (value < 0 || value > 100) {
                    throw new ArgumentOutOfRangeException();
                }
                // Convert.ToInt32 rounds half to even: 50 gives 127.5, which becomes 128. FromArgb
                // keeps the existing RGB.
                int alpha = Convert.ToInt32((value / 100) * 255);
                _color = Color.FromArgb(alpha, _color);
            }
        }

        #endregion
        /// <summary>
        /// Adjust properties
        /// </summary>
        public override void AdjustProperties(float scale) {
            // Blur and distance are in pixels, so they scale with the image. Angle, colour and
            // opacity do not.
            this._blur *= scale;
            this._distance *= scale;
        }
        /// <summary>
        /// Apply shadow.
        /// </summary>
        /// <param name="bmp">A Bitmap object to which add shadow</param>
        /// <param name="color">Shadow color</param>
        /// <param name="blur">Blur</param>
        /// <param name="angle">Angle</param>
        /// <param name="distance">Distance from an image</param>
        /// <param name="size">Size</param>
        /// <returns>An image with shadow</returns>
        public unsafe static Bitmap Apply(Bitmap bmp, Color color, int blur, float angle, float distance, float size) {
            if (size < 0) {
                throw new ArgumentOutOfRangeException();
            }
            //influence rectangle
            Rectangle infRect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            // The silhouette is scaled by size around the image centre. For a 100x80 image with
            // size 0.9 it is 90x72, offset by (5,4).
            Size sizeInfluence = new Size(Convert.ToInt32(infRect.Width * size),
                                            Convert.ToInt32(infRect.Height * size));
            infRect.X += (infRect.Width - sizeInfluence.Width) / 2;
            infRect.Y += (infRect.Height - sizeInfluence.Height) / 2;
            infRect.Size = sizeInfluence;

            double Rad = (Math.PI / 180) * angle;
            // Angle 0 points right and 90 points down in screen coordinates. With distance 10 at
            // 90 degrees, X moves 0 and Y moves 10.
            infRect.X += Convert.ToInt32(distance * Math.Cos(Rad));
            infRect.Y += Convert.ToInt32(distance * Math.Sin(Rad));
            //drawing area of shadow image
            Rectangle imageRect = new Rectangle(infRect.Location, infRect.Size);
            // Each side grows by blur to leave room for the blur spread.
            imageRect.Inflate(blur, blur);
            //drawing area of an shadowed image
            Rectangle orgRect = new Rectangle(new Point(0, 0), bmp.Size);

            // A shadow reaching left of or above the origin shifts the original instead of being
            // clipped. The silhouette then starts blur pixels in from the new edge.
            if (imageRect.X < 0) {
                orgRect.X -= imageRect.X;
                imageRect.X = 0;
                infRect.X = blur;
            }
            if (imageRect.Y < 0) {
                orgRect.Y -= imageRect.Y;
                imageRect.Y = 0;
                infRect.Y = blur;
            }

            // Stored for the instance Apply, which reports where the original ended up inside the
            // larger result.
            _lastOrgImagePos = orgRect.Location;

            // On each axis either orgRect or imageRect starts at 0, so the union's size is exactly
            // the bitmap size needed.
            Rectangle destRect = Rectangle.Union(orgRect, imageRect);
            Bitmap withShadow = new Bitmap(destRect.Width, destRect.Height, PixelFormat.Format32bppPArgb);

            using (Graphics g = Graphics.FromImage(withShadow)) {
                // Only the alpha of this scaled copy matters. The loop below replaces its colours.
                g.DrawImage(bmp, infRect);
            }

            using (RawBitmap rawBmp = RawBitmap.FromImage(withShadow)) {
                byte* ptr = rawBmp.Pixels;

                for (int i = 0; i < rawBmp.Height; i++) {
                    for (int j = 0; j < rawBmp.Width; j++) {
                        // Every pixel with any coverage becomes the flat shadow colour at the
                        // colour's alpha. The bytes are stored B, G, R, A.
                        if (ptr[3] != 0) {
                            ptr[0] = color.B;
                            ptr[1] = color.G;
                            ptr[2] = color.R;
                            ptr[3] = color.A;
                        }
                        ptr += 4;
                    }
                    ptr += rawBmp.Stride;
                }
            }

            // The blur pass gets twice the blur value.
            withShadow = Canvas.GaussianBlur(withShadow, 2 * blur, destRect);

            using (Graphics g = Graphics.FromImage(withShadow)) {
                // The original is drawn last, unscaled, so it sits on top of its shadow.
                g.DrawImage(bmp, orgRect.Location);
            }

            return withShadow;
        }
        /// <summary>
        /// Apply shadow effect to an image.
        /// </summary>
        /// <returns>An image</returns>
        protected override Image Apply(Bitmap bmp) {
            // _blur is rounded to a whole pixel count for the static Apply.
            Image result = Apply(bmp, _color, Convert.ToInt32(_blur), _angle, _distance, _size);
            // Copied straight after the call, because every call to the static Apply overwrites
            // _lastOrgImagePos.
            _orgImagePos = _lastOrgImagePos;
            return result;
        }
    }
}
