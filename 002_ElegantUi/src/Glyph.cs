using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Elegant.Ui
{
    /// <summary>
    /// A frame in one colour around the area it is drawn in, with its text inside.
    /// </summary>
    public class Glyph
    {
        public static readonly Glyph Empty = new Glyph(Color.Empty, String.Empty);

        public Glyph(Color color, string text)
        {
            Color = color;
            Text = text;
        }

        public Color Color { get; }

        public string Text { get; }

        public virtual void Draw(Graphics g, Rectangle rect)
        {
            if (Color.IsEmpty) return;
            using (Pen pen = new Pen(Color))
                g.DrawRectangle(pen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
            TextRenderer.DrawText(g, Text, System.Windows.Forms.Control.DefaultFont, rect, Color);
        }
    }

    /// <summary>
    /// A bitmap stretched over the area it is drawn in; the padding's edges of the bitmap keep
    /// their size and only its middle is stretched.
    /// </summary>
    public class TextureGlyph : Glyph
    {
        private readonly Bitmap _bitmap;
        private readonly Padding _padding;

        public TextureGlyph(Bitmap bmp, Padding padding) : base(Color.Empty, String.Empty)
        {
            _bitmap = bmp;
            _padding = padding;
        }

        public override void Draw(Graphics g, Rectangle rect)
        {
            int[] sx = { 0, _padding.Left, _bitmap.Width - _padding.Right, _bitmap.Width };
            int[] sy = { 0, _padding.Top, _bitmap.Height - _padding.Bottom, _bitmap.Height };
            int[] dx = { rect.Left, rect.Left + _padding.Left, rect.Right - _padding.Right, rect.Right };
            int[] dy = { rect.Top, rect.Top + _padding.Top, rect.Bottom - _padding.Bottom, rect.Bottom };
            // TileFlipXY keeps the stretched middle from blending in pixels of the edges.
            using (ImageAttributes attributes = new ImageAttributes())
            {
                attributes.SetWrapMode(WrapMode.TileFlipXY);
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                    {
                        Rectangle dst = Rectangle.FromLTRB(dx[i], dy[j], dx[i + 1], dy[j + 1]);
                        if (dst.Width > 0 && dst.Height > 0)
                            g.DrawImage(_bitmap, dst, sx[i], sy[j], sx[i + 1] - sx[i], sy[j + 1] - sy[j], GraphicsUnit.Pixel, attributes);
                    }
            }
        }
    }
}
