using System;
using System.Drawing;
using Canvas2D.Action;
using Canvas2D.Object;

namespace Canvas2D
{
    /// <summary>
    /// Hands changes of a document's objects to the canvas's undo history.
    /// </summary>
    internal sealed class Document
    {
        private readonly Canvas _canvas;

        internal Document(Canvas canvas)
        {
            _canvas = canvas;
        }

        /// <summary>
        /// id is the Id of the object whose frame changed (VObject.DocumentRectChangeID()). A real
        /// change of one of the canvas's objects becomes one undo step holding its new state.
        /// </summary>
        internal void SetDocumentRectChange(object id, DocumentRectChange change)
        {
            VObject obj = Array.Find(_canvas.GetObjects(), o => id.Equals(o.Id));
            if (obj != null && change.OldRect != change.NewRect)
                _canvas.AddUndoRedo(obj);
        }
    }
}

namespace Canvas2D.Action
{
    /// <summary>
    /// A frame moving from OldRect to NewRect.
    /// </summary>
    internal sealed class DocumentRectChange
    {
        internal DocumentRectChange(RectangleF oldRect, RectangleF newRect)
        {
            OldRect = oldRect;
            NewRect = newRect;
        }

        internal RectangleF OldRect { get; }

        internal RectangleF NewRect { get; }
    }
}
