/*
 * Trace logging at information, warning and error levels, plus a Reset operation.
 */
namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal interface ILoggerService
    {
        void TraceInformation(string message);
        void TraceWarning(string message);
        void TraceError(string message);
        void Reset();
    }
}
