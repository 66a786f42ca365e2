// Stand-in for Windows' reg.exe (the verbs EXPORT and import) and regedit.exe (one file: import
// it), which the Office repair runs to back up, apply and restore .reg scripts. It acts on the
// registry that Mono keeps for this user and machine, with the .reg syntax that the repair writes:
// [key], [-key], @="...", "name"="...", "name"=dword:XXXXXXXX and "name"=-, with string and DWORD
// values. The scripts reg and regedit in stubs/commands run it under Mono.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Reg
{
    public static class Program
    {
        private const string Header = "Windows Registry Editor Version 5.00";

        private static readonly Dictionary<string, RegistryKey> Hives = new Dictionary<string, RegistryKey>(StringComparer.OrdinalIgnoreCase)
        {
            { "HKEY_CLASSES_ROOT", Registry.ClassesRoot },
            { "HKEY_CURRENT_USER", Registry.CurrentUser },
            { "HKEY_LOCAL_MACHINE", Registry.LocalMachine },
            { "HKEY_USERS", Registry.Users },
            { "HKEY_CURRENT_CONFIG", Registry.CurrentConfig }
        };

        /// <summary>
        /// A value line: "name" or @, then =, then a quoted string, dword:XXXXXXXX or - (delete).
        /// </summary>
        private static readonly Regex ValueLine = new Regex(@"^(@|""((?:[^""\\]|\\.)*)"")=(?:""((?:[^""\\]|\\.)*)""|dword:([0-9a-fA-F]{1,8})|(-))$");

        public static int Main(string[] args)
        {
            try
            {
                if (args.Length == 3 && args[0].Equals("export", StringComparison.OrdinalIgnoreCase))
                {
                    Export(args[1], args[2]);
                    return 0;
                }

                if (args.Length == 2 && args[0].Equals("import", StringComparison.OrdinalIgnoreCase))
                {
                    Import(args[1]);
                    return 0;
                }

                Console.Error.WriteLine("ERROR: Invalid syntax. Use EXPORT <key> <file> or IMPORT <file>.");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ERROR: " + e.Message);
            }

            return 1;
        }

        private static void Export(string keyName, string fileName)
        {
            var text = new StringBuilder();
            text.AppendLine(Header);
            text.AppendLine();
            using (var key = OpenKey(keyName, false))
            {
                if (key == null)
                {
                    throw new InvalidOperationException("The system was unable to find the specified registry key: " + keyName);
                }

                ExportKey(key, keyName.TrimEnd('\\'), text);
            }

            // Writes the file with File.WriteAllText's default UTF-8 encoding, whereas reg.exe
            // EXPORT writes UTF-16 (Unicode) text.
            File.WriteAllText(fileName, text.ToString());
        }

        private static void ExportKey(RegistryKey key, string keyName, StringBuilder text)
        {
            text.AppendLine($"[{keyName}]");
            foreach (var valueName in key.GetValueNames())
            {
                var name = valueName == string.Empty ? "@" : $"\"{Escape(valueName)}\"";
                // Only String and DWord values are exported, and values of any other kind are
                // silently skipped. reg.exe EXPORT writes every kind, using hex forms for binary,
                // expandable and multi-string data.
                switch (key.GetValueKind(valueName))
                {
                    case RegistryValueKind.String:
                        text.AppendLine($"{name}=\"{Escape((string)key.GetValue(valueName))}\"");
                        break;
                    case RegistryValueKind.DWord:
                        text.AppendLine($"{name}=dword:{(int)key.GetValue(valueName):x8}");
                        break;
                }
            }

            text.AppendLine();
            foreach (var subKeyName in key.GetSubKeyNames())
            {
                using (var subKey = key.OpenSubKey(subKeyName))
                {
                    ExportKey(subKey, keyName + "\\" + subKeyName, text);
                }
            }
        }

        private static void Import(string fileName)
        {
            var lines = File.ReadAllLines(fileName).Select(x => x.Trim()).ToList();
            // Only the version 5.00 header is accepted. regedit also imports files that start with
            // REGEDIT4, which fail here.
            if (lines.Count == 0 || lines[0] != Header)
            {
                throw new InvalidDataException($"{fileName} is not a registry script: its first line is not \"{Header}\".");
            }

            RegistryKey current = null;
            try
            {
                foreach (var line in lines.Skip(1).Where(x => x.Length > 0 && !x.StartsWith(";")))
                {
                    if (line.StartsWith("[-") && line.EndsWith("]"))
                    {
                        Close(ref current);
                        DeleteKey(line.Substring(2, line.Length - 3));
                    }
                    else if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        Close(ref current);
                        current = OpenKey(line.Substring(1, line.Length - 2), true);
                    }
                    else
                    {
                        SetValue(current, line);
                    }
                }
            }
            finally
            {
                Close(ref current);
            }
        }

        private static void SetValue(RegistryKey key, string line)
        {
            var match = ValueLine.Match(line);
            // Hex value lines, which regedit accepts for binary and other kinds, fail here along
            // with any other line the pattern does not match.
            if (!match.Success || key == null)
            {
                throw new InvalidDataException("Cannot apply the line: " + line);
            }

            var name = match.Groups[1].Value == "@" ? string.Empty : Unescape(match.Groups[2].Value);
            if (match.Groups[5].Success)
            {
                key.DeleteValue(name, false);
            }
            else if (match.Groups[4].Success)
            {
                key.SetValue(name, unchecked((int)Convert.ToUInt32(match.Groups[4].Value, 16)), RegistryValueKind.DWord);
            }
            else
            {
                key.SetValue(name, Unescape(match.Groups[3].Value), RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Opens a key by its full name, creating it when writable; a read gives null when it is
        /// missing.
        /// </summary>
        private static RegistryKey OpenKey(string fullName, bool writable)
        {
            var (hive, path) = SplitHive(fullName);
            return writable ? hive.CreateSubKey(path) : hive.OpenSubKey(path);
        }

        private static void DeleteKey(string fullName)
        {
            var (hive, path) = SplitHive(fullName);
            hive.DeleteSubKeyTree(path, false);
        }

        private static (RegistryKey Hive, string Path) SplitHive(string fullName)
        {
            var parts = fullName.Trim('\\').Split(new[] { '\\' }, 2);
            if (!Hives.TryGetValue(parts[0], out var hive))
            {
                throw new ArgumentException("Unknown registry root: " + parts[0]);
            }

            return (hive, parts.Length > 1 ? parts[1] : string.Empty);
        }

        private static void Close(ref RegistryKey key)
        {
            key?.Close();
            key = null;
        }

        private static string Escape(string text) => text.Replace(@"\", @"\\").Replace("\"", "\\\"");

        private static string Unescape(string text) => Regex.Replace(text, @"\\(.)", "$1");
    }
}
