using System.Windows.Forms;

// Stand-ins for the registries that Canvas.Dispose removes the canvas from. Nothing in these
// sources registers a canvas with them, so there is nothing to release.

namespace Canvas2D.IO
{
    internal static class DragAndDrop
    {
        internal static void Remove(Control control) { }
    }

    internal static class DropTextBox
    {
        internal static void Remove(Control control) { }
    }
}

namespace Canvas2D.Tool
{
    internal static class FormAlpha
    {
        internal static void Remove(Control control) { }
    }

    internal static class Miscellaneous
    {
        internal static void Remove(Control control, bool disposing) { }
    }
}

namespace Canvas2D.Internal
{
    internal static class SingletonHolder225
    {
        internal static void Remove(Control control) { }
    }
}
