// Stand-in for the Office primary interop assemblies (Excel and Office core), which NuGet here does
// not serve: interfaces shaped like the real interop types, with only the members that
// ExcelAddinChecker, ExcelApplicationFactory and IExcelApplicationFactory use. Nothing here talks
// to Excel; on Windows the real interop assemblies take its place.

namespace Microsoft.Office.Interop.Excel
{
    using Microsoft.Office.Core;

    /// <summary>
    /// The Excel application object.
    /// </summary>
    public interface Application
    {
        string Version { get; }
        string Path { get; }
        bool DisplayAlerts { get; set; }
        bool Visible { get; set; }
        COMAddIns COMAddIns { get; }
        void Quit();
    }

    /// <summary>
    /// An Excel add-in.
    /// </summary>
    public interface AddIn
    {
    }
}

namespace Microsoft.Office.Core
{
    /// <summary>
    /// The COM add-ins of an Office application; Item is 1-based.
    /// </summary>
    public interface COMAddIns
    {
        int Count { get; }
        COMAddIn Item(object index);
    }

    /// <summary>
    /// One COM add-in and whether it is connected.
    /// </summary>
    public interface COMAddIn
    {
        string Description { get; set; }
        bool Connect { get; set; }
    }
}
