using System;
using System.Drawing;
using System.Windows.Forms;

namespace Elegant.Ui
{
    public abstract class ControlPaintManagerBase
    {
        public virtual Color GetTextColor(System.Windows.Forms.Control control)
        {
            return control.ForeColor;
        }

        public virtual Glyph GetBackgroundGlyph(System.Windows.Forms.Control control)
        {
            return Glyph.Empty;
        }

        public virtual bool SupportsTransparentBackColor
        {
            get { return false; }
        }

        /// <summary>
        /// Paints the control into rect: its back colour (made opaque unless this manager supports
        /// transparent back colours), its background glyph, then its text in the text colour.
        /// </summary>
        public void Paint(System.Windows.Forms.Control control, Graphics g, Rectangle rect)
        {
            Color backColor = SupportsTransparentBackColor ? control.BackColor : Color.FromArgb(255, control.BackColor);
            using (Brush brush = new SolidBrush(backColor))
                g.FillRectangle(brush, rect);
            GetBackgroundGlyph(control).Draw(g, rect);
            TextRenderer.DrawText(g, control.Text, control.Font, rect, GetTextColor(control), TextFormatFlags.VerticalCenter);
        }
    }

    public interface IPanelPaintManager
    {
        Size GetBorderSize(Panel panel);

        void PaintBorder(Panel panel, Graphics g, Rectangle rect);
    }

    public interface IRadioButtonPaintManager
    {
    }

    public class PopupMenuTextBoxPaintManager : ControlPaintManagerBase
    {
    }

    public interface IPopupMenuMaskedTextBoxPaintManager
    {
    }

    public class BackstageViewSeparatorPaintManager
    {
        private readonly Glyph _glyph = new Glyph(SystemColors.ControlDark, String.Empty);

        protected virtual Padding GetGlyphLayoutPadding()
        {
            return Padding.Empty;
        }

        /// <summary>
        /// Paints the separator glyph, a one-pixel line, along the bottom of bounds less the glyph
        /// layout padding.
        /// </summary>
        public void PaintGlyph(Graphics g, Rectangle bounds)
        {
            Padding padding = GetGlyphLayoutPadding();
            _glyph.Draw(g, new Rectangle(bounds.Left + padding.Left, bounds.Bottom - padding.Bottom - 1, bounds.Width - padding.Horizontal, 1));
        }
    }

    public abstract class PopupMenuDateTimePickerPaintManagerBase : ControlPaintManagerBase
    {
        public abstract Color GetEditorAreaBackColor(InputControlWithLabel control);

        public abstract Glyph GetBorderGlyph(InputControlWithLabel control);

        protected abstract Padding ImageBoxGlyphLayoutPadding { get; }

        /// <summary>
        /// Paints the editor box: the editor area framed by the border glyph, the image box (the
        /// square at the right end, less its layout padding) framed the same way, and the text left
        /// of the image box.
        /// </summary>
        public void PaintEditor(InputControlWithLabel control, Graphics g, Rectangle rect)
        {
            using (Brush brush = new SolidBrush(GetEditorAreaBackColor(control)))
                g.FillRectangle(brush, rect);
            Glyph border = GetBorderGlyph(control);
            border.Draw(g, rect);
            Padding padding = ImageBoxGlyphLayoutPadding;
            Rectangle imageBox = new Rectangle(rect.Right - rect.Height + padding.Left, rect.Top + padding.Top,
                rect.Height - padding.Horizontal, rect.Height - padding.Vertical);
            border.Draw(g, imageBox);
            TextRenderer.DrawText(g, control.Text, control.Font, Rectangle.FromLTRB(rect.Left, rect.Top, imageBox.Left, rect.Bottom),
                GetTextColor(control), TextFormatFlags.VerticalCenter);
        }
    }
}

namespace Elegant.Ui.CommonFiles
{
    public abstract class BackstageViewToggleButtonWithCheckMarkPaintManagerBase
    {
        protected abstract Bitmap GetCheckMark(ToggleButtonBase toggleButton);

        /// <summary>
        /// Paints the check mark for the button's state at the left of rect, centred vertically;
        /// a state without one paints nothing.
        /// </summary>
        public void PaintCheckMark(ToggleButtonBase toggleButton, Graphics g, Rectangle rect)
        {
            Bitmap checkMark = GetCheckMark(toggleButton);
            if (checkMark != null)
                g.DrawImage(checkMark, rect.Left, rect.Top + (rect.Height - checkMark.Height) / 2, checkMark.Width, checkMark.Height);
        }
    }
}
