using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Canvas2D.Object
{
  /// <summary>
  /// A frame with text and a pointer. The pointer runs from two base points on the frame's side
  /// that faces its apex, out to the apex; only the apex is dragged, and it follows the frame.
  /// </summary>
  [Serializable]
  public abstract class VCallout : VRectFrame
  {
    /// <summary>
    /// Indices of the pointer's points in CPs, after the frame handles.
    /// </summary>
    public enum CPKind { CALLOUT_LOCUS_BEGIN = CPRect.Count, CALLOUT_LOCUS_END, CALLOUT_LOCUS_APEX }

    /// <summary>
    /// The side of the frame that the pointer leaves from.
    /// </summary>
    public enum InnerCoSide { Top, Right, Bottom, Left }

    // Base points per side (InnerCoSide order) as fractions of the frame: BEGIN x, y, END x, y.
    // BEGIN is the left or upper one. On the right both lie below the middle, so that their angles
    // round the centre do not wrap past 0, which VEllipse's arc needs.
    private static readonly float[,] BaseAt = { { .375f, 0, .625f, 0 }, { 1, .5625f, 1, .75f }, { .375f, 1, .625f, 1 }, { 0, .375f, 0, .625f } };

    protected bool _calloutEnabled;
    /// <summary>
    /// Size of the text.
    /// </summary>
    protected int _maxObjImageTextsize;
    private string _text;
    private HAlignment _alignment;
    [NonSerialized] private Font _font;
    [NonSerialized] private RectangleF _textRect;

    protected VCallout(Canvas canvas, PointF loc)
      : base(canvas, loc)
    {
      _calloutEnabled = true;
      _maxObjImageTextsize = 12;
      _text = "";
      _alignment = HAlignment.Center;
      // The apex starts below the frame, a quarter of the way across.
      _cps[(int)CPKind.CALLOUT_LOCUS_APEX].LocRatio = new PointF(.25f, 1.5f);
      UpdateCPPath();
      RebuildPath();
    }

    public string Text { get { return _text; } set { _text = value ?? ""; Invalidate(); } }

    public Font Font
    {
      get
      {
        if (_font == null || _font.Size != _maxObjImageTextsize) UpdateMaxObjImageRect();
        return _font;
      }
    }

    public HAlignment Alignment { get { return _alignment; } }

    internal SizeF Stroke { get { return new SizeF(_pen.Width, _pen.Width); } }

    /// <summary>
    /// Shows the pointer and its apex handle.
    /// </summary>
    internal bool ShowPositionCP
    {
      get { return _calloutEnabled; }
      set
      {
        _calloutEnabled = value;
        UpdateCPPath();
        RebuildPath();
        Invalidate();
      }
    }

    /// <summary>
    /// Where the text is drawn: inside the frame and its border.
    /// </summary>
    public virtual RectangleF TextRectFrame
    {
      get
      {
        RectangleF rect = GetObjectRect();
        rect.Inflate(-_pen.Width, -_pen.Width);
        return rect;
      }
    }

    internal override int GetControlPointCount() { return CPRect.Count + 3; }

    protected RectangleF GetObjectRect() { return this.RectFrame; }

    /// <summary>
    /// One screen pixel in canvas units.
    /// </summary>
    protected float GetAdjustRatio() { return 1 / this.ZoomRatio(); }

    protected InnerCoSide GetInnerCoSide()
    {
      RectangleF rect = GetObjectRect();
      PointF apex = _cps[(int)CPKind.CALLOUT_LOCUS_APEX].Loc;
      float dx = (apex.X - rect.X - rect.Width / 2) / Math.Max(rect.Width, 1);
      float dy = (apex.Y - rect.Y - rect.Height / 2) / Math.Max(rect.Height, 1);
      if (Math.Abs(dx) > Math.Abs(dy)) return dx > 0 ? InnerCoSide.Right : InnerCoSide.Left;
      return dy > 0 ? InnerCoSide.Bottom : InnerCoSide.Top;
    }

    /// <summary>
    /// Adds the pointer from c0 to the apex c2 and on to c1. The flags tell whether the apex lies
    /// after c0 and before c1 along the side; the pointer is drawn the same either way.
    /// </summary>
    protected void AddCalloutLine(ref GraphicsPath path, PointF c0, PointF c1, PointF c2, bool b1, bool b2)
    {
      path.AddLines(new PointF[] { c0, c2, c1 });
    }

    /// <summary>
    /// Centres rectF on the apex.
    /// </summary>
    protected void ShiftRectByCalloutLocus(ref RectangleF rectF)
    {
      PointF apex = _cps[(int)CPKind.CALLOUT_LOCUS_APEX].Loc;
      rectF.Offset(apex.X - rectF.X - rectF.Width / 2, apex.Y - rectF.Y - rectF.Height / 2);
    }

    /// <summary>
    /// Takes the text area and font from the current shape.
    /// </summary>
    protected void UpdateMaxObjImageRect()
    {
      _textRect = this.TextRectFrame;
      if (_font == null || _font.Size != _maxObjImageTextsize)
        _font = new Font(FontFamily.GenericSansSerif, _maxObjImageTextsize);
    }

    protected void OnCpLocChange() { this.UpdateCPPath(); }

    protected void OnPropertyChanged() { this.OnChangedPath(); }

    protected void OnPenFromGraphicsPathChange() { this.UpdateBound(); }

    protected override void SetCPLocH(ref int ixCP, PointF loc)
    {
      SetCalloutCPLoc(ref ixCP, loc);
      SetCalloutHandles(GetObjectRect());
      RebuildPath();
    }

    /// <summary>
    /// Moves a frame handle, with the apex following the frame, or the apex; then puts the base
    /// points on the side that faces the apex.
    /// </summary>
    internal void SetCalloutCPLoc(ref int ixCP, PointF loc)
    {
      int apex = (int)CPKind.CALLOUT_LOCUS_APEX, begin = (int)CPKind.CALLOUT_LOCUS_BEGIN;
      if (ixCP < CPRect.Count)
      {
        base.SetCPLocH(ref ixCP, loc);
        ApplyRatiosToBounds((short)apex, apex);
      }
      else
      {
        this.ConstraintCPLoc(ref loc);
        _cps[apex].Loc = loc;
      }
      RectangleF rect = GetObjectRect();
      int side = (int)GetInnerCoSide();
      _cps[begin].Loc = new PointF(rect.X + rect.Width * BaseAt[side, 0], rect.Y + rect.Height * BaseAt[side, 1]);
      _cps[begin + 1].Loc = new PointF(rect.X + rect.Width * BaseAt[side, 2], rect.Y + rect.Height * BaseAt[side, 3]);
    }

    /// <summary>
    /// Stores where the apex sits in rect and rebuilds the handles.
    /// </summary>
    internal void SetCalloutHandles(RectangleF rect)
    {
      int apex = (int)CPKind.CALLOUT_LOCUS_APEX;
      UpdateLocRatios(apex, apex, rect);
      this.UpdateCPPath();
    }

    protected override void UpdateCPPath(int ixCP)
    {
      if (ixCP < CPRect.Count)
        base.UpdateCPPath(ixCP);
      else
        this.MakePathCP(ixCP, _calloutEnabled && ixCP == (int)CPKind.CALLOUT_LOCUS_APEX);
    }

    internal override void Draw(Graphics g)
    {
      base.Draw(g);
      if (!_visible || _text.Length == 0) return;
      using (StringFormat format = new StringFormat(StringFormatFlags.NoClip) { Alignment = (StringAlignment)_alignment, LineAlignment = StringAlignment.Center })
      using (SolidBrush brush = new SolidBrush(_pen.Color))
        g.DrawString(_text, this.Font, brush, _textRect, format);
    }

    internal override void PaintDecorations(Graphics g)
    {
      base.PaintDecorations(g);
      DrawSelectionRectangle(g, Rectangle.Round(this.RectFrame));
    }

    /// <summary>
    /// Makes the frame taller until the text fits its width.
    /// </summary>
    protected override void ResizeToFitText()
    {
      RectangleF text = this.TextRectFrame, frame = this.RectFrame;
      if (_text.Length == 0 || text.Width < 1 || text.Height < 1) return;
      SizeF need;
      using (Bitmap bmp = new Bitmap(1, 1))
      using (Graphics g = Graphics.FromImage(bmp))
        need = g.MeasureString(_text, this.Font, (int)text.Width);
      if (need.Height <= text.Height) return;
      // The text area grows in proportion to the frame (VEllipse's is a fixed share of it).
      frame.Height += (need.Height - text.Height) * frame.Height / text.Height;
      this.RectFrame = frame;
    }

    public override string ToString()
    {
      return string.Join("|", base.ToString(), _text, _maxObjImageTextsize, _alignment, _calloutEnabled);
    }
  }
}
