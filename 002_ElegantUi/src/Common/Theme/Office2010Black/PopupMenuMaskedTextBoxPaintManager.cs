/*
 * Paints masked text boxes in popup menus exactly like popup-menu text boxes, adding no members.
 */
using System.Windows.Forms;

namespace Elegant.Ui.Common.Theme.Office2010Black
{
    public class PopupMenuMaskedTextBoxPaintManager : PopupMenuTextBoxPaintManager, IPopupMenuMaskedTextBoxPaintManager
    {
    }
}
