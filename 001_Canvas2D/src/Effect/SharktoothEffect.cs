using System;
using System.Drawing.Drawing2D;
using System.Drawing;
using Helper;

namespace Canvas2D.Effect {
	[System.Serializable]
	public sealed class SharktoothEffect : EdgeEffect {

		public SharktoothEffect(Image image)
			: base(image) {
		}

		public static Bitmap Apply(Bitmap bmp, Edge edges, float size) {
			if (size < 0f)
				throw new ArgumentException(); // Invalid Argument.

			// A size of zero leaves the bitmap untouched. Otherwise bmp is drawn on in place and
			// the same instance is returned.
			if (size > 0f) {
				var bmpRect = bmp.GetRect();
				Graphics g = Graphics.FromImage(bmp);
				try {
					var region = Utilities.GetRegion(Rectangle.Empty);
					// Tooth counts are rounded and the step is stretched so whole teeth span each
					// side. Width 100 with size 12 gives 100/24 ≈ 4.17, so 4 teeth and a half-step
					// of 100/4/2 = 12.5. A side shorter than a tooth still gets one.
					int nTriangleX = Math.Max(1, (int)Math.Round(bmpRect.Width / (2f * size)));
					int nTriangleY = Math.Max(1, (int)Math.Round(bmpRect.Height / (2f * size)));
					float incSizeX = (float)bmpRect.Width / nTriangleX / 2;
					float incSizeY = (float)bmpRect.Height / nTriangleY / 2;

					// ^^^^^ ...... startPos == { 0, bmpRect.Top }, incSize == { incSizeX, -size }, fctSize = { 1,  1}
					//  \ /  ...... startPos == { 0, bmpRect.Top }, incSize == { incSizeX, -size }, fctSize = { 1, -1}
					if (edges.HasFlag(Edge.Top)) {
						region.Union(GetPath(nTriangleX, new Point(0, bmpRect.Top), new SizeF(incSizeX, -size), new Size(1, -1)));
					}

					//  /--- ...... startPos == { bmpRect.Right, 0 }, incSize == { size, incSizeY }, fctSize = {  1, -1}
					// /<    ...... startPos == { bmpRect.Right, 0 }, incSize == { size, incSizeY }, fctSize = { -1, -1}
					if (edges.HasFlag(Edge.Right)) {
						region.Union(GetPath(nTriangleY, new Point(bmpRect.Right, 0), new SizeF(size, incSizeY), new Size(-1, 1)));
					}

					// / \   ...... startPos == { 0, bmpRect.Bottom }, incSize == {  incSizeX,  size }, fctSize = {  1, -1}
					//  vvv  ...... startPos == { 0, bmpRect.Bottom }, incSize == {  incSizeX,  size }, fctSize = {  1,  1}
					if (edges.HasFlag(Edge.Bottom)) {
						region.Union(GetPath(nTriangleX, new Point(0, bmpRect.Bottom), new SizeF(incSizeX, size), new Size(1, -1)));
					}

					// ---\  ...... startPos == { bmpRect.Left, 0 }, incSize == { -size, incSizeY }, fctSize = {  1,  1}
					//   >\  ...... startPos == { bmpRect.Left, 0 }, incSize == { -size, incSizeY }, fctSize = { -1,  1}
					if (edges.HasFlag(Edge.Left)) {
						region.Union(GetPath(nTriangleY, new Point(bmpRect.Left, 0), new SizeF(-size, incSizeY), new Size(-1, 1)));
					}

					// Clear paints only within the clip, so only the tooth shapes turn white.
					g.Clip = region;
					g.Clear(Color.White);
				}
				finally {
					if (g != null) {
						g.Dispose();
					}
				}
			}
			return bmp;
		}

		// PointF[] { startPos, startPos + incSize[0], ..., startPos + incSize[n] }
		protected static GraphicsPath GetPath(int nTriangle, PointF startPos, SizeF incSize, Size fctSize) {
			// Holds the start point, 2n+1 zigzag points and one final point on the edge line, so 4
			// teeth give 11 points and the path closes along the edge.
			var points = new PointF[3 + 2 * nTriangle];
			int ixp = 0;
			points[ixp++] = startPos;
			PointF wPt = startPos;
			// A factor of -1 first steps back one increment on that axis, then flips that axis
			// after every point. For the top edge with size 5, the zigzag starts at Top + 5 and
			// alternates between Top and Top + 5.
			if (fctSize.Width == -1)
				wPt.X -= incSize.Width;
			if (fctSize.Height == -1)
				wPt.Y -= incSize.Height;
			while (ixp < points.Length - 1) {
				points[ixp++] = wPt;
				wPt = wPt + incSize;
				incSize = new SizeF(incSize.Width * fctSize.Width, incSize.Height * fctSize.Height);
			}
			points[ixp++] = wPt;
			var path = PoolPath.Extract();
			path.AddPolygon(points);
			return path;
		}
		protected override Image Apply(Bitmap bmp) {
			return Apply(bmp, _edges, _size);
		}
	}

}
