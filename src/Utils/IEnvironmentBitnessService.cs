/*
 * Reports whether the current environment is 64-bit, as a single read-only flag.
 */
namespace UiPath.Integration.OfficeExtensions.Utils
{
    internal interface IEnvironmentBitnessService
    {
        bool Is64Bit { get; }
    }
}
