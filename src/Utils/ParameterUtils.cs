/*
 * Classifies the parsed arguments by key presence alone: the value is ignored, so -ExcelAddin
 * false still selects the add-in. Keys match case-sensitively, because CommandLineParser builds
 * its dictionary with the default comparer.
 */
using System.Collections.Generic;
using UiPath.Integration.OfficeExtensions.ExcelAddin;
using UiPath.Integration.OfficeExtensions.OfficeRepair;

namespace UiPath.Integration.OfficeExtensions.Utils
{
    internal static class ParameterUtils
    {
        public static bool IsRepairTool(this Dictionary<string, string> parameters)
        {
            return parameters.ContainsKey("RepairOfficeInterop") ||
                   parameters.ContainsKey("RunRepair");
        }
        
        public static bool IsExcelAddin(this Dictionary<string, string> parameters)
        {
            return parameters.ContainsKey("ExcelAddin");
        }
    }
}
