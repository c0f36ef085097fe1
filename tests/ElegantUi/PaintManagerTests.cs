/*
 * Tests for the Elegant.Ui backstage-view and popup-menu paint managers. They check which glyph,
 * bitmap or colour each manager picks for a control's kind and state, and where painted lines and
 * borders land in a bitmap. Some results are compared by reference to show that one instance is
 * shared across panels or states. A small subclass reaches the radio button's check-mark lookup,
 * and a helper paints into a new bitmap that the test then reads.
 */
using System.Drawing;
using System.Windows.Forms;
using Elegant.Ui;
using Elegant.Ui.Common.Theme.Office2010Black;
using Xunit;
using R = Elegant.Ui.Properties.Resources;

namespace Tests.ElegantUi
{
    public class PaintManagerTests
    {
        private class RadioProbe : BackstageViewRadioButtonPaintManager
        {
            /// <summary>
            /// This calls GetCheckMark from a subclass, passing a bare ToggleButtonBase that holds
            /// only the state being tested.
            /// </summary>
            public Bitmap Mark(RadioButtonState s) => GetCheckMark(new ToggleButtonBase { State = s });
        }

        /// <summary>
        /// Paint returns a new bitmap that the caller owns and must dispose.
        /// </summary>
        private static Bitmap Paint(int w, int h, System.Action<Graphics> paint)
        {
            Bitmap bmp = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(bmp)) paint(g);
            return bmp;
        }

        [Fact]
        public void E1_SemiTransparentPanelsShareOneTexture_OthersGetEmpty()
        {
            BackstageView view = new BackstageView();
            Panel inner = new Panel(), panel = new Panel(), other = new Panel();
            view.Controls.Add(inner);
            inner.Controls.Add(panel);
            inner.Controls.Add(other);
            // panel and other sit inside inner, one level below the view, and are still styled
            // through the view.
            view.SetPanelStyle(panel, BackstageViewPanelStyle.SemiTransparent);
            view.SetPanelStyle(other, BackstageViewPanelStyle.SemiTransparent);
            BackstageViewPanelPaintManager m = new BackstageViewPanelPaintManager();

            Glyph glyph = m.GetBackgroundGlyph(panel);
            Assert.IsType<TextureGlyph>(glyph);
            // The texture glyph is created once and then shared: the same instance comes back for
            // the same panel and for the other semi-transparent panel.
            Assert.Same(glyph, m.GetBackgroundGlyph(panel));
            Assert.Same(glyph, m.GetBackgroundGlyph(other));
            // A panel that is not in any view gets Glyph.Empty.
            Assert.Same(Glyph.Empty, m.GetBackgroundGlyph(new Panel()));
            Assert.Equal(Size.Empty, m.GetBorderSize(panel));
        }

        [Fact]
        public void E1_NormalPanelsAndNonPanelsInTheViewGetEmpty()
        {
            BackstageView view = new BackstageView();
            Panel panel = new Panel();
            Button button = new Button();
            view.Controls.Add(panel);
            view.Controls.Add(button);
            BackstageViewPanelPaintManager m = new BackstageViewPanelPaintManager();
            // Panels with the default style, and controls that are not panels, both get
            // Glyph.Empty.
            Assert.Same(Glyph.Empty, m.GetBackgroundGlyph(panel));
            Assert.Same(Glyph.Empty, m.GetBackgroundGlyph(button));
        }

        [Fact]
        public void E2_CheckMarkForEachState()
        {
            RadioProbe p = new RadioProbe();
            // marks is indexed by the numeric value of RadioButtonState. States 1 and 2 share the
            // hovered bitmap, and states 6 and 7 share the checked-hovered one.
            Bitmap[] marks = { R.BVRadioButtonNormal, R.BVRadioButtonHovered, R.BVRadioButtonHovered, R.BVRadioButtonDisabled,
                R.BVRadioButtonChecking, R.BVRadioButtonCheckedNormal, R.BVRadioButtonCheckedHovered,
                R.BVRadioButtonCheckedHovered, R.BVRadioButtonCheckedDisabled, R.BVRadioButtonUnchecking };
            for (int i = 0; i < marks.Length; i++)
                Assert.Same(marks[i], p.Mark((RadioButtonState)i));
            // A state value outside the list returns null.
            Assert.Null(p.Mark((RadioButtonState)99));
        }

        [Fact]
        public void E3_SeparatorLineSitsTwoPixelsAboveTheBottom()
        {
            int line = SystemColors.ControlDark.ToArgb();
            using (Bitmap b = Paint(20, 10, g => new BackstageViewSeparatorPaintManager2010().PaintGlyph(g, new Rectangle(0, 0, 20, 10))))
            {
                // In a rectangle 10 high, the 2010 separator draws its line at y = 7. Rows 8 and 9
                // stay transparent.
                Assert.Equal(line, b.GetPixel(5, 7).ToArgb());
                Assert.Equal(0, b.GetPixel(5, 8).A);
                Assert.Equal(0, b.GetPixel(5, 9).A);
            }
            using (Bitmap b = Paint(20, 10, g => new BackstageViewSeparatorPaintManager().PaintGlyph(g, new Rectangle(0, 0, 20, 10))))
                Assert.Equal(line, b.GetPixel(5, 9).ToArgb());
        }

        [Fact]
        public void E4_DateTimePickerColoursAndSharedBorderGlyphs()
        {
            PopupMenuDateTimePickerPaintManager m = new PopupMenuDateTimePickerPaintManager();
            InputControlWithLabel c = new InputControlWithLabel { State = DateTimePickerState.Disabled };
            Assert.Equal(Color.FromArgb(235, 236, 237), m.GetEditorAreaBackColor(c));
            Assert.Equal(Color.FromArgb(160, 160, 160), m.GetTextColor(c));
            Glyph disabled = m.GetBorderGlyph(c);
            c.State = DateTimePickerState.Hovered;
            Assert.Equal(Color.White, m.GetEditorAreaBackColor(c));
            Assert.Equal(Color.Black, m.GetTextColor(c));
            Glyph hovered = m.GetBorderGlyph(c);
            // The disabled and hovered border glyphs have different colours.
            Assert.NotEqual(disabled.Color, hovered.Color);
            c.State = DateTimePickerState.CheckedPressed;
            // CheckedPressed gets the same glyph instance as Hovered, and Normal gets the same one
            // as Disabled.
            Assert.Same(hovered, m.GetBorderGlyph(c));
            c.State = DateTimePickerState.Normal;
            Assert.Same(disabled, m.GetBorderGlyph(c));
        }

        [Fact]
        public void E4_ImageBoxKeepsTwoPixelsOnTheRight()
        {
            InputControlWithLabel c = new InputControlWithLabel { State = DateTimePickerState.Normal };
            using (Bitmap b = Paint(60, 20, g => new PopupMenuDateTimePickerPaintManager().PaintEditor(c, g, new Rectangle(0, 0, 60, 20))))
            {
                int grey = Color.FromArgb(132, 132, 132).ToArgb();
                // Across the 60-pixel editor, column 59 is grey, 58 is white, and 57 and 40 are
                // grey again. This leaves the one white column just inside the right border.
                Assert.Equal(new[] { grey, Color.White.ToArgb(), grey, grey },
                    new[] { b.GetPixel(59, 10).ToArgb(), b.GetPixel(58, 10).ToArgb(), b.GetPixel(57, 10).ToArgb(), b.GetPixel(40, 10).ToArgb() });
            }
        }

        [Fact]
        public void E5_MaskedTextBoxIsPaintedAsATextBox()
        {
            Rectangle r = new Rectangle(0, 0, 60, 20);
            using (Bitmap masked = Paint(60, 20, g => new PopupMenuMaskedTextBoxPaintManager().Paint(new MaskedTextBox { Text = "12:30" }, g, r)))
            using (Bitmap plain = Paint(60, 20, g => new PopupMenuTextBoxPaintManager().Paint(new TextBox { Text = "12:30" }, g, r)))
            {
                // The top-right pixel is plain window colour.
                Assert.Equal(SystemColors.Window.ToArgb(), masked.GetPixel(59, 0).ToArgb());
                bool text = false;
                for (int x = 0; x < 60; x++)
                    for (int y = 0; y < 20; y++)
                    {
                        // Every pixel of the masked box matches the plain text box with the same
                        // text and bounds. The text flag then checks that some pixel differs from
                        // the window colour, so text was actually drawn.
                        Assert.Equal(plain.GetPixel(x, y), masked.GetPixel(x, y));
                        text |= masked.GetPixel(x, y).ToArgb() != SystemColors.Window.ToArgb();
                    }
                Assert.True(text);
            }
        }
    }
}
