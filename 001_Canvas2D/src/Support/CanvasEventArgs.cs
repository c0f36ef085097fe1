using System;
using System.Windows.Forms;
using Canvas2D.Object;

namespace Canvas2D
{
    /// <summary>
    /// The objects an event is about and, for mouse-driven events, the mouse arguments.
    /// </summary>
    public class CanvasEventArgs : EventArgs
    {
        /// <summary>
        /// A null obj gives no objects.
        /// </summary>
        public CanvasEventArgs(VObject obj) : this(obj, null) { }

        public CanvasEventArgs(VObject obj, MouseEventArgs e) : this(obj == null ? new VObject[0] : new VObject[] { obj }, e) { }

        public CanvasEventArgs(VObject[] objs) : this(objs, null) { }

        public CanvasEventArgs(VObject[] objs, MouseEventArgs e)
        {
            Objects = objs;
            MouseEventArgs = e;
        }

        public VObject[] Objects { get; }

        /// <summary>
        /// Null when the event was not raised by the mouse.
        /// </summary>
        public MouseEventArgs MouseEventArgs { get; }
    }
}
