/*
 * Declares the toolkit's control classes and the enums for their states and panel styles;
 * BackstageView stores a style for each panel, and the other classes add nothing beyond the base.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Elegant.Ui
{
    /// <summary>
    /// A toolkit control: a WinForms control whose paint managers read its state.
    /// </summary>
    public class Control : System.Windows.Forms.Control
    {
        /// <summary>
        /// Typed as System.Enum so a control can hold a value of any state enum, such as
        /// RadioButtonState; it is null until set.
        /// </summary>
        public System.Enum State { get; set; }
    }

    public class ToggleButtonBase : Control
    {
    }

    public class InputControlWithLabel : Control
    {
    }

    /// <summary>
    /// Holds panels, each with its own style.
    /// </summary>
    public class BackstageView : Control
    {
        private readonly Dictionary<Panel, BackstageViewPanelStyle> _panelStyles = new Dictionary<Panel, BackstageViewPanelStyle>();

        public BackstageViewPanelStyle GetPanelStyle(Panel panel)
        {
            BackstageViewPanelStyle style;
            // A panel never given a style reads as Normal, and a null panel throws
            // ArgumentNullException.
            return _panelStyles.TryGetValue(panel, out style) ? style : BackstageViewPanelStyle.Normal;
        }

        public void SetPanelStyle(Panel panel, BackstageViewPanelStyle style)
        {
            // The indexer adds or overwrites, so setting a style again replaces it rather than
            // throwing.
            _panelStyles[panel] = style;
        }
    }

    public enum BackstageViewPanelStyle
    {
        Normal,
        SemiTransparent
    }

    public enum RadioButtonState
    {
        Normal,
        Hovered,
        Pressed,
        Disabled,
        Checking,
        CheckedNormal,
        CheckedHovered,
        CheckedPressed,
        CheckedDisabled,
        Unchecking
    }

    public enum DateTimePickerState
    {
        Normal,
        Hovered,
        Pressed,
        Disabled,
        CheckedHovered,
        CheckedPressed,
        CheckedDisabled
    }
}
