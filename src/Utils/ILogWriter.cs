/*
 * Trace sink used by the executor and the VSTO check for progress and errors.
 */
namespace UiPath.Integration.OfficeExtensions.Utils
{
    internal interface ILogWriter
    {
        void Trace(string text);
    }
}
