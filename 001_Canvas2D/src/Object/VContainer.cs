/*
 * Groups objects under one frame. SetObjs sizes the frame to the union of the objects' frames and
 * hides their handles; after that, a handle drag rescales every member and a move shifts every
 * member. Canvas, confinement, drawing and disposal are passed to each member after the group's
 * own. _frame holds the frame as the last drag or move left it, so that a resize can map each
 * member from the old proportions to the new ones.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Canvas2D.Object
{
  /// <summary>
  /// A group. Its frame encloses its objects, which move and resize with it and are drawn with it.
  /// </summary>
  [Serializable]
  public class VContainer : VRectFrame
  {
    private List<VObject> _objs;
    // The frame the objects were last laid out in.
    private RectangleF _frame;

    public VContainer(Canvas canvas)
      : this(canvas, PointF.Empty)
    {
    }

    public VContainer(Canvas canvas, PointF loc)
      : base(canvas, loc)
    {
      _objs = new List<VObject>();
      _fillType = FillTypes.None;
      _borderVisible = false;
      RebuildPath();
    }

    internal override Canvas Canvas
    {
      set
      {
        base.Canvas = value;
        foreach (VObject obj in _objs) obj.Canvas = value;
      }
    }

    internal override bool Confined
    {
      set
      {
        base.Confined = value;
        foreach (VObject obj in _objs) obj.Confined = value;
      }
    }

    internal void SetObjs(VObject[] objs)
    {
      _objs.Clear();
      // objs must not be empty, because the union starts from the first object's frame.
      RectangleF rect = objs[0].RectFrame;
      foreach (VObject obj in objs)
      {
        rect = RectangleF.Union(rect, obj.RectFrame);
        obj.HideCPs = true;
      }
      this.RectFrame = rect;
      _objs.AddRange(objs);
    }

    public VObject[] GetObjs() { return _objs.ToArray(); }

    public bool Contains(int id) { return _objs.Exists(obj => obj.Id == id); }

    protected override void SetCPLocH(ref int ixCP, PointF loc)
    {
      base.SetCPLocH(ref ixCP, loc);
      // Each object keeps its place and share of the frame.
      RectangleF rect = this.RectFrame;
      // These are the scale factors from the old frame to the new one; an old frame with zero
      // width or height gives a factor of 1. Example: the old frame is 100 wide and the new one
      // 150, so a member 20 in from the left and 40 wide ends up 30 in and 60 wide.
      float sx = _frame.Width > 0 ? rect.Width / _frame.Width : 1, sy = _frame.Height > 0 ? rect.Height / _frame.Height : 1;
      foreach (VObject obj in _objs)
      {
        RectangleF f = obj.RectFrame;
        obj.RectFrame = new RectangleF(rect.X + (f.X - _frame.X) * sx, rect.Y + (f.Y - _frame.Y) * sy, f.Width * sx, f.Height * sy);
      }
      _frame = rect;
    }

    protected override void MoveH(ref SizeF offset)
    {
      base.MoveH(ref offset);
      // Members are moved by offset as it stands after base.MoveH, which receives it by reference.
      foreach (VObject obj in _objs) obj.Move(offset);
      _frame = this.RectFrame;
    }

    internal override void Draw(Graphics g)
    {
      base.Draw(g);
      if (_visible)
        foreach (VObject obj in _objs) obj.Draw(g);
    }

    internal override void PaintDecorations(Graphics g)
    {
      base.PaintDecorations(g);
      DrawSelectionRectangle(g, Rectangle.Round(this.RectFrame));
    }

    public override void Dispose()
    {
      base.Dispose();
      foreach (VObject obj in _objs) obj.Dispose();
    }

    public override string ToString()
    {
      return base.ToString() + "[" + string.Join(",", _objs) + "]";
    }
  }
}
