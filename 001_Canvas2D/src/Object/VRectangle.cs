using System;
using System.Collections.Generic;
using System.Drawing;

namespace Canvas2D.Object
{
  /// <summary>
  /// A rectangle callout: the Canvas's default shape and its area frame.
  /// </summary>
  [Serializable]
  public class VRectangle : VCallout
  {
    public VRectangle(Canvas canvas)
      : this(canvas, PointF.Empty)
    {
    }

    public VRectangle(Canvas canvas, PointF loc)
      : base(canvas, loc)
    {
    }

    internal override void RebuildPath()
    {
      _path.Reset();
      RectangleF rect = GetObjectRect();
      PointF begin = _cps[(int)CPKind.CALLOUT_LOCUS_BEGIN].Loc, end = _cps[(int)CPKind.CALLOUT_LOCUS_END].Loc, apex = _cps[(int)CPKind.CALLOUT_LOCUS_APEX].Loc;
      // An apex inside the frame would hide the pointer, so the plain frame is drawn.
      bool callout = _calloutEnabled && !rect.Contains(apex);
      int side = (int)GetInnerCoSide();
      PointF[] corners = { rect.Location, new PointF(rect.Right, rect.Top), new PointF(rect.Right, rect.Bottom), new PointF(rect.Left, rect.Bottom) };
      List<PointF> points = new List<PointF>();
      // Clockwise from the top-left corner; side i runs from corner i to the next, so the pointer
      // goes in after corner i, BEGIN first on the top and right sides.
      for (int i = 0; i < corners.Length; i++)
      {
        points.Add(corners[i]);
        if (callout && i == side) points.AddRange(i < 2 ? new[] { begin, apex, end } : new[] { end, apex, begin });
      }
      _path.AddPolygon(points.ToArray());
      OnPropertyChanged();
      OnPenFromGraphicsPathChange();
      UpdateMaxObjImageRect();
    }
  }
}
