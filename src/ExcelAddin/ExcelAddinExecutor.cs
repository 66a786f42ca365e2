/*
 * Installs, repairs, removes or probes the Excel add-in from a dictionary of string parameters,
 * and returns an ExecutionResponse built as info or error with a text and, mostly, a tag. Execute
 * parses the parameters once, then walks a fixed chain of checks where the first match returns:
 * missing Studio path, probe only, machine-wide install, removal, missing VSTO runtime. Otherwise
 * it registers the add-in and imports its signing certificate. Unless it is only repairing, it
 * then refuses if an application with the install name exists, kills Excel, relaunches it to check
 * the add-in connection, and reports install or repair from the registration outcome. Exceptions
 * raised after parsing become error responses.
 */
using System;
using System.Collections.Generic;

namespace UiPath.Integration.OfficeExtensions.ExcelAddin
{
    using UiPath.Integration.OfficeExtensions.Utils;

    // This class encapsulates all the functions that are
    // commonly used in setup utilities for Office addins.
    internal class ExcelAddinExecutor : IExcelAddinExecutor
    {
        /// <summary>
        /// Display name passed to IsApplicationInstalled and substituted into the already-installed
        /// message.
        /// </summary>
        internal static readonly string ExcelAddInInstallName = "UiPath.Integration.ExcelAddIn";

        /// <summary>
        /// Collaborators set once by the constructor. Each step of Execute hands its real work to
        /// one of them.
        /// </summary>
        private readonly IExcelAppService _excelAppService;
        private readonly IVstoService _vstoService;
        private readonly ILogWriter _logWriter;
        private readonly ICertificateHelper _certificateHelper;
        private readonly IExcelAddinChecker _excelAddinChecker;
        private readonly IApplicationChecker _applicationChecker;

        public ExcelAddinExecutor(IExcelAppService excelAppService, IVstoService vstoService, ILogWriter logWriter, ICertificateHelper certificateHelper, IExcelAddinChecker excelAddinChecker, IApplicationChecker applicationChecker)
        {
            _excelAppService = excelAppService;
            _vstoService = vstoService;
            _logWriter = logWriter;
            _certificateHelper = certificateHelper;
            _excelAddinChecker = excelAddinChecker;
            _applicationChecker = applicationChecker;
        }

        // Entry point for executing actions that involve installing the excel addin.
        public ExecutionResponse Execute(Dictionary<string, string> executionParams)
        {
            // Parsing runs before the try block, so a FormatException from Convert.ToBoolean
            // reaches the caller instead of becoming an error response.
            var setupArgs = GetSetupArguments(executionParams);
            ExecutionResponse result;
            try
            {
                _logWriter.Trace("---------------start---------------");
                _logWriter.Trace("Running exec at " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToString("hh:mm:ss tt") + " on " + Environment.MachineName);
                _logWriter.Trace("Trying to install the UiPath ExcelAddIn");

                // A null or empty path stops the run before any registry or process work. A
                // missing StudioPath key arrives here as null from GetSetupArguments.
                if (string.IsNullOrEmpty(setupArgs.StudioPath))
                {
                    result = new ExecutionResponseBuilder().AsError()
                                                           .WithText(Properties.Resources.EmptyStudioPath_ExceptionMessage)
                                                           .WithTag("ExcelAddIn_StudioPathException").Build();
                    return result;
                }

                // Read once and reused by both the probe branch and the machine-wide guard below.
                var installedUnderLocalMachine = _excelAddinChecker.IsInstalledUnderLocalMachine();
                // Probe mode changes nothing. The current-user check runs only when the machine
                // check is false, and if neither is true the info response carries empty text.
                if (setupArgs.CheckIfInstalledOnly)
                {
                    var bitnessMessage = string.Empty;
                    if (installedUnderLocalMachine)
                    {
                        bitnessMessage = "MachineInstalled";

                    }
                    else if (_excelAddinChecker.IsInstalledUnderCurrentUser())
                    {
                        bitnessMessage = "UserInstalled";
                    }

                    result = new ExecutionResponseBuilder().AsInfo().WithText(bitnessMessage).Build();
                    return result;
                }

                // A machine-wide install takes precedence over remove, repair and install: the
                // response is informational and nothing is changed, not even a removal under the
                // current user.
                if (installedUnderLocalMachine)
                {
                    result = new ExecutionResponseBuilder().AsInfo()
                                                            .WithText(Properties.Resources.ExcelAddInDeployedByMSI_ResponseMessage)
                                                            .WithTag("ExcelAddIn_InstalledUnderLocalMachine")
                                                            .Build();
                    return result;
                }

                // Removal skips the runtime check and the certificate import. An exception from
                // RemoveExcelAddIn lands in the catch blocks at the end.
                if (setupArgs.Remove)
                {
                    _excelAppService.RemoveExcelAddIn(setupArgs.StudioPath);
                    result = new ExecutionResponseBuilder().AsInfo()
                                                            .WithText(Properties.Resources.ExcelAddInRemoved_ResponseMessage)
                                                            .WithTag("ExcelAddIn_SuccesfullyRemoved")
                                                            .Build();
                    return result;
                }

                // A missing runtime blocks only full installs. CheckVstoRuntime is evaluated
                // first, so it still runs when RepairOnly is true, but its result is then ignored.
                if (!_vstoService.CheckVstoRuntime() && !setupArgs.RepairOnly)
                {
                    result = new ExecutionResponseBuilder().AsError()
                                                           .WithText(Properties.Resources.MissingRuntime_ExceptionMessage)
                                                           .WithTag("ExcelAddIn_RuntimeMissingException")
                                                           .Build();
                    return result;
                }

                // Registration runs before the certificate import and the already-installed check.
                // This method does not undo it when either of those later steps ends the run. The
                // returned behavior picks the final message.
                var behavior = _excelAppService.RegisterExcelAddIn(setupArgs.StudioPath, setupArgs.RepairOnly);

                // Certificate failures are logged and get their own message and tag instead of the
                // raw exception text used by the outer catch.
                try
                {
                    _certificateHelper.ImportSigningCertificate(setupArgs.StudioPath, ExcelAddinConstants.ExcelAddInDllName);
                }
                catch (Exception ex)
                {
                    _logWriter.Trace("OfficeAddInSetup Error: " + ex.Message);
                    result = new ExecutionResponseBuilder().AsError()
                                                           .WithText(Properties.Resources.TrustedCertificateInstallationFailed_ExceptionMessage)
                                                           .WithTag("ExcelAddIn_TrustedCertificateInstallException")
                                                           .Build();

                    return result;
                }

                // A repair ends here: Excel is neither killed nor relaunched, and the registration
                // behavior is not consulted.
                if (setupArgs.RepairOnly)
                {
                    result = new ExecutionResponseBuilder().WithText(Properties.Resources.ExcelAddInRepairSuccessful_ResponseMessage)
                                                            .AsInfo().WithTag("ExcelAddIn_SuccessfullyRepaired")
                                                            .Build();

                    return result;
                }

                // check if previously installed
                if (_applicationChecker.IsApplicationInstalled(ExcelAddInInstallName))
                {
                    _logWriter.Trace("AddIn is already installed.");
                    // Returned as an error even though registration and certificate import have
                    // already run above.
                    result = new ExecutionResponseBuilder().AsError()
                                                            .WithText(string.Format(Properties.Resources.ExcelAddInAlreadyInstalled_ResponseMessage, ExcelAddInInstallName))
                                                            .WithTag("ExcelAddIn_PreviouslyInstalledManually")
                                                            .Build();

                    return result;
                }

                // Killing comes first so that the connection check runs in a freshly started
                // Excel. The Boolean returned by the check is discarded, so a failed connection
                // does not change the response.
                _excelAppService.KillExcelProcesses();
                _excelAddinChecker.StartExcelAndCheckAddInConnection();

                // Only Install gets the installed message. Repair falls through to the repaired
                // message below.
                if (behavior == AddInRegisterBehavior.Install)
                {
                    result = new ExecutionResponseBuilder().WithText(Properties.Resources.ExcelAddInSuccessfullyInstalled_ResponseMessage)
                                                            .AsInfo().WithTag("ExcelAddIn_SuccessfullyInstalled")
                                                            .Build();

                    return result;
                }

                result = new ExecutionResponseBuilder().WithText(Properties.Resources.ExcellAddInSuccessfullyRepaired_ResponseMessage)
                                                        .AsInfo().WithTag("ExcelAddIn_SuccessfullyRepaired")
                                                        .Build();
            }
            catch (ExcelAddinSetupException ex)
            {
                // Setup exceptions supply their own tag, which is copied into the response. They
                // are not logged here.
                result = new ExecutionResponseBuilder().AsError()
                                                        .WithText(ex.Message)
                                                        .WithTag(ex.Tag)
                                                        .Build();
            }
            catch (Exception ex)
            {
                // Any other exception is logged and returned as an untagged error carrying the raw
                // exception message.
                _logWriter.Trace("OfficeAddInSetup Error: " + ex.Message);
                result = new ExecutionResponseBuilder().AsError()
                                                        .WithText(ex.Message)
                                                        .Build();
            }

            return result;
        }

        /// <summary>
        /// A missing key gives a null path or a false flag. A value that is present goes through
        /// Convert.ToBoolean, which accepts "true" or "False" in any case but throws on "1".
        /// Example: {StudioPath: "C:\S", Remove: "true"} gives Remove true and the other flags
        /// false.
        /// </summary>
        private static ExcelAddinSetupArguments GetSetupArguments(Dictionary<string, string> executionParams)
        {
            var setupArguments = new ExcelAddinSetupArguments
            {
                StudioPath = executionParams.ContainsKey("StudioPath") ? executionParams["StudioPath"] : null,
                RepairOnly = executionParams.ContainsKey("RepairOnly") && Convert.ToBoolean(executionParams["RepairOnly"]),
                Remove = executionParams.ContainsKey("Remove") && Convert.ToBoolean(executionParams["Remove"]),
                CheckIfInstalledOnly = executionParams.ContainsKey("CheckIfInstalledOnly") && Convert.ToBoolean(executionParams["CheckIfInstalledOnly"])
            };
            return setupArguments;
        }
    }
}
