/*
 * Keeps an ordered list of image effects tied to the canvas image and renders them in sequence,
 * either for display or for a 72x56 preview. Apply copies the canvas image and points every effect
 * at it. It then chains the effects through RenderEffects, hands the result to the canvas to draw,
 * and puts the copy back, so the rendered image does not stay as the canvas image. RenderEffects
 * passes a working image from effect to effect and stops edge effects from reworking edges an
 * earlier one already did. Save and Restore keep a cloned snapshot of the list, and Get moves any
 * edge effect it returns to the front.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Windows.Forms;
using Canvas2D.Effect;

#pragma warning disable IDE1006
#pragma warning disable IDE0180

namespace Canvas2D
{
    /// <summary>
    /// Only the switch, effect image, back color and effect list are serialized. The NonSerialized
    /// fields come back null or false, so Canvas has to be set again before Apply or
    /// UpdateTargetImage is used.
    /// </summary>
    [Serializable()]
    public sealed class ImageEffects : ICloneable, IDisposable
    {
        /// <summary>
        /// 適用済みイメージの一部表示枠に適用するエフェクトイメージの大きさ（高さ）
        /// </summary>
        public const int IMG_EFFECT_HEIGHT = 56;

        /// <summary>
        /// 適用済みイメージの一部表示枠に適用するエフェクトイメージの大きさ（幅）
        /// </summary>
        public const int IMG_EFFECT_WIDTH = 72;

        /// <summary>
        /// 描画時に適用のスイッチ
        /// </summary>
        protected bool _applyEnabled;

        /// <summary>
        /// （レンダリング結果）エフェクトイメージ
        /// </summary>
        protected Image _effectImage;

        /// <summary>
        /// （レンダリング結果）イメージの背景色
        /// </summary>
        protected Color _effectImageBackColor;

        /// <summary>
        /// 画像効果のリストを参照する
        /// </summary>
        protected List<ImageEffect> _imageEffects;





        /// <summary>
        /// キャンバス
        /// </summary>
        [NonSerialized]
        protected Canvas _canvas;

        /// <summary>
        /// 破棄済みか
        /// </summary>
        [NonSerialized]
        protected bool _disposed;

        /// <summary>
        /// 画像効果のエッジに適用するか
        /// </summary>
        [NonSerialized]
        protected bool _filterEdgeEnabled;

        /// <summary>
        /// 画像効果のリストのスナップショット
        /// </summary>
        [NonSerialized]
        protected List<ImageEffect> _saveImageEffects;



        /// <summary>
        /// イメージだけを変換するか
        /// </summary>
        [NonSerialized]
        protected bool _transformImageOnly;



        /// <summary>
        /// Reads canvas.Image at once, so canvas must not be null here. The five effects are
        /// created in this order, which is the order RenderEffects runs them until Get moves an
        /// edge effect to the front.
        /// </summary>
        public ImageEffects(Canvas canvas)
        {
            // 描画時に適用のスイッチは初期値がオン
            _applyEnabled = true;

            _canvas = canvas;
            _disposed = false;
            _effectImage = null;
            _effectImageBackColor = Color.White;
            _filterEdgeEnabled = true;

            // 画像効果のリストを参照する
            _imageEffects = new List<ImageEffect>();
            _imageEffects.Add(new SharktoothEffect(_canvas.Image));
            _imageEffects.Add(new TornEffect(_canvas.Image));
            _imageEffects.Add(new FadeEffect(_canvas.Image));
            _imageEffects.Add(new BorderEffect(_canvas.Image));
            _imageEffects.Add(new ShadowEffect(_canvas.Image));



            // 画像効果のリストのスナップショット
            _saveImageEffects = null;
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// A repeated call finds _disposed set and returns; with disposing false the object is only
        /// marked disposed and the effect image is left alone.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    DisposeManaged();
                }
                _disposed = true;
            }
        }


        protected void DisposeManaged()
        {
            Utilities.DisposeImage(_effectImage);
        }


        /// <summary>
        /// 画像効果の基準をキャンバスのイメージに戻す
        /// </summary>
        public void Clear()
        {
            // Also resets every effect's ParentScale to 1, which UpdateEffectImage leaves changed.
            UpdateTargetImage();
        }



        /// <summary>
        /// 描画時に適用のスイッチ
        /// </summary>
        public bool ApplyEnabled
        {
            get => _applyEnabled;
            set { _applyEnabled = value; }
        }


        /// <summary>
        /// （レンダリング結果）エフェクトイメージ
        /// </summary>
        public Image EffectImage
        {
            get => _effectImage;
            internal set { _effectImage = value; }
        }


        /// <summary>
        /// （レンダリング結果）イメージの背景色
        /// </summary>
        public Color EffectImageBackColor
        {
            get => _effectImageBackColor;
            set { _effectImageBackColor = value; }
        }


        /// <summary>
        /// キャンバスを設定／取得する
        /// </summary>
        public Canvas Canvas
        {
            get => _canvas;
            set
            {
                if (value is null)
                {
                    throw new ArgumentNullException("Canvas");
                }
                _canvas = value;
            }
        }


        /// <summary>
        /// Set by Canvas.Open when only the original image was saved; not saved itself
        /// </summary>
        public bool TransformImageOnly
        {
            get => _transformImageOnly;
            set { _transformImageOnly = value; }
        }



        /// <summary>
        /// 描画する
        /// </summary>
        public void Apply()
        {
            Apply(false); // disableRefresh
        }

        /// <summary>
        /// Does nothing while the switch is off or the canvas has no image. The canvas image is
        /// replaced by the rendered one just long enough for ApplyBackImage to draw the effects,
        /// and the clone taken first is then put back.
        /// </summary>
        public void Apply(bool disableRefresh)
        {
            if (_applyEnabled)
            {
                if (_canvas.Image != null)
                {
                    // イメージのスナップショットを保存する
                    Image orgImage = (Image)_canvas.Image.Clone();

                    // 描画に備えてイメージに画像効果を適用する
                    // The effects start from the canvas image, not from their last result
                    UpdateTargetImage();
                    // RenderEffects may dispose the image passed in once an effect yields a new
                    // parent image, so the canvas's original has to come from the clone rather
                    // than from this reference.
                    _canvas.Image = RenderEffects(_canvas.Image);

                    // いろいろと設定を退避しておく
                    bool savebool = _canvas.GetAutoCrop();

                    // 表示用イメージのメモリを削除する
                    Utilities.DisposeImage(_canvas.DisplayImage);

                    // 描画する
                    _canvas.ApplyBackImage(disableRefresh, _canvas.Image, savebool);

                    // 元のイメージを復元する
                    _canvas.Image = orgImage;
                }
            }
        }


        /// <summary>
        /// 画像効果
        /// </summary>
        public ImageEffect Get<TImageEffect>()
        {
            // Returns the first effect of type TImageEffect, or null when none matches. A matching
            // EdgeEffect is moved to index 0, so the most recently requested edge effect renders
            // first.
            ImageEffect ret = null;

            // 指定型のオブジェクトを取得する （エッジ指定のある画像効果は1型に付き1インスタンスのみ存在するという前提）
            foreach (ImageEffect effect in _imageEffects)
            {
                if (effect is TImageEffect)
                {
                    ret = effect;
                    break;
                }
            }

            // エッジ指定のある画像効果は、リスト内の一番先頭にする
            if (ret is EdgeEffect)
            {
                bool b = _imageEffects.Remove(ret);
                _imageEffects.Insert(0, ret);
            }

            return ret;
        }


        /// <summary>
        /// 登録済み画像効果の座標原点時のイメージ位置を（広さはさておき）座標原点で取得する
        /// </summary>
        public Point GetOrgImagePos()
        {
            // Sums each effect's Cell as an offset from the origin: cells (2,3) and (-1,4) give
            // (1,7); an empty list gives (0,0).
            Point pos = Point.Empty;

            foreach (ImageEffect effect in _imageEffects)
            {
                pos = Point.Add(pos, new Size(effect.Cell));
            }

            return pos;
        }


        /// <summary>
        /// 再描画する
        /// </summary>
        public void Redraw()
        {
            _canvas.Refresh();
        }



        /// <summary>
        /// リスト化した画像効果を再生する
        /// </summary>
        public void Restore()
        {
            // Does nothing until Save has run. The snapshot is cloned again rather than adopted,
            // so it stays intact for later restores; Apply then redraws.
            if (_saveImageEffects != null)
            {
                // たんにインスタンスを参照するのでなく、オブジェクトそのものを複製する

                _imageEffects = Clone(_saveImageEffects);
                Utilities.Invalidate(this);
                Apply();
            }
        }


        /// <summary>
        /// 画像効果オブジェクトのリストを複製する
        /// </summary>
        public void Save()
        {
            // Each effect is copied through its own Clone, so the snapshot holds separate objects
            // from the live list.
            _saveImageEffects = Clone(_imageEffects);
        }


        /// <summary>
        /// 画像効果の基準
        /// </summary>
        public void UpdateTargetImage()
        {
            UpdateTargetImage(_canvas.Image, 1);
        }

        /// <summary>
        /// 画像効果の基準
        /// </summary>
        public void UpdateTargetImage(Image image)
        {
            UpdateTargetImage(image, 1);
        }

        /// <summary>
        /// 画像効果の基準
        /// </summary>
        public void UpdateTargetImage(Image image, float scale)
        {
            // Only assigns target and scale; nothing is rendered here, and the same image
            // reference is shared by every effect.
            foreach (ImageEffect effect in _imageEffects)
            {
                effect.ParentImage = image;
                effect.ParentScale = scale;
            }
        }


        /// <summary>
        /// 複製する
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone leaves the canvas and the saved snapshot list shared with the
            // source; only the effect list and the effect image are copied below.
            ImageEffects ret = (ImageEffects)MemberwiseClone();
            ret._imageEffects = Clone(_imageEffects);

            if (_effectImage != null)
            {
                ret._effectImage = (Image)_effectImage.Clone();
            }

            return ret;
        }




        /// <summary>
        /// 画像効果を適用する
        /// </summary>
        /// <param name="e">イメージ オブジェクト</param>
        /// <returns>イメージ オブジェクト</returns>
        internal Image RenderEffects(Image e)
        {
            // 適用済みのエッジ
            EdgeEffect.Edge appliedEdge = EdgeEffect.Edge.None;     // 未適用

            // Effects run in list order. An edge effect runs with the edges already covered by
            // earlier edge effects masked out. Afterwards its own request is restored and added to
            // the covered set: requests {A,B} then {B,C} make the second run with {C} only and
            // leave {A,B,C} covered.
            foreach (ImageEffect effect in _imageEffects)
            {
                // エッジ指定のある画像効果
                EdgeEffect edgeEffect = null;
                EdgeEffect.Edge orgEdge = EdgeEffect.Edge.None;

                // 値の更新の前に、直前のフィルターで作成した領域を改めて除外する処理を挟む
                if (effect is EdgeEffect)
                {
                    // 値を変更する （作成が終わった領域を再度エッジフィルターを走査することを阻止する）
                    edgeEffect = (EdgeEffect)effect;
                    orgEdge = edgeEffect.ApplyEdge;
                    edgeEffect.ApplyEdge = edgeEffect.ApplyEdge & ~appliedEdge;
                }

                // 画像効果処理されたイメージを取得する
                Image image = effect.Image;
                // If, after Image is read, the effect's ParentImage is no longer the working
                // image, the old working image is disposed. Every effect is then pointed at the
                // new one at scale 1, so the next effect builds on this result.
                if (effect.ParentImage != e)
                {
                    Utilities.DisposeImage(e);
                    e = effect.ParentImage;
                    UpdateTargetImage(e);
                }

                if (effect is EdgeEffect)
                {
                    // 値を復帰する
                    edgeEffect.ApplyEdge = orgEdge;

                    // 作成した領域を保存する
                    appliedEdge |= edgeEffect.ApplyEdge;
                }
            }

            return e;
        }


        /// <summary>
        /// 画像効果オブジェクトのリストを複製する
        /// </summary>
        protected List<ImageEffect> Clone(List<ImageEffect> imageEffects)
        {
            List<ImageEffect> ret = new List<ImageEffect>();

            foreach (ImageEffect effect in imageEffects)
            {
                ret.Add((ImageEffect)effect.Clone());
            }

            return ret;
        }


        /// <summary>
        /// エフェクトイメージを更新する
        /// </summary>
        public void UpdateEffectImage(Image baseImage)
        {
            // Does nothing for a null base image. The base is first scaled into a new 72x56
            // bitmap, so the rendering steps, which can dispose the image they are given, work on
            // that copy instead of baseImage.
            if (baseImage != null)
            {
                // 画像効果を適用するイメージを取得する - その際、適用する際に内部でインスタンスを-参照-するため、システム内部の副作用に備えてベースイメージと「別の」インスタンスにしておく
                Image image = new Bitmap(IMG_EFFECT_WIDTH, IMG_EFFECT_HEIGHT);
                using (Graphics graphics = Graphics.FromImage(image))
                {
                    graphics.DrawImage(baseImage, new Rectangle(new Point(0, 0), image.Size));
                }

                // 適用する際に内部でインスタンスを-参照-するため、ここでは倍率だけ変更しておく処理
                float parentScale = ((float)(image.Height + image.Width) / (float)(_canvas.Image.Height + _canvas.Image.Width));
                // The scale is the ratio of summed sides: for an 800x600 canvas it is
                // (72+56)/(800+600) = 128/1400, about 0.091.
                UpdateTargetImage(image, parentScale); // これはパフォーマンス的に手を抜いているが（ムスッ）


                // エッジ等を含んだイメージを取得する
                image = RenderEffects(image);


                // 適用後もとの倍率を戻しておく
                UpdateTargetImage(_canvas.Image, 1f / parentScale);


                // 取得した結果を、画像効果を適用する前にあったイメージインスタンスで保存する （持ち上げたイメージを参照するだけではなく、持ち上げたイメージをレンダリングした結果を保存しておく処理です）
                Utilities.DisposeImage(_effectImage);
                // The rendered image is drawn over the back color onto a fresh bitmap of its own
                // size, so transparent areas take that color; the intermediate image is then
                // disposed.
                _effectImage = new Bitmap(image.Width, image.Height);
                using (Graphics graphics = Graphics.FromImage(_effectImage))
                {
                    graphics.Clear(_effectImageBackColor);
                    graphics.DrawImage(image, new Point(0, 0));
                }
                image.Dispose();
            }
        }
    }
}
