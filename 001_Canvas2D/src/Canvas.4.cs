/*
 * Handles the editing side of the drawing canvas: undoing buffered object states, ungrouping,
 * finishing control-point objects, loading and resizing the background image, zoom scaling, image
 * save/load, and the keyboard, click, mouse-down and resize-handle events. Undo reads one entry of
 * _undoRedoBuffers and steps each affected object's buffer in _objBuffers back through its
 * IxActive index, swapping clones of stored states into the canvas. Mouse-down hit-tests in
 * unzoomed coordinates, updates the selection and sets _action; the resize-move, key-up and click
 * handlers then read _action to decide what to do. Saved images go through the formatter as one
 * MemoryStream, and an empty stream stands for "no image".
 */
namespace Canvas2D {
    public sealed partial class Canvas : System.Windows.Forms.UserControl, System.IDisposable {
        #region Public Functions
        #region Undo
        /// <summary>
        /// Does nothing unless CanUndo allows it. An ungroup entry deletes the ungrouped children
        /// and puts each parent container back from its own buffer; any other entry steps each
        /// listed object back one state, deleting objects that have no earlier state.
        /// </summary>
        public void Undo() {
            if(CanUndo()) {
                var buffers = _undoRedoBuffers;
                // Post-decrement: the entry at the current index is read, then the index moves
                // back, e.g. index 3 reads buffers[3] and leaves the index at 2.
                var buffer = buffers[_ixUndoRedoBuffer--];
                if(buffer.Type == Canvas.UndoRedoType.Ungroup) {
                    var groupIds = new System.Collections.Generic.List<int>();
                    foreach(var objId in buffer.ObjIds) {
                        var objBuffer = _objBuffers[objId];
                        var objs = objBuffer.Objs;
                        // Post-decrement again, so ParentId is read from the child's state before
                        // it steps back, the state that still names its group.
                        var ix = objBuffer.IxActive--;
                        var groupId = objs[ix].ParentId;
                        // Several children can share one group; collecting distinct ids restores
                        // each container only once.
                        if(!groupIds.Contains(groupId)) {
                            groupIds.Add(groupId);
                        }
                        DeleteObj(objId);
                    }
                    foreach(var groupId in groupIds) {
                        var groupBuffer = _objBuffers[groupId];
                        // The container's state at its buffer's current IxActive is cloned, and
                        // the clone, not the buffered instance, replaces the live object.
                        var container = (Object.VContainer)groupBuffer.Objs[groupBuffer.IxActive].Clone();
                        ReplaceObj(container);
                    }
                }
                else {
                    foreach(var objId in buffer.ObjIds) {
                        var objBuffer = _objBuffers[objId];
                        // Steps back and tests in one expression; an object whose IxActive goes
                        // from 0 to -1 has no earlier state and is removed.
                        if((objBuffer.IxActive = objBuffer.IxActive - 1) == -1) {
                            // When undoing a grouping whose first stored state is a container, a
                            // clone of that container is passed to UngroupObj before the object
                            // itself is deleted.
                            if(objBuffer.Objs[0] is Object.VContainer && buffer.Type == Canvas.UndoRedoType.Group) {
                                UngroupObj((Object.VObject)objBuffer.Objs[0].Clone());
                            }
                            DeleteObj(objId);
                        }
                        else {
                            // A clone of the earlier state is told its buffer and position through
                            // SetBufferIndex before it replaces the live object.
                            var obj = (Object.VObject)objBuffer.Objs[objBuffer.IxActive].Clone();
                            obj.SetBufferIndex(objBuffer.Objs, objBuffer.IxActive);
                            ReplaceObj(obj);
                        }
                    }
                }
            }
        }
        #endregion
        #region Select/Draw Area
        /// <summary>
        /// Only works with the Object tool; any other tool returns an empty list. The results of
        /// UngroupObj for every selected object are merged into one list.
        /// </summary>
        public System.Collections.Generic.List<Object.VObject> UngroupSelObjs() {
            System.Collections.Generic.List<Object.VObject> result = new System.Collections.Generic.List<Object.VObject>();
            if(_activeTool == Tools.Object) {
                // SelObjs is read once into an array before the loop runs.
                Object.VObject[] selObjs = SelObjs;
                foreach(Object.VObject selObj in selObjs) {
                    foreach(Object.VObject obj in UngroupObj(selObj)) {
                        result.Add(obj);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Matching uses VObject.Equals, not reference identity, so every object in _objs that
        /// Equals the source is updated from it, the source itself included if it is in the list.
        /// </summary>
        internal void UpdateMatchingObjects(Object.VObject source) {
            foreach(Object.VObject obj in _objs) {
                if(source.Equals(obj)) {
                    UpdateObject(obj, source);
                }
            }
        }
        #endregion
        #region CommitAddPolygonObject
        /// <summary>
        /// Ends the current control-point object without closing its path.
        /// </summary>
        internal void CommitAction() {
            FinishAddObjectCP(false);
        }

        /// <summary>
        /// Calling it when _action is not AddObjectCP does nothing. The path is rebuilt and
        /// finished before UpdateBound, so the bound is computed from the final shape.
        /// </summary>
        internal void FinishAddObjectCP(bool closePath) {
            if(_action == Actions.AddObjectCP) {
                _action = Actions.None;
                _selObj.IsCreating = false;
                _selObj.IsDirty = true;
                _selObj.RebuildPath();
                _selObj.FinishEdit(closePath);
                _selObj.UpdateBound();
            }
        }
        #endregion
        #region SetCanvasImage
        /// <summary>
        /// Applies the image with full UI refresh.
        /// </summary>
        internal void SetBackImage(System.Drawing.Image image, bool resize) {
            ApplyBackImage(false, image, resize);
        }

        /// <summary>
        /// With skipRefresh set, only the fields are updated; every EnableRedraw, ImageBox, layout
        /// and invalidate call is skipped. Without resize, only _backImage is replaced and redrawn.
        /// </summary>
        internal void ApplyBackImage(bool skipRefresh, System.Drawing.Image image, bool resize) {
            _backImage = image;
            System.Drawing.Size canvasSize = default;
            if(resize) {
                if(!skipRefresh) {
                    EnableRedraw(false, false);
                }
                if(_backImage != null) {
                    // The canvas size is the image size times _backImageSizePct, e.g. 800x600 with
                    // (1,1) gives 800x600, and at zoom 1.5 ImageBox becomes 1200x900.
                    var width = (int)(_backImage.Size.Width * _backImageSizePct.Width);
                    canvasSize = new System.Drawing.Size(width, (int)(_backImage.Size.Height * _backImageSizePct.Height));
                    if(!skipRefresh) {
                        ImageBox.Size = new System.Drawing.Size((int)(canvasSize.Width * _zoom), (int)(canvasSize.Height * _zoom));
                    }
                    _orgCanvasSize = canvasSize;
                    // Aspect ratio as width over height, 800/600 ≈ 1.333, later used by
                    // Ctrl-resizing of the picture box.
                    _picAspectRatio = _backImage.Size.Width / (float)_backImage.Size.Height;
                    _imageDPI = _backImage.GetDpi();
                    // Changing the image clears all object buffers, so undo history does not span
                    // the change.
                    DeleteAllObjBuffer();
                }
                if(!skipRefresh) {
                    UpdateCanvasLayout();
                    EnableRedraw(true, false);
                }
            }
            if(!skipRefresh) {
                ImageBox.Invalidate();
                RedrawBackImage(null);
            }
        }

        /// <summary>
        /// _backImage is set to the caller's image even when reload is false. With reload, Image
        /// and _backImage end up as two separate new bitmaps, neither of them the caller's
        /// instance.
        /// </summary>
        internal void LoadBackImage(System.Drawing.Image image, bool reload, bool resetSize) {
            _backImage = image;
            if(reload) {
                // Paired with EnableRedraw(true, true) below, so redraw is off for the whole
                // reload.
                EnableRedraw(false, true);
                if(_backImage != null) {
                    // The clone is used to build Image and then disposed, and _backImage is
                    // rebuilt as a copy of Image.
                    _backImage = (System.Drawing.Image)image.Clone();
                    // The previous _orgBackImage is disposed before Image is assigned.
                    _orgBackImage?.Dispose();
                    Image = new System.Drawing.Bitmap(_backImage);
                    _backImage.Dispose();
                    _backImage = new System.Drawing.Bitmap(Image);
                    if(resetSize) {
                        // resetSize puts the image back at the origin at scale 1 and sizes
                        // ImageBox to image size times zoom.
                        _backImagePos = System.Drawing.Point.Empty;
                        _backImageSizePct = new System.Drawing.Size(1, 1);
                        ImageBox.Size = new System.Drawing.Size((int)(_backImage.Size.Width * _zoom), (int)(_backImage.Size.Height * _zoom));
                        _orgCanvasSize = _backImage.Size;
                    }
                    _picAspectRatio = _backImage.Size.Width / (float)_backImage.Size.Height;
                    _imageDPI = _backImage.GetDpi();
                    DeleteAllObjBuffer();
                    UpdateCanvasLayout();
                    // Every object is marked dirty so it is drawn again over the new image.
                    foreach(Object.VObject obj in _objs) {
                        obj.IsDirty = true;
                    }
                }
                EnableRedraw(true, true);
            }
            ImageBox.Invalidate();
            RedrawBackImage(null);
        }

        #endregion
        #region Point/Rectangle ScaleByZoom
        /// <summary>
        /// Converts a zoomed view point to canvas coordinates, e.g. (100, 50) at zoom 2 becomes
        /// (50, 25).
        /// </summary>
        internal System.Drawing.PointF ToUnzoomedPoint(System.Drawing.PointF point) {
            return new System.Drawing.PointF(point.X / _zoom, point.Y / _zoom);
        }

        /// <summary>
        /// Opposite direction to ToUnzoomedPoint: multiplies by zoom. The rectangle is a struct
        /// passed by value, so the caller's copy is unchanged.
        /// </summary>
        internal System.Drawing.RectangleF ScaleRectangle(System.Drawing.RectangleF rect) {
            rect.X = rect.X * _zoom;
            rect.Y = rect.Y * _zoom;
            rect.Width = rect.Width * _zoom;
            rect.Height = rect.Height * _zoom;
            return rect;
        }
        #endregion
        #endregion
        #region Private Functions
        #region LoadSaveBackImage
        /// <summary>
        /// Reads one serialized MemoryStream from the formatter, the shape SaveCanvas writes. An
        /// empty stream returns false and leaves the ref image untouched.
        /// </summary>
        internal static bool TryLoadImage(System.Runtime.Serialization.IFormatter formatter, System.IO.FileStream stream, ref System.Drawing.Image image) {
            System.IO.MemoryStream imageStream = null;
            imageStream = (System.IO.MemoryStream)formatter.Deserialize(stream);
            bool hasImage = imageStream.Length > 0L;
            if(hasImage) {
                // The previous image is disposed only once a new one is known to be present.
                image?.Dispose();
                // Decoded with embedded color management and data validation, then copied into a
                // new Bitmap, since an image from Image.FromStream needs its stream to stay open;
                // the copy lets both be released.
                using(System.Drawing.Image decoded = System.Drawing.Image.FromStream(imageStream, true, true))
                    image = new System.Drawing.Bitmap(decoded);
                imageStream.Close();
            }
            return hasImage;
        }
        #endregion
        #region CreateSurrogateSelector
        /// <summary>
        /// Registers an Internal surrogate for each listed System.Drawing pen, brush, matrix and
        /// color-blend type, for every streaming context, so a formatter given this selector writes
        /// and reads them through those surrogates.
        /// </summary>
        internal static System.Runtime.Serialization.SurrogateSelector CreateSurrogateSelector() {
            var selector = new System.Runtime.Serialization.SurrogateSelector();
            selector.AddSurrogate(typeof(System.Drawing.Pen), new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.All), new Internal.PenSurrogate());
            selector.AddSurrogate(typeof(System.Drawing.SolidBrush), new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.All), new Internal.SolidBrushSurrogate());
            selector.AddSurrogate(typeof(System.Drawing.Drawing2D.Matrix), new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.All), new Internal.MatrixSurrogate());
            selector.AddSurrogate(typeof(System.Drawing.Drawing2D.ColorBlend), new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.All), new Internal.ColorBlendSurrogate());
            selector.AddSurrogate(typeof(System.Drawing.Drawing2D.LinearGradientBrush), new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.All), new Internal.LinearGradientSurrogate());
            selector.AddSurrogate(typeof(System.Drawing.Drawing2D.PathGradientBrush), new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.All), new Internal.PathGradientSurrogate());
            selector.AddSurrogate(typeof(System.Drawing.TextureBrush), new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.All), new Internal.TextureBrushSurrogate());
            selector.AddSurrogate(typeof(System.Drawing.Drawing2D.HatchBrush), new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.All), new Internal.HatchBrushSurrogate());
            return selector;
        }
        #endregion
        #region SaveData
        /// <summary>
        /// Writes the image as PNG into a MemoryStream and serializes that stream. A null image
        /// serializes an empty stream, which TryLoadImage reads as "no image".
        /// </summary>
        internal static void SaveCanvas(System.Runtime.Serialization.IFormatter formatter, System.IO.FileStream stream, System.Drawing.Image image, System.Drawing.SizeF dpi) {
            var imageStream = new System.IO.MemoryStream();
            try {
                if(image != null) {
                    var oldDpi = image.GetDpi();
                    // The requested DPI is stamped on the image only for the save and the old
                    // value is set back afterwards.
                    image.SetDpi(dpi);
                    image.Save(imageStream, System.Drawing.Imaging.ImageFormat.Png);
                    // Trims the buffer capacity to the written length, so the serialized stream
                    // carries no unused bytes.
                    imageStream.Capacity = (int)imageStream.Length;
                    image.SetDpi(oldDpi);
                }
                formatter.Serialize(stream, imageStream);
            }
            finally {
                if(imageStream != null) {
                    imageStream.Dispose();
                }
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// With Ctrl held and focus on the canvas, the cursor shows SizeAll as a cue that Ctrl-drag
        /// on empty canvas moves the background image; the Pan tool keeps its own cursor.
        /// </summary>
        private void Canvas_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            if(e.Control) {
                if(_activeTool != Tools.Pan) {
                    if(Focused) {
                        ImageBox.Cursor = System.Windows.Forms.Cursors.SizeAll;
                    }
                }
            }
        }

        private void Canvas_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
            if(!e.Control) {
                if(_activeTool != Tools.Pan) {
                    // The SizeAll cursor is kept while a background-image move is in progress,
                    // even after Ctrl is released.
                    if(Focused && _action != Actions.MoveBackImage) {
                        ImageBox.Cursor = System.Windows.Forms.Cursors.Default;
                    }
                }
            }
        }

        private void Canvas_Load(object sender, System.EventArgs e) {
            InitCanvas();
        }

        /// <summary>
        /// Walks up the parent chain to the nearest Form; if none is found, _parentForm keeps its
        /// earlier value.
        /// </summary>
        private void Canvas_ParentChanged(object sender, System.EventArgs e) {
            for(System.Windows.Forms.Control parent = this.Parent; parent != null; parent = parent.Parent) {
                if(parent is System.Windows.Forms.Form) {
                    _parentForm = (System.Windows.Forms.Form)parent;
                    break;
                }
            }
        }

        protected void Canvas_Resize(object sender, System.EventArgs e) {
            UpdateCanvasLayout();
        }

        /// <summary>
        /// Clears _updateBuffer whenever the control scrolls.
        /// </summary>
        private void Canvas_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e) {
            _updateBuffer = false;
        }

        private void Canvas_Activated(object sender, System.EventArgs e) {
            picCanvas_DoDrawCoords(true);
        }
        #endregion
        #region ResizePicBox
        /// <summary>
        /// Stores the press position in screen coordinates, the same space the move handler
        /// compares against.
        /// </summary>
        private void PicBox_ResizeStart(object sender, System.Windows.Forms.MouseEventArgs e) {
            _action = Actions.ResizePicBox;
            _oldLoc = ((System.Windows.Forms.Control)sender).PointToScreen(e.Location);
        }

        private void PicBox_ResizeMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            if(_action == Actions.ResizePicBox) {
                // On the screen, since a top or left handle does not travel with the cursor.
                System.Drawing.Point location = ((System.Windows.Forms.Control)sender).PointToScreen(e.Location);
                // Growth since the previous move event, in zoomed pixels.
                System.Drawing.Size delta = System.Drawing.Size.Round(new System.Drawing.SizeF(location) - new System.Drawing.SizeF(_oldLoc));
                HandlePos handle = GetHandlePos(sender as System.Windows.Forms.Panel);
                System.Drawing.Size newSize;
                // Top and left handles grow the box when dragged up or left, so their axis is
                // negated; center handles zero the axis they cannot change. Example: TopLeft
                // dragged by (-10, -5) gives delta (10, 5), growing the box by 10x5.
                switch(handle) {
                case HandlePos.TopLeft: delta.Width = delta.Width * -1; delta.Height = delta.Height * -1; break;
                case HandlePos.TopCenter: delta.Width = 0; delta.Height = delta.Height * -1; break;
                case HandlePos.TopRight: delta.Height = delta.Height * -1; break;
                case HandlePos.LeftCenter: delta.Width = delta.Width * -1; delta.Height = 0; break;
                case HandlePos.RightCenter: delta.Height = 0; break;
                case HandlePos.BottomLeft: delta.Width = delta.Width * -1; break;
                case HandlePos.BottomCenter: delta.Width = 0; break;
                case HandlePos.BottomRight: break;
                }
                newSize = ImageBox.Size + delta;
                // Ctrl keeps the image aspect ratio: top and bottom center handles derive width
                // from height, all others derive height from width, e.g. ratio 1.5 and width 300
                // give height 200.
                if((ModifierKeys & System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Control) {
                    if(handle == HandlePos.TopCenter || handle == HandlePos.BottomCenter) {
                        newSize.Width = (int)(newSize.Height * _picAspectRatio);
                    }
                    else {
                        newSize.Height = (int)(newSize.Width / _picAspectRatio);
                    }
                }
                // Converts to unzoomed size and clamps each side to at least 1 pixel.
                newSize = System.Drawing.Size.Round(new System.Drawing.SizeF(newSize.Width / _zoom, newSize.Height / _zoom));
                newSize.Width = newSize.Width < 1 ? 1 : newSize.Width;
                newSize.Height = newSize.Height < 1 ? 1 : newSize.Height;
                // delta now becomes the background image offset: right and bottom edges grow away
                // from the image, so those axes are zeroed, while top and left growth shifts the
                // image by the same amount, keeping it in place as the canvas grows before it.
                switch(handle) {
                case HandlePos.TopRight: delta.Width = 0; break;
                case HandlePos.RightCenter: delta.Width = 0; break;
                case HandlePos.BottomLeft: delta.Height = 0; break;
                case HandlePos.BottomCenter: delta.Height = 0; break;
                case HandlePos.BottomRight: delta.Width = 0; delta.Height = 0; break;
                case HandlePos.TopLeft: break;
                case HandlePos.TopCenter: break;
                }
                _backImagePos = _backImagePos + delta;
                // Updated on every move, so each delta is measured from the previous event rather
                // than from the press.
                _oldLoc = location;
                EnableRedraw(false);
                ResizePictureBox(newSize);
                // When the right or bottom edge grows, scrolling to the maximum keeps the moving
                // edge in view.
                switch(handle) {
                case HandlePos.TopRight: case HandlePos.RightCenter: case HandlePos.BottomRight: HorizontalScroll.Value = HorizontalScroll.Maximum; break;
                }
                if(handle == HandlePos.BottomLeft || handle == HandlePos.BottomCenter || handle == HandlePos.BottomRight) {
                    VerticalScroll.Value = VerticalScroll.Maximum;
                }
                EnableRedraw(true);
            }
        }

        private void PicBox_ResizeEnd(object sender, System.Windows.Forms.MouseEventArgs e) {
            _action = Actions.None;
        }
        #endregion
        #region picCanvas_DoubleClick
        private void Canvas_Click(object sender, System.EventArgs e) {
            // Set for the whole handler and cleared at its end.
            _disableLastUpdateObj = true;
            if(_activeTool == Tools.Object) {
                if(_selObj == null) {
                    Object.VObject drawObj = DrawObj;
                    // With no selection, a new object is added at the last click location only if
                    // _enableAddOriginal is set or the draw object is an image.
                    if(_enableAddOriginal || drawObj is Object.VImage) {
                        SelectedObj = AddObject(_lastClickLoc, true);
                        // A synthetic mouse event with no button, one click and no wheel delta
                        // carries the click point to OnNewObjectAdded.
                        System.Windows.Forms.MouseEventArgs mouseArgs = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.None, 1, (int)_lastClickLoc.X, (int)_lastClickLoc.Y, 0);
                        OnNewObjectAdded(new CanvasEventArgs(_selObj, mouseArgs));
                    }
                }
                else {
                    if(_selObj is Object.VCallout) {
                        Object.VCallout callout = (Object.VCallout)_selObj;
                        // The callout's text moves into editBox and is cleared on the callout,
                        // which is redrawn so the text is not painted under the edit box.
                        editBox.Text = callout.Text;
                        callout.Text = string.Empty;
                        Redraw(callout);
                        System.Drawing.RectangleF bounds = callout.Bound;
                        System.Drawing.SizeF stroke = callout.Stroke;
                        float inflateX = -stroke.Width;
                        System.Drawing.SizeF strokeY = callout.Stroke;
                        // The edit box area is the callout bound shrunk by the stroke on each side
                        // and by one pixel, then zoomed and mapped from ImageBox to this control's
                        // coordinates.
                        bounds.Inflate(inflateX, -strokeY.Height);
                        bounds.Size = bounds.Size - new System.Drawing.SizeF(1, 1);
                        bounds = RectangleToClient(ImageBox.RectangleToScreen(System.Drawing.Rectangle.Round(ScaleRectangle(bounds))));
                        System.Drawing.Font oldFont = editBox.Font;
                        // The font size is scaled by zoom times 0.75 and Bold is added, e.g. size
                        // 16 at zoom 2 becomes 24. The old font is disposed only after the new one
                        // is assigned.
                        editBox.Font = new System.Drawing.Font(callout.Font.Name, callout.Font.Size * _zoom * 0.75f, callout.Font.Style | System.Drawing.FontStyle.Bold, callout.Font.Unit, callout.Font.GdiCharSet, callout.Font.GdiVerticalFont);
                        oldFont.Dispose();
                        editBox.Location = System.Drawing.Point.Round(bounds.Location);
                        editBox.Size = System.Drawing.Size.Round(bounds.Size);
                        switch(callout.Alignment) {
                        case Object.VObject.HAlignment.Center: editBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center; break;
                        case Object.VObject.HAlignment.Left: editBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Left; break;
                        case Object.VObject.HAlignment.Right: editBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right; break;
                        }
                        editBox.Show();
                        editBox.Focus();
                        OnTextEditStarted(new CanvasEventArgs(_selObj));
                    }
                }
            }
            // Runs for any tool: a selected polygon toggles a curve at the click point before the
            // control-point object is finished with a closed path.
            if(_selObj is Object.VPolygon) {
                (_selObj as Object.VPolygon).ToggleCurveAtPoint(_lastClickLoc);
            }
            FinishAddObjectCP(true);
            if(_selObj is Object.VPolygon) {
                OnSelectedObjResized(new CanvasEventArgs(_selObj));
            }
            _disableLastUpdateObj = false;
        }
        #endregion
        #region MouseDown
        protected void picCanvas_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            // While saving, a press only shows the wait cursor.
            if(_isSaving) {
                Cursor = System.Windows.Forms.Cursors.WaitCursor;
            }
            else {
                Focus();
                bool ctrl = (ModifierKeys & System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Control;
                // Hit-testing uses the unzoomed location; _lastClickLoc keeps it for the click
                // handler.
                _objProcs.Clear();
                System.Drawing.PointF location = ToUnzoomedPoint(e.Location);
                _lastClickLoc = location;
                System.Drawing.Point point = System.Drawing.Point.Round(location);
                Object.VObject hitObj;
                int hitIxCP;
                GetHitObject(location, out hitObj, out hitIxCP);
                // Left presses are ignored for selection while control points are still being
                // added.
                if(e.Button == System.Windows.Forms.MouseButtons.Left && _action != Actions.AddObjectCP) {
                    if(_activeTool == Tools.Pan) {
                        _action = Actions.Pan;
                        // Panning uses a cursor loaded from the control's resources.
                        ImageBox.Cursor = new System.Windows.Forms.Cursor(GetType(), Internal.ResourceStrings.Get(3340));
                    }
                    else {
                        if(_activeTool != Tools.SelectArea) {
                            // Outside area selection, pressing on empty space or on an unselected
                            // object without Ctrl clears the selection, so Ctrl-press adds to it.
                            if(hitObj == null || (!ctrl && !hitObj.Selected)) {
                                ClearSelected(true);
                            }
                        }
                        if(hitObj == null) {
                            Object.VObject drawObj = DrawObj;
                            if(ctrl && _backImage != null) {
                                _action = Actions.MoveBackImage;
                                ImageBox.Cursor = System.Windows.Forms.Cursors.SizeAll;
                            }
                            else if(_activeTool == Tools.SelectArea) {
                                // The single _selAreaObj is reused: a polygon area starts adding
                                // control points, any other shape is resized from its first
                                // control point.
                                _selAreaObj.Selected = false;
                                _selAreaObj.Location = location;
                                SelectedObj = _selAreaObj;
                                _selIxCP = _selObj.IxCPFirst;
                                if(_selObj is Object.VPolygon) {
                                    _selObj.AddControlPoint(location);
                                    _action = Actions.AddObjectCP;
                                }
                                else {
                                    _action = Actions.ResizeObject;
                                }
                                OnSelAreaStarted(new CanvasEventArgs(_selObj, e));
                            }
                            else if(drawObj == null) {
                                _action = Actions.SelectObjects;
                                _selRectF = System.Drawing.RectangleF.Empty;
                                SelectedObj = null;
                            }
                            else if(drawObj is Object.VImage) {
                                SelectedObj = null;
                                _action = Actions.None;
                            }
                            else {
                                _action = Actions.AddObject;
                            }
                        }
                        else if(ctrl && hitObj.Selected && hitIxCP == -1) {
                            _action = Actions.None;
                            hitObj.IsMoving = false;
                            hitObj.IsResizing = false;
                            DeselectObj(hitObj);
                        }
                        else {
                            // Pressing the body moves the object, pressing a control point resizes
                            // it, each only if the object allows it.
                            if(hitIxCP == -1) {
                                _action = hitObj.IsMovable ? Actions.MoveObjects : Actions.None;
                            }
                            else {
                                _action = hitObj.IsResizable ? Actions.ResizeObject : Actions.None;
                            }
                            SelectedObj = hitObj;
                            _selIxCP = hitIxCP;
                        }
                    }
                }
                else if(e.Button == System.Windows.Forms.MouseButtons.Right) {
                    // A right press changes the selection only for the Object and SelectMultiArea
                    // tools.
                    if(_activeTool == Tools.Object || _activeTool == Tools.SelectMultiArea) {
                        if(hitObj == null || (!ctrl && !hitObj.Selected)) {
                            ClearSelected(false);
                        }
                        SelectedObj = hitObj;
                    }
                }
                // Both the raw zoomed location and the rounded unzoomed one are kept as starting
                // points for the following move events.
                _oldOrgLoc = e.Location;
                _oldLoc = point;
                if(_activeTool == Tools.Object) {
                    _drawMode = DrawModes.Fast;
                }
                OnCanvasMouseDown(new CanvasEventArgs(_selObj, e));
            }
        }
        #endregion
        #endregion
    }
}
