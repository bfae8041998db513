/*
 * Data-access service exported through MEF as IdoEF. It reads enabled jobs and their plug-in
 * steps, and it writes schedule times and audit rows. Each method opens its own MainContext and
 * disposes it before returning, so returned entities are detached and the update methods reattach
 * the caller's object. The two update methods return an empty string on success and a message plus
 * stack trace on failure, while addAuditLog lets exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using TorlaBex.expDB.EF;
using TorlaBex.Library.DBEF;
using TorlaBex.Library.ModelsDB;

using System.ComponentModel.Composition;

namespace TorlaBex.expDB
{
    /// <summary>
    /// The Shared creation policy gives one instance per MEF container.
    /// </summary>
    [Export(typeof(IdoEF))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class expDataIO:IdoEF
    {
        public expDataIO()
        {
            // No query runs here, so the database is created or seeded only on a later method's
            // first query.
            using (MainContext context = new MainContext())
            {
                Database.SetInitializer(new MainContextInitializer());
            }
        }

        public string updateJobActionNextRunTime(pcJobAction objJobAction, DateTime nextrundatetime)
        {
            string strRetVal = "";
            using (MainContext context = new MainContext())
            {
                try
                {
                    // Attach treats the object as unchanged, and then only RunTimeNext and
                    // LastUpdated are flagged as modified. The UPDATE therefore writes just those
                    // two columns and ignores any other edits on the caller's object, which is
                    // itself changed in place.
                    context.JobActions.Attach(objJobAction);

                    objJobAction.LastUpdated = DateTime.Now;
                    objJobAction.RunTimeNext = nextrundatetime;

                    context.Entry(objJobAction).Property(u => u.RunTimeNext).IsModified = true;
                    context.Entry(objJobAction).Property(u => u.LastUpdated).IsModified = true;
                    context.SaveChanges();
                    strRetVal = "";
                }
                catch (Exception e)
                {
                    // Success is signalled only by an empty string, so callers must test the
                    // returned text rather than catch an exception.
                    strRetVal = e.Message + System.Environment.NewLine + e.StackTrace;
                }
            }
            return strRetVal;
        }

        public void addAuditLog(string strDescription, string strName, int iTypeId, long iJobActionID, string strResult)
        {
            using (MainContext context = new MainContext())
            {
                pcAuditLog audit = new pcAuditLog();
                audit.DateActualRun = DateTime.Now;
                audit.DateCreated = DateTime.Now;
                audit.description = strDescription;
                audit.ErrorTypeId = (long)iTypeId;
                audit.name = strName;
                audit.pcJobActionId = iJobActionID;
                audit.Result = strResult;

                context.Audits.Add(audit);
                context.SaveChanges();
            }
        }

        public string updateJobActionLastRun(pcJobAction objJobAction, DateTime runlasttime)
        {
            string strRetVal = "";
            using (MainContext context = new MainContext())
            {
                try
                {
                    // As above, only RunTimeLast and LastUpdated are written. RunTimeLast gets the
                    // time passed in, LastUpdated the current time.
                    context.JobActions.Attach(objJobAction);

                    objJobAction.LastUpdated = DateTime.Now;
                    objJobAction.RunTimeLast = runlasttime;

                    context.Entry(objJobAction).Property(u => u.RunTimeLast).IsModified = true;
                    context.Entry(objJobAction).Property(u => u.LastUpdated).IsModified = true;
                    context.SaveChanges();
                    strRetVal = "";
                }
                catch (Exception e)
                {
                    strRetVal = e.Message + System.Environment.NewLine + e.StackTrace;
                }
            }
            return strRetVal;
        }

        public List<pcPlugInValue> Getplugins(long JobActionId)
        {
            using (MainContext context = new MainContext())
            {

                // Steps come back sorted by ExecuteOrder ascending. ToList runs the query before
                // the context is disposed. An unknown JobActionId gives an empty list.
                var tmpResults = (
                    from plg in context.PlugIns
                    where plg.pcJobActionId == JobActionId
                    orderby plg.ExecuteOrder
                    select plg).ToList();

                return tmpResults;
            }
        }

        public List<pcJobAction> getJobActions(string strServerName)
        {
            using (MainContext context = new MainContext())
            {

                // A job is returned only when it is enabled, its server name matches, and now
                // falls between StartDate and EndDate inclusive. DateTime.Now inside this query is
                // translated to the database's current time and is not read on this machine.
                var tmpResults = context.JobActions
                    .Where(ja => ja.JobEnabled == 1
                            && ja.ServerName == strServerName
                            && ja.StartDate <= System.DateTime.Now
                            && ja.EndDate >= System.DateTime.Now)
                    .ToList<pcJobAction>();

                return tmpResults;
            }
        }

    }
}
