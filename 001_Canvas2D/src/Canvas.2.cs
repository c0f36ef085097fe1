/*
 * Holds static pixel effects and the object-management operations of the canvas. GaussianBlur and
 * ShadowBlur first crop a rectangle of an image and blur it with a horizontal pass and then a
 * vertical pass, reading and writing raw pixel bytes through RawBitmap pointers.
 * GradientTransparancy fades the alpha channel from row to row. The instance methods add, delete,
 * reorder, copy and cut VObjects in the active object list and call UpdateObjOrders after each
 * change. AddUndoRedo records cloned snapshots per object id, first trimming the redo tail of
 * _undoRedoBuffers and of each object's ObjBuffer. DrawImage composites a background image, its
 * effects and the main drawing into one image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Canvas2D.Object;
using Common;


namespace Canvas2D
{
    public sealed partial class Canvas: UserControl, IDisposable
    {
        /// <summary>
        /// Crops rect out of img and blurs it with separable weights, where a tap at distance k
        /// from the centre has weight (radius-k+1)^2. For radius 2 the five taps weigh 1, 4, 9, 4,
        /// 1, which gives nTotalOfH = 19.
        /// </summary>
        public static unsafe Bitmap GaussianBlur(Image img, Int32 radius, Rectangle rect)
        {
            Int32[] nArrH = new Int32[radius * 2 + 1];
            Int32 nTotalOfH = 0;
            // Holds weight times byte value for every tap and every value 0..255, so the inner
            // loops only add table entries and never multiply.
            Int32[,] nTableOfSingleColor = new Int32[radius * 2 + 1, 256];

            for (Int32 i = 1; i <= radius; i++)
            {
                Int32 n = radius - i;
                Int32 n2 = radius + i;

                nArrH[n2] = nArrH[n] = (n + 1) * (n + 1);
                nTotalOfH += nArrH[n2] + nArrH[n];

                for (Int32 j = 0; j < 256; j++)
                {
                    nTableOfSingleColor[n, j] = nTableOfSingleColor[n2, j] = nArrH[n2] * j;
                }
            }

            // The centre tap is set outside the loop because the loop only fills the symmetric
            // pairs. For radius 0 it is the only tap, with weight 1, and the blur copies the
            // pixels unchanged.
            nArrH[radius] = (radius + 1) * (radius + 1);
            nTotalOfH += nArrH[radius];
            for (Int32 k = 0; k < 256; k++)
            {
                nTableOfSingleColor[radius, k] = nArrH[radius] * k;
            }

            Bitmap bmp = null;
            using (Bitmap src = new Bitmap(rect.Width, rect.Height))
            {
                using (Graphics g = Graphics.FromImage(src))
                {
                    // Copies the rect region of img to the origin of src, so src pixel (0,0) is
                    // img pixel rect.Location. Coordinates in both passes below are relative to
                    // rect.
                    g.DrawImage(img, new Rectangle(0, 0, rect.Width, rect.Height), rect, GraphicsUnit.Pixel);
                }
                bmp = new Bitmap(src.Width, src.Height);
                using (RawBitmap rawBitmap = RawBitmap.FromImage(src))
                {
                    using (RawBitmap copy = RawBitmap.FromImage(bmp))
                    {
                        // The four arrays are named R, G, B, A in the order the bytes are read.
                        // Results are written back in that same order, so the channel naming only
                        // has to be consistent and need not match the real byte layout.
                        Int32 nTotal = rawBitmap.Width * rawBitmap.Height;
                        Int32[] nOrgPxlR = new Int32[nTotal];
                        Int32[] nOrgPxlG = new Int32[nTotal];
                        Int32[] nOrgPxlB = new Int32[nTotal];
                        Int32[] nOrgPxlA = new Int32[nTotal];

                        Int32 offSet = rawBitmap.Stride;
                        byte* pBuff = rawBitmap.Pixels;
                        Int32 index = 0;

                        for (Int32 i = 0; i < rawBitmap.Height; i++)
                        {
                            for (Int32 j = 0; j < rawBitmap.Width; j++)
                            {
                                nOrgPxlR[index] = *(pBuff++);
                                nOrgPxlG[index] = *(pBuff++);
                                nOrgPxlB[index] = *(pBuff++);
                                nOrgPxlA[index] = *(pBuff++);
                                index++;
                            }
                            pBuff += offSet;
                        }


                        Int32[] nEffectPxlR = new Int32[nTotal];
                        Int32[] nEffectPxlG = new Int32[nTotal];
                        Int32[] nEffectPxlB = new Int32[nTotal];
                        Int32[] nEffectPxlA = new Int32[nTotal];

                        Int32 nSumR = 0;
                        Int32 nSumG = 0;
                        Int32 nSumB = 0;
                        Int32 nSumA = 0;
                        Int32 nLoc = 0;
                        Int32 nOffsetX = 0;

                        for (Int32 i = 0; i < rawBitmap.Height; i++)
                        {
                            for (Int32 j = 0; j < rawBitmap.Width; j++)
                            {
                                nSumA = nSumB = nSumG = nSumR = 0;

                                // Horizontal pass: the taps run from nLoc-radius to nLoc+radius in
                                // the flat array. They are clamped to the columns of the current
                                // row that came from inside img, so edge pixels repeat instead of
                                // reading the next row.
                                Int32 nPos = nLoc - radius;
                                for (Int32 index2 = 0; index2 < nArrH.Length; index2++)
                                {
                                    // When rect.X is negative, the first -rect.X columns of the
                                    // row lie left of the image, so the clamp starts after them.
                                    Int32 offsetX = rect.X < 0 ? nOffsetX - rect.X : nOffsetX;
                                    // When rect extends past the right side of img, the
                                    // overhanging columns are excluded. For example, with a width
                                    // of 10 and an overhang of 3, the last usable column is the
                                    // row start plus 6.
                                    Int32 offsetW = rect.Right > img.Width ? nOffsetX + rawBitmap.Width - 1 - (rect.Right - img.Width) : nOffsetX + rawBitmap.Width - 1;
                                    Int32 pos = Calc.Limit(nPos, offsetX, offsetW);

                                    nSumR += nTableOfSingleColor[index2, nOrgPxlR[pos]];
                                    nSumG += nTableOfSingleColor[index2, nOrgPxlG[pos]];
                                    nSumB += nTableOfSingleColor[index2, nOrgPxlB[pos]];
                                    nSumA += nTableOfSingleColor[index2, nOrgPxlA[pos]];

                                    nPos += 1;
                                }

                                // Dividing by the weight total turns each sum into a weighted
                                // average, which stays within 0..255 because all weights are
                                // positive.
                                nEffectPxlR[nLoc] = nSumR / nTotalOfH;
                                nEffectPxlG[nLoc] = nSumG / nTotalOfH;
                                nEffectPxlB[nLoc] = nSumB / nTotalOfH;
                                nEffectPxlA[nLoc] = nSumA / nTotalOfH;

                                nLoc += 1;
                            }

                            nOffsetX += rawBitmap.Width;
                        }

                        Int32 W = 0;
                        for (Int32 Y = 0; Y < rawBitmap.Height; Y++)
                        {
                            // Vertical pass over the horizontal results: nOffsetY is the first tap
                            // row and may be negative. W tracks the current tap row so that rows
                            // outside the valid range can be redirected.
                            Int32 nOffsetY = Y - radius;
                            nOffsetX = nOffsetY * rawBitmap.Width;

                            for (Int32 X = 0; X < rawBitmap.Width; X++)
                            {
                                nSumA = nSumB = nSumG = nSumR = 0;
                                Int32 nOffset = nOffsetX + X;
                                W = nOffsetY;

                                for (Int32 j = 0; j < nArrH.Length; j++)
                                {
                                    Int32 P = nOffset;
                                    // absY is the first row of the crop that lies inside img, and
                                    // lenY is the last one. Taps outside that span reuse the
                                    // nearest edge row in the same column.
                                    Int32 absY = rect.Y < 0 ? -rect.Y : 0;
                                    Int32 lenY = rect.Bottom > img.Height ? rawBitmap.Height - 1 - (rect.Bottom - img.Height) : rawBitmap.Height - 1;

                                    if (W < absY)
                                    {
                                        P = X + absY * rawBitmap.Width;
                                    }
                                    else if (W > lenY)
                                    {
                                        // Equals lenY*Width + X, the pixel in column X of the last
                                        // valid row. For example, with Width 10, lenY 4 and X 3,
                                        // the index is 50-7 = 43.
                                        P = rawBitmap.Width * (lenY + 1) - (rawBitmap.Width - X);
                                    }

                                    nSumR += nTableOfSingleColor[j, nEffectPxlR[P]];
                                    nSumG += nTableOfSingleColor[j, nEffectPxlG[P]];
                                    nSumB += nTableOfSingleColor[j, nEffectPxlB[P]];
                                    nSumA += nTableOfSingleColor[j, nEffectPxlA[P]];

                                    nOffset += rawBitmap.Width;
                                    W += 1;
                                }

                                // Writes the averaged bytes into bmp through copy, at the same X,
                                // Y position as the source pixel.
                                byte* ptBuff = copy.GetPoint(X, Y);
                                *(ptBuff) = (byte)(nSumR / nTotalOfH);
                                *(ptBuff + 1) = (byte)(nSumG / nTotalOfH);
                                *(ptBuff + 2) = (byte)(nSumB / nTotalOfH);
                                *(ptBuff + 3) = (byte)(nSumA / nTotalOfH);
                            }
                        }
                    }
                }
            }
            return bmp;
        }

        /// <summary>
        /// Returns a copy of image whose alpha starts at startOpacity percent of 255 on the top row
        /// and falls linearly to 0 on the bottom row. A null image returns null, and a percentage
        /// outside 0..100 throws.
        /// </summary>
        public static unsafe Image GradientTransparancy(Image image, Single startOpacity)
        {
            if (image == null)
                return null;

            if (startOpacity < 0 || startOpacity > 100)
                throw new ArgumentOutOfRangeException("startOpacity");

            Bitmap bmp = new Bitmap(image);

            using (RawBitmap img = RawBitmap.FromImage(bmp))
            {
                Single alpha = (startOpacity / 100) * 255;
                // Sets the step so that the last row reaches exactly 0. For example, with 50
                // percent and 3 rows, the alphas are 127.5, 63.75 and 0, stored as 127, 63 and 0.
                // A single row uses step 0 and keeps the start value.
                Single a = img.Height == 1 ? 0 : (alpha / (img.Height - 1));
                byte* pBuff = img.Pixels;
                for (Int32 i = 0; i < img.Height; i++)
                {
                    for (Int32 j = 0; j < img.Width; j++)
                    {
                        // Skips the first three bytes of each pixel and overwrites only the
                        // fourth, so the colour bytes stay as they were.
                        pBuff = pBuff + 3;
                        *pBuff = (byte)alpha;
                        ++pBuff;
                    }
                    pBuff += img.Stride;
                    alpha -= a;
                }
            }

            return bmp;
        }

        /// <summary>
        /// Box-blurs the rect region of img into a bitmap of rect's size, running a row pass and
        /// then a column pass twice. radius is reinterpreted: there are radius+1 taps, and the
        /// window begins floor(radius/2) before the pixel. For radius 4 the taps are 5, starting 2
        /// before. For radius 3 the taps are 4, starting 1 before, so the window leans right.
        /// </summary>
        public static unsafe Bitmap ShadowBlur(Image img, Int32 radius, Rectangle rect)
        {
            Int32 divisor = radius + 1;
            radius = (Int32)Math.Floor((divisor - 1) / 2.0);

            // A non-Bitmap image is converted into a temporary Bitmap, which is disposed at the
            // end only because it differs from img.
            Bitmap src = (img is Bitmap) ? (Bitmap)img : new Bitmap(img);
            Bitmap bmp = new Bitmap(rect.Width, rect.Height);
            using (RawBitmap raw = RawBitmap.FromImage(src))
            using (RawBitmap copy = RawBitmap.FromImage(bmp))
            {
                Int32 offset = raw.Stride;
                Int32 w = raw.Width - 1;
                Int32 h = raw.Height - 1;
                Int32 totalR = 0;
                Int32 totalG = 0;
                Int32 totalB = 0;
                Int32 totalA = 0;

                // The row-pass results are kept in image coordinates, not rect coordinates, so the
                // column pass can read rows above and below rect.
                Int32[,] R = new Int32[raw.Width, raw.Height];
                Int32[,] G = new Int32[raw.Width, raw.Height];
                Int32[,] B = new Int32[raw.Width, raw.Height];
                Int32[,] A = new Int32[raw.Width, raw.Height];

                for (Int32 n = 0; n < 2; n++)
                {
                    // On the second round the source handed to GetBlurPoint is copy, which by then
                    // holds the first round's output.
                    RawBitmap sourceBitmap = n == 0 ? raw : copy;
                    // Rows are processed radius beyond rect on both sides so the column pass has
                    // row results for its whole window. Rows outside the image are skipped by the
                    // check that follows.
                    for (Int32 i = rect.Y - radius; i < rect.Bottom + radius; i++)
                    {
                        if (i >= 0 && i <= h)
                        {
                            totalA = totalR = totalG = totalB = 0;
                            Int32 start = rect.X - radius;
                            Int32 end = start + divisor;
                            // Builds the first window of divisor columns starting at
                            // rect.X-radius. Each column is clamped to 0..w, so the edge columns
                            // count repeatedly.
                            for (Int32 j = start; j < end; j++)
                            {
                                Int32 pos1 = Calc.Limit(j, 0, w);

                                byte* ptBuff = GetBlurPoint(sourceBitmap, copy, rect, pos1, i);
                                totalR = totalR + *(ptBuff);
                                totalG = totalG + *(ptBuff + 1);
                                totalB = totalB + *(ptBuff + 2);
                                totalA = totalA + *(ptBuff + 3);
                            }
                            if (rect.X >= 0)
                            {
                                R[rect.X, i] = totalR / divisor;
                                G[rect.X, i] = totalG / divisor;
                                B[rect.X, i] = totalB / divisor;
                                A[rect.X, i] = totalA / divisor;
                            }

                            // Slides the window one column: it adds column end and subtracts
                            // column start. For example, with divisor 5 and rect.X 10, the window
                            // is 8..12 at first and becomes 9..13 for j = 11.
                            for (Int32 j = rect.X + 1; j < rect.Right; j++)
                            {
                                Int32 pos1 = Calc.Limit(start, 0, w);
                                Int32 pos2 = Calc.Limit(end, 0, w);

                                byte* ptBuff1 = GetBlurPoint(sourceBitmap, copy, rect, pos1, i);
                                byte* ptBuff2 = GetBlurPoint(sourceBitmap, copy, rect, pos2, i);
                                totalR = totalR + *(ptBuff2) - *(ptBuff1);
                                totalG = totalG + *(ptBuff2 + 1) - *(ptBuff1 + 1);
                                totalB = totalB + *(ptBuff2 + 2) - *(ptBuff1 + 2);
                                totalA = totalA + *(ptBuff2 + 3) - *(ptBuff1 + 3);

                                // The total keeps sliding across columns outside the image, but
                                // only columns inside the image are stored.
                                if (j >= 0 && j <= w)
                                {
                                    R[j, i] = totalR / divisor;
                                    G[j, i] = totalG / divisor;
                                    B[j, i] = totalB / divisor;
                                    A[j, i] = totalA / divisor;
                                }
                                start = start + 1;
                                end = end + 1;
                            }
                        }
                    }

                    // Column pass: the same sliding-window sum runs down each column of the stored
                    // row results and writes the averages into copy.
                    for (Int32 j = rect.X; j < rect.Right; j++)
                    {
                        if (j >= 0 && j <= w)
                        {
                            totalA = totalR = totalG = totalB = 0;
                            Int32 start = rect.Y - radius;
                            Int32 end = start + divisor;
                            for (Int32 i = start; i < end; i++)
                            {
                                Int32 pos = Calc.Limit(i, 0, h);

                                totalR = totalR + R[j, pos];
                                totalG = totalG + G[j, pos];
                                totalB = totalB + B[j, pos];
                                totalA = totalA + A[j, pos];
                            }

                            // The first row of rect is written at row 0 of copy, because output
                            // coordinates are relative to rect.
                            byte* ptBuff = copy.GetPoint(j - rect.X, 0);
                            *ptBuff = (byte)(totalR / divisor);
                            *(ptBuff + 1) = (byte)(totalG / divisor);
                            *(ptBuff + 2) = (byte)(totalB / divisor);
                            *(ptBuff + 3) = (byte)(totalA / divisor);

                            for (Int32 i = rect.Y + 1; i < rect.Bottom; i++)
                            {
                                // The window slides on rows outside the image too, as the row
                                // pass's does on columns; only rows inside it are stored.
                                Int32 pos1 = Calc.Limit(start, 0, h);
                                Int32 pos2 = Calc.Limit(end, 0, h);

                                totalR = totalR + R[j, pos2] - R[j, pos1];
                                totalG = totalG + G[j, pos2] - G[j, pos1];
                                totalB = totalB + B[j, pos2] - B[j, pos1];
                                totalA = totalA + A[j, pos2] - A[j, pos1];

                                if (i >= 0 && i <= h)
                                {
                                    ptBuff = copy.GetPoint(j - rect.X, i - rect.Y);
                                    *ptBuff = (byte)(totalR / divisor);
                                    *(ptBuff + 1) = (byte)(totalG / divisor);
                                    *(ptBuff + 2) = (byte)(totalB / divisor);
                                    *(ptBuff + 3) = (byte)(totalA / divisor);
                                }
                                start = start + 1;
                                end = end + 1;
                            }
                        }
                    }
                }
            }
            // Disposes only the temporary conversion and never the caller's image.
            if (src != img)
                src.Dispose();
            return bmp;
        }

        /// <summary>
        /// Adds a clone of the current new-object template at loc, sized by CreateAt rather than
        /// keeping its own size.
        /// </summary>
        public VObject AddObject(PointF loc)
        {
            return AddObject(loc, false);
        }

        public VObject AddObject(PointF loc, bool keepOrgSize)
        {
            // The object returned by GetActiveNewObj serves as the template to clone, so it is
            // never inserted itself.
            VObject vObject = GetActiveNewObj();
            return AddObject(vObject, loc, keepOrgSize);
        }

        public VObject AddObject(VObject obj, PointF loc)
        {
            return AddObject(obj, loc, false);
        }

        /// <summary>
        /// Inserts a clone of obj with a fresh id and returns it, or returns null when obj is null.
        /// With keepOrgSize the clone keeps its size and is only moved to loc; otherwise
        /// CreateAt(loc) places it.
        /// </summary>
        public VObject AddObject(VObject obj, PointF loc, bool keepOrgSize)
        {
            VObject vObject = null;
            if (obj != null)
            {
                Rectangle bounds = obj.Bound;
                // A template with empty bounds is rejected only when its original size is to be
                // kept, because there would be nothing to show.
                if (!bounds.IsEmpty || !keepOrgSize)
                {
                    vObject = (VObject)obj.Clone();
                    // Each added object gets a new id, which AddUndoRedo later uses as its key
                    // into _objBuffers.
                    vObject.Id = ++_lastObjId;
                    if (keepOrgSize)
                    {
                        vObject.Location = loc;
                    }
                    else
                    {
                        vObject.CreateAt(loc);
                    }
                    LinkedList<VObject> objs = GetActiveObjs();
                    // AddLast puts the clone in front of all others, the same position
                    // BringObjToFront moves an object to.
                    LinkedListNode<VObject> node = objs.AddLast(vObject);
                    UpdateObjOrders(false);
                }
            }
            return vObject;
        }

        public void AddUndoRedo(VObject obj)
        {
            AddUndoRedo(new VObject[] { obj });
        }

        public void AddUndoRedo(VObject[] objs)
        {
            AddUndoRedo(objs, UndoRedoType.Normal);
        }

        /// <summary>
        /// Records one undo step that holds snapshots of objs. Nothing is recorded for an empty
        /// array, when _maxUndoRedo is 0, when every object is an area object, or when nothing
        /// changed since the active snapshots.
        /// </summary>
        public void AddUndoRedo(VObject[] objs, UndoRedoType type)
        {
            if (objs.Length > 0 && _maxUndoRedo != 0)
            {
                // Area objects and the selection-area object take no part in undo, so a step made
                // only of them is dropped.
                Boolean allAreas = true;
                foreach (VObject obj in objs)
                {
                    if (!_objAreas.Contains(obj) && obj != _selAreaObj)
                    {
                        allAreas = false;
                        break;
                    }
                }
                if (allAreas)
                {
                    return;
                }

                // A negative index means there is no current step yet, so the change check is
                // skipped and a step is always recorded.
                if (_ixUndoRedoBuffer >= 0)
                {
                    Boolean unchanged = true;
                    foreach (VObject obj in objs)
                    {
                        Boolean found = false;
                        foreach (Int32 id in _objBuffers.Keys)
                        {
                            if (obj.Id == id)
                            {
                                found = true;
                                ObjBuffer buffer = _objBuffers[id];
                                // IxActive -1 means the object has no active snapshot, so it
                                // counts as changed.
                                if (buffer.IxActive == -1)
                                {
                                    unchanged = false;
                                }
                                else
                                {
                                    // The comparison uses ToString text, so two states count as
                                    // equal whenever their string forms match.
                                    unchanged = String.Equals(obj.ToString(), buffer.Objs[buffer.IxActive].ToString());
                                }
                                if (!unchanged)
                                {
                                    break;
                                }
                            }
                        }
                        if (!found)
                        {
                            unchanged = false;
                        }
                        if (!unchanged)
                        {
                            break;
                        }
                    }
                    if (unchanged)
                    {
                        return;
                    }
                }

                // Recording a new step discards the redo entries after the current one. For
                // example, with 5 steps and index 2, steps 3 and 4 are removed.
                for (Int32 i = _undoRedoBuffers.Count - 1; i > _ixUndoRedoBuffer; i--)
                {
                    _undoRedoBuffers.RemoveAt(i);
                }
                // Each object's snapshots after its active one are trimmed the same way, to stay
                // aligned with the trimmed step list.
                foreach (ObjBuffer buffer in _objBuffers.Values)
                {
                    for (Int32 i = buffer.Objs.Count - 1; i > buffer.IxActive; i--)
                    {
                        buffer.Objs.RemoveAt(i);
                    }
                }

                UndoRedoBuffer undoRedo = new UndoRedoBuffer();
                undoRedo.ObjIds = new List<Int32>();
                foreach (VObject obj in objs)
                {
                    undoRedo.ObjIds.Add(obj.Id);
                    undoRedo.Type = type;
                }
                _undoRedoBuffers.Add(undoRedo);
                _ixUndoRedoBuffer = _undoRedoBuffers.Count - 1;

                foreach (VObject obj in objs)
                {
                    ObjBuffer buffer = null;
                    if (_objBuffers.ContainsKey(obj.Id))
                    {
                        buffer = _objBuffers[obj.Id];
                    }
                    else
                    {
                        buffer = new ObjBuffer();
                        _objBuffers.Add(obj.Id, buffer);
                    }
                    // The clone becomes the newest snapshot and the active one, so later edits to
                    // obj leave the recorded state unchanged.
                    VObject clone = (VObject)obj.Clone();
                    clone.SetBuffer(buffer.Objs);
                    buffer.Objs.Add(clone);
                    buffer.IxActive = buffer.Objs.Count - 1;
                }

                // Copies the current z-order onto each active snapshot; a canvas object with no
                // buffer is passed over. The change event is still raised.
                try
                {
                    LinkedListNode<VObject> next;
                    for (LinkedListNode<VObject> node = _objs.First; node != null; node = next)
                    {
                        VObject obj = node.Value;
                        if (_objBuffers.TryGetValue(obj.Id, out ObjBuffer buffer) && buffer.IxActive >= 0)
                        {
                            buffer.Objs[buffer.IxActive].ZOrder = obj.ZOrder;
                        }
                        next = node.Next;
                    }
                }
                catch
                {
                }
                OnUndoRedoChanged();
            }
        }

        /// <summary>
        /// Swaps obj with the node after it, moving it one step toward the front. Nothing happens
        /// when obj is not in _objs or is already last.
        /// </summary>
        public void BringObjForward(VObject obj)
        {
            LinkedListNode<VObject> node = _objs.Find(obj);
            if (node != null && node.Next != null)
            {
                LinkedListNode<VObject> next = node.Next;
                _objs.Remove(node);
                _objs.AddAfter(next, node);
                UpdateObjOrders(false);
                node.Value.Invalidate();
                OnOrderObjChanged(new CanvasEventArgs(obj));
            }
        }

        public void BringObjForward(VObject[] objs)
        {
            // Walking front to back means an object moved forward never passes another selected
            // object still to be moved, and one right behind a selected object that stayed stays
            // too, so their relative order holds. Reverse() buffers a copy, so reordering during
            // the loop is allowed.
            foreach (VObject obj in GetActiveObjs().Reverse())
            {
                if (objs.Contains(obj) && !objs.Contains(_objs.Find(obj)?.Next?.Value))
                {
                    BringObjForward(obj);
                }
            }
        }

        /// <summary>
        /// Moving obj to the end of _objs makes it frontmost. Nothing happens when it is not found
        /// or is already last.
        /// </summary>
        public void BringObjToFront(VObject obj)
        {
            LinkedListNode<VObject> node = _objs.Find(obj);
            if (node != null && node.Next != null)
            {
                _objs.Remove(node);
                _objs.AddLast(node);
                UpdateObjOrders(false);
                node.Value.Invalidate();
                OnOrderObjChanged(new CanvasEventArgs(obj));
            }
        }

        public void BringObjToFront(VObject[] objs)
        {
            // Iterates over a copy because each call reorders the list. Going back to front and
            // appending each selected object in turn keeps their relative order.
            LinkedList<VObject> list = new LinkedList<VObject>(GetActiveObjs());
            foreach (VObject obj in list)
            {
                if (objs.Contains(obj))
                {
                    BringObjToFront(obj);
                }
            }
        }

        public void ClearSelected()
        {
            ClearSelected(false);
        }

        /// <summary>
        /// Pending actions are committed first so the copy reflects them. Only the visible objects
        /// of the selection are cloned. The clones stay unaffected by later edits.
        /// </summary>
        public void Copy()
        {
            if (CanCopy())
            {
                // The previous clipboard content is disposed of before the new clones are
                // collected.
                ClearCopiedObjs();
                CommitAction();
                RefreshSelection(true);
                foreach (VObject obj in _objs)
                {
                    if (obj.Visible && obj.Selected)
                    {
                        _copiedObjs.Add((VObject)obj.Clone());
                    }
                }
                OnClipboardContentChanged(new CanvasEventArgs(_copiedObjs.ToArray()));
            }
        }

        public void Cut()
        {
            // Does nothing unless CanCopy allows it. The clipboard event is raised after the
            // selection is deleted.
            if (CanCopy())
            {
                DeleteSelected();
                OnClipboardContentChanged(GetCutArgs());
            }
        }

        /// <summary>
        /// Disposes every area object. SelectedObj is cleared first when it refers to one of them,
        /// so it never points to a disposed object.
        /// </summary>
        public void DeleteAllAreaObj()
        {
            ClearSelected(true);
            foreach (VObject areaObj in _objAreas)
            {
                if (SelectedObj == areaObj)
                {
                    SelectedObj = null;
                }
                areaObj.Dispose();
            }
            _objAreas.Clear();
            ImageBox.Invalidate();
        }

        /// <summary>
        /// Same as for area objects, but over _objs. The list is cleared after the loop, so
        /// disposing happens while it is still being enumerated.
        /// </summary>
        public void DeleteAllObj()
        {
            ClearSelected(true);
            foreach (VObject obj in _objs)
            {
                if (SelectedObj == obj)
                {
                    SelectedObj = null;
                }
                obj.Dispose();
            }
            _objs.Clear();
            ImageBox.Invalidate();
        }

        /// <summary>
        /// Disposes all snapshots and resets the history. With the index at -1, the next
        /// AddUndoRedo records a step without comparing.
        /// </summary>
        public void DeleteAllObjBuffer()
        {
            foreach (ObjBuffer value in _objBuffers.Values)
            {
                foreach (VObject obj in value.Objs)
                {
                    obj.Dispose();
                }
                value.Objs.Clear();
            }
            _objBuffers.Clear();
            _undoRedoBuffers.Clear();
            _ixUndoRedoBuffer = -1;
        }

        /// <summary>
        /// Everything after the removal runs only when obj was in the active list, so a second call
        /// for the same object does nothing.
        /// </summary>
        public void DeleteObj(VObject obj)
        {
            UpdateMatchingObjects(obj);
            if (GetActiveObjs().Remove(obj))
            {
                obj.Canvas = null;
                if (obj == _selObj)
                {
                    SelectedObj = null;
                }
                if (_activeTool == Tools.SelectMultiArea)
                {
                    OnSelectedRegionChanged(new CanvasEventArgs(GetSelObjects()));
                }
                UpdateObjOrders(false);
                _action = Actions.None;
                ImageBox.Invalidate();
            }
        }

        /// <summary>
        /// Handles each object like the single overload, but raises the region event, reorders and
        /// invalidates only once, and only if at least one object was removed.
        /// </summary>
        public void DeleteObj(VObject[] objs)
        {
            Boolean flag = false;
            VObject[] array = objs;
            foreach (VObject obj in array)
            {
                UpdateMatchingObjects(obj);
                if (GetActiveObjs().Remove(obj))
                {
                    obj.Canvas = null;
                    if (obj == _selObj)
                    {
                        SelectedObj = null;
                    }
                    flag = true;
                }
            }
            if (flag)
            {
                if (_activeTool == Tools.SelectMultiArea)
                {
                    OnSelectedRegionChanged(new CanvasEventArgs(GetSelObjects()));
                }
                UpdateObjOrders(false);
                _action = Actions.None;
                ImageBox.Invalidate();
            }
        }

        /// <summary>
        /// Scales img by _backImageSizePct and draws it at _backImagePos. The canvas keeps the
        /// margins the current back image leaves, for example a 50 left margin and a 150 right
        /// margin around a 400-wide image give a width of 600. Effects and the main drawing are
        /// then rendered onto the result.
        /// </summary>
        public Image DrawImage(Image img)
        {
            if (img != null)
            {
                Size size = new Size((Int32)(img.Width * _backImageSizePct.Width), (Int32)(img.Height * _backImageSizePct.Height));
                Size size2 = size;
                if (_backImage != null)
                {
                    Size size3 = new Size((Int32)(_backImage.Width * _backImageSizePct.Width), (Int32)(_backImage.Height * _backImageSizePct.Height));
                    Int32 num = _backImagePos.X;
                    Int32 num2 = _backImagePos.Y;
                    Int32 num3 = (_orgCanvasSize.Width - size3.Width) - _backImagePos.X;
                    Int32 num4 = (_orgCanvasSize.Height - size3.Height) - _backImagePos.Y;
                    size2 = new Size((num + size2.Width) + num3, (num2 + size2.Height) + num4);
                }
                // Both dimensions are kept at least 1 so the Bitmap can be created when scaling
                // yields zero or less.
                size2.Width = (size2.Width > 0) ? size2.Width : 1;
                size2.Height = (size2.Height > 0) ? size2.Height : 1;
                Bitmap bitmap = new Bitmap(size2.Width, size2.Height);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(ImageBox.BackColor);
                    graphics.DrawImage(img, _backImagePos.X, _backImagePos.Y, size.Width, size.Height);
                }
                img = bitmap;
                _imageEffect.Dispose();
                _imageEffect.UpdateTargetImage(img);
                img = _imageEffect.RenderEffects(img);
                _imageEffect.Clear();
                ResizeCanvas(img.Size);
                // _orgCanvasSize briefly holds the composite's size while the main drawing is
                // rendered, and is then restored.
                Size orgCanvasSize = _orgCanvasSize;
                _orgCanvasSize = size2;
                using (Graphics graphics2 = Graphics.FromImage(img))
                {
                    DrawMainDrawing(graphics2, false);
                }
                _orgCanvasSize = orgCanvasSize;
                RefreshCanvas();
            }
            return img;
        }

        /// <summary>
        /// Commits the edit box text to the selected object, which is cast to VCallout, so any
        /// other selected type makes the cast throw. Nothing happens while the box is hidden.
        /// </summary>
        public void FinishEditText()
        {
            if (editBox.Visible)
            {
                ((VCallout)_selObj).Text = editBox.Text;
                editBox.Hide();
                // Under Mono the hidden box stays the active control and takes every focus given to
                // the canvas; taken out and put back in front, it no longer does.
                Controls.Remove(editBox);
                Controls.Add(editBox);
                Controls.SetChildIndex(editBox, 0);
                if (ContainsFocus)
                    Focus();
                // The size is adjusted after the new text is set, so the invalidated bounds cover
                // the resized callout.
                _selObj.AdjustSize(true);
                ImageBox.Invalidate(Rectangle.Round(_selObj.GetObjBoundRectF(false)));
                ImageBox.Update();
                OnTextEditEnded(new CanvasEventArgs(_selObj));
            }
        }

        public void FlattenObj()
        {
            LinkedListNode<VObject> next;
            for (LinkedListNode<VObject> next2 = _objs.First; next2 != null; next2 = next)
            {
                // next is taken before FlattenObj runs, so the walk keeps going even if that call
                // unlinks the current node.
                next = next2.Next;
                FlattenObj(next2.Value);
            }
        }
    }
}
