/*
 * Runs the QuickRun host against the test database and checks what happens when jobs are due,
 * through rows in dbo.pcAuditLogs, the log files and mail caught by SmtpListener. Each test starts
 * the host in the constructor and builds a job and its steps with the Db helpers. It then calls
 * the host's elapsed handler directly through Elapse, so the job runs at once on the test thread.
 * _dtStart is taken before the host starts, so Since counts only audit rows from this test's start
 * onward.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using TorlaBex.Library.Events;
using TorlaBex.Library.MEF;
using TorlaBex.Library.ModelsDB;
using Xunit;
using static TorlaBex.Tests.Db;
using static TorlaBex.Tests.Helpers;

namespace TorlaBex.Tests
{
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// Being a field initializer, this is set before the constructor body runs OnStart, so the
        /// start audits fall on or after it.
        /// </summary>
        readonly DateTime _dtStart = DateTime.Now;
        readonly QuickRun _run;
        /// <summary>
        /// Step settings that run /bin/echo with its output captured, shared by every test that
        /// needs a step that succeeds.
        /// </summary>
        static readonly string Echo = Resources("ProgramDirectory=/bin", "ProgramName=echo", "ProgramParameters=ran by torlabex", "CaptureOutput=true");

        /// <summary>
        /// The host as TorlaBexSvc starts it: MEF composition from the plug-in folder, the test database.
        /// </summary>
        public ServiceTests()
        {
            // Touches the database first, so an unreachable database fails here rather than inside
            // OnStart.
            Sql("SELECT 1");
            _run = new QuickRun();
            _run.OnStart();
        }

        public void Dispose()
        {
            if (_run._container != null)
                _run.OnStop();
        }

        /// <summary>
        /// What the timer does when the job is due.
        /// </summary>
        void Elapse(pcJobAction job)
        {
            // The ScheduledTime built here only carries the job. The tests rely on the handler
            // finishing the whole run before it returns, since they check the results straight
            // after.
            _run._objTimerControl_ElapsedEvent(_run._objTimer, new ScheduledEventArg(new ScheduledTime("ByMinute", "1,0", job)));
        }

        long Since(string strResult)
        {
            // Result must match exactly, and only rows with DateActualRun at or after _dtStart
            // count.
            return Count("SELECT COUNT(*) FROM dbo.\"pcAuditLogs\" WHERE \"Result\" = @p0 AND \"DateActualRun\" >= @p1", strResult, _dtStart);
        }

        static long AuditsLike(long iJobId, string strName, string strLike)
        {
            // strLike is an SQL LIKE pattern, so % matches any run of text.
            return Count("SELECT COUNT(*) FROM dbo.\"pcAuditLogs\" WHERE \"pcJobActionId\" = @p0 AND name = @p1 AND \"Result\" LIKE @p2", iJobId, strName, strLike);
        }

        [Fact]
        public void StartAndStop_AuditsAndLoadsThisMachinesJobs()
        {
            Assert.Equal(1, Since("Starting"));
            Assert.Equal(1, Since("Started Successfully"));
            var refresh = _run._objTimer.getScheduledJobs().Single(s => s._JobAction.name == "TorlaBex DB Refresh Job");
            Assert.True(refresh._NextRunDateTime > _dtStart);
            string strLog = File.ReadAllText("TorlaBexInfo.log");
            // Only log text from this start onward is checked, so no password may be written to
            // the log during startup.
            Assert.DoesNotContain("Password=", strLog.Substring(strLog.LastIndexOf("[TorlaBex] Service Starting up")));

            _run.OnStop();
            Assert.Equal(1, Since("Stopped Successfully"));

            // Every later start finds the tables made and seeded; EF checks them once per AppDomain.
            AppDomain domain = AppDomain.CreateDomain("second start", null, AppDomain.CurrentDomain.SetupInformation);
            // CreateDomain and DoCallBack need the .NET Framework. The callback is static so it
            // can run in the new domain without a test instance.
            try { domain.DoCallBack(StartAndStopAgain); }
            finally { AppDomain.Unload(domain); }
            Assert.Equal(2, Since("Started Successfully"));
            Assert.Equal(2, Since("Stopped Successfully"));
        }

        static void StartAndStopAgain()
        {
            var run = new QuickRun();
            run.OnStart();
            Assert.Contains(run._objTimer.getScheduledJobs(), s => s._JobAction.name == "TorlaBex DB Refresh Job");
            run.OnStop();
        }

        [Fact]
        public void JobRun_RunsEachStepInOrderAndAuditsTheResults()
        {
            string strFolder = NewFolder();
            string strOld = MakeFile(strFolder, "old.log", 24 * 10);
            var job = NewJob();
            // Step numbers are given out of insertion order: the FileRun step is 1 and the
            // DeleteOldFiles step is 0.
            NewStep(job, 1, "FileRun", Echo);
            NewStep(job, 0, "DeleteOldFiles", Resources(PlugInTests.DeleteSettings(strFolder)));

            Elapse(job);

            Assert.False(File.Exists(strOld));
            // The test expects one Job Start for the job, one Job Run per step, and a Job Complete
            // for each step carrying that step's output.
            Assert.Equal(1, Audits(job.Id, "Job Start"));
            Assert.Equal(2, Audits(job.Id, "Job Run"));
            Assert.Equal(1, AuditsLike(job.Id, "Job Complete", "%Files Deleted:1%"));
            Assert.Equal(1, AuditsLike(job.Id, "Job Complete", "%ran by torlabex%"));
            Assert.True((DateTime)Sql("SELECT \"RunTimeLast\" FROM dbo.\"pcJobActions\" WHERE \"Id\" = @p0", job.Id) >= _dtStart.AddSeconds(-1));
            Assert.Contains("Job Name:" + job.ServerName + " " + job.name, File.ReadAllText("TorlaBexInfo.log"));
        }

        [Fact]
        public void FailurePolicies_ContinueStopAndRetryOnce()
        {
            string strLater = Path.Combine(NewFolder(), "later");
            // Each job's first step works on a folder that does not exist yet, so it fails, and
            // its second step runs echo; only the failure policy differs between them.
            Func<string, pcJobAction> failingJob = strPolicy =>
            {
                var job = NewJob();
                NewStep(job, 0, "DeleteOldFiles", Resources(PlugInTests.DeleteSettings(strLater)), s => s.TypeOnFailure = strPolicy);
                NewStep(job, 1, "FileRun", Echo);
                return job;
            };
            var cont = failingJob("JOBFAILCONTINUE");
            var stop = failingJob("JOBFAILSTOP");
            var retry = failingJob("JOBFAILRETRY");

            using (var smtp = new SmtpListener(2526))
            {
                Elapse(cont);
                // Continue records the error, still runs the echo step, and sends no mail.
                Assert.Equal(1, Audits(cont.Id, "Job Error"));
                Assert.Equal(1, Audits(cont.Id, "Job Complete"));
                Assert.Empty(smtp.Messages);

                Elapse(stop);
                // Stop records the error, runs nothing after it, and sends one mail.
                Assert.Equal(1, Audits(stop.Id, "Job Error"));
                Assert.Equal(0, Audits(stop.Id, "Job Complete"));
                string strMail = smtp.Messages.Single();
                Assert.Contains("Job Failed to Run.  Job Name: " + stop.name, strMail);
                // The step's name is the subject; the error goes in the body.
                string strHeaders = strMail.Substring(0, strMail.IndexOf(Environment.NewLine + Environment.NewLine));
                // The headers end at the first blank line, which is how the checks here tell
                // headers from body.
                Assert.Contains("Subject: TorlaBex DeleteOldFiles" + Environment.NewLine, strHeaders);
                Assert.DoesNotContain("does not exist", strHeaders);
                Assert.Contains("does not exist", strMail);
            }

            // The folder turns up while the step waits to be tried again; the steps after it are skipped.
            new Thread(() => { Thread.Sleep(2000); Directory.CreateDirectory(strLater); }).Start();
            // The retry is expected to wait longer than the two seconds before the folder is made,
            // so the second try succeeds with nothing to delete. One Job Error, one Job Run and
            // the error log's process-folder line are all expected.
            Elapse(retry);
            Assert.Equal(1, Audits(retry.Id, "Job Error"));
            Assert.Equal(1, AuditsLike(retry.Id, "Job Complete", "%Files Deleted:0%"));
            Assert.Equal(1, Audits(retry.Id, "Job Run"));
            Assert.Contains("Process Folder [" + strLater, File.ReadAllText("TorlaBexError.log"));
        }

        [Fact]
        public void MissingPlugIn_IsAJobErrorAndTheJobGoesOn()
        {
            var job = NewJob();
            NewStep(job, 0, "NoSuchPlugIn", "");
            // Runversion 2 asks for a FileRun version that is expected not to be found, which
            // gives the second error. The third step, with the default version, completes.
            NewStep(job, 1, "FileRun", Echo, s => s.Runversion = 2);
            NewStep(job, 2, "FileRun", Echo);

            Elapse(job);

            Assert.Equal(2, AuditsLike(job.Id, "Job Error", "%A plugin matching the specification was not found.%"));
            Assert.Equal(1, Audits(job.Id, "Job Complete"));
        }

        [Fact]
        public void RefreshStep_ReloadsTheJobsAndEndsTheRun()
        {
            var job = NewJob();
            NewStep(job, 0, "Refresh", "");
            NewStep(job, 1, "FileRun", Echo);
            // Added to the database after the host loaded its jobs, so it appears on the timer
            // only if the Refresh step reloads them.
            var added = NewJob(j => j.TypeSchedule = "SCH_BYMINUTE");

            Elapse(job);
            Assert.Contains(_run._objTimer.getScheduledJobs(), s => s._JobAction.Id == added.Id);
            Assert.Equal(1, AuditsLike(job.Id, "Job Run", "Refresh 1"));
            Assert.Equal(1, Audits(job.Id, "Job Complete"));

            // Disabling the job and refreshing again takes it off the timer.
            Sql("UPDATE dbo.\"pcJobActions\" SET \"JobEnabled\" = 0 WHERE \"Id\" = @p0", added.Id);
            Elapse(job);
            Assert.DoesNotContain(_run._objTimer.getScheduledJobs(), s => s._JobAction.Id == added.Id);
        }

        [Fact]
        public void ResultsMail_CarriesTheStepsResult()
        {
            var job = NewJob();
            // SendEmailWithResults=1 mails the step's result with the step's name in the subject.
            NewStep(job, 0, "FileRun", Echo, s => { s.SendEmailWithResults = 1; s.name = "Echo step"; });
            using (var smtp = new SmtpListener(2526))
            {
                Elapse(job);
                string strMail = smtp.Messages.Single();
                Assert.Contains("Subject: TorlaBex Echo step", strMail);
                Assert.Contains("ran by torlabex", strMail);
            }
        }

        /// <summary>
        /// A plug-in that returns an empty string, serving as both the value and the metadata of
        /// its Lazy entry.
        /// </summary>
        class EmptyPlugIn : IExecute, IExecuteMetadata
        {
            public string Execute(pcJobAction jobaction, pcPlugInValue plugininfo) { return ""; }
            public string PlugInType { get { return "Empty"; } }
            public int Version { get { return 1; } }
        }

        [Fact]
        public void EmptyResult_IsAuditedAsNoResultText()
        {
            var empty = new EmptyPlugIn();
            // Concat and ToList make a new list with the extra plug-in, rather than adding to the
            // list the host composed.
            _run._objPlugIns = _run._objPlugIns.Concat(new[] { new Lazy<IExecute, IExecuteMetadata>(() => empty, empty) }).ToList();
            var job = NewJob();
            NewStep(job, 0, "Empty", "");

            Elapse(job);

            // The audit names the plug-in by its type and version, Empty 1.
            Assert.Equal(1, AuditsLike(job.Id, "Job Complete", "No Result Text from Plugin: Empty 1%"));
        }
    }
}
