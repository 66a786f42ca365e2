/*
 * Pairs the version and bitness combo boxes of the repair form; Version is fixed at construction,
 * while Bitness can be replaced later.
 */
using System.Windows.Controls;

namespace UiPath.Integration.OfficeExtensions.Utils
{
     internal class MicrosoftOfficeRepairForm
    {
        public ComboBox Version { get; }
        public ComboBox Bitness { get; set; }

        public MicrosoftOfficeRepairForm(ComboBox version, ComboBox bitness)
        {
            Version = version;
            Bitness = bitness;
        }

    }
}
