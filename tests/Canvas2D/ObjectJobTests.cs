/*
 * Tests that drive a Canvas on a shown Form the way a user would and check the objects, selection,
 * stacking order, events and saved output that result. Each test gets its own Host through Run, so
 * every test starts from a fresh Form, an empty Canvas and its own temp folder. Mouse input goes
 * through the picture box's own handlers, keys go through ProcessCmdKey, and Ctrl is held by
 * writing the X11 driver's key table. SetPngDpi rewrites a saved PNG in place, and the
 * history-limit theory sets a private field by reflection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Canvas2D;
using Canvas2D.Object;
using Xunit;

namespace Tests.Canvas2D
{
    /// <summary>
    /// C1-C13: showing, drawing and editing objects on a Canvas hosted on a Form, and the rules they rest on.
    /// </summary>
    public class ObjectJobTests
    {
        /// <summary>
        /// Each test gets a new Host; the using block disposes it even when an assertion throws,
        /// which releases Ctrl and Shift and deletes the test's temp folder.
        /// </summary>
        static void Run(Action<Host, Canvas> body)
        {
            using (var h = new Host()) body(h, h.Canvas);
        }

        // A rectangle callout of w x h put on the canvas at (x, y) from code. It has a text, so a click
        // on it does not open the text editor.
        static VObject Rect(Canvas c, float x, float y, float w = 60, float h = 40)
            => c.AddObject(new VRectangle(c) { RectFrame = new RectangleF(0, 0, w, h), Text = "T" }, new PointF(x, y), true);

        /// <summary>
        /// Down and Up land at the same point with no Move between them, so the canvas sees a press
        /// and release and no drag. DoEvents then runs the queued messages before the test reads
        /// any state.
        /// </summary>
        static void Click(Host h, int x, int y) { h.Down(x, y); h.Up(x, y); Application.DoEvents(); }

        /// <summary>
        /// Ctrl is held only for this one click, so Control.ModifierKeys reports it inside the
        /// canvas handlers. It is released right after, so later clicks are plain.
        /// </summary>
        static void CtrlClick(Host h, int x, int y) { Host.Hold(Keys.Control, true); Click(h, x, y); Host.Hold(Keys.Control, false); }

        static RectangleF R(float x, float y, float w, float h) => new RectangleF(x, y, w, h);

        /// <summary>
        /// Each of the four frame values may differ by less than 0.01, which allows for float
        /// rounding in moves and resizes. The failure message shows both rectangles.
        /// </summary>
        static void Near(RectangleF want, RectangleF got) => Assert.True(Math.Abs(want.X - got.X) < .01 && Math.Abs(want.Y - got.Y) < .01
            && Math.Abs(want.Width - got.Width) < .01 && Math.Abs(want.Height - got.Height) < .01, "want " + want + " got " + got);

        /// <summary>
        /// Selected objects come back in GetObjects order. C9 shows that this list follows the
        /// stacking order, from back to front.
        /// </summary>
        static VObject[] Sel(Canvas c) => c.GetObjects().Where(o => o.Selected).ToArray();

        /// <summary>
        /// The colours are compared as ARGB integers because Color equality also compares names, so
        /// Color.Red would not equal the same colour read back from a pixel.
        /// </summary>
        static int Argb(Bitmap b, int x, int y) => b.GetPixel(x, y).ToArgb();

        [Fact]
        public void C1_ShownCanvasPaintsBackgroundAndObjects() => Run((h, c) =>
        {
            c.OpenImage(h.MakeImage("bg.png", 200, 100));
            Rect(c, 20, 20);
            using (var bmp = new Bitmap(h.Box.Width, h.Box.Height))
            {
                // The rectangle covers (20,20)-(80,60) on top of the 200x100 image, whose left
                // half (x < 100) is red. Its inside at (30,50) is white and its top edge at
                // (50,20) is black, so the object is painted over the background.
                h.Box.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
                Assert.Equal(Color.Red.ToArgb(), Argb(bmp, 10, 90));
                Assert.Equal(Color.Blue.ToArgb(), Argb(bmp, 150, 50));
                Assert.Equal(Color.White.ToArgb(), Argb(bmp, 30, 50));
                Assert.Equal(Color.Black.ToArgb(), Argb(bmp, 50, 20));
            }
        });

        // Puts a resolution chunk (pHYs) after the PNG header: libgdiplus reads it but never writes it.
        static void SetPngDpi(string path, int dpi)
        {
            // Turns a value into four bytes, most significant first, as PNG stores numbers.
            Func<uint, byte[]> be = v => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
            // PNG stores resolution in pixels per metre. For 150 dpi, 150 / 0.0254 = 5905.51,
            // which rounds to 5906. The CRC starts at all ones, as PNG's CRC-32 requires.
            uint ppm = (uint)Math.Round(dpi / .0254), crc = 0xFFFFFFFF;
            // The chunk body is the type followed by nine data bytes: X pixels per metre, Y pixels
            // per metre, and a unit byte of 1, meaning metres.
            byte[] body = new byte[] { (byte)'p', (byte)'H', (byte)'Y', (byte)'s' }.Concat(be(ppm)).Concat(be(ppm)).Concat(new byte[] { 1 }).ToArray();
            // This is PNG's bitwise CRC-32 over the type and data. The expression (uint)-(int)(crc
            // & 1) becomes an all-ones mask when the low bit is set, so the polynomial is XORed in
            // only then.
            foreach (byte b in body)
                for (int k = 0, i = (int)(crc ^= b); k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            byte[] png = File.ReadAllBytes(path);
            // The first 33 bytes are the 8-byte signature plus the IHDR chunk (4 length + 4 type +
            // 13 data + 4 CRC), so the new chunk goes right after IHDR. The length field is 9
            // because it counts only the data bytes. The CRC is written complemented.
            File.WriteAllBytes(path, png.Take(33).Concat(be(9)).Concat(body).Concat(be(~crc)).Concat(png.Skip(33)).ToArray());
        }

        [Fact]
        public void C2_OpenImageSizesTheCanvasAndKeepsItsDpi() => Run((h, c) =>
        {
            string path = h.MakeImage("dpi.png", 240, 130);
            SetPngDpi(path, 150);
            c.OpenImage(path);
            // Opening the image resizes the picture box to the image's own 240x130.
            Assert.Equal(new Size(240, 130), h.Box.Size);
            using (var img = h.Snapshot())
            {
                Assert.Equal(new Size(240, 130), img.Size);
                // (60,65) lies in the red left half of the 240-wide image and (180,65) in the blue
                // right half. This shows that the snapshot is the image at full size, not scaled.
                Assert.Equal(Color.Red.ToArgb(), Argb(img, 60, 65));
                Assert.Equal(Color.Blue.ToArgb(), Argb(img, 180, 65));
            }
            // The canvas file keeps the image's resolution, right after the version.
            c.Save(h.PathOf("c.cnv"));
            using (var f = File.OpenRead(h.PathOf("c.cnv")))
            {
                // The file is a run of BinaryFormatter objects. The first one read, the version,
                // is thrown away, and the second is a SizeF holding the resolution.
                var bf = new BinaryFormatter();
                bf.Deserialize(f);
                // Precision 0 allows for the rounding to pixels per metre: 5906 * 0.0254 = 150.01.
                Assert.Equal(150, ((SizeF)bf.Deserialize(f)).Width, 0);
            }
        });

        [Fact]
        public void C3_DragDrawsTheTemplateAndSelectsIt() => Run((h, c) =>
        {
            var added = new List<VObject>();
            // The handler collects every object the event reports. The assertion on objs then
            // shows that the event reported exactly the two drawn objects, in the order they were
            // drawn.
            c.NewObjectAdded += (s, e) => added.AddRange(e.Objects);
            Click(h, 100, 100);
            h.DoubleClick();                                    // nor does a double-click: the template has no size
            Assert.Empty(c.GetObjects());
            c.DrawObj = new VEllipse(c);
            h.Drag(100, 100, 200, 160);
            // This closes any text editor that drawing opened, so the next drag reaches the canvas
            // rather than the editor.
            c.FinishEditText();
            c.DrawObj = new VRectangle(c);
            h.Drag(300, 100, 360, 200);
            c.FinishEditText();
            var objs = c.GetObjects();
            Assert.Equal(objs, added);
            Assert.IsType<VEllipse>(objs[0]);
            Assert.IsType<VRectangle>(objs[1]);
            // The frames start one pixel inside the press point because Drag's first Move goes to
            // (x0+1, y0+1). From (101,101) to the release at (200,160), the frame is 99 wide and
            // 59 high.
            Near(R(101, 101, 99, 59), objs[0].RectFrame);
            Near(R(301, 101, 59, 99), objs[1].RectFrame);
            // After two drawings, only the most recent object is selected.
            Assert.Equal(new[] { objs[1] }, Sel(c));
            // From code: a clone of the template joins the canvas at loc, in front, with a new id.
            var tpl = new VRectangle(c) { RectFrame = R(0, 0, 30, 20) };
            var o = c.AddObject(tpl, new PointF(400, 300), true);
            Assert.NotSame(tpl, o);
            Assert.Same(o, c.GetObjects().Last());
            Near(R(400, 300, 30, 20), o.RectFrame);
            Assert.Equal(3, c.GetObjects().Select(x => x.Id).Distinct().Count());
        });

        [Fact]
        public void C4_PolygonByClicksEndsWithDoubleClickAndTogglesCurves() => Run((h, c) =>
        {
            c.DrawObj = new VPolygon(c);
            // The press plus the first small move start the polygon at (101,101). Releasing at
            // (200,100) adds the second vertex.
            h.Down(100, 100); h.Move(101, 101); h.Move(200, 100); h.Up(200, 100);
            // Moving and then clicking at (200,200) adds the third vertex. The double-click on the
            // next line closes the shape and returns Action to None.
            h.Move(200, 200); Click(h, 200, 200);
            h.DoubleClick();
            var pg = (VPolygon)c.GetObjects().Single();
            Assert.Equal(Canvas.Actions.None, c.Action);
            // The triangle (101,101) (200,100) (200,200).
            Near(R(101, 100, 99, 100), pg.RectFrame);
            // At x = 150 the triangle spans roughly y 100 to 150, so (150,140) is inside.
            // (110,190) lies below the diagonal from (101,101) to (200,200), so it is outside.
            Assert.True(pg.GetRegion().IsVisible(150, 140));
            Assert.False(pg.GetRegion().IsVisible(110, 190));
            // A double-click on the closing segment, the diagonal, bends it out to the top right
            // (through 188,113); one on the bend straightens it again.
            Click(h, 150, 150);
            h.DoubleClick();
            // Segment 2 is the closing one, from (200,200) back to (101,101). Only that segment
            // becomes a curve.
            Assert.True(pg.IsCurve(2) && !pg.IsCurve(0) && !pg.IsCurve(1));
            // Bending the diagonal out toward the top right cuts away the area around (150,140).
            Assert.False(pg.GetRegion().IsVisible(150, 140));
            Click(h, 188, 113);
            h.DoubleClick();
            Assert.False(pg.IsCurve(2));
            Assert.True(pg.GetRegion().IsVisible(150, 140));
        });

        [Fact]
        public void C5_CalloutTextIsEditedInPlace() => Run((h, c) =>
        {
            int started = 0, ended = 0;
            c.TextEditStarted += (s, e) => started++;
            c.TextEditEnded += (s, e) => ended++;
            // The test set no template, yet this drag draws a VCallout and shows the canvas's
            // in-place TextBox at once.
            h.Drag(100, 100, 220, 140);
            var co = (VCallout)c.GetObjects().Single();
            // The canvas has a single TextBox child, and the same one is shown again for the
            // second edit below.
            var box = c.Controls.OfType<TextBox>().Single();
            Assert.True(box.Visible);
            box.Text = "Hello";
            // Finishing the edit copies the box's text into the callout and hides the box.
            c.FinishEditText();
            Assert.False(box.Visible);
            Assert.Equal("Hello", co.Text);
            // A double-click on it (down, up, down, double-click, up) opens the editor with its
            // text; a long text makes it taller.
            Click(h, 150, 120);
            h.Down(150, 120); h.DoubleClick(); h.Up(150, 120);
            Assert.True(box.Visible);
            Assert.Equal("Hello", box.Text);
            box.Text = string.Join(" ", Enumerable.Repeat("word", 30));
            float height = co.RectFrame.Height;
            c.FinishEditText();
            Assert.Equal(box.Text, co.Text);
            // Thirty words do not fit in the frame's width, so finishing the edit grows its
            // height.
            Assert.True(co.RectFrame.Height > height);
            // Each count is 2: one pair from drawing the callout and one from the double-click
            // edit.
            Assert.Equal(2, started);
            Assert.Equal(2, ended);
            // Once the edit ends, the canvas takes the keys again.
            Click(h, 150, 120);
            // An arrow key is handled (returns true) once the callout is selected and no editor is
            // open.
            Assert.True(h.Key(Keys.Right));
        });

        [Fact]
        public void C6_SelectByClickCtrlClickRubberBandAllAndClear() => Run((h, c) =>
        {
            // The three frames are a (50..110, 50..90), b (200..260, 50..90) and d (400..460,
            // 300..340). On a fresh canvas their ids are 0, 1 and 2.
            var a = Rect(c, 50, 50); var b = Rect(c, 200, 50); var d = Rect(c, 400, 300);
            var log = new List<string>();
            // Each entry records the first object of the selection, or an empty id when nothing is
            // selected.
            c.BeforeSelectedObjChanged += (s, e) => log.Add("was " + e.Objects.FirstOrDefault()?.Id);
            c.SelectedObjChanged += (s, e) => log.Add("is " + e.Objects.FirstOrDefault()?.Id);
            Click(h, 70, 70);
            Assert.Equal(new[] { a }, Sel(c));
            CtrlClick(h, 220, 70);
            Assert.Equal(new[] { a, b }, Sel(c));
            // The first click logs an empty "was" and then "is 0". After the Ctrl-click, the "is"
            // entry starts with b (id 1), not a, even though both are selected.
            Assert.Equal(new[] { "was ", "is 0", "was 0", "is 1" }, log);
            CtrlClick(h, 70, 70);
            // A Ctrl-click on an object that is already selected takes it out of the selection.
            Assert.Equal(new[] { b }, Sel(c));
            // The rubber band (no template to draw) selects what it touches.
            c.DrawObj = null;
            // The band from (40,40) to (230,60) overlaps the top of a and the left part of b, but
            // not d.
            h.Drag(40, 40, 230, 60);
            Assert.Equal(new[] { a, b }, Sel(c));
            c.SelectAllObj();
            Assert.Equal(new[] { a, b, d }, Sel(c));
            c.ClearSelected();
            Assert.Empty(Sel(c));
            // Clearing the selection raises SelectedObjChanged once more, with an empty list.
            Assert.Equal("is ", log.Last());
        });

        [Fact]
        public void C7_DragAndArrowKeysMoveTheSelection() => Run((h, c) =>
        {
            var a = Rect(c, 50, 50); var b = Rect(c, 200, 50);
            int moved = 0;
            c.SelectedObjMoved += (s, e) => moved++;
            c.SelectAllObj();
            // Pressing on a selected object and dragging moves the whole selection by the full
            // offset from press to release, (30,20). So a goes from (50,50) to (80,70).
            h.Drag(70, 70, 100, 90);
            Near(R(80, 70, 60, 40), a.RectFrame);
            Near(R(230, 70, 60, 40), b.RectFrame);
            // Each arrow key moves the selection by one pixel. The key is reported as handled.
            Assert.True(h.Key(Keys.Right));
            Assert.True(h.Key(Keys.Up));
            Near(R(81, 69, 60, 40), a.RectFrame);
            Near(R(231, 69, 60, 40), b.RectFrame);
            // A non-arrow key is not handled, and without a selection neither is an arrow key.
            Assert.False(h.Key(Keys.A));
            c.ClearSelected();
            Assert.False(h.Key(Keys.Left));
            // The three moves are one for the drag and one for each handled arrow key. The
            // unhandled Left raises nothing.
            Assert.Equal(3, moved);
        });

        [Fact]
        public void C8_DragHandleResizesSwitchesPastTheOppositeSideAndCtrlKeepsRatio() => Run((h, c) =>
        {
            var a = Rect(c, 100, 100);
            int resized = 0;
            c.SelectedObjResized += (s, e) => resized++;
            // This click selects a, with frame (100,100)-(160,140), so its handles become
            // draggable.
            Click(h, 120, 120);
            // The bottom-right handle dragged past the left side goes on as the bottom-left one.
            h.Down(160, 140); h.Move(120, 130); h.Move(80, 120); h.Move(70, 120); h.Up(70, 120);
            Near(R(70, 100, 30, 20), a.RectFrame);
            // The whole drag raises only one resize event.
            Assert.Equal(1, resized);
            var b = (VRectFrame)Rect(c, 300, 100);
            Click(h, 320, 120);
            Host.Hold(Keys.Control, true);
            h.Drag(360, 140, 420, 150);
            Host.Hold(Keys.Control, false);
            // b starts at 60x40, a ratio of 1.5. With Ctrl held, dragging the corner to x = 420
            // gives a width of 120, and the height follows at 120 / 1.5 = 80 instead of the 50 the
            // pointer alone would give.
            Assert.Equal(120, b.RectFrame.Width, 1);
            Assert.Equal(80, b.RectFrame.Height, 1);
            // Holding Ctrl keeps the ratio only during that drag; it does not turn on the object's
            // aspect lock.
            Assert.False(b.IsLockAspectRatio);
        });

        [Fact]
        public void C9_ZOrderCallsReorderTheObjects() => Run((h, c) =>
        {
            // GetObjects lists the objects from back to front, so d starts in front.
            var a = Rect(c, 50, 50); var b = Rect(c, 70, 60); var d = Rect(c, 90, 70);
            int events = 0;
            c.OrderObjChanged += (s, e) => events++;
            Assert.True(c.IsObjBack(a) && c.IsObjFront(d) && c.IsObjBehind(a, b) && !c.IsObjBehind(b, a));
            // BringObjForward moves a one step, past b only.
            c.BringObjForward(a);
            Assert.Equal(new[] { b, a, d }, c.GetObjects());
            c.BringObjToFront(b);
            Assert.Equal(new[] { a, d, b }, c.GetObjects());
            c.SendObjBackward(b);
            Assert.Equal(new[] { a, b, d }, c.GetObjects());
            c.SendObjToBack(d);
            Assert.Equal(new[] { d, a, b }, c.GetObjects());
            // Bringing two objects to the front keeps their order relative to each other: d stays
            // behind a.
            c.BringObjToFront(new[] { d, a });
            Assert.Equal(new[] { b, d, a }, c.GetObjects());
            // The five reordering calls above raise six events in all.
            Assert.Equal(6, events);
            Assert.True(c.IsObjFront(a) && c.IsObjBack(b) && c.IsObjBehind(d, a));
            // A selected object held by another that can't move keeps its place behind it.
            c.BringObjForward(new[] { d, a });
            // a is already in front and cannot move. d sits right behind it, so d stays where it
            // is too.
            Assert.Equal(new[] { b, d, a }, c.GetObjects());
            c.BringObjForward(new[] { b, a });
            // a cannot move, but b has d in front of it and not a, so b steps past d.
            Assert.Equal(new[] { d, b, a }, c.GetObjects());
            c.SendObjBackward(new[] { d, b });
            // d is already at the back, and b, directly in front of it, is held there as well.
            Assert.Equal(new[] { d, b, a }, c.GetObjects());
            // The front one is drawn last and wins the click.
            Click(h, 95, 75);
            Assert.Equal(new[] { a }, Sel(c));
        });

        [Fact]
        public void C10_DeleteOneManyAllAndAllAreas() => Run((h, c) =>
        {
            // The four 60x40 frames sit at x = 20, 90, 160 and 230, so none overlap.
            var objs = Enumerable.Range(0, 4).Select(i => Rect(c, 20 + 70 * i, 20)).ToArray();
            Click(h, 40, 40);
            c.DeleteObj(objs[0]);
            Assert.Equal(objs.Skip(1), c.GetObjects());
            // Deleting the selected object also leaves nothing selected.
            Assert.Empty(Sel(c));
            c.DeleteObj(new[] { objs[1], objs[3] });
            Assert.Equal(new[] { objs[2] }, c.GetObjects());
            c.DeleteAllObj();
            Assert.Empty(c.GetObjects());
            // With this tool and a rectangle template, each drag adds to the selected areas.
            // Together the two drags give two entries in GetSelObjects.
            c.Tool = Canvas.Tools.SelectMultiArea;
            c.DrawObj = new VRectangle(c);
            h.Drag(50, 50, 100, 100);
            h.Drag(150, 50, 200, 100);
            Assert.Equal(2, c.GetSelObjects().Length);
            // Region.IsEmpty needs a Graphics, so one is taken from the picture box.
            using (var g = h.Box.CreateGraphics())
            {
                // DeleteAllAreaObj clears both the area objects and the selected region.
                Assert.False(c.GetSelectedAreas().IsEmpty(g));
                c.DeleteAllAreaObj();
                Assert.Empty(c.GetSelObjects());
                Assert.True(c.GetSelectedAreas().IsEmpty(g));
            }
        });

        [Fact]
        public void C11_CopyCutPasteMakeOffsetCopiesWithNewIds() => Run((h, c) =>
        {
            var a = Rect(c, 50, 50); var b = Rect(c, 300, 200);
            var clip = new List<int>();
            c.ClipboardContentChanged += (s, e) => clip.Add(e.Objects.Length);
            c.Copy();
            // Copying with nothing selected does not change the clipboard, so no event is raised.
            Assert.Empty(clip);
            Click(h, 70, 70);                                   // only the selection is copied
            c.Copy();
            // Each paste is offset 20 from the one before it. Copying a at (50,50) gives pastes at
            // (70,70) and then (90,90).
            c.Paste();
            c.Paste();
            var objs = c.GetObjects();
            Assert.Equal(4, objs.Length);
            Near(R(70, 70, 60, 40), objs[2].RectFrame);
            Near(R(90, 90, 60, 40), objs[3].RectFrame);
            Assert.Equal(4, objs.Select(o => o.Id).Distinct().Count());
            // ZOrder matches each object's position in the list, pasted copies included.
            Assert.Equal(new[] { 0, 1, 2, 3 }, objs.Select(o => o.ZOrder));
            // After pasting, only the newest copy is selected.
            Assert.Equal(new[] { objs[3] }, Sel(c));
            c.Cut();
            Assert.Equal(new[] { a, b, objs[2] }, c.GetObjects());
            // One event with one object for the copy, and one for the cut.
            Assert.Equal(new[] { 1, 1 }, clip);
            c.Paste();                                          // the cut object comes back, not the older copy
            Assert.Equal(4, c.GetObjects().Length);
            // The cut copy was at (90,90), and pasting it again offsets it to (110,110).
            Near(R(110, 110, 60, 40), c.GetObjects()[3].RectFrame);
        });

        [Fact]
        public void C12_GroupAndUngroupSelectedObjects() => Run((h, c) =>
        {
            var a = Rect(c, 50, 50); var b = Rect(c, 200, 100); var d = Rect(c, 400, 300);
            Click(h, 70, 70);
            // Grouping a single selected object leaves the list unchanged.
            c.GroupSelObjs();
            Assert.Equal(new[] { a, b, d }, c.GetObjects());
            CtrlClick(h, 220, 120);
            c.GroupSelObjs();
            var con = c.GetObjects().OfType<VContainer>().Single();
            // The group takes the place of a and b, in front of d.
            Assert.Equal(new[] { d, con }, c.GetObjects());
            Assert.Equal(new[] { a, b }, con.GetObjs());
            // The group's frame is the union of a (50..110, 50..90) and b (200..260, 100..140), so
            // it is 210 wide and 90 high.
            Near(R(50, 50, 210, 90), con.RectFrame);
            Assert.True(con.Selected);
            // The group moves as one.
            h.Drag(70, 70, 80, 75);
            // Dragging the group by (10,5) moves both of its children by that same offset.
            Near(R(60, 55, 60, 40), a.RectFrame);
            Near(R(210, 105, 60, 40), b.RectFrame);
            VObject selected = null;
            c.SelectedObjChanged += (s, e) => selected = e.Objects.Single();
            // Ungrouping returns the children in their order inside the group. They go back into
            // the list in front of d.
            Assert.Equal(new[] { a, b }, c.UngroupSelObjs());
            Assert.Equal(new[] { d, a, b }, c.GetObjects());
            // The selection change from the ungroup reports a on its own, while both children end
            // up selected.
            Assert.Same(a, selected);
            Assert.Equal(new[] { a, b }, Sel(c));
            Near(R(60, 55, 60, 40), a.RectFrame);
        });

        [Fact]
        public void C13_UndoRedoRestoreStepsAlsoOfGroupAndUngroup() => Run((h, c) =>
        {
            var a = Rect(c, 50, 50); var b = Rect(c, 200, 50);
            // This first step records a and b as just added. Undoing everything at the end removes
            // them.
            c.AddUndoRedo(new[] { a, b });
            c.SelectAllObj();
            // Down moves the selected objects one pixel, from y 50 to y 51.
            Assert.True(h.Key(Keys.Down));
            c.AddUndoRedo(new[] { a, b });
            // Unchanged objects record no second step.
            c.AddUndoRedo(new[] { a, b });
            // Undo takes a back to y 50.
            c.Undo();
            Near(R(50, 50, 60, 40), c.GetObjects()[0].RectFrame);
            Click(h, 400, 300);                                 // clears the selection Undo put back
            c.Redo();
            // Redo puts y 51 back. Nothing is left to redo after that.
            Near(R(50, 51, 60, 40), c.GetObjects()[0].RectFrame);
            Assert.False(c.CanRedo());
            c.SelectAllObj();
            c.GroupSelObjs();
            var con = c.GetObjects().Single();
            // A Group step records the container, so undo and redo swap it with its children.
            c.AddUndoRedo(new[] { con }, Canvas.UndoRedoType.Group);
            c.Undo();
            // Undoing the group brings back a and b with their original ids, in their original
            // order.
            Assert.Equal(new[] { a.Id, b.Id }, c.GetObjects().Select(o => o.Id));
            c.Redo();
            Assert.IsType<VContainer>(c.GetObjects().Single());
            c.SelectAllObj();
            c.AddUndoRedo(c.UngroupSelObjs().ToArray(), Canvas.UndoRedoType.Ungroup);
            Assert.Equal(2, c.GetObjects().Length);
            c.Undo();
            // Undoing the ungroup brings back the container with the same id it had before.
            Assert.Equal(con.Id, c.GetObjects().Single().Id);
            c.Redo();
            // The ids are sorted before comparing because the order of the regrouped children
            // after redo is not checked.
            Assert.Equal(new[] { a.Id, b.Id }, c.GetObjects().Select(o => o.Id).OrderBy(i => i));
            // Undoing the first step removes what it added.
            while (c.CanUndo()) c.Undo();
            Assert.Empty(c.GetObjects());
            c.Redo();
            Assert.Equal(2, c.GetObjects().Length);
            // Clearing the history leaves the objects on the canvas. The Undo that follows finds
            // nothing to undo and changes nothing.
            c.DeleteAllObjBuffer();
            Assert.False(c.CanUndo() || c.CanRedo());
            c.Undo();
            Assert.Equal(2, c.GetObjects().Length);
        });

        [Fact]
        public void Move_ObjectStoppedAtTheCanvasEdgeHoldsBackTheWholeSelection() => Run((h, c) =>
        {
            // b, later in the list, reaches the left edge first: a, moved before it, is moved back.
            var a = Rect(c, 200, 50); var b = Rect(c, 5, 50);
            c.SelectAllObj();
            // The drag asks for -30 in x, but b can only move 5 before it reaches the edge. The
            // whole selection moves -5, so a ends at 195.
            h.Drag(30, 70, 0, 70);
            Near(R(0, 50, 60, 40), b.RectFrame);
            Near(R(195, 50, 60, 40), a.RectFrame);
            // A frame wider than the canvas is held at its left edge.
            var wide = Rect(c, 0, 200, 200);
            // The canvas is made 150 wide, narrower than the 200-wide frame.
            c.ResizePictureBox(new Size(150, 300), Canvas.ResizeType.Both, false);
            c.ClearSelected();
            Click(h, 20, 210);
            // The key is still handled, but the frame stays at x = 0.
            Assert.True(h.Key(Keys.Right));
            Near(R(0, 200, 200, 40), wide.RectFrame);
        });

        // Handles: 0 top-left, 1 top-middle, 2 top-right, 3 middle-left, 4 middle-right, 5 bottom-left,
        // 6 bottom-middle, 7 bottom-right. The frame is (100,100)-(160,140); the canvas confines handles.
        [Theory]
        [InlineData(0, 170, 150, 7, 160, 140, 0, 0)]
        [InlineData(0, 170, 120, 2, 160, 100, 0, 40)]
        [InlineData(2, 90, 150, 5, 100, 140, 0, 0)]
        [InlineData(3, 170, 0, 4, 160, 100, 0, 40)]
        [InlineData(6, 0, 90, 1, 100, 100, 60, 0)]
        [InlineData(7, 90, 120, 5, 100, 100, 0, 40)]
        [InlineData(0, -50, -30, 0, 0, 0, 160, 140)]
        public void Frame_HandlePastTheOppositeSideBecomesTheMirroredHandle(int ix, float x, float y, int ixNew, float fx, float fy, float fw, float fh) => Run((h, c) =>
        {
            var f = Rect(c, 100, 100);
            // The handle index is passed by ref and comes back as the handle it has become. In the
            // second row, the top-left handle set to (170,120) crosses only the right side at 160,
            // so it becomes top-right (2). The frame is left 0 wide at x 160, with its y of 100
            // and height of 40 kept. In the last row, (-50,-30) is held at the canvas corner
            // (0,0).
            f.SetCPLoc(ref ix, new PointF(x, y));
            Assert.Equal(ixNew, ix);
            Near(R(fx, fy, fw, fh), f.RectFrame);
        });

        [Fact]
        public void Frame_AspectLockDrivesTheOtherSideAndRhombusNeedsNoPlainLock() => Run((h, c) =>
        {
            var f = (VRectFrame)Rect(c, 100, 100);
            // A ratio above 1 keeps the height, one below keeps the width.
            f.AspectRatio = 2;
            Near(R(100, 100, 80, 40), f.RectFrame);
            int ix = VRectFrame.CPRect.BottomRight;
            // The bottom-right handle at x = 200 gives a width of 100, and the height follows as
            // 100 / 2 = 50.
            f.SetCPLoc(ref ix, new PointF(200, 300));
            Near(R(100, 100, 100, 50), f.RectFrame);
            ix = VRectFrame.CPRect.MiddleRight;
            f.SetCPLoc(ref ix, new PointF(160, 0));
            // A width of 60 gives a height of 30. The vertical centre stays at 125: 100 + 50/2
            // before and 110 + 30/2 after.
            Near(R(100, 110, 60, 30), f.RectFrame);
            f.AspectRatio = .5f;
            // At a ratio of 0.5 the width of 60 is kept and the height becomes 120.
            Near(R(100, 110, 60, 120), f.RectFrame);
            ix = VRectFrame.CPRect.TopMiddle;
            f.SetCPLoc(ref ix, new PointF(0, 150));
            // Moving the top to 150 against a bottom of 230 leaves a height of 80. That makes the
            // width 40, centred on the old centre of x = 130.
            Near(R(110, 150, 40, 80), f.RectFrame);
            Assert.Throws<ArgumentException>(() => f.AspectRatio = -1);
            f.IsRhombus = true;
            // Setting IsRhombus while the plain ratio lock is on has no effect.
            Assert.False(f.IsRhombus);
            f.IsLockAspectRatio = false;
            // Turning the lock off sets the ratio to 0 and leaves the frame as it was.
            Assert.Equal(0, f.AspectRatio);
            Near(R(110, 150, 40, 80), f.RectFrame);
            f.IsRhombus = true;
            Assert.True(f.IsLockAspectRatio);
            ix = VRectFrame.CPRect.BottomRight;
            f.SetCPLoc(ref ix, new PointF(210, 170));
            // Under the rhombus lock, the corner set to x = 210 makes the frame 100 wide and just
            // as high.
            Near(R(110, 150, 100, 100), f.RectFrame);
            f.IsRhombus = false;
            Assert.False(f.IsLockAspectRatio);
        });

        [Fact]
        public void Undo_PutsObjectsBackInTheirStackingAndANewStepDropsRedo() => Run((h, c) =>
        {
            var a = Rect(c, 50, 50); var b = Rect(c, 70, 60);
            // These two steps record the stacking before and after a is brought in front of b.
            c.AddUndoRedo(new[] { a, b });
            c.BringObjToFront(a);
            c.AddUndoRedo(new[] { a, b });
            c.Undo();
            // Undo puts a back behind b.
            Assert.Equal(new[] { a.Id, b.Id }, c.GetObjects().Select(o => o.Id));
            Assert.True(c.CanRedo());
            c.GetObjects()[0].Location = new PointF(10, 10);
            c.AddUndoRedo(c.GetObjects()[0]);
            // A new step recorded after an undo drops the pending redo.
            Assert.False(c.CanRedo());
            c.Undo();
            Near(R(50, 50, 60, 40), c.GetObjects()[0].RectFrame);
        });

        // The history limit comes only from an opened canvas file (Open reads it); set it as Open does.
        [Theory]
        [InlineData(-1, 4)]
        [InlineData(1, 2)]
        [InlineData(0, 0)]
        public void Undo_HistoryKeepsNoMoreStepsThanTheLimit(int limit, int undoable) => Run((h, c) =>
        {
            // _maxUndoRedo is set before any step is recorded.
            typeof(Canvas).GetField("_maxUndoRedo", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(c, limit);
            var a = Rect(c, 50, 50);
            // AddUndoRedo runs four times, each call recording a before it moves. In the rows, a
            // limit of -1 keeps all four steps, 1 keeps two and 0 keeps none.
            for (int x = 60; x <= 90; x += 10)
            {
                c.AddUndoRedo(a);
                a.Location = new PointF(x, 50);
            }
            int n = 0;
            for (; c.CanUndo(); n++) c.Undo();
            Assert.Equal(undoable, n);
        });
    }
}
