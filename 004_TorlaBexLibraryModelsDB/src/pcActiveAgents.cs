/*
 * Entity class for one row per agent computer, keyed by a database-generated identity and
 * protected by a row-version column for optimistic concurrency.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using TorlaBex.Library.Interfaces;

namespace TorlaBex.Library.ModelsDB
{
    public class pcActiveAgents : IVersionTracking
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Int64 Id { get; set; }
        public string ComputerName { get; set; }
        public string ComputerIPAddress { get; set; }
        public string NextJobToRun { get; set; }
        public string PlugInsAvailable { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime LastUpdated { get; set; }
        /// <summary>
        /// The database sets this on each write, and saving with an outdated value raises a
        /// concurrency conflict.
        /// </summary>
        [Timestamp()]
        public byte[] Version { get; set; }
    }
}
