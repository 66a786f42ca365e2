using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using UiPath.Integration.OfficeExtensions.Utils;

// ReSharper disable once CheckNamespace
namespace UiPath.Integration.OfficeExtensions.ExcelAddin
{
    /// <summary>
    /// Registers, repairs and removes the Excel add-in under CurrentUser and keeps its VSTO
    /// security inclusion entry in step with the add-in path.
    /// </summary>
    internal class ExcelAppService : IExcelAppService
    {
        public const string VstoSecurityInclusionKey = @"Software\Microsoft\VSTO\Security\Inclusion";
        public const string RegValueFriendlyName = "FriendlyName";
        public const string RegValueDescription = "Description";
        public const string RegValueManifest = "Manifest";
        public const string RegValueLoadBehavior = "LoadBehavior";
        public const string ExcelAddinKey = @"Software\Microsoft\Office\Excel\AddIns\UiPath.Integration.ExcelAddIn";

        private readonly ILogWriter _logWriter;
        private readonly IRegistry _registry;
        private readonly RegistryHelper _regHelper;

        public ExcelAppService(ILogWriter logWriter, IRegistry registry)
        {
            _logWriter = logWriter;
            _registry = registry;
            _regHelper = new RegistryHelper(_logWriter);
        }

        /// <summary>
        /// Check if Excel is installed or not
        /// </summary>
        /// <returns></returns>
        public bool IsExcelInstalled()
        {
            // no need to check different bitness as Office is installed as either x86 or x64
            using (var key = _registry.LocalMachine.OpenSubKey(@"Software\Classes\Excel.Application"))
            {
                // Only the presence of the class key is checked; its values are not read.
                return key != null;
            }
        }

        /// <summary>
        /// Registers the Excel add-in by creating registry keys under CurrentUser\Software\Microsoft\Office\Excel\AddIns\UiPath.Integration.ExcelAddIn.
        /// Using CurrentUser instead of LocalMachine is intentional, as generally software is installed using a user specific enbironment ($user and $programfiles variables in Studio scenario)
        /// At minimum, the FriendlyName, Description, Manifest and LoadBehavior values are added
        /// </summary>
        /// <param name="studioPath"></param>
        /// <param name="isRepairOnly"></param>
        /// <param name="addToInclusionList"></param>
        /// <returns></returns>
        public AddInRegisterBehavior RegisterExcelAddIn(string studioPath, bool isRepairOnly, bool addToInclusionList = true)
        {
            var vstoPath = Path.Combine(studioPath, ExcelAddinConstants.ExcelAddInFileName);
            _logWriter.Trace("UiPath ExcelAddIn path is " + vstoPath);

            var registerBehavior = AddInRegisterBehavior.Install;
            var key = _registry.CurrentUser.OpenSubKey(ExcelAddinKey, true);
            try
            {
                // A missing key with isRepairOnly set returns Repair without writing anything, and
                // the inclusion list is left untouched too.
                if (key == null)
                {
                    if (isRepairOnly)
                    {
                        _logWriter.Trace("Repair mode - Excel Addin not instaled - nothing to do");
                        return AddInRegisterBehavior.Repair; // stop here, we don't attempt a new install
                    }

                    _logWriter.Trace(@"Creating registry key Software\Microsoft\Office\Excel\AddIns\UiPath.Integration.ExcelAddIn");
                    key = _registry.CurrentUser.CreateSubKey(ExcelAddinKey);
                }
                else
                {
                    // An existing key means this call repairs rather than installs; its values are
                    // still overwritten below.
                    registerBehavior = AddInRegisterBehavior.Repair;
                }

                _regHelper.UpdateOrCreateRegistryValue(key, RegValueFriendlyName, ExcelAddinConstants.ExcelFriendlyNameValue, RegistryValueKind.String);
                _regHelper.UpdateOrCreateRegistryValue(key, RegValueDescription, ExcelAddinConstants.ExcelDescriptionValue, RegistryValueKind.String);
                // The "|vstolocal" suffix follows the VSTO manifest convention for loading the
                // add-in from its local path.
                _regHelper.UpdateOrCreateRegistryValue(key, RegValueManifest, vstoPath + "|vstolocal", RegistryValueKind.String);
                // LoadBehavior 3 is the Office value for an add-in that loads at startup and is
                // currently loaded.
                _regHelper.UpdateOrCreateRegistryValue(key, RegValueLoadBehavior, 3, RegistryValueKind.DWord);
            }
            finally
            {
                // Disposed in finally so the handle is released even when a value write throws.
                key?.Dispose();
            }

            _logWriter.Trace("Adding the add-in to the VSTO security inclusion list");

            // For security reasons, VSTO add-ins must be in the inclusion list, otherwise the user will get an "unzip and install the vsto" message
            if (addToInclusionList)
            {
                // Old entries for the same path are removed first, so repeated registrations leave
                // one entry instead of piling up entries with random GUID names.
                RemoveAddInFromInclusionList(studioPath);
                ExtractPublicKeyFromVstoAndAddToInclusionList(vstoPath);
            }

            return registerBehavior;
        }

        /// <summary>
        /// Removes the ExcelAddIn tree registry key and also removes the add-in from the inclusion list
        /// </summary>
        /// <param name="studioPath"></param>
        public void RemoveExcelAddIn(string studioPath)
        {
            // Passing false means a missing key does not throw, so removal is safe to repeat.
            _registry.CurrentUser.DeleteSubKeyTree(ExcelAddinKey, false);
            RemoveAddInFromInclusionList(studioPath);
        }

        /// <summary>
        /// Kills all processes that are named 'EXCEL' and are in the same user session
        /// </summary>
        public void KillExcelProcesses()
        {
            var processes = System.Diagnostics.Process.GetProcessesByName("EXCEL");
            // Only Excel processes in this tool's session are killed, so other users' sessions on
            // the same machine are left alone.
            var sessionId = -1;
            using (var thisProcess = System.Diagnostics.Process.GetCurrentProcess())
                sessionId = thisProcess.SessionId;

            foreach (var process in processes)
            {
                try
                {
                    if (process.SessionId == sessionId)
                    {
                        process.Kill();
                    }
                }
                finally
                {
                    // Every process handle is disposed, including those left running; an exception
                    // from Kill still propagates after disposal.
                    process?.Dispose();
                }
            }
        }

        /// <summary>
        /// Goes through security inclusion list and checks if there are any references to the our Excel Addin.
        /// If there are then removes them because we want to change the entry values (public key or Url)
        /// </summary>
        /// <param name="studioPath"></param>
        public void RemoveAddInFromInclusionList(string studioPath)
        {
            using (var key = _registry.CurrentUser.OpenSubKey(VstoSecurityInclusionKey, writable: true))
            {
                if (key == null)
                    return;

                foreach (var subKeyName in key.GetSubKeyNames())
                {
                    // key.Name holds the full path including the hive, which the path-based
                    // GetValue call below needs.
                    var currentKeyPath = key.Name + "\\" + subKeyName;

                    _logWriter.Trace("Checking inclusion key " + currentKeyPath);

                    var urlFromValue = _registry.GetValue(currentKeyPath, "Url", null) as string;
                    if (urlFromValue != null)
                    {
                        var publicKeyFromValue = _registry.GetValue(currentKeyPath, "PublicKey", null);
                        _logWriter.Trace($"Current RSA Key {publicKeyFromValue}");

                        _logWriter.Trace("Current url " + urlFromValue);
                        // Must build the same URL as
                        // ExtractPublicKeyFromVstoAndAddToInclusionList, or stale entries will not
                        // match; the comparison ignores case.
                        var urlShouldBe = @"file:///" + Path.Combine(studioPath, ExcelAddinConstants.ExcelAddInFileName);

                        if (urlFromValue.Equals(urlShouldBe, StringComparison.OrdinalIgnoreCase))
                        {
                            _logWriter.Trace("Removing existing inclusion entry for this url");
                            // Deleting during the loop is fine because GetSubKeyNames returned a
                            // copy of the names up front.
                            key.DeleteSubKeyTree(subKeyName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extracts and stores the public key from the existing Studio installation in the VSTO security inclusion list as a new entry, by using a random guid
        /// </summary>
        /// <param name="vstoPath"></param>
        private void ExtractPublicKeyFromVstoAndAddToInclusionList(string vstoPath)
        {
            var vstoFileContent = new XmlDocument();
            vstoFileContent.Load(vstoPath);

            // we must specify the xmlns, it would be identical to the one of the root element
            var namespaceManager = new XmlNamespaceManager(vstoFileContent.NameTable);
            // The prefix is arbitrary, but the URI must be the XML digital signature namespace or
            // the XPath matches nothing.
            namespaceManager.AddNamespace("ns", ExcelAddinConstants.NamespaceURL);
            var rsaKeyValueElement = vstoFileContent.SelectSingleNode("//ns:RSAKeyValue", namespaceManager);
            if (rsaKeyValueElement == null)
            {
                // Fails before any registry write, so a manifest without a key leaves no half-made
                // inclusion entry.
                throw new ExcelAddinSetupException("RSAKeyValue extracted from " + vstoPath + " is empty");
            }

            var rsaKeyValue = rsaKeyValueElement.OuterXml;
            _logWriter.Trace("RSAKeyValue is " + rsaKeyValue);

            // we want to add our own entry in the security inclusion list
            var guid = Guid.NewGuid();
            // A new GUID each time keeps the name unique; RemoveAddInFromInclusionList clears old
            // ones by URL.
            var keyPath = $@"{VstoSecurityInclusionKey}\{guid}";
            using (var key = _registry.CurrentUser.CreateSubKey(keyPath))
            {
                _regHelper.UpdateOrCreateRegistryValue(key, "PublicKey", rsaKeyValue, RegistryValueKind.String);
                _regHelper.UpdateOrCreateRegistryValue(key, "Url", "file:///" + vstoPath, RegistryValueKind.String);
            }
        }
    }
}
