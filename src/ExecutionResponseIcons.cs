/*
 * String names of the two response icons: information and error.
 */
namespace UiPath.Integration.OfficeExtensions
{
    internal static class ExecutionResponseIcons
    {
        public const string Information = "Information";
        public const string Error = "Error";
    }
}
