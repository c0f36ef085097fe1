using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Canvas2D.Effect {
    /// <summary>
    /// Torn edge effect: the chosen edges are torn off along an irregular line up to size deep.
    /// </summary>
    [Serializable()]
    public sealed class TornEffect : EdgeEffect {

        public TornEffect(Image image)
            : base(image) {
        }

        public static Bitmap Apply(Bitmap bmp, Edge edges, float size) {
            if (size < 0f)
                throw new ArgumentException(); // Invalid Argument.

            // A size of zero leaves the bitmap untouched. Otherwise a copy with alpha is returned,
            // in which the torn-off parts are transparent.
            if (size > 0f) {
                bmp = new Bitmap(bmp);
                // A fixed seed tears the same line on every render.
                var rnd = new Random(0);
                using (Graphics g = Graphics.FromImage(bmp))
                using (var region = new Region(Rectangle.Empty)) {
                    foreach (Edge edge in new[] { Edge.Top, Edge.Right, Edge.Bottom, Edge.Left }) {
                        if (edges.HasFlag(edge)) {
                            using (GraphicsPath path = GetPath(rnd, bmp.Size, edge, size)) {
                                region.Union(path);
                            }
                        }
                    }
                    // Clear paints only within the clip, so only the torn-off parts turn clear.
                    g.Clip = region;
                    g.Clear(Color.Transparent);
                }
            }
            return bmp;
        }

        // The area between the edge and a jagged line whose points lie every size/2 along the
        // edge, each a random 0..size deep.
        private static GraphicsPath GetPath(Random rnd, Size bmpSize, Edge edge, float size) {
            bool vertical = edge == Edge.Left || edge == Edge.Right;
            bool far = edge == Edge.Right || edge == Edge.Bottom;
            float length = vertical ? bmpSize.Height : bmpSize.Width;
            float across = far ? (vertical ? bmpSize.Width : bmpSize.Height) : 0f;
            float step = Math.Max(1f, size / 2);
            var points = new List<PointF>();
            for (float along = 0f; ; along = Math.Min(along + step, length)) {
                float depth = (float)rnd.NextDouble() * size;
                float pos = far ? across - depth : depth;
                points.Add(vertical ? new PointF(pos, along) : new PointF(along, pos));
                if (along >= length)
                    break;
            }
            points.Add(vertical ? new PointF(across, length) : new PointF(length, across));
            points.Add(vertical ? new PointF(across, 0f) : new PointF(0f, across));
            var path = new GraphicsPath();
            path.AddPolygon(points.ToArray());
            return path;
        }

        protected override Image Apply(Bitmap bmp) {
            return Apply(bmp, _edges, _size);
        }
    }
}
