/*
 * Paints sample visuals through three paint managers, in three columns: one BackstageView panel
 * per BackstageViewPanelStyle value, one radio-button check mark per RadioButtonState value, and
 * one date-time picker editor per DateTimePickerState value. The constructor adds one Panel per
 * style to the BackstageView and records that style with SetPanelStyle. OnPaint reads the panels
 * back from the view's Controls, so they are painted in the order they were added. Each column
 * restarts y at 10 and steps it by a fixed pitch.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elegant.Ui;
using Elegant.Ui.Common.Theme.Office2010Black;

// Paints, through the paint managers, a BackstageView panel of each style, a radio button in each
// state and a date-time picker box in each state.
class ExampleForm : Form
{
    private readonly BackstageView _view = new BackstageView();
    private readonly BackstageViewPanelPaintManager _panels = new BackstageViewPanelPaintManager();
    private readonly BackstageViewRadioButtonPaintManager _radios = new BackstageViewRadioButtonPaintManager();
    private readonly PopupMenuDateTimePickerPaintManager _pickers = new PopupMenuDateTimePickerPaintManager();

    ExampleForm()
    {
        Text = "ElegantUi paint managers";
        ClientSize = new Size(560, 320);
        BackColor = Color.White;
        // Enum.GetValues gives each style once, so there is exactly one panel per style, labelled
        // with that style's name.
        foreach (BackstageViewPanelStyle style in Enum.GetValues(typeof(BackstageViewPanelStyle)))
        {
            Panel panel = new Panel { Text = style.ToString(), BackColor = Color.Lavender };
            _view.Controls.Add(panel);
            _view.SetPanelStyle(panel, style);
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        int y = 10;
        // Rows are 50 apart for 40-high rectangles, which leaves a 10-pixel gap between panels.
        foreach (Panel panel in _view.Controls)
        {
            _panels.Paint(panel, g, new Rectangle(10, y, 160, 40));
            y += 50;
        }
        y = 10;
        foreach (RadioButtonState state in Enum.GetValues(typeof(RadioButtonState)))
        {
            // A new ToggleButtonBase is built on every paint only to carry the state. Its 16x20
            // box spans x 190 to 206, so the label at x 210 sits 4 pixels to its right.
            _radios.PaintCheckMark(new ToggleButtonBase { State = state }, g, new Rectangle(190, y, 16, 20));
            g.DrawString(state.ToString(), Font, Brushes.Black, 210, y + 3);
            y += 28;
        }
        y = 10;
        foreach (DateTimePickerState state in Enum.GetValues(typeof(DateTimePickerState)))
        {
            // Each picker shows its own state's name as its text, so every box is labelled by the
            // state it was painted in.
            InputControlWithLabel picker = new InputControlWithLabel { State = state, Text = state.ToString() };
            _pickers.PaintEditor(picker, g, new Rectangle(340, y, 200, 22));
            y += 32;
        }
    }

    [STAThread]
    static void Main()
    {
        Application.Run(new ExampleForm());
    }
}
