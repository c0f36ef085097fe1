/*
 * Ellipse shape that can carry a callout tail. Its outline path is built from the object
 * rectangle; when the callout is on and the apex lies outside the ellipse, the path becomes the
 * tail lines plus the arc left between the tail's two base points. Moving a control point snaps
 * both base points onto the outline and rebuilds the path once, with rebuilding held off in
 * between. A text frame is fitted inside the ellipse by stepping outward from the centre along its
 * diagonal.
 */
using System.Drawing;
using Canvas2D;
using System;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;

#pragma warning disable IDE1006
#pragma warning disable IDE0180

namespace Canvas2D.Object
{
    [Serializable()]
    public sealed class VEllipse : VCallout
    {
        public VEllipse(Canvas canvas) : this(canvas, PointF.Empty)
        {
        }

        public VEllipse(Canvas canvas, PointF loc) : base(canvas, loc)
        {
            _lineJoin = LineJoin.Round;
            _maxObjImageTextsize = 16;
        }

        public override RectangleF TextRectFrame
        {
            get
            {
                RectangleF rect = GetObjectRect();

                // A zero-width or zero-height rectangle is returned as is, which also keeps the
                // ratio below from dividing by zero.
                if (rect.Width == 0 || rect.Height == 0)
                {
                    return rect;    // テキストは設定されない
                }

                // 楕円の縦横比
                double hw_ratio = (double)rect.Height / rect.Width;

                // 楕円の中心
                PointF center = new PointF(rect.X + rect.Width / 2f, rect.Y + rect.Height / 2f);

                // 楕円の半径
                double ra = (rect.Width + rect.Height) / 4f;

                // 枠パス
                using GraphicsPath gpath = new GraphicsPath();
                gpath.AddEllipse(GetObjectRect());

                // テキスト矩形枠用の斜め座標増分で変化する座標
                SizeF cs_8 = new SizeF(
                    (float)Math.Cos(Math.Atan(hw_ratio)) * GetAdjustRatio(),
                    (float)Math.Sin(Math.Atan(hw_ratio)) * GetAdjustRatio());

                // Both offsets point along the rectangle's diagonal at angle atan(h/w): cs_8 is
                // the step, and cs_8_2 is the starting distance ra, the mean of the two half-axes.
                // For a 200x100 rectangle at the origin the angle is about 26.6°, ra = 75 and
                // cs_8_2 is about (67.1, 33.5), so the top-left search starts near (32.9, 16.5),
                // inside the ellipse.
                SizeF cs_8_2 = new SizeF(
                    (float)(ra * Math.Cos(Math.Atan(hw_ratio))),
                    (float)(ra * Math.Sin(Math.Atan(hw_ratio))));

                // テキスト矩形枠左上
                PointF p1 = PointF.Subtract(center, cs_8_2);
                // Steps outward while the point is still inside both the ellipse and the
                // rectangle, then one step back, so the corner is the last point found inside; the
                // bottom-right corner is found the same way in the opposite direction.
                while (gpath.IsVisible(p1) && rect.Contains(p1))
                {
                    p1 = PointF.Subtract(p1, cs_8);
                }
                p1 = PointF.Add(p1, cs_8);

                // テキスト矩形枠右下
                PointF p2 = PointF.Add(center, cs_8_2);
                while (gpath.IsVisible(p2) && rect.Contains(p2))
                {
                    p2 = PointF.Add(p2, cs_8);
                }
                p2 = PointF.Subtract(p2, cs_8);

                return new RectangleF(
                    p1,
                    new SizeF(p2.X - p1.X + 1, p2.Y - p1.Y + 1));
            }
        }


        internal override void RebuildPath()
        {
            // Set by SetCPLocH while it moves callout points, so that the path is rebuilt only
            // once at the end.
            if (_disableUpdatePath)
            {
                return;     // 連続呼び出しを抑止する
            }

            _path.Reset();

            RectangleF rect = GetObjectRect();
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }

            using GraphicsPath gpath = new GraphicsPath();
            gpath.AddEllipse(rect);
            // The tail is drawn only when its apex lies outside the ellipse; an apex inside falls
            // back to a plain ellipse.
            bool apexInside = gpath.IsVisible(_cps[(int)CPKind.CALLOUT_LOCUS_APEX].Loc);

            // 吹き出しを出力する
            if (_calloutEnabled && !apexInside)
            {
                PointF c0 = _cps[(int)CPKind.CALLOUT_LOCUS_BEGIN].Loc;
                PointF c1 = _cps[(int)CPKind.CALLOUT_LOCUS_END].Loc;
                PointF c2 = _cps[(int)CPKind.CALLOUT_LOCUS_APEX].Loc;

                // 吹き出しの線の描画開始位置を求める
                PointF ov = new PointF(rect.X + rect.Width / 2f, rect.Y + rect.Height / 2f);
                double angle1 = GetAngle(c0, ov);
                double angle2 = GetAngle(c1, ov);
                // angle1 and angle2 are the base points' angles around the centre in degrees, and
                // angle3 is the arc sweep left for the body: base points at 80° and 100° leave a
                // 340° arc.
                double angle3 = 360 - Math.Abs(angle1 - angle2);
                switch (GetInnerCoSide())
                {
                    case InnerCoSide.Top:
                        AddCalloutLine(
                            ref _path,
                            c0,
                            c1,
                            c2,
                            (c0.X < c2.X),
                            (c2.X < c1.X));
                        _path.AddArc(rect, (float)angle2, (float)angle3);
                        break;
                    case InnerCoSide.Right:
                        AddCalloutLine(
                            ref _path,
                            c0,
                            c1,
                            c2,
                            (c0.Y < c2.Y),
                            (c2.Y < c1.Y));
                        _path.AddArc(rect, (float)angle2, (float)angle3);
                        break;


                    // On the bottom and left sides the begin and end points swap roles, so the arc
                    // starts at the begin point's angle instead of the end point's. The two flags
                    // compare those points with the apex along that side's axis.
                    case InnerCoSide.Bottom:
                        AddCalloutLine(
                            ref _path,
                            c1,
                            c0,
                            c2,
                            (c1.X > c2.X),
                            (c2.X > c0.X));
                        _path.AddArc(rect, (float)angle1, (float)angle3);
                        break;
                    case InnerCoSide.Left:
                        AddCalloutLine(
                            ref _path,
                            c1,
                            c0,
                            c2,
                            (c1.Y > c2.Y), 
                            (c2.Y > c0.Y));
                        _path.AddArc(rect, (float)angle1, (float)angle3);
                        break;
                }
                _path.CloseFigure();
            }
            else
            {
                _path.AddEllipse(rect);
            }


            OnCpLocChange();
            OnPropertyChanged();
            OnPenFromGraphicsPathChange();

            UpdateMaxObjImageRect();

        }


        // グラフィックパス内に座標が包含される位置まで、座標を移動する
        protected void AdjustPosToBorder(ref PointF pos, SizeF offset)
        {
            RectangleF rect = GetObjectRect();
            // A rectangle under 1 pixel in either direction leaves pos unchanged. Otherwise pos
            // moves by offset until it lies on the outline, as hit-tested with a black pen, or
            // inside the ellipse.
            if (rect.Width < 1 || rect.Height < 1)
            {
                return;
            }

            using GraphicsPath gpath = new GraphicsPath();
            gpath.AddEllipse(rect);

            while (!gpath.IsOutlineVisible(pos, Pens.Black) && !gpath.IsVisible(pos))
            {
                pos = PointF.Add(pos, offset);
            }
        }


        protected override void AdjustRectRadialGradient(ref RectangleF rectF)
        {
            // The gradient rectangle is shifted only when the callout is on; a plain ellipse keeps
            // it as given.
            if (_calloutEnabled)
            {
                ShiftRectByCalloutLocus(ref rectF);
            }
        }


        protected override void Deserialized(StreamingContext context)
        {
            base.Deserialized(context);
        }


        protected override void DrawBorder(Graphics g)
        {
            // The XOR border is drawn as a plain ellipse, so it is used only without the callout,
            // whose path also has tail lines.
            if (_enableXORBorder && !_calloutEnabled)
            {
                GdiNative.DrawEllipse(g, Rectangle.Round(GetObjectRect()), _pen, GdiNative.DrawingMode.R2_NOTXORPEN);
                return;
            }

            base.DrawBorder(g);
        }


        protected double GetAngle(PointF pos, PointF center)
        {
            // Returns the angle from center to pos in degrees within [0, 360), with y growing
            // downward: straight below gives 90 and straight above gives 270. For pos (0,10) and
            // center (10,0), atan(-1) gives -45, and adding 180 for the left half gives 135.
            double angle = 0;
            double dx = pos.X - center.X;

            if (dx == 0)
            {
                angle = pos.Y > center.Y ? 90 : -90;
            }
            else
            {
                double dy = pos.Y - center.Y;
                angle = Math.Atan(dy / dx) * 57.29577951308232;

                if (pos.X < center.X)
                {
                    angle += 180;
                }

            }

            if (angle < 0)
            {
                angle += 360;
            }

            return angle;
        }


        // 制御点の移動時の、隣接した制御点の補正処理
        protected override void SetCPLocH(ref int ixCP, PointF loc)
        {
            // Rebuilding is held off only while the callout is shown, since only then does the
            // path depend on the callout points moved below.
            _disableUpdatePath = _calloutEnabled; // 連続呼び出しを抑止するのは吹出しの表示時のみでよい

            // マウスのドラッグで移動された制御点の新しい位置に移動する
            Utilities.CPOperation_SetCPLoc(this, ref ixCP, loc);


            // 座標型の更新
            Utilities.SetHandleRegionAsGraphicsPath(this, GetObjectRect());



            int width_ = 0;
            int height_ = 0;
            SizeF cs = new SizeF(0, 0);

            // The offset is a one-unit step toward the inside of the ellipse from the side
            // GetInnerCoSide reports: down from the top, up from the bottom, right from the left,
            // left from the right.
            if (GetInnerCoSide() == InnerCoSide.Bottom)
            {
                height_ = -1;
            }
            else if (GetInnerCoSide() == InnerCoSide.Left)
            {
                width_ = 1;
            }
            else if (GetInnerCoSide() == InnerCoSide.Right)
            {
                width_ = -1;
            }
            else if (GetInnerCoSide() == InnerCoSide.Top)
            {
                height_ = 1;
            }


            cs = new SizeF(
                width_,
                height_);


            // Both base points are moved in place onto or inside the outline, so the tail stays
            // attached after the ellipse or a point moves.
            AdjustPosToBorder(ref _cps[(int)CPKind.CALLOUT_LOCUS_BEGIN].Loc, cs);
            AdjustPosToBorder(ref _cps[(int)CPKind.CALLOUT_LOCUS_END].Loc, cs);
            _disableUpdatePath = false;
            if (_calloutEnabled)
            {
                OnCpLocChange();
                RebuildPath();
            }


            
            Invalidate();
        }
    }
}
