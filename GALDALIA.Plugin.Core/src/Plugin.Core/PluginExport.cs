/*
 * Marks a class as a MEF export of IPlugin and carries its name, sort order, state and sharing
 * flag as export metadata.
 */
using System;
using System.ComponentModel.Composition;

namespace GALDALIA.Plugin.Core
{
    /// <summary>
    /// 插件导出标记，导出IPlugin并带上名称等元数据
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PluginExport : ExportAttribute, IMetadata
    {
        public PluginExport() : base(typeof(IPlugin))
        {
        }

        public string Name { get; set; }

        public int Sort { get; set; }

        public object State { get; set; }

        public bool NonShared { get; set; }
    }
}
