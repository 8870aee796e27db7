/*
 * Native entry points of the client library, bound by name on first call and using the C calling
 * convention. L_Show and L_LoginByCookie take an ANSI string and write a reply into a byte buffer
 * the caller allocates, passing its size as resLen. The caller must then decode that reply. Every
 * method returns an integer status code.
 */
using System.Runtime.InteropServices;

namespace GALDALIA.SDChannel.Plugin.Modules
{
    /// <summary>
    /// 数电客户端接口（DigitalInvoiceClient.dll，在组件目录AddIns\SDChannel\Third）
    /// </summary>
    public static class DigitalInvoiceService
    {
        /// <summary>
        /// File name only, so the loader resolves the library through the normal search path at
        /// first call.
        /// </summary>
        private const string ClientDll = "DigitalInvoiceClient.dll";

        /// <summary>
        /// 客户端是否已安装，0为已安装
        /// </summary>
        [DllImport(ClientDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int L_IsExist();

        /// <summary>
        /// 启动客户端，-1为失败
        /// </summary>
        [DllImport(ClientDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int L_Open();

        /// <summary>
        /// 显示客户端，0为成功
        /// </summary>
        [DllImport(ClientDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int L_Show(string param, [MarshalAs(UnmanagedType.LPArray)] byte[] res, int resLen);

        /// <summary>
        /// 以页面的cookie登录客户端，0为成功
        /// </summary>
        [DllImport(ClientDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int L_LoginByCookie(string json, [MarshalAs(UnmanagedType.LPArray)] byte[] res, int resLen);
    }
}
