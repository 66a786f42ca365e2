/*
 * PowerPoint variant of TwoStepInteropRepair that adds no logic of its own: it overrides only the
 * interface key and OLB file name, and its constructor passes all four dependencies straight to
 * the base class.
 */
using UiPath.Integration.OfficeExtensions.Utils;
using UiPath.Integration.OfficeExtensions.OfficeRepair.Services;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.OfficeRepairActions
{
    internal class PowerPointInteropRepair : TwoStepInteropRepair
    {
        public PowerPointInteropRepair(OfficeAppInfo officeInfo, IRegistry registry,
            IEnvironmentBitnessService environmentBitnessService, ILoggerService loggerService)
            : base(officeInfo, registry, environmentBitnessService, loggerService)
        { }

        internal override string InterfaceGuidKey => "{91493442-5A91-11CF-8700-00AA0060263B}";

        internal override string OlbName => "MSPPT.OLB";
    }
}
