/*
 * Tests the data access that MEF loads, against the shared test database. They cover the creation
 * and seeding on first use, the job and step queries, the two run-time updates with their
 * stale-row check, and audit inserts. Each test adds its own rows through the Db helpers under
 * unique "test-" names. Because other tests' rows and the seeded rows share the tables, assertions
 * filter by name or id rather than counting whole tables.
 */
using System;
using System.Linq;
using Xunit;
using static TorlaBex.Tests.Db;

namespace TorlaBex.Tests
{
    public class DataTests
    {
        [Fact]
        public void FirstUse_CreatesTheTablesAndSeedsThisMachinesJobs()
        {
            // NewJob names its rows "test-…", so excluding that prefix counts only the seeded
            // jobs, whatever other tests have already added in this run.
            string strSeeded = "FROM dbo.\"pcJobActions\" WHERE \"ServerName\" = @p0 AND name NOT LIKE 'test-%'";
            Assert.Equal(6, Count("SELECT COUNT(*) " + strSeeded, Environment.MachineName));
            Assert.Equal(12, Count("SELECT COUNT(*) FROM dbo.\"pcPlugInValues\" WHERE \"pcJobActionId\" IN (SELECT \"Id\" " + strSeeded + ")", Environment.MachineName));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM dbo.\"pcAuditLogs\" WHERE name = 'Database Created'"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM dbo.\"__MigrationHistory\""));
        }

        [Fact]
        public void getJobActions_ReturnsThisMachinesEnabledJobsWithinTheirDates()
        {
            var wanted = NewJob();
            // Each of the other four jobs fails exactly one filter: it is disabled, it belongs to
            // another server, its start date is an hour ahead, or its end date was an hour ago.
            var ids = new[] { wanted.Id,
                NewJob(j => j.JobEnabled = 0).Id,
                NewJob(j => j.ServerName = "another-machine").Id,
                NewJob(j => j.StartDate = DateTime.Now.AddHours(1)).Id,
                NewJob(j => j.EndDate = DateTime.Now.AddHours(-1)).Id };

            var jobs = DataIO.getJobActions(Environment.MachineName);

            // Intersect keeps only this test's ids, since the seeded jobs and earlier tests' jobs
            // come back too, and only the first job should pass every filter.
            Assert.Equal(new[] { wanted.Id }, jobs.Select(j => j.Id).Intersect(ids));
            Assert.Contains(jobs, j => j.name == "TorlaBex DB Refresh Job");
            Assert.Equal(wanted.name, jobs.Single(j => j.Id == wanted.Id).name);
        }

        [Fact]
        public void Getplugins_ReturnsTheJobsStepsInExecuteOrder()
        {
            var job = NewJob();
            // The steps are inserted out of order, so the result proves sorting by ExecuteOrder
            // rather than by insertion.
            NewStep(job, 2, "C", "");
            NewStep(job, 0, "A", "");
            NewStep(job, 1, "B", "");
            // This step belongs to a different job and must not appear among the first job's
            // steps.
            NewStep(NewJob(), 0, "other job", "");

            Assert.Equal(new[] { "A", "B", "C" }, DataIO.Getplugins(job.Id).Select(p => p.TypePlugIn));
        }

        [Fact]
        public void updateJobActionNextRunTime_WritesOnlyItsColumns()
        {
            long iId = NewJob().Id;
            var job = DataIO.getJobActions(Environment.MachineName).Single(j => j.Id == iId);
            DateTime dtNext = new DateTime(2030, 5, 6, 7, 8, 9);
            job.EveryHowMany = 99;

            // Empty text is the success result.
            Assert.Equal("", DataIO.updateJobActionNextRunTime(job, dtNext));

            Assert.Equal(dtNext, (DateTime)Sql("SELECT \"RunTimeNext\" FROM dbo.\"pcJobActions\" WHERE \"Id\" = @p0", job.Id));
            Assert.True((DateTime)Sql("SELECT \"LastUpdated\" FROM dbo.\"pcJobActions\" WHERE \"Id\" = @p0", job.Id) > DateTime.Now.AddMinutes(-1));
            // Count only converts the single value, so this reads EveryHowMany back and expects
            // NewJob's 1, not the 99 set on the loaded copy.
            Assert.Equal(1, Count("SELECT \"EveryHowMany\" FROM dbo.\"pcJobActions\" WHERE \"Id\" = @p0", job.Id));
        }

        [Fact]
        public void updateJobActionLastRun_WritesTheRunTimeAndRefusesAStaleRow()
        {
            long iId = NewJob().Id;
            var job = DataIO.getJobActions(Environment.MachineName).Single(j => j.Id == iId);

            DateTime dtLast = new DateTime(2026, 5, 6, 7, 8, 9);
            Assert.Equal("", DataIO.updateJobActionLastRun(job, dtLast));
            Assert.Equal(dtLast, (DateTime)Sql("SELECT \"RunTimeLast\" FROM dbo.\"pcJobActions\" WHERE \"Id\" = @p0", job.Id));

            // Someone else changes the row: the copy read before it may no longer be saved over it.
            Sql("UPDATE dbo.\"pcJobActions\" SET \"EveryHowMany\" = 5 WHERE \"Id\" = @p0", job.Id);
            // The copy was read before the direct UPDATE, so both methods now return non-empty
            // text.
            Assert.NotEqual("", DataIO.updateJobActionLastRun(job, DateTime.Now));
            Assert.NotEqual("", DataIO.updateJobActionNextRunTime(job, new DateTime(2030, 1, 1)));
            // The refused update left RunTimeNext at NewJob's ZeroDate.
            Assert.Equal(ZeroDate, (DateTime)Sql("SELECT \"RunTimeNext\" FROM dbo.\"pcJobActions\" WHERE \"Id\" = @p0", job.Id));
        }

        [Fact]
        public void addAuditLog_AddsARow()
        {
            var job = NewJob();
            DataIO.addAuditLog("described", "Job Run", 0, job.Id, "the result");
            Assert.Equal(1, Count("SELECT COUNT(*) FROM dbo.\"pcAuditLogs\" WHERE \"pcJobActionId\" = @p0 AND name = 'Job Run' AND \"Result\" = 'the result' AND description = 'described'", job.Id));
        }
    }
}
