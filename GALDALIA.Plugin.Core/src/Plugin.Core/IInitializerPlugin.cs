/*
 * Parses startup arguments and holds the protocol signing state, which can be set directly or
 * loaded from the registry.
 */
using GALDALIA.Plugin.Entity.EInvoice;

namespace GALDALIA.Plugin.Core
{
    /// <summary>
    /// 初始化插件（Init）：启动参数与启动配置
    /// </summary>
    public interface IInitializerPlugin
    {
        void InitProgramArg(string[] args);

        void Init(string arg);

        EInvoiceProtocolInfo GetProtocolInfo();

        void SetProtocolInfo(EInvoiceProtocolInfo protocolInfo);

        /// <summary>
        /// 从注册表读取已保存的协议签署情况
        /// </summary>
        void SetProtocolInfoByRegistry();
    }
}
