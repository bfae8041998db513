/*
 * Seeds a newly created database with a starter set of scheduled jobs, the ordered plug-in steps
 * each job runs, and one audit entry. Entity Framework calls Seed only after
 * CreateDatabaseIfNotExists has just created the database, so an existing database is not
 * reseeded. Jobs are saved first so their keys can be copied into the plug-ins' pcJobActionId,
 * then the plug-ins are saved, then the audit row that points at the refresh job. Every job is
 * bound to the machine name current at creation, and only the refresh job is seeded enabled.
 */
using System;
using System.Data.Entity;
using TorlaBex.Library.ModelsDB;

namespace TorlaBex.expDB.EF
{
    public class MainContextInitializer : CreateDatabaseIfNotExists<MainContext>
    {
        /// <summary>
        /// Entity Framework passes in the context it used to create the database, and all inserts
        /// below go through it.
        /// </summary>
        protected override void Seed(MainContext context)
        {
            loaddata(context);
        }

        /// <summary>
        /// Builds six jobs, twelve plug-in steps and one audit row, saving in three batches because
        /// later rows need keys assigned to earlier ones.
        /// </summary>
        private void loaddata(MainContext context)
        {
            // Serves as the "not yet happened" value for LastUpdated, RunTimeLast and RunTimeNext
            // on the seeded rows. It is DateTime.MinValue moved forward 2000 years, not MinValue
            // itself, so a check for a never-run job would have to compare against this value
            // rather than DateTime.MinValue.
            DateTime zeroDate = DateTime.MinValue.AddYears(2000);

            // getJobActions in expDataIO returns only jobs whose ServerName equals its argument,
            // so these rows match only a call that passes the name of the machine that created the
            // database.
            string strServerName = System.Environment.MachineName;

            // The only job seeded with JobEnabled = 1, so it is the only one getJobActions returns
            // until others are enabled. TypeSchedule SCH_BYMINUTE with EveryHowMany 90 pairs with
            // the 90-minute interval in its description. ScheduleHour is parsed from a time-only
            // string, which DateTime.Parse resolves to midnight of the current day. StartDate set
            // to now and EndDate set to DateTime.MaxValue keep the job inside getJobActions' date
            // window from creation onward.
            pcJobAction objJobActionRefresh = new pcJobAction()
            {ServerName = strServerName,
            ServerIP = "",
            JobEnabled = 1,
            name = "TorlaBex DB Refresh Job",
            description = "Forces the TorlaBex service to restart every 90 minutes; reloading all its data from the database",
            DateOfMonth = 0,
            EveryHowMany = 90,
            DayOfWeek = 0,
            ScheduleHour = DateTime.Parse("00:00:00"),
            TypeSchedule = "SCH_BYMINUTE",
            dayMonday = false,
            dayTuesday = false,
            dayWednesday = false,
            dayThursday = false,
            dayFriday = false,
            daySaturday = false,
            daySunday = false,
            DateCreated = System.DateTime.Now,
            LastUpdated = zeroDate,
            StartDate = System.DateTime.Now,
            EndDate = DateTime.MaxValue,
            RunTimeLast = zeroDate,
            RunTimeNext = zeroDate};

            // Disabled daily job at 03:00 whose three plug-ins map a network drive, delete old
            // backup files from it and unmap it. EveryHowMany is 90 here as well, under a daily
            // schedule type, and the delete step carries its own NumDaysDeleteBack value of 90.
            pcJobAction objJobActionFileDelete = new pcJobAction()
            {ServerName = strServerName,
            ServerIP = "",
            JobEnabled = 0,
            name = "Delete Backups older than 90 days",
            description = "Runs Daily and attempts to deletes Backup files from the Archive(192.168.0.2) server  that are older than 90 days",
            DateOfMonth = 0,
            EveryHowMany = 90,
            DayOfWeek = 0,
            ScheduleHour = DateTime.Parse("03:00 am"),
            TypeSchedule = "SCH_DAILY",
            dayMonday = false,
            dayTuesday = false,
            dayWednesday = false,
            dayThursday = false,
            dayFriday = false,
            daySaturday = false,
            daySunday = false,
            DateCreated = System.DateTime.Now,
            LastUpdated = zeroDate,
            StartDate = System.DateTime.Now,
            EndDate = DateTime.MaxValue,
            RunTimeLast = zeroDate,
            RunTimeNext = zeroDate};

            // Disabled daily job at 02:30 that maps the drive, checks for recent backup files and
            // unmaps it. EveryHowMany is 1.
            pcJobAction objJobActionVerifyBU = new pcJobAction()
            {ServerName = strServerName,
            ServerIP = "",
            JobEnabled = 0,
            name = "Verify Daily Backups",
            description = "Runs Daily and ensures that the backups took place the day before",
            DateOfMonth = 0,
            EveryHowMany = 1,
            DayOfWeek = 0,
            ScheduleHour = DateTime.Parse("02:30 am"),
            TypeSchedule = "SCH_DAILY",
            dayMonday = false,
            dayTuesday = false,
            dayWednesday = false,
            dayThursday = false,
            dayFriday = false,
            daySaturday = false,
            daySunday = false,
            DateCreated = System.DateTime.Now,
            LastUpdated = zeroDate,
            StartDate = System.DateTime.Now,
            EndDate = DateTime.MaxValue,
            RunTimeLast = zeroDate,
            RunTimeNext = zeroDate};

            // Disabled job with schedule type SCH_WEEKLY, DayOfWeek 6 and a run hour of 02:00.
            // Like every seeded job, all seven day flags are false. Its three plug-ins mirror the
            // daily verify job but check the weekly folders.
            pcJobAction objJobActionVerifyBUWeekly = new pcJobAction()
            {ServerName = strServerName,
            ServerIP = "",
            JobEnabled = 0,
            name = "Verify Weekly Backups",
            description = "Runs Daily and ensures that the backups took place the day before",
            DateOfMonth = 0,
            EveryHowMany = 1,
            DayOfWeek = 6,
            ScheduleHour = DateTime.Parse("02:00 am"),
            TypeSchedule = "SCH_WEEKLY",
            dayMonday = false,
            dayTuesday = false,
            dayWednesday = false,
            dayThursday = false,
            dayFriday = false,
            daySaturday = false,
            daySunday = false,
            DateCreated = System.DateTime.Now,
            LastUpdated = zeroDate,
            StartDate = System.DateTime.Now,
            EndDate = DateTime.MaxValue,
            RunTimeLast = zeroDate,
            RunTimeNext = zeroDate};


            // Disabled daily job at 01:00 with a single FileCopyMove step.
            pcJobAction objJobActionSynchFiles = new pcJobAction()
            {ServerName = strServerName,
            ServerIP = "",
            JobEnabled = 0,
            name = "SynchFiles",
            description = "Backs up the Application Attachments",
            DateOfMonth = 0,
            EveryHowMany = 5,
            DayOfWeek = 0,
            ScheduleHour = DateTime.Parse("01:00 am"),
            TypeSchedule = "SCH_DAILY",
            dayMonday = false,
            dayTuesday = false,
            dayWednesday = false,
            dayThursday = false,
            dayFriday = false,
            daySaturday = false,
            daySunday = false,
            DateCreated = System.DateTime.Now,
            LastUpdated = zeroDate,
            StartDate = System.DateTime.Now,
            EndDate = DateTime.MaxValue,
            RunTimeLast = zeroDate,
            RunTimeNext = zeroDate};

            // Disabled daily job at 01:30 with a single FileRun step. EveryHowMany is 5, the same
            // as on SynchFiles.
            pcJobAction objJobActionRunFile = new pcJobAction()
            {ServerName = strServerName,
            ServerIP = "",
            JobEnabled = 0,
            name = "Run File",
            description = "Runs a file on a concurrent schedule",
            DateOfMonth = 0,
            EveryHowMany = 5,
            DayOfWeek = 0,
            ScheduleHour = DateTime.Parse("01:30 am"),
            TypeSchedule = "SCH_DAILY",
            dayMonday = false,
            dayTuesday = false,
            dayWednesday = false,
            dayThursday = false,
            dayFriday = false,
            daySaturday = false,
            daySunday = false,
            DateCreated = System.DateTime.Now,
            LastUpdated = zeroDate,
            StartDate = System.DateTime.Now,
            EndDate = DateTime.MaxValue,
            RunTimeLast = zeroDate,
            RunTimeNext = zeroDate};
         
            
            // Add only starts tracking the jobs. Nothing reaches the database until SaveChanges
            // runs.
            context.JobActions.Add(objJobActionRefresh);
            context.JobActions.Add(objJobActionFileDelete);
            context.JobActions.Add(objJobActionVerifyBU);
            context.JobActions.Add(objJobActionVerifyBUWeekly);
            context.JobActions.Add(objJobActionSynchFiles);
            context.JobActions.Add(objJobActionRunFile);

            // Saving inserts the jobs and, with store-generated keys, writes each new Id back onto
            // its object. The plug-ins below copy those Ids into pcJobActionId, so this save has
            // to come before they are built. Otherwise every plug-in would carry the default Id.
            context.SaveChanges();

            // ** PlugIn Values
            pcPlugInValue plgvalue1 = new pcPlugInValue(){
                SendEmailWithResults = 0,
                DemoMode= 0,
                TypePlugIn = "Refresh",
                Runversion= 1,
                TypeOnFailure= "JOBFAILSTOP",
                ExecuteOrder = 0,
                pcJobActionId = objJobActionRefresh.Id,
                name = "Refresh",
                description = "",
                PlugInText = "<resource key=\"Default\">Default</resource>",
                DateCreated = System.DateTime.Now,
                LastUpdated = zeroDate};

            // Steps of one job share a pcJobActionId and run in ExecuteOrder, which is the order
            // Getplugins sorts by: map the share (0), act on it (1), then unmap (2). The mapping
            // step uses JOBFAILSTOP and the unmapping step uses JOBFAILCONTINUE. PlugInText is a
            // run of resource elements keyed by name, with no enclosing root element. In these
            // regular string literals each doubled backslash becomes a single backslash in the
            // stored text.
            pcPlugInValue plgvalue2 = new pcPlugInValue()
            {
                SendEmailWithResults = 0,
                DemoMode = 0,
                TypePlugIn = "MountDrive",
                Runversion = 1,
                TypeOnFailure = "JOBFAILSTOP",
                ExecuteOrder = 0,
                pcJobActionId = objJobActionFileDelete.Id,
                name = "Map Network Drive",
                description = "Maps a Drive to the Archive Server",
                PlugInText = "<resource key=\"Action\">Map</resource><resource key=\"Force\">True</resource><resource key=\"Persistent\">True</resource><resource key=\"LocalDrive\">m:</resource><resource key=\"PromptForCredentials\">False</resource><resource key=\"ShareName\">\\\\192.168.0.2\\LocalAppData</resource><resource key=\"SaveCredentials\">False</resource><resource key=\"Login\">Domain\\app3administrator</resource><resource key=\"Password\">PasswordHere</resource>",
                DateCreated = System.DateTime.Now,
                LastUpdated = zeroDate
            };

            // The delete step works on the mapped drive letter, with NumDaysDeleteBack 90 and
            // recursion on. It includes the semicolon-separated extension list and excludes
            // folders that match a wildcard pattern. It is one of the steps seeded with both
            // SendEmailWithResults and DemoMode set to 1.
            pcPlugInValue plgvalue3 = new pcPlugInValue()
            {
                SendEmailWithResults = 1,
                DemoMode = 1,
                TypePlugIn = "DeleteOldFiles",
                Runversion = 1,
                TypeOnFailure = "JOBFAILSTOP",
                ExecuteOrder = 1,
                pcJobActionId = objJobActionFileDelete.Id,
                name = "Delete Files",
                description = "Deletes Backup files from the Archive(192.168.0.2) server that are older than 90 days",
                PlugInText = "<resource key=\"DeleteEmptyFolders\">True</resource><resource key=\"ProcessFolder\">m:\\</resource><resource key=\"NumDaysDeleteBack\">90</resource><resource key=\"RecurseFolder\">True</resource><resource key=\"IncludeFilenames\"></resource><resource key=\"IncludeFolders\"></resource><resource key=\"IncludeExtensions\">bak;trn;dif;zip;log</resource><resource key=\"ExcludeFilenames\"></resource><resource key=\"ExcludeFolders\">*attachments*</resource><resource key=\"ExcludeExtensions\">bkf;mdf;ldf</resource> ",
                DateCreated = System.DateTime.Now,
                LastUpdated = zeroDate
            };

            // Unmaps the same drive letter. ExecuteOrder 2 makes it the last step of the job.
            pcPlugInValue plgvalue4 = new pcPlugInValue()
            {
                SendEmailWithResults = 0,
                DemoMode = 0,
                TypePlugIn = "MountDrive",
                Runversion = 1,
                TypeOnFailure = "JOBFAILCONTINUE",
                ExecuteOrder = 2,
                pcJobActionId = objJobActionFileDelete.Id,
                name = "Unmap Network Drive",
                description = "",
                PlugInText = "<resource key=\"Action\">UnMap</resource><resource key=\"Force\">True</resource><resource key=\"Persistent\">True</resource><resource key=\"LocalDrive\">m:</resource>",
                DateCreated = System.DateTime.Now,
                LastUpdated = zeroDate
            };

            
            // Uses the same mapping settings as the file-delete job's first step, but belongs to
            // the daily verify job.
            pcPlugInValue plgvalue5 = new pcPlugInValue()
            {
                SendEmailWithResults = 0,
                DemoMode = 0,
                TypePlugIn = "MountDrive",
                Runversion = 1,
                TypeOnFailure = "JOBFAILSTOP",
                ExecuteOrder = 0,
                pcJobActionId = objJobActionVerifyBU.Id,
                name = "Map Network Drive",
                description = "Maps a Drive to the Archive Server",
                PlugInText = "<resource key=\"Action\">Map</resource><resource key=\"Force\">True</resource><resource key=\"Persistent\">True</resource><resource key=\"LocalDrive\">m:</resource><resource key=\"PromptForCredentials\">False</resource><resource key=\"ShareName\">\\\\192.168.0.2\\LocalAppData</resource><resource key=\"SaveCredentials\">False</resource><resource key=\"Login\">Domain\\app3administrator</resource><resource key=\"Password\">PasswordHere</resource>",
                DateCreated = System.DateTime.Now,
                LastUpdated = zeroDate
            };

            // Written as a verbatim string, so quotes are doubled and each backslash is literal,
            // unlike the escaped strings around it. INCLUDEPATHSNFILENAMES holds
            // semicolon-separated entries, each with three pipe-separated fields: a wildcard path
            // pattern, a file-name pattern and an extension token whose letter case varies between
            // entries. NUMHOURSBACK is 30.
            pcPlugInValue plgvalue6 = new pcPlugInValue()
            {
                SendEmailWithResults = 0,
                DemoMode = 0,
                TypePlugIn = "VerifyFileExists",
                Runversion = 1,
                TypeOnFailure = "JOBFAILSTOP",
                ExecuteOrder = 1,
                pcJobActionId = objJobActionVerifyBU.Id,
                name = "Verify Daily Backup Files",
                description = "",
                PlugInText = @"<resource key=""PROCESSFOLDER"">m:\</resource><resource key=""NUMHOURSBACK"">30</resource><resource key=""INCLUDEPATHSNFILENAMES"">*app2\daily*|*app2_backup*|bak;*app3db\daily\app4*|*app4_backup*|dif;*app3db\daily\app3*|*app3_backup*|dif;*app3db\daily\performance*|*performance_backup*|DIF;*app3db\daily\portal*|*portal_backup*|DIF;*app5\daily*|*app5*|TRN;*svn\tmp*|*app6*|zip;*svn\tmp*|*cod-*|zip;*svn\tmp*|*app7*|zip;*svn\tmp*|*app3-*|zip;*svn\tmp*|*app8*|zip;*svn\tmp*|*app9*|zip;*Application\daily\bak*|Application Daily|BAK</resource>",
                DateCreated = System.DateTime.Now,
                LastUpdated = zeroDate
            };

            // Last step of the daily verify job.
            pcPlugInValue plgvalue7 = new pcPlugInValue()
            {
                SendEmailWithResults = 0,
                DemoMode = 0,
                TypePlugIn = "MountDrive",
                Runversion = 1,
                TypeOnFailure = "JOBFAILCONTINUE",
                ExecuteOrder = 2,
                pcJobActionId = objJobActionVerifyBU.Id,
                name = "Unmap Network Drive",
                description = "",
                PlugInText = "<resource key=\"Action\">UnMap</resource><resource key=\"Force\">True</resource><resource key=\"Persistent\">True</resource><resource key=\"LocalDrive\">m:</resource>",
                DateCreated = System.DateTime.Now,
                LastUpdated = zeroDate
            };

            //** Weekly

            pcPlugInValue plgvalue8 = new pcPlugInValue()
            {
                SendEmailWithResults = 0,
                DemoMode = 0,
                TypePlugIn = "MountDrive",
                Runversion = 1,
                TypeOnFailure = "JOBFAILSTOP",
                ExecuteOrder = 0,
                pcJobActionId = objJobActionVerifyBUWeekly.Id,
                name = "Map Network Drive",
                description = "Maps a Drive to the Archive Server",
                PlugInText = "<resource key=\"Action\">Map</resource><resource key=\"Force\">True</resource><resource key=\"Persistent\">True</resource><resource key=\"LocalDrive\">m:</resource><resource key=\"PromptForCredentials\">False</resource><resource key=\"ShareName\">\\\\192.168.0.2\\LocalAppData</resource><resource key=\"SaveCredentials\">False</resource><resource key=\"Login\">Domain\\app3administrator</resource><resource key=\"Password\">PasswordHere</resource>",
                DateCreated = System.DateTime.Now,
                LastUpdated = zeroDate
            };

            // Weekly counterpart of the daily check. It uses the same entry format with weekly
            // folder patterns and the same NUMHOURSBACK value of 30.
            pcPlugInValue plgvalue9 = new pcPlugInValue()
            {
                SendEmailWithResults = 0,
                DemoMode = 0,
                TypePlugIn = "VerifyFileExists",
                Runversion = 1,
                TypeOnFailure = "JOBFAILSTOP",
                ExecuteOrder = 1,
                pcJobActionId = objJobActionVerifyBUWeekly.Id,
                name = "Verify Weekly Backup Files",
                description = "",
                PlugInText = @"<resource key=""PROCESSFOLDER"">m:\</resource><resource key=""NUMHOURSBACK"">30</resource><resource key=""INCLUDEPATHSNFILENAMES"">*app2\weekly*|*app2_backup*|bak;*app3db\weekly*|*app2_backup*|bak;*app3db\weekly\app4*|*app4_backup*|dif;*app3db\weekly\app3*|*app3_backup*|dif;*app3db\weekly\performance*|*performance_backup*|DIF;*app3db\weekly\portal*|*portal_backup*|DIF;*app5\weekly*|*app5*|TRN;*Application\weekly\bak*|Application weekly|BAK</resource>",
                DateCreated = System.DateTime.Now,
                LastUpdated = zeroDate
            };

            pcPlugInValue plgvalue10 = new pcPlugInValue()
            {
                SendEmailWithResults = 0,
                DemoMode = 0,
                TypePlugIn = "MountDrive",
                Runversion = 1,
                TypeOnFailure = "JOBFAILCONTINUE",
                ExecuteOrder = 2,
                pcJobActionId = objJobActionVerifyBUWeekly.Id,
                name = "Unmap Network Drive",
                description = "",
                PlugInText = "<resource key=\"Action\">UnMap</resource><resource key=\"Force\">True</resource><resource key=\"Persistent\">True</resource><resource key=\"LocalDrive\">m:</resource>",
                DateCreated = System.DateTime.Now,
                LastUpdated = zeroDate
            };

            // The only step of SynchFiles, so its ExecuteOrder is 0. It copies from ProcessFolder
            // to TargetFolder with NumHoursBack 24, OverrideFile True, MoveFileFlag False and
            // recursion on, and it excludes pdb files.
            pcPlugInValue plgvalue11 = new pcPlugInValue()
            {
                SendEmailWithResults = 1,
                DemoMode = 1,
                TypePlugIn = "FileCopyMove",
                Runversion = 1,
                TypeOnFailure = "JOBFAILSTOP",
                ExecuteOrder = 0,
                pcJobActionId = objJobActionSynchFiles.Id,
                name = "Backup Application Attachments",
                description = "Backup Application Attachments",
                PlugInText = "<resource key=\"ProcessFolder\">C:\\code\\MEF2_Preview3</resource><resource key=\"TargetFolder\">c:\\temp\\_test</resource><resource key=\"NumHoursBack\">24</resource><resource key=\"OverrideFile\">True</resource><resource key=\"MoveFileFlag\">False</resource><resource key=\"CompareEachFile\">False</resource><resource key=\"UseHourSystem\">False</resource><resource key=\"RecurseFolder\">True</resource><resource key=\"IncludeFilenames\"></resource><resource key=\"IncludeFolders\"></resource><resource key=\"IncludeExtensions\"></resource><resource key=\"ExcludeFilenames\"></resource><resource key=\"ExcludeFolders\"></resource><resource key=\"ExcludeExtensions\">pdb</resource>",
                DateCreated = System.DateTime.Now,
                LastUpdated = zeroDate
            };

            // The only step of the run-file job. It starts ProgramName from ProgramDirectory with
            // ProgramParameters, and CaptureOutput is true.
            pcPlugInValue plgvalue12 = new pcPlugInValue()
            {
                SendEmailWithResults = 1,
                DemoMode = 1,
                TypePlugIn = "FileRun",
                Runversion = 1,
                TypeOnFailure = "JOBFAILSTOP",
                ExecuteOrder = 0,
                pcJobActionId = objJobActionRunFile.Id,
                name = "Run Notepad.exe",
                description = "Run Notepad.exe",
                PlugInText = "<resource key=\"ProgramDirectory\">C:\\Windows</resource><resource key=\"CaptureOutput\">true</resource><resource key=\"ProgramParameters\">C:\\Data\\changesummary.txt</resource><resource key=\"ProgramName\">notepad.exe</resource>",
                DateCreated = System.DateTime.Now,
                LastUpdated = zeroDate
            };


            // Getplugins sorts by ExecuteOrder, so the order of these Add calls does not decide
            // the order in which steps run.
            context.PlugIns.Add(plgvalue1);

            context.PlugIns.Add(plgvalue2);
            context.PlugIns.Add(plgvalue3);
            context.PlugIns.Add(plgvalue4);

            context.PlugIns.Add(plgvalue5);
            context.PlugIns.Add(plgvalue6);
            context.PlugIns.Add(plgvalue7);

            context.PlugIns.Add(plgvalue8);
            context.PlugIns.Add(plgvalue9);
            context.PlugIns.Add(plgvalue10);

            context.PlugIns.Add(plgvalue11);

            context.PlugIns.Add(plgvalue12);

            // The second save inserts all twelve plug-in rows.
            context.SaveChanges();

            // Needs the refresh job's Id, so it is built only after the first save.
            pcAuditLog pcAud = new pcAuditLog()
            {
                DateCreated = System.DateTime.Now,
                DateActualRun = System.DateTime.Now,
                name = "Database Created",
                description = "Initial entry into the audit log table.",
                ErrorTypeId = 0,
                Result = "Normal.",
                pcJobActionId = objJobActionRefresh.Id,
            };
            context.Audits.Add(pcAud);
            // Third and last save, for the single audit row.
            context.SaveChanges();
        }
    }
    

}
