/*
 * Drives a Canvas on a shown host form and checks the results by ARGB pixel colour in snapshots,
 * exported files and bitmaps. It covers save and open, export, flattening, resizing, background
 * drag, pan and zoom, area tools, edge and shadow effects, the static blur and fade filters,
 * fills, style previews, image loading, New and the license check, plus exact rules for open, blur
 * weights and edge claims. Opened gives a red-and-blue background, so a pixel shows whether it
 * lies on the image, on an object's white brush, or on the canvas BackColor. The helpers add
 * rectangles, read pixels and replay mouse events on handles through reflection.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Canvas2D;
using Canvas2D.Effect;
using Canvas2D.Object;
using Xunit;

namespace Tests.Canvas2D;

public class CanvasJobTests
{
    // A shown canvas with a w x h background: left half red, right half blue.
    private static Host Opened(int w = 200, int h = 100)
    {
        var host = new Host();
        host.Canvas.OpenImage(host.MakeImage("bg.png", w, h));
        return host;
    }

    /// <summary>
    /// The frame starts at the origin and AddObject places it at (x, y). Tests such as C15 then
    /// read the frame back as (x, y, w, h).
    /// </summary>
    private static VObject Add(Canvas c, float x, float y, float w, float h, VObject.FillTypes fill = VObject.FillTypes.Solid) =>
        c.AddObject(new VRectangle(c) { RectFrame = new RectangleF(0, 0, w, h), FillType = fill }, new PointF(x, y), true);

    /// <summary>
    /// Every call takes and disposes a fresh snapshot, so it sees the canvas as it is at that
    /// moment. Tests that read many pixels take one Snapshot instead.
    /// </summary>
    private static Color Px(Host h, int x, int y)
    {
        using (Bitmap b = h.Snapshot()) return b.GetPixel(x, y);
    }

    /// <summary>
    /// The caller owns the returned bitmap and disposes it.
    /// </summary>
    private static Bitmap Filled(int w, int h, Color color)
    {
        var bmp = new Bitmap(w, h);
        using (var g = Graphics.FromImage(bmp)) g.Clear(color);
        return bmp;
    }

    /// <summary>
    /// The ToString texts, in GetObjects order, serve as a comparable record of the objects' state
    /// before and after a round trip.
    /// </summary>
    private static string[] Texts(Canvas c) => c.GetObjects().Select(o => o.ToString()).ToArray();

    /// <summary>
    /// The comparison uses ToArgb because Color equality also compares names, so Color.Red would
    /// not equal the same colour read back from a bitmap.
    /// </summary>
    private static void Is(Color expected, Color actual) => Assert.Equal(expected.ToArgb(), actual.ToArgb());

    [Fact]
    public void C14_SaveThenOpenRestoresImageObjectsEffectsAndHistory()
    {
        using var h = Opened();
        var c = h.Canvas;
        var r = Add(c, 20, 20, 60, 40);
        r.BorderColor = Color.Lime;
        // Each AddUndoRedo records a step. After the move to (120, 30) is recorded, one Undo on
        // the reopened canvas brings the object back to (20, 20).
        c.AddUndoRedo(r);
        r.Location = new PointF(120, 30);
        c.AddUndoRedo(r);
        var fx = new ImageEffects(c);
        fx.Get<BorderEffect>().Size = 4;
        c.ReplaceEffect(fx, true);
        int saved = 0;
        c.Saved += (s, e) => saved++;
        // Saving with no path throws because no file name has been set yet. The Saved counter
        // stays at 0 until the Save with a path raises it once.
        Assert.Throws<ArgumentException>(() => c.Save());     // no file name yet; a later save still runs
        c.Save(h.PathOf("a.cv"));
        Assert.Equal(1, saved);

        // A second, separate host shares nothing in memory with the first, so everything it shows
        // has to come from the file.
        using var started = new Host();     // a program just started opens it
        c = started.Canvas;
        c.Open(h.PathOf("a.cv"));

        Assert.Equal(new Size(200, 100), c.ImageBox.Size);
        Is(Color.Black, Px(started, 1, 50));      // the border effect
        Is(Color.Red, Px(started, 10, 10));
        // The saved rectangle spans x 120 to 180 and y 30 to 70. Its inside at (150, 50) is the
        // white brush, and its left edge at x 120 is the lime pen.
        Is(Color.White, Px(started, 150, 50));    // the object's brush
        Is(Color.Lime, Px(started, 120, 50));     // and pen
        c.Undo();                           // the history came back too
        Assert.Equal(new PointF(20, 20), c.GetObjects()[0].Location);
        // A newly added object on the reopened canvas gets an id other than r's.
        Assert.NotEqual(r.Id, Add(c, 150, 20, 20, 20).Id);   // ids stay unique
        // A file holding a type that no canvas file holds is refused.
        using (var f = File.Create(h.PathOf("other.cv")))
            new BinaryFormatter().Serialize(f, new Hashtable());
        // A Hashtable serialized with the same formatter is not a canvas file, so Open rejects it
        // with SerializationException.
        Assert.Throws<SerializationException>(() => c.Open(h.PathOf("other.cv")));
    }

    [Fact]
    public void C15_ExportWritesTheCanvasAsAUserSeesIt()
    {
        using var h = Opened();
        var c = h.Canvas;
        var obj = Add(c, 20, 20, 60, 40);
        // The target directory does not exist, so the export throws.
        Assert.ThrowsAny<Exception>(() => c.SaveToImage(h.PathOf("none/out.png"), ImageFormat.Png));
        c.SaveToImage(h.PathOf("out.png"), ImageFormat.Png);     // a failed export blocks no later one
        using (var file = new Bitmap(h.PathOf("out.png")))
        {
            Assert.Equal(new Size(200, 100), file.Size);
            // The point (50, 40) lies inside the object (x 20 to 80, y 20 to 60), while (150, 40)
            // shows the blue half of the background.
            Is(Color.White, file.GetPixel(50, 40));
            Is(Color.Blue, file.GetPixel(150, 40));
        }
        using (var shot = (Bitmap)c.SaveToImageStream(ImageFormat.Png))
            Is(Color.White, shot.GetPixel(50, 40));
        // DrawImage paints the objects over the given image. Outside the object, the green of that
        // image shows through.
        using (var green = Filled(200, 100, Color.Green))
        using (var drawn = (Bitmap)c.DrawImage(green))
        {
            Is(Color.Green, drawn.GetPixel(10, 10));
            Is(Color.White, drawn.GetPixel(50, 40));
        }
        // Drawing onto an image smaller than the canvas leaves the object's frame unchanged, as
        // the assertion after this block checks.
        using (var small = Filled(50, 30, Color.Green))        // a smaller image moves no object
            c.DrawImage(small).Dispose();
        Assert.Equal(new RectangleF(20, 20, 60, 40), obj.RectFrame);
    }

    [Fact]
    public void C16_FlattenPaintsObjectsIntoTheBackground()
    {
        using var h = Opened();
        var c = h.Canvas;
        // Four 30x20 rectangles at x 10, 60, 110 and 160, all at y 10, with centres at x 25, 75,
        // 125 and 175 and y 20.
        var objs = new[] { 10, 60, 110, 160 }.Select(x => Add(c, x, 10, 30, 20)).ToArray();
        // The first call flattens a single object and the second flattens an array of one, leaving
        // 2. FlattenObj with no argument then flattens all the rest.
        c.FlattenObj(objs[0]);
        c.FlattenObj(new[] { objs[1] });
        Assert.Equal(2, c.GetObjects().Length);
        c.FlattenObj();
        Assert.Empty(c.GetObjects());
        // Each former centre stays white in the background after its object is gone. The point
        // (25, 70) below them is still red.
        foreach (int x in new[] { 25, 75, 125, 175 })
            Is(Color.White, Px(h, x, 20));
        Is(Color.Red, Px(h, 25, 70));
    }

    /// <summary>
    /// The protected OnMouseDown, OnMouseMove or OnMouseUp of Control is called through reflection
    /// with a left-button event, so the control's own mouse handling runs without real input.
    /// </summary>
    private static void Raise(Control c, string name, int x, int y)
    {
        typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(MouseEventArgs) }, null)
            .Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
    }

    // Drags the picture-box handle whose Tag is tag by (dx, dy) on the screen, in two steps; each
    // mouse event is in the coordinates of the handle where it is then.
    private static void DragHandle(Canvas c, int tag, int dx, int dy)
    {
        // The handles are the canvas's Panel children, and Single requires exactly one of them to
        // carry the tag.
        Panel p = c.Controls.OfType<Panel>().Single(x => (int)x.Tag == tag);
        // The start point is kept in screen coordinates so that every later target can be
        // converted to whatever position the handle has moved to.
        Point start = p.PointToScreen(new Point(3, 3));
        Raise(p, "OnMouseDown", 3, 3);
        // Select is deferred, so each PointToClient runs inside the loop after the previous move.
        // For a drag of (30, 20), the targets are start plus (15, 10), then start plus (30, 20).
        foreach (Point at in new[] { new Point(start.X + dx / 2, start.Y + dy / 2), new Point(start.X + dx, start.Y + dy) }.Select(p.PointToClient))
            Raise(p, "OnMouseMove", at.X, at.Y);
        Point end = p.PointToClient(new Point(start.X + dx, start.Y + dy));
        Raise(p, "OnMouseUp", end.X, end.Y);
    }

    [Fact]
    public void C17_ResizeTheCanvasByCallsAndByItsHandles()
    {
        using var h = Opened();
        var c = h.Canvas;
        var o = Add(c, 120, 20, 40, 20);
        // Only the canvas grows to 300x150; the 200x100 image stays, so (250, 120) shows
        // BackColor.
        c.ResizePictureBox(new Size(300, 150));
        Assert.Equal(new Size(300, 150), h.Snapshot().Size);
        Is(c.ImageBox.BackColor, Px(h, 250, 120));     // outside the image
        // Resizing with Both scales the image and the objects together. The object at (120, 20,
        // 40, 20) doubles to (240, 40, 80, 40).
        c.ResizeBackImage(400, 200, Canvas.ResizeType.Both, true);
        Assert.Equal(new Size(400, 200), c.ImageBox.Size);
        Is(Color.Blue, Px(h, 390, 190));
        Assert.Equal(new RectangleF(240, 40, 80, 40), ((VRectFrame)o).RectFrame);   // past the old canvas
        // The handle with tag 7 is dragged by (30, 20), so 400x200 becomes 430x220.
        DragHandle(c, 7, 30, 20);                       // bottom-right
        Assert.Equal(new Size(430, 220), c.ImageBox.Size);
        // The handle with tag 0 is dragged by (-10, -10), so the size becomes 440x230 while the
        // image moves 10 pixels right and down. As a result, (5, 5) shows BackColor and (12, 12)
        // is red.
        DragHandle(c, 0, -10, -10);                     // top-left: the image keeps its place
        Assert.Equal(new Size(440, 230), c.ImageBox.Size);
        Is(c.ImageBox.BackColor, Px(h, 5, 5));
        Is(Color.Red, Px(h, 12, 12));
    }

    [Fact]
    public void C18_CtrlDragMovesTheBackgroundAndShiftKeepsItInside()
    {
        using var h = Opened();
        var c = h.Canvas;
        c.ResizePictureBox(new Size(300, 150));
        Host.Hold(Keys.Control, true);
        // With Control held, dragging by (30, 20) moves the image to start at (30, 20), so (25,
        // 15) is background and (35, 25) is red.
        h.Drag(50, 50, 80, 70);
        Is(c.ImageBox.BackColor, Px(h, 25, 15));
        Is(Color.Red, Px(h, 35, 25));
        // Control stays held while Shift is added. A drag of (200, 100) is clamped so the image's
        // bottom-right corner lands on (299, 149), which puts its top-left at (100, 50).
        Host.Hold(Keys.Shift, true);
        h.Drag(60, 60, 260, 160);                       // stops at the bottom-right corner
        Is(Color.Blue, Px(h, 299, 149));
        Is(c.ImageBox.BackColor, Px(h, 99, 49));
        Is(Color.Red, Px(h, 101, 51));
    }

    [Fact]
    public void C19_PanScrollsTheViewAndZoomScalesViewAndObjects()
    {
        using (var big = Opened(1000, 800))
        {
            Canvas view = big.Canvas;
            view.Tool = Canvas.Tools.Pan;
            Cursor idle = view.ImageBox.Cursor;
            // Dragging from (300, 300) to (200, 250) in the Pan tool moves the view by (100, 50),
            // which is where the scroll bars end up. The cursor changes once on Down and again on
            // Up.
            big.Down(300, 300);
            Cursor grab = view.ImageBox.Cursor;
            big.Move(200, 250);
            big.Up(200, 250);
            Assert.Equal(new Point(100, 50), new Point(view.HorizontalScroll.Value, view.VerticalScroll.Value));
            Assert.NotSame(idle, grab);
            Assert.NotSame(grab, view.ImageBox.Cursor);
        }
        using var h = Opened();
        var c = h.Canvas;
        var o = Add(c, 60, 30, 40, 20);
        // A zoom ratio of 2 doubles the ImageBox to 400x200. Refresh repaints it before
        // DrawToBitmap captures it.
        c.ZoomRatio = 2;
        c.ImageBox.Refresh();
        Assert.Equal(new Size(400, 200), c.ImageBox.Size);
        using (var shown = new Bitmap(400, 200))
        {
            c.ImageBox.DrawToBitmap(shown, new Rectangle(0, 0, 400, 200));
            // The pixel (110, 50) maps to (55, 25) on the image, which is red background to the
            // left of the object.
            Is(Color.White, shown.GetPixel(170, 85));   // the object at (85,42) unzoomed
            Is(Color.Red, shown.GetPixel(110, 50));
            Is(Color.Blue, shown.GetPixel(390, 190));
        }
        // Clicking at the zoomed point (170, 85) selects the object, so the canvas divides mouse
        // points by the ratio before hit-testing.
        h.Down(170, 85);
        h.Up(170, 85);
        Assert.True(o.Selected);
    }

    /// <summary>
    /// Region.GetBounds needs a Graphics, and a 1x1 bitmap supplies one.
    /// </summary>
    private static RectangleF Bounds(Region r)
    {
        using (var g = Graphics.FromImage(new Bitmap(1, 1))) return r.GetBounds(g);
    }

    [Fact]
    public void C20_AreaToolsDrawFramesAndGiveTheirRegionInImageCoordinates()
    {
        using var h = Opened();
        var c = h.Canvas;
        c.Tool = Canvas.Tools.SelectArea;
        h.Drag(20, 20, 80, 60);
        using (var view = new Bitmap(200, 100))
        {
            c.ImageBox.DrawToBitmap(view, new Rectangle(0, 0, 200, 100));
            // The drag from (20, 20) to (80, 60) draws a frame in the Highlight colour, and x 20
            // is its left edge.
            Is(SystemColors.Highlight, view.GetPixel(20, 40));
        }
        Assert.Equal(new RectangleF(20, 20, 60, 40), Bounds(c.GetSelectedAreas()));
        Host.Hold(Keys.Control, true);
        // The background moves by (10, 5) while the area stays put on screen. In image
        // coordinates, the area therefore shifts from (20, 20) to (10, 15).
        h.Drag(150, 80, 160, 85);                       // the background moves by (10, 5)
        Host.Hold(Keys.Control, false);
        Assert.Equal(new RectangleF(10, 15, 60, 40), Bounds(c.GetSelectedAreas()));

        c.Tool = Canvas.Tools.SelectMultiArea;
        c.DrawObj = new VRectangle(c);
        h.Drag(20, 20, 60, 50);
        h.Drag(100, 40, 150, 90);
        // Each drag with SelectMultiArea adds a rectangle frame, and both frames end up selected.
        Assert.Equal(2, c.GetSelObjects().Length);
        Region areas = c.GetSelectedAreas();
        // The region is the union of (20, 20, 40, 30) and (100, 40, 50, 50). The point (70, 40)
        // lies between the two frames.
        Assert.True(areas.IsVisible(30, 20));
        Assert.True(areas.IsVisible(110, 50));
        Assert.False(areas.IsVisible(70, 40));
        Assert.False(areas.IsVisible(27, 50));          // the frames have no callout pointer
    }

    /// <summary>
    /// This fetches the effect of type T from the set, casts it to EdgeEffect, and sets its size (8
    /// unless given) and the edges it applies to.
    /// </summary>
    private static EdgeEffect Edge<T>(ImageEffects fx, EdgeEffect.Edge edges, float size = 8)
    {
        var e = (EdgeEffect)fx.Get<T>();
        e.Size = size;
        e.ApplyEdge = edges;
        return e;
    }

    // How many pixels of the column x (or the row y) in [from, to) have the colour.
    private static int Count(Bitmap b, Color color, int x, int y, int from, int to) =>
        Enumerable.Range(from, to - from).Count(i => (x < 0 ? b.GetPixel(i, y) : b.GetPixel(x, i)).ToArgb() == color.ToArgb());

    [Fact]
    public void C21_EdgeEffectsPreviewOnTheBackgroundAndRestoreUndoesThem()
    {
        using var h = Opened();
        var c = h.Canvas;
        Color back = c.ImageBox.BackColor;
        var fx = new ImageEffects(c);
        Edge<SharktoothEffect>(fx, EdgeEffect.Edge.Top);
        Edge<TornEffect>(fx, EdgeEffect.Edge.Right);
        Edge<FadeEffect>(fx, EdgeEffect.Edge.Bottom);
        // The effects are previewed on the background, and RestoreEffect removes them again.
        c.ReplaceEffect(fx, false);
        using (var b = h.Snapshot())
        {
            // Teeth along the top, wide at the edge and pointed inwards all along it.
            Assert.True(Count(b, Color.White, -1, 1, 100, 180) > 50 && Count(b, Color.White, -1, 6, 100, 180) < 25);
            Assert.True(Count(b, back, 197, -1, 20, 80) > 5);          // torn off on the right
            Assert.InRange(b.GetPixel(50, 98).G, 100, 250);            // faded at the bottom
            Is(Color.Red, b.GetPixel(0, 50));                           // left untouched
        }
        c.RestoreEffect();
        using (var b = h.Snapshot())
        {
            // After the restore, row 4 holds 80 red pixels plus 80 blue ones, and column 197 holds
            // all 60 blue ones, so neither edge is masked any longer.
            Assert.Equal(160, Count(b, Color.Red, -1, 4, 20, 100) + Count(b, Color.Blue, -1, 4, 100, 180));
            Assert.Equal(60, Count(b, Color.Blue, 197, -1, 20, 80));
            Is(Color.Red, b.GetPixel(50, 98));
        }

        var thumb = new ImageEffects(c);
        thumb.Get<BorderEffect>().Size = 22;
        // Applied to c.Image, the border set with size 22 yields a 72x56 image. Its row 28 is
        // black at x 0, red at x 18 and blue at x 54.
        thumb.UpdateEffectImage(c.Image);
        var t = (Bitmap)thumb.EffectImage;
        Assert.Equal(new Size(72, 56), t.Size);
        Assert.Equal(new[] { Color.Black, Color.Red, Color.Blue }.Select(x => x.ToArgb()), new[] { 0, 18, 54 }.Select(x => t.GetPixel(x, 28).ToArgb()));
        // Applying the thumbnail's own set to the canvas gives a black border at x 21 with red
        // starting by x 23.
        c.ReplaceEffect(thumb, true);                                   // the thumbnail kept the settings
        Is(Color.Black, Px(h, 21, 50));
        Is(Color.Red, Px(h, 23, 50));
    }

    [Fact]
    public void C21_ShadowFallsBehindTheBackground()
    {
        using var h = Opened();
        var c = h.Canvas;
        Color back = c.ImageBox.BackColor;
        var fx = new ImageEffects(c);
        var shadow = (ShadowEffect)fx.Get<ShadowEffect>();
        shadow.Size = 1;
        shadow.Color = Color.FromArgb(128, Color.Black);
        // The existing comment gives (7, 7) as the offset for this distance and angle. The canvas
        // grows from 200x100 to 209x109.
        shadow.Distance = 10;                                   // (7, 7) to the bottom right
        shadow.Angle = 45;
        shadow.Blur = 2;
        // A canvas that fits its background grows with the shadow, and RestoreEffect shrinks it back.
        c.ReplaceEffect(fx, false);
        Assert.Equal(new Size(209, 109), c.ImageBox.Size);
        using (var b = h.Snapshot())
        {
            Is(Color.Red, b.GetPixel(5, 5));
            Is(Color.Blue, b.GetPixel(199, 99));
            foreach (var p in new[] { b.GetPixel(202, 50), b.GetPixel(100, 102), b.GetPixel(202, 102) })
                Assert.InRange(p.R, back.R / 2 - 3, back.R / 2 + 3);   // half-transparent black
            // The shadow starts 7 pixels to the right, so under the image's left end at (2, 105)
            // the BackColor stays unchanged.
            Is(back, b.GetPixel(2, 105));
        }
        c.RestoreEffect();
        Assert.Equal(new Size(200, 100), h.Snapshot().Size);
        // A canvas sized apart from its background keeps its size.
        c.ResizePictureBox(new Size(240, 140));
        c.ReplaceEffect(fx, true);
        Assert.Equal(new Size(240, 140), c.ImageBox.Size);
        // The canvas keeps its 240x140 size. The shadow reaches x 202 but not x 220.
        Assert.InRange(Px(h, 202, 50).R, back.R / 2 - 3, back.R / 2 + 3);
        Is(back, Px(h, 220, 50));
    }

    [Fact]
    public void C22_FiltersBlurAndFadeABitmap()
    {
        using var plain = Filled(10, 10, Color.Green);
        using var dot = Filled(11, 11, Color.Black);
        dot.SetPixel(5, 5, Color.White);
        // A rect past the image repeats its edge pixels instead of blurring in transparency.
        using (var b = Canvas.GaussianBlur(plain, 2, new Rectangle(-3, -3, 16, 16)))
            foreach (var p in new[] { b.GetPixel(0, 0), b.GetPixel(8, 8), b.GetPixel(15, 15), b.GetPixel(0, 15) })
                Is(Color.Green, p);
        // Two passes of a 5-pixel box: the dot spreads 4 pixels each way.
        using (var b = Canvas.ShadowBlur(dot, 4, new Rectangle(0, 0, 11, 11)))
        using (var part = Canvas.ShadowBlur(dot, 4, new Rectangle(2, 2, 7, 7)))
        {
            // With a radius of 4, the white centre dot falls to an R of 10 at the centre and 2 at
            // four pixels away. Five pixels away, at the image's edges, it is 0.
            Assert.Equal(new byte[] { 10, 2, 2, 2, 2 }, new[] { b.GetPixel(5, 5), b.GetPixel(1, 5), b.GetPixel(9, 5), b.GetPixel(5, 1), b.GetPixel(5, 9) }.Select(p => p.R));
            Assert.Equal(0, b.GetPixel(0, 5).R + b.GetPixel(10, 5).R + b.GetPixel(5, 0).R + b.GetPixel(5, 10).R);
            // Blurring only the sub-rect (2, 2, 7, 7) gives the same pixels as the full blur
            // shifted by 2, so pixels outside the rect still feed the result.
            for (int y = 0; y < 7; y++)
                for (int x = 0; x < 7; x++)
                    Is(b.GetPixel(x + 2, y + 2), part.GetPixel(x, y));
        }
        // A rect reaching above the image blurs the rows in it as the whole image's rect does.
        dot.SetPixel(5, 0, Color.White);
        // With a second white dot on row 0, a rect starting at y -3 gives rows that match the
        // whole-image blur once offset by 3.
        using (var b = Canvas.ShadowBlur(dot, 4, new Rectangle(0, 0, 11, 11)))
        using (var above = Canvas.ShadowBlur(dot, 4, new Rectangle(0, -3, 11, 14)))
            for (int y = 0; y < 11; y++)
                for (int x = 0; x < 11; x++)
                    Is(b.GetPixel(x, y), above.GetPixel(x, y + 3));
        using (var faded = (Bitmap)Canvas.GradientTransparancy(plain, 100))
        {
            // For a 10-row image at 100, alpha falls from 255 on row 0 to 141 on row 4 and 0 on
            // row 9. Green's colour channel stays near 128.
            Assert.Equal(new byte[] { 255, 141, 0 }, new[] { 0, 4, 9 }.Select(y => faded.GetPixel(3, y).A));
            Assert.InRange(faded.GetPixel(3, 4).G, 126, 128);
        }
        // A value of 101 is out of range and throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => Canvas.GradientTransparancy(plain, 101));
    }

    [Fact]
    public void C23_FillsPaintOverTheBackground()
    {
        using var h = Opened();
        var c = h.Canvas;
        Add(c, 5, 10, 30, 30, VObject.FillTypes.Highlight);
        Add(c, 70, 10, 40, 40, VObject.FillTypes.Zoom);       // shows x 80..100 (red) over 70..110
        Add(c, 120, 10, 30, 30, VObject.FillTypes.Solid);
        Add(c, 80, 55, 40, 40, VObject.FillTypes.Blur);       // across the red-blue edge at x 100
        using (var b = h.Snapshot())
        {
            // The Highlight fill turns the red under it into (255, 110, 0).
            Is(Color.FromArgb(255, 110, 0), b.GetPixel(20, 25));
            // At x 105, the zoomed fill shows magnified red from its own left part rather than the
            // blue beneath.
            Is(Color.Red, b.GetPixel(105, 30));
            Is(Color.White, b.GetPixel(135, 25));
            Color mid = b.GetPixel(100, 75);
            // At x 100, the blurred fill mixes red and blue. At x 85, far from the edge, it is
            // still red.
            Assert.True(mid.R > 60 && mid.B > 60, mid.ToString());
            Is(Color.Red, b.GetPixel(85, 75));
        }
    }

    [Fact]
    public void C24_ReplaceSelObjPreviewsAStyleAndRestoreSelObjPutsTheOriginalsBack()
    {
        using var h = Opened();
        var c = h.Canvas;
        var a = Add(c, 20, 20, 40, 30);
        var b = Add(c, 120, 20, 40, 30);
        Add(c, 70, 60, 20, 20);
        string[] before = Texts(c);
        a.Selected = b.Selected = true;
        c.Focus();                                              // it previews only on a focused canvas
        Application.DoEvents();
        // Each selected object is replaced by a copy of the given ellipse, while the unselected
        // third stays a rectangle.
        c.ReplaceSelObj(new VEllipse(c) { RectFrame = new RectangleF(0, 0, 30, 30), FillType = VObject.FillTypes.Highlight }, false);
        var objs = c.GetObjects();
        Assert.Equal(3, objs.Length);
        Assert.True(objs[0] is VEllipse && objs[1] is VEllipse && objs[2] is VRectangle);
        Assert.Equal(VObject.FillTypes.Highlight, objs[1].FillType);
        Assert.Equal(a.RectFrame, objs[0].RectFrame);          // each preview takes its original's place and id
        Assert.Equal(b.Id, objs[1].Id);
        // The point (45, 40) lies inside a (x 20 to 60, y 20 to 50), whose white brush no longer
        // shows there.
        Assert.NotEqual(Color.White.ToArgb(), Px(h, 45, 40).ToArgb()); // the original is no longer painted
        // RestoreSelObj brings back objects whose ToString texts match the ones taken before the
        // preview.
        c.RestoreSelObj();
        Assert.Equal(before, Texts(c));
        Is(Color.White, Px(h, 45, 40));
    }

    // Runs action while a timer closes the modal message box it opens; returns the box's caption.
    private static string CloseDialog(Form main, Action action)
    {
        string caption = null;
        // The Tick runs through the message loop of the modal box, closing every open form except
        // main and keeping the last caption seen. The result is null if no form opened.
        using (var timer = new Timer { Interval = 100, Enabled = true })
        {
            timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f != main).ToList().ForEach(f => { caption = f.Text; f.Close(); });
            action();
        }
        return caption;
    }

    [Fact]
    public void C25_LoadNewImageAddsAnImageObjectAndABadPathShowsTheMessage()
    {
        using var h = Opened();
        var c = h.Canvas;
        using (var bmp = Filled(30, 20, Color.Lime)) bmp.Save(h.PathOf("obj.png"), ImageFormat.Png);
        c.LoadNewImage(h.PathOf("obj.png"));
        var img = Assert.IsType<VImage>(Assert.Single(c.GetObjects()));
        // The loaded picture is added selected, at (0, 0), at its own 30x20 size. That is why (40,
        // 10), just past it, is still red.
        Assert.True(img.Selected && img.RectFrame == new RectangleF(0, 0, 30, 20));
        Is(Color.Lime, Px(h, 15, 10));
        Is(Color.Red, Px(h, 40, 10));
        // A path with no file behind it shows a message box with this caption.
        Assert.Equal("Could not Load the Image", CloseDialog(h.Form, () => c.LoadNewImage(h.PathOf("missing.png"))));
    }

    [Fact]
    public void C26_NewClearsCanvasObjectsAndHistory()
    {
        using var h = Opened();
        var c = h.Canvas;
        // Before New, the canvas holds an undo step, a SelectMultiArea frame and a SelectArea
        // region.
        c.AddUndoRedo(Add(c, 20, 20, 40, 30));
        c.Tool = Canvas.Tools.SelectMultiArea;
        c.DrawObj = new VRectangle(c);
        h.Drag(100, 20, 150, 60);
        c.Tool = Canvas.Tools.SelectArea;
        h.Drag(20, 60, 60, 90);
        c.Tool = Canvas.Tools.Object;
        c.New();
        Assert.Empty(c.GetObjects());
        Assert.Empty(c.GetSelObjects());
        Assert.Equal(RectangleF.Empty, Bounds(c.GetSelectedAreas()));
        Assert.False(c.CanUndo());
        // New also clears the background, so (10, 10) shows BackColor.
        Is(c.ImageBox.BackColor, Px(h, 10, 10));
    }

    [Fact]
    public void C27_CheckLicenseRejectsAnyCode()
    {
        // The static code is saved here and restored in finally, so other tests see it unchanged.
        // Both the non-empty code and the empty one throw LicenseException.
        string code = Canvas.LicenseCode;
        try
        {
            Canvas.LicenseCode = "ABCD-1234-EFGH-5678";
            Assert.Throws<LicenseException>(() => Canvas.CheckLicense());
            Canvas.LicenseCode = "";
            Assert.Throws<LicenseException>(() => Canvas.CheckLicense());
        }
        finally { Canvas.LicenseCode = code; }
    }

    [Fact]
    public void Rule_OpenRestoresObjectsImageSizeAndDpiExactly()
    {
        using var h = Opened(120, 80);
        var c = h.Canvas;
        // libgdiplus reads no resolution back from an image file, so the canvas's own DPI
        // is set and read directly.
        var dpi = typeof(Canvas).GetField("_imageDPI", BindingFlags.Instance | BindingFlags.NonPublic);
        dpi.SetValue(c, new SizeF(150, 150));
        // A hidden rectangle with the Highlight fill.
        Add(c, 10, 10, 40, 20, VObject.FillTypes.Highlight).Visible = false;
        var e = new VEllipse(c) { RectFrame = new RectangleF(0, 0, 30, 20), BorderWidth = 4, BorderDash = System.Drawing.Drawing2D.DashStyle.Dash, Opacity = 0.5f };
        // A dashed ellipse at (60, 40) with a 4-pixel border and half opacity, left selected.
        c.AddObject(e, new PointF(60, 40), true).Selected = true;
        ((VCallout)Add(c, 80, 10, 30, 20)).Text = "Hi";
        // Selecting the callout as well makes GroupSelObjs merge the ellipse and the callout into
        // one group.
        c.GetObjects()[2].Selected = true;
        c.GroupSelObjs();
        Add(c, 10, 40, 20, 20, VObject.FillTypes.Zoom);
        Add(c, 40, 40, 20, 20, VObject.FillTypes.Blur);
        c.DrawObj = new VPolygon(c);                            // a triangle by mouse, one side curved
        // Pressing at (5, 70) and releasing at (50, 70) draws the first side, the click at (50,
        // 78) adds a vertex, and the double click ends the polygon.
        h.Down(5, 70); h.Move(6, 70); h.Move(50, 70); h.Up(50, 70);
        h.Move(50, 78); h.Down(50, 78); h.Up(50, 78);
        h.DoubleClick();
        ((VPolygon)c.GetObjects().Last()).SetCurve(0, true);
        c.LoadNewImage(h.MakeImage("obj.png", 20, 10));
        string[] before = Texts(c);
        Assert.Equal(6, before.Length);                         // a hidden rectangle, a group, two fills, a curve, an image
        c.Save(h.PathOf("a.cv"));
        c.New();
        c.OpenImage(h.MakeImage("other.png", 50, 50));
        // After Open, the image is 120x80 again while the ImageBox is 240x160, so the zoom of 2
        // set beforehand still applies.
        c.ZoomRatio = 2;                                        // objects keep their size at any zoom
        c.Open(h.PathOf("a.cv"));
        Assert.Equal(before, Texts(c));
        Assert.Equal(new Size(120, 80), c.Image.Size);
        Assert.Equal(new Size(240, 160), c.ImageBox.Size);
        Assert.Equal(new SizeF(150, 150), dpi.GetValue(c));
    }

    [Fact]
    public void Rule_GaussianBlurWeightsAreSquaresOfDistanceFromTheFarEnd()
    {
        using var dot = Filled(11, 11, Color.Black);
        dot.SetPixel(5, 5, Color.White);
        const int r = 2;
        // The weight is (r - |d| + 1)² within the radius: 9 at d 0, 4 at ±1 and 1 at ±2, for a
        // total of 19.
        Func<int, int> w = d => Math.Abs(d) > r ? 0 : (r - Math.Abs(d) + 1) * (r - Math.Abs(d) + 1);
        int total = Enumerable.Range(-r, 2 * r + 1).Sum(w);       // 1 + 4 + 9 + 4 + 1
        using (var b = Canvas.GaussianBlur(dot, r, new Rectangle(0, 0, 11, 11)))
            for (int y = 0; y < 11; y++)
                for (int x = 0; x < 11; x++)
                {
                    // The row pass, then the column pass, each rounding down.
                    int expected = 255 * w(x - 5) / total * w(y - 5) / total;
                    Assert.Equal(expected, b.GetPixel(x, y).R);
                    // Alpha stays at 255 throughout, because the source is opaque.
                    Assert.Equal(255, b.GetPixel(x, y).A);
                }
    }

    [Fact]
    public void Rule_EdgeEffectsMaskClaimedEdgesAndLeaveOthersUntouched()
    {
        using var h = Opened();
        var c = h.Canvas;
        Color back = c.ImageBox.BackColor;
        var fx = new ImageEffects(c);
        Edge<SharktoothEffect>(fx, EdgeEffect.Edge.Top | EdgeEffect.Edge.Left);
        Edge<TornEffect>(fx, EdgeEffect.Edge.Top | EdgeEffect.Edge.Right);   // fetched last: claims the top
        c.ReplaceEffect(fx, true);
        using (var b = h.Snapshot())
        {
            var top = Enumerable.Range(0, 8);
            // Rows 0 to 7 over x 20 to 179 hold no white pixel, but more than 50 background pixels
            // show through.
            Assert.Equal(0, top.Sum(y => Count(b, Color.White, -1, y, 20, 180)));
            Assert.True(top.Sum(y => Count(b, back, -1, y, 20, 180)) > 50);
            Assert.True(Count(b, Color.White, 2, -1, 20, 80) > 10);     // teeth on the left
            // Column 0 on the left shows no BackColor between y 20 and 80.
            Assert.Equal(0, Count(b, back, 0, -1, 20, 80));
            for (int y = 92; y < 100; y++)                              // the bottom was given to none
                Assert.Equal(160, Count(b, Color.Red, -1, y, 20, 100) + Count(b, Color.Blue, -1, y, 100, 180));
        }
    }
}
