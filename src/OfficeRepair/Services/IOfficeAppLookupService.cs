/*
 * Looks up one Office app, optionally from an executable path, or all Office apps.
 */
using System.Collections.Generic;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal interface IOfficeAppLookupService
    {
        OfficeAppInfo GetAppInfo(OfficeAppType appType, string exePath = null);
        IEnumerable<OfficeAppInfo> GetInfoForOfficeApplications();
    }
}
