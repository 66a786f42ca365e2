/*
 * Runs the Office interop repair against this machine's registry. The executor's silent RunRepair
 * mode reads a JSON list of installed apps, and the tests then read the registry back as .reg text
 * through TestSupport.Export, along with the backups left in TestSupport.BackupFolder and the log
 * file. The other tests call the services directly: ScriptGeneratorService writing .reg scripts,
 * the GetPathsToBackup extension, MicrosoftOfficeRepairService building the repair command line,
 * and the backup service exporting and restoring keys. Each test seeds the keys it reads first.
 * Keys are deleted with throwOnMissingSubKey false, so a clean registry is not needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using UiPath.Integration.OfficeExtensions.OfficeRepair;
using UiPath.Integration.OfficeExtensions.OfficeRepair.Models;
using UiPath.Integration.OfficeExtensions.OfficeRepair.OfficeRepairActions;
using UiPath.Integration.OfficeExtensions.OfficeRepair.Services;
using UiPath.Integration.OfficeExtensions.Utils;
using Xunit;

namespace UiPath.Integration.OfficeExtensions.Tests
{
    /// <summary>
    /// The silent repair (-RunRepair) with the reg, regedit and OfficeClickToRun stand-ins, and
    /// the services it rests on.
    /// </summary>
    public class OfficeRepairTests
    {
        /// <summary>
        /// TypeLib keys under HKEY_CLASSES_ROOT, relative to that hive. The tests prefix
        /// HKEY_CLASSES_ROOT themselves when they export or compare script lines.
        /// </summary>
        private const string ExcelTypeLib = @"TypeLib\{00020813-0000-0000-C000-000000000046}";
        private const string WordTypeLib = @"TypeLib\{00020905-0000-0000-C000-000000000046}";
        private const string OutlookTypeLib = @"TypeLib\{00062FFF-0000-0000-C000-000000000046}";
        /// <summary>
        /// The first line of every script, export and backup that the tests compare.
        /// </summary>
        private const string RegHeader = "Windows Registry Editor Version 5.00";
        /// <summary>
        /// Its ClientFolder value is the folder from which the repair command starts
        /// OfficeClickToRun.exe.
        /// </summary>
        private const string ClickToRunKey = @"SOFTWARE\Microsoft\Office\ClickToRun\Configuration";

        [Fact]
        public void RunRepair_FixesTypeLibsBacksUpOldKeysAndRunsQuickRepair()
        {
            Registry.ClassesRoot.DeleteSubKeyTree(ExcelTypeLib, false);
            Registry.ClassesRoot.DeleteSubKeyTree(WordTypeLib, false);
            // Directory.Delete throws when the folder is missing, so creating it first makes the
            // wipe unconditional. Assert.Single below then sees only this run's backup.
            Directory.CreateDirectory(TestSupport.BackupFolder);
            Directory.Delete(TestSupport.BackupFolder, true);
            // Excel gets an old version and a newer version with the wrong bitness entry. The
            // expected export shows that only 1.9 survives, as a Win64 entry pointing at the
            // configured InstallPath.
            TestSupport.Set(Registry.ClassesRoot, ExcelTypeLib + @"\1.8\0\win64", "", @"C:\Old\EXCEL.EXE");
            TestSupport.Set(Registry.ClassesRoot, ExcelTypeLib + @"\1.9\0\win32", "", @"C:\Wrong\EXCEL.EXE");
            // Word's TypeLib is found through this interface's TypeLib default value and Version,
            // which name version 8.7. That is why 8.7 is kept and 8.6 is dropped.
            TestSupport.Set(Registry.ClassesRoot, @"Interface\{00020970-0000-0000-C000-000000000046}\TypeLib", "", "{00020905-0000-0000-C000-000000000046}");
            TestSupport.Set(Registry.ClassesRoot, @"Interface\{00020970-0000-0000-C000-000000000046}\TypeLib", "Version", "8.7");
            TestSupport.Set(Registry.ClassesRoot, WordTypeLib + @"\8.6\0\win64", "", @"C:\Old\MSWORD.OLB");
            TestSupport.Set(Registry.ClassesRoot, WordTypeLib + @"\8.7\0\win32", "", @"C:\Wrong\MSWORD.OLB");
            // Add-ins are disabled for Office 16.0. The repair must remove the value and back it
            // up first.
            TestSupport.Set(Registry.CurrentUser, @"Software\Microsoft\Office\16.0\Excel\Security", "DisableAllAddins", 1);
            TestSupport.Set(Registry.LocalMachine, ClickToRunKey, "ClientFolder", TestSupport.CommandsFolder);
            // The UILanguageTag value supplies culture=en-us in the logged command.
            TestSupport.Set(Registry.CurrentUser, @"SOFTWARE\Microsoft\Office\16.0\Common\LanguageResources", "UILanguageTag", "en-us");
            var configuration = Path.Combine(TestSupport.WorkFolder, "configuration.json");
            // Both apps have Bitness 1, and the assertions expect Win64 entries and platform=x64
            // for it. Word's InstallPath is an executable, but the expected TypeLib value is
            // MSWORD.OLB in the same folder, joined with a backslash: /office/WINWORD.EXE gives
            // /office\MSWORD.OLB.
            File.WriteAllText(configuration, "{\"AppInfos\":[{\"AppType\":0,\"Bitness\":1,\"InstallPath\":\"C:\\\\Office\\\\EXCEL.EXE\",\"Version\":16}," +
                                             "{\"AppType\":2,\"Bitness\":1,\"InstallPath\":\"/office/WINWORD.EXE\",\"Version\":16}],\"OfficeBitness\":1,\"OfficeVersion\":16}");
            var logWriter = TestSupport.CreateLogWriter();

            var response = new OfficeRepairExecutor(new OfficeRepairWindowFactory(), logWriter).Execute(new Dictionary<string, string> { { "RunRepair", configuration } });

            Assert.Equal(new ExecutionResponse("Repair done", "Information"), response);
            var excel = @"HKEY_CLASSES_ROOT\" + ExcelTypeLib;
            var word = @"HKEY_CLASSES_ROOT\" + WordTypeLib;
            // ignoreCase covers the seeded lowercase win64 and win32 key names against the Win64
            // written by the repair.
            Assert.Equal(TestSupport.Lines(RegHeader, "", $"[{excel}]", "", $"[{excel}\\1.9]", "", $"[{excel}\\1.9\\0]", "", $"[{excel}\\1.9\\0\\Win64]", "@=\"C:\\\\Office\\\\EXCEL.EXE\"", ""),
                         TestSupport.Export(excel), ignoreCase: true);
            Assert.Equal(TestSupport.Lines(RegHeader, "", $"[{word}]", "", $"[{word}\\8.7]", "", $"[{word}\\8.7\\0]", "", $"[{word}\\8.7\\0\\Win64]", "@=\"/office\\\\MSWORD.OLB\"", ""),
                         TestSupport.Export(word), ignoreCase: true);
            Assert.DoesNotContain("DisableAllAddins", TestSupport.Export(@"HKEY_CURRENT_USER\Software\Microsoft\Office\16.0\Excel\Security"));
            // The log file is named after today's date. The executable path is ClientFolder from
            // the seed followed by \OfficeClickToRun.exe.
            Assert.Contains($"Executing \"{TestSupport.CommandsFolder}\\OfficeClickToRun.exe\" scenario=Repair platform=x64 culture=en-us RepairType=QuickRepair",
                            File.ReadAllText(Path.Combine(TestSupport.LogFolder, $"{DateTime.Now:yyyy-MM-dd}_Tests.log")));

            var backupService = TestSupport.CreateBackupService();
            // Exactly one backup was made, holding three exports. The TypeLib keys were reduced to
            // their roots and the Security key to its parent, and each file still holds the values
            // as they were before the repair.
            var backup = Assert.Single(backupService.ListBackups());
            var exports = backup.ContainingFiles.Select(File.ReadAllText).ToList();
            Assert.Equal(3, exports.Count);
            Assert.Contains(exports, x => x.Contains(@"\1.8\0\win64]") && x.Contains("C:\\\\Old\\\\EXCEL.EXE"));
            Assert.Contains(exports, x => x.Contains(@"\8.6\0\win64]") && x.Contains("C:\\\\Old\\\\MSWORD.OLB"));
            Assert.Contains(exports, x => x.Contains("\"DisableAllAddins\"=dword:00000001"));

            // The restore imports the backups on top of the repaired keys, so the old Excel path
            // and the DisableAllAddins value come back.
            backupService.Restore(backup);

            Assert.Contains("C:\\\\Old\\\\EXCEL.EXE", TestSupport.Export(excel));
            Assert.Contains("\"DisableAllAddins\"=dword:00000001", TestSupport.Export(@"HKEY_CURRENT_USER\Software\Microsoft\Office\16.0\Excel\Security"));
        }

        [Fact]
        public void RunRepair_WithMissingConfigurationFileOrFailingRepair_AnswersCancelled()
        {
            // Deleting this interface key makes the PowerPoint entry in failing.json unrepairable,
            // as GenerateRegFile_WithoutInterfaceOrTypeLibKey shows. A missing file and a failed
            // repair both answer Repair cancelled.
            Registry.ClassesRoot.DeleteSubKeyTree(@"Interface\{91493442-5A91-11CF-8700-00AA0060263B}", false);
            var failing = Path.Combine(TestSupport.WorkFolder, "failing.json");
            File.WriteAllText(failing, "{\"AppInfos\":[{\"AppType\":3,\"Bitness\":1,\"InstallPath\":\"/office/POWERPNT.EXE\",\"Version\":16}]}");

            foreach (var configuration in new[] { Path.Combine(TestSupport.WorkFolder, "missing.json"), failing })
            {
                var response = new OfficeRepairExecutor(new OfficeRepairWindowFactory(), TestSupport.CreateLogWriter())
                    .Execute(new Dictionary<string, string> { { "RunRepair", configuration } });

                Assert.Equal(new ExecutionResponse("Repair cancelled", "Information"), response);
            }
        }

        [Fact]
        public void GenerateRegFile_ForExcel_WritesTypeLibBitnessSkypeAndAddInFixes()
        {
            // SeedExcel2013 makes Excel2013, at Office 15.0 with x86 bitness, the input of the
            // expected script.
            SeedExcel2013();
            var file = Path.Combine(TestSupport.WorkFolder, "excel.reg");

            ScriptGenerator().GenerateRegFile(new[] { Excel2013 }, file);

            var typeLib = @"HKEY_CLASSES_ROOT\" + ExcelTypeLib;
            // For Excel 2013 the script deletes the whole 1.7 version and replaces the 1.8 Win64
            // entry with a Win32 one, since the bitness is x86. It also deletes the empty 2.8 key
            // under the Office TypeLib and removes DisableAllAddins with "=-".
            Assert.Equal(TestSupport.Lines(RegHeader,
                                           "",
                                           $"[-{typeLib}\\1.7]",
                                           "",
                                           $"[-{typeLib}\\1.8\\0\\Win64]",
                                           "",
                                           $"[{typeLib}\\1.8\\0\\Win32]",
                                           "@=\"C:\\\\Office\\\\EXCEL.EXE\"",
                                           "",
                                           @"[-HKEY_CLASSES_ROOT\TypeLib\{2DF8D04C-5BFA-101B-BDE5-00AA0044DE52}\2.8]",
                                           "",
                                           @"[HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Excel\Security]",
                                           "\"DisableAllAddins\"=-",
                                           "",
                                           ""),
                         File.ReadAllText(file), ignoreCase: true);
        }

        [Fact]
        public void GenerateRegFile_ForTwoStepApp_FollowsInterfaceToItsTypeLib()
        {
            Registry.ClassesRoot.DeleteSubKeyTree(OutlookTypeLib, false);
            // Outlook's TypeLib is reached in two steps: this interface's TypeLib key gives the
            // TypeLib id and Version 9.6. From there, 9.5 is deleted and the 9.6 entry is moved
            // from Win32 to Win64.
            TestSupport.Set(Registry.ClassesRoot, @"Interface\{00063001-0000-0000-C000-000000000046}\TypeLib", "", "{00062FFF-0000-0000-C000-000000000046}");
            TestSupport.Set(Registry.ClassesRoot, @"Interface\{00063001-0000-0000-C000-000000000046}\TypeLib", "Version", "9.6");
            TestSupport.Set(Registry.ClassesRoot, OutlookTypeLib + @"\9.5\0\win32", "", "old");
            TestSupport.Set(Registry.ClassesRoot, OutlookTypeLib + @"\9.6\0\win32", "", "wrong");
            var file = Path.Combine(TestSupport.WorkFolder, "outlook.reg");
            var outlook = new OfficeAppInfo(OfficeAppType.Outlook) { Version = OfficeVersion.Office2016_2019_2021_365, Bitness = OfficeBitness.x64, InstallPath = "/office/OUTLOOK.EXE" };

            ScriptGenerator().GenerateRegFile(new[] { outlook }, file);

            var typeLib = @"HKEY_CLASSES_ROOT\" + OutlookTypeLib;
            Assert.Equal(TestSupport.Lines(RegHeader,
                                           "",
                                           $"[-{typeLib}\\9.5]",
                                           "",
                                           $"[-{typeLib}\\9.6\\0\\Win32]",
                                           "",
                                           $"[{typeLib}\\9.6\\0\\Win64]",
                                           "@=\"/office\\\\MSOUTL.OLB\"",
                                           "",
                                           ""),
                         File.ReadAllText(file), ignoreCase: true);
        }

        [Fact]
        public void GenerateRegFile_WithoutInterfaceOrTypeLibKey_Throws()
        {
            Registry.ClassesRoot.DeleteSubKeyTree(ExcelTypeLib, false);
            Registry.ClassesRoot.DeleteSubKeyTree(@"Interface\{91493442-5A91-11CF-8700-00AA0060263B}", false);
            var file = Path.Combine(TestSupport.WorkFolder, "missing.reg");

            // Excel fails because its TypeLib key is gone, and PowerPoint because its interface
            // key is gone. Both give the same message, which ends with the app type's name.
            foreach (var appInfo in new[] { Excel2013, new OfficeAppInfo(OfficeAppType.PowerPoint) { Version = OfficeVersion.Office2013 } })
            {
                var exception = Assert.Throws<RepairActionException>(() => ScriptGenerator().GenerateRegFile(new[] { appInfo }, file));

                Assert.Equal($"Unexpected error occurred while repairing Interop.\n\nCannot find location of TypeLib key {appInfo.AppType}", exception.Message);
            }
        }

        [Fact]
        public void GetPathsToBackup_KeepsTheLeastSpecificParentKeys()
        {
            // The result keeps each path's parent key and then drops every parent that lies under
            // another. Excel is not treated as a parent of Excel Addins or Excel Tools, so the
            // comparison works on whole key names, not on string prefixes.
            var paths = new[]
            {
                @"HKEY_CLASSES_ROOT\TypeLib\{A}\1.7",
                @"HKEY_CLASSES_ROOT\TypeLib\{A}\1.8\0\Win64",
                @"HKEY_CLASSES_ROOT\TypeLib\{B}\9.6\0\Win32",
                @"HKEY_CLASSES_ROOT\TypeLib\{B}\9.5",
                @"HKEY_CURRENT_USER\Software\Office\Excel Tools\Options",
                @"HKEY_CURRENT_USER\Software\Office\Excel\Security",
                @"HKEY_CURRENT_USER\Software\Office\Excel Addins\Options"
            }.GetPathsToBackup();

            Assert.Equal(new[]
                         {
                             @"HKEY_CLASSES_ROOT\TypeLib\{A}", @"HKEY_CLASSES_ROOT\TypeLib\{B}", @"HKEY_CURRENT_USER\Software\Office\Excel",
                             @"HKEY_CURRENT_USER\Software\Office\Excel Addins", @"HKEY_CURRENT_USER\Software\Office\Excel Tools"
                         },
                         paths.OrderBy(x => x, StringComparer.Ordinal));
        }

        [Fact]
        public void GenerateCommand_ReadsClickToRunFolderAndOfficeLanguage()
        {
            const string languageKey = @"SOFTWARE\Microsoft\Office\15.0\Common\LanguageResources";
            TestSupport.Set(Registry.LocalMachine, ClickToRunKey, "ClientFolder", "/Common Files/c2r");
            TestSupport.Set(Registry.CurrentUser, languageKey, "UILanguageTag", "fr-fr");
            TestSupport.Set(Registry.CurrentUser, languageKey, "UiLanguage", "1031");
            // A real ExternalProcessExecutorService is passed, but GenerateCommand only builds the
            // command text and nothing is run.
            var service = new MicrosoftOfficeRepairService(new ExternalProcessExecutorService(), new RegistryWrap(), TestSupport.CreateLogger());

            // UILanguageTag is used when present. The folder is joined to the executable with a
            // backslash even though it uses forward slashes, and platform follows the bitness
            // argument.
            Assert.Equal(@"""/Common Files/c2r\OfficeClickToRun.exe"" scenario=Repair platform=x86 culture=fr-fr RepairType=QuickRepair", service.GenerateCommand(OfficeVersion.Office2013, OfficeBitness.x86));
            DeleteValue(Registry.CurrentUser, languageKey, "UILanguageTag");
            // Once UILanguageTag is gone, the culture comes from the UiLanguage value, so 1031
            // gives de-DE.
            Assert.Equal(@"""/Common Files/c2r\OfficeClickToRun.exe"" scenario=Repair platform=x64 culture=de-DE RepairType=QuickRepair", service.GenerateCommand(OfficeVersion.Office2013, OfficeBitness.x64));
            // Office2010 gets no command even though the folder and language are set. Without
            // ClientFolder, Office2013 gets none either.
            Assert.Null(service.GenerateCommand(OfficeVersion.Office2010, OfficeBitness.x64));
            DeleteValue(Registry.LocalMachine, ClickToRunKey, "ClientFolder");
            Assert.Null(service.GenerateCommand(OfficeVersion.Office2013, OfficeBitness.x64));
        }

        [Fact]
        public void Restore_StopsAtTheFirstFailingImport()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\OfficeExtensionsTests", false);
            var second = Path.Combine(TestSupport.WorkFolder, "second.reg");
            File.WriteAllText(second, RegHeader + "\r\n\r\n[HKEY_CURRENT_USER\\Software\\OfficeExtensionsTests]\r\n\"Restored\"=\"yes\"\r\n");
            // A file that does not exist, so importing it fails with return code 1 before the
            // second file is reached.
            var first = Path.Combine(TestSupport.WorkFolder, "missing.reg");
            var backupService = TestSupport.CreateBackupService();

            var exception = Assert.Throws<RepairActionException>(() => backupService.Restore(new BackupModel { ContainingFiles = new[] { first, second } }));

            Assert.Equal($"Failed to restore the registries from file {first}, return code 1", exception.Message);
            // The key from the second file was never created, which shows the restore stopped at
            // the first failure.
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\OfficeExtensionsTests"));
        }

        [Fact]
        public void BackupRegistry_LeavesOutKeysThatCouldNotBeExported()
        {
            Directory.CreateDirectory(TestSupport.BackupFolder);
            Directory.Delete(TestSupport.BackupFolder, true);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\OfficeExtensionsTests", false);
            TestSupport.Set(Registry.CurrentUser, @"Software\OfficeExtensionsTests\Present", "Kept", "yes");
            var backupService = TestSupport.CreateBackupService();

            // The Missing key cannot be exported, so it gives no file, while the backup itself
            // still succeeds with the key that can.
            backupService.BackupRegistry(new[] { @"HKEY_CURRENT_USER\Software\OfficeExtensionsTests\Missing", @"HKEY_CURRENT_USER\Software\OfficeExtensionsTests\Present" });

            var backup = Assert.Single(backupService.ListBackups());
            Assert.Contains("\"Kept\"=\"yes\"", File.ReadAllText(Assert.Single(backup.ContainingFiles)));
            // Restoring the one-file backup must not throw, and it writes back the value that is
            // already there.
            backupService.Restore(backup);
        }

        /// <summary>
        /// An x86 Excel 2013 at a Windows path. It is shared by the generator tests and available
        /// to other test classes in the assembly.
        /// </summary>
        internal static readonly OfficeAppInfo Excel2013 = new OfficeAppInfo(OfficeAppType.Excel) { Version = OfficeVersion.Office2013, Bitness = OfficeBitness.x86, InstallPath = @"C:\Office\EXCEL.EXE" };

        /// <summary>
        /// An Excel 2013 TypeLib with a wrong version and the wrong bitness entry, an empty Skype
        /// for Business key under the Office TypeLib, and add-ins disabled.
        /// </summary>
        internal static void SeedExcel2013()
        {
            Registry.ClassesRoot.DeleteSubKeyTree(ExcelTypeLib, false);
            Registry.ClassesRoot.DeleteSubKeyTree(ExcelInteropRepair.OfficeTypeLibKey + @"\2.8", false);
            TestSupport.Set(Registry.ClassesRoot, ExcelTypeLib + @"\1.7\0\win32", "", "old");
            TestSupport.Set(Registry.ClassesRoot, ExcelTypeLib + @"\1.8\0\win64", "", "wrong");
            // Created empty after the delete above, so the script has a key to remove.
            Registry.ClassesRoot.CreateSubKey(ExcelInteropRepair.OfficeTypeLibKey + @"\2.8").Dispose();
            // Version 15.0 matches Excel2013, so the script removes this value.
            TestSupport.Set(Registry.CurrentUser, @"Software\Microsoft\Office\15.0\Excel\Security", "DisableAllAddins", 1);
        }

        /// <summary>
        /// Each call builds a new generator with its own logger, over the real registry and file
        /// system.
        /// </summary>
        internal static ScriptGeneratorService ScriptGenerator()
        {
            var logger = TestSupport.CreateLogger();
            return new ScriptGeneratorService(logger, new FileSystemService(logger), new RegistryWrap(), new EnvironmentBitnessService());
        }

        private static void DeleteValue(RegistryKey hive, string keyPath, string name)
        {
            using (var key = hive.OpenSubKey(keyPath, true))
            {
                key.DeleteValue(name, false);
                // Flush writes the change out before the service reads the key again through its
                // own registry handle.
                key.Flush();
            }
        }
    }
}
