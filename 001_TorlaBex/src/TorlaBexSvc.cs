using System.ServiceProcess;

namespace TorlaBex
{
    /// <summary>
    /// The Windows service: builds the host on start and stops it on stop.
    /// </summary>
    public class TorlaBexSvc : ServiceBase
    {
        private QuickRun _objQuickRun;

        public TorlaBexSvc()
        {
            ServiceName = "TorlaBex";
        }

        protected override void OnStart(string[] args)
        {
            _objQuickRun = new QuickRun();
            _objQuickRun.OnStart();
        }

        protected override void OnStop()
        {
            _objQuickRun.OnStop();
        }
    }
}
