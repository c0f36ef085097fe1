using System;
using System.Drawing;

namespace Canvas2D.Effect {
    /// <summary>
    /// Base of the image effects. Reading Image applies the effect to ParentImage and makes the
    /// result the new ParentImage. A size of zero leaves the image as it is.
    /// </summary>
    [Serializable()]
    public abstract class ImageEffect : ICloneable {
        #region Fields
        /// <summary>
        /// Where the static Apply of an effect last put the original image inside its result
        /// </summary>
        protected static Point _lastOrgImagePos;
        /// <summary>
        /// Where the original image lies inside the result of the last Apply
        /// </summary>
        protected Point _orgImagePos;
        /// <summary>
        /// Image the effect is applied to; cached, so it is not saved
        /// </summary>
        [NonSerialized]
        protected Image _parentImage;
        /// <summary>
        /// Size of the effect
        /// </summary>
        protected float _size;

        #endregion
        /// <summary>
        /// Initializes a new instance of the ImageEffect class.
        /// </summary>
        protected ImageEffect(Image image) {
            _parentImage = image;
        }

        #region Properties
        /// <summary>
        /// Offset of the original image inside the effect image
        /// </summary>
        public Point Cell {
            get {
                return _orgImagePos;
            }
        }
        /// <summary>
        /// The effect applied to ParentImage, which becomes the new ParentImage
        /// </summary>
        public Image Image {
            get {
                _orgImagePos = Point.Empty;
                if (_parentImage != null && _size > 0) {
                    _parentImage = Apply(_parentImage as Bitmap ?? new Bitmap(_parentImage));
                }
                return _parentImage;
            }
        }
        /// <summary>
        /// Image the effect is applied to
        /// </summary>
        public Image ParentImage {
            get {
                return _parentImage;
            }
            set {
                _parentImage = value;
            }
        }
        /// <summary>
        /// Scale of ParentImage against the image the properties are set for
        /// </summary>
        public float ParentScale {
            set {
                AdjustProperties(value);
            }
        }
        /// <summary>
        /// Size of the effect; 0 switches it off
        /// </summary>
        public float Size {
            get {
                return _size;
            }
            set {
                _size = value;
            }
        }

        #endregion
        /// <summary>
        /// Adjust properties
        /// </summary>
        public virtual void AdjustProperties(float scale) {
            _size *= scale;
        }
        /// <summary>
        /// Apply the effect to an image.
        /// </summary>
        protected abstract Image Apply(Bitmap bmp);
        /// <summary>
        /// Copies the effect; ParentImage is shared.
        /// </summary>
        public object Clone() {
            return MemberwiseClone();
        }
    }
}
