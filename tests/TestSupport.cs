using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using UiPath.Integration.OfficeExtensions.OfficeRepair.Services;
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.Tests
{
    /// <summary>
    /// What the tests share: the program's console answer, the registry they seed, the stand-ins on
    /// PATH and the log folder that the program writes to.
    /// </summary>
    internal static class TestSupport
    {
        public static readonly string LogFolder = Environment.GetEnvironmentVariable("LOCALAPPDATA") + @"\UiPath\Logs\";
        public static readonly string BackupFolder = Path.Combine(Environment.GetEnvironmentVariable("LOCALAPPDATA"), "UiPath", "Backups");
        public static readonly string WorkFolder = Path.Combine(Path.GetTempPath(), "OfficeExtensions.Tests", "work");

        /// <summary>
        /// The folder with the reg, regedit and OfficeClickToRun stand-ins.
        /// </summary>
        public static readonly string CommandsFolder = FindCommandsFolder();

        static TestSupport()
        {
            Directory.CreateDirectory(WorkFolder);
            Environment.SetEnvironmentVariable("PATH", CommandsFolder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public static string RunProgram(params string[] args)
        {
            var output = new StringWriter();
            var original = Console.Out;
            Console.SetOut(output);
            try
            {
                Program.Main(args);
            }
            finally
            {
                Console.SetOut(original);
            }

            return output.ToString().Trim();
        }

        /// <summary>
        /// The lines, each ended by a line break.
        /// </summary>
        public static string Lines(params string[] lines) => string.Join(Environment.NewLine, lines) + Environment.NewLine;

        public static ILogWriter CreateLogWriter() => new LogWriter(LogFolder, "_Tests.log");

        public static ILoggerService CreateLogger() => new ToLogFileLoggerService("Tests_OfficeRepair.log", CreateLogWriter());

        /// <summary>
        /// Built as the window and the silent repair build it.
        /// </summary>
        public static BackupService CreateBackupService()
        {
            var logger = CreateLogger();
            return new BackupService(new FileSystemService(logger), new ExternalProcessExecutorService(), logger, new JsonSerializerService(logger));
        }

        /// <summary>
        /// Sets one value, creating its key; each value is saved at once, so other processes see it.
        /// </summary>
        public static void Set(RegistryKey hive, string keyPath, string name, object value)
        {
            using (var key = hive.CreateSubKey(keyPath))
            {
                key.SetValue(name, value);
                key.Flush();
            }
        }

        /// <summary>
        /// The key and its subkeys as the reg stand-in exports them, read in another process so that
        /// changes made by other processes show.
        /// </summary>
        public static string Export(string fullKeyName)
        {
            var file = Path.Combine(WorkFolder, "export.reg");
            File.Delete(file);
            using (var process = Process.Start(new ProcessStartInfo("reg", $"EXPORT \"{fullKeyName}\" \"{file}\"") { UseShellExecute = false }))
            {
                process.WaitForExit();
            }

            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        private static string FindCommandsFolder()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "stubs", "commands")))
            {
                folder = folder.Parent;
            }

            return Path.Combine(folder.FullName, "stubs", "commands");
        }
    }

    /// <summary>
    /// An Excel whose COM add-ins and install path a test chooses; it records that it was quit.
    /// </summary>
    internal class FakeExcel : Application, COMAddIns
    {
        public List<COMAddIn> AddIns { get; } = new List<COMAddIn>();
        public bool QuitCalled { get; private set; }

        public string Version => "16.0";
        public string Path { get; set; }
        public bool DisplayAlerts { get; set; }
        public bool Visible { get; set; }
        public COMAddIns COMAddIns => this;
        public int Count => AddIns.Count;

        public COMAddIn Item(object index) => AddIns[(int)index - 1];

        public void Quit() => QuitCalled = true;

        public FakeExcel WithAddIn(string description, bool connected)
        {
            AddIns.Add(new FakeComAddIn { Description = description, Connect = connected });
            return this;
        }
    }

    internal class FakeComAddIn : COMAddIn
    {
        public string Description { get; set; }
        public bool Connect { get; set; }
    }

    /// <summary>
    /// Hands out the given Excel, or throws as COM does when Excel cannot be started.
    /// </summary>
    internal class FakeExcelFactory : IExcelApplicationFactory
    {
        private readonly Application _excel;

        public FakeExcelFactory(Application excel)
        {
            _excel = excel;
        }

        public Application Create() => _excel ?? throw new InvalidOperationException("Excel cannot be started");
    }
}
