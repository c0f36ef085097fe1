using System;
using System.Drawing;

namespace Canvas2D.Effect {
    /// <summary>
    /// Base of the effects that work on chosen edges of an image.
    /// </summary>
    [Serializable()]
    public abstract class EdgeEffect : ImageEffect {
        /// <summary>
        /// Edges of an image
        /// </summary>
        [Flags]
        public enum Edge {
            None = 0,
            Top = 1,
            Right = 2,
            Bottom = 4,
            Left = 8
        }

        /// <summary>
        /// Edges the effect is applied to
        /// </summary>
        protected Edge _edges;

        /// <summary>
        /// Initializes a new instance of the EdgeEffect class.
        /// </summary>
        protected EdgeEffect(Image image)
            : base(image) {
        }

        /// <summary>
        /// Edges the effect is applied to
        /// </summary>
        public Edge ApplyEdge {
            get {
                return _edges;
            }
            set {
                _edges = value;
            }
        }
    }
}
