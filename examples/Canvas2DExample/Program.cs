using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Canvas2D;
using Canvas2D.Object;

// Hosts the Canvas: opens the image named on the command line, picks the tool and the shape to draw,
// undoes and redoes, saves and opens a canvas file and exports a PNG.
class ExampleForm : Form
{
    private readonly Canvas _canvas = new Canvas { Dock = DockStyle.Fill };
    private readonly ComboBox _tool = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
    private readonly ComboBox _shape = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

    ExampleForm(string imagePath)
    {
        Text = "Canvas2D";
        ClientSize = new System.Drawing.Size(760, 560);
        FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 30 };
        _tool.Items.AddRange(new object[] { Canvas.Tools.Object, Canvas.Tools.Pan, Canvas.Tools.SelectArea, Canvas.Tools.SelectMultiArea });
        _shape.Items.AddRange(new object[] { "Rectangle", "Ellipse callout", "Polygon" });
        _tool.SelectedIndexChanged += (s, e) => { _canvas.Tool = (Canvas.Tools)_tool.SelectedItem; ApplyShape(); };
        _shape.SelectedIndexChanged += (s, e) => ApplyShape();
        bar.Controls.Add(_tool);
        bar.Controls.Add(_shape);
        AddButton(bar, "Undo", () => _canvas.Undo());
        AddButton(bar, "Redo", () => _canvas.Redo());
        AddButton(bar, "Save", () => AskPath(new SaveFileDialog { Filter = "Canvas|*.cnv" }, _canvas.Save));
        AddButton(bar, "Open", () => AskPath(new OpenFileDialog { Filter = "Canvas|*.cnv" }, _canvas.Open));
        AddButton(bar, "Export PNG", () => AskPath(new SaveFileDialog { Filter = "PNG|*.png" }, p => _canvas.SaveToImage(p, ImageFormat.Png)));
        // The host ends an in-place text edit when the selection moves on.
        _canvas.BeforeSelectedObjChanged += (s, e) => _canvas.FinishEditText();
        // The host records a step for each drawing, move, resize and text edit, for Undo and Redo;
        // none while the edit box holds a callout's text.
        bool editing = false;
        CanvasEventHandler record = (s, e) => { if (!editing) _canvas.AddUndoRedo(e.Objects); };
        _canvas.TextEditStarted += (s, e) => editing = true;
        _canvas.TextEditEnded += (s, e) => { editing = false; record(s, e); };
        _canvas.NewObjectAdded += record;
        _canvas.SelectedObjMoved += record;
        _canvas.SelectedObjResized += record;
        Controls.Add(_canvas);
        Controls.Add(bar);
        if (imagePath != null) _canvas.OpenImage(imagePath);
        _tool.SelectedIndex = 0;
        _shape.SelectedIndex = 0;
    }

    private void ApplyShape()
    {
        // The Object tool draws the chosen shape; SelectMultiArea draws rectangular area frames.
        if (_canvas.Tool == Canvas.Tools.SelectMultiArea)
            _canvas.DrawObj = new VRectangle(_canvas);
        else if (_shape.SelectedIndex == 1)
            _canvas.DrawObj = new VEllipse(_canvas);
        else if (_shape.SelectedIndex == 2)
            _canvas.DrawObj = new VPolygon(_canvas);
        else
            _canvas.DrawObj = new VRectangle(_canvas);
    }

    private static void AddButton(Control bar, string text, Action click)
    {
        Button button = new Button { Text = text, AutoSize = true };
        button.Click += (s, e) => click();
        bar.Controls.Add(button);
    }

    private static void AskPath(FileDialog dialog, Action<string> use)
    {
        using (dialog)
            if (dialog.ShowDialog() == DialogResult.OK) use(dialog.FileName);
    }

    [STAThread]
    static void Main(string[] args)
    {
        Application.EnableVisualStyles();
        Application.Run(new ExampleForm(args.Length > 0 ? args[0] : null));
    }
}
