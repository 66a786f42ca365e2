/*
 * Runs the Excel add-in executor against this user's and this machine's registry and this user's
 * certificate stores. Before each test, the constructor rebuilds the add-in folder and clears the
 * add-in, inclusion and uninstall keys. Each test then runs the executor in one of two ways:
 * in-process through BuildExecutor, with a FakeExcel handed to the checker, or as a separate
 * process through TestSupport.RunProgram, whose JSON output is searched for text and translation
 * tag. Install, Arguments and the store and registry readers at the end serve all the tests.
 * ExcelAddinCheckerTests drives the checker alone, with FakeExcel instances that differ in their
 * COM add-ins and install path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using UiPath.Integration.OfficeExtensions.ExcelAddin;
using UiPath.Integration.OfficeExtensions.Properties;
using UiPath.Integration.OfficeExtensions.Utils;
using UiPath.Integration.OfficeExtensions.Utils.CertificateStore;
using Xunit;

namespace UiPath.Integration.OfficeExtensions.Tests
{
    /// <summary>
    /// The add-in modes on this user's registry and certificate store, with an add-in folder that
    /// holds a manifest and a signed DLL.
    /// </summary>
    public class ExcelAddinTests
    {
        /// <summary>
        /// The constructor writes version 10.0.60910 here. The runtime test shows that this version
        /// lets install go ahead, while a missing key or 10.0.40000 makes install answer the
        /// runtime-missing error.
        /// </summary>
        private const string RuntimeKey = @"SOFTWARE\Microsoft\VSTO Runtime Setup\v4R";
        /// <summary>
        /// A per-user uninstall entry under a name of the tests' own. Only
        /// Install_AlreadyInstalledByUninstallDisplayName fills it, giving it the add-in's install
        /// name as DisplayName.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\ExcelAddinTests";
        /// <summary>
        /// The manifest holds only the signature's RSAKeyValue. The first install test expects the
        /// inclusion entry's PublicKey to be this element serialized on its own, with the inherited
        /// xmldsig namespace declared on it.
        /// </summary>
        private const string Manifest = @"<?xml version=""1.0"" encoding=""utf-8""?>
<assembly xmlns=""urn:schemas-microsoft-com:asm.v1"">
  <Signature xmlns=""http://www.w3.org/2000/09/xmldsig#"">
    <KeyInfo><KeyValue><RSAKeyValue><Modulus>AQAB</Modulus><Exponent>AQAB</Exponent></RSAKeyValue></KeyValue></KeyInfo>
  </Signature>
</assembly>";

        /// <summary>
        /// Passed as StudioPath in every run, both in-process and on the command line.
        /// </summary>
        private static readonly string AddInFolder = Path.Combine(TestSupport.WorkFolder, "addin");

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test.
        /// WriteAllText and File.Copy with overwrite true replace whatever an earlier test left
        /// behind.
        /// </summary>
        public ExcelAddinTests()
        {
            Directory.CreateDirectory(AddInFolder);
            File.WriteAllText(Path.Combine(AddInFolder, ExcelAddinConstants.ExcelAddInFileName), Manifest);
            // The add-in DLL is copied from the Data folder beside the test assembly. ResetSigner
            // later reads its signing certificate from this copy.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Signed.dll"),
                      Path.Combine(AddInFolder, ExcelAddinConstants.ExcelAddInDllName), true);

            // DeleteSubKeyTree with false does not throw when a key is already gone, so a fresh
            // registry also works.
            Registry.CurrentUser.DeleteSubKeyTree(ExcelAppService.ExcelAddinKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(ExcelAppService.VstoSecurityInclusionKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
            // Clearing the machine-wide key makes every test start out not machine-installed.
            // CheckIfInstalledOnly and MachineWideRegistration then create it themselves.
            Registry.LocalMachine.DeleteSubKeyTree(ExcelAppService.ExcelAddinKey, false);
            TestSupport.Set(Registry.LocalMachine, RuntimeKey, "Version", "10.0.60910");
        }

        [Fact]
        public void Install_RegistersAddInInclusionEntryAndSigningCertificate()
        {
            // The signer is put into this user's trusted roots, so its chain can be built and the
            // install is expected to copy it into TrustedPublisher.
            var signer = ResetSigner(trusted: true);

            var response = Install();

            // Assert.Equal compares the whole ExecutionResponse, that is its text, its level and
            // its translation tag.
            Assert.Equal(new ExecutionResponse(Resources.ExcelAddInSuccessfullyInstalled_ResponseMessage, "Information", "ExcelAddIn_SuccessfullyInstalled"), response);
            using (var key = Registry.CurrentUser.OpenSubKey(ExcelAppService.ExcelAddinKey))
            {
                Assert.Equal(ExcelAddinConstants.ExcelFriendlyNameValue, key.GetValue("FriendlyName"));
                Assert.Equal(ExcelAddinConstants.ExcelDescriptionValue, key.GetValue("Description"));
                // The Manifest value is the manifest's full path followed by the "|vstolocal"
                // suffix.
                Assert.Equal(Path.Combine(AddInFolder, ExcelAddinConstants.ExcelAddInFileName) + "|vstolocal", key.GetValue("Manifest"));
                // The registry value comes back as a boxed int, so it is compared with the int 3.
                Assert.Equal(3, key.GetValue("LoadBehavior"));
            }

            // Assert.Single requires exactly one subkey under the inclusion key, and gives back
            // its values.
            var entry = Assert.Single(InclusionEntries());
            Assert.Equal("<RSAKeyValue xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><Modulus>AQAB</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", entry["PublicKey"]);
            Assert.Single(TrustedPublishers(signer));
        }

        [Fact]
        public void Install_WithSignerOfUntrustedChain_ImportsNoCertificate()
        {
            // With the signer removed from the trusted roots, install still reports success, but
            // no certificate must reach TrustedPublisher.
            var signer = ResetSigner(trusted: false);

            Assert.Equal("ExcelAddIn_SuccessfullyInstalled", Install().Tag);
            Assert.Empty(TrustedPublishers(signer));
        }

        [Fact]
        public void Install_Twice_KeepsOneInclusionEntryAndAnswersRepaired()
        {
            Install();

            // The second run finds the add-in already registered, so it answers with the repaired
            // tag. It must not add a second inclusion entry.
            var response = Install();

            Assert.Equal("ExcelAddIn_SuccessfullyRepaired", response.Tag);
            Assert.Equal(Resources.ExcellAddInSuccessfullyRepaired_ResponseMessage, response.Text);
            Assert.Single(InclusionEntries());
        }

        [Fact]
        public void Repair_OfInstalledAddIn_AnswersRepairText()
        {
            Install();

            // This runs as a separate process, so the registry it changes is the one Install just
            // wrote. Its repair text is a different resource from the one a second Install answers
            // with, although both carry the same tag.
            var output = TestSupport.RunProgram("-ExcelAddin", "-StudioPath", AddInFolder, "-RepairOnly", "true");

            Assert.Contains($"\"text\":\"{Resources.ExcelAddInRepairSuccessful_ResponseMessage}\",\"translationtag\":\"ExcelAddIn_SuccessfullyRepaired\"", output);
        }

        [Fact]
        public void Remove_DeletesAddInKeyAndInclusionEntry()
        {
            Install();

            var output = TestSupport.RunProgram("-ExcelAddin", "-StudioPath", AddInFolder, "-Remove", "true");

            // The tag is matched exactly as the executor spells it.
            Assert.Contains("\"translationtag\":\"ExcelAddIn_SuccesfullyRemoved\"", output);
            Assert.Null(Registry.CurrentUser.OpenSubKey(ExcelAppService.ExcelAddinKey));
            Assert.Empty(InclusionEntries());
        }

        [Fact]
        public void CheckIfInstalledOnly_AnswersWhereTheAddInIsRegistered()
        {
            // A local function, so each call starts a new process and reads the registry as it is
            // at that moment.
            string Check() => TestSupport.RunProgram("-ExcelAddin", "-StudioPath", AddInFolder, "-CheckIfInstalledOnly", "true");

            // With neither registration present, the answer text is empty.
            Assert.Contains("\"text\":\"\"", Check());
            Install();
            Assert.Contains("\"text\":\"UserInstalled\"", Check());
            // Once the machine-wide key exists, MachineInstalled is reported even though the
            // per-user key written by Install is still there.
            Registry.LocalMachine.CreateSubKey(ExcelAppService.ExcelAddinKey).Dispose();
            Assert.Contains("\"text\":\"MachineInstalled\"", Check());
        }

        [Fact]
        public void Execute_WithEmptyStudioPath_AnswersStudioPathError()
        {
            // No Excel is given. The expected answer is the StudioPath error, not the
            // Excel-not-installed one, so the empty path is reported without Excel being reached.
            var response = BuildExecutor(null).Execute(new Dictionary<string, string> { { "ExcelAddin", "true" }, { "StudioPath", "" } });

            Assert.Equal(new ExecutionResponse(Resources.EmptyStudioPath_ExceptionMessage, "Error", "ExcelAddIn_StudioPathException"), response);
        }

        [Fact]
        public void Runtime_MissingOrTooOld_StopsInstallButNotRepair()
        {
            // Deleting the whole runtime setup key covers the missing-runtime case. The next step
            // covers a runtime that is present but older.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\VSTO Runtime Setup", false);
            Assert.Equal("ExcelAddIn_RuntimeMissingException", Install().Tag);

            TestSupport.Set(Registry.LocalMachine, RuntimeKey, "Version", "10.0.40000");
            Assert.Equal("ExcelAddIn_RuntimeMissingException", Install().Tag);

            // Repair is run with no Excel and with the runtime still too old. It still answers
            // repaired, and it writes no per-user add-in key.
            var repair = BuildExecutor(null).Execute(Arguments(("RepairOnly", "true")));
            Assert.Equal("ExcelAddIn_SuccessfullyRepaired", repair.Tag);
            Assert.Null(Registry.CurrentUser.OpenSubKey(ExcelAppService.ExcelAddinKey));
        }

        [Fact]
        public void Install_AlreadyInstalledByUninstallDisplayName_AnswersError()
        {
            // Only the DisplayName under the uninstall key is seeded. Matching it is enough to
            // make install stop.
            TestSupport.Set(Registry.CurrentUser, UninstallKey, "DisplayName", ExcelAddinExecutor.ExcelAddInInstallName);

            var response = Install();

            // The expected text is the resource with the install name put into its placeholder.
            Assert.Equal(new ExecutionResponse(string.Format(Resources.ExcelAddInAlreadyInstalled_ResponseMessage, ExcelAddinExecutor.ExcelAddInInstallName), "Error", "ExcelAddIn_PreviouslyInstalledManually"), response);
        }

        [Fact]
        public void MachineWideRegistration_IsLeftAlone()
        {
            // Creating the machine-wide key is enough to make even Remove stop. It answers with an
            // information message and leaves the key in place.
            Registry.LocalMachine.CreateSubKey(ExcelAppService.ExcelAddinKey).Dispose();

            var response = BuildExecutor(null).Execute(Arguments(("Remove", "true")));

            Assert.Equal(new ExecutionResponse(Resources.ExcelAddInDeployedByMSI_ResponseMessage, "Information", "ExcelAddIn_InstalledUnderLocalMachine"), response);
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(ExcelAppService.ExcelAddinKey));
        }

        [Fact]
        public void Install_ManifestWithoutRsaKeyValue_AnswersErrorAndWritesNoInclusionEntry()
        {
            var manifest = Path.Combine(AddInFolder, ExcelAddinConstants.ExcelAddInFileName);
            // The manifest is overwritten with one that has no signature at all.
            File.WriteAllText(manifest, "<assembly xmlns=\"urn:schemas-microsoft-com:asm.v1\" />");

            var response = Install();

            // The two-argument ExecutionResponse carries no translation tag. The text names the
            // manifest path.
            Assert.Equal(new ExecutionResponse("RSAKeyValue extracted from " + manifest + " is empty", "Error"), response);
            Assert.Empty(InclusionEntries());
        }

        [Fact]
        public void Execute_WithFlagThatIsNotTrueOrFalse_Throws()
        {
            // A flag value that is neither true nor false escapes as a FormatException instead of
            // being turned into an error response.
            Assert.Throws<FormatException>(() => BuildExecutor(null).Execute(Arguments(("Remove", "yes"))));
        }

        /// <summary>
        /// The fake Excel reports the add-in by its description and as connected, so the check
        /// after installing succeeds. Arguments with no extra flags selects plain install.
        /// </summary>
        private static ExecutionResponse Install()
        {
            var excel = new FakeExcel().WithAddIn(ExcelAddinConstants.ExcelDescriptionValue, true);
            return BuildExecutor(excel).Execute(Arguments());
        }

        /// <summary>
        /// Built as Program builds it, with an Excel of the test's own.
        /// </summary>
        private static ExcelAddinExecutor BuildExecutor(FakeExcel excel)
        {
            // A single log writer is shared by every service. The certificate helper works on the
            // same current-user TrustedPublisher store that TrustedPublishers reads.
            var logWriter = TestSupport.CreateLogWriter();
            var certificateHelper = new CertificateHelper(logWriter, new X509StoreWrap("TrustedPublisher", StoreLocation.CurrentUser));
            return new ExcelAddinExecutor(new ExcelAppService(logWriter, new RegistryWrap()),
                                          new VstoService(logWriter, new RegistryWrap()),
                                          logWriter,
                                          certificateHelper,
                                          new ExcelAddinChecker(logWriter, new FakeExcelFactory(excel), new RegistryWrap()),
                                          new ApplicationChecker(new RegistryWrap(), new EnvironmentBitnessService()));
        }

        /// <summary>
        /// The add-in DLL's self-signed signer, taken out of TrustedPublisher and put into or out of
        /// this user's trusted roots.
        /// </summary>
        private static X509Certificate2 ResetSigner(bool trusted)
        {
            // CreateFromSignedFile reads the certificate that signed the DLL. Wrapping it in
            // X509Certificate2 gives the Thumbprint and the store operations used below.
            var signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(Path.Combine(AddInFolder, ExcelAddinConstants.ExcelAddInDllName)));
            using (var publishers = new X509Store("TrustedPublisher", StoreLocation.CurrentUser))
            using (var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                // The signer is taken out of TrustedPublisher first, so a certificate found there
                // afterwards can only come from the install under test.
                publishers.Open(OpenFlags.ReadWrite);
                publishers.Remove(signer);
                roots.Open(OpenFlags.ReadWrite);
                if (trusted)
                {
                    roots.Add(signer);
                }
                else
                {
                    roots.Remove(signer);
                }
            }

            return signer;
        }

        private static X509Certificate2Collection TrustedPublishers(X509Certificate2 signer)
        {
            // Find is called with validOnly false, so the certificate is counted whether or not
            // its chain validates.
            using (var store = new X509Store("TrustedPublisher", StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Find(X509FindType.FindByThumbprint, signer.Thumbprint, false);
            }
        }

        private static Dictionary<string, string> Arguments(params (string Name, string Value)[] flags)
        {
            // ExcelAddin and StudioPath are always present. Passing one of them again as a flag
            // makes Add throw on the duplicate key.
            var arguments = new Dictionary<string, string> { { "ExcelAddin", "true" }, { "StudioPath", AddInFolder } };
            foreach (var flag in flags)
            {
                arguments.Add(flag.Name, flag.Value);
            }

            return arguments;
        }

        /// <summary>
        /// Gives back one dictionary of value names and values for each subkey of the inclusion
        /// key, and an empty list when the key itself is missing.
        /// </summary>
        private static List<Dictionary<string, object>> InclusionEntries()
        {
            using (var inclusion = Registry.CurrentUser.OpenSubKey(ExcelAppService.VstoSecurityInclusionKey))
            {
                // ToList runs the query inside the using block. A lazy query would open subkeys
                // only after the inclusion key had been disposed.
                return inclusion?.GetSubKeyNames()
                                 .Select(name =>
                                 {
                                     using (var entry = inclusion.OpenSubKey(name))
                                     {
                                         return entry.GetValueNames().ToDictionary(x => x, x => entry.GetValue(x));
                                     }
                                 })
                                 .ToList() ?? new List<Dictionary<string, object>>();
            }
        }
    }

    /// <summary>
    /// Calls StartExcelAndCheckAddInConnection directly. A FakeExcel decides which COM add-ins
    /// Excel reports, where it is installed, or whether it starts at all.
    /// </summary>
    public class ExcelAddinCheckerTests
    {
        private static readonly string Description = ExcelAddinConstants.ExcelDescriptionValue;

        [Fact]
        public void ExcelWithoutComAddIns_CannotBeCheckedAndIsQuit()
        {
            // With no COM add-ins, the check answers false instead of throwing, and Excel is still
            // quit.
            var excel = new FakeExcel();

            Assert.False(Check(excel));
            Assert.True(excel.QuitCalled);
        }

        [Fact]
        public void AddInMissingOrNotConnected_Throws()
        {
            // One Excel lacks an add-in with the expected description, and the other has it but
            // disconnected. Both must throw the same tag.
            var missing = new FakeExcel().WithAddIn("Another add-in", true);
            var notConnected = new FakeExcel().WithAddIn(Description, false);

            foreach (var excel in new[] { missing, notConnected })
            {
                var exception = Assert.Throws<ExcelAddinSetupException>(() => Check(excel));
                Assert.Equal("ExcelAddIn_InstallationFailedOrAddInDisabledBySystem", exception.Tag);
                // Quit is expected even on the path that throws.
                Assert.True(excel.QuitCalled);
            }
        }

        [Fact]
        public void ConnectedAddIn_IsChecked()
        {
            // The disconnected add-in that comes first is skipped. Only the one whose Description
            // matches counts.
            Assert.True(Check(new FakeExcel().WithAddIn("Another add-in", false).WithAddIn(Description, true)));
        }

        [Fact]
        public void ExcelUnderWindowsApps_Throws()
        {
            var programFiles = Path.Combine(TestSupport.WorkFolder, "ProgramFiles");
            // ProgramW6432 is a process-wide variable, so its old value is saved here and put back
            // in finally. Otherwise it would leak into later tests.
            var original = Environment.GetEnvironmentVariable("ProgramW6432");
            Environment.SetEnvironmentVariable("ProgramW6432", programFiles);
            try
            {
                // The Excel path lies under the redirected ProgramW6432 folder's WindowsApps
                // subfolder. The check must treat that as a Store install.
                var excel = new FakeExcel { Path = Path.Combine(programFiles, "WindowsApps", "Office") }.WithAddIn(Description, true);

                var exception = Assert.Throws<ExcelAddinSetupException>(() => Check(excel));

                Assert.Equal("ExcelAddIn_ExcelWindowsStoreDetected", exception.Tag);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ProgramW6432", original);
            }
        }

        [Fact]
        public void ExcelThatCannotBeStarted_Throws()
        {
            // A factory given null Excel stands for an Excel that cannot be started. It yields
            // both the not-installed message and its tag.
            var exception = Assert.Throws<ExcelAddinSetupException>(() => Check(null));

            Assert.Equal(Resources.ExcelNotInstalled_ExceptionMessage, exception.Message);
            Assert.Equal("ExcelAddIn_ExcelNotInstalledOrInteropNotWorking", exception.Tag);
        }

        private static bool Check(FakeExcel excel)
        {
            // A new checker and log writer are built for each call, so no state is carried over
            // between checks.
            return new ExcelAddinChecker(TestSupport.CreateLogWriter(), new FakeExcelFactory(excel), new RegistryWrap())
                .StartExcelAndCheckAddInConnection();
        }
    }
}
