/*
 * Draws lines, ellipses, rectangles, Bezier curves and quarter-circle arcs through gdi32 so that a
 * raster operation mode (ROP2), such as XOR, can be used on a GDI+ Graphics. BeginDraw takes the
 * Graphics' device context, sets the ROP2 mode, copies the Graphics transform in as a GDI world
 * transform, and selects a converted pen with a null brush. EndDraw undoes each of these steps and
 * releases the context. All calls share static handles, so MoveTo, LineTo, BezierTo and
 * QuarterCircleTo work only between one BeginDraw and its EndDraw, and brackets must not overlap.
 * DrawLine, DrawEllipse and DrawRect each wrap a whole bracket around one shape.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;

namespace Canvas2D {
    public static partial class GdiNative {
        /// <summary>
        /// Values passed to SetROP2, each combining pen and destination pixels. With R2_XORPEN or
        /// R2_NOT, drawing the same shape twice restores the original pixels. R2_LAST is an alias
        /// of R2_WHITE.
        /// </summary>
        public enum DrawingMode : int {
            R2_BLACK = 1,
            R2_NOTMERGEPEN = 2,
            R2_MASKNOTPEN = 3,
            R2_NOTCOPYPEN = 4,
            R2_MASKPENNOT = 5,
            R2_NOT = 6,
            R2_XORPEN = 7,
            R2_NOTMASKPEN = 8,
            R2_MASKPEN = 9,
            R2_NOTXORPEN = 10,
            R2_NOP = 11,
            R2_MERGENOTPEN = 12,
            R2_COPYPEN = 13,
            R2_MERGEPENNOT = 14,
            R2_MERGEPEN = 15,
            R2_WHITE = 16,
            R2_LAST = 16
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT {
            public int X;
            public int Y;
            public POINT(int x, int y) { X = x; Y = y; }
            public static implicit operator POINT(System.Drawing.Point p) {
                return new POINT(p.X, p.Y);
            }
        };

        /// <summary>
        /// The low nibble picks the line style, and cap, join and type bits sit under their masks.
        /// ConvertDash yields only the five basic style values.
        /// </summary>
        private enum PenStyle : int {
            Solid = 0,
            Dash = 1,
            Dot = 2,
            DashDot = 3,
            DashDotDot = 4,
            Null = 5,
            InsideFrame = 6,
            UserStyle = 7,
            Alternate = 8,
            PenStyleMask = 0x0000000F,

            Cosmetic = 0x00000000,
            EndCapRound = 0x00000100,
            EndCapSquare = 0x00000200,
            EndCapMask = 0x00000F00,

            JoinRound = 0x00000000,
            JoinBevel = 0x00001000,
            JoinMiter = 0x00002000,
            JoinMask = 0x0000F000,

            GeometricStyle = 0x00000000,
            GeometricType = 0x00010000,
            GeometricMask = 0x000F0000
        }

        private enum GraphicsMode : int {
            GmCompatible = 1,
            GmAdvanced = 2
        }

        /// <summary>
        /// Indexes for GetStockObject. HollowBrush is the same object as NullBrush.
        /// </summary>
        private enum StockObject : int {
            WhiteBrush = 0,
            LightGrayBrush = 1,
            GrayBrush = 2,
            DarkGrayBrush = 3,
            BlackBrush = 4,
            NullBrush = 5,
            HollowBrush = NullBrush,
            WhitePen = 6,
            BlackPen = 7,
            NullPen = 8,
            OemFixedFont = 13,
            DefaultGuiFont = 15
        }

        [StructLayout(LayoutKind.Sequential)]
        private partial struct Transform {
            /// <summary>
            /// Six floats in the order SetWorldTransform reads them: the 2x2 linear part, then the
            /// x and y translation.
            /// </summary>
            public float M11, M12, M21, M22, Dx, Dy;

            public Transform(float em11, float em12, float em21, float em22, float edx, float edy) {
                M11 = em11;
                M12 = em12;
                M21 = em21;
                M22 = em22;
                Dx = edx;
                Dy = edy;
            }
        }

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreatePen(PenStyle penStyle, int width, int color);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll")]
        private static extern bool Ellipse(IntPtr hdc,
            int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

        [DllImport("gdi32.dll")]
        private static extern bool GetCurrentPositionEx(IntPtr hdc, out POINT lpPoint);

        [DllImport("gdi32.dll")]
        private static extern IntPtr GetStockObject(StockObject fnObject);

        [DllImport("gdi32.dll")]
        public static extern bool LineTo(IntPtr hdc, int nXEnd, int nYEnd);

        [DllImport("gdi32.dll")]
        public static extern bool MoveToEx(IntPtr hdc, int X, int Y, IntPtr lpPoint);

        [DllImport("gdi32.dll")]
        public static extern bool PolyBezierTo(IntPtr hdc, POINT[] lppt, uint cCount);

        [DllImport("gdi32.dll")]
        private static extern bool Rectangle(IntPtr hdc,
            int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

        [DllImport("gdi32.dll")]
        private static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll")]
        private static extern int SetGraphicsMode(IntPtr hdc, GraphicsMode iMode);

        [DllImport("gdi32.dll")]
        private static extern int SetROP2(IntPtr hdc, DrawingMode fnDrawMode);

        [DllImport("gdi32.dll")]
        private static extern bool SetWorldTransform(IntPtr hdc, ref Transform lpXform);

        [DllImport("gdi32.dll")]
        private static extern bool ArcTo(IntPtr hdc,
            int nLeftRect, int nTopRect, int nRightRect, int nBottomRect,
            int nXRadialStart, int nYRadialStart, int nXRadialEnd, int nYRadialEnd);

        /// <summary>
        /// Holds the stock null brush, not a pen. Selecting it makes Ellipse and Rectangle draw
        /// outlines only, leaving the interior untouched.
        /// </summary>
        private static IntPtr hPen = IntPtr.Zero;
        /// <summary>
        /// Pen created in BeginDraw from the GDI+ pen and deleted in EndDraw.
        /// </summary>
        private static IntPtr pen = IntPtr.Zero;
        /// <summary>
        /// Device context of the current Graphics. It is valid only from BeginDraw until EndDraw
        /// hands it back with ReleaseHdc.
        /// </summary>
        private static IntPtr hdc = IntPtr.Zero;
        /// <summary>
        /// Objects displaced by the two SelectObject calls in BeginDraw. EndDraw reselects them so
        /// the context is left as it was found.
        /// </summary>
        private static IntPtr hOldPen = IntPtr.Zero;
        private static IntPtr hOldBrush = IntPtr.Zero;
        /// <summary>
        /// Graphics transform captured in BeginDraw; EndDraw resets and disposes it.
        /// </summary>
        private static Matrix matrix = null;

        public static void BeginDraw(System.Drawing.Graphics g,
            System.Drawing.Pen pen, DrawingMode drawingMode) {
            matrix = g.Transform;

            // GetHdc locks the Graphics, so no GDI+ drawing on g may happen until EndDraw calls
            // ReleaseHdc.
            hdc = g.GetHdc();

            SetROP2(hdc, drawingMode);

            // SetWorldTransform only works in advanced mode, so that mode is switched on first.
            // Shapes then follow the same scaling, rotation and offset as GDI+ drawing on g.
            if (matrix != null) {
                SetGraphicsMode(hdc, GraphicsMode.GmAdvanced);
                Transform xForm = Transform.CreateByMatrix(matrix);
                SetWorldTransform(hdc, ref xForm);
            }
            hPen = GetStockObject(StockObject.NullBrush);

            int color_pen = ConvertColor(pen.Color);
            // GDI dashed pens must be at most one unit wide, so any non-solid pen, Custom
            // included, gets width 0, which is a one-pixel pen. A solid pen of width 2.6 is
            // truncated to 2.
            int width = pen.DashStyle == DashStyle.Solid ? (int)pen.Width : 0;
            PenStyle dash = ConvertDash(pen);

            GdiNative.pen = CreatePen(dash, width, color_pen);

            // The null brush goes in as the fill and the created pen as the outline. Each
            // SelectObject returns the previously selected object of the same kind, and EndDraw
            // restores it.
            hOldPen = SelectObject(hdc, hPen);
            hOldBrush = SelectObject(hdc, GdiNative.pen);
        }
        /// <summary>
        /// Appends one cubic Bezier from the current position, with bezier1 and bezier2 as control
        /// points. The current position moves to end. Points are rounded because GDI takes integer
        /// coordinates.
        /// </summary>
        public static void BezierTo(System.Drawing.PointF bezier1,
            System.Drawing.PointF bezier2, System.Drawing.PointF end) {
            POINT[] cBezier = new POINT[] {
                System.Drawing.Point.Round(bezier1),
                System.Drawing.Point.Round(bezier2),
                System.Drawing.Point.Round(end)
            };

            PolyBezierTo(hdc, cBezier, 3);
        }

        /// <summary>
        /// Each Draw method is a complete BeginDraw/EndDraw bracket. Calling one inside an open
        /// bracket would overwrite the shared handles.
        /// </summary>
        public static void DrawLine(System.Drawing.Graphics g,
            System.Drawing.Point pt1, System.Drawing.Point pt2,
            System.Drawing.Pen pen, DrawingMode drawingMode) {
            BeginDraw(g, pen, drawingMode);
            MoveToEx(hdc, pt1.X, pt1.Y, IntPtr.Zero);
            LineTo(hdc, pt2.X, pt2.Y);
            EndDraw(g);
        }
        public static void DrawEllipse(System.Drawing.Graphics g,
            System.Drawing.Rectangle rect, System.Drawing.Pen pen, DrawingMode drawingMode) {
            BeginDraw(g, pen, drawingMode);
            Ellipse(hdc, rect.Left, rect.Top, rect.Right, rect.Bottom);
            EndDraw(g);
        }
        public static void DrawRect(System.Drawing.Graphics g,
            System.Drawing.Rectangle rect, System.Drawing.Pen pen, DrawingMode drawingMode) {
            BeginDraw(g, pen, drawingMode);
            Rectangle(hdc, rect.Left, rect.Top, rect.Right, rect.Bottom);
            EndDraw(g);
        }

        public static void EndDraw(System.Drawing.Graphics g) {
            // SetGraphicsMode will not return to compatible mode while the world transform is not
            // the identity, so the reset matrix is applied first.
            if (matrix != null) {
                matrix.Reset();
                Transform xForm = Transform.CreateByMatrix(matrix);
                SetWorldTransform(hdc, ref xForm);
                SetGraphicsMode(hdc, GraphicsMode.GmCompatible);
                matrix.Dispose();
            }
            // Reselecting the saved objects takes the created pen and the null brush out of the
            // context before they are deleted.
            IntPtr _hOldPen = SelectObject(hdc, hOldPen);
            IntPtr _hOldBrush = SelectObject(hdc, hOldBrush);

            DeleteObject(hPen);
            DeleteObject(pen);

            g.ReleaseHdc(hdc);
        }

        /// <summary>
        /// Draws a line from the current position to the rounded point, which becomes the new
        /// current position. Usable only inside a bracket.
        /// </summary>
        public static bool LineTo(System.Drawing.PointF ptF) {
            System.Drawing.Point pt = System.Drawing.Point.Round(ptF);
            return LineTo(hdc, pt.X, pt.Y);
        }

        /// <summary>
        /// Moves the current position without drawing. The previous position is discarded because
        /// no output pointer is passed.
        /// </summary>
        public static bool MoveTo(System.Drawing.PointF ptF) {
            System.Drawing.Point pt = System.Drawing.Point.Round(ptF);
            return MoveToEx(hdc, pt.X, pt.Y, IntPtr.Zero);
        }

        /// <summary>
        /// Draws a quarter of an ellipse from the current position to ptF. The bounding box is
        /// twice the x and y offsets, placed so both ends land on extreme points of the ellipse.
        /// Example: current (10, 0) and target (0, 10) take the first case, giving box (0, 0, 20,
        /// 20) with centre (10, 10), and the arc runs from the top point to the left point. In all
        /// four cases the turn is counterclockwise on screen, matching GDI's default arc direction.
        /// </summary>
        public static bool QuarterCircleTo(System.Drawing.PointF ptF) {
            System.Drawing.Point pt = System.Drawing.Point.Round(ptF);
            GdiNative.POINT currPos;
            GetCurrentPositionEx(hdc, out currPos);

            System.Drawing.Rectangle rect = System.Drawing.Rectangle.Empty;
            int width = 2 * Math.Abs(pt.X - currPos.X);
            int height = 2 * Math.Abs(pt.Y - currPos.Y);
            // The branches test which quadrant the target lies in relative to the current
            // position. A tie on an axis falls into the first matching branch and gives a flat
            // box.
            if (pt.X <= currPos.X && pt.Y >= currPos.Y)
            {
                rect = new System.Drawing.Rectangle(pt.X, currPos.Y, width, height);
            }
            else if (pt.X >= currPos.X && pt.Y >= currPos.Y)
            {
                rect = new System.Drawing.Rectangle(currPos.X, pt.Y - height, width, height);
            }
            else if (pt.X >= currPos.X && pt.Y <= currPos.Y)
            {
                rect = new System.Drawing.Rectangle(pt.X - width, currPos.Y - height, width, height);
            }
            else if (pt.X <= currPos.X && pt.Y <= currPos.Y)
            {
                rect = new System.Drawing.Rectangle(currPos.X - width, pt.Y, width, height);
            }
            // ArcTo also draws a line from the current position to the arc start. That line has
            // zero length here, because the start radial is the current position. The current
            // position is left at pt.
            return ArcTo(hdc, rect.Left, rect.Top, rect.Right, rect.Bottom,
                    currPos.X, currPos.Y, pt.X, pt.Y);
        }

        /// <summary>
        /// Builds a GDI COLORREF with red in the low byte, then green, then blue, and alpha
        /// dropped. Example: R 0x12, G 0x34, B 0x56 gives 0x563412.
        /// </summary>
        private static int ConvertColor(System.Drawing.Color color) {
            return (color.R | color.G << 8 | color.B << 16);
        }
        /// <summary>
        /// Maps GDI+ dash styles to GDI pen styles. Solid, Custom and any other style fall through
        /// to Solid.
        /// </summary>
        private static PenStyle ConvertDash(System.Drawing.Pen pen) {
            PenStyle ps = PenStyle.Solid;
            switch (pen.DashStyle) {
                case DashStyle.Dash:
                    ps = PenStyle.Dash;
                    break;
                case DashStyle.DashDot:
                    ps = PenStyle.DashDot;
                    break;
                case DashStyle.DashDotDot:
                    ps = PenStyle.DashDotDot;
                    break;
                case DashStyle.Dot:
                    ps = PenStyle.Dot;
                    break;
            }
            return ps;
        }
    }
}
