/*
 * Switches one SingleRepairActionForm row between two states: disabled shows an error message with
 * the checkbox unchecked and locked, enabled shows the repair steps with the checkbox checked and
 * editable. Setting IsChecked together with IsEnabled keeps a locked checkbox from staying
 * checked.
 */
using UiPath.Integration.OfficeExtensions.OfficeRepair.Forms;

namespace UiPath.Integration.OfficeExtensions.Utils
{
    internal static class FormHelper
    {
        public static void DisableRepairOption(this SingleRepairActionForm repairForm, string errorMessage)
        {
            repairForm.TextBox.Text = errorMessage;
            repairForm.CheckBox.IsChecked = false;
            repairForm.CheckBox.IsEnabled = false;
        }

        public static void EnableRepairOption(this SingleRepairActionForm repairForm, string repairSteps)
        {
            repairForm.TextBox.Text = repairSteps;
            repairForm.CheckBox.IsChecked = true;
            repairForm.CheckBox.IsEnabled = true;
        }
    }
}
