/*
 * Carries one update record between the service and the client. The contract's name and namespace
 * must match the service's so that WCF maps the incoming elements onto these properties.
 */
using System;
using System.Runtime.Serialization;

namespace QuadaRo.Update.Services
{
    /// <summary>
    /// One build or patch as the update service describes it. Every public property is also an
    /// element of AvailableUpdates.xml.
    /// </summary>
    [DataContract(Name = "UpdateInfo", Namespace = "http://schemas.datacontract.org/2004/07/Services")]
    public class UpdateInfo
    {
        [DataMember] public string Name { get; set; }
        /// <summary>
        /// Version, BaseBuild and SequenceNo are text. Callers parse Version and SequenceNo with
        /// System.Version, so they must be dotted numbers such as 5.1.2.0.
        /// </summary>
        [DataMember] public string Version { get; set; }
        [DataMember] public string BaseBuild { get; set; }
        [DataMember] public string SequenceNo { get; set; }
        /// <summary>
        /// Parsed as a Guid when a finished download is matched to its record.
        /// </summary>
        [DataMember] public string GUID { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string DescriptionURL { get; set; }
        [DataMember] public string DownloadURL { get; set; }
        [DataMember] public int DeploymentType { get; set; }
        [DataMember] public int UpdateNum { get; set; }
        [DataMember] public long Size { get; set; }
        [DataMember] public DateTime AvailableDate { get; set; }
        [DataMember] public bool IsPatch { get; set; }
        [DataMember] public bool IsBad { get; set; }
        [DataMember] public bool IsCritical { get; set; }
    }
}
