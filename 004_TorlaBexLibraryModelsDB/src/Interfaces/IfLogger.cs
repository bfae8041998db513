using System;

namespace TorlaBex.Library.Interfaces
{
    /// <summary>
    /// The trace log that MEF hands to the service, the timer and every plug-in.
    /// </summary>
    public interface IfLogger
    {
        void WriteLine(String strText);
        void WriteError(int errorcode, String strText);
    }
}
