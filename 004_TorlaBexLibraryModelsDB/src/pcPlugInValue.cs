/*
 * Entity class for a plug-in row linked to a job action through pcJobActionId, with a
 * database-generated identity key and a row-version column for optimistic concurrency.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using TorlaBex.Library.Interfaces;

namespace TorlaBex.Library.ModelsDB
{
    public class pcPlugInValue : IVersionTracking, IpcIdentity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Int64 Id { get; set; }
        [Required]
        [MaxLength(75)]
        public string name { get; set; }
        [MaxLength(1000)]
        public string description { get; set; }
        public string PlugInText { get; set; }
        public string TypePlugIn { get; set; }
        public int ExecuteOrder { get; set; }
        public int Runversion { get; set; }
        /// <summary>
        /// A plain Int64 value, with no foreign-key attribute or navigation property tying it to
        /// pcJobAction here.
        /// </summary>
        public Int64 pcJobActionId { get; set; }
        /// <summary>
        /// Stored as an int rather than a bool, like SendEmailWithResults.
        /// </summary>
        public int DemoMode { get; set; }
        public int SendEmailWithResults { get; set; }
        public string TypeOnFailure { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime LastUpdated { get; set; }
        [Timestamp()]
        public byte[] Version { get; set; }
    }
}
