/*
 * Runs as a process that serves one client over a named pipe named after its own process ID,
 * reading one request per line. A line wrapped in regcode tags only stores a registration code,
 * while any other line is Base64-decoded, passed to the native CH_UKey_OperateDisk call by
 * Operate, and answered with one Base64 line. The static CurrentRegCode and IsNeedImportReg fields
 * carry state between requests: a new code sets the flag, and the next Operate call sends an
 * import request first, clearing the flag only on a success return code. The static constructor
 * sets the DLL search path, so it runs before the first native call loads UkeyChannel.dll.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;

namespace GALDALIA.UDiskChannelAppDomain.Plugin
{
    /// <summary>
    /// 基础方法
    /// </summary>
    [Serializable]
    public class DiskChannelBase : MarshalByRefObject
    {
        //当前证书码
        private static string CurrentRegCode = string.Empty;
        //是否需要导入证书 
        private static bool IsNeedImportReg = false;

        #region 静态构造函数，启用扩展库
        static DiskChannelBase()
        {
            // The path is relative to the application's startup folder, so UkeyChannel.dll is
            // looked up in the Ukey subfolder of the add-ins.
            SetDllDirectory(Path.Combine(System.Windows.Forms.Application.StartupPath, "AddIns\\DiskChannel\\Third\\Ukey"));
            // Passing null restores the default DLL search order when this AppDomain unloads.
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => SetDllDirectory(null);
        }
        #endregion


        #region 发票操作
        /// <summary>
        /// The caller allocates the output array and no length is passed, so Operate must size it
        /// large enough before each call.
        /// </summary>
        [DllImport("UkeyChannel.dll", CharSet=CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CH_UKey_OperateDisk(string strInputInfo, [MarshalAs(UnmanagedType.LPArray)] Byte[] strOutputInfo);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool SetDllDirectory(string path);
        #endregion


        #region 主函数
        /// <summary>
        /// 主函数  
        /// 命名管道，接收上传过来的发票开具信息->根据接收到的数据调取K6接口开具发票->将开具结果返回到发票客户端
        /// </summary>
        /// <param name="args">进程ID（客户端使用当前进程ID创建管道）</param>
        static void Main(string[] args)
        {
            // Any exception, including a broken pipe, ends Main silently.
            try
            {
                // 创建命名管道读取发票客户端传送过来的数据
                using (NamedPipeServerStream server = new NamedPipeServerStream(System.Diagnostics.Process.GetCurrentProcess().Id.ToString(), PipeDirection.InOut, 5))
                {
                    // Blocks until a client connects; only this one connection is served, and the
                    // loop ends when it closes.
                    server.WaitForConnection();
                    server.ReadMode = PipeTransmissionMode.Byte;

                    StreamWriter writer = new StreamWriter(server);
                    StreamReader reader = new StreamReader(server);

                    while (true)
                    {
                        // ReadLine returns null once the client closes the pipe, which is the only
                        // way the loop ends.
                        string strInXml = reader.ReadLine();
                        if (strInXml == null)
                        {
                            break;
                        }
                        // Empty lines are skipped and get no reply.
                        if (!string.IsNullOrEmpty(strInXml))
                        {
                            if (strInXml.Contains("<regcode>") && strInXml.Contains("</regcode>"))
                            {
                                // Example: "<regcode>ABC</regcode>" yields "ABC". No reply is
                                // written for a registration line.
                                string regCode = strInXml.Replace("<regcode>", string.Empty).Replace("</regcode>", string.Empty);
                                // Sending the same code again does not trigger another import.
                                if (regCode != CurrentRegCode)
                                {
                                    CurrentRegCode = regCode;
                                    IsNeedImportReg = true;
                                }
                                continue;
                            }
                            // Input that is not valid Base64 is passed on unchanged by
                            // DecodeBase64.
                            strInXml = DecodeBase64(strInXml);
                            string strOutXml = Operate(strInXml);
                            strOutXml = EncodeBase64(strOutXml);

                            writer.WriteLine(strOutXml);
                            // Flushing sends the reply before the next ReadLine blocks.
                            writer.Flush();
                        }
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// 注册码导入接口
        /// </summary>
        /// <returns></returns>
        static string ZCMXML()
        {
            // CurrentRegCode is inserted as-is, without XML escaping.
            StringBuilder strXml = new StringBuilder();
            strXml.AppendLine("<?xml version=\"1.0\" encoding=\"gbk\"?>");
            strXml.AppendLine("<business id=\"11001\" comment =\"注册码导入\" > ");
            strXml.AppendLine("<body>");
            strXml.Append("<zcmxx>").Append(CurrentRegCode).AppendLine("</zcmxx>");
            strXml.AppendLine("</body>");
            strXml.AppendLine("</business>");

            return strXml.ToString();
        }

        /// <summary>
        /// 发票业务操作
        /// </summary>
        /// <param name="inXml">业务入参xml</param>
        /// <returns>业务出参 出参为NUL或空字符串时表示没有返回结果</returns>
        public static string Operate(string inXml)
        {
            string outXml = string.Empty;
            Byte[] outBuf = null;
            // All three markers are needed for the 200 MiB buffer; for example, a query containing
            // <cxfs>1</cxfs> but not 13003 gets the 20 MiB one.
            if (inXml.Contains("发票查询") && inXml.Contains("13003") && inXml.Contains("<cxfs>1</cxfs>"))
            {
                //发票明细自动查询种类可能挺多，所以分配的出参需要尽量大些。
                //一票多税（20有时查询返回会超过（10M））
                outBuf = new Byte[209715200];
            }
            else
            { outBuf = new Byte[20971520]; }

            try
            {
                if (IsNeedImportReg)
                {
                    Byte[] regOut = new Byte[1048576];
                    CH_UKey_OperateDisk(ZCMXML(), regOut);
                    string regOutXml = Encoding.UTF8.GetString(regOut);
                    // Either return code form counts as success; otherwise the flag stays set and
                    // the import is retried before the next request.
                    if (regOutXml.Contains("<returncode>0</returncode>") || regOutXml.Contains("<returncode>00000000</returncode>"))
                    {
                        IsNeedImportReg = false;
                    }
                    regOut = null;
                }
                CH_UKey_OperateDisk(inXml, outBuf);
                // The whole buffer is decoded, so unused zero bytes become '\0' characters that
                // the trim below removes.
                outXml = Encoding.UTF8.GetString(outBuf);
            }
            catch (Exception ex)
            {
                // A failure in the native call becomes a reply with returncode 1, so the client
                // still receives a line.
                outXml = FalseReturnXml(ex.Message);
            }
            finally
            {
                outBuf = null;
            }

            outXml = outXml.TrimEnd(new char[] { '\0' });
            return outXml;
        }

        /// <summary>
        /// 错误信息返回XML
        /// </summary>
        /// <param name="errorMsg">错误信息</param>
        /// <returns>模拟发票开具xml</returns>
        private static string FalseReturnXml(string errorMsg)
        {
            StringBuilder strXml = new StringBuilder();
            strXml.AppendLine("<?xml version=\"1.0\" encoding=\"gbk\"?>");
            strXml.AppendLine("<business comment=\"发票开具\" id=\"13002\">");
            strXml.AppendLine("<body>");
            strXml.AppendLine("<tyxx>");
            strXml.Append("<returncode>1</returncode>");
            // errorMsg is inserted without XML escaping.
            strXml.Append("<returnmsg>" + errorMsg + "</returnmsg>");
            strXml.AppendLine("</tyxx>");
            strXml.AppendLine("</body>");
            strXml.AppendLine("</business>");

            return strXml.ToString();
        }
        
        /// <summary>
        /// 使用UTF8编码 对传入的参数进行base64编码
        /// </summary>
        /// <param name="code">需要传入的字符串</param>
        /// <returns>返回base64编码过的字符串</returns>
        public static string EncodeBase64(string code)
        {
            string encode = "";
            byte[] bytes = Encoding.UTF8.GetBytes(code);
            try
            {
                encode = Convert.ToBase64String(bytes);
            }
            catch
            {
                // If conversion fails, the original text is returned instead of Base64.
                encode = code;
            }
            return encode;
        }

        /// <summary>
        /// 使用UTF8编码 对传入的参数进行base64解码
        /// </summary>
        /// <param name="code">需要解密的字符串</param>
        /// <returns>返回串原始值</returns>
        public static string DecodeBase64(string code)
        {
            string decode = "";
            try
            {
                byte[] bytes = Convert.FromBase64String(code);
                decode = Encoding.UTF8.GetString(bytes);
            }
            catch
            {
                // Invalid Base64 input is returned unchanged, which lets plain text pass through.
                decode = code;
            }
            return decode;
        }

    }
}
