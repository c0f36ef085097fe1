using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Canvas2D;

namespace Tests.Canvas2D
{
    /// <summary>
    /// A Canvas on a shown Form, driven as a user would: the picture box's own mouse events (so the
    /// handlers the Canvas wired run) and keys through ProcessCmdKey.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        public readonly Form Form;
        public readonly Canvas Canvas;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "canvas2d-tests-" + Guid.NewGuid().ToString("N"));

        public Host()
        {
            Directory.CreateDirectory(_dir);
            Form = new Form { ClientSize = new Size(700, 520) };
            Canvas = new Canvas();
            Form.Controls.Add(Canvas);
            Form.Show();
            Application.DoEvents();
        }

        public PictureBox Box => Canvas.ImageBox;

        public string PathOf(string name) => Path.Combine(_dir, name);

        /// <summary>
        /// Saves a w x h PNG: the left half red, the right half blue.
        /// </summary>
        public string MakeImage(string name, int w, int h)
        {
            using (Bitmap bmp = new Bitmap(w, h))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Red);
                g.FillRectangle(Brushes.Blue, w / 2, 0, w - w / 2, h);
                bmp.Save(PathOf(name), ImageFormat.Png);
            }
            return PathOf(name);
        }

        private static void Raise(Control c, string name, EventArgs e)
        {
            typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null)
                .Invoke(c, new object[] { e });
        }

        private static MouseEventArgs At(int x, int y, MouseButtons b = MouseButtons.Left) => new MouseEventArgs(b, 1, x, y, 0);

        public void Down(int x, int y, MouseButtons b = MouseButtons.Left) => Raise(Box, "OnMouseDown", At(x, y, b));
        public void Move(int x, int y, MouseButtons b = MouseButtons.Left) => Raise(Box, "OnMouseMove", At(x, y, b));
        public void Up(int x, int y, MouseButtons b = MouseButtons.Left) => Raise(Box, "OnMouseUp", At(x, y, b));
        public void DoubleClick() => Raise(Box, "OnDoubleClick", EventArgs.Empty);

        /// <summary>
        /// Press at (x0,y0), move in two steps to (x1,y1), release there.
        /// </summary>
        public void Drag(int x0, int y0, int x1, int y1)
        {
            Down(x0, y0);
            Move(x0 + 1, y0 + 1);
            Move((x0 + x1) / 2, (y0 + y1) / 2);
            Move(x1, y1);
            Up(x1, y1);
            Application.DoEvents();
        }

        /// <summary>
        /// A WM_KEYDOWN of the key through the Canvas's ProcessCmdKey; true when it handled the key.
        /// </summary>
        public bool Key(Keys key)
        {
            Canvas.Focus();
            Application.DoEvents();
            object[] args = { Message.Create(Canvas.Handle, 0x100, (IntPtr)(int)key, IntPtr.Zero), key };
            return (bool)typeof(Canvas).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Canvas, args);
        }

        /// <summary>
        /// Holds (or releases) a modifier key as Control.ModifierKeys reads it under Mono's X11 driver.
        /// </summary>
        public static void Hold(Keys modifier, bool down)
        {
            Type x11 = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            object keyboard = x11.GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            byte[] state = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(keyboard);
            state[modifier == Keys.Control ? 0x11 : 0x10] = (byte)(down ? 0x80 : 0);
        }

        /// <summary>
        /// The canvas as the user sees it, objects included.
        /// </summary>
        public Bitmap Snapshot() => (Bitmap)Canvas.SaveToImageStream(ImageFormat.Png);

        public void Dispose()
        {
            Hold(Keys.Control, false);
            Hold(Keys.Shift, false);
            Form.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }
    }
}
