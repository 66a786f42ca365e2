/*
 * Finds installed Office applications and reads their version and bitness. The executable path
 * comes from the default value of the app's App Paths key in HKLM; the version is the file's major
 * version cast to OfficeVersion; the bitness comes from the machine field of the PE header, read
 * directly from the file. GetInfoForOfficeApplications probes every app in the map and, when
 * detection fails, adds a placeholder entry instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal class OfficeAppLookupService : IOfficeAppLookupService
    {
        private readonly IRegistry _registry;
        private readonly ILoggerService _loggerService;

        [DllImport("kernel32.dll", EntryPoint = "GetBinaryType")]
        private static extern bool GetBinaryType(string lpApplicationName, out uint lpBinaryType);

        /// <summary>
        /// Each entry is an app to probe and the App Paths subkey that holds its path; registry key
        /// names are case-insensitive, so the mixed casing does not matter.
        /// </summary>
        private readonly Dictionary<OfficeAppType, string> _officeAppTypeToExeMap = new()
        {
            { OfficeAppType.Excel, "excel.exe" },
            { OfficeAppType.Outlook, "outlook.exe" },
            { OfficeAppType.Word, "Winword.exe" },
            { OfficeAppType.PowerPoint, "powerpnt.exe" }
        };

        public OfficeAppLookupService(IRegistry registry, ILoggerService loggerService)
        {
            _registry = registry;
            _loggerService = loggerService;
        }

        /// <summary>
        /// Without an explicit path the registry is used, which throws RepairActionException when
        /// no path is registered. Errors reading the file itself also reach the caller.
        /// </summary>
        public OfficeAppInfo GetAppInfo(OfficeAppType appType, string? exePath = null)
        {
            if (string.IsNullOrEmpty(exePath))
            {
                exePath = GetExeLocationFromRegistry(appType);
            }

            return GetAppInfoFromExecutable(appType, exePath);
        }

        public IEnumerable<OfficeAppInfo> GetInfoForOfficeApplications()
        {
            var appInfos = new List<OfficeAppInfo>();
            foreach (var appTypeToExe in _officeAppTypeToExeMap)
            {
                try
                {
                    // The registry path is passed in, so GetAppInfo does not look it up a second
                    // time.
                    var appInfo = GetAppInfo(appTypeToExe.Key, GetAppPathFromRegistry(appTypeToExe.Value));
                    appInfos.Add(appInfo);
                }
                catch (Exception e)
                {
                    _loggerService.TraceWarning($"OfficeRepairExecutor - failed to auto-detect Office install path or version: {e}");
                    // The placeholder has no InstallPath and assumes
                    // OfficeVersion.Office2016_2019_2021_365 and x64, so the list always has one
                    // entry per mapped app.
                    appInfos.Add(GetNullPathOfficeInfoFor(appTypeToExe.Key));
                }
            }

            return appInfos;
        }

        private static OfficeAppInfo GetNullPathOfficeInfoFor(OfficeAppType appType)
        {
            return new OfficeAppInfo(appType) { Version = OfficeVersion.Office2016_2019_2021_365, Bitness = OfficeBitness.x64 };
        }

        private string GetExeLocationFromRegistry(OfficeAppType appType)
        {
            return GetAppPathFromRegistry(_officeAppTypeToExeMap[appType]);
        }

        private OfficeAppInfo GetAppInfoFromExecutable(OfficeAppType appType, string exePath)
        {
            // Throws when the file does not exist, before the binary type is checked.
            var versionInfo = FileVersionInfo.GetVersionInfo(exePath);
            var binaryType = GetBinaryType(exePath);
            // A null result, for a file the reader cannot classify, also fails this check.
            if (binaryType != BinaryType.SCS_32BIT_BINARY && binaryType != BinaryType.SCS_64BIT_BINARY)
            {
                throw new RepairActionException("Wrong binary type for: " + exePath);
            }

            var appInfo = new OfficeAppInfo(appType);
            // Only a major version equal to a defined OfficeVersion value is accepted: a major
            // part of 16 passes only if some member has value 16.
            if (!Enum.IsDefined(typeof(OfficeVersion), versionInfo.FileMajorPart))
            {
                throw new RepairActionException("Unknown Office version:" + versionInfo.ProductVersion);
            }

            appInfo.Version = (OfficeVersion)versionInfo.FileMajorPart;
            appInfo.Bitness = binaryType == BinaryType.SCS_32BIT_BINARY ? OfficeBitness.x86 : OfficeBitness.x64;
            appInfo.InstallPath = exePath;
            return appInfo;
        }

        private string GetAppPathFromRegistry(string appName)
        {
            string? exePath = null;
            using var registryKey = _registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + appName);
            if (registryKey != null)
            {
                // The empty name reads the key's default value; a value that is not a string
                // becomes null and leads to the exception below.
                exePath = registryKey.GetValue("") as string;
            }

            if (exePath == null)
            {
                throw new RepairActionException("Could not determine executable path for " + appName);
            }

            return exePath;
        }

        /// <summary>
        /// Reads the PE header by hand: the int at offset 0x3C gives the header offset, the next
        /// four bytes must be the PE signature, and the following two bytes are the machine field.
        /// Returns null for short files, a missing signature or any other machine.
        /// </summary>
        private static BinaryType? GetBinaryType(string path)
        {
            // SCS_32BIT_BINARY: A 32-bit Windows-based application
            // SCS_DOS_BINARY: An MS-DOS – based application
            // SCS_WOW_BINARY: A 16-bit Windows-based application
            // SCS_PIF_BINARY: A PIF file that executes an MS-DOS – based application
            // SCS_POSIX_BINARY: A POSIX – based application
            // SCS_OS216_BINARY: A 16-bit OS/2-based application
            // SCS_64BIT_BINARY: A 64-bit Windows-based application.

            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                fs.Seek(0x3c, SeekOrigin.Begin);
                using (var br = new BinaryReader(fs))
                {
                    // Seeking past the end does not throw, so each read is preceded by a length
                    // check to avoid EndOfStreamException on short files.
                    if (fs.Position + 4 > fs.Length) return null;

                    var peOffset = br.ReadInt32();
                    fs.Seek(peOffset, SeekOrigin.Begin);
                    if (fs.Position + 4 > fs.Length) return null;

                    if (br.ReadUInt32() != 0x00004550) return null;

                    if (fs.Position + 2 > fs.Length) return null;

                    // 0x14c is the x86 machine value and 0x8664 the x64 one; others, such as
                    // ARM64, give null and are then rejected.
                    switch (br.ReadUInt16())
                    {
                        case 0x14c:
                            return BinaryType.SCS_32BIT_BINARY;
                        case 0x8664:
                            return BinaryType.SCS_64BIT_BINARY;
                        default:
                            return null;
                    }
                }
            }
        }

        /// <summary>
        /// Values mirror the Win32 SCS_* constants, but only the 32-bit and 64-bit members are ever
        /// produced by the reader above.
        /// </summary>
        private enum BinaryType : uint
        {
            SCS_32BIT_BINARY = 0, // A 32-bit Windows-based application
            SCS_64BIT_BINARY = 6, // A 64-bit Windows-based application
            SCS_DOS_BINARY = 1,   // An MS-DOS − based application
            SCS_OS216_BINARY = 5, // A 16-bit OS/2-based application
            SCS_PIF_BINARY = 3,   // A PIF file that executes an MS-DOS based application
            SCS_POSIX_BINARY = 4, // A POSIX  based application
            SCS_WOW_BINARY = 2    // A 16-bit Windows-based application
        }
    }
}
