/*
 * Serializable data contract that carries the Office apps to repair, plus an optional bitness and
 * version that stay null when not chosen.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Models
{
    [DataContract]
    internal class ApplyFixConfigurationModel
    {
        [DataMember]
        public IEnumerable<OfficeAppInfo> AppInfos { get; set; }

        [DataMember]
        public OfficeBitness? OfficeBitness { get; set; }

        [DataMember]
        public OfficeVersion? OfficeVersion { get; set; }
    }
}
