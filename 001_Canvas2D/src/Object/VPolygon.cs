/*
 * Keeps a closed or open polygon as a flat list of control points: indexes 0 to 7 belong to the
 * frame, and from CPPg.Start each vertex owns three, its anchor followed by the two Bezier handles
 * of the segment leaving it. A flag per segment in _isCurves picks a Bezier or a straight line,
 * and UpdatePath turns points and flags into a GraphicsPath, either to rebuild the shape or to
 * hit-test one segment at a time. The edit entry points SetCPLocH, SetCurve, ToggleCurveAtPoint
 * and IsOpenPolygon all end in RebuildPath, so the cached path follows the points. During drawing,
 * BeginEdit turns on automatic handle placement, AddControlPoint appends vertex triples, and
 * FinishEdit, when the action completes, drops the trailing triple and restores the fill.
 */
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DrawTool;
using Helper;


namespace Canvas2D.Object {
	[System.Serializable]
	public sealed class VPolygon : VRectFrame {	// polygon or polyline(open polygon)
		/// <summary>
		/// Points per vertex: anchor plus two Bezier handles, so vertex k starts at 8 + 3k.
		/// </summary>
		protected const int NPT_LINE = 3;

		/// <summary>
		/// True only between BeginEdit and FinishEdit; UpdateCPBezier does nothing otherwise.
		/// </summary>
		protected bool _curveAutoPos = false;
		protected bool _isOpenPolygon;
		/// <summary>
		/// One flag per segment, indexed by GetIxLine; starts with two entries to match the two
		/// default vertices.
		/// </summary>
		protected List<bool> _isCurves;
		protected  FillTypes _oldFillType;   // to restore the fill type in case of converting to OpenPolygon
		[System.NonSerialized] protected Brush _cpPgBrush;
        [System.NonSerialized] protected Pen _cpPgPen;

		public VPolygon(Canvas canvas)
			: this(canvas, PointF.Empty) {
		}
		public VPolygon(Canvas canvas, PointF loc)
			: base(canvas, loc) {
			// Two segments, matching the 14 points GetControlPointCount reports before _cps exists
			// (8 frame points plus two triples).
			_isCurves = new List<bool>(new bool[2]);
			_isOpenPolygon = false;
			_lineJoin = LineJoin.Round;
			_oldFillType = FillType;
			// color for bezier CPs
			Color colorCP = Color.Blue;
			this.SetBrushPen(ref _cpPgBrush, ref _cpPgPen, colorCP);
		}

		public override bool IsFillable {
			get { return !_isOpenPolygon; }
		}

		public bool IsOpenPolygon {
			get { return _isOpenPolygon; }
			set {
				_isOpenPolygon = value;
				// The current fill is saved before being cleared, so closing the polygon again
				// brings it back.
				if (_isOpenPolygon) {
					_oldFillType = FillType;
					FillType = FillTypes.None;
				}
				else
					FillType = _oldFillType;
				RebuildPath();
				ResizeToFitPath();
				NotifyMoved();
			}
		}

		internal override int IxCPFirst {
			// Anchor of the second vertex triple (8 + 3).
			get { return 11; }
		}

		public bool IsCurve(int ixLineSegment) { return _isCurves.GetValueOrDefault(ixLineSegment); }
		
		#region Override

		public override Cursor CPCursor(int ixCP) {
			if (_canvas == null)
				return Cursors.Arrow;

			if (IsCPPolygon(ixCP))
				return FCursors.GetCurveCursor(Utilities.GetIcon(_canvas), Resources.curve1);
            return base.CPCursor(ixCP);
        }

		public void SetCurve(int ixLineSegement, bool curve) {
			_isCurves.SetValue(ixLineSegement, curve);
			RebuildPath();
			NotifyMoved();
		}

		protected override void Deserialized(StreamingContext context) {
			base.Deserialized(context);
            SetBrushPen(ref _cpPgBrush, ref _cpPgPen, Color.Blue);
		}
		internal override int AddControlPoint(PointF loc) {
			// Every segment reverts to a straight line whenever a vertex is added.
			_isCurves.Fill(false);
			// Path updates are suppressed while the three points are added one by one, then each
			// new point's CP path and the whole path are built once.
			_disableUpdatePath = true;
			for (int i = 0; i < NPT_LINE; i++) {
				base.AddControlPoint(loc);
			}
			_disableUpdatePath = false;
			for (int i = _cps.Count - NPT_LINE; i < _cps.Count; i++) {
				UpdateCPPath(i);
			}
			RebuildPath();
			return _cps.Count - NPT_LINE;
		}
		internal override void DrawVisible(Graphics g) {
			if (!_visible)
				return;

			if (_cpVisible)
				DrawCP(g, _cpPen, _cpBrush, 0, 7);
			// Anchors are always drawn; handles only when their segment is curved. In an open
			// polygon the last two handles are skipped, since no closing segment uses them.
			for (int i = 8; i < _cps.Count; i++) {
				if (!IsCPBezier(i) || IsCPInCurveLine(i)) {
					if (!_isOpenPolygon || i < _cps.Count - 2)
						DrawCP(g, _cpPgPen, _cpPgBrush, i, i);
				}
			}
		}
		internal override void BeginEdit() {
			_oldFillType = FillType;
			FillType = FillTypes.None;
			_curveAutoPos = true;
		}
		internal override void FinishEdit(object finish) {
			if (IsActionCompleted(finish)) {
				// Removes the trailing vertex triple and its curve flag, disposing each point's
				// path before dropping it.
				_isCurves.RemoveAt(_isCurves.Count - 1);
				for (int j = 0; j < NPT_LINE; j++) {
					int ixLast = _cps.Count - 1;
					_cps[ixLast].Path.Dispose();
					_cps.RemoveAt(ixLast);
				}
				UpdateCPPath(_cps.Count - NPT_LINE);
				RebuildPath();
			}
			ResetCPState();
			FillType = _oldFillType;
			_curveAutoPos = false;
		}
		internal override void ResetCPState() {
			base.ResetCPState();
			_selRectDisabled = false;
			_cpVisible = true;
		}
		internal void ToggleCurveAtPoint(PointF scrLoc) {
			if (Canvas.Action != Canvas.Actions.AddObjectCP) {
				var path = PoolPath.Extract();
				int ix = UpdatePath(ref path, true, scrLoc);
				path.Dispose();
				if (ix != -1) {
					// Flips only the segment under the point; -1 from UpdatePath means no segment
					// was hit.
					_isCurves.SetValue(ix, !IsCurve(ix));
					RebuildPath();
					UpdateBound();
					ResizeToFitPath();
				}
			}
		}

		#endregion

		internal override int GetControlPointCount() {
			// Before _cps exists, 14 is reported: 8 frame points plus two vertex triples.
			return _cps == null ? 14 : _cps.Count;
		}

		internal override void RebuildPath() {
            if (!_disableUpdatePath) {
                UpdatePath(ref _path, false, PointF.Empty);
                OnChangedPath();
                OnChangedBound();
            }
		}
		public override object Clone() {
			VPolygon clone = (VPolygon)base.Clone();
			// The CP brush and pen are not serialized, so the clone gets its own from SetBrushPen.
			clone.SetBrushPen(ref clone._cpPgBrush, ref clone._cpPgPen, Color.Blue);
			clone._lastUpdate = _lastUpdate;
			return clone;
		}

		protected override void DrawBorder(Graphics g) {
			// Draws the same outline as UpdatePath, but through GDI in NOTXOR mode, so drawing it
			// twice erases it.
			if (!_enableXORBorder || _isOpenPolygon) {
				base.DrawBorder(g);
				return;
			}

			GdiNative.BeginDraw(g, _pen, GdiNative.DrawingMode.R2_NOTXORPEN);
			GdiNative.MoveTo(_cps[CPPg.Start].Loc);
			for (int i = CPPg.Start; i < _cps.Count - NPT_LINE; i += NPT_LINE) {
				if (IsCPInCurveLine(i))
					GdiNative.BezierTo(_cps[i + 1].Loc, _cps[i + 2].Loc, _cps[i + 3].Loc);
				else
					GdiNative.LineTo(_cps[i + NPT_LINE].Loc);
			}
			if (!_isOpenPolygon) {
				if (_canvas.Action != Canvas.Actions.AddObjectCP) {
					int i = _cps.Count - NPT_LINE;
					if (IsCPInCurveLine(i)) {
						GdiNative.BezierTo(_cps[i + 1].Loc, _cps[i + 2].Loc, _cps[CPPg.Start].Loc);
					} else
						GdiNative.LineTo(_cps[CPPg.Start].Loc);
				}
			}
			g.ReleaseHdc();
		}
		/// <summary>
		/// Maps any point of a triple to its segment: points 8, 9 and 10 give 0, and 11 gives 1.
		/// </summary>
		protected int GetIxLine(int ixCP) { return (ixCP - 8) / 3; }
		protected bool IsCPInCurveLine(int ixCP) {
			return _isCurves != null && _isCurves.GetValueOrDefault(GetIxLine(ixCP));
		}
		protected bool IsCPPolygon(int ixCP) { return ixCP >= CPPg.Start; }
		protected bool IsCPBezier(int ixCP) {
			// True for handles only: for 9, integer division gives 0 while float gives 0.33, so
			// they differ; for 11 both give 1.
			return IsCPPolygon(ixCP) && (ixCP - CPPg.Start) / NPT_LINE != (ixCP - CPPg.Start) / (float)NPT_LINE;
		}
		protected override void ResizeToFitText() {
		}

		protected override void SetCPLocH(ref int ixCP, PointF loc) {
			if (IsCPPolygon(ixCP)) {
				_cps[ixCP].Loc = loc;
				// When this returns true, the ratios of all polygon points and the bound are
				// recomputed; otherwise only the moved point's ratio is updated and its
				// neighbouring handles are repositioned.
				bool total = NeedUpdateTotalBezierPath(CPPg.Start, _cps.Count - NPT_LINE, NPT_LINE);

				RectangleF oldBound = this.Bound;
				if (total) {
					UpdateLocRatios(CPPg.Start, _cps.Count - 1, oldBound);
					UpdateBound();
				}
				else {
					UpdateLocRatios(ixCP, ixCP, oldBound);
					UpdateCPBezier(ixCP);
				}

				UpdateCPPath(ixCP);
				RebuildPath();
				// Hides the selection rectangle and frame points while a polygon point is being
				// dragged; ResetCPState restores them.
				_selRectDisabled = true;
				_cpVisible = false;
				NotifyMoved();
			}
			else {
				base.SetCPLocH(ref ixCP, loc);
				// A frame handle moved: the polygon points are placed again from their stored
				// ratios via ApplyRatiosToBounds.
				ApplyRatiosToBounds(CPPg.Start, _cps.Count - 1);
				UpdateBound();
				RebuildPath();
			}
		}
		protected void UpdateCPBezier(int ixCPMoved) {
			if (!_curveAutoPos || IsCPBezier(ixCPMoved))
				return;

			int ixCP1;                      // first bezier CP
			int ixCP2;                      // second bezier CP
			int ixCP0;                      // anchor CP
			int ixCPA;                      // anchor line CP

			// previous line segment
			ixCP1 = ixCPMoved == CPPg.Start ? _cps.Count - 2 : ixCPMoved - 2;
			ixCP2 = ixCP1 + 1;
			ixCP0 = ixCP1 - 1;
			ixCPA = ixCPMoved;
			_cps[ixCP1].Loc.X = _cps[ixCPA].Loc.X;
			_cps[ixCP1].Loc.Y = _cps[ixCP0].Loc.Y;
			UpdateCPPath(ixCP1);
			_cps[ixCP2].Loc.X = _cps[ixCP0].Loc.X;
			_cps[ixCP2].Loc.Y = _cps[ixCPA].Loc.Y;
			UpdateCPPath(ixCP2);

			// next line segment
			ixCP1 = ixCPMoved + 1;
			ixCP2 = ixCP1 + 1;
			ixCP0 = ixCPMoved;
			// Moving the last vertex takes CPPg.Start as the next anchor.
			ixCPA = ixCPMoved + NPT_LINE == _cps.Count ? CPPg.Start : ixCPMoved + NPT_LINE;
			_cps[ixCP1].Loc.X = _cps[ixCPA].Loc.X;
			_cps[ixCP1].Loc.Y = _cps[ixCP0].Loc.Y;
			UpdateCPPath(ixCP1);
			_cps[ixCP2].Loc.X = _cps[ixCP0].Loc.X;
			_cps[ixCP2].Loc.Y = _cps[ixCPA].Loc.Y;
			UpdateCPPath(ixCP2);
		}
		protected override void UpdateCPPath(int ixCP) {
			if (IsCPPolygon(ixCP))
				MakePathCP(ixCP, !IsCPBezier(ixCP) || IsCPInCurveLine(ixCP));
			else
				base.UpdateCPPath(ixCP);
		}
		protected int UpdatePath(ref GraphicsPath path, bool getIxLineSegment, PointF loc) {
			path.Reset();
			var pen = _pen.Clone() as Pen;
			try {
				// Widening the test pen to at least 10 makes thin outlines easier to hit.
				if (pen.Width < 10) {
					pen.Width = 10;
				}
				for (int i = CPPg.Start; i < _cps.Count - NPT_LINE; i += 3) {
					if (IsCPInCurveLine(i))
						path.AddBezier(_cps[i].Loc, _cps[i + 1].Loc,
							_cps[i + 2].Loc, _cps[i + 3].Loc);
					else
						path.AddLine(_cps[i].Loc, _cps[i + NPT_LINE].Loc);

					if (getIxLineSegment) {
						if (path.IsOutlineVisible(loc, pen))
							return GetIxLine(i);
						// In hit-test mode, each segment is tested on its own.
						path.Reset();
					}
				}
				if (!_isOpenPolygon) {
					// While vertices are still being added on the canvas, the closing segment is
					// left out.
					if (_canvas == null || _canvas.Action != Canvas.Actions.AddObjectCP) {
						int i = _cps.Count - NPT_LINE;
						if (IsCPInCurveLine(i)) {
							path.AddBezier(_cps[i].Loc, _cps[i + 1].Loc, _cps[i + 2].Loc, _cps[CPPg.Start].Loc);
						}
						else {
							path.AddLine(_cps[i].Loc, _cps[CPPg.Start].Loc);
						}
						if (getIxLineSegment) {
							if (path.IsOutlineVisible(loc, pen))
								return GetIxLine(i);
						}
						else
							path.CloseFigure();
					}
				}
			}
			finally {
				if (pen != null) {
					pen.Dispose();
				}
			}
			return -1;
		}

		public struct CPPg {
			public const int Start = 8;
		}
	}
}
