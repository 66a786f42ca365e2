/*
 * Two registration outcomes; Execute picks its success message from them.
 */
namespace UiPath.Integration.OfficeExtensions.ExcelAddin
{
    public enum AddInRegisterBehavior
    {
        Repair,
        Install
    }
}
