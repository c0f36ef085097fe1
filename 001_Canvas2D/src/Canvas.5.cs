/*
 * Handles the canvas's mouse-move, mouse-up and paint events, and the helpers they rely on. A
 * press sets _action, and each mouse move then dispatches on it: it highlights the object under
 * the cursor, pans, draws a rubber-band selection, moves, adds or resizes objects, or shifts the
 * background image, collecting the old and new bound rectangles that are invalidated afterwards.
 * Dragging near the control's edge starts scrollTimer, whose tick scrolls by the step stored in
 * its Tag until a later move or the release stops it. Mouse-up finishes the action, marks objects
 * dirty, raises the completion events and returns _action to None, except while polygon points are
 * being added. Paint draws the cached bitmap scaled to the control, then selection lines and the
 * rubber band under a zoom transform; other helpers keep z-order insertion, undo/redo trimming,
 * coverage tracking for processed fill types and object rescaling.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Canvas2D.Object;

namespace Canvas2D
{
    /// <summary>
    /// Contains the Canvas object.
    /// </summary>
    public sealed partial class Canvas: UserControl
    {
        /// <summary>
        /// Works mostly in unzoomed canvas coordinates. _oldLoc is the last handled canvas point,
        /// except that SelectObjects keeps it as the band's anchor and MoveObjects advances it only
        /// by the distance actually applied.
        /// </summary>
        protected void picCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            PointF pt;
            SizeF size;

            // Do not set curors while SaveImage is running.
            if (_isSaving) {
                // While saving, the wait cursor is the only effect of a mouse move; nothing else
                // is processed.
                Cursor = Cursors.WaitCursor;
                return;
            }

            // curLoc is the unzoomed position with fractions; actLoc rounds it to whole canvas
            // pixels, so motion that rounds to the same pixel is ignored in the object actions
            // below.
            PointF curLoc = ToUnzoomedPoint(e.Location);
            Point actLoc = Point.Round(curLoc);

            // Pan and None compare raw ImageBox coordinates against _oldOrgLoc, while the object
            // actions compare rounded canvas points against _oldLoc.
            if (_action == Actions.Pan || _action == Actions.None) {
                // Process mouse move only when a cursor moved from previous position.
                if (e.Location == _oldOrgLoc)
                    return;
            } else {
                // Process mouse move only when a cursor moved from previous position.
                if (actLoc == _oldLoc)
                    return;
            }

            // Both regions are in unzoomed coordinates and stay empty when nothing changed, so the
            // invalidation further down then covers nothing.
            var updRegOld = RectangleF.Empty;
            var updRegNew = RectangleF.Empty;
            bool bCtl = (ModifierKeys & Keys.Control) != 0;

            switch (_action) {
                case Actions.None:
                    // Set new cursor if any object was found.
                    if (_activeTool != Tools.Pan) {
                        VObject curObj;
                        int ixCP;
                        // ixCP is the control point that was hit, or -1 when the body of the
                        // object was hit; that choice decides between the move cursor and the
                        // resize cursor below.
                        GetHitObject(curLoc, out curObj, out ixCP);
                        // Clearing every highlight before setting the new one leaves at most the
                        // single hit object highlighted after each move.
                        ClearHighlighted();
                        ImageBox.Cursor = _toolCursor;
                        if (curObj != null) {
                            curObj.Highlighted = true;
                            if (ixCP == -1)
                                ImageBox.Cursor = curObj.IsMovable ? curObj.Cursor() : Cursors.Default;
                            else
                                ImageBox.Cursor = curObj.IsResizable ? curObj.CPCursor(ixCP) : Cursors.Default;
                        } else {
                            // Ctrl over an empty spot with a background image shows the
                            // all-directions cursor, hinting that the background can be dragged.
                            if (bCtl && _backImage != null)
                                ImageBox.Cursor = Cursors.SizeAll;
                        }
                    }
                    break;
                case Actions.Pan:
                    // Scroll by the distance the cursor moved.
                    Size szDist = Size.Subtract(new Size(_oldOrgLoc), new Size(e.Location));
                    SetScrollBarValue(HorizontalScroll.Value + szDist.Width, VerticalScroll.Value + szDist.Height);
                    break;
                case Actions.SelectObjects:
                    // SelectObjectsing multi-Objects mode.

                    // Calculate rectangle region by diagonal between start and current position.
                    pt = new PointF(Math.Min(_oldLoc.X, curLoc.X), Math.Min(_oldLoc.Y, curLoc.Y));
                    size = new SizeF(Math.Abs(_oldLoc.X - curLoc.X), Math.Abs(_oldLoc.Y - curLoc.Y));
                    _selRectF = new RectangleF(pt, size);

                    // Check all objects, determine selected objects or not.
                    bool bChanged = false;
                    // Any overlap between an object's region and the band selects it; the object
                    // does not need to lie fully inside.
                    foreach (VObject o in GetActiveObjs()) {
                        using Region reg = o.GetRegion();
                        reg.Intersect(_selRectF);

                        if (reg.IsEmpty(_gCanvas)) {
                            // With Ctrl held, objects outside the band keep their state, so the
                            // band adds to the existing selection instead of replacing it.
                            if (!bCtl) {
                                // Change state to unselected outside this region.
                                if (o.Selected) {
                                    updRegOld = RectangleF.Union(updRegOld, o.GetObjBoundRectF(false));
                                    bChanged = true;
                                }
                                o.Selected = false;
                                // Raised for every object outside the band on every move,
                                // including objects that were already unselected.
                                OnObjectUnselected(o);
                            }
                        } else {
                            // Change state to selected in this region.
                            if (!o.Selected) {
                                updRegNew = RectangleF.Union(updRegNew, o.GetObjBoundRectF(false));
                                bChanged = true;
                            }
                            o.Selected = true;
                            SetSingleSelection(false);
                        }
                    }

                    // Update redraw region if state was changed.
                    if (bChanged)
                        OnSelectedObjChanged(new CanvasEventArgs(SelObjs));
                    break;
                case Actions.MoveObjects:
                    // Move object(s).
                    size = SizeF.Subtract(new SizeF(actLoc), new SizeF(_oldLoc));

                    // size is the cursor's distance from the last applied position, and sizeP2
                    // holds the distance the objects handled earlier were actually moved.
                    SizeF sizeP2 = size;

                    var lst = GetActiveObjs();

                    foreach (VObject o in SelObjs) {
                        // Objects that report AvoidClear force a repaint of the whole image box
                        // rather than of their bounds alone.
                        if (o.AvoidClear())
                            ImageBox.Invalidate();
                        if (o.FillType == VObject.FillTypes.Highlight)
                            o.ProcessOtherProcs(true);
                        else
                            o.IsDirty = o.NeedsBackground();
                        updRegOld = RectangleF.Union(updRegOld, o.GetObjBoundRectF(false));
                        // Move takes the distance by ref and may shrink it; every later object in
                        // the loop then receives the reduced distance.
                        o.Move(ref size);

                        // If the size was changed by processing, apply the difference to the selected objects processed before.
                        if (size != sizeP2) {
                            var szDiff = SizeF.Subtract(size, sizeP2);
                            foreach (VObject o2 in lst) {
                                if (!o2.Selected)
                                    continue;
                                if (o2 == o)
                                    break;
                                o2.Move(ref szDiff);
                            }
                            sizeP2 = size;
                        }

                        updRegNew = RectangleF.Union(updRegNew, o.GetObjBoundRectF(false));
                    }

                    // Advancing by the applied distance instead of jumping to actLoc keeps any
                    // blocked part of the motion in the next move's distance.
                    _oldLoc = Point.Add(_oldLoc, Size.Round(size));

                    OnSelectedObjMoving(new CanvasEventArgs(SelObjs, e));

                    break;
                case Actions.AddObject:
                    // Use _selObj as adding object.
                    SelectedObj = AddObject(actLoc);
                    _selObj.ProcessOtherProcs(true);
                    _selObj.BeginEdit();
                    OnNewObjectAdded(new CanvasEventArgs(_selObj, e));
                    _selIxCP = _selObj.IxCPFirst;

                    _action = _selObj is VPolygon ? Actions.AddObjectCP : Actions.ResizeObject;

                    BeginResize(e);

                    break;
                case Actions.ResizeObject:
                case Actions.AddObjectCP:
                    // Resize object.
                    _selObj.ProcessOtherProcs(true);
                    if (_selObj.AvoidClear())
                        ImageBox.Invalidate();

                    // Ctrl locks the aspect ratio only while the drag lasts; mouse-up resets the
                    // lock.
                    if (_selObj is VRectFrame) {
                        ((VRectFrame)_selObj).IsLockAspectRatio = bCtl;
                    }

                    // The selection-area object is made visible once the user starts dragging it
                    // out.
                    if (_selObj == _selAreaObj) {
                        if (!_selAreaObj.Visible)
                            _selObj.Visible = true;
                    }

                    updRegOld = _selObj.GetObjBoundRectF(false);
                    // SetCPLoc takes the control point index by ref and may change it; the cursor
                    // below follows whatever index it leaves.
                    _selObj.SetCPLoc(ref _selIxCP, actLoc);
                    updRegNew = _selObj.GetObjBoundRectF(false);

                    ImageBox.Cursor = _selObj.CPCursor(_selIxCP);

                    OnSelectedObjResizing(new CanvasEventArgs(_selObj, e));

                    break;
                case Actions.MoveBackImage:
                    // With Shift, the scaled image is kept inside the original canvas, and if it
                    // is wider or taller than the canvas the move is skipped. Example: image 1000
                    // wide at 0.5 gives cwidth 500, and on an 800-wide canvas an X of 350 is
                    // clamped to 300.
                    bool bShift = (ModifierKeys & Keys.Shift) != 0;
                    int cwidth = (int)(_backImage.Width * _backImageSizePct.Width);
                    int cheight = (int)(_backImage.Height * _backImageSizePct.Height);
                    if (bShift) {
                        if (cwidth > _orgCanvasSize.Width || cheight > _orgCanvasSize.Height)
                            break;
                    }
                    size = SizeF.Subtract(new SizeF(actLoc), new SizeF(_oldLoc));
                    _backImagePos = Point.Add(_backImagePos, Size.Round(size));
                    if (bShift) {
                        if (_backImagePos.X < 0)
                            _backImagePos.X = 0;
                        else if (_backImagePos.X + cwidth > _orgCanvasSize.Width)
                            _backImagePos.X = _orgCanvasSize.Width - cwidth;
                        if (_backImagePos.Y < 0)
                            _backImagePos.Y = 0;
                        else if (_backImagePos.Y + cheight > _orgCanvasSize.Height)
                            _backImagePos.Y = _orgCanvasSize.Height - cheight;
                    }
                    // The background moved under every object, so each object that draws from the
                    // background is marked dirty.
                    foreach (VObject o in _objs) {
                        o.IsDirty = o.NeedsBackground();
                    }
                    break;
                case Actions.ResizePicBox:
                    break;
            }

            // The changing event is raised only for a move or resize, and only with the Object or
            // SelectMultiArea tool.
            if (_activeTool == Tools.Object || _activeTool == Tools.SelectMultiArea) {
                if (_action == Actions.ResizeObject || _action == Actions.MoveObjects)
                    OnSelectedObjChanging(new CanvasEventArgs(_selObj, e));
            }

            Size szResize = Size.Empty;
            // pt2 is the cursor in this control's client coordinates. Past the left pad, the top
            // edge, or within _zoom pixels of the right or bottom edge, szResize becomes the
            // signed overshoot, negative on the left and top.
            if (_action == Actions.MoveObjects || _action == Actions.ResizeObject || _action == Actions.AddObjectCP) {
                Point pt1 = ImageBox.PointToScreen(e.Location);
                Point pt2 = PointToClient(pt1);
                if (HorizontalScroll.Visible) {
                    int ademarc = 0;
                    if (_parentForm != null) {
                        // The left pad applies only inside a parent form, and only when the
                        // cursor's screen X is below LEFT_SCROLL_PAD.
                        if (pt1.X < LEFT_SCROLL_PAD)
                            ademarc = LEFT_SCROLL_PAD;
                    }
                    if (pt2.X < ademarc)
                        szResize.Width = pt2.X - ademarc;
                    else if (pt2.X > ClientSize.Width - _zoom)
                        szResize.Width = pt2.X - (int)(ClientSize.Width - _zoom);
                }
                if (VerticalScroll.Visible) {
                    if (pt2.Y < 0)
                        szResize.Height = pt2.Y;
                    else if (pt2.Y > ClientSize.Height - _zoom)
                        szResize.Height = pt2.Y - (int)(ClientSize.Height - _zoom);
                }
                if (szResize != Size.Empty) {
                    // Example: 20 pixels past the right edge at _zoom 2 gives round(20/4)=5, times
                    // 2 = 10 pixels per tick. Math.Round rounds halves to even, so an overshoot of
                    // 10 gives 2.5, which becomes 2.
                    szResize.Width = (int)Math.Round(Math.Round(szResize.Width / 4.0) * _zoom);
                    szResize.Height = (int)Math.Round(Math.Round(szResize.Height / 4.0) * _zoom);
                    // The Tag carries the step to tmrAutoScroll_Tick, which scrolls by it on every
                    // tick until the timer stops.
                    scrollTimer.Tag = szResize;
                    scrollTimer.Start();
                } else {
                    // Once the cursor is back inside, the timer is stopped and the redraw that its
                    // ticks disabled is turned back on.
                    if (scrollTimer.Enabled) {
                        scrollTimer.Stop();
                        EnableRedraw(true);
                    }
                }
            }

            // During Pan, nothing is invalidated and _oldOrgLoc stays at the press point; the
            // scroll shifts ImageBox, so the next distance is again measured from the grabbed
            // point.
            if (_action != Actions.Pan) {
                // Refresh canvas.
                ImageBox.Invalidate(Rectangle.Round(updRegOld));
                ImageBox.Invalidate(Rectangle.Round(updRegNew));

                // For drawing rows between objects.
                if (_selObj != null && _activeTool == Tools.Object) {
                    // Every object whose bound meets the new region is repainted as well, then
                    // UpdateMatchingObjects refreshes the objects related to the selected one.
                    foreach (VObject o in _objs) {
                        var rc = o.Bound;
                        if (updRegNew.IntersectsWith(rc))
                            ImageBox.Invalidate(rc);
                    }
                    UpdateMatchingObjects(_selObj);
                }

                // If auto-scroll is needed then invalidateness not processed.
                if (scrollTimer.Enabled)
                    EnableRedraw(true);
                else
                    ImageBox.Update();

                // Recorded only here, so the Pan and None check on the next move compares against
                // the last move that was processed here.
                _oldOrgLoc = e.Location;
            }

            // MoveObjects and SelectObjects maintain _oldLoc themselves, as described for the
            // method.
            if (_action != Actions.MoveObjects && _action != Actions.SelectObjects)
                _oldLoc = actLoc;

            OnCanvasMouseMove(e);
        }

        protected void picCanvas_MouseUp(object sender, MouseEventArgs e)
        {
            // Returning to Normal makes the next paint use _ipMode again instead of
            // nearest-neighbour interpolation.
            _drawMode = DrawModes.Normal;

            bool bCtl = (ModifierKeys & Keys.Control) != 0;

            switch (_action) {
                case Actions.AddObject:
                    // Still in AddObject means the button was released without moving, so no
                    // object was created and the selection is cleared.
                    SelectedObj = null;
                    break;
                case Actions.MoveObjects:
                    // Processing ends once the move finishes, and the moved object, every object
                    // on the processing list and every selected object are marked dirty so they
                    // render fully.
                    _selObj.ProcessOtherProcs(false);
                    _selObj.IsDirty = true;
                    foreach (VObject o in _objProcs) {
                        o.IsDirty = true;
                    }
                    foreach (VObject o in SelObjs) {
                        o.IsDirty = true;
                    }
                    OnSelectedObjMoved(new CanvasEventArgs(SelObjs, e));
                    break;
                case Actions.Pan:
                    // The cursor replaced is the one the press made.
                    Cursor grab = ImageBox.Cursor;
                    ImageBox.Cursor = new Cursor(GetType(), Internal.ResourceStrings.Get(2542));
                    grab.Dispose();
                    break;
                case Actions.ResizeObject:
                    _selObj.ProcessOtherProcs(false);
                    _selObj.IsDirty = true;
                    _selObj.ResetCPState();
                    foreach (VObject o in _objProcs) {
                        o.IsDirty = true;
                    }
                    foreach (VObject o in SelObjs) {
                        o.IsDirty = true;
                    }
                    OnSelectedObjResized(new CanvasEventArgs(_selObj, e));
                    break;
                case Actions.AddObjectCP:
                    // Each release adds a control point at the release position; _action stays
                    // AddObjectCP, so the next moves drag the new point.
                    var pt = Point.Round(ToUnzoomedPoint(e.Location));
                    _selIxCP = _selObj.AddControlPoint(pt);
                    break;
                case Actions.MoveBackImage:
                    OnBackImageMoved();
                    // With Ctrl still held the cursor is left unchanged, matching the hint shown
                    // over empty space.
                    if (!bCtl)
                        ImageBox.Cursor = Cursors.Arrow;
                    break;
            }
            if (_action != Actions.AddObjectCP)
                _action = Actions.None;

            if (_selObj is VRectFrame)
                ((VRectFrame)_selObj).IsLockAspectRatio = false;

            // Any auto-scroll stops on release, and redraw is re-enabled in case a timer tick had
            // disabled it.
            scrollTimer.Stop();
            EnableRedraw(true);

            OnCanvasMouseUp(new CanvasEventArgs(_selObj, e));

            // A callout left with only whitespace has its text emptied, and the click handler runs
            // as if the canvas had been clicked; not while its text is in the edit box.
            if (_selObj is VCallout) {
                var cb = (VCallout)_selObj;
                if (cb.Text.Trim() == "" && !editBox.Visible) {
                    cb.Text = "";
                    Canvas_Click(sender, e);
                }
            }
        }

        /// <summary>
        /// Relays the event as a canvas resize, passing the same arguments on.
        /// </summary>
        private void OnCanvasEventRaised(object sender, EventArgs e)
        {
            OnCanvasResize(e);
        }

        /// <summary>
        /// Relays the state change as a canvas mouse-leave.
        /// </summary>
        private void OnCanvasStateChanged(object sender, EventArgs e)
        {
            OnCanvasMouseLeave(e);
        }

        /// <summary>
        /// When _updateBuffer is set, the main drawing is first rebuilt into the buffer; the flag
        /// is set again at the end, so a paint skips the rebuild only if the flag was cleared after
        /// the last paint.
        /// </summary>
        protected void picCanvas_Paint(object sender, PaintEventArgs e)
        {
            if (_updateBuffer)
                DrawMainDrawing(_gCanvas, true);

            // PixelOffsetMode.Half keeps antialiased lines sharp.
            e.Graphics.PixelOffsetMode = PixelOffsetMode.Half; // To make antialiased lines clear.

            // When NearestNeighbor is specified for FillTypes.Zoom, the zoomed-in image becomes too blocks and it is unsightly.
            if (_drawMode == DrawModes.Fast)
                e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            else
                e.Graphics.InterpolationMode = _ipMode;

            // A pending resize draws the bitmap at the zoomed original size, sizes ImageBox to
            // match and rescales every object, with redraw disabled while this runs.
            if (_pendingResizeImage) {
                EnableRedraw(false);
                int width = (int)(_orgCanvasSize.Width * _zoom);
                int height = (int)(_orgCanvasSize.Height * _zoom);
                e.Graphics.DrawImage(_bmpCanvas, 0, 0, width, height);
                ImageBox.Size = new Size(width, height);

                ResizeObjectsAll();
                _pendingResizeImage = false;
                EnableRedraw(true);
            } else {
                // Otherwise the bitmap is stretched to the current size of the image box.
                e.Graphics.DrawImage(_bmpCanvas, 0, 0, ImageBox.Width, ImageBox.Height);
            }

            // The zoom matrix lets overlays be drawn in unzoomed coordinates; the saved state is
            // restored at the end, so later drawing is not left zoomed.
            GraphicsState gs = e.Graphics.Save();
            using Matrix mat = new Matrix();
            mat.Scale(_zoom, _zoom);
            e.Graphics.Transform = mat;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            // Only the overlay depends on the tool: the selection area with its lines, the objects
            // of the multi-area selection, or just the selection lines of selected or highlighted
            // objects.
            switch (_activeTool) {
                case Tools.SelectArea:
                    _selAreaObj.Draw(e.Graphics);
                    _selAreaObj.DrawSelLines(e.Graphics);
                    break;
                case Tools.SelectMultiArea:
                    foreach (VObject o in GetSelObjects()) {
                        o.Draw(e.Graphics);
                        if (o.Selected || o.Highlighted)
                            o.DrawSelLines(e.Graphics);
                    }
                    foreach (VObject o in _objs) {
                        if (o.Selected || o.Highlighted)
                            o.DrawSelLines(e.Graphics);
                    }
                    break;
                case Tools.Object:
                    foreach (VObject o in _objs) {
                        if (o.Selected || o.Highlighted)
                            o.DrawSelLines(e.Graphics);
                    }
                    break;
            }

            // Smoothing is turned off so that the dashed rubber band is drawn without
            // antialiasing.
            e.Graphics.SmoothingMode = SmoothingMode.None;

            // _selRectF is in unzoomed coordinates and is drawn under the zoom matrix, so the band
            // scales with the canvas.
            if (_action == Actions.SelectObjects) {
                Pen pen = new Pen(SystemColors.Control);
                try {
                    pen.DashStyle = DashStyle.Dash;
                    e.Graphics.DrawRectangle(pen, Rectangle.Round(_selRectF));
                } finally {
                    if (pen != null)
                        ((IDisposable)pen).Dispose();

                }
            }

            e.Graphics.Restore(gs);
            _updateBuffer = true;
        }

        /// <summary>
        /// Redraw stays disabled from the first tick until a mouse move or mouse-up stops the
        /// timer; the Tag must already hold a Size, or the cast fails.
        /// </summary>
        protected void tmrAutoScroll_Tick(object sender, EventArgs e)
        {
            EnableRedraw(false);
            Size szResize = (Size)scrollTimer.Tag;
            SetScrollBarValue(HorizontalScroll.Value + szResize.Width, VerticalScroll.Value + szResize.Height);
        }

        private void OnCanvasRefreshRequested(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// While the edit box is shown, every key counts as an input key, so keys such as Tab or
        /// the arrows reach the editor instead of moving focus.
        /// </summary>
        private void HandlePreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            e.IsInputKey = editBox.Visible;
        }

        /// <summary>
        /// Walks ZOrder nodes from the front and inserts before the node it reaches. Example: with
        /// three objects, ZOrder 1 becomes index 1, ZOrder 5 is appended, and 0 or less goes to the
        /// front.
        /// </summary>
        protected void AddObjectInOrder(VObject obj)
        {
            var node = _objs.First;

            for (int i = 0; i < obj.ZOrder; i++) {
                if (node == null)
                    break;
                node = node.Next;
            }

            if (node == null)
                _objs.AddLast(obj);
            else
                _objs.AddBefore(node, obj);

            SetModified(true);
        }

        /// <summary>
        /// Zero clears every buffer, a negative limit leaves them untouched, and a positive one
        /// drops redo entries and then the oldest undo entries.
        /// </summary>
        protected void AdjustMaxObjBuffers()
        {
            if (_maxUndoRedo == 0) {
                DeleteAllObjBuffer();
                return;
            }

            // Remove redo data.
            if (_maxUndoRedo > 0) {
                for (int i = _undoRedoBuffers.Count - 1; i > _ixUndoRedoBuffer; i--)
                    _undoRedoBuffers.RemoveAt(i);

                // Remove objects of the object buffers after the active one.
                foreach (ObjBuffer o in _objBuffers.Values) {
                    // Each object's stored states after its active one belong to the redo entries
                    // just removed.
                    for (int ixActiveStt = o.Objs.Count - 1; ixActiveStt > o.IxActive; ixActiveStt--)
                        o.Objs.RemoveAt(ixActiveStt);
                }

                // Remove obsolete data over MAX_UNDOREDO.
                int ixToRemove = _ixUndoRedoBuffer - _maxUndoRedo - 1;
                // Example: index 12 with a limit of 10 gives 1, so entries 1 and 0 are removed,
                // from high to low, leaving the index at 10; for each removed entry, every object
                // it lists disposes its oldest state and decrements IxActive so it keeps pointing
                // at the same state.
                for (int i = ixToRemove; i >= 0; i--) {
                    foreach (int objId in _undoRedoBuffers[i].ObjIds) {
                        var objBuf = _objBuffers[objId];
                        objBuf.Objs[0].Dispose();
                        objBuf.Objs.RemoveAt(0);
                        objBuf.IxActive--;
                    }
                    _undoRedoBuffers.RemoveAt(i);
                    _ixUndoRedoBuffer--;
                }
            }
        }

        /// <summary>
        /// A container forwards each of its members to UpdateMatchingObjects; other fill types than
        /// Zoom, Highlight and Blur are ignored.
        /// </summary>
        protected void AdjustNeedUpdate(VObject obj, VObject modObj)
        {
            if (obj is VContainer) {
                var objs = (obj as VContainer).GetObjs();
                foreach (var o in objs)
                    UpdateMatchingObjects(o);
                return;
            }

            var rc = obj.Bound;
            switch (obj.FillType) {
                default:
                    return;
                case VObject.FillTypes.Zoom:
                case VObject.FillTypes.Highlight:
                    // A covered Zoom or Highlight object is redrawn and added to _objProcs once;
                    // Tag=true marks it as covered.
                    if (obj.IsCovered(modObj)) {
                        obj.IsDirty = true;
                        ImageBox.Invalidate(rc);
                        if (!_objProcs.Contains(obj))
                            _objProcs.AddLast(obj);
                        obj.Tag = true;
                    } else {
                        // An uncovered object is redrawn only once after it stops being covered,
                        // because clearing Tag stops repeats.
                        if (_objProcs.Contains(obj)) {
                            if (obj.Tag != null) {
                                obj.IsDirty = true;
                                ImageBox.Invalidate(rc);
                                obj.Tag = null;
                            }
                        }
                    }
                    break;
                case VObject.FillTypes.Blur:
                    // Blur objects are only added to the processing list; they are not invalidated
                    // here.
                    if (obj.IsCovered(modObj)) {
                        if (!_objProcs.Contains(obj))
                            _objProcs.AddLast(obj);
                    }
                    break;
            }
        }

        /// <summary>
        /// Adjust location and size of an object by widthFactor and heightFactor.
        /// </summary>
        /// <param name="widthFactor">Width factor.</param>
        /// <param name="heightFactor">Height factor.</param>
        protected void AdjustObj(VObject obj, float widthFactor, float heightFactor)
        {
            // Scaling starts from the original location, so repeated calls do not compound.
            // Example: original (10,20) size 100x50 with factors 2 and 1.5 gives location (20,30)
            // and size 200x75.
            var loc = obj.GetOriginalLocation();
            // The canvas takes the background's new size only afterwards, so its edge does not
            // hold the object back meanwhile.
            bool confined = obj.Confined;
            obj.Confined = false;
            obj.Size = new SizeF(loc.Width * widthFactor, loc.Height * heightFactor);
            obj.Location = new PointF(loc.X * widthFactor, loc.Y * heightFactor);
            obj.Set2dPoints();
            obj.IsDirty = true;
            obj.Set4dPoints();
            // Confinement is restored once the points are recomputed.
            obj.Confined = confined;
        }

        /// <summary>
        /// Adjust locations and sizes of all objects by widthFactor and heightFactor.
        /// </summary>
        /// <param name="widthFactor">Width factor.</param>
        /// <param name="heightFactor">Height factor.</param>
        protected void AdjustAllObjs(float widthFactor, float heightFactor)
        {
            // To fix objects misalignments.
            foreach (var obj in _objs)
                AdjustObj(obj, widthFactor, heightFactor);
            // Area objects and the selection area are scaled as well, so they stay aligned with
            // the drawing objects.
            foreach (var obj in _objAreas)
                AdjustObj(obj, widthFactor, heightFactor);
            if (_selAreaObj != null)
                AdjustObj(_selAreaObj, widthFactor, heightFactor);
        }

        /// <summary>
        /// Each handle control is centred on a corner or an edge midpoint of the selection bound,
        /// and its Tag must be a HandlePos value. Example: a handle 8 wide at TopLeft gets Left =
        /// rc.Left - 4.
        /// </summary>
        protected void AdjustPicCPsLoc()
        {
            if (_cpPics != null) {
                Rectangle rc = Rectangle.Round(GetSelectedBound());
                foreach (Control ctl in _cpPics) {
                    // Integer division means a 7-wide handle is offset by 3; a Tag value outside
                    // these eight cases leaves the control where it is.
                    int width = ctl.Width / 2;
                    int height = ctl.Height / 2;
                    switch ((HandlePos)ctl.Tag) {
                        case HandlePos.TopLeft:
                            ctl.Left = rc.Left - width;
                            ctl.Top = rc.Top - height;
                            break;
                        case HandlePos.TopCenter:
                            ctl.Left = rc.Left + rc.Width / 2 - width;
                            ctl.Top = rc.Top - height;
                            break;
                        case HandlePos.TopRight:
                            ctl.Left = rc.Right - width;
                            ctl.Top = rc.Top - height;
                            break;
                        case HandlePos.LeftCenter:
                            ctl.Left = rc.Left - width;
                            ctl.Top = rc.Top + rc.Height / 2 - height;
                            break;
                        case HandlePos.RightCenter:
                            ctl.Left = rc.Right - width;
                            ctl.Top = rc.Top + rc.Height / 2 - height;
                            break;
                        case HandlePos.BottomLeft:
                            ctl.Left = rc.Left - width;
                            ctl.Top = rc.Bottom - height;
                            break;
                        case HandlePos.BottomCenter:
                            ctl.Left = rc.Left + rc.Width / 2 - width;
                            ctl.Top = rc.Bottom - height;
                            break;
                        case HandlePos.BottomRight:
                            ctl.Left = rc.Right - width;
                            ctl.Top = rc.Bottom - height;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Update the points of all objects for the original canvas size.
        /// </summary>
        protected void AlignObjects()
        {
            // Uses the canvas size before zoom.
            AlignObjects(_orgCanvasSize);
        }

        /// <summary>
        /// Update the points of all objects for the canvas size.
        /// </summary>
        /// <param name="canvasSize">Canvas size.</param>
        protected void AlignObjects(Size canvasSize)
        {
            // Only _objs are updated; area objects and the selection area are left as they are.
            foreach (VObject o in _objs) {
                o.Set2dPoints(canvasSize);
                o.Set4dPoints();
            }
        }

        protected void ClearHighlighted()
        {
            // Only the active objects have their highlight cleared.
            foreach (VObject o in GetActiveObjs())
                o.Highlighted = false;
        }

        /// <summary>
        /// Remove all objects of _replacedObjs.
        /// </summary>
        protected void ClearReplaceObjs()
        {
            // Each replaced object is disposed before the list is emptied, so none of them may be
            // used afterwards.
            foreach (VObject o in _replacedObjs)
                o.Dispose();
            _replacedObjs.Clear();
        }

        /// <summary>
        /// Clear all selected objects.
        /// </summary>
        protected void ClearSelected(bool keepSelObj)
        {
            // Acts only with the Object or SelectMultiArea tool. Each Tag records, as a bool,
            // whether the object was selected, and keepSelObj keeps the SelectedObj reference
            // while its flags are cleared.
            if (_activeTool == Tools.Object || _activeTool == Tools.SelectMultiArea) {
                foreach (VObject o in GetActiveObjs()) {
                    o.Tag = o.Selected;
                    o.Selected = false;
                    o.Highlighted = false;
                }
                if (_selObj != null) {
                    Redraw(_selObj);
                    if (!keepSelObj)
                        SelectedObj = null;
                }
            }
        }

    }
}
