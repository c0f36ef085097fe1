/*
 * Keeps the inherited separator painting and only changes the glyph layout padding to 2 at the
 * bottom.
 */
using System.Windows.Forms;

namespace Elegant.Ui
{
    public class BackstageViewSeparatorPaintManager2010 : BackstageViewSeparatorPaintManager
    {
        protected override Padding GetGlyphLayoutPadding()
        {
            return new Padding(0, 0, 0, 2);
        }
    }
}
