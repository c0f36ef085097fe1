/*
 * Chooses the check-mark bitmap a Backstage view radio button draws for its current state, while
 * the base class does the rest of the toggle painting. Hovered and Pressed share one image, as do
 * CheckedHovered and CheckedPressed. The Checking and Unchecking states each have their own image.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Elegant.Ui
{
    public class BackstageViewRadioButtonPaintManager : Elegant.Ui.CommonFiles.BackstageViewToggleButtonWithCheckMarkPaintManagerBase, IRadioButtonPaintManager
    {
        protected override Bitmap GetCheckMark(ToggleButtonBase toggleButton)
        {
            Bitmap result = null;
            // The state is read as a RadioButtonState. Any value not listed below falls through
            // and returns null.
            switch ((RadioButtonState)toggleButton.State)
            {
                case RadioButtonState.Normal: return Properties.Resources.BVRadioButtonNormal;
                case RadioButtonState.Hovered:
                case RadioButtonState.Pressed: return Properties.Resources.BVRadioButtonHovered;
                case RadioButtonState.Disabled: return Properties.Resources.BVRadioButtonDisabled;
                case RadioButtonState.Checking: return Properties.Resources.BVRadioButtonChecking;
                case RadioButtonState.CheckedNormal: return Properties.Resources.BVRadioButtonCheckedNormal;
                case RadioButtonState.CheckedHovered:
                case RadioButtonState.CheckedPressed: return Properties.Resources.BVRadioButtonCheckedHovered;
                case RadioButtonState.CheckedDisabled: return Properties.Resources.BVRadioButtonCheckedDisabled;
                case RadioButtonState.Unchecking: return Properties.Resources.BVRadioButtonUnchecking;
            }
            return result;
        }
    }
}
