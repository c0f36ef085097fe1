/*
 * Paints panels hosted inside a BackstageView. Text uses the default Windows Forms fore color. A
 * panel gets a semi-transparent textured background only when its enclosing BackstageView reports
 * the SemiTransparent style for it. Borders take no space and draw nothing. The texture glyph is
 * created on first need and then reused by this instance.
 */
using System.Windows.Forms;
using System.Drawing;
using Elegant.Ui.CommonFiles;

namespace Elegant.Ui
{
    public class BackstageViewPanelPaintManager : ControlPaintManagerBase, IPanelPaintManager
    {
        #region IPanelPaintManager 成员

        /// <summary>
        /// Stays null until a semi-transparent panel is first painted, then is returned for every
        /// later such panel.
        /// </summary>
        private TextureGlyph _backstageViewPanelSemiTransparentBackground = null;

        public override Color GetTextColor(System.Windows.Forms.Control control)
        {
            return System.Windows.Forms.Control.DefaultForeColor;
        }

        public override Glyph GetBackgroundGlyph(System.Windows.Forms.Control control)
        {
            Glyph defaultResult = Glyph.Empty;
            Panel panel = control as Panel;
            if (panel == null) return defaultResult;

            // Walks up all ancestors, not only the direct parent, so a panel nested in other
            // containers still finds its BackstageView; parent ends as null when there is none.
            System.Windows.Forms.Control parent = ((System.Windows.Forms.Control)panel).Parent;
            while (parent != null)
            {
                if (parent is BackstageView) break;

                parent = parent.Parent;
            }

            if (parent != null)
            {
                BackstageView backstageView = (BackstageView)parent;
                BackstageViewPanelStyle panelStyle = backstageView.GetPanelStyle(panel);
                if (panelStyle == BackstageViewPanelStyle.SemiTransparent) 
                {
                    if (_backstageViewPanelSemiTransparentBackground == null) 
                    { 
                        _backstageViewPanelSemiTransparentBackground = new TextureGlyph(Ui.Properties.Resources.BVSemiTransparentPanelBackground, new Padding(1));
                    }
                    return _backstageViewPanelSemiTransparentBackground;
                }
            }

            // Non-panels, panels outside any BackstageView, and panels with any other style all
            // get Glyph.Empty.
            return defaultResult;
        }

        public override bool SupportsTransparentBackColor
        {
            get { return true; }
        }

        public Size GetBorderSize(Panel panel)
        {
            // An empty Size has zero width and height, so no room is reserved for a border,
            // matching PaintBorder, which draws nothing.
            return new Size();
        }

        public void PaintBorder(Panel panel, Graphics g, Rectangle rect)
        {
        }

        #endregion
    }
}
