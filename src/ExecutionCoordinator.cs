/*
 * Picks which executor handles a run from the parsed command-line dictionary and returns that
 * executor's response. The ExcelAddin key is tested first, then the repair keys, so a dictionary
 * holding both goes to the Excel add-in executor. An empty dictionary hides the console window and
 * opens the repair tool, and any other set of keys throws.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using UiPath.Integration.OfficeExtensions.ExcelAddin;
using UiPath.Integration.OfficeExtensions.OfficeRepair;
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions
{
    internal class ExecutionCoordinator
    {
        private readonly IExcelAddinExecutor _excelAddinExecutor;
        private readonly IOfficeRepairExecutor _officeRepairExecutor;

        public ExecutionCoordinator(IExcelAddinExecutor excelAddinExecutor,
                                    IOfficeRepairExecutor officeRepairExecutor)
        {
            _excelAddinExecutor = excelAddinExecutor;
            _officeRepairExecutor = officeRepairExecutor;
        }

        public ExecutionResponse Execute(Dictionary<string, string> executionParams)
        {
            if (executionParams.IsExcelAddin())
            {
                return _excelAddinExecutor.Execute(executionParams);
            }

            if (executionParams.IsRepairTool())
            {
                return _officeRepairExecutor.Execute(executionParams);
            }

            // Only when no args are given, hide the window and launch the repair tool
            if (!executionParams.Any())
            {
                WindowsCalls.HideWindow();
                return _officeRepairExecutor.Execute(executionParams);
            }

            // Reached when keys exist but none selects a mode, e.g. only Language; Program turns
            // this exception's message into an error response.
            throw new System.NotSupportedException("Missing execution type please use -ExcelAddin or -RepairOfficeInterop]");
        }
    }
}
