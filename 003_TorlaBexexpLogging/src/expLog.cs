/*
 * Sends log messages to two named trace sources, each tagged with an event type and a numeric
 * code: informational text goes to one source, warnings and errors to the other. The Flush methods
 * push out buffered output for one source at a time.
 */
using System;
using System.Diagnostics;
using System.ComponentModel.Composition;
using TorlaBex.Library.Interfaces;


namespace TorlaBex.expLogging
{
    [Export(typeof(IfLogger))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class expLog : IfLogger
    {
        /// <summary>
        /// These fields are static, so each construction replaces both sources for all instances.
        /// </summary>
        static TraceSource objTraceInfo;
        static TraceSource objTraceError;

        public expLog()
        {
            objTraceInfo  = new TraceSource("TorlaBexInfo");
            objTraceError = new TraceSource("TorlaBexError");
        }


        public void FlushInfo()
        {
            objTraceInfo.Flush();
        }


        public void FlushError()
        {
            objTraceError.Flush();
        }


        public void WriteLine(String strText)
        {
            // Plain lines are logged with event id 0.
            logInfo(TraceEventType.Information, 0, strText);
        }


        public void WriteInfo(int errorcode, String strText)
        {
            logInfo(TraceEventType.Information, errorcode, strText);
        }


        private void logInfo(TraceEventType texttype, int errorcode, String strText)
        {
            objTraceInfo.TraceEvent(texttype, errorcode, strText);
        }


        public void WriteWarn(int errorcode, String strText)
        {
            logError(TraceEventType.Warning, errorcode, strText);
        }


        public void WriteError(int errorcode, String strText)
        {
            logError(TraceEventType.Error, errorcode, strText);
        }


        /// <summary>
        /// Warnings and errors share this one source and differ only by event type.
        /// </summary>
        private void logError(TraceEventType texttype, int errorcode, String strText)
        {
            objTraceError.TraceEvent(texttype, errorcode, strText);
        }
    }
}
