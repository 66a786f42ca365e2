/*
 * The four Office applications the repair code distinguishes.
 */
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair
{
    public enum OfficeAppType
    {
        Excel,
        Outlook,
        Word,
        PowerPoint
    }
}
