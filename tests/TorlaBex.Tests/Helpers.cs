using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using TorlaBex.Library.MEF;
using TorlaBex.Library.ModelsDB;
using Xunit;

// The plug-ins keep state between runs and the tests share one database, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorlaBex.Tests
{
    static class Helpers
    {
        public static readonly string PluginsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins");
        static CompositionContainer _container;

        /// <summary>
        /// A plug-in as the service gets it: composed by MEF from the plug-in folder, with the real logger.
        /// </summary>
        public static IExecute PlugIn(string strType)
        {
            if (_container == null)
                _container = new CompositionContainer(new DirectoryCatalog(PluginsPath));
            return _container.GetExports<IExecute, IExecuteMetadata>()
                .Single(p => p.Metadata.PlugInType == strType && p.Metadata.Version == 1).Value;
        }

        public static string Run(string strType, int iDemoMode, params string[] aSettings)
        {
            var job = new pcJobAction { Id = 1, name = "test job" };
            var step = new pcPlugInValue { Id = 2, TypePlugIn = strType, Runversion = 1, DemoMode = iDemoMode, PlugInText = Resources(aSettings) };
            return PlugIn(strType).Execute(job, step);
        }

        /// <summary>
        /// Step settings as the seeded rows hold them, from "Key=Value" pairs.
        /// </summary>
        public static string Resources(params string[] aSettings)
        {
            return string.Concat(aSettings.Select(s => string.Format("<resource key=\"{0}\">{1}</resource>",
                s.Substring(0, s.IndexOf('=')), s.Substring(s.IndexOf('=') + 1))));
        }

        /// <summary>
        /// A new folder whose whole path is upper case: VerifyFileExists upper-cases its folder, as
        /// Windows paths are case-blind, and Linux paths are not.
        /// </summary>
        public static string NewFolder()
        {
            string strFolder = Path.Combine("/TORLABEX-TESTS", Guid.NewGuid().ToString("N").ToUpper());
            Directory.CreateDirectory(strFolder);
            return strFolder;
        }

        /// <summary>
        /// Writes a file under the folder, last written the given number of hours ago.
        /// </summary>
        public static string MakeFile(string strFolder, string strRelative, double dHoursOld)
        {
            string strPath = Path.Combine(strFolder, strRelative);
            Directory.CreateDirectory(Path.GetDirectoryName(strPath));
            File.WriteAllText(strPath, strRelative);
            File.SetLastWriteTime(strPath, DateTime.Now.AddHours(-dHoursOld));
            return strPath;
        }
    }
}
