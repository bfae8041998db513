using System;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.Data.Entity;
using Npgsql;
using TorlaBex.Library.DBEF;
using TorlaBex.Library.ModelsDB;

namespace TorlaBex.Tests
{
    /// <summary>
    /// The test database (torlabex_test). Its tables are dropped once a run, before anything else
    /// uses it, so the first expDataIO call creates and seeds them as on a new machine.
    /// </summary>
    static class Db
    {
        public static readonly string ConnectionString = ConfigurationManager.ConnectionStrings["FileDeleteDB"].ConnectionString;
        public static readonly DateTime ZeroDate = new DateTime(2001, 1, 1);
        public static readonly IdoEF DataIO;

        static Db()
        {
            Sql("DROP SCHEMA IF EXISTS dbo CASCADE");
            DataIO = new CompositionContainer(new DirectoryCatalog(Helpers.PluginsPath)).GetExportedValue<IdoEF>();
            DataIO.getJobActions(Environment.MachineName);
        }

        public static object Sql(string strSql, params object[] aValues)
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            using (var command = new NpgsqlCommand(strSql, connection))
            {
                for (int i = 0; i < aValues.Length; i++)
                    command.Parameters.AddWithValue("p" + i, aValues[i]);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public static long Count(string strSql, params object[] aValues)
        {
            return Convert.ToInt64(Sql(strSql, aValues));
        }

        /// <summary>
        /// An enabled job for this machine, in its date window, with a schedule type the timer does
        /// not load unless the test sets one.
        /// </summary>
        public static pcJobAction NewJob(Action<pcJobAction> setup = null)
        {
            var job = new pcJobAction
            {
                name = "test-" + Guid.NewGuid().ToString("N"), ServerName = Environment.MachineName, ServerIP = "", JobEnabled = 1,
                TypeSchedule = "SCH_NONE", StartDate = DateTime.Now.AddDays(-1), EndDate = DateTime.Now.AddDays(1),
                ScheduleHour = DateTime.Today, EveryHowMany = 1, RunTimeLast = ZeroDate, RunTimeNext = ZeroDate,
                DateCreated = DateTime.Now, LastUpdated = ZeroDate
            };
            if (setup != null) setup(job);
            using (var context = new TestContext())
            {
                context.JobActions.Add(job);
                context.SaveChanges();
            }
            return job;
        }

        public static pcPlugInValue NewStep(pcJobAction job, int iOrder, string strType, string strText, Action<pcPlugInValue> setup = null)
        {
            var step = new pcPlugInValue
            {
                name = strType, TypePlugIn = strType, Runversion = 1, ExecuteOrder = iOrder, pcJobActionId = job.Id, PlugInText = strText,
                TypeOnFailure = "JOBFAILCONTINUE", DateCreated = DateTime.Now, LastUpdated = ZeroDate
            };
            if (setup != null) setup(step);
            using (var context = new TestContext())
            {
                context.PlugIns.Add(step);
                context.SaveChanges();
            }
            return step;
        }

        public static long Audits(long iJobId, string strName)
        {
            return Count("SELECT COUNT(*) FROM dbo.\"pcAuditLogs\" WHERE \"pcJobActionId\" = @p0 AND name = @p1", iJobId, strName);
        }

        /// <summary>
        /// The tests' own view of the tables, to add rows; the data access creates them.
        /// </summary>
        class TestContext : DbContext
        {
            public TestContext() : base("name=FileDeleteDB")
            {
                Database.SetInitializer<TestContext>(null);
            }
            public DbSet<pcJobAction> JobActions { get; set; }
            public DbSet<pcPlugInValue> PlugIns { get; set; }
        }
    }
}
