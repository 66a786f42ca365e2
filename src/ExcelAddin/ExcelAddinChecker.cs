/*
 * Verifies that the add-in is registered and active by starting Excel through a factory and
 * inspecting its COM add-ins. It also reports whether the add-in's registry key exists under local
 * machine or current user. StartExcelAndCheckAddInConnection creates Excel and rejects an install
 * located under the WindowsApps folder. It then looks for the add-in by description and shuts
 * Excel down through TryQuitExcel before returning. Checks it cannot complete return false, while
 * a confirmed absence raises ExcelAddinSetupException with a Tag naming the case.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using UiPath.Integration.OfficeExtensions.Utils;
using System.IO;
using UiPath.Integration.OfficeExtensions.Properties;

namespace UiPath.Integration.OfficeExtensions.ExcelAddin
{
    /// <summary>
    /// Helper class to check if the Excel Addin is registered correctly
    /// </summary>
    internal class ExcelAddinChecker : IExcelAddinChecker
    {
        private readonly ILogWriter _logWriter;
        private readonly IExcelApplicationFactory _excelFactory;
        private readonly IRegistry _registry;

        public ExcelAddinChecker(ILogWriter logWriter, IExcelApplicationFactory excelFactory, IRegistry registry)
        {
            _logWriter = logWriter;
            _excelFactory = excelFactory;
            _registry = registry;
        }

        /// <summary>
        /// Returns false when Excel cannot be checked and throws when the add-in is missing or
        /// inactive; Excel is quit on every path except exceptions from the version check.
        /// </summary>
        public bool StartExcelAndCheckAddInConnection()
        {
            COMAddIn comAddInObj = null;
            AddIn addinObj = null;
            Application excelApp;
            try
            {
                // Any exception from the factory is reported as Excel missing or interop not
                // working, and the original error is discarded.
                excelApp = _excelFactory.Create();
            }
            catch
            {
                throw new ExcelAddinSetupException(Resources.ExcelNotInstalled_ExceptionMessage)
                {
                    Tag = "ExcelAddIn_ExcelNotInstalledOrInteropNotWorking"
                }; //used for telemetry events
            }
            
            // A factory that returns null without throwing is treated as an inconclusive check, so
            // the caller gets false rather than an exception.
            if (excelApp == null)
                return false;

            _logWriter.Trace("Excel version : " + (excelApp.Version ?? "could not detect"));
            // Throws for store-installed Excel before the add-in checks run, after quitting it.
            TryCheckIfWindowsStoreVersion(excelApp);

            try
            {
                // Alerts and visibility are turned off so the instance started for the check stays
                // hidden and shows no prompts while it is inspected and quit.
                excelApp.DisplayAlerts = false;
                excelApp.Visible = false;

                // also check com addins, for debug scenarios when the addin might be not physically registered
                COMAddIns comAddIns = excelApp.COMAddIns;
                _logWriter.Trace("StartExcelAndCheckAddInConnection - COMAddIns.Count: " + comAddIns.Count);

                // An empty add-in collection is reported as inconclusive (false) rather than as a
                // missing add-in, which would throw further down.
                if (comAddIns.Count == 0)
                {
                    _logWriter.Trace("StartExcelAndCheckAddInConnection - COMAddIns.Count 0, could not perform AddIn validation");
                    TryQuitExcel(excelApp, addinObj);
                    return false;
                }

                // COMAddIns is a COM collection indexed from 1. The loop does not stop at a match,
                // so if several add-ins share the expected description, the last one is kept.
                for (int i = 1; i <= comAddIns.Count; i++)
                {
                    var comAddIn = comAddIns.Item(i);

                    _logWriter.Trace("StartExcelAndCheckAddInConnection - ComAddIn detected: " + comAddIn.Description);
                    if (comAddIn.Description == ExcelAddinConstants.ExcelDescriptionValue)
                    {
                        comAddInObj = comAddIn;
                    }
                }

                // An add-in that is listed but not connected is treated exactly like a missing one
                // and leads to the installation exception below.
                if (comAddInObj != null && !comAddInObj.Connect)
                {
                    _logWriter.Trace("StartExcelAndCheckAddInConnection - Could not connect to UiPath ComAddIn");
                    comAddInObj = null;
                }
            }
            catch (Exception e)
            {
                // COM errors during inspection count as inconclusive: Excel is quit and false is
                // returned instead of the installation exception.
                _logWriter.Trace("StartExcelAndCheckAddInConnection - COM error during AddIn validation checks: " + e.Message);

                //log and end
                TryQuitExcel(excelApp, addinObj);
                return false;
            }

            if (comAddInObj == null)
            {
                _logWriter.Trace("StartExcelAndCheckAddInConnection - UiPath ComAddIn not registered correctly or not activated");

                TryQuitExcel(excelApp, addinObj);
                // Excel is quit before throwing so no hidden instance is left running.
                throw new ExcelAddinSetupException(Resources.ExcelAddInInstallationFailed_ExceptionMessage)
                {
                    Tag = "ExcelAddIn_InstallationFailedOrAddInDisabledBySystem"
                }; //used for telemetry events
            }

            _logWriter.Trace("StartExcelAndCheckAddInConnection - Success");
            TryQuitExcel(excelApp, addinObj);
            return true;
        }

        private void TryCheckIfWindowsStoreVersion(Application excelApp)
        {
            try
            {
                var windowsAppsPath = GetWindowsAppsFolder();
                var excelPath = excelApp.Path;

                _logWriter.Trace("TryCheckIfWindowsStoreVersion - windowsAppsPath: " + windowsAppsPath);
                _logWriter.Trace("TryCheckIfWindowsStoreVersion - excelPath: " + excelPath);

                // Either path being null skips the store check entirely.
                if (windowsAppsPath == null || excelPath == null)
                    return;

                // Both paths are normalized with GetFullPath and compared as a case-insensitive
                // prefix. For example, C:\Program Files\WindowsApps\SomePackage\root starts with
                // C:\Program Files\WindowsApps, so it is flagged.
                if (Path.GetFullPath(excelPath)?.StartsWith(Path.GetFullPath(windowsAppsPath), StringComparison.InvariantCultureIgnoreCase) == true)
                    throw new ExcelAddinSetupException(Resources.DeprecatedMSStore_ExceptionMessage)
                    {
                        Tag = "ExcelAddIn_ExcelWindowsStoreDetected"
                    }; // check if the WindowsApss dir is some prefix of excel path
            }
            catch (ExcelAddinSetupException)
            {
                // Excel is quit, then the store detection is rethrown so it reaches the caller; all
                // other errors only skip this check.
                TryQuitExcel(excelApp, null);
                throw;
            }
            catch (Exception e)
            {
                // Any other error, such as GetFullPath rejecting a path, is only traced, and the
                // add-in checks then continue.
                _logWriter.Trace($"CheckIfWindowsStoreVersion - {e}");
            }
        }

        private void TryQuitExcel(Application excelApp, AddIn addInObj)
        {
            try
            {
                // The AddIn object is released first when present. Excel is asked to Quit before
                // its own COM reference is released.
                if (addInObj != null && Marshal.IsComObject(addInObj))
                {
                    Marshal.ReleaseComObject(addInObj);
                }

                if (excelApp != null)
                {
                    excelApp.Quit();
                    if (Marshal.IsComObject(excelApp))
                    {
                        Marshal.ReleaseComObject(excelApp);
                    }

                    System.Threading.Thread.Sleep(100); // let Excel app die, slow on some machines
                }
            }
            catch (Exception e)
            {
                // Failures while closing are traced and swallowed so cleanup never replaces the
                // caller's own return value or exception.
                _logWriter.Trace("StartExcelAndCheckAddInConnection - failed closing Excel using Quit: " + e.Message);
            }
        }

        private string GetWindowsAppsFolder()
        {
            // Try to use ProgramW6432 environment variable explicitly first,
            // some older Windows versions wouldn't work.
            var pf = Environment.GetEnvironmentVariable("ProgramW6432");
            // ProgramW6432 points at the 64-bit Program Files folder even from a 32-bit process.
            // When it is unset, the process's ProgramFiles folder is used, which for a 32-bit
            // process on 64-bit Windows is the x86 folder.
            if (string.IsNullOrEmpty(pf))
                pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            return Path.Combine(pf, "WindowsApps");
        }

        public bool IsInstalledUnderLocalMachine()
        {
            // Only the key's existence matters here. Unlike the current-user check, errors opening
            // it are not caught and reach the caller.
            using (var addInKey = _registry.LocalMachine.OpenSubKey(ExcelAppService.ExcelAddinKey))
            {
                return addInKey != null;
            }
        }

        public bool IsInstalledUnderCurrentUser()
        {
            try
            {
                // The key is opened read-only, and any exception, such as denied access, is
                // reported as not installed.
                using (var addInKey = _registry.CurrentUser.OpenSubKey(ExcelAppService.ExcelAddinKey, false))
                {
                    return addInKey != null;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
