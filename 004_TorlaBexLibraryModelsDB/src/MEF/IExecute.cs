using TorlaBex.Library.ModelsDB;

namespace TorlaBex.Library.MEF
{
    /// <summary>
    /// A plug-in step: runs one pcPlugInValue of a job and returns its result text.
    /// </summary>
    public interface IExecute
    {
        string Execute(pcJobAction jobaction, pcPlugInValue plugininfo);
    }

    /// <summary>
    /// The metadata each plug-in exports, matched against the step's TypePlugIn and Runversion.
    /// </summary>
    public interface IExecuteMetadata
    {
        string PlugInType { get; }
        int Version { get; }
    }
}
