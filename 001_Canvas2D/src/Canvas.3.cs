/*
 * Part of the Canvas control that moves objects between the object list and the background, reads
 * and changes their stacking order, loads and saves canvas files and images, pastes and redoes,
 * and resizes the background and picture box. Objects live in the linked list _objs: the first
 * node is the back-most, and every renderer here draws in list order. The background is kept as
 * _orgBackImage and _backImage, placed by _backImagePos and scaled by _backImageSizePct, with
 * _imageEffect reapplied after changes. Open must read values in exactly the order Save writes
 * them. Several methods switch _drawMode for the duration of a render and then restore it.
 */
using Canvas2D.Object;
using FinalLI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace Canvas2D
{
    public sealed partial class Canvas : UserControl
    {
        /// <summary>
        /// Commits any pending action, then draws the object into both background images through
        /// the ref overload and reapplies the effect. After that the object is detached and
        /// removed, so it survives only as pixels.
        /// </summary>
        public void FlattenObj(VObject obj)
        {
            ThrowIf_NotSaving();
            CommitAction();

            // Change drawmode
            var saveDrawMode = _drawMode;
            // Flatten stays set while both images are drawn into and the effect is reapplied. The
            // saved mode is restored only after the object has left the list.
            _drawMode = DrawModes.Flatten;

            // Clearing the selection first keeps SelectedObj from pointing at an object that is
            // about to leave the canvas.
            if (obj.Selected)
            {
                obj.Selected = false;
                SelectedObj = null;
            }

            // The original image is drawn into first and the current background second, and only
            // then is the effect applied, so the effect result includes the flattened object.
            FlattenObj(obj, ref _orgBackImage);
            FlattenObj(obj, ref _backImage);
            _imageEffect.Apply();

            // The object's Canvas link is cleared before it is removed from _objs, so the detached
            // object no longer refers to this control.
            obj.Canvas = null;
            _objs.Remove(obj);

            // Set drawmode back
            _drawMode = saveDrawMode;
        }
        /// <summary>
        /// Each object gets its own call with its own commit and draw-mode swap. The guard here
        /// runs before any object is flattened.
        /// </summary>
        public void FlattenObj(VObject[] objs)
        {
            ThrowIf_NotSaving();

            foreach (var obj in objs)
                FlattenObj(obj);
        }
        /// <summary>
        /// Returns a snapshot array, so callers can change the list while they iterate it, as
        /// SendObjBackward and SendObjToBack do.
        /// </summary>
        public VObject[] GetObjects()
        {
            return _objs.ToArray();
        }

        /// <summary>
        /// Gets the selected areas in the specific mode.
        /// </summary>
        public Region GetSelectedAreas()
        {
            // Starts from an empty region, so for any other last tool, or when no single area
            // exists, the result is empty but still goes through the transform.
            Region region = new Region(Rectangle.Empty);
            switch (_lastSelTool)
            {
                case Tools.SelectArea:
                    if (_selAreaObj != null)
                        region = _selAreaObj.GetRegion();
                    break;
                case Tools.SelectMultiArea:
                    foreach (var item in _objAreas)
                        region.Union(item.GetRegion());
                    break;
            }

            // Transform clip region
            var matrix = new Matrix();
            // The transforms are prepended, so points are moved by the last call first: minus
            // _backImagePos, then divided by the size percentage, then minus the effect offset.
            // With position (10,20), 50% size and no offset, (30,40) becomes (20,20) and then
            // (40,40) in original-image pixels.
            var effectCorr = _imageEffect.GetOrgImagePos();
            matrix.Translate(-effectCorr.X, -effectCorr.Y);
            matrix.Scale(1 / _backImageSizePct.Width, 1 / _backImageSizePct.Height);
            matrix.Translate(-_backImagePos.X, -_backImagePos.Y);
            region.Transform(matrix);

            return region;
        }
        /// <summary>
        /// Returns a copy of _objAreas, the same list GetSelectedAreas unions for multi-area
        /// selection.
        /// </summary>
        public VObject[] GetSelObjects()
        {
            return _objAreas.ToArray();
        }
        public void GroupSelObjs()
        {
            GroupObjs(SelObjs);
        }
        /// <summary>
        /// Marks every object selected without clearing anything first. If nothing was selected,
        /// the back-most object becomes SelectedObj; otherwise SelectedObj keeps its value.
        /// </summary>
        public void SelectAllObj()
        {
            foreach (var obj in _objs)
            {
                obj.Selected = true;
                if (SelectedObj == null)
                    SelectedObj = obj;
            }
        }
        /// <summary>
        /// The back-most object is the first node. An object not on the canvas is reported as
        /// neither back nor front.
        /// </summary>
        public bool IsObjBack(VObject obj)
        {
            var node = _objs.Find(obj);
            if (node == null)
                return false;
            return node.Previous == null;
        }
        /// <summary>
        /// Walks from back to front and answers with whichever of the two objects comes first. If
        /// both are the same object, or obj1 is absent, the result is false. If obj2 is absent but
        /// obj1 is present, the result is true.
        /// </summary>
        public bool IsObjBehind(VObject obj1, VObject obj2)
        {
            foreach (var obj in _objs)
            {
                if (obj == obj2)
                    return false;
                else if (obj == obj1)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// The front-most object is the last node, the one drawn last.
        /// </summary>
        public bool IsObjFront(VObject obj)
        {
            var node = _objs.Find(obj);
            if (node == null)
                return false;
            return node.Next == null;
        }
        /// <summary>
        /// An empty path does nothing. Otherwise a new image object is added at the origin and
        /// selected, and only then is the file loaded into it.
        /// </summary>
        public void LoadNewImage(string imagePath)
        {
            PointF point = new PointF(0, 0);

            if (imagePath != "")
            {
                VImage img = null;
                // If loading fails, the half-made image object is deleted and the user sees an
                // error box. If AddImage itself throws, img is still null and there is nothing to
                // delete.
                try
                {
                    SelectedObj = AddImage(point);
                    img = _selObj as VImage;
                    img.LoadImage(imagePath);
                }
                catch
                {
                    // The image object that could not load its image goes again.
                    if (img != null)
                        DeleteObj(img);
                    var result = MessageBox.Show(this, $"Could not load the selected image from '{imagePath}'. " +
                        $"Verify that you have the proper permissions and that the file exists.",
                        @"Could not Load the Image", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Resets to an empty document between the ActionPerforming and ActionPerformed events.
        /// Clearing _fileName means a later parameterless Save gets an empty path.
        /// </summary>
        public void New()
        {
            OnActionPerforming(null);
            ClearCanvas();
            DeleteAllObjBuffer();
            SelectedObj = null;
            _fileName = "";
            _action = Actions.None;
            ImageBox.Invalidate();
            OnActionPerformed(null);
        }
        /// <summary>
        /// Reads values in the exact sequence Save writes them: version, DPI, the original-only
        /// flag, canvas size, images, placement, effect, objects and undo history. Any change to
        /// one method's order needs the same change in the other.
        /// </summary>
        public void Open(string filePath)
        {
            ThrowIf_NotSaving();
            CommitAction();
            IFormatter formatter = new BinaryFormatter();
            formatter.SurrogateSelector = CreateSurrogateSelector();
            // The binder receives the same surrogate selector as the formatter, so types are
            // resolved consistently with how they are deserialized.
            formatter.Binder = new Internal.CanvasFileBinder((SurrogateSelector)formatter.SurrogateSelector);

            FileStream file = File.OpenRead(filePath);
            try
            {
                _fileVersion = (string)formatter.Deserialize(file);
                _imageDPI = (SizeF)formatter.Deserialize(file);
                _isSaveOrgImageOnly = (bool)formatter.Deserialize(file);
                var orgCanvasSize = (Size)formatter.Deserialize(file);
                // The original image is always stored. The processed background follows only when
                // the file was not saved as original-only, and a successful load schedules a
                // resize on the next layout.
                TryLoadImage(formatter, file, ref _orgBackImage);
                if (!(_isSaveOrgImageOnly))
                {
                    if (TryLoadImage(formatter, file, ref _backImage))
                    {
                        _pendingResizeImage = true;
                        PerformLayout();
                    }
                }
                _backImagePos = (Point)formatter.Deserialize(file);
                _backImageSizePct = (SizeF)formatter.Deserialize(file);
                // The effect is deserialized without a canvas. It is attached here before Apply
                // can run against this control's images.
                _imageEffect = (ImageEffects)formatter.Deserialize(file);
                _imageEffect.Canvas = this;
                _imageEffect.Apply();
                // In original-only files the background produced by Apply is disposed, and the
                // effect is switched to TransformImageOnly before the layout pass.
                if (_isSaveOrgImageOnly)
                {
                    General.Dispose(ref _backImage);
                    _imageEffect.TransformImageOnly = true;
                    _pendingResizeImage = true;
                    PerformLayout();
                }
                ResizePictureBox(orgCanvasSize, ResizeType.Both, false);

                // The whole object list is replaced. DeleteAllObjBuffer runs before the file's
                // buffers are read, so it acts on the previous document's history.
                _objs = (LinkedList<VObject>)formatter.Deserialize(file);
                DeleteAllObjBuffer();
                _ixUndoRedoBuffer = (int)formatter.Deserialize(file);
                _undoRedoBuffers = (List<UndoRedoBuffer>)formatter.Deserialize(file);
                _objBuffers = (Dictionary<int, ObjBuffer>)formatter.Deserialize(file);
                _maxUndoRedo = (int)formatter.Deserialize(file);
            }
            finally { file?.Dispose(); }

            // To make sure all the objects size are synchronized
            foreach (var obj in _objs)
            {
                obj.Canvas = this;
                obj.MaintainRatio = true;
                obj.UpdateSize();
            }

            SelectedObj = null;

            // To make sure all the objects size are synchronized
            foreach (var item in _objBuffers.Values)
                foreach (var obj in item.Objs)
                {
                    obj.Canvas = this;
                    obj.UpdateSize();
                }
            // New objects take ids after those in the file, its history included.
            _lastObjId = MaxId(_objs.Concat(_objBuffers.Values.SelectMany(item => item.Objs)));

            _fileName = filePath;
            _action = Actions.None;
            // Refresh repaints at once, so the loaded document is visible before ActionPerformed
            // is raised.
            ImageBox.Refresh();
            OnActionPerformed(null);
        }
        public void OpenImage(string filePath)
        {
            Image image = null;
            try
            {
                // Any load failure leaves every field unchanged, because nothing is assigned
                // before the image is read.
                image = Image.FromFile(filePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // The file image is copied into new Bitmaps for the Image property and for _backImage,
            // and is disposed after use. This releases the file that Image.FromFile holds open.
            _orgBackImage?.Dispose();
            Image = new Bitmap(image);
            _backImage?.Dispose();
            _backImage = new Bitmap(image);
            // A new image starts at the origin at 100% size, dropping any earlier placement.
            _backImagePos = Point.Empty;
            _backImageSizePct = new SizeF(1, 1);

            // Set the image's DPI
            _imageDPI = new SizeF(image.HorizontalResolution, image.VerticalResolution);

            // The update is bracketed by ApplyImageEffect(false, true) and ApplyImageEffect(true,
            // true), the same pairing the resize methods use around their changes.
            ApplyImageEffect(false, true);
            image.Dispose();

            // The picture box is the image size times zoom: an 800x600 image at zoom 1.5 gives
            // 1200x900. _orgCanvasSize keeps 800x600, and the aspect ratio becomes 1.333.
            ImageBox.Size = new Size((int)(_backImage.Size.Width * _zoom), (int)(_backImage.Size.Height * _zoom));
            _orgCanvasSize = _backImage.Size;
            _picAspectRatio = (float)_backImage.Size.Width / _backImage.Size.Height;

            PerformLayout();
            Refresh();

            _gCanvas.DrawImage(_backImage, 0, 0);

            AlignObjects();
            foreach (var item in _objs)
                item.MaintainRatio = true;

            ImageBox.Refresh();
            ApplyImageEffect(true, true);
            OnActionPerformed(null);
        }
        /// <summary>
        /// Paste works only when the canvas is writable and the object tool is active. Otherwise it
        /// silently does nothing.
        /// </summary>
        public void Paste()
        {
            if (!ReadOnly)
            {
                if (_activeTool == Tools.Object)
                {
                    ThrowIf_NotSaving();
                    CommitAction();
                    ClearSelected(true);

                    foreach (var item in _copiedObjs)
                    {
                        // The stored copy itself is moved before cloning, so each paste lands 20
                        // pixels further down-right than the previous one: 20, then 40, then 60.
                        item.Move(new SizeF(20, 20));
                        VObject obj = (VObject)item.Clone();
                        // Each clone takes the next id after _lastObjId and joins the front of the
                        // stack as a selected object.
                        obj.Id = ++_lastObjId;
                        obj.Selected = true;
                        _objs.AddLast(obj);
                        obj.Initialize();
                        UpdateContainer(obj);
                    }
                    UpdateObjOrders(false);

                    // The last pasted object becomes SelectedObj. With nothing copied, the
                    // selection stays cleared.
                    if (_copiedObjs.Count > 0)
                        SelectedObj = _objs.Last.Value;
                }
            }
        }
        public void Redo()
        {
            if (CanRedo())
            {
                // The index is moved forward before it is read, so it always names the last action
                // that was applied.
                var actBfr = _undoRedoBuffers[++_ixUndoRedoBuffer];

                // For an ungroup, each object's buffer is advanced and the distinct parent ids are
                // collected. Children 5, 6 and 7 that all have parent 9 yield the single id 9, and
                // that container is ungrouped once from a clone of its active state.
                if (actBfr.Type == UndoRedoType.Ungroup)
                {
                    var objIds = new List<int>();
                    foreach (int item in actBfr.ObjIds)
                    {
                        var objBfr = _objBuffers[item];
                        var objBfrId = objBfr.Objs[++objBfr.IxActive].ParentId;
                        if (!(objIds.Contains(objBfrId)))
                            objIds.Add(objBfrId);
                    }

                    foreach (var objId in objIds)
                    {
                        var objBfr = _objBuffers[objId];
                        var container = (VContainer)objBfr.Objs[objBfr.IxActive].Clone();
                        var unGroupedObjs = UngroupObj(container);
                    }
                }
                else
                    foreach (int item in actBfr.ObjIds)
                    {
                        var objBfr = _objBuffers[item];
                        var obj = (VObject)objBfr.Objs[++objBfr.IxActive].Clone();

                        // Redoing a group puts the container in place of its selected members and
                        // then deletes the members. Every other case replaces the live object with
                        // the clone after telling the clone its buffer position.
                        if (obj is VContainer && actBfr.Type == UndoRedoType.Group)
                        {
                            var container = (VContainer)obj;
                            var cntObjs = container.GetObjs();
                            ExecuteReplaceSelObj(cntObjs, obj.ToList());
                            foreach (var item2 in cntObjs)
                            {
                                DeleteObj(item2);
                            }
                        }
                        else
                        {
                            obj.SetBufferIndex(objBfr.Objs, objBfr.IxActive);
                            ReplaceObj(obj);
                        }
                    }
            }
        }

        /// <summary>
        /// Redraws the specific region of the PictureBox.
        /// </summary>
        /// <param name="rect">
        /// The region in the PictureBox to redraw.
        /// </param>
        public void Redraw(RectangleF rect)
        {
            // Rounds the float rectangle to whole pixels before invalidating.
            ImageBox.Invalidate(Rectangle.Round(rect));
        }

        /// <summary>
        /// Redraws the region that the specific object occupies in the PictureBox.
        /// </summary>
        /// <param name="obj">
        /// The object in the PictureBox to redraw.
        /// </param>
        public void Redraw(VObject obj)
        {
            if (!(obj == null))
            {
                // While the object is saving or transforming, the whole picture box is invalidated
                // instead of two bounding rectangles.
                if (obj.IsSavingOrTransforming())
                {
                    ImageBox.Invalidate();
                    return;
                }
                // Invalidate the modified object
                ImageBox.Invalidate(Rectangle.Round(obj.GetObjBoundRectF(false)));

                // Invalidate the areas of other objects that were clipped because
                // of overlapping with this object
                ImageBox.Invalidate(Rectangle.Round(obj.GetClipBounds()));
            }
        }
        /// <summary>
        /// With commit false, a drag is started and a clone of the current effect is kept so
        /// RestoreEffect can undo the change. With commit true, that backup is cleared.
        /// </summary>
        public void ReplaceEffect(ImageEffects effect, bool commit)
        {
            if (!commit)
                BeginImageEffectDrag();

            _replacedEffect = commit ? null : (ImageEffects)_imageEffect.Clone();
            // Any earlier background backup is disposed and replaced by a clone of the current
            // background, so the backup always matches the state before this replacement.
            Utilities.DisposeImage(_replacedBackImage);
            if (_backImage != null)
                _replacedBackImage = (Image)_backImage.Clone();
            // The effect is cloned so later changes to the caller's instance do not reach the
            // canvas.
            _imageEffect = (ImageEffects)effect.Clone();
            _imageEffect.Canvas = this;
            _imageEffect.Apply();
            _imageEffect.Redraw();
        }

        /// <summary>
        /// Replaces all the selecting objects with the specific object.
        /// </summary>
        /// <param name="obj">
        /// A <see cref="VObject">VObject</see> to replace the selecting objects with.
        /// </param>
        public void ReplaceSelObj(VObject obj, bool commit)
        {
            // Nothing happens without a selection or with a null object. Otherwise the list
            // overload receives the same instance once for each selected object, for example three
            // entries when three objects are selected.
            if (HasSelection)
            {
                if (obj != null)
                {
                    List<VObject> objs = new List<VObject>();
                    int count = SelObjs.Length;
                    for (int i = 0; i < count; i++)
                    {
                        objs.Add(obj);
                    }
                    ReplaceSelObj(objs, commit);
                }
            }
        }
        public void ResizeBackImage(
            float pctWidth, float pctHeight, ResizeType resizeType, bool resizeCanvas)
        {
            // The effect is suspended while the scale changes and reapplied at the end.
            ApplyImageEffect(false, true);
            // To resize the objects
            var oldSizePct = _backImageSizePct;
            // Width and Height modes use one percentage for both axes, keeping the aspect ratio:
            // Width with 0.5 sets 50% by 50%. Both mode scales each axis on its own.
            switch (resizeType)
            {
                case ResizeType.Width:
                    _backImageSizePct.Width = pctWidth;
                    _backImageSizePct.Height = pctWidth;
                    break;
                case ResizeType.Height:
                    _backImageSizePct.Width = pctHeight;
                    _backImageSizePct.Height = pctHeight;
                    break;
                case ResizeType.Both:
                    _backImageSizePct.Width = pctWidth;
                    _backImageSizePct.Height = pctHeight;
                    break;
            }

            // With auto-sizing, objects are scaled by new over old: going from 100% to 50% passes
            // 0.5 and 0.5. Without it, each object only has MaintainRatio set from whether it
            // still preserves its aspect ratio.
            if (_autoSizeObjs)
                AdjustAllObjs(
                    _backImageSizePct.Width / oldSizePct.Width,
                    _backImageSizePct.Height / oldSizePct.Height);
            else
                foreach (var obj in _objs)
                    obj.MaintainRatio = obj.IsAspectRatioPreserved();

            // The new canvas size is the background size times the percentages, so 800 wide at 0.5
            // gives 400. In Width or Height mode, ResizePictureBox recomputes the other side from
            // the aspect ratio.
            if (resizeCanvas)
                ResizePictureBox(
                    new Size((int)(_backImage.Width * pctWidth), (int)(_backImage.Height * pctHeight)),
                    resizeType, true);
            else
                ImageBox.Invalidate();
            ApplyImageEffect(true, true);
        }
        /// <summary>
        /// Converts pixel sizes into fractions of the current background: 400 on an 800-pixel-wide
        /// image is 0.5.
        /// </summary>
        public void ResizeBackImage(int width, int height, ResizeType resizeType, bool resizeCanvas)
        {
            ResizeBackImage((float)width / _backImage.Width, (float)height / _backImage.Height, resizeType, resizeCanvas);
        }
        public void ResizePictureBox(Size size)
        {
            ResizePictureBox(size, ResizeType.Both, true);
        }
        public void ResizePictureBox(Size size, ResizeType resizeType)
        {
            ResizePictureBox(size, resizeType, true);
        }
        /// <summary>
        /// Only the dimensions that the resize type uses are checked, and each must be at least 1.
        /// </summary>
        public void ResizePictureBox(Size size, ResizeType resizeType, bool alignObjects)
        {
            if (resizeType == ResizeType.Both)
            {
                if (size.Width < 1 || size.Height < 1)
                    throw new ArgumentException("The width and height must be greater than zero.");
            }
            if (resizeType == ResizeType.Width)
            {
                if (size.Width < 1)
                    throw new ArgumentException("The width must be greater than zero.");
            }
            if (resizeType == ResizeType.Height)
            {
                if (size.Height < 1)
                    throw new ArgumentException("The height must be greater than zero.");
            }

            // The missing side comes from _picAspectRatio and is truncated: width 400 at ratio
            // 1.333 gives height 300.
            switch (resizeType)
            {
                case ResizeType.Width:
                    size.Height = (int)(size.Width / _picAspectRatio);
                    break;
                case ResizeType.Height:
                    size.Width = (int)(size.Height * _picAspectRatio);
                    break;
                case ResizeType.Both:
                    break;
            }

            // _orgCanvasSize keeps the unzoomed size, while the picture box is rounded up after
            // zooming.
            _orgCanvasSize = size;
            ImageBox.Size = Size.Ceiling(new SizeF(size.Width * _zoom, size.Height * _zoom));
            PerformLayout();

            ApplyImageEffect(false, false);

            Refresh();
            // Objects are realigned only when asked. Open passes false because the file already
            // holds the objects' positions.
            if (alignObjects)
                AlignObjects();

            ApplyImageEffect(true, false);

            ImageBox.Refresh();
            OnActionPerformed(null);
        }
        public void RestoreEffect()
        {
            RestoreEffect(false);
        }
        /// <summary>
        /// Restores only when both an effect backup and a background backup exist. The saved effect
        /// is reapplied, and then the backup image replaces the background Apply built.
        /// </summary>
        public void RestoreEffect(bool refresh)
        {
            // restore effect
            if (_replacedEffect != null)
            {
                if (_replacedBackImage != null)
                {
                    _imageEffect = (ImageEffects)_replacedEffect.Clone();
                    _imageEffect.Canvas = this;
                    _imageEffect.Apply();

                    // The backup itself becomes the background; the one Apply made goes.
                    Utilities.DisposeImage(_backImage);
                    // With refresh, the backup goes through SetBackImage at the current size
                    // percentage. Without it, the backup is assigned directly.
                    if (refresh)
                        SetBackImage(_replacedBackImage, KeepCurSizePct());
                    else
                        _backImage = _replacedBackImage;

                    // Both backups are cleared, so a second call does nothing.
                    _replacedEffect = null;
                    _replacedBackImage = null;
                }
            }
        }
        /// <summary>
        /// Restores the all the selecting objects replaced by the ReplaceSelObj method.
        /// </summary>
        public void RestoreSelObj()
        {
            if (HasSelection)
            {
                // Restores from a copy of _replacedObjs and always commits, so the list overload
                // does not read the same list it may change.
                if (_replacedObjs.Count > 0)
                {
                    ReplaceSelObj(new List<VObject>(_replacedObjs), true);
                }
            }
        }
        public void Save()
        {
            Save(_fileName);
        }
        public void Save(string filePath)
        {
            // The lock and the _isSaving flag cover the whole write. _isSaving is reset in finally
            // even when writing fails.
            lock (_locker)
            {
                ThrowIf_NotSaving();
                _isSaving = true;
                CommitAction();

                IFormatter formatter = new BinaryFormatter();
                formatter.SurrogateSelector = CreateSurrogateSelector();

                FileStream file = null;
                try
                {
                    // FileMode.Create truncates an existing file, and FileShare.None keeps other
                    // readers out until the file is closed.
                    file = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                    formatter.Serialize(file, _fileVersion);
                    formatter.Serialize(file, _imageDPI);
                    formatter.Serialize(file, _isSaveOrgImageOnly);
                    formatter.Serialize(file, _orgCanvasSize);
                    // The original image is always written. The processed background is written
                    // only when _isSaveOrgImageOnly is false, matching the branch in Open.
                    SaveCanvas(formatter, file, _orgBackImage, _imageDPI);
                    if (!(_isSaveOrgImageOnly))
                    {
                        SaveCanvas(formatter, file, _backImage, _imageDPI);
                    }
                    formatter.Serialize(file, _backImagePos);
                    formatter.Serialize(file, _backImageSizePct);
                    formatter.Serialize(file, _imageEffect);
                    formatter.Serialize(file, _objs);
                    formatter.Serialize(file, _ixUndoRedoBuffer);
                    formatter.Serialize(file, _undoRedoBuffers);
                    formatter.Serialize(file, _objBuffers);
                    formatter.Serialize(file, _maxUndoRedo);
                }
                finally
                {
                    file?.Dispose();
                    _isSaving = false;
                }

                // Saved is raised only after a successful write, because an exception leaves the
                // method before this line.
                OnSaved(new CanvasEventArgs(GetObjects()));
            }
        }
        public void SaveToImage(ImageFormat imageFormat)
        {
            SaveToImage(_fileName, imageFormat);
        }
        public void SaveToImage(string filePath, ImageFormat imageFormat)
        {
            lock (_locker)
            {
                ThrowIf_NotSaving();
                _isSaving = true;
                CommitAction();

                // The output is the unzoomed canvas size, truncated: a 1200-pixel-wide box at zoom
                // 1.5 renders 800 pixels.
                int width = (int)(ImageBox.Width / _zoom);
                int height = (int)(ImageBox.Height / _zoom);
                try
                {
                    using (Bitmap bmp = new Bitmap(width, height))
                    using (Graphics g2 = Graphics.FromImage(bmp))
                    {
                        g2.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                        g2.CompositingQuality = CompositingQuality.HighQuality;
                        g2.SmoothingMode = SmoothingMode.HighQuality;

                        // Change drawmode
                        var saveDrawMode = _drawMode;
                        _drawMode = DrawModes.SaveImage;

                        g2.Clear(ImageBox.BackColor);
                        if (_backImage != null)
                        {
                            // The background is drawn at its offset and scaled by the size
                            // percentage. Objects follow in list order, so back-most objects end
                            // up underneath.
                            g2.DrawImage(_backImage, _backImagePos.X, _backImagePos.Y, _backImage.Width * _backImageSizePct.Width, _backImage.Height * _backImageSizePct.Height);
                        }
                        foreach (var obj in _objs)
                        {
                            obj.Draw(g2);
                        }

                        // Set drawmode back
                        _drawMode = saveDrawMode;

                        // Set dpi and save
                        var origDpi = new SizeF(bmp.HorizontalResolution, bmp.VerticalResolution);
                        // The bitmap carries the canvas DPI only while it is written to disk, then
                        // gets its own resolution back.
                        bmp.SetDpi(_imageDPI);
                        bmp.Save(filePath, imageFormat);
                        bmp.SetDpi(origDpi);
                    }
                }
                finally
                {
                    _isSaving = false;
                }

                OnSaved(new CanvasEventArgs(GetObjects()));
            }
        }
        /// <summary>
        /// Renders the canvas to an image.
        /// </summary>
        /// <param name="imageFormat">
        /// The format to use to save the image.
        /// </param>
        public Image SaveToImageStream(ImageFormat imageFormat)
        {
            // Renders the same way as SaveToImage, without the lock or the saving flag. The caller
            // receives the bitmap and must dispose it.
            int width = (int)(ImageBox.Width / _zoom);
            int height = (int)(ImageBox.Height / _zoom);
            Bitmap bmp = new Bitmap(width, height);
            Graphics g2 = Graphics.FromImage(bmp);
            g2.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            g2.CompositingQuality = CompositingQuality.HighQuality;
            g2.SmoothingMode = SmoothingMode.HighQuality;

            // Change drawmode
            var saveDrawMode = _drawMode;
            _drawMode = DrawModes.SaveImage;

            g2.Clear(ImageBox.BackColor);
            if (_backImage != null)
            {
                g2.DrawImage(_backImage, _backImagePos.X, _backImagePos.Y, _backImage.Width * _backImageSizePct.Width, _backImage.Height * _backImageSizePct.Height);
            }
            foreach (var obj in _objs)
            {
                obj.Draw(g2);
            }

            // Set drawmode back
            _drawMode = saveDrawMode;

            g2.Dispose();

            return bmp;
        }
        /// <summary>
        /// Swaps the object with its predecessor, one step toward the back. An object already at
        /// the back, or absent, is left alone and no event is raised.
        /// </summary>
        public void SendObjBackward(VObject obj)
        {
            var node = _objs.Find(obj);
            if (node != null)
                if (node.Previous != null)
                {
                    var prevNode = node.Previous;
                    _objs.Remove(node);
                    _objs.AddBefore(prevNode, node);
                    UpdateObjOrders(false);
                    node.Value.Invalidate();
                    OnOrderObjChanged(new CanvasEventArgs(obj));
                }
        }
        /// <summary>
        /// Goes over a snapshot from back to front and skips any object whose current predecessor
        /// is also being moved, so a block moves together. A,B,C,D with {C,D} becomes A,C,D,B,
        /// while {A,B} stays put.
        /// </summary>
        public void SendObjBackward(VObject[] objs)
        {
            var objNodes = new LinkedList<VObject>(this.GetObjects());
            foreach (var item in objNodes)
                if (objs.Contains(item) && !objs.Contains(_objs.Find(item)?.Previous?.Value))
                    SendObjBackward(item);
        }
        /// <summary>
        /// Sends the specific object to the back.
        /// </summary>
        /// <param name="obj">
        /// A <see cref="VObject">VObject</see> to send to the back.
        /// </param>
        public void SendObjToBack(VObject obj)
        {
            var node = _objs.Find(obj);
            if (node != null)
                if (node.Previous != null)
                {
                    _objs.Remove(node);
                    _objs.AddFirst(node);
                    UpdateObjOrders(false);
                    node.Value.Invalidate();
                    OnOrderObjChanged(new CanvasEventArgs(obj));
                }
        }
        /// <summary>
        /// Send the specific objects to the back.
        /// </summary>
        /// <param name="objs">
        /// A collection of <see cref="VObject">VObject</see> items to send to the back.
        /// </param>
        public void SendObjToBack(VObject[] objs)
        {
            // Objects are moved to the back from front to back, so the originally deeper one is
            // moved last and ends up first. A,B,C,D with {B,D} becomes B,D,A,C.
            foreach (var item in this.GetObjects().Reverse())
                if (objs.Contains(item))
                    SendObjToBack(item);
        }
    }
}
