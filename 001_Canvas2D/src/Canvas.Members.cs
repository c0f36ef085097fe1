using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Canvas2D.Object;
using Common;

namespace Canvas2D
{
    public sealed partial class Canvas : UserControl
    {
        /// <summary>
        /// The picture-box handles in the order of their index in Tag, which is that of
        /// VRectFrame.CPRect.
        /// </summary>
        private enum HandlePos
        {
            TopLeft = 0,
            TopCenter = 1,
            TopRight = 2,
            LeftCenter = 3,
            RightCenter = 4,
            BottomLeft = 5,
            BottomCenter = 6,
            BottomRight = 7,
        }

        private Document _document;

        #region ## Properties ##

        /// <summary>
        /// Choosing one of the two area tools also makes it the one GetSelectedAreas reads.
        /// </summary>
        public Tools Tool
        {
            get { return _activeTool; }
            set
            {
                _activeTool = value;
                if (value == Tools.SelectArea || value == Tools.SelectMultiArea)
                    _lastSelTool = value;
                ImageBox.Invalidate();
            }
        }

        /// <summary>
        /// The template that a drag with the active tool draws: _newObj for the Object tool,
        /// _newAreaObj for SelectMultiArea, styled as an area frame. The other tools have none.
        /// </summary>
        public VObject DrawObj
        {
            get { return GetActiveNewObj(); }
            set
            {
                if (_activeTool == Tools.Object)
                    _newObj = value;
                else if (_activeTool == Tools.SelectMultiArea)
                {
                    _newAreaObj = value;
                    if (value != null)
                        InitSelAreaObj(value);
                }
            }
        }

        /// <summary>
        /// The next paint draws at the new zoom and resizes ImageBox to match.
        /// </summary>
        public float ZoomRatio
        {
            get { return _zoom; }
            set
            {
                _zoom = value;
                _pendingResizeImage = true;
                ImageBox.Invalidate();
            }
        }

        public bool ReadOnly { get; set; }

        internal DrawModes DrawMode { get { return _drawMode; } }

        internal Document Document { get { return _document ?? (_document = new Document(this)); } }

        /// <summary>
        /// The background without effects. Assigning does not dispose the previous image.
        /// </summary>
        internal Image Image { get { return _orgBackImage; } set { _orgBackImage = value; } }

        internal Image DisplayImage { get { return _backImage; } }

        /// <summary>
        /// Where _backImage is drawn, in unzoomed canvas coordinates.
        /// </summary>
        internal RectangleF BackImageBounds
        {
            get
            {
                if (_backImage == null)
                    return RectangleF.Empty;
                return new RectangleF(_backImagePos, new SizeF(_backImage.Width * _backImageSizePct.Width, _backImage.Height * _backImageSizePct.Height));
            }
        }

        /// <summary>
        /// The new object is marked selected. A change raises BeforeSelectedObjChanged with the old
        /// object and SelectedObjChanged with the new one.
        /// </summary>
        private VObject SelectedObj
        {
            get { return _selObj; }
            set
            {
                if (value != null)
                    value.Selected = true;
                if (value == _selObj)
                    return;
                OnBeforeSelectedObjChanged(new CanvasEventArgs(_selObj));
                _selObj = value;
                ImageBox.Invalidate();
                OnSelectedObjChanged(new CanvasEventArgs(value));
            }
        }

        /// <summary>
        /// The selected objects of the active list, in list order.
        /// </summary>
        private VObject[] SelObjs { get { return GetActiveObjs().Where(o => o.Selected).ToArray(); } }

        private bool HasSelection { get { return SelObjs.Length > 0; } }

        #endregion

        public bool CanUndo()
        {
            return _ixUndoRedoBuffer >= 0;
        }

        public bool CanRedo()
        {
            return _ixUndoRedoBuffer < _undoRedoBuffers.Count - 1;
        }

        public bool CanCopy()
        {
            return _activeTool == Tools.Object && HasSelection;
        }

        /// <summary>
        /// Whether the canvas takes the size of the background that ImageEffects.Apply puts up
        /// (Image): a canvas that fits the background shown now follows it when the shown canvas
        /// has another size, so a shadow shows whole and RestoreEffect gives the size back. A
        /// canvas sized apart from its background keeps its size. The background then gets the
        /// canvas's resolution, which ApplyBackImage takes from it.
        /// </summary>
        internal bool GetAutoCrop()
        {
            Size shown = Size.Round(new SizeF(ImageBox.Width / _zoom, ImageBox.Height / _zoom));
            bool crop = _backImage != null && _orgCanvasSize == Size.Truncate(BackImageBounds.Size)
                && new Size((int)(Image.Width * _backImageSizePct.Width), (int)(Image.Height * _backImageSizePct.Height)) != shown;
            if (crop)
                Image.SetDpi(_imageDPI);
            return crop;
        }

        /// <summary>
        /// The background that RestoreEffect puts back keeps the canvas size that Apply gave it.
        /// </summary>
        private bool KeepCurSizePct()
        {
            return false;
        }

        private void ClearCopiedObjs()
        {
            foreach (VObject obj in _copiedObjs)
                obj.Dispose();
            _copiedObjs.Clear();
        }

        /// <summary>
        /// Cut's work: the selection goes to the clipboard, then off the canvas.
        /// </summary>
        private void DeleteSelected()
        {
            ClearCopiedObjs();
            foreach (VObject obj in SelObjs)
                _copiedObjs.Add((VObject)obj.Clone());
            DeleteObj(SelObjs);
        }

        private CanvasEventArgs GetCutArgs()
        {
            return new CanvasEventArgs(_copiedObjs.ToArray());
        }

        private void DeselectObj(VObject obj)
        {
            obj.Selected = false;
            UpdateSelObj(obj);
            Redraw(obj);
        }

        private void RefreshSelection(bool generateEvent)
        {
            UpdateSelObj(generateEvent);
        }

        /// <summary>
        /// Once the rubber band holds more than one object, _selObj is still one of them, so the
        /// move and arrow-key code always has a current object.
        /// </summary>
        private void SetSingleSelection(bool single)
        {
            if (!single)
                UpdateSelObj(false);
        }

        private void UpdateObject(VObject obj, VObject source)
        {
            AdjustNeedUpdate(obj, source);
        }

        /// <summary>
        /// A pasted group brings clones of its children: they get new ids and this canvas.
        /// </summary>
        private void UpdateContainer(VObject obj)
        {
            if (obj is VContainer)
            {
                foreach (VObject child in (obj as VContainer).GetObjs())
                {
                    child.Id = ++_lastObjId;
                    child.ParentId = obj.Id;
                    child.Canvas = this;
                    UpdateContainer(child);
                }
            }
        }

        /// <summary>
        /// The largest id among objs and the objects of their groups; -1 when there is none.
        /// </summary>
        private static int MaxId(IEnumerable<VObject> objs)
        {
            return objs.Select(o => Math.Max(o.Id, o is VContainer con ? MaxId(con.GetObjs()) : -1)).DefaultIfEmpty(-1).Max();
        }

        private VObject AddImage(PointF loc)
        {
            VImage img = new VImage(this, loc);
            img.Id = ++_lastObjId;
            _objs.AddLast(img);
            UpdateObjOrders(false);
            return img;
        }

        /// <summary>
        /// The container of a new group, put on the canvas at loc. It takes its bounds from the
        /// children that SetObjs gives it, so size is not applied.
        /// </summary>
        private VObject CreateDefaultObj(Size size, PointF loc)
        {
            VContainer con = new VContainer(this, loc);
            con.Id = ++_lastObjId;
            _objs.AddLast(con);
            UpdateObjOrders(false);
            return con;
        }

        /// <summary>
        /// Puts newObjs, at their own z-order, in place of the canvas objects that have the ids of
        /// objs.
        /// </summary>
        private void ExecuteReplaceSelObj(VObject[] objs, List<VObject> newObjs)
        {
            foreach (VObject obj in objs)
                DeleteObj(obj.Id);
            foreach (VObject obj in newObjs)
            {
                obj.Canvas = this;
                AddObjectInOrder(obj);
                obj.Invalidate();
            }
            UpdateObjOrders(true);
        }

        /// <summary>
        /// Clears objects, areas and the background for a new canvas. The copied objects stay.
        /// </summary>
        private void ClearCanvas()
        {
            DeleteAllObj();
            DeleteAllAreaObj();
            ClearReplaceObjs();
            _selAreaObj.Visible = false;
            _selAreaObj.CreateAt(PointF.Empty);
            General.Dispose(ref _backImage);
            General.Dispose(ref _orgBackImage);
            _backImagePos = Point.Empty;
            _backImageSizePct = new SizeF(1, 1);
        }

        /// <summary>
        /// false shows the background without its effects; true renders them again, refreshing
        /// ImageBox when refresh is set.
        /// </summary>
        private void ApplyImageEffect(bool apply, bool refresh)
        {
            if (apply)
            {
                _imageEffect.Apply(!refresh);
            }
            else if (_orgBackImage != null)
            {
                _backImage?.Dispose();
                ApplyBackImage(!refresh, new Bitmap(_orgBackImage), false);
            }
        }

        /// <summary>
        /// A preview starts from a settled canvas: a polygon still being drawn is finished first.
        /// </summary>
        private void BeginImageEffectDrag()
        {
            CommitAction();
        }

        private void ThrowIf_NotSaving()
        {
            if (_isSaving)
                throw new InvalidOperationException("The canvas is being saved.");
        }

        private void BeginResize(MouseEventArgs e)
        {
            ImageBox.Cursor = _selObj.CPCursor(_selIxCP);
            OnSelectedObjResizing(new CanvasEventArgs(_selObj, e));
        }

        /// <summary>
        /// Objects keep unzoomed geometry, so a new zoom only has their cached drawing rebuilt.
        /// </summary>
        private void ResizeObjectsAll()
        {
            foreach (VObject obj in _objs)
                obj.IsDirty = true;
        }

        /// <summary>
        /// Objects keep their canvas coordinates: the image that DrawImage composes keeps the
        /// canvas's margins round the background, so they need no other layout for it.
        /// </summary>
        private void ResizeCanvas(Size size)
        {
        }

        private void RefreshCanvas()
        {
            AlignObjects();
            ImageBox.Invalidate();
        }

        /// <summary>
        /// The paint buffer is made again when the canvas size has changed, then refilled.
        /// </summary>
        private void RedrawBackImage(object state)
        {
            if (_bmpCanvas == null || _bmpCanvas.Size != _orgCanvasSize)
                InitCanvasBuffer();
            DrawMainDrawing(_gCanvas, true);
        }

        /// <summary>
        /// The bound that the eight picture-box handles frame: ImageBox, in client coordinates.
        /// </summary>
        private RectangleF GetSelectedBound()
        {
            return ImageBox.Bounds;
        }

        private HandlePos GetHandlePos(Panel p)
        {
            return (HandlePos)(int)p.Tag;
        }

        private void picCanvas_DoDrawCoords(bool adjust)
        {
            if (adjust)
                AdjustPicCPsLoc();
        }

        /// <summary>
        /// A changed object list has the paint buffer rebuilt at the next paint, even after a
        /// scroll cleared _updateBuffer.
        /// </summary>
        private void SetModified(bool modified)
        {
            if (modified)
                _updateBuffer = true;
        }

        private void UpdateCanvasPos()
        {
            UpdateCanvasLayout();
        }

        /// <summary>
        /// Nothing else starts the paint buffer, the picture-box handles and the selection frame.
        /// The buffer and the handles then follow ImageBox.
        /// </summary>
        private void InitCanvas()
        {
            InitCanvasBuffer();
            InitPicCPs();
            InitSelAreaObj(_selAreaObj);
            _selAreaObj.Visible = false;
            ImageBox.SizeChanged += delegate { RedrawBackImage(null); picCanvas_DoDrawCoords(true); };
            ImageBox.LocationChanged += delegate { picCanvas_DoDrawCoords(true); };
            picCanvas_DoDrawCoords(true);
        }

        // Trims the history to _maxUndoRedo after each new step.
        private void OnUndoRedoChanged()
        {
            AdjustMaxObjBuffers();
        }

        // No event reports whole actions, and nothing waits on them.
        private void OnActionPerforming(EventArgs e)
        {
        }

        private void OnActionPerformed(EventArgs e)
        {
        }

        // No event reports the start of an area; Tool has already recorded the area tool.
        private void OnSelAreaStarted(CanvasEventArgs e)
        {
        }

        // No event reports an object changing under the mouse; Resizing and Moving report it.
        private void OnSelectedObjChanging(CanvasEventArgs e)
        {
        }

        private void OnObjectUnselected(VObject obj)
        {
            UpdateSelObj(obj);
        }

        // The objects that draw from the background were marked dirty while it moved.
        private void OnBackImageMoved()
        {
            ImageBox.Invalidate();
        }

        /// <summary>
        /// ShadowBlur's second pass reads copy, which is rect-sized: image coordinates are moved
        /// into rect and clamped to it.
        /// </summary>
        private static unsafe byte* GetBlurPoint(RawBitmap src, RawBitmap copy, Rectangle rect, int x, int y)
        {
            if (src != copy)
                return src.GetPoint(x, y);
            return copy.GetPoint(Calc.Limit(x - rect.X, 0, rect.Width - 1), Calc.Limit(y - rect.Y, 0, rect.Height - 1));
        }
    }
}
