/*
 * Holds two lookup tables for the Office code: numeric Windows language IDs mapped to culture
 * names, and the Office versions that compare greater than Office2010.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UiPath.Integration.OfficeExtensions.OfficeRepair;

namespace UiPath.Integration.OfficeExtensions.Utils
{
    /// <summary>
    /// The &gt; comparison in NewerThan2010 uses the enum's underlying numbers, and because Where
    /// is deferred, the filter runs again on each enumeration over a list built once.
    /// </summary>
    internal static class OfficeConstants
    {
        /// <summary>
        /// Forty language IDs, each mapped to a culture name, e.g. 1033 to en-US and 3082 to es-ES;
        /// reading an unlisted ID through the indexer throws KeyNotFoundException, so lookups
        /// should use TryGetValue or ContainsKey.
        /// </summary>
        public static Dictionary<int, string> LanguageIdsToLanguages = new Dictionary<int, string>()
        {
            { 1025, "ar-SA" },
            { 1026, "bg-BG" },
            { 2052, "zh-CN" },
            { 1028, "zh-TW" },
            { 1050, "hr-HR" },
            { 1029, "cs-CZ" },
            { 1030, "da-DK" },
            { 1043, "nl-NL" },
            { 1033, "en-US" },
            { 1061, "et-EE" },
            { 1035, "fi-FI" },
            { 1036, "fr-FR" },
            { 1031, "de-DE" },
            { 1032, "el-GR" },
            { 1037, "he-IL" },
            { 1081, "hi-IN" },
            { 1038, "hu-HU" },
            { 1057, "id-ID" },
            { 1040, "it-IT" },
            { 1041, "ja-JP" },
            { 1087, "kk-KZ" },
            { 1042, "ko-KR" },
            { 1062, "lv-LV" },
            { 1063, "lt-LT" },
            { 1086, "ms-MY" },
            { 1044, "nb-NO" },
            { 1045, "pl-PL" },
            { 1046, "pt-BR" },
            { 2070, "pt-PT" },
            { 1048, "ro-RO" },
            { 1049, "ru-RU" },
            { 2074, "sr-latn-RS" },
            { 1051, "sk-SK" },
            { 1060, "sl-SI" },
            { 3082, "es-ES" },
            { 1053, "sv-SE" },
            { 1054, "th-TH" },
            { 1055, "tr-TR" },
            { 1058, "uk-UA" },
            { 1066, "vi-VN" }
        };

        /// <summary>
        /// Keeps versions newer than Office 2010, in enum declaration order.
        /// </summary>
        public static IEnumerable<OfficeVersion> NewerThan2010 { get; }
            = new List<OfficeVersion>((OfficeVersion[])Enum.GetValues(typeof(OfficeVersion)))
                  .Where(version => version > OfficeVersion.Office2010);
    }
}
