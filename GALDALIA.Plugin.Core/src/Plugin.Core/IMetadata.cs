/*
 * Metadata view the host reads from each PluginExport attribute: name, sort order, state and
 * sharing flag.
 */
namespace GALDALIA.Plugin.Core
{
    /// <summary>
    /// 插件元数据，取自PluginExport
    /// </summary>
    public interface IMetadata
    {
        string Name { get; }

        int Sort { get; }

        object State { get; }

        bool NonShared { get; }
    }
}
