/*
 * Builds a Windows Forms drawing control: a UserControl that hosts a PictureBox drawing surface, a
 * hidden multiline TextBox and an auto-scroll timer, and holds the object lists, selection,
 * undo/redo and image state that the rest of the partial class works on. The constructor first
 * creates the child controls and wires their paint, mouse, key and resize events, then seeds the
 * state fields, some of which are read from the PictureBox size. Public events use explicit
 * add/remove accessors over private delegate fields, each raised by a matching On method. Dispose
 * releases owned resources and helper registrations only once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using System.Security;
using System.Security.Cryptography;
using System.Windows.Forms;

using Canvas2D.IO;
using Canvas2D.Internal;
using Canvas2D.Object;
using Microsoft.Win32;

using Canvas2D.Tool;

namespace Canvas2D
{
    public sealed partial class Canvas : UserControl, IDisposable
    {

        /* Constants */
        protected const string HAND_OPEN_CURSOR = "Cursor.HandOpen.cur";
        protected const string HAND_GRAB_CURSOR = "Cursor.HandGrab.cur";
        protected const int LEFT_SCROLL_PAD = 25;


        #region ## Properties, Fields, Constructor ##

        /// <summary>
        /// Container that owns scrollTimer, because the timer is constructed with it; disposing
        /// this container in Dispose also disposes the timer.
        /// </summary>
        private IContainer components;
        private Timer scrollTimer;
        /// <summary>
        /// Internal rather than private, so other types in the assembly can reach the drawing
        /// surface directly; its size, 626x457, seeds _orgCanvasSize and _picAspectRatio in the
        /// constructor.
        /// </summary>
        internal PictureBox ImageBox;
        private OpenFileDialog openFileDialog;
        /// <summary>
        /// Starts hidden. It sits at the same (15, 15) location as ImageBox and is added to
        /// Controls before it, which places it in front of the surface whenever it is shown.
        /// </summary>
        private TextBox editBox;

        protected Actions _action;
        protected Tools _activeTool;
        protected bool _autoSizeObjs;
        protected Image _backImage;
        protected Point _backImagePos;
        protected SizeF _backImageSizePct;
        /// <summary>
        /// _bmpCanvas and _gCanvas are not created in the constructor; both stay null until
        /// assigned and are released in Dispose only when non-null.
        /// </summary>
        protected Bitmap _bmpCanvas;
        protected bool _centerCanvas;
        protected List<VObject> _copiedObjs;
        protected Panel[] _cpPics;
        protected bool _disableLastUpdateObj;
        protected bool _disposed;
        protected DrawModes _drawMode;
        protected bool _enableAddOriginal;
        protected string _fileName;
        protected string _fileVersion;
        protected int _filterIndex;
        protected Graphics _gCanvas;
        protected int _hMoveSize;
        protected SizeF _imageDPI;
        protected ImageEffects _imageEffect;
        protected InterpolationMode _ipMode;
        protected bool _isSaving;
        protected bool _isSaveOrgImageOnly;
        protected int _ixUndoRedoBuffer;
        protected PointF _lastClickLoc;
        protected int _lastObjId;
        protected Tools _lastSelTool;
        /// <summary>
        /// Readonly, so the constructor is the only place it can be assigned; one lock object
        /// exists per Canvas instance.
        /// </summary>
        protected readonly object _locker;
        protected int _maxUndoRedo;
        protected VObject _newAreaObj;
        protected VObject _newObj;
        /// <summary>
        /// These three linked lists, together with _objBuffers and _undoRedoBuffers, start empty in
        /// the constructor; none of them is ever null after construction.
        /// </summary>
        protected LinkedList<VObject> _objAreas;
        protected Dictionary<int, ObjBuffer> _objBuffers;
        protected List<UndoRedoBuffer> _undoRedoBuffers;
        protected LinkedList<VObject> _objProcs;
        protected LinkedList<VObject> _objs;
        protected Point _oldLoc;
        protected Point _oldOrgLoc;
        protected Image _orgBackImage;
        protected Size _orgCanvasSize;
        protected Form _parentForm;
        protected bool _pendingResizeImage;
        protected float _picAspectRatio;
        protected Image _replacedBackImage;
        protected ImageEffects _replacedEffect;
        protected List<VObject> _replacedObjs;
        protected VRectFrame _selAreaObj;
        protected Rectangle _selectedArea;
        protected VObject _selObj;
        protected RectangleF _selRectF;
        protected int _selIxCP;
        protected Cursor _toolCursor;
        protected bool _updateBuffer;
        protected int _vMoveSize;
        protected float _zoom;

        /// <summary>
        /// Backing delegates for the public events below. Each stays null until a handler is added,
        /// and every On method checks for null before invoking.
        /// </summary>
        private CanvasEventHandler beforeSelectedObjChangedHandler;
        private CanvasEventHandler canvasMouseDownHandler;
        private CanvasEventHandler canvasMouseUpHandler;
        private MouseEventHandler canvasMouseMoveHandler;
        private EventHandler canvasResizeHandler;
        private EventHandler canvasMouseLeaveHandler;
        private CanvasEventHandler clipboardContentChangedHandler;
        private CanvasEventHandler newObjectAddedHandler;
        private CanvasEventHandler orderObjChangedHandler;
        private CanvasEventHandler savedHandler;
        private CanvasEventHandler selectedRegionChangedHandler;
        private CanvasEventHandler selectedObjChangedHandler;
        private CanvasEventHandler selectedObjMovingHandler;
        private CanvasEventHandler selectedObjMovedHandler;
        private CanvasEventHandler selectedObjResizingHandler;
        private CanvasEventHandler selectedObjResizedHandler;
        private CanvasEventHandler textEditEndedHandler;
        private CanvasEventHandler textEditStartedHandler;

        /// <summary>
        /// Static, so the key strings set through PublicKey and PrivateKey are shared by every
        /// Canvas instance; both are null until assigned.
        /// </summary>
        private static string publicKeyValue;
        private static string privateKeyValue;
        private string fileTitle;

        /// <summary>
        /// Static and shared across instances. CheckLicense reads this field, so LicenseCode must
        /// be set before that call for the value to take effect.
        /// </summary>
        private static string licenseCodeValue = "";

        /* Constructor */
        public Canvas()
        {
            // Must come before the field setup below, because _orgCanvasSize and _picAspectRatio
            // read ImageBox, which stays null until InitializeComponents creates it.
            InitializeComponents();

            #region ## Code Block: Khởi tạo / Initialization ##

            _action = Actions.None;
            _activeTool = Tools.Object;
            _autoSizeObjs = true;
            _backImage = null;
            _backImagePos = Point.Empty;
            _backImageSizePct = new SizeF(1, 1);
            _copiedObjs = new List<VObject>();
            _disableLastUpdateObj = false;
            _disposed = false;
            _drawMode = DrawModes.Normal;
            _enableAddOriginal = true;
            _fileName = "";
            _fileVersion = "";
            _filterIndex = 0;
            _hMoveSize = 1;
            _imageDPI = new SizeF();
            _imageEffect = new ImageEffects(this);
            _ipMode = InterpolationMode.NearestNeighbor;
            // Starts at -1 while _undoRedoBuffers is empty.
            _ixUndoRedoBuffer = -1;
            _isSaveOrgImageOnly = true;
            _isSaving = false;
            _lastSelTool = Tools.SelectMultiArea;
            _locker = new object();
            _maxUndoRedo = -1;
            _newAreaObj = null;
            _lastObjId = -1;
            _objAreas = new LinkedList<VObject>();
            _objBuffers = new Dictionary<int, ObjBuffer>();
            _undoRedoBuffers = new List<UndoRedoBuffer>();
            _objProcs = new LinkedList<VObject>();
            _objs = new LinkedList<VObject>();
            _oldLoc = Point.Empty;
            // Size is a struct, so this stores a copy of the initial 626x457 size, and later
            // resizing of ImageBox does not change it.
            _orgCanvasSize = ImageBox.Size;
            _pendingResizeImage = false;
            // The float casts avoid integer division: 626 / 457 as int would give 1, while the
            // float division gives about 1.37.
            _picAspectRatio = (float)ImageBox.Width / (float)ImageBox.Height;  // Int32 -> Single     // ImageBox.Width cố định = 626
            _replacedBackImage = null;
            _replacedEffect = null;
            _replacedObjs = new List<VObject>();
            _selectedArea = Rectangle.Empty;
            _selObj = null;
            _selIxCP = -1;
            _selRectF = RectangleF.Empty;
            _toolCursor = Cursors.Default;
            _updateBuffer = true;
            _vMoveSize = 1;
            _zoom = 1;

            // A VRectangle is the default template for new objects until something else replaces
            // it; it is disposed in Dispose if still set.
            _newObj = new VRectangle(this);

            // Selectable lets the control take focus, so the KeyDown and KeyUp handlers wired in
            // InitializeComponents can fire. UpdateStyles applies the new style, and
            // DoubleBuffered reduces flicker while repainting.
            SetStyle(ControlStyles.Selectable, true);
            UpdateStyles();
            DoubleBuffered = true;

            // The selection frame is painted by picCanvas_Paint, so its location is in canvas
            // coordinates like every other object. It starts hidden.
            _selAreaObj = new VRectangle(this, PointF.Empty);
            _selAreaObj.Visible = false;

            #endregion

        }

        private void InitializeComponents()
        {
            components = new Container();
            ImageBox = new PictureBox();
            // Passing components registers the timer with the container, which ties its lifetime
            // to the control's Dispose.
            scrollTimer = new Timer(components);
            openFileDialog = new OpenFileDialog();
            editBox = new TextBox();
            ((ISupportInitialize)ImageBox).BeginInit();
            // BeginInit on ImageBox and SuspendLayout defer initialization and layout until every
            // property below is set; they are paired with EndInit and ResumeLayout at the end of
            // this method.
            SuspendLayout();

            ImageBox.BackColor = SingletonHolder442.Get();
            ImageBox.BackgroundImage = BackgroundImageGetter.Get();
            ImageBox.Cursor = Cursors.Default;
            ImageBox.Location = new Point(15, 15);
            // Name strings here and below come from KeyNameLookup, looked up by number.
            ImageBox.Name = KeyNameLookup.Get(2163);
            ImageBox.Size = new Size(626, 457);
            ImageBox.TabIndex = 0;
            ImageBox.TabStop = false;
            // ImageBox events drive painting and mouse interaction. DoubleClick is routed to
            // Canvas_Click, MouseLeave to OnCanvasStateChanged, and Resize to OnCanvasEventRaised
            // instead of to handlers named after those events.
            ImageBox.Paint += new PaintEventHandler(picCanvas_Paint);
            ImageBox.DoubleClick += new EventHandler(Canvas_Click);
            ImageBox.MouseDown += new MouseEventHandler(picCanvas_MouseDown);
            ImageBox.MouseLeave += new EventHandler(OnCanvasStateChanged);
            ImageBox.MouseMove += new MouseEventHandler(picCanvas_MouseMove);
            ImageBox.MouseUp += new MouseEventHandler(picCanvas_MouseUp);
            ImageBox.Resize += new EventHandler(OnCanvasEventRaised);

            // Ticks every 10 ms once enabled; the timer is only configured here and is not
            // started, so scrolling waits until something enables it.
            scrollTimer.Interval = 10;
            scrollTimer.Tick += new EventHandler(tmrAutoScroll_Tick);

            openFileDialog.FileName = KeyNameLookup.Get(2182);
            openFileDialog.Filter = KeyNameLookup.Get(2444);

            // Borderless multiline box, 80x17 at first, placed over the top-left corner of the
            // surface. Each text change calls OnCanvasRefreshRequested, and PreviewKeyDown goes to
            // HandlePreviewKeyDown so keys can be seen before the TextBox processes them.
            editBox.BackColor = SingletonHolder216.Get();
            editBox.BorderStyle = BorderStyle.None;
            editBox.Font = new Font(KeyNameLookup.Get(2465), 8.5f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            editBox.Location = new Point(15, 15);
            editBox.Multiline = true;
            editBox.Name = KeyNameLookup.Get(2506);
            editBox.Size = new Size(80, 17);
            editBox.TabIndex = 1;
            editBox.Visible = false;
            editBox.TextChanged += new EventHandler(OnCanvasRefreshRequested);
            editBox.PreviewKeyDown += new PreviewKeyDownEventHandler(HandlePreviewKeyDown);

            // Font-based autoscaling against a 6x13 base. AutoScroll shows scrollbars when
            // ImageBox extends past the client area: the 657x489 control leaves 16 pixels to the
            // right of the 15 + 626 surface and 17 below the 15 + 457 one.
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoScroll = true;
            BackColor = SingletonHolder049.Get();
            // Order matters: the control added first takes index 0 in Controls and is drawn in
            // front, so editBox overlays ImageBox whenever it is shown.
            Controls.Add(editBox);
            Controls.Add(ImageBox);
            Name = KeyNameLookup.Get(2529);
            Size = new Size(657, 489);
            // Control-level events: Enter goes to Canvas_Activated, and key, scroll, resize and
            // parent changes each go to their own handlers.
            Load += new EventHandler(Canvas_Load);
            Scroll += new ScrollEventHandler(Canvas_Scroll);
            Enter += new EventHandler(Canvas_Activated);
            KeyDown += new KeyEventHandler(Canvas_KeyDown);
            KeyUp += new KeyEventHandler(Canvas_KeyUp);
            Resize += new EventHandler(Canvas_Resize);
            ParentChanged += new EventHandler(Canvas_ParentChanged);
            ((ISupportInitialize)ImageBox).EndInit();
            // ResumeLayout(false) re-enables layout without running it, and the explicit
            // PerformLayout that follows applies it once after all children are added.
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        /// <summary>
        /// Static, so setting it affects every Canvas; CheckLicense passes this value on.
        /// </summary>
        public static string LicenseCode { get { return licenseCodeValue; } set { licenseCodeValue = value; } }

        /// <summary>
        /// Hands the current license code to SingletonHolder150, then asks SingletonHolder125
        /// whether it is valid and calls SingletonHolder100.Reject only when it is not. Since this
        /// method is static, it runs independently of any Canvas instance.
        /// </summary>
        public static void CheckLicense()
        {
            SingletonHolder150.SetCode(licenseCodeValue);
            if (!SingletonHolder125.IsValid())
            {
                SingletonHolder100.Reject();
            }
        }

        #region ## Overrides ##

        /// <summary>
        /// Standard dispose pattern. The _disposed flag makes the release block run at most once,
        /// and managed resources are released only when disposing is true, i.e. when called from
        /// Dispose() and not from a finalizer.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {

            if (!_disposed)
            {
                if (disposing)
                {

                    #region ## Code Block: Giải phóng vùng nhớ dành cho các đối tượng ##

                    // Each field is null-checked first, since images, the canvas bitmap and its
                    // Graphics may never have been assigned.
                    if (components != null) components.Dispose();       // Xác định dành cho từng trường hợp
                    if (_selAreaObj != null) _selAreaObj.Dispose();
                    if (_backImage != null) _backImage.Dispose();
                    if (_bmpCanvas != null) _bmpCanvas.Dispose();
                    if (_gCanvas != null) _gCanvas.Dispose();

                    if (_newAreaObj != null) _newAreaObj.Dispose();
                    if (_newObj != null) _newObj.Dispose();
                    if (_orgBackImage != null) _orgBackImage.Dispose();

                    // Cursor object:
                    // Prevents disposing of static system cursors.
                    if (_toolCursor != Cursors.Default) General.Dispose<Cursor>(ref _toolCursor);

                    // Removes this instance from the DragAndDrop, DropTextBox, FormAlpha,
                    // SingletonHolder225 and Miscellaneous helpers so they stop referring to a
                    // disposed control.
                    DragAndDrop.Remove(this);
                    DropTextBox.Remove(this);
                    FormAlpha.Remove(this);
                    SingletonHolder225.Remove(this);
                    Miscellaneous.Remove(this, true);

                    #endregion
                }
                
                // Set even when disposing is false, so a later Dispose(true) skips the release
                // block.
                _disposed = true;
            }
            // Called on every invocation, so the base UserControl can release its own resources,
            // including the child controls in Controls.
            base.Dispose(disposing);

        }

        #endregion

        #region ## Events ##

        /// <summary>
        /// Every event in this region follows the same shape: add and remove combine into or remove
        /// from the private delegate field, and the matching On method invokes it only when it is
        /// non-null.
        /// </summary>
        [Description("Occurs before the user changes the selected object.")]
        [Category("Canvas")]
        public event CanvasEventHandler BeforeSelectedObjChanged
        {
            add { beforeSelectedObjChangedHandler += value; }
            remove { beforeSelectedObjChangedHandler -= value; }
        }

        protected void OnBeforeSelectedObjChanged(CanvasEventArgs e)
        {
            if (beforeSelectedObjChangedHandler != null)
            {
                beforeSelectedObjChangedHandler(this, e);
            }
        }

        [Description("Occurs when the mouse pointer is over the canvas and a mouse button is pressed.")]
        [Category("Canvas")]
        public event CanvasEventHandler CanvasMouseDown
        {
            add { canvasMouseDownHandler += value; }
            remove { canvasMouseDownHandler -= value; }
        }

        protected void OnCanvasMouseDown(CanvasEventArgs e)
        {
            if (canvasMouseDownHandler != null)
            {
                canvasMouseDownHandler(this, e);
            }
        }

        [Category("Canvas")]
        [Description("Occurs when the mouse pointer is over the canvas and a mouse button is release.")]
        public event CanvasEventHandler CanvasMouseUp
        {
            add { canvasMouseUpHandler += value; }
            remove { canvasMouseUpHandler -= value; }
        }

        protected void OnCanvasMouseUp(CanvasEventArgs e)
        {
            if (canvasMouseUpHandler != null)
            {
                canvasMouseUpHandler(this, e);
            }
        }

        [Description("Occurs when the mouse pointer is moved over the canvas.")]
        [Category("Canvas")]
        public event MouseEventHandler CanvasMouseMove
        {
            add { canvasMouseMoveHandler += value; }
            remove { canvasMouseMoveHandler -= value; }
        }

        protected void OnCanvasMouseMove(MouseEventArgs e)
        {
            if (canvasMouseMoveHandler != null)
            {
                canvasMouseMoveHandler(this, e);
            }
        }

        [Category("Canvas")]
        [Description("Occurs when the canvas is resized.")]
        public event EventHandler CanvasResize
        {
            add { canvasResizeHandler += value; }
            remove { canvasResizeHandler -= value; }
        }

        protected void OnCanvasResize(EventArgs e)
        {
            if (canvasResizeHandler != null)
            {
                canvasResizeHandler(this, e);
            }
        }

        [Category("Canvas")]
        [Description("Occurs when the mouse pointer leaves the canvas.")]
        public event EventHandler CanvasMouseLeave
        {
            add { canvasMouseLeaveHandler += value; }
            remove { canvasMouseLeaveHandler -= value; }
        }

        protected void OnCanvasMouseLeave(EventArgs e)
        {
            if (canvasMouseLeaveHandler != null)
            {
                canvasMouseLeaveHandler(this, e);
            }
        }

        [Description("Occurs when the content of the clipboard (for paste feature) changed.")]
        [Category("Canvas")]
        public event CanvasEventHandler ClipboardContentChanged
        {
            add { clipboardContentChangedHandler += value; }
            remove { clipboardContentChangedHandler -= value; }
        }

        protected void OnClipboardContentChanged(CanvasEventArgs e)
        {
            if (clipboardContentChangedHandler != null)
            {
                clipboardContentChangedHandler(this, e);
            }
        }

        [Category("Canvas")]
        [Description("Occurs when a new object was just added to the canvas.")]
        public event CanvasEventHandler NewObjectAdded
        {
            add { newObjectAddedHandler += value; }
            remove { newObjectAddedHandler -= value; }
        }

        protected void OnNewObjectAdded(CanvasEventArgs e)
        {
            if (newObjectAddedHandler != null)
            {
                // NewObjectAdded is the only event with an extra filter: subscribers are called
                // only when SingletonHolder350.GetObjects(e) returns a non-empty array, so an args
                // object carrying zero objects raises nothing.
                if (SingletonHolder350.GetObjects(e).Length > 0)
                {
                    newObjectAddedHandler(this, e);
                }
            }
        }

        [Category("Canvas")]
        [Description("Occurs when the user change the order of an object.")]
        public event CanvasEventHandler OrderObjChanged
        {
            add { orderObjChangedHandler += value; }
            remove { orderObjChangedHandler -= value; }
        }

        protected void OnOrderObjChanged(CanvasEventArgs e)
        {
            if (orderObjChangedHandler != null)
            {
                orderObjChangedHandler(this, e);
            }
        }

        [Description("Occurs when the save process has just finished.")]
        [Category("Canvas")]
        public event CanvasEventHandler Saved
        {
            add { savedHandler += value; }
            remove { savedHandler -= value; }
        }

        protected void OnSaved(CanvasEventArgs e)
        {
            if (savedHandler != null)
            {
                savedHandler(this, e);
            }
        }

        [Description("Occurs when the user changes the selected region.")]
        [Category("Canvas")]
        public event CanvasEventHandler SelectedRegionChanged
        {
            add { selectedRegionChangedHandler += value; }
            remove { selectedRegionChangedHandler -= value; }
        }

        protected void OnSelectedRegionChanged(CanvasEventArgs e)
        {
            if (selectedRegionChangedHandler != null)
            {
                selectedRegionChangedHandler(this, e);
            }
        }

        [Category("Canvas")]
        [Description("Occurs when the user changes the selected object.")]
        public event CanvasEventHandler SelectedObjChanged
        {
            add { selectedObjChangedHandler += value; }
            remove { selectedObjChangedHandler -= value; }
        }

        protected void OnSelectedObjChanged(CanvasEventArgs e)
        {
            if (selectedObjChangedHandler != null)
            {
                selectedObjChangedHandler(this, e);
            }
        }

        [Description("Occurs when the selected object is moving by the user.")]
        [Category("Canvas")]
        public event CanvasEventHandler SelectedObjMoving
        {
            add { selectedObjMovingHandler += value; }
            remove { selectedObjMovingHandler -= value; }
        }

        protected void OnSelectedObjMoving(CanvasEventArgs e)
        {
            if (selectedObjMovingHandler != null)
            {
                selectedObjMovingHandler(this, e);
            }
        }

        [Category("Canvas")]
        [Description("Occurs after the selected object has just been moved by the user.")]
        public event CanvasEventHandler SelectedObjMoved
        {
            add { selectedObjMovedHandler += value; }
            remove { selectedObjMovedHandler -= value; }
        }

        protected void OnSelectedObjMoved(CanvasEventArgs e)
        {
            if (selectedObjMovedHandler != null)
            {
                selectedObjMovedHandler(this, e);
            }
        }

        [Description("Occurs when the selected object is resizing by the user.")]
        [Category("Canvas")]
        public event CanvasEventHandler SelectedObjResizing
        {
            add { selectedObjResizingHandler += value; }
            remove { selectedObjResizingHandler -= value; }
        }

        /// <summary>
        /// Internal rather than protected like most other raisers, so types elsewhere in the
        /// assembly can raise the resizing and resized events.
        /// </summary>
        internal void OnSelectedObjResizing(CanvasEventArgs e)
        {
            if (selectedObjResizingHandler != null)
            {
                selectedObjResizingHandler(this, e);
            }
        }

        [Category("Canvas")]
        [Description("Occurs after the selected object has just been resized by the user.")]
        public event CanvasEventHandler SelectedObjResized
        {
            add { selectedObjResizedHandler += value; }
            remove { selectedObjResizedHandler -= value; }
        }

        internal void OnSelectedObjResized(CanvasEventArgs e)
        {
            if (selectedObjResizedHandler != null)
            {
                selectedObjResizedHandler(this, e);
            }
        }

        [Category("Canvas")]
        [Description("Occurs when the user has finished editing the object's text.")]
        public event CanvasEventHandler TextEditEnded
        {
            add { textEditEndedHandler += value; }
            remove { textEditEndedHandler -= value; }
        }

        protected void OnTextEditEnded(CanvasEventArgs e)
        {
            if (textEditEndedHandler != null)
            {
                textEditEndedHandler(this, e);
            }
        }

        [Description("Occurs when the user has just started editing the object's text.")]
        [Category("Canvas")]
        public event CanvasEventHandler TextEditStarted
        {
            add { textEditStartedHandler += value; }
            remove { textEditStartedHandler -= value; }
        }

        protected void OnTextEditStarted(CanvasEventArgs e)
        {
            if (textEditStartedHandler != null)
            {
                textEditStartedHandler(this, e);
            }
        }

        #endregion

        /// <summary>
        /// Static: the public and private key strings are shared by all Canvas instances, and
        /// setting them on one affects every other.
        /// </summary>
        public static string PublicKey { get { return publicKeyValue; } set { publicKeyValue = value; } }

        public static string PrivateKey { get { return privateKeyValue; } set { privateKeyValue = value; } }

        /// <summary>
        /// Read-only view of _action, which starts as Actions.None; only code inside the class can
        /// change it.
        /// </summary>
        public Actions Action { get { return _action; } }
    }
}
