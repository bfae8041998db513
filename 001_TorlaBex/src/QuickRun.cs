/*
 * Runs a scheduled job host: at construction it uses MEF to gather a logger, a data-access object
 * and every IExecute plug-in from the running assembly and an optional plug-ins folder, then
 * builds a ScheduleTimerBase for this machine and wires its events back here. OnStart reloads this
 * machine's active jobs from the database into the timer, and OnStop halts the timer and drops the
 * composed parts. When a job comes due, the elapsed handler fetches its plug-in requests, runs
 * each matching plug-in by type and version, and writes audit entries. It can also email results
 * or failures, or apply the job's failure policy.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Threading;

using TorlaBex.Library.MEF;
using TorlaBex.Library.Events;

using TorlaBex.Library.DBEF;
using TorlaBex.Library.ModelsDB;
using TorlaBex.Library.Interfaces;
using System.Xml;


namespace TorlaBex
{

    public class QuickRun
    {

        #region "Declarations"
        /// <summary>
        /// Built by Compose; it supplies every import below and is reused to fill the timer's
        /// imports, so it must exist before any of them are read.
        /// </summary>
        public CompositionContainer _container;

        /// <summary>
        /// Lazy entries: a plug-in's instance is only created when Value is read, which first
        /// happens while the constructor lists the plug-ins.
        /// </summary>
        [ImportMany(AllowRecomposition = true)]
        public IEnumerable<System.Lazy<IExecute, IExecuteMetadata>> _objPlugIns;

        private string _ComputerName;
        /// <summary>
        /// Created in the constructor after composition; its events are handled by the
        /// _objTimerControl_ methods below.
        /// </summary>
        public ScheduleTimerBase _objTimer;

        private string _pluginspath;
        private string _apppath;

        private IfLogger _log;
        [Import(typeof(IfLogger), AllowRecomposition = true, AllowDefault = false)]
        public IfLogger _objLog
        {
            get { return _log; }
            set { _log = value; }
        }

        private IdoEF _EFDataIO;
        [Import]
        public IdoEF _objDataIO
        {
            get { return _EFDataIO; }
            set { _EFDataIO = value; }
        }

        #endregion

        /// <summary>
        /// Order matters here: Compose fills _objDataIO and _objLog, so the audit write and logging
        /// below would fail on null if they ran before it.
        /// </summary>
        public QuickRun()
        {
            _ComputerName = System.Environment.MachineName;
            _pluginspath = getAssembliesFolder();
            // CodeBase is given in URI form, and this path is only written to the log by OnStart.
            _apppath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);


            Compose();

            _objDataIO.addAuditLog("TorlaBex Service Starting at " + DateTime.Now, "TorlaBex Start", 0, 0, "Starting");

            string strText = string.Format("MEF Initialized.  Composition done for {0} at {1}", _ComputerName, DateTime.Now);
            _objLog.WriteLine(strText);
            _objLog.WriteLine("Composition is done.  Listing Assemblies:");
            foreach (var pt in _container.Catalog.Parts)
            {
                strText = string.Format("Assemblies found: {0}, {1}", pt.Metadata.ToString(), pt.ToString());
                _objLog.WriteLine(strText);
                pt.ExportDefinitions.ToList().ForEach(e => _objLog.WriteLine(e.ToString()));
            }

            _objLog.WriteLine("Plugins found:");
            foreach (var p in _objPlugIns)
            {
                _objLog.WriteLine(p.Metadata.PlugInType);
                _objLog.WriteLine(p.Value.ToString());
            }

            _objLog.WriteLine("Setting up the Timer and events.");
            _objTimer = new ScheduleTimerBase(_ComputerName);
            // The timer is built outside MEF, so its own imports are filled from the same
            // container here, once; later recomposition does not reach it.
            System.ComponentModel.Composition.Primitives.ComposablePart part = AttributedModelServices.SatisfyImportsOnce(_container, _objTimer);
            _objTimer.NextToRunEvent += new NextJobToRunDelegate(_objTimerControl_NextToRunEvent);
            _objTimer.ErrorEvent += new ExceptionDelegate(_objTimerControl_ErrorEvent);
            _objTimer.ElapsedEvent += new TimerElapsedDelegate(_objTimerControl_ElapsedEvent);

        }

        /// <summary>
        /// Reads all mail settings, then builds and sends one message; any failure in either stage
        /// is logged and swallowed, so callers never see an exception from here.
        /// </summary>
        private void sendemail(string strText, string strTitle)
        {
            string _SmtpServer;
            string _SmtpPort;
            string _SmtpFrom;
            string _SmtpTo;
            string _Subject;
            string _SmtpLogin;
            string _SmtpPassword;

            try
            {
                // The AppSettings indexer returns null for a missing key rather than throwing, so
                // a missing setting usually surfaces as an error in the sending block instead.
                _SmtpServer = ConfigurationManager.AppSettings["Mail_Server"];
                _SmtpPort = ConfigurationManager.AppSettings["Mail_Port"];
                _SmtpFrom = ConfigurationManager.AppSettings["Mail_From"];
                _SmtpTo = ConfigurationManager.AppSettings["Mail_To"];
                _Subject = ConfigurationManager.AppSettings["Mail_Subject"];
                // The subject is the configured prefix plus the caller's title, e.g.
                // "Mail_Subject" = "Job:" and title "Backup" gives "Job: Backup".
                _Subject = _Subject + " " + strTitle;
                _SmtpLogin = ConfigurationManager.AppSettings["Mail_Login"];
                _SmtpPassword = ConfigurationManager.AppSettings["Mail_Password"];
            }
            catch (Exception err)
            {
                _objLog.WriteError(0, "Error reading  email setting from the TorlaBex.config file" + System.Environment.NewLine + err.Message);
                return;
            }

            try
            {
                System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage();
                System.Net.Mail.SmtpClient SmtpServer = new System.Net.Mail.SmtpClient(_SmtpServer);
                string[] mailto = (_SmtpTo.Split(';'));

                mail.From = new System.Net.Mail.MailAddress(_SmtpFrom);
                foreach (string to in mailto)
                    mail.To.Add(to);
                mail.Subject = _Subject;
                mail.Body = strText;

                // A non-numeric Mail_Port throws FormatException here and is caught below.
                SmtpServer.Port = int.Parse(_SmtpPort);
                SmtpServer.Credentials = new System.Net.NetworkCredential(_SmtpLogin, _SmtpPassword);
                SmtpServer.EnableSsl = false;

                using (mail)
                using (SmtpServer)
                    SmtpServer.Send(mail);


                _objLog.WriteLine("email Sent Mail_To:" + _SmtpTo + " Date:" + DateTime.Now);

            }
            catch (Exception err)
            {
                _objLog.WriteError(0, "Error sending email." + System.Environment.NewLine + err.Message);
            }

        }

        #region "Events"

        /// <summary>
        /// Logs environment details, then replaces whatever jobs the timer holds with the current
        /// database list for this machine, and finally logs each job's next run time. It relies on
        /// the constructor having run and cannot follow OnStop, which nulls _objDataIO.
        /// </summary>
        public void OnStart()
        {
            /****** Service Information **********/
            string strText = string.Format("[TorlaBex] Service Starting up on [{0}] at [{1}] ", _ComputerName, DateTime.Now);
            _objLog.WriteLine(strText);
            strText = string.Format("Plug-Ins Path: [{0}] ", _pluginspath);
            _objLog.WriteLine(strText);
            strText = string.Format("Assembly and Configuration File Path: [{0}] ", _apppath);
            _objLog.WriteLine(strText);

            _objLog.WriteLine("Database Connection String:");
            string strdb = ConfigurationManager.AppSettings["FileDeleteDB"];

            var connections = ConfigurationManager.ConnectionStrings;

            if (connections != null)
            {
                foreach (ConnectionStringSettings connection in connections)
                {
                    // Only the name and provider: the connection string may carry credentials.
                    strText = string.Format("Connection: {0}, {1}", connection.Name, connection.ProviderName);
                    _objLog.WriteLine(strText);
                }
            }

            _objLog.WriteLine("Retrieving Active Jobs from the database:");
            List<pcJobAction> rv = _objDataIO.getJobActions(_ComputerName);


            // The timer is stopped and emptied before loading, so calling OnStart again does not
            // leave duplicate jobs.
            _objTimer.StopTimer();
            _objTimer.ClearJobs();

            _objLog.WriteLine("Load Jobs into the Timer:");
            _objTimer.AddAllTimedEvent(rv);

            _objLog.WriteLine("TorlaBex Initialization Complete.");
            _objDataIO.addAuditLog("TorlaBex Service Started at " + DateTime.Now, "TorlaBex Start", 0, 0, "Started Successfully");

            List<ScheduledTime> stl = _objTimer.getScheduledJobs();
            foreach (ScheduledTime st in stl)
            {
                strText = String.Format("{0}, [{1}], {2}", st._JobAction.Id, st._JobAction.name, st._NextRunDateTime);
                _objLog.WriteLine(strText);
            }

        }

        /// <summary>
        /// The audit and log writes must come before the container is disposed and the references
        /// are nulled, since both objects come from the container.
        /// </summary>
        public void OnStop()
        {
            _objTimer.StopTimer();
            _objDataIO.addAuditLog("TorlaBex Service Stopped at " + DateTime.Now, "TorlaBex Stop", 0, 0, "Stopped Successfully");
            _objLog.WriteLine("TorlaBex Service Stopped at :" + DateTime.Now);
            _container.Dispose();
            _container = null;
            _objLog = null;
            _objDataIO = null;
            _objPlugIns = null;
        }

        /// <summary>
        /// NameValueCollection.Get returns null for a missing key, so the catch is rarely reached
        /// and a null folder makes Compose fall back to the running assembly alone.
        /// </summary>
        private string getAssembliesFolder()
        {
            string _AssembliesFolder;
            try
            {
                NameValueCollection config = ConfigurationManager.AppSettings;
                _AssembliesFolder = config.Get("AssembliesFolder");
            }
            catch (Exception err)
            {
                throw new Exception("AssembliesFolder not found in the app.config file" + System.Environment.NewLine + err.Message);
            }
            return _AssembliesFolder;
        }

        /// <summary>
        /// Plug-ins come from the running assembly plus the configured folder when it is set and
        /// exists; otherwise only the running assembly is searched.
        /// </summary>
        private void Compose()
        {
            AssemblyCatalog entryPointAssembly = new AssemblyCatalog(Assembly.GetExecutingAssembly());
            if ((_pluginspath != null) && (_pluginspath != "") && Directory.Exists(_pluginspath))
            {
                DirectoryCatalog pluginFiles = new DirectoryCatalog(_pluginspath);
                AggregateCatalog catalog = new AggregateCatalog(entryPointAssembly, pluginFiles);
                _container = new CompositionContainer(catalog);
            }
            else
            {
                _container = new CompositionContainer(entryPointAssembly);
            }
            // Fills this object's imports. A missing IfLogger or IdoEF export, or more than one of
            // either, makes this throw, because neither import allows defaults or several matches.
            _container.ComposeParts(this);
        }

        /// <summary>
        /// Handles the "Refresh" plug-in request: it audits the run and stops the timer. It then
        /// fetches this machine's jobs again and lets the timer compare them with what it holds; a
        /// false result means the timer found nothing to change.
        /// </summary>
        private void servicereset(ScheduledEventArg Args, pcPlugInValue objJobRequested)
        {
            _objTimer.StopTimer();
            _objLog.WriteLine("---------------------------------------------------------------------------->");
            _objDataIO.addAuditLog(Args.EventTime._JobAction.ServerName + " " + Args.EventTime._JobAction.name, "Job Run", 0, Args.EventTime._JobAction.Id, objJobRequested.TypePlugIn + " " + objJobRequested.Runversion.ToString());
            _objLog.WriteLine("Retrieving Active Jobs from the Database and Timer for comparison:");
            List<pcJobAction> jobactionsdb = _objDataIO.getJobActions(_ComputerName);
            bool changes = _objTimer.compareDBjobToTimerjob(jobactionsdb);
            if (changes == false)
            {
                _objLog.WriteLine("No new changes found during the TorlaBex refresh.");
            }
            _objDataIO.addAuditLog(Args.EventTime._JobAction.ServerName + " " + Args.EventTime._JobAction.name, "Job Complete", 0, Args.EventTime._JobAction.Id, "");
            _objLog.WriteLine("----------------------------------------------------------------------------<");

        }

        /// <summary>
        /// Persists each job's newly computed next run time, so the database reflects the timer's
        /// schedule.
        /// </summary>
        public void _objTimerControl_NextToRunEvent(Object sender, ScheduledEventArg Args)
        {
            _objLog.WriteLine("_objTimerControl_NextToRunEvent");
            _objDataIO.updateJobActionNextRunTime(Args.EventTime._JobAction, Args.EventTime._NextRunDateTime);
        }

        /// <summary>
        /// Only the handler name is logged; the exception in e is not written.
        /// </summary>
        public void _objTimerControl_ErrorEvent(Object sender, ExceptionEventArgs e)
        {
            _objLog.WriteLine("_objTimerControl_ErrorEvent");
        }

        /// <summary>
        /// Runs one due job. Its plug-in requests are processed in order; for each, every plug-in
        /// whose metadata type and version both match is executed. The outcome or failure is
        /// audited, and the failure policy may end the whole job early.
        /// </summary>
        public void _objTimerControl_ElapsedEvent(object sender, ScheduledEventArg Args)
        {
            StringBuilder strerr = new StringBuilder();
            bool Found = false;

            // strerr accumulates the plug-ins path and every plug-in type/version inspected across
            // all requests of this job; it is attached to error reports to show what was
            // available.
            strerr.AppendLine(_pluginspath);
            _objLog.WriteLine("_objTimerControl_ElapsedEvent");

            string myResult;
            //get plugin  jobaction where jobactionID
            List<pcPlugInValue> jobrequests = _objDataIO.Getplugins(Args.EventTime._JobAction.Id);
            // Last-run time and the "Job Start" audit are recorded before any plug-in runs, so
            // they are written even if every request fails.
            _objDataIO.updateJobActionLastRun(Args.EventTime._JobAction, DateTime.Now);
            _objDataIO.addAuditLog(Args.EventTime._JobAction.ServerName + " " + Args.EventTime._JobAction.name, "Job Start", 0, Args.EventTime._JobAction.Id, "");

            foreach (pcPlugInValue jobrequested in jobrequests)
            {
                // A request named "Refresh" reloads jobs via servicereset and then stops
                // processing any later requests of this job.
                if (jobrequested.name == "Refresh")
                {
                    servicereset(Args, jobrequested);
                    break;
                }

                Found = false;
                // The loop does not stop at the first match, so two loaded plug-ins with the same
                // type and version would both run for one request.
                foreach (var plugIn in _objPlugIns)
                {
                    strerr.AppendLine(plugIn.Metadata.PlugInType + " v" + plugIn.Metadata.Version);
                    if ((plugIn.Metadata.PlugInType == jobrequested.TypePlugIn) && (plugIn.Metadata.Version == jobrequested.Runversion))
                    {
                        Found = true;
                        try
                        {

                            _objDataIO.addAuditLog(Args.EventTime._JobAction.ServerName + " " + Args.EventTime._JobAction.name, "Job Run", 0, Args.EventTime._JobAction.Id, jobrequested.TypePlugIn + " " + jobrequested.Runversion.ToString());
                            myResult = plugIn.Value.Execute(Args.EventTime._JobAction, jobrequested);
                            // An empty result is replaced with a text naming the plug-in type,
                            // version and request id, so the audit entry never holds an empty
                            // result.
                            if (myResult == "") { myResult = "No Result Text from Plugin: " + jobrequested.TypePlugIn + " " + jobrequested.Runversion.ToString() + " PlugIn ID:" + jobrequested.Id.ToString(); }
                            string strText = String.Format("Job Complete. Job Name:{0},  Job ID: {1}, PlugIn Name:{2}, PlugIn ID: {3}, Result: " + System.Environment.NewLine + "{4}",
                                Args.EventTime._JobAction.ServerName + " " + Args.EventTime._JobAction.name,
                                Args.EventTime._JobAction.Id,
                                jobrequested.TypePlugIn + " " + jobrequested.Runversion.ToString(),
                                jobrequested.Id,
                                myResult);
                            _objDataIO.addAuditLog(Args.EventTime._JobAction.ServerName + " " + Args.EventTime._JobAction.name,
                                                    "Job Complete",
                                                    0,
                                                    Args.EventTime._JobAction.Id,
                                                    myResult);
                            _objLog.WriteLine(strText);
                            // Only the value 1 sends the result mail; the mail subject carries the
                            // request name.
                            if (jobrequested.SendEmailWithResults == 1)
                            {
                                sendemail(strText, jobrequested.name);
                            }
                        }
                        catch (Exception err)
                        {
                            string strexception = err.Message + System.Environment.NewLine + err.StackTrace;
                            try
                            {
                                // Reporting the failure is itself guarded, so an error while
                                // formatting or saving the report does not stop the failure policy
                                // below from running.
                                errormessagewrapper(err, Args, jobrequested, strerr.ToString());
                            }
                            catch (Exception)
                            {
                                _objLog.WriteError(0, "Plugin Failed.  Printing Reason also failed.");
                            }

                            // Failure policy: JOBFAILCONTINUE, or any other value, moves on to the
                            // next plug-in and request. JOBFAILSTOP mails the error and ends the
                            // whole job. JOBFAILRETRY waits and runs the same plug-in once more,
                            // then ends the job whether or not the retry worked.
                            switch (jobrequested.TypeOnFailure)
                            {
                                case "JOBFAILCONTINUE":
                                    {
                                        break;
                                    }
                                case "JOBFAILSTOP":
                                    {
                                        sendemail("Job Failed to Run.  Job Name: " + Args.EventTime._JobAction.name + " Job ID: " + Args.EventTime._JobAction.Id.ToString() + " PlugIn Name:" + jobrequested.name + " PlugIn ID: " + jobrequested.Id.ToString() + System.Environment.NewLine + strexception, jobrequested.name);
                                        return;
                                    }
                                case "JOBFAILRETRY":
                                    {
                                        try
                                        {
                                            // The retry waits 10000 ms, which blocks the thread
                                            // running this handler for 10 seconds.
                                            Thread.Sleep(10000);

                                            myResult = plugIn.Value.Execute(Args.EventTime._JobAction, jobrequested);
                                            _objDataIO.addAuditLog(Args.EventTime._JobAction.ServerName + " " + Args.EventTime._JobAction.name, "Job Complete", 0, Args.EventTime._JobAction.Id, myResult);
                                        }
                                        catch (Exception err1)
                                        {
                                            errormessagewrapper(err1, Args, jobrequested, strerr.ToString());
                                        }
                                        return;
                                    }

                            }

                        }
                    }
                }

                // Checked per request: when no plug-in matched, an error naming the request and
                // the plug-ins that were inspected is audited and logged, and the loop moves on.
                if ((Found == false))
                {
                    errormessagewrapper(new Exception("A plugin matching the specification was not found."), Args, jobrequested, strerr.ToString());

                }
            }

        }

        /// <summary>
        /// Builds one multi-line error text from the exception, job and request details, and writes
        /// it both as a "Job Error" audit entry and as a level-1 log error.
        /// </summary>
        private void errormessagewrapper(Exception e, ScheduledEventArg Args, pcPlugInValue objJobRequested, string strOtherInfo)
        {
            string merr = string.Format(@"_objTimerControl_ElapsedEvent " + System.Environment.NewLine +
                         " Date/Time: {0}, Server Name: {1}, Job Action ID: {2}, Plugin ID: {3}, Plugin Name: {4}, Plugin Version: {5}, Other: {6} " + System.Environment.NewLine +
                         " Error Message: {7} " + System.Environment.NewLine +
                         "Stack Trace: {8}", DateTime.Now, Args.EventTime._JobAction.ServerName, Args.EventTime._JobAction.Id, objJobRequested.Id, objJobRequested.name, objJobRequested.Runversion, strOtherInfo, e.Message, e.StackTrace);
            _objDataIO.addAuditLog(Args.EventTime._JobAction.ServerName + " " + Args.EventTime._JobAction.name, "Job Error", 0, Args.EventTime._JobAction.Id, merr);
            _objLog.WriteError(1, merr);
        }


        /// <summary>
        /// Turns a fragment of resource elements into key/value pairs. For example, &lt;resource
        /// key="a"&gt;1&lt;/resource&gt;&lt;resource key="b"&gt;2&lt;/resource&gt; gives a→"1" and
        /// b→"2".
        /// </summary>
        public Dictionary<string, string> ConvertXMLtoDictionary(string inputtext)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();


            // Wrapping the input in a single root lets LoadXml accept a fragment with several
            // top-level elements, which on its own is not a well-formed document.
            inputtext = "<data>" + inputtext + "</data>";
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(inputtext);

            // Only resource elements directly under the wrapper root are read; nested or
            // differently named elements are ignored.
            XmlNodeList nodes = doc.SelectNodes("data/resource");

            foreach (XmlNode n in nodes)
            {
                // A resource without a key attribute throws NullReferenceException here, and a
                // repeated key makes Dictionary.Add throw ArgumentException, so the whole
                // conversion fails.
                dict.Add(n.Attributes["key"].Value, n.InnerText);

            }
            return dict;
        }


        #endregion

    }
}
