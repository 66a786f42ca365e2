/*
 * Picks the repair class for an OfficeAppInfo by its app type, and passes the same registry,
 * bitness service and logger to each one.
 */
using System;
using UiPath.Integration.OfficeExtensions.OfficeRepair.Services;
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.OfficeRepairActions
{
    internal static class RepairOfficeInteropActionFactory
    {
        /// <summary>
        /// Excel, Outlook, Word and PowerPoint each get their own class; any other app type throws
        /// ArgumentOutOfRangeException, so callers must pass one of those four.
        /// </summary>
        public static RepairOfficeInteropAction BuildFor(OfficeAppInfo officeInfo, ILoggerService loggerService, IRegistry registryService, IEnvironmentBitnessService bitnessService)
        {
            switch (officeInfo.AppType)
            {
                case OfficeAppType.Excel:
                    return new ExcelInteropRepair(officeInfo, registryService, bitnessService, loggerService);
                case OfficeAppType.Outlook:
                    return new OutlookInteropRepair(officeInfo, registryService, bitnessService, loggerService);
                case OfficeAppType.Word:
                    return new WordInteropRepair(officeInfo, registryService, bitnessService, loggerService);
                case OfficeAppType.PowerPoint:
                    return new PowerPointInteropRepair(officeInfo, registryService, bitnessService, loggerService);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
