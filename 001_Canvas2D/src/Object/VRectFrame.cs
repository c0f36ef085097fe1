/*
 * Implements an abstract rectangular frame object whose geometry lives in eight control points.
 * Only the top-left and bottom-right points define the rectangle, and the other six are rebuilt
 * from them by AdjustCPRect. A handle drag goes through SetCPLocH, which moves only those two
 * corners and switches the handle index when the drag crosses the opposite side, so the frame
 * collapses instead of inverting. It then applies any locked aspect ratio and rebuilds the derived
 * points, handle paths and display. Moves shift every point by one offset, optionally clamped to
 * the visible work area, and the _aspectRatio field (zero means unlocked) is shared by all these
 * paths.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Canvas2D.Object.Effect;
using Canvas2D.Action;
using FinalLI;


namespace Canvas2D.Object
{
  /// <summary>
  /// 矩形框物件
  /// </summary>
  [Serializable]
  public abstract class VRectFrame : VObject
  {
    /// <summary>
    /// 控制點索引
    /// </summary>
    public struct CPRect
    {
      /// <summary>
      /// The indices run row by row over a 3x3 grid with the centre left out, so TopLeft is 0 and
      /// BottomRight is 7; RectFrame, RectWidth and RectHeight read those two slots directly.
      /// </summary>
      public const int TopLeft = 0;
      public const int TopMiddle = 1;
      public const int TopRight = 2;
      public const int MiddleLeft = 3;
      public const int MiddleRight = 4;
      public const int BottomLeft = 5;
      public const int BottomMiddle = 6;
      public const int BottomRight = 7;
      /// <summary>
      /// GetControlPointCount returns this value, and UpdateCPRectPath loops over the same eight
      /// slots.
      /// </summary>
      public const int Count = 8;
    }

    /// <summary>
    /// Width divided by height; zero means unlocked, and every handle branch in SetCPLocH reads it
    /// to keep the shape proportional.
    /// </summary>
    protected float _aspectRatio; // 寬高比
    /// <summary>
    /// Changed through IsRhombus, which also forces _aspectRatio to 1 or back to 0.
    /// </summary>
    protected bool _isRhombus; // 是否變成菱形
    /// <summary>
    /// When true, DrawSelectionRectangle draws nothing; Deserialized sets it back to false.
    /// </summary>
    protected bool _selRectDisabled;



    /// <summary>
    /// A new frame starts with no ratio lock and no rhombus mode.
    /// </summary>
    public VRectFrame(Canvas canvas, PointF loc)
      : base(canvas, loc)
    {
      _aspectRatio = 0;
      _isRhombus = false;
      _selRectDisabled = false;
    }


    #region 屬性

    /// <summary>
    /// 寬與高的比，為0表示不鎖定
    /// </summary>
    public float AspectRatio
    {
      get { return _aspectRatio; }
      set
      {
        // Only negative values are rejected; zero is accepted and turns the lock off.
        if (value < 0)
          throw new ArgumentException("比例不能小於等於0！");

        _aspectRatio = value;
        // When locked, the current frame is reshaped at once. A ratio above 1 recomputes width
        // from height, otherwise height from width: a 100x80 frame with ratio 2 becomes 160x80,
        // and with ratio 0.5 it becomes 100x200.
        if (this.IsLockAspectRatio)
        {
          RectangleF rect = this.RectFrame;
          if (this.AspectRatio > 1)
            rect.Width = rect.Height * _aspectRatio;
          else
            rect.Height = rect.Width / _aspectRatio;
          // Assigning RectFrame moves the corner points and rebuilds bounds and handle paths
          // before the refresh below.
          this.RectFrame = rect;
        }
        DC.Refresh(this);
      }
    }

    public override bool IsFillable { get { return true; } }

    /// <summary>
    /// 是否鎖定長寬比
    /// </summary>
    public bool IsLockAspectRatio
    {
      // The lock state is derived from the ratio alone; there is no separate flag.
      get { return _aspectRatio > 0; }
      set
      {
        // Locking captures the current width/height ratio. Unlocking only zeros the ratio and
        // leaves the geometry as it is.
        if (value) this.LockAspectRatio();
        else _aspectRatio = 0;
      }
    }

    public bool IsRhombus
    {
      get { return _isRhombus; }
      set
      {
        // While a ratio is locked and the object is not already a rhombus, the setter returns
        // without any change. Turning rhombus on forces a 1:1 ratio lock, and turning it off
        // clears the lock.
        if (this.IsLockAspectRatio && !_isRhombus) return;

        _isRhombus = value;
        if (value) _aspectRatio = 1; else _aspectRatio = 0;
      }
    }

    public override RectangleF RectFrame
    {
      // Spans from point 0 to point 7. Width and height are coordinate differences, which the
      // handle logic in SetCPLocH keeps non-negative.
      get { return new RectangleF(this.CPs[0].Loc, new SizeF(this.CPs[7].Loc.X - this.CPs[0].Loc.X, this.CPs[7].Loc.Y - this.CPs[0].Loc.Y)); }
      set
      {
        // The top-left point is placed first, so the bottom-right move that follows is measured
        // against the new origin.
        this.CPs[0].Loc = value.Location;
        this.SetCPLoc(7, new PointF(value.Right, value.Bottom));
        // Bounds and handle paths are rebuilt only after both corners are in place.
        this.UpdateBound();
        this.UpdateCPPath();
        DC.Refresh(this);
      }
    }

    /// <summary>
    /// Read straight from the two defining corners, so it stays current with no cached state.
    /// </summary>
    public float RectHeight
    {
      get { return this.CPs[7].Loc.Y - this.CPs[0].Loc.Y; }
    }

    public float RectWidth
    {
      get { return this.CPs[7].Loc.X - this.CPs[0].Loc.X; }
    }

    public bool SelRectDisabled
    {
      get { return _selRectDisabled; }
      set
      {
        // Toggling the flag recomputes bounds and repaints the object.
        _selRectDisabled = value;
        this.UpdateBound();
        DC.Refresh(this);
      }
    }

    #endregion


    #region 方法

    /// <summary>
    /// 複製幾何特性
    /// </summary>
    public override void CopyGeometry(VObject obj)
    {
      // Another frame hands over only its rectangle; any other object type falls back to the base
      // copy.
      if (obj is VRectFrame)
        this.RectFrame = ((VRectFrame)obj).RectFrame;
      else 
        base.CopyGeometry(obj);
    }

    public override RectangleF GetObjBoundRectF(bool useGetBounds, bool ignorePenWidth)
    {
      // Once a path exists, the base computes bounds and the flags apply. Without a path, the bare
      // frame rectangle is returned and both flags are ignored.
      if (_path != null) return base.GetObjBoundRectF(useGetBounds, ignorePenWidth);
      else return this.RectFrame;
    }

    public void LockAspectRatio()
    {
      RectangleF rect = this.RectFrame;
      // A zero or negative height leaves the ratio untouched, so a flat frame cannot be locked. A
      // 120x40 frame locks at 3.
      if (rect.Height > 0) _aspectRatio = rect.Width / rect.Height;
    }

    public override void Resize(SizeF sizeF)
    {
      // The top-left point stays fixed and the bottom-right handle is moved to top-left plus the
      // requested size.
      this.SetCPLoc(CPRect.BottomRight, Utilities.LocSumSizeF(this.CPs[CPRect.TopLeft].Loc, sizeF));
    }
 
    public override void RestoreTextureImageAspectRatio()
    {
      // The lock is saved and cleared first, so the RectFrame assignment below is not forced back
      // to the old proportion.
      float aspectRatio = _aspectRatio;
      _aspectRatio = 0;
      RectangleF rect = this.RectFrame;
      RectangleF rect2 = rect;
      // A landscape or square frame keeps its height and takes its width from the texture image
      // ratio; a portrait frame keeps its width and derives its height. A 200x100 frame with image
      // ratio 1.5 becomes 150x100.
      if (rect.Width / rect.Height >= 1)
        rect2.Width = _textureImageRatio * rect.Height;
      else
        rect2.Height = rect.Width / _textureImageRatio; 
      this.RectFrame = rect2;
      // The lock comes back only if it was on before, and it now uses the image's ratio.
      _aspectRatio = (aspectRatio == 0) ? 0 : _textureImageRatio;
      // The document records the old and new rectangles under this object's change ID.
      _canvas.Document.SetDocumentRectChange(DocumentRectChangeID(), new DocumentRectChange(rect, rect2));
      DC.Refresh(this);
    }

    #region 繪製

    internal override void DrawVisible(Graphics g)
    {
      // Nothing is drawn here unless _cpVisible is set.
      if (_cpVisible) DrawToBitmapStep1And2(g);
    }

    internal override void PaintDecorations(Graphics g)
    {
      base.PaintDecorations(g);
      this.TransformInit(g);
    }

    internal void ApplyRatiosToBounds(short ixStart, int ixEnd)
    {
      // Uses the current frame as the reference rectangle for the stored ratios.
      ApplyRatiosToRange(ixStart, ixEnd, this.RectFrame);
    }

    /// <summary>
    /// 依比率設定控制點位置
    /// </summary>
    internal void ApplyRatiosToRange(short ixStart, int ixEnd, RectangleF rect)
    {
      // The range is inclusive, and each point becomes origin plus size times its stored ratio. A
      // ratio of (0.5, 0.25) on a 100x40 rectangle at (10, 20) gives (60, 30).
      for (int i = ixStart; i <= ixEnd; i++)
      {
        _cps[i].Loc.X = rect.Left + rect.Width * _cps[i].LocRatio.X; // 依比率設定控制點位置
        _cps[i].Loc.Y = rect.Top + rect.Height * _cps[i].LocRatio.Y; // 依比率設定控制點位置
      }
    }

    /// <summary>
    /// This is the inverse of ApplyRatiosToRange: it records each point's fractional position
    /// inside rect. A zero width or height skips that axis, keeping the old ratio and avoiding a
    /// division by zero.
    /// </summary>
    internal virtual void UpdateLocRatios(int ixStart, int ixEnd, RectangleF rect)
    {
      for (int i = ixStart; i <= ixEnd; i++)
      {
        if (rect.Width > 0)
          _cps[i].LocRatio.X = (_cps[i].Loc.X - rect.Left) / rect.Width; // 設定控制點比率
        if (rect.Height > 0)
          _cps[i].LocRatio.Y = (_cps[i].Loc.Y - rect.Top) / rect.Height; // 設定控制點比率
      }
    }

    internal override int GetControlPointCount()
    {
      return CPRect.Count;
    }

    #endregion

    #region 游標

    public override Cursor CPCursor(int ixCP)
    {
      // Opposite corners share a diagonal resize cursor: TopLeft and BottomRight use one, TopRight
      // and BottomLeft the other. Edge midpoints get horizontal or vertical arrows, and any other
      // index gets the default cursor.
      switch (ixCP)
      {
        case CPRect.TopLeft:
        case CPRect.BottomRight:
          return Utilities.CursorHVSize();
        case CPRect.MiddleLeft:
        case CPRect.MiddleRight:
          return Cursors.SizeWE;
        case CPRect.TopMiddle:
        case CPRect.BottomMiddle:
          return Cursors.SizeNS;
        case CPRect.TopRight:
        case CPRect.BottomLeft:
          return Utilities.CursorHVRSize();
        default:
          return Cursors.Default;
      }
    }

    /// <summary>
    /// Dragging the body moves the whole object, hence the four-way cursor.
    /// </summary>
    public override Cursor Cursor() { return Cursors.SizeAll; }

    #endregion

    #endregion


    #region 輔助方法

    /// <summary>
    /// Rebuilds the six derived points from the two defining corners. TopRight and BottomLeft must
    /// come first, because the midpoints after them average those two.
    /// </summary>
    protected void AdjustCPRect()
    {
      this.CPs[CPRect.TopRight].Loc = new PointF(this.CPs[CPRect.BottomRight].Loc.X, this.CPs[CPRect.TopLeft].Loc.Y);
      this.CPs[CPRect.BottomLeft].Loc = new PointF(this.CPs[CPRect.TopLeft].Loc.X, this.CPs[CPRect.BottomRight].Loc.Y);
      this.CPs[CPRect.TopMiddle].Loc = new PointF((this.CPs[CPRect.TopLeft].Loc.X + this.CPs[CPRect.TopRight].Loc.X) / 2, this.CPs[CPRect.TopLeft].Loc.Y);
      this.CPs[CPRect.MiddleLeft].Loc = new PointF(this.CPs[CPRect.TopLeft].Loc.X, (this.CPs[CPRect.TopLeft].Loc.Y + this.CPs[CPRect.BottomLeft].Loc.Y) / 2);
      this.CPs[CPRect.MiddleRight].Loc = new PointF(this.CPs[CPRect.BottomRight].Loc.X, (this.CPs[CPRect.TopRight].Loc.Y + this.CPs[CPRect.BottomRight].Loc.Y) / 2);
      this.CPs[CPRect.BottomMiddle].Loc = new PointF((this.CPs[CPRect.BottomLeft].Loc.X + this.CPs[CPRect.BottomRight].Loc.X) / 2, this.CPs[CPRect.BottomRight].Loc.Y);
    }

    /// <summary>
    /// 調整控制點使得整體仍為矩形
    /// </summary>
    protected bool AdjustCPRect(int ixCPStart, int ixCPEnd, int inc)
    {
      // The old corners are kept so the method can report whether the bounding box changed.
      PointF loc1 = this.CPs[CPRect.TopLeft].Loc;
      PointF loc2 = this.CPs[CPRect.BottomRight].Loc;
      // Both corners are seeded with the first point, then grown to the bounding box of every
      // inc-th point from ixCPStart up to ixCPEnd inclusive.
      this.CPs[CPRect.TopLeft].Loc = this.CPs[ixCPStart].Loc;
      this.CPs[CPRect.BottomRight].Loc = this.CPs[ixCPStart].Loc;
      for (int i = ixCPStart + inc; i <= ixCPEnd; i += inc)
      {
        if (this.CPs[i].Loc.X < this.CPs[CPRect.TopLeft].Loc.X)
          this.CPs[CPRect.TopLeft].Loc.X = this.CPs[i].Loc.X;
        else if (this.CPs[i].Loc.X > this.CPs[CPRect.BottomRight].Loc.X)
          this.CPs[CPRect.BottomRight].Loc.X = this.CPs[i].Loc.X;
        if (this.CPs[i].Loc.Y < this.CPs[CPRect.TopLeft].Loc.Y)
          this.CPs[CPRect.TopLeft].Loc.Y = this.CPs[i].Loc.Y;
        else if (this.CPs[i].Loc.Y > this.CPs[CPRect.BottomRight].Loc.Y)
          this.CPs[CPRect.BottomRight].Loc.Y = this.CPs[i].Loc.Y;
      }
      this.AdjustCPRect();
      // True when either defining corner ended up somewhere other than where it started.
      bool res = (this.CPs[CPRect.TopLeft].Loc != loc1 || this.CPs[CPRect.BottomRight].Loc != loc2);
      return res;
    }

    protected bool AdjustCPRect(PointF locF) // 調整使包含指定點
    {
      bool adjusted1 = true, adjusted2 = true;
      // The box only grows: per axis, at most one side moves to reach the point, and a point
      // already inside changes nothing on that axis.
      if (locF.X < this.CPs[CPRect.TopLeft].Loc.X)
        this.CPs[CPRect.TopLeft].Loc.X = locF.X;
      else if (locF.X > this.CPs[CPRect.BottomRight].Loc.X)
        this.CPs[CPRect.BottomRight].Loc.X = locF.X;
      else
        adjusted1 = false;
      if (locF.Y < this.CPs[CPRect.TopLeft].Loc.Y)
        this.CPs[CPRect.TopLeft].Loc.Y = locF.Y;
      else if (locF.Y > this.CPs[CPRect.BottomRight].Loc.Y)
        this.CPs[CPRect.BottomRight].Loc.Y = locF.Y;
      else
        adjusted2 = false;
      // Derived points are rebuilt even when the box did not grow.
      this.AdjustCPRect();
      return adjusted1 || adjusted2;
    }

    protected override void Deserialized(StreamingContext context)
    {
      // The disabled state is not carried across serialization.
      _selRectDisabled = false;
      base.Deserialized(context);
    }

    protected virtual void DrawSelectionRectangle(Graphics g)
    {
      // By default the outline follows the graphics clip bounds, converted to an integer
      // rectangle.
      this.DrawSelectionRectangle(g, g.VisibleClipBounds.ToRectangle());
    }

    protected virtual void DrawSelectionRectangle(Graphics g, Rectangle rect)
    {
      // Drawing needs the object selected, not disabled and not being rendered to a bitmap, plus
      // the Object tool in Fast or Normal draw mode.
      if (!_selected || _selRectDisabled || _isDrawToBitmap)
        return;
      if (_canvas.Tool != Canvas.Tools.Object || (_canvas.DrawMode != Canvas.DrawModes.Fast && _canvas.DrawMode != Canvas.DrawModes.Normal))
        return;

      // The saved state is restored below, so the smoothing change does not leak into later
      // drawing.
      GraphicsState gs = g.Save(); // 記錄圖形原始的狀態
      g.SmoothingMode = SmoothingMode.None;
      // A pen width of 1/zoom keeps the dashed outline about one device pixel wide; at zoom 2 the
      // width is 0.5.
      Pen pen = new Pen(Color.Black, 1 / this.ZoomRatio());
      try
      {
        pen.DashStyle = DashStyle.Dash;
        g.DrawRectangle(pen, rect);
      }
      finally
      {
        if (pen != null) pen.Dispose();
      }
      g.Restore(gs); // 還原圖形狀態
    }

    protected override void MoveH(PointF loc, bool useOuter)
    {
      // With useOuter, loc targets the outer bounds, so it is shifted by the gap between the two
      // bounds' origins before the top-left offset is computed.
      if (useOuter)
      {
        RectangleF rect = this.GetObjBoundRectF(false);
        RectangleF rect2 = this.GetObjBoundRectF(true, true);
        loc.X = loc.X + (rect2.X - rect.X);
        loc.Y = loc.Y + (rect2.Y - rect.Y);
      }
      // The move is turned into a relative offset of the top-left point, and every control point
      // is shifted by that same offset.
      SizeF offset = new SizeF(loc.X - this.CPs[CPRect.TopLeft].Loc.X, loc.Y - this.CPs[CPRect.TopLeft].Loc.Y); // 位移偏移量
      this.MoveH(ref offset);
    }

    protected override void MoveH(ref SizeF offset)
    {
      if (_canvas != null)
      {
        if (_confined) // 是否限制移動在工作區域內
        {
          // The client area is converted to canvas units by dividing by the zoom: 800 pixels at
          // zoom 2 gives 400.
          Rectangle r = _canvas.ImageBox.ClientRectangle;
          r.Width = (int)(r.Width / _canvas.ZoomRatio);
          r.Height = (int)(r.Height / _canvas.ZoomRatio);
          // A frame wider than the area is held at the left edge, and a taller one at the top.
          if (this.CPs[CPRect.TopLeft].Loc.X + offset.Width < r.Left) offset.Width = r.Left - this.CPs[CPRect.TopLeft].Loc.X;
          else if (this.CPs[CPRect.BottomRight].Loc.X + offset.Width > r.Right) offset.Width = Math.Max(r.Right - this.CPs[CPRect.BottomRight].Loc.X, r.Left - this.CPs[CPRect.TopLeft].Loc.X);
          // The same clamp is applied vertically, holding a frame taller than the area at the top
          // edge.
          if (this.CPs[CPRect.TopLeft].Loc.Y + offset.Height < r.Top) offset.Height = r.Top - this.CPs[CPRect.TopLeft].Loc.Y;
          else if (this.CPs[CPRect.BottomRight].Loc.Y + offset.Height > r.Bottom) offset.Height = Math.Max(r.Bottom - this.CPs[CPRect.BottomRight].Loc.Y, r.Top - this.CPs[CPRect.TopLeft].Loc.Y);
        }
      }
      // Each point's handle path is rebuilt as it moves; the shape change is signalled once after
      // the loop.
      for (int i = 0; i < this.CPs.Count; i++)
      {
        VObject.ControlPoint cp = this.CPs[i];
        cp.Loc = Utilities.LocSumSizeF(cp.Loc, offset);
        this.UpdateCPPath(i);
      }
      this.ShapeOrPathChanged();
      DC.Refresh(this);
    }

    protected override void SetCPLocH(ref int ixCP, PointF loc)
    {
      // The target is constrained before any comparison with the other corner.
      this.ConstraintCPLoc(ref loc);
      // Each case writes only the top-left and bottom-right fields. When the drag crosses the
      // opposite corner or edge, that axis collapses to zero, and ixCP (passed by ref) is
      // rewritten to the handle now under the pointer so the caller keeps dragging the right one.
      switch (ixCP)
      {
        case CPRect.TopLeft:
          if (loc.X < this.CPs[CPRect.BottomRight].Loc.X && loc.Y < this.CPs[CPRect.BottomRight].Loc.Y) // TopLeft在BottomRight的左上方
            this.CPs[CPRect.TopLeft].Loc = loc;
          else if (loc.X >= this.CPs[CPRect.BottomRight].Loc.X && loc.Y >= this.CPs[CPRect.BottomRight].Loc.Y) // TopLeft在BottomRight的右下方
          {
            this.CPs[CPRect.TopLeft].Loc = this.CPs[CPRect.BottomRight].Loc;
            ixCP = CPRect.BottomRight;
          }
          else if (loc.X >= this.CPs[CPRect.BottomRight].Loc.X) // TopLeft在BottomRight的右方
          {
            this.CPs[CPRect.TopLeft].Loc.X = this.CPs[CPRect.BottomRight].Loc.X;
            ixCP = CPRect.TopRight;
          }
          else if (loc.Y >= this.CPs[CPRect.BottomRight].Loc.Y) // TopLeft在BottomRight的下方
          {
            this.CPs[CPRect.TopLeft].Loc.Y = this.CPs[CPRect.BottomRight].Loc.Y;
            ixCP = CPRect.BottomLeft;
          }
          // The opposite corner is the anchor here. With a ratio above 1, or a square ratio and a
          // wider box, width is kept and the top edge is recomputed; otherwise height is kept and
          // the left edge moves. Ratio 2 with a 100x70 box moves the top until the height is 50.
          if (this.IsLockAspectRatio)
          {
            float width = this.CPs[CPRect.BottomRight].Loc.X - this.CPs[CPRect.TopLeft].Loc.X;
            float height = this.CPs[CPRect.BottomRight].Loc.Y - this.CPs[CPRect.TopLeft].Loc.Y;
            if (_aspectRatio > 1 || (_aspectRatio == 1 && width > height))
              this.CPs[CPRect.TopLeft].Loc.Y = this.CPs[CPRect.BottomRight].Loc.Y - width / _aspectRatio;
            else if (_aspectRatio < 1 || (_aspectRatio == 1 && height > width))
              this.CPs[CPRect.TopLeft].Loc.X = this.CPs[CPRect.BottomRight].Loc.X - height * _aspectRatio;
          }
          break;
        case CPRect.TopMiddle:
          if (loc.Y <= this.CPs[CPRect.BottomRight].Loc.Y) // TopMiddle在BottomRight的上方
            this.CPs[CPRect.TopLeft].Loc.Y = loc.Y;
          else // TopMiddle在BottomRight的下方
          {
            this.CPs[CPRect.TopLeft].Loc.Y = this.CPs[CPRect.BottomRight].Loc.Y;
            ixCP = CPRect.BottomMiddle;
          }
          if (this.IsLockAspectRatio)
          {
            // The top edge drives the height, and the width is set to height times ratio, centred
            // on the old horizontal midpoint. A height of 60 with ratio 1.5 gives a span of 45 and
            // a width of 90.
            float span = (this.CPs[CPRect.BottomRight].Loc.Y - this.CPs[CPRect.TopLeft].Loc.Y) * (_aspectRatio / 2);
            float midValue = (this.CPs[CPRect.TopLeft].Loc.X + this.CPs[CPRect.BottomRight].Loc.X) / 2;
            this.CPs[CPRect.TopLeft].Loc.X = midValue - span;
            this.CPs[CPRect.BottomRight].Loc.X = midValue + span;
          }
          break;
        case CPRect.TopRight:
          if (loc.X >= this.CPs[CPRect.TopLeft].Loc.X && loc.Y < this.CPs[CPRect.BottomRight].Loc.Y) // TopRight在BottomLeft的右上方
          {
            this.CPs[CPRect.TopLeft].Loc.Y = loc.Y;
            this.CPs[CPRect.BottomRight].Loc.X = loc.X;
          }
          else if (loc.X < this.CPs[CPRect.TopLeft].Loc.X && loc.Y >= this.CPs[CPRect.BottomRight].Loc.Y) // TopRight在BottomLeft的左下方
          {
            this.CPs[CPRect.BottomRight].Loc.X = this.CPs[CPRect.TopLeft].Loc.X;
            this.CPs[CPRect.TopLeft].Loc.Y = this.CPs[CPRect.BottomRight].Loc.Y;
            ixCP = CPRect.BottomLeft;
          }
          else if (loc.X < this.CPs[CPRect.TopLeft].Loc.X) // TopRight在BottomLeft的左方
          {
            this.CPs[CPRect.BottomRight].Loc.X = this.CPs[CPRect.TopLeft].Loc.X;
            ixCP = CPRect.TopLeft;
          }
          else if (loc.Y >= this.CPs[CPRect.BottomRight].Loc.Y) // TopRight在BottomLeft的下方
          {
            this.CPs[CPRect.TopLeft].Loc.Y = this.CPs[CPRect.BottomRight].Loc.Y;
            ixCP = CPRect.BottomRight;
          }
          // For this handle the bottom-left corner is the anchor, so only the top edge or the
          // right edge is adjusted.
          if (this.IsLockAspectRatio)
          {
            float width = this.CPs[CPRect.BottomRight].Loc.X - this.CPs[CPRect.TopLeft].Loc.X;
            float height = this.CPs[CPRect.BottomRight].Loc.Y - this.CPs[CPRect.TopLeft].Loc.Y;
            if (_aspectRatio > 1 || (_aspectRatio == 1 && width > height))
              this.CPs[CPRect.TopLeft].Loc.Y = this.CPs[CPRect.BottomRight].Loc.Y - width / _aspectRatio;
            else if (_aspectRatio < 1 || (_aspectRatio == 1 && height > width))
              this.CPs[CPRect.BottomRight].Loc.X = this.CPs[CPRect.TopLeft].Loc.X + height * _aspectRatio;
          }
          break;
        case CPRect.MiddleLeft:
          if (loc.X <= this.CPs[CPRect.BottomRight].Loc.X) // MiddleLeft在BottomRight的左方
            this.CPs[CPRect.TopLeft].Loc.X = loc.X;
          else // MiddleLeft在BottomRight的右方
          {
            this.CPs[CPRect.TopLeft].Loc.X = this.CPs[CPRect.BottomRight].Loc.X;
            ixCP = CPRect.MiddleRight;
          }
          if (this.IsLockAspectRatio)
          {
            // The width drives the height, which becomes width / ratio, centred vertically. A
            // width of 90 with ratio 1.5 gives a span of 30 and a height of 60.
            float span = (this.CPs[CPRect.BottomRight].Loc.X - this.CPs[CPRect.TopLeft].Loc.X)*(1 / (2 * _aspectRatio));
            float midValue = (this.CPs[CPRect.TopLeft].Loc.Y + this.CPs[CPRect.BottomRight].Loc.Y) / 2;
            this.CPs[CPRect.TopLeft].Loc.Y = midValue - span;
            this.CPs[CPRect.BottomRight].Loc.Y = midValue + span;
          }
          break;
        case CPRect.MiddleRight:
          if (loc.X > this.CPs[CPRect.TopLeft].Loc.X) // MiddleRight在TopLeft的右方
            this.CPs[CPRect.BottomRight].Loc.X = loc.X;
          else // MiddleRight在TopLeft的左方
          {
            this.CPs[CPRect.BottomRight].Loc.X = this.CPs[CPRect.TopLeft].Loc.X;
            ixCP = CPRect.MiddleLeft;
          }
          if (this.IsLockAspectRatio)
          {
            // This mirrors MiddleLeft: the height follows the new width and stays centred on the
            // old vertical midpoint.
            float span = (this.CPs[CPRect.BottomRight].Loc.X - this.CPs[CPRect.TopLeft].Loc.X)*(1 / (2 * _aspectRatio));
            float midValue = (this.CPs[CPRect.TopLeft].Loc.Y + this.CPs[CPRect.BottomRight].Loc.Y) / 2;
            this.CPs[CPRect.TopLeft].Loc.Y = midValue - span;
            this.CPs[CPRect.BottomRight].Loc.Y = midValue + span;
          }
          break;
        case CPRect.BottomLeft:
          if (loc.X < this.CPs[CPRect.BottomRight].Loc.X && loc.Y >= this.CPs[CPRect.TopLeft].Loc.Y) // BottomLeft在TopRight的左下方
          {
            this.CPs[CPRect.TopLeft].Loc.X = loc.X;
            this.CPs[CPRect.BottomRight].Loc.Y = loc.Y;
          }
          else if (loc.X >= this.CPs[CPRect.BottomRight].Loc.X && loc.Y < this.CPs[CPRect.TopLeft].Loc.Y) // BottomLeft在TopRight的右上方
          {
            this.CPs[CPRect.TopLeft].Loc.X = this.CPs[CPRect.BottomRight].Loc.X;
            this.CPs[CPRect.BottomRight].Loc.Y = this.CPs[CPRect.TopLeft].Loc.Y;
            ixCP = CPRect.TopRight;
          }
          else if (loc.X >= this.CPs[CPRect.BottomRight].Loc.X) // BottomLeft在TopRight的右方
          {
            this.CPs[CPRect.TopLeft].Loc.X = this.CPs[CPRect.BottomRight].Loc.X;
            ixCP = CPRect.BottomRight;
          }
          else if (loc.Y < this.CPs[CPRect.TopLeft].Loc.Y) // BottomLeft在TopRight的上方
          {
            this.CPs[CPRect.BottomRight].Loc.Y = this.CPs[CPRect.TopLeft].Loc.Y;
            ixCP = CPRect.TopLeft;
          }
          // For this handle the top-right corner is the anchor, so only the bottom edge or the
          // left edge is adjusted.
          if (this.IsLockAspectRatio)
          {
            float width = this.CPs[CPRect.BottomRight].Loc.X - this.CPs[CPRect.TopLeft].Loc.X;
            float height = this.CPs[CPRect.BottomRight].Loc.Y - this.CPs[CPRect.TopLeft].Loc.Y;
            if (_aspectRatio > 1 || (_aspectRatio == 1 && width > height))
              this.CPs[CPRect.BottomRight].Loc.Y = this.CPs[CPRect.TopLeft].Loc.Y + width / _aspectRatio;
            else if (_aspectRatio < 1 || (_aspectRatio == 1 && height > width))
              this.CPs[CPRect.TopLeft].Loc.X = this.CPs[CPRect.BottomRight].Loc.X - height * _aspectRatio;
          }
          break;
        case CPRect.BottomMiddle:
          if (loc.Y > this.CPs[CPRect.TopLeft].Loc.Y) // BottomMiddle在TopLeft的下方
            this.CPs[CPRect.BottomRight].Loc.Y = loc.Y;
          else // BottomMiddle在TopLeft的上方
          {
            this.CPs[CPRect.BottomRight].Loc.Y = this.CPs[CPRect.TopLeft].Loc.Y;
            ixCP = CPRect.TopMiddle;
          }
          if (this.IsLockAspectRatio)
          {
            // This mirrors TopMiddle: the width follows the new height and stays centred on the
            // old horizontal midpoint.
            float span = (this.CPs[CPRect.BottomRight].Loc.Y - this.CPs[CPRect.TopLeft].Loc.Y) * (_aspectRatio / 2);
            float midValue = (this.CPs[CPRect.TopLeft].Loc.X + this.CPs[CPRect.BottomRight].Loc.X) / 2;
            this.CPs[CPRect.TopLeft].Loc.X = midValue - span;
            this.CPs[CPRect.BottomRight].Loc.X = midValue + span;
          }
          break;
        case CPRect.BottomRight:
          if (loc.X >= this.CPs[CPRect.TopLeft].Loc.X && loc.Y >= this.CPs[CPRect.TopLeft].Loc.Y) // BottomRight在TopLeft的右下方
            this.CPs[CPRect.BottomRight].Loc = loc;
          else if (loc.X < this.CPs[CPRect.TopLeft].Loc.X && loc.Y < this.CPs[CPRect.TopLeft].Loc.Y) // BottomRight在TopLeft的左上方
          {
            this.CPs[CPRect.BottomRight].Loc = this.CPs[CPRect.TopLeft].Loc;
            ixCP = CPRect.TopLeft;
          }
          else if (loc.X < this.CPs[CPRect.TopLeft].Loc.X) // BottomRight在TopLeft的左方
          {
            this.CPs[CPRect.BottomRight].Loc.X = this.CPs[CPRect.TopLeft].Loc.X;
            ixCP = CPRect.BottomLeft;
          }
          else if (loc.Y < this.CPs[CPRect.TopLeft].Loc.Y) // BottomRight在TopLeft的上方
          {
            this.CPs[CPRect.BottomRight].Loc.Y = this.CPs[CPRect.TopLeft].Loc.Y;
            ixCP = CPRect.TopRight;
          }
          // For this handle the top-left corner is the anchor, so only the bottom edge or the
          // right edge is adjusted.
          if (this.IsLockAspectRatio)
          {
            float width = this.CPs[CPRect.BottomRight].Loc.X - this.CPs[CPRect.TopLeft].Loc.X;
            float height = this.CPs[CPRect.BottomRight].Loc.Y - this.CPs[CPRect.TopLeft].Loc.Y;
            if (_aspectRatio > 1 || (_aspectRatio == 1 && width > height))
              this.CPs[CPRect.BottomRight].Loc.Y = this.CPs[CPRect.TopLeft].Loc.Y + width / _aspectRatio;
            else if (_aspectRatio < 1 || (_aspectRatio == 1 && height > width))
              this.CPs[CPRect.BottomRight].Loc.X = this.CPs[CPRect.TopLeft].Loc.X + height * _aspectRatio;
          }
          break;
      }
      // Whatever case ran, the derived points are rebuilt before the handle paths, because those
      // paths read the point positions.
      this.AdjustCPRect();
      this.UpdateCPPath();
      this.ShapeOrPathChanged();
      DC.Refresh(this);
    }

    /// <summary>
    /// 更新框架控制點的軌跡線
    /// </summary>
    protected void UpdateCPRectPath()
    {
      // The literal 8 matches CPRect.Count.
      for (int i = 0; i < 8; i++)
        this.UpdateCPPath(i);
    }

    protected override void UpdateCPPath(int ixCP)
    {
      // Edge midpoints get a square of _cpSizeF shrunk by one device pixel (1/zoom), centred on
      // the point; corners keep the base shape. An 8x8 handle size at zoom 1 gives a 7x7 square.
      if (ixCP == CPRect.TopMiddle || ixCP == CPRect.MiddleLeft || ixCP == CPRect.MiddleRight || ixCP == CPRect.BottomMiddle) // 邊界中點控制點
      {
        VObject.ControlPoint cpBlock = this.CPs[ixCP];
        cpBlock.Path.Reset();
        SizeF sizeF = _cpSizeF - new SizeF(1 / this.ZoomRatio(), 1 / this.ZoomRatio());
        cpBlock.Path.AddRectangle(new RectangleF(new PointF(this.CPs[ixCP].Loc.X - sizeF.Width / 2, this.CPs[ixCP].Loc.Y - sizeF.Height / 2), sizeF));
      }
      else
        base.UpdateCPPath(ixCP);
    }

    #endregion
  }
}
