/*
 * Serializable record of a backup: the files it holds and the time it was made.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UiPath.Integration.OfficeExtensions.Properties;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Models
{
    [DataContract]
    internal class BackupModel
    {
        /// <summary>
        /// Display label that is not serialized and is rebuilt from CreationDate as the resource
        /// prefix, a space, then yyyy-MM-dd HH:mm:ss in 24-hour time.
        /// </summary>
        public string Name => string.Format("{0} {1:yyyy-MM-dd HH:mm:ss}", Resources.RepairRunPrefix, CreationDate);

        [DataMember]
        public IEnumerable<string> ContainingFiles { get; set; }

        [DataMember]
        public DateTime CreationDate { get; set; }
    }
}
