using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using CPRect = Canvas2D.Object.VRectFrame.CPRect;

namespace Canvas2D.Object
{
  /// <summary>
  /// Base of every object on the canvas. Geometry is kept in unzoomed canvas coordinates in the
  /// control points (CPs): 0 to 7 are the frame handles of VRectFrame.CPRect, and subclasses add
  /// their own points after them.
  /// </summary>
  [Serializable]
  public abstract class VObject : ICloneable, IDisposable
  {
    public enum FillTypes { None, Solid, Highlight, Zoom, Blur }

    public enum HAlignment { Left, Center, Right }

    [Serializable]
    public class ControlPoint
    {
      public PointF Loc;
      /// <summary>
      /// Where the point sits inside its object's frame, as fractions of the frame's size.
      /// </summary>
      public PointF LocRatio;
      /// <summary>
      /// The handle drawn and hit-tested for the point; empty while the handle is hidden.
      /// </summary>
      [NonSerialized] public GraphicsPath Path;
    }

    /// <summary>
    /// Handle size in screen pixels, whatever the zoom.
    /// </summary>
    protected const float CPSize = 7;
    private const float HitTolerance = 6;
    private const float ZoomFactor = 2;
    private const int BlurRadius = 6;
    private const int HighlightAlpha = 110;
    // Positions of the eight frame handles inside the frame, in CPRect order.
    private static readonly PointF[] FrameAt = { new PointF(0, 0), new PointF(.5f, 0), new PointF(1, 0), new PointF(0, .5f), new PointF(1, .5f), new PointF(0, 1), new PointF(.5f, 1), new PointF(1, 1) };

    [NonSerialized] protected Canvas _canvas;
    /// <summary>
    /// Moves and handle drags are kept inside the canvas.
    /// </summary>
    protected bool _confined;
    [NonSerialized] protected Brush _cpBrush;
    [NonSerialized] protected Pen _cpPen;
    protected List<ControlPoint> _cps;
    protected SizeF _cpSizeF;
    protected bool _cpVisible;
    protected bool _disableUpdatePath;
    /// <summary>
    /// Draws the border with GdiNative's ROP drawing. Nothing sets it, so it stays false.
    /// </summary>
    protected bool _enableXORBorder;
    [NonSerialized] protected bool _isDrawToBitmap;
    /// <summary>
    /// When the shape last changed.
    /// </summary>
    protected DateTime _lastUpdate;
    protected LineJoin _lineJoin;
    [NonSerialized] protected GraphicsPath _path;
    protected Pen _pen;
    protected Brush _brush;
    protected bool _selected;
    protected float _textureImageRatio;
    protected bool _visible;
    protected FillTypes _fillType;
    protected bool _borderVisible;

    private bool _highlighted;
    private bool _hideCPs;
    private bool _visibleInCanvas;
    private bool _fillEnabled;
    private float _opacity;
    private bool _isDirty;
    private Rectangle _bound;
    // The background under the object, magnified or blurred, for the Zoom and Blur fills.
    [NonSerialized] private Bitmap _cache;
    [NonSerialized] private RectangleF _drawnBounds;

    protected VObject(Canvas canvas, PointF loc)
    {
      _canvas = canvas;
      Id = ParentId = -1;
      _visible = _visibleInCanvas = _cpVisible = _confined = _fillEnabled = _borderVisible = true;
      _fillType = FillTypes.Solid;
      _opacity = 1;
      _textureImageRatio = 1;
      _pen = new Pen(Color.Black, 2);
      _brush = new SolidBrush(Color.White);
      SetBrushPen(ref _cpBrush, ref _cpPen, Color.Black);
      _path = new GraphicsPath();
      // Read before _cps exists: VPolygon then reports its initial number of points.
      int count = GetControlPointCount();
      _cps = new List<ControlPoint>(count);
      for (int i = 0; i < count; i++)
        _cps.Add(new ControlPoint { Loc = loc, Path = new GraphicsPath() });
      UpdateCPPath();
    }

    #region Properties

    public int Id { get; set; }
    /// <summary>
    /// Id of the group (VContainer) the object was put in, or -1.
    /// </summary>
    public int ParentId { get; set; }
    /// <summary>
    /// Position in the canvas's object list, 0 at the back.
    /// </summary>
    public int ZOrder { get; set; }
    internal object Tag { get; set; }
    [NonSerialized] private VObject _replacedObj;
    /// <summary>
    /// The object that this style preview stands in for: the preview takes its place and its id.
    /// </summary>
    internal VObject ReplacedObj { get { return _replacedObj; } set { _replacedObj = value; if (value != null) { CopyGeometry(value); Id = value.Id; } } }

    internal virtual Canvas Canvas { get { return _canvas; } set { _canvas = value; } }
    /// <summary>
    /// Moves and handle drags are kept inside the canvas; a group passes this on to its objects.
    /// </summary>
    internal virtual bool Confined { get { return _confined; } set { _confined = value; } }
    protected List<ControlPoint> CPs { get { return _cps; } }

    public bool Selected { get { return _selected; } set { if (_selected != value) { _selected = value; Invalidate(); } } }
    /// <summary>
    /// The mouse is over the object.
    /// </summary>
    internal bool Highlighted { get { return _highlighted; } set { if (_highlighted != value) { _highlighted = value; Invalidate(); } } }
    public bool Visible { get { return _visible; } set { _visible = value; Invalidate(); } }
    /// <summary>
    /// False once the object has been taken off the canvas.
    /// </summary>
    internal bool VisibleInCanvas { get { return _visibleInCanvas; } set { _visibleInCanvas = value; } }
    internal bool HideCPs { get { return _hideCPs; } set { _hideCPs = value; } }
    internal bool ShowCPs { get { return !_hideCPs; } }
    /// <summary>
    /// The fill drawn from the background is rebuilt at the next Draw.
    /// </summary>
    internal bool IsDirty { get { return _isDirty; } set { _isDirty = value; } }
    internal bool IsCreating { get; set; }
    internal bool IsMoving { get; set; }
    internal bool IsResizing { get; set; }
    internal bool IsMovable { get { return _visible; } }
    internal bool IsResizable { get { return _visible && !_hideCPs; } }
    /// <summary>
    /// Setting Size keeps the frame's proportions: the height follows the width.
    /// </summary>
    internal bool MaintainRatio { get; set; }
    internal virtual int IxCPFirst { get { return CPRect.BottomRight; } }

    public bool FillEnabled { get { return _fillEnabled; } set { _fillEnabled = value; Changed(); Invalidate(); } }
    public FillTypes FillType { get { return _fillType; } set { _fillType = value; Changed(); Invalidate(); } }
    /// <summary>
    /// Opacity of the Solid and Highlight fills, from 0 (clear) to 1.
    /// </summary>
    public float Opacity { get { return _opacity; } set { _opacity = Math.Max(0, Math.Min(1, value)); Invalidate(); } }
    public Color BorderColor { get { return _pen.Color; } set { _pen.Color = value; Invalidate(); } }
    public float BorderWidth { get { return _pen.Width; } set { _pen.Width = value; UpdateBound(); Invalidate(); } }
    public DashStyle BorderDash { get { return _pen.DashStyle; } set { _pen.DashStyle = value; Invalidate(); } }
    public bool BorderVisible { get { return _borderVisible; } set { _borderVisible = value; Invalidate(); } }

    internal RectangleF Area { get { return GetObjBoundRectF(false); } }
    /// <summary>
    /// The drawn area, rounded; UpdateBound recomputes it.
    /// </summary>
    public Rectangle Bound { get { return _bound; } }
    public PointF Location { get { return RectFrame.Location; } set { MoveH(value, false); } }
    public SizeF Size
    {
      get { return RectFrame.Size; }
      set
      {
        RectangleF frame = RectFrame;
        if (MaintainRatio && frame.Width > 0) value.Height = value.Width * frame.Height / frame.Width;
        Resize(value);
      }
    }
    public abstract RectangleF RectFrame { get; set; }
    public abstract bool IsFillable { get; }

    #endregion

    #region Abstract and virtual members

    public abstract void Resize(SizeF sizeF);
    public abstract void RestoreTextureImageAspectRatio();
    public abstract Cursor Cursor();
    public abstract Cursor CPCursor(int ixCP);
    internal abstract int GetControlPointCount();
    /// <summary>
    /// Draws the handles of a selected object.
    /// </summary>
    internal abstract void DrawVisible(Graphics g);
    protected abstract void MoveH(PointF loc, bool useOuter);
    protected abstract void MoveH(ref SizeF offset);
    protected abstract void SetCPLocH(ref int ixCP, PointF loc);

    public virtual void CopyGeometry(VObject obj) { RectFrame = obj.RectFrame; }

    internal virtual void BeginEdit() { IsCreating = true; }

    internal virtual void FinishEdit(object finish)
    {
      IsCreating = false;
      ResetCPState();
    }

    internal virtual void ResetCPState()
    {
      _cpVisible = true;
      IsMoving = IsResizing = false;
      UpdateCPPath();
    }

    /// <summary>
    /// Adds a point at loc and returns its index.
    /// </summary>
    internal virtual int AddControlPoint(PointF loc)
    {
      _cps.Add(new ControlPoint { Loc = loc, Path = new GraphicsPath() });
      int ix = _cps.Count - 1;
      if (!_disableUpdatePath)
      {
        UpdateCPPath(ix);
        RebuildPath();
      }
      return ix;
    }

    /// <summary>
    /// Rebuilds the shape path from the points: the frame rectangle unless a subclass draws another
    /// shape.
    /// </summary>
    internal virtual void RebuildPath()
    {
      _path.Reset();
      _path.AddRectangle(RectFrame);
      OnChangedPath();
      RefreshBound();
    }

    protected virtual void ResizeToFitText() { }

    /// <summary>
    /// Lets a subclass move the area that the Zoom fill magnifies.
    /// </summary>
    protected virtual void AdjustRectRadialGradient(ref RectangleF rectF) { }

    public virtual object Clone()
    {
      // A round trip through the formatter, as saving does, so that no list, path, pen or brush is
      // shared with the copy.
      using (MemoryStream stream = new MemoryStream())
      {
        BinaryFormatter formatter = new BinaryFormatter(Canvas.CreateSurrogateSelector(), new StreamingContext(StreamingContextStates.Clone));
        formatter.Serialize(stream, this);
        stream.Position = 0;
        VObject clone = (VObject)formatter.Deserialize(stream);
        clone.Canvas = _canvas;
        clone._lastUpdate = DateTime.Now;
        return clone;
      }
    }

    public virtual void Dispose()
    {
      _pen.Dispose();
      _brush.Dispose();
      _cpPen.Dispose();
      _cpBrush.Dispose();
      _path.Dispose();
      foreach (ControlPoint cp in _cps) cp.Path?.Dispose();
      _cache?.Dispose();
      _cache = null;
    }

    /// <summary>
    /// The object's geometry and style; the canvas compares undo snapshots by it.
    /// </summary>
    public override string ToString()
    {
      return string.Join("|", GetType().Name, Id, ParentId, ZOrder, _visible, _fillEnabled, _fillType, _opacity, _borderVisible,
        _pen.Color.ToArgb(), _pen.Width, _pen.DashStyle, ((SolidBrush)_brush).Color.ToArgb(), _lineJoin, _path.PointCount,
        string.Join(";", _cps.Select(cp => cp.Loc)));
    }

    [OnDeserialized]
    private void OnDeserialized(StreamingContext context) { Deserialized(context); }

    /// <summary>
    /// Rebuilds what is not saved: the paths and the handle pen and brush.
    /// </summary>
    protected virtual void Deserialized(StreamingContext context)
    {
      _path = new GraphicsPath();
      foreach (ControlPoint cp in _cps) cp.Path = new GraphicsPath();
      SetBrushPen(ref _cpBrush, ref _cpPen, Color.Black);
      UpdateCPPath();
      RebuildPath();
      RefreshBound();
    }

    #endregion

    #region Drawing

    internal virtual void Draw(Graphics g)
    {
      if (!_visible || !_visibleInCanvas) return;
      _isDrawToBitmap = _canvas != null && (_canvas.DrawMode == Canvas.DrawModes.Flatten || _canvas.DrawMode == Canvas.DrawModes.SaveImage);
      if (_fillEnabled && IsFillable) DrawFill(g);
      if (_borderVisible) DrawBorder(g);
      _drawnBounds = GetObjBoundRectF(false);
      _isDirty = false;
    }

    private void DrawFill(Graphics g)
    {
      if (_fillType == FillTypes.Solid || _fillType == FillTypes.Highlight)
      {
        // Highlight is a translucent marker over whatever lies below.
        Color color = _fillType == FillTypes.Solid ? ((SolidBrush)_brush).Color : Color.FromArgb(HighlightAlpha, Color.Yellow);
        using (SolidBrush brush = new SolidBrush(Color.FromArgb((int)(color.A * _opacity), color)))
          g.FillPath(brush, _path);
        return;
      }
      if (!NeedsBackground() || _canvas == null || _canvas.DisplayImage == null) return;
      RectangleF rect = _path.GetBounds();
      if (_cache == null || _isDirty || IsMoving || IsResizing)
      {
        Image img = _canvas.DisplayImage;
        RectangleF back = _canvas.BackImageBounds, src = rect;
        if (_fillType == FillTypes.Zoom)
        {
          // The middle 1/ZoomFactor of the area is shown over the whole area.
          src.Inflate(-rect.Width * (1 - 1 / ZoomFactor) / 2, -rect.Height * (1 - 1 / ZoomFactor) / 2);
          AdjustRectRadialGradient(ref src);
        }
        if (back.Width <= 0 || back.Height <= 0) return;
        float sx = img.Width / back.Width, sy = img.Height / back.Height;
        Rectangle px = Rectangle.Round(new RectangleF((src.X - back.X) * sx, (src.Y - back.Y) * sy, src.Width * sx, src.Height * sy));
        if (px.Width < 1 || px.Height < 1) return;
        _cache?.Dispose();
        // Radius 0 copies the pixels as they are.
        _cache = Canvas.GaussianBlur(img, _fillType == FillTypes.Blur ? BlurRadius : 0, px);
      }
      GraphicsState gs = g.Save();
      g.SetClip(_path, CombineMode.Intersect);
      g.DrawImage(_cache, rect);
      g.Restore(gs);
    }

    protected virtual void DrawBorder(Graphics g)
    {
      _pen.LineJoin = _lineJoin;
      g.DrawPath(_pen, _path);
    }

    /// <summary>
    /// Draws the selection and hover marks over the object, in a graphics zoomed as the canvas is.
    /// </summary>
    internal void DrawSelLines(Graphics g)
    {
      if (!_visible) return;
      if (_cpSizeF.Width != CPSize / ZoomRatio()) UpdateCPPath();
      PaintDecorations(g);
      if (_selected && !_hideCPs) DrawVisible(g);
    }

    internal virtual void PaintDecorations(Graphics g)
    {
      if (!_highlighted || _selected) return;
      using (Pen pen = new Pen(SystemColors.Highlight, 0))
        g.DrawPath(pen, _path);
    }

    /// <summary>
    /// Sets g to the canvas zoom, in which the handles are drawn.
    /// </summary>
    protected void TransformInit(Graphics g)
    {
      g.ResetTransform();
      g.ScaleTransform(ZoomRatio(), ZoomRatio());
    }

    protected void DrawCP(Graphics g, Pen pen, Brush brush, int ixStart, int ixEnd)
    {
      for (int i = ixStart; i <= ixEnd && i < _cps.Count; i++)
      {
        GraphicsPath path = _cps[i].Path;
        if (path.PointCount == 0) continue;
        g.FillPath(brush, path);
        g.DrawPath(pen, path);
      }
    }

    /// <summary>
    /// Draws every handle that is shown: its fill, then its outline.
    /// </summary>
    protected void DrawToBitmapStep1And2(Graphics g) { DrawCP(g, _cpPen, _cpBrush, 0, _cps.Count - 1); }

    protected void SetBrushPen(ref Brush brush, ref Pen pen, Color color)
    {
      brush = new SolidBrush(Color.White);
      pen = new Pen(color, 0);
    }

    internal void Invalidate()
    {
      if (_canvas != null) _canvas.ImageBox.Invalidate();
    }

    #endregion

    #region Control points and bounds

    protected void UpdateCPPath()
    {
      float size = CPSize / ZoomRatio();
      _cpSizeF = new SizeF(size, size);
      for (int i = 0; i < _cps.Count; i++) UpdateCPPath(i);
    }

    protected virtual void UpdateCPPath(int ixCP) { MakePathCP(ixCP, true); }

    protected void MakePathCP(int ixCP, bool visible)
    {
      ControlPoint cp = _cps[ixCP];
      cp.Path.Reset();
      if (visible) cp.Path.AddRectangle(new RectangleF(cp.Loc.X - _cpSizeF.Width / 2, cp.Loc.Y - _cpSizeF.Height / 2, _cpSizeF.Width, _cpSizeF.Height));
    }

    internal void UpdateCPs(bool show)
    {
      _hideCPs = !show;
      UpdateCPPath();
    }

    /// <summary>
    /// Moves point ixCP to loc. The index may change, e.g. when a frame handle is dragged past the
    /// opposite side.
    /// </summary>
    internal void SetCPLoc(ref int ixCP, PointF loc) { SetCPLocH(ref ixCP, loc); }

    protected void SetCPLoc(int ixCP, PointF loc) { SetCPLocH(ref ixCP, loc); }

    /// <summary>
    /// Keeps loc inside the canvas while the object is confined.
    /// </summary>
    protected void ConstraintCPLoc(ref PointF loc)
    {
      if (!_confined || _canvas == null) return;
      SizeF size = CanvasSize();
      loc.X = Math.Max(0, Math.Min(loc.X, size.Width));
      loc.Y = Math.Max(0, Math.Min(loc.Y, size.Height));
    }

    /// <summary>
    /// Whether the hit is on a handle (ixCP) or on the object (ixCP -1). Handles count only on a
    /// selected object.
    /// </summary>
    internal bool IsHit(PointF loc, out int ixCP)
    {
      ixCP = -1;
      if (!_visible || !_visibleInCanvas) return false;
      if (_selected && !_hideCPs)
        for (int i = _cps.Count - 1; i >= 0; i--)
          if (_cps[i].Path.IsVisible(loc))
          {
            ixCP = i;
            return true;
          }
      if (IsFillable && _path.IsVisible(loc)) return true;
      using (Pen pen = new Pen(Color.Black, Math.Max(_pen.Width, HitTolerance / ZoomRatio())))
        return _path.IsOutlineVisible(loc, pen);
    }

    internal Region GetRegion() { return new Region(_path); }

    /// <summary>
    /// The path's bounds; without useGetBounds the frame is included. The pen's half width is
    /// added unless ignorePenWidth.
    /// </summary>
    public virtual RectangleF GetObjBoundRectF(bool useGetBounds, bool ignorePenWidth)
    {
      RectangleF rect = _path.PointCount > 0 ? _path.GetBounds() : RectFrame;
      if (!useGetBounds) rect = RectangleF.Union(rect, RectFrame);
      if (!ignorePenWidth) rect.Inflate(_pen.Width / 2, _pen.Width / 2);
      return rect;
    }

    internal RectangleF GetObjBoundRectF(bool useGetBounds) { return GetObjBoundRectF(useGetBounds, false); }

    /// <summary>
    /// Recomputes Bound and returns the drawn area. A polygon first has its frame fitted round its
    /// points.
    /// </summary>
    internal RectangleF UpdateBound()
    {
      if (this is VPolygon) ResizeToFitPath();
      RefreshBound();
      return GetObjBoundRectF(false);
    }

    // An object with no size yet, such as a template, has no bound.
    private void RefreshBound() { _bound = RectFrame.Size.IsEmpty ? Rectangle.Empty : Rectangle.Round(GetObjBoundRectF(false)); }

    /// <summary>
    /// Where the object was last drawn.
    /// </summary>
    internal RectangleF GetClipBounds() { return _drawnBounds; }

    /// <summary>
    /// Fits the frame handles round the shown points past them (a polygon's vertices and the handles
    /// of its curves) and stores where each point sits in the new frame.
    /// </summary>
    protected void ResizeToFitPath()
    {
      RectangleF rect = RectangleF.Empty;
      bool any = false;
      for (int i = CPRect.Count; i < _cps.Count; i++)
      {
        if (_cps[i].Path.PointCount == 0) continue;
        RectangleF pt = new RectangleF(_cps[i].Loc, SizeF.Empty);
        rect = any ? RectangleF.Union(rect, pt) : pt;
        any = true;
      }
      if (!any) return;
      for (int i = 0; i < CPRect.Count; i++)
      {
        _cps[i].Loc = new PointF(rect.X + rect.Width * FrameAt[i].X, rect.Y + rect.Height * FrameAt[i].Y);
        UpdateCPPath(i);
      }
      Set4dPoints();
    }

    /// <summary>
    /// Whether the points ixStart, ixStart + inc, .. ixEnd no longer span the frame exactly, so that
    /// the frame and every point's place in it must be updated.
    /// </summary>
    protected bool NeedUpdateTotalBezierPath(int ixStart, int ixEnd, int inc)
    {
      RectangleF rect = new RectangleF(_cps[ixStart].Loc, SizeF.Empty);
      for (int i = ixStart + inc; i <= ixEnd; i += inc) rect = RectangleF.Union(rect, new RectangleF(_cps[i].Loc, SizeF.Empty));
      return rect != RectFrame;
    }

    protected void ShapeOrPathChanged() { RebuildPath(); }

    protected void OnChangedPath() { Changed(); }

    protected void OnChangedBound() { RefreshBound(); }

    protected void NotifyMoved()
    {
      Changed();
      Invalidate();
    }

    private void Changed()
    {
      _isDirty = true;
      _lastUpdate = DateTime.Now;
    }

    #endregion

    #region Moving and sizing

    internal void Move(SizeF offset) { MoveH(ref offset); }

    /// <summary>
    /// The offset comes back clamped when the object is confined to the canvas.
    /// </summary>
    internal void Move(ref SizeF offset) { MoveH(ref offset); }

    /// <summary>
    /// Collapses the object onto loc, from where it is drawn out.
    /// </summary>
    internal void CreateAt(PointF loc)
    {
      foreach (ControlPoint cp in _cps) cp.Loc = loc;
      UpdateSize();
    }

    internal void UpdateSize()
    {
      UpdateCPPath();
      RebuildPath();
      UpdateBound();
    }

    internal void AdjustSize(bool fitText)
    {
      if (fitText) ResizeToFitText();
      Invalidate();
    }

    internal RectangleF GetOriginalLocation() { return RectFrame; }

    /// <summary>
    /// Lays every point out again from the frame, as a drag of the bottom-right handle to where it
    /// already is does.
    /// </summary>
    internal void Set2dPoints()
    {
      int ixCP = CPRect.BottomRight;
      SetCPLocH(ref ixCP, _cps[ixCP].Loc);
    }

    /// <summary>
    /// Moves a confined object back inside a canvas of canvasSize, then lays its points out again.
    /// </summary>
    internal void Set2dPoints(Size canvasSize)
    {
      RectangleF frame = RectFrame;
      SizeF offset = new SizeF(Math.Max(Math.Min(0, canvasSize.Width - frame.Right), -frame.Left), Math.Max(Math.Min(0, canvasSize.Height - frame.Bottom), -frame.Top));
      if (_confined && !offset.IsEmpty) MoveH(ref offset);
      Set2dPoints();
    }

    /// <summary>
    /// Stores where each point past the frame handles sits in the frame (LocRatio).
    /// </summary>
    internal void Set4dPoints()
    {
      ((VRectFrame)this).UpdateLocRatios(CPRect.Count, _cps.Count - 1, RectFrame);
    }

    internal bool IsAspectRatioPreserved() { return this is VRectFrame frame && frame.IsLockAspectRatio; }

    #endregion

    #region State

    internal void Initialize()
    {
      _isDirty = true;
      ResetCPState();
      RebuildPath();
    }

    protected bool IsActionCompleted(object finish) { return finish is bool done && done; }

    internal bool IsSavingOrTransforming()
    {
      return IsCreating || IsMoving || IsResizing || (_canvas != null && _canvas.DrawMode == Canvas.DrawModes.SaveImage);
    }

    internal bool NeedsBackground() { return _fillEnabled && (_fillType == FillTypes.Zoom || _fillType == FillTypes.Blur); }

    /// <summary>
    /// The object shows the background under it, so moving it changes more than its old and new
    /// areas: the canvas repaints all.
    /// </summary>
    internal bool AvoidClear() { return NeedsBackground(); }

    /// <summary>
    /// Starts (true) or ends (false) a live move or resize; while it lasts, the background fill is
    /// rebuilt at every draw.
    /// </summary>
    internal void ProcessOtherProcs(bool live)
    {
      IsMoving = live && _canvas != null && _canvas.Action == Canvas.Actions.MoveObjects;
      IsResizing = live && !IsMoving;
      _isDirty = true;
    }

    internal bool IsCovered(VObject obj) { return obj != null && obj != this && obj.Bound.IntersectsWith(_bound); }

    /// <summary>
    /// Marks the object as the snapshot that is added at the end of buffer.
    /// </summary>
    internal void SetBuffer(List<VObject> buffer) { SetBufferIndex(buffer, buffer.Count); }

    /// <summary>
    /// Marks the object as (a copy of) snapshot ix of buffer: it carries no live state, and its fill
    /// is rebuilt when next drawn.
    /// </summary>
    internal void SetBufferIndex(List<VObject> buffer, int ix)
    {
      _highlighted = false;
      IsCreating = IsMoving = IsResizing = false;
      _isDirty = true;
    }

    internal List<VObject> ToList() { return new List<VObject> { this }; }

    protected object DocumentRectChangeID() { return Id; }

    protected float ZoomRatio() { return _canvas == null ? 1 : _canvas.ZoomRatio; }

    private SizeF CanvasSize()
    {
      System.Drawing.Size size = _canvas.ImageBox.ClientSize;
      return new SizeF(size.Width / ZoomRatio(), size.Height / ZoomRatio());
    }

    #endregion
  }
}
