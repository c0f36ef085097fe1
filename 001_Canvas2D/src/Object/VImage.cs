using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;

namespace Canvas2D.Object
{
  /// <summary>
  /// An image drawn scaled into its frame.
  /// </summary>
  [Serializable]
  public class VImage : VRectFrame
  {
    private string _imgUrl;
    // Loaded again from ImgUrl after opening a saved canvas.
    [NonSerialized] private Image _image;

    public VImage(Canvas canvas)
      : this(canvas, PointF.Empty)
    {
    }

    public VImage(Canvas canvas, PointF loc)
      : base(canvas, loc)
    {
      _imgUrl = "";
      _fillType = FillTypes.None;
      _borderVisible = false;
      RebuildPath();
    }

    /// <summary>
    /// The path of the image file.
    /// </summary>
    public string ImgUrl { get { return _imgUrl; } }

    /// <summary>
    /// Loads the image at path; a frame with no size yet takes the image's size.
    /// </summary>
    public void LoadImage(string path)
    {
      using (Image img = Image.FromFile(path))
        _image = new Bitmap(img);
      _imgUrl = path;
      _textureImageRatio = (float)_image.Width / _image.Height;
      RectangleF frame = this.RectFrame;
      if (frame.Width < 1 || frame.Height < 1)
        this.RectFrame = new RectangleF(frame.Location, _image.Size);
      Invalidate();
    }

    internal override void Draw(Graphics g)
    {
      if (_visible && _image != null) g.DrawImage(_image, this.RectFrame);
      base.Draw(g);
    }

    internal override void PaintDecorations(Graphics g)
    {
      base.PaintDecorations(g);
      DrawSelectionRectangle(g, Rectangle.Round(this.RectFrame));
    }

    public override object Clone()
    {
      VImage clone = (VImage)base.Clone();
      clone._image = _image;
      return clone;
    }

    protected override void Deserialized(StreamingContext context)
    {
      base.Deserialized(context);
      // A copy made by Clone takes the image from its original instead.
      if (context.State != StreamingContextStates.Clone && File.Exists(_imgUrl)) LoadImage(_imgUrl);
    }

    public override string ToString()
    {
      return base.ToString() + "|" + _imgUrl;
    }
  }
}
