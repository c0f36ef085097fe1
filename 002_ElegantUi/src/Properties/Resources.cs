// Stand-in: the toolkit's bitmaps are not in these sources (missing art). Each resource here is a
// blank, transparent placeholder of the same 16x16 size, made once and shared.
using System.Drawing;

namespace Elegant.Ui.Properties
{
    public static class Resources
    {
        public static Bitmap BVRadioButtonNormal { get; } = new Bitmap(16, 16);
        public static Bitmap BVRadioButtonHovered { get; } = new Bitmap(16, 16);
        public static Bitmap BVRadioButtonDisabled { get; } = new Bitmap(16, 16);
        public static Bitmap BVRadioButtonChecking { get; } = new Bitmap(16, 16);
        public static Bitmap BVRadioButtonCheckedNormal { get; } = new Bitmap(16, 16);
        public static Bitmap BVRadioButtonCheckedHovered { get; } = new Bitmap(16, 16);
        public static Bitmap BVRadioButtonCheckedDisabled { get; } = new Bitmap(16, 16);
        public static Bitmap BVRadioButtonUnchecking { get; } = new Bitmap(16, 16);
        public static Bitmap BVSemiTransparentPanelBackground { get; } = new Bitmap(16, 16);
    }
}
