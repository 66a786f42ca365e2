/*
 * Outlook variant of TwoStepInteropRepair that adds no logic of its own: it only overrides the
 * interface key and OLB file name the base class reads, and its constructor passes every
 * dependency straight through.
 */
using UiPath.Integration.OfficeExtensions.Utils;
using UiPath.Integration.OfficeExtensions.OfficeRepair.Services;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.OfficeRepairActions
{
    internal class OutlookInteropRepair : TwoStepInteropRepair
    {
        internal override string InterfaceGuidKey => "{00063001-0000-0000-C000-000000000046}";

        internal override string OlbName => "MSOUTL.OLB";

        public OutlookInteropRepair(OfficeAppInfo officeInfo, IRegistry registry,
            IEnvironmentBitnessService environmentBitnessService, ILoggerService loggerService)
            : base(officeInfo, registry, environmentBitnessService, loggerService)
        { }
    }
}
