/*
 * Entity class for a scheduled job row holding its name, target server, enable flag, schedule
 * fields and last and next run times, with a database-generated identity key and a row-version
 * column for optimistic concurrency.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using TorlaBex.Library.Interfaces;

namespace TorlaBex.Library.ModelsDB
{
    public class pcJobAction : IpcIdentity, IVersionTracking
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Int64 Id { get; set; }
        /// <summary>
        /// Required and capped at 75 characters, so the mapped column is non-nullable with that
        /// length limit.
        /// </summary>
        [MaxLength(75)]
        [Required()]
        public string name { get; set; }
        [MaxLength(1000)]
        public string description { get; set; }
        [MaxLength(30)]
        [Required]
        public string ServerName { get; set; }
        [MaxLength(20)]
        public string ServerIP { get; set; }
        /// <summary>
        /// An int rather than a bool, unlike the seven day flags below.
        /// </summary>
        public int JobEnabled { get; set; }
        public string TypeSchedule { get; set; }
        public DateTime StartDate { get; set; }
        public bool dayMonday { get; set; }
        public bool dayTuesday { get; set; }
        public bool dayWednesday { get; set; }
        public bool dayThursday { get; set; }
        public bool dayFriday { get; set; }
        public bool daySaturday { get; set; }
        public bool daySunday { get; set; }
        public DateTime EndDate { get; set; }
        public int DateOfMonth { get; set; }
        public int DayOfWeek { get; set; }
        public DateTime ScheduleHour { get; set; }
        public int EveryHowMany { get; set; }
        public DateTime RunTimeLast { get; set; }
        public DateTime RunTimeNext { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime LastUpdated { get; set; }
        /// <summary>
        /// The database sets this on each write, and an update sent with a stale value raises a
        /// concurrency conflict.
        /// </summary>
        [Timestamp()]
        public byte[] Version { get; set; }
    }
}
