/*
 * Entity class for an audit row, keyed by an identity the database assigns on insert; it declares
 * no row-version column, so updates get no concurrency check.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using TorlaBex.Library.Interfaces;

namespace TorlaBex.Library.ModelsDB
{
    public class pcAuditLog : IpcIdentity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Int64 Id { get; set; }
        [MaxLength(75)]
        public string name { get; set; }
        [MaxLength(1000)]
        public string description { get; set; }
        public DateTime DateActualRun { get; set; }
        public Int64 ErrorTypeId { get; set; }
        /// <summary>
        /// Holds a pcJobAction Id as a plain value, with no navigation property or foreign-key
        /// attribute declared.
        /// </summary>
        public Int64 pcJobActionId { get; set; }
        public DateTime DateCreated { get; set; }
        public string Result { get; set; }
    }
}
