/*
 * Tests the Office Repair services against the live registry, the file system and a PE file in the
 * test's Data folder. The lookup tests clear or seed App Paths keys and give the lookup service
 * copies of one x86 executable, some with patched bytes, so version and bitness come from the
 * file's headers. The other tests check the planned repair steps, enum descriptions, the
 * configuration round trip and the backup listing, using state shared through TestSupport and
 * OfficeRepairTests.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using UiPath.Integration.OfficeExtensions.OfficeRepair;
using UiPath.Integration.OfficeExtensions.OfficeRepair.Models;
using UiPath.Integration.OfficeExtensions.OfficeRepair.Services;
using UiPath.Integration.OfficeExtensions.Utils;
using Xunit;

namespace UiPath.Integration.OfficeExtensions.Tests
{
    /// <summary>
    /// The services behind the Office Repair window's jobs, built as the window builds them.
    /// </summary>
    public class OfficeRepairWindowServicesTests
    {
        /// <summary>
        /// This path is under HKEY_LOCAL_MACHINE, and each executable's name is appended straight
        /// onto it, so the trailing backslash is required.
        /// </summary>
        private const string AppPaths = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";

        /// <summary>
        /// A PE file for x86 whose file version is 16.0.0.0.
        /// </summary>
        private static readonly string Office16X86 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Signed.dll");

        private readonly ILoggerService _logger = TestSupport.CreateLogger();

        [Fact]
        public void GetInfoForOfficeApplications_ReadsAppPathsAndFallsBackForMissingApps()
        {
            // Clearing every app's key first makes the result independent of the Office installed
            // on the machine. Passing false stops DeleteSubKeyTree from throwing when a key is
            // already absent.
            foreach (var exe in new[] { "excel.exe", "outlook.exe", "Winword.exe", "powerpnt.exe" })
            {
                Registry.LocalMachine.DeleteSubKeyTree(AppPaths + exe, false);
            }

            // The empty name sets the key's default value, which is where this test stores Excel's
            // executable path.
            TestSupport.Set(Registry.LocalMachine, AppPaths + "excel.exe", "", Office16X86);

            var infos = new OfficeAppLookupService(new RegistryWrap(), _logger).GetInfoForOfficeApplications().ToList();

            // The expected order is Excel, Outlook, Word, PowerPoint, which is not the order in
            // which the keys were cleared.
            Assert.Equal(new[] { OfficeAppType.Excel, OfficeAppType.Outlook, OfficeAppType.Word, OfficeAppType.PowerPoint }, infos.Select(x => x.AppType).ToArray());
            Assert.Equal((OfficeVersion.Office2016_2019_2021_365, OfficeBitness.x86, Office16X86), (infos[0].Version, infos[0].Bitness, infos[0].InstallPath));
            // Apps without a key still get an entry, and the asserted fallback is the 2016–365
            // version, x64 and a null install path.
            Assert.All(infos.Skip(1), x => Assert.Equal((OfficeVersion.Office2016_2019_2021_365, OfficeBitness.x64, (string)null), (x.Version, x.Bitness, x.InstallPath)));
        }

        [Fact]
        public void GetAppInfo_ReadsVersionAndBitnessFromTheExecutable()
        {
            // Overwrites the two bytes four past the PE header offset, just after the PE
            // signature, where the PE format keeps the machine type. The assertion below expects
            // these bytes to read as x64.
            var office16X64 = Patched("x64.dll", peOffset => (peOffset + 4, new byte[] { 0x64, 0x86 }));
            var lookup = new OfficeAppLookupService(new RegistryWrap(), _logger);

            var x86 = lookup.GetAppInfo(OfficeAppType.Word, Office16X86);
            var x64 = lookup.GetAppInfo(OfficeAppType.Word, office16X64);

            Assert.Equal((OfficeAppType.Word, OfficeVersion.Office2016_2019_2021_365, OfficeBitness.x86, Office16X86), (x86.AppType, x86.Version, x86.Bitness, x86.InstallPath));
            Assert.Equal((OfficeVersion.Office2016_2019_2021_365, OfficeBitness.x64), (x64.Version, x64.Bitness));
        }

        [Fact]
        public void GetAppInfo_RejectsFilesThatAreNotOfficeExecutables()
        {
            var text = Path.Combine(TestSupport.WorkFolder, "notes.txt");
            File.WriteAllText(text, "not an executable");
            var version99 = Patched("v99.dll", _ =>
            {
                // Locates the fixed-file-info signature in the unpatched bytes and ignores the PE
                // offset the lambda is given. The two bytes ten past the signature are replaced,
                // so the file reports a version the lookup doesn't know.
                var fixedFileInfo = FindBytes(File.ReadAllBytes(Office16X86), new byte[] { 0xBD, 0x04, 0xEF, 0xFE });
                return (fixedFileInfo + 10, new byte[] { 99, 0 });
            });
            var lookup = new OfficeAppLookupService(new RegistryWrap(), _logger);

            // The text file fails the binary-type check, and the message must end with the exact
            // path.
            Assert.Equal("Wrong binary type for: " + text, Assert.Throws<RepairActionException>(() => lookup.GetAppInfo(OfficeAppType.Excel, text)).Message);
            Assert.StartsWith("Unknown Office version:", Assert.Throws<RepairActionException>(() => lookup.GetAppInfo(OfficeAppType.Excel, version99)).Message);
        }

        [Fact]
        public void GetUserFriendlyStepsFor_ListsThePlannedChanges()
        {
            OfficeRepairTests.SeedExcel2013();

            var steps = OfficeRepairTests.ScriptGenerator().GetUserFriendlyStepsFor(OfficeRepairTests.Excel2013);

            var typeLib = @"HKEY_CLASSES_ROOT\TypeLib\{00020813-0000-0000-C000-000000000046}";
            // Both sides are lower-cased, so paths compare without regard to case, but the steps
            // must still come in this order.
            Assert.Equal(new[]
                         {
                             $@"Deleting registry key: {typeLib}\1.7",
                             $@"Deleting registry key: {typeLib}\1.8\0\Win64",
                             $@"Creating registry key: {typeLib}\1.8\0\Win32",
                             $@"Setting registry value for key: {typeLib}\1.8\0\Win32\ to C:\Office\EXCEL.EXE",
                             @"Deleting registry key: HKEY_CLASSES_ROOT\TypeLib\{2DF8D04C-5BFA-101B-BDE5-00AA0044DE52}\2.8",
                             @"Deleting registry value DisableAllAddins stored under HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Excel\Security"
                         }.Select(x => x.ToLowerInvariant()),
                         steps.Select(x => x.ToLowerInvariant()));
        }

        [Fact]
        public void GetDescription_GivesTheComboBoxTextOrTheNameOfAnUndefinedValue()
        {
            Assert.Equal(Properties.Resources.Enum_Office2013, OfficeVersion.Office2013.GetDescription());
            // 13 is not a defined member, so the description falls back to the number as text.
            Assert.Equal("13", ((OfficeVersion)13).GetDescription());
        }

        [Fact]
        public void PersistedConfiguration_LoadsBackAsRunRepairReadsIt()
        {
            var file = Path.Combine(TestSupport.WorkFolder, "exported.json");
            var loader = new ConfigurationLoaderService(new JsonSerializerService(_logger), new FileSystemService(_logger));
            loader.Persist(new ApplyFixConfigurationModel
                           {
                               AppInfos = new[] { OfficeRepairTests.Excel2013 },
                               OfficeBitness = OfficeBitness.x86,
                               OfficeVersion = OfficeVersion.Office2013
                           },
                           file);

            var loaded = loader.Load(file);

            var appInfo = Assert.Single(loaded.AppInfos);
            Assert.Equal((OfficeAppType.Excel, OfficeVersion.Office2013, OfficeBitness.x86, @"C:\Office\EXCEL.EXE"), (appInfo.AppType, appInfo.Version, appInfo.Bitness, appInfo.InstallPath));
            Assert.Equal((OfficeBitness.x86, OfficeVersion.Office2013), (loaded.OfficeBitness, loaded.OfficeVersion));
        }

        [Fact]
        public void ListBackups_ReadsDescriptorsAndLeavesOutUnreadableOnes()
        {
            // Creating the folder first lets the recursive delete succeed on a fresh machine,
            // which leaves only the two backups made below.
            var backups = TestSupport.BackupFolder;
            Directory.CreateDirectory(backups);
            Directory.Delete(backups, true);
            Directory.CreateDirectory(Path.Combine(backups, "good"));
            Directory.CreateDirectory(Path.Combine(backups, "bad"));
            var created = new DateTime(2024, 1, 31, 14, 5, 9);
            var serializer = new JsonSerializerService(_logger);
            File.WriteAllText(Path.Combine(backups, "good", "good.json"), serializer.Serialize(new BackupModel { CreationDate = created, ContainingFiles = new[] { "a.reg" } }));
            // This descriptor can't be parsed, so the listing must skip it rather than fail, which
            // leaves the single good backup.
            File.WriteAllText(Path.Combine(backups, "bad", "bad.json"), "{ not json");

            var listed = TestSupport.CreateBackupService().ListBackups();

            var backup = Assert.Single(listed);
            Assert.Equal("Repair 2024-01-31 14:05:09", backup.Name);
            Assert.Equal(new[] { "a.reg" }, backup.ContainingFiles);
        }

        /// <summary>
        /// A copy of the x86 file with some bytes changed at an offset found from its PE header
        /// offset.
        /// </summary>
        private static string Patched(string name, Func<int, (int Offset, byte[] Bytes)> patch)
        {
            var bytes = File.ReadAllBytes(Office16X86);
            // The int at offset 0x3C of the DOS header is the PE header offset, and it is passed
            // to the patch function.
            var (offset, replacement) = patch(BitConverter.ToInt32(bytes, 0x3C));
            replacement.CopyTo(bytes, offset);
            var path = Path.Combine(TestSupport.WorkFolder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static int FindBytes(byte[] bytes, byte[] pattern)
        {
            // Tries each start index in turn and returns the first match. First throws when there
            // is no match, so a missing signature fails the test.
            return Enumerable.Range(0, bytes.Length - pattern.Length).First(i => pattern.SequenceEqual(bytes.Skip(i).Take(pattern.Length)));
        }
    }
}
