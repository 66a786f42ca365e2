/*
 * Bundles the version and bitness combo boxes and the install path text box so
 * ControlHelpers.InitializeForm can fill all three from one OfficeAppInfo.
 */
using System.Windows.Controls;

namespace UiPath.Integration.OfficeExtensions.Utils
{
    internal class OfficeInfoForm
    {
        public OfficeInfoForm(ComboBox version, ComboBox bitness, TextBox pathTextBox)
        {
            Version = version;
            Bitness = bitness;
            PathTextBox = pathTextBox;
        }

        public ComboBox Version { get; set; }
        public ComboBox Bitness { get; set; }
        public TextBox PathTextBox { get; set; }
    }
}
