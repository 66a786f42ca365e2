/*
 * Holds one Office application's type, version, bitness and install path as a data contract. The
 * type-library version is not stored but derived from the Office version each time it is read.
 */
using System;
using System.Runtime.Serialization;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair
{
    [DataContract]
    internal class OfficeAppInfo
    {
        [DataMember] public OfficeVersion Version { get; set; }
        [DataMember] public OfficeBitness Bitness { get; set; }
        [DataMember] public string InstallPath { get; set; }
        /// <summary>
        /// Has no DataMember, so it is never serialized. For example, Office2010 gives "1.7". Any
        /// version not listed throws NotSupportedException when the property is read.
        /// </summary>
        public string TypeLibVersion => Version switch
        {
            OfficeVersion.Office2003 => "1.5",
            OfficeVersion.Office2007 => "1.6",
            OfficeVersion.Office2010 => "1.7",
            OfficeVersion.Office2013 => "1.8",
            OfficeVersion.Office2016_2019_2021_365 => "1.9",
            _ => throw new NotSupportedException("Office version not supported")
        };

        [DataMember] public OfficeAppType AppType { get; set; }

        public OfficeAppInfo(OfficeAppType appType)
        {
            AppType = appType;
        }
    }
}
