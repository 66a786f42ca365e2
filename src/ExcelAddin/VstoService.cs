/*
 * Looks for a VSTO runtime of version 10.0.50325 or later in the local machine registry. It probes
 * four setup keys in turn and returns true at the first key whose Version value parses and meets
 * the threshold. It returns false when no key qualifies.
 */
using System;

namespace UiPath.Integration.OfficeExtensions.ExcelAddin
{
    using UiPath.Integration.OfficeExtensions.Utils;

    internal class VstoService : IVstoService
    {
        private readonly ILogWriter _logWriter;
        private readonly IRegistry _registry;

        public VstoService(ILogWriter logWriter, IRegistry registry)
        {
            _logWriter = logWriter;
            _registry = registry;
        }

        // Validates if a sufficient VSTO runtime version is installed
        public bool CheckVstoRuntime()
        {
            var regkey32Bit32On64 = @"SOFTWARE\Microsoft\VSTO Runtime Setup\v4R";
            var regkey32Bit32OnOther = @"SOFTWARE\Microsoft\VSTO Runtime Setup\v4";
            var regkey64Bit32On64 = @"SOFTWARE\Wow6432Node\Microsoft\VSTO Runtime Setup\v4R";
            var regkey64Bit32OnOther = @"SOFTWARE\Wow6432Node\Microsoft\VSTO Runtime Setup\v4";

            // The search keeps going past keys that are missing, unparsable or too old, so one
            // qualifying key in any position is enough.
            var allKeys = new[] { regkey32Bit32On64, regkey32Bit32OnOther, regkey64Bit32On64, regkey64Bit32OnOther };

            foreach (var key in allKeys)
            {
                // The using declaration disposes each key at the end of its loop pass, including
                // on the early return.
                using var runtimeKey = _registry.LocalMachine.OpenSubKey(key);
                if (runtimeKey != null)
                {
                    _logWriter.Trace("Found VSTO registry key " + key);
                    // The as-cast yields null for a missing or non-string value. TryParse then
                    // fails and the key is skipped instead of throwing.
                    var version = runtimeKey.GetValue("Version") as string;
                    _logWriter.Trace("VSTO runtime version is " + version);
                    // Compared as version numbers, so "9.0.0" ranks below "10.0.50325".
                    if (Version.TryParse(version, out var installedVersion) && installedVersion >= new Version(10, 0, 50325))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
