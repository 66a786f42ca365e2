/*
 * Reports the process bitness, not the operating system's.
 */
namespace UiPath.Integration.OfficeExtensions.Utils
{
    internal class EnvironmentBitnessService : IEnvironmentBitnessService
    {
        public bool Is64Bit => System.Environment.Is64BitProcess;
    }
}
