/*
 * Colors a date-time picker shown in a popup menu for the Office 2010 Black theme. Background,
 * text and border are chosen from the control's State read as a DateTimePickerState. Disabled gets
 * a grey background and grey text, and every other state gets white and black. Border glyphs are
 * cached per color, so repeated paints reuse one Glyph for each color.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Elegant.Ui.Common.Theme.Office2010Black
{
    public class PopupMenuDateTimePickerPaintManager : PopupMenuDateTimePickerPaintManagerBase
    {
        #region 公共方法

        public override System.Drawing.Color GetEditorAreaBackColor(InputControlWithLabel control)
        {
            DateTimePickerState state = (DateTimePickerState)control.State;

            if (state == DateTimePickerState.Disabled)
            {
                return System.Drawing.Color.FromArgb(235, 236, 237);
            }
            else
            {
                return System.Drawing.Color.White;
            }
        }

        public override System.Drawing.Color GetTextColor(System.Windows.Forms.Control control)
        {
            // The cast reaches the State member that the Windows Forms Control parameter does not
            // expose.
            DateTimePickerState state = (DateTimePickerState)((Control)control).State;

            if (state == DateTimePickerState.Disabled)
            {
                return System.Drawing.Color.FromArgb(160, 160, 160);
            }
            else
            {
                return System.Drawing.Color.Black;
            }
        }

        public override Glyph GetBorderGlyph(InputControlWithLabel control)
        {
            System.Drawing.Color glyphColor;
            DateTimePickerState toggleButtonState = (DateTimePickerState)control.State;
            // Only Hovered, CheckedHovered and CheckedPressed get the (255, 199, 105) highlight.
            // Any other state, including Pressed and Disabled, falls to the (132, 132, 132) grey.
            switch (toggleButtonState)
            {
                case DateTimePickerState.Hovered:
                case DateTimePickerState.CheckedHovered:
                case DateTimePickerState.CheckedPressed:
                    glyphColor = System.Drawing.Color.FromArgb(255, 199, 105);
                    break;
                case DateTimePickerState.CheckedDisabled:
                default:
                    glyphColor = System.Drawing.Color.FromArgb(132, 132, 132);
                    break;
            }

            Glyph result;
            // The cache belongs to this instance and holds at most two entries, one for each color
            // chosen above.
            if (!_glyphsByColor.TryGetValue(glyphColor, out result))
            {
                result = new Glyph(glyphColor, String.Empty);
                _glyphsByColor[glyphColor] = result;
            }

            return result;
        }

        #endregion

        #region 受保护的方法

        protected override Padding ImageBoxGlyphLayoutPadding
        {
            get
            {
                // Adds 2 of right padding around the image box glyph and none on the other sides.
                return new Padding(0, 0, 2, 0);
            }
        }

        #endregion

        #region 数据部分

        private readonly Dictionary<System.Drawing.Color, Glyph> _glyphsByColor = new Dictionary<System.Drawing.Color, Glyph>();

        #endregion

    }
}
