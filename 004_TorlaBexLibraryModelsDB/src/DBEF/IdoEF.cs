/*
 * Contract for reading a machine's enabled jobs and their steps, and for writing run times and
 * audit rows. The two update methods return empty text on success and non-empty text when the row
 * changed after it was read.
 */
using System;
using System.Collections.Generic;
using TorlaBex.Library.ModelsDB;

namespace TorlaBex.Library.DBEF
{
    /// <summary>
    /// Data access that the service imports through MEF.
    /// </summary>
    public interface IdoEF
    {
        string updateJobActionNextRunTime(pcJobAction objJobAction, DateTime nextrundatetime);
        void addAuditLog(string strDescription, string strName, int iTypeId, long iJobActionID, string strResult);
        string updateJobActionLastRun(pcJobAction objJobAction, DateTime runlasttime);
        List<pcPlugInValue> Getplugins(long JobActionId);
        List<pcJobAction> getJobActions(string strServerName);
    }
}
