using System.Drawing;

namespace Canvas2D.Internal
{
    // Stand-ins for the colours and the background image that the shipped build decodes at run
    // time, which these sources do not hold. Color.Empty leaves each control its default colour.

    internal static class SingletonHolder442
    {
        internal static Color Get() => Color.Empty;
    }

    internal static class SingletonHolder216
    {
        internal static Color Get() => Color.Empty;
    }

    internal static class SingletonHolder049
    {
        internal static Color Get() => Color.Empty;
    }

    internal static class BackgroundImageGetter
    {
        internal static Image Get() => null;
    }
}
