/*
 * Runs a print helper that serves requests over a named pipe to a single client. Each request is
 * one line of Base64-encoded UTF-8 JSON whose values are strings. The loop decodes the line and
 * passes dylx, app, inXml and type to the native print component through its wide-character entry
 * point. It then writes back the Base64-encoded reply or error message as one line. Both Base64
 * helpers return their input unchanged if the conversion throws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.IO.Pipes;
using System.IO;
using System.Diagnostics;

namespace GALDALIA.PrintChannel.Plugin
{
    class Program
    {

        [DllImport("PrintChannel.dll", SetLastError = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CH_PostAndRecvEx(string pInXml, int dylx, string type, int app, [MarshalAs(UnmanagedType.LPArray)] byte[] pOutXml);
        
        /// <summary>
        /// Strings are marshalled as Unicode. The native side fills pOutXml, but the buffer's
        /// length is not passed, so OperateServer chooses its size.
        /// </summary>
        [DllImport("PrintChannel.dll", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CH_PostAndRecvExW(string pInXml, int dylx, string type, int app, [MarshalAs(UnmanagedType.LPArray)] byte[] pOutXml);

        static void Main(string[] args)
        {
            PipeOperate();
        }

        /// <summary>
        /// 管道通信
        /// </summary>
        private static void PipeOperate()
        {
            try
            {
                JavaScriptSerializer json = new JavaScriptSerializer();
                // Lifts the default JSON length limit so that a large inXml can still be
                // deserialized.
                json.MaxJsonLength = int.MaxValue;
                
                // The pipe is named after this process's id in decimal, so a client that knows the
                // id can connect. The last argument allows up to five server instances of that
                // name.
                using (NamedPipeServerStream pipe = new NamedPipeServerStream(Process.GetCurrentProcess().Id.ToString(), PipeDirection.InOut, 5))
                {
                    // Blocks until a client connects; only this first connection is ever served.
                    pipe.WaitForConnection();
                    pipe.ReadMode = PipeTransmissionMode.Byte;

                    StreamWriter sw = new StreamWriter(pipe);
                    StreamReader sr = new StreamReader(pipe);
                    // The loop ends only through an exception, such as a closed connection or bad
                    // JSON, and the process then exits. A request that lacks a key, has a
                    // non-numeric value or fails in the print component is answered with its error.
                    while (true)
                    {
                        //接收数据
                        string input;
                        input = sr.ReadLine();
                        input = DecodeBase64(input);
                        Dictionary<string, string> param = json.Deserialize<Dictionary<string, string>>(input);

                        //执行
                        string result;
                        try
                        {
                            int dylx = int.Parse(param["dylx"].ToString());
                            int app = int.Parse(param["app"].ToString());
                            string inXml = param["inXml"];
                            string type = param["type"];
                            result = OperateServer(inXml, dylx, type, app);
                        }
                        catch (Exception ex)
                        {
                            // Only the message text is sent back, so the client cannot tell it
                            // from a normal reply by its form.
                            result = ex.Message;
                        }

                        //返回数据
                        result = EncodeBase64(result);
                        // StreamWriter buffers its output, so the Flush after it is what actually
                        // sends the reply to the waiting client.
                        sw.WriteLine(result);
                        sw.Flush();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 操作新打印组件
        /// </summary>
        /// <param name="inXml"></param>
        /// <param name="dylx"></param>
        /// <param name="type"></param>
        /// <param name="app"></param>
        /// <returns></returns>
        private static string OperateServer(string inXml, int dylx, string type, int app)
        {
            string outXml = string.Empty;
            byte[] outBuf = null;

            // The limit 2097152 is 2 × 1024 × 1024 characters. For example, a 3,000,000-character
            // inXml gets a 10,485,760-byte buffer.
            if (inXml.Length > 2097152)
            {
                //插件打印的服务端接收缓冲区设置为10MB
                outBuf = new byte[1024 * 1024 * 10];
            }
            else
            {
                //插件打印的服务端接收缓冲区设置为5MB
                outBuf = new byte[1024 * 1024 * 5];
            }

            try
            {
                CH_PostAndRecvExW(inXml, dylx, type, app, outBuf);
                // The whole buffer is decoded, including the unused zero bytes after the reply,
                // which become '\0' characters.
                outXml = Encoding.UTF8.GetString(outBuf);
            }
            catch (Exception ex)
            {
                // The message wraps ex.ToString(), so the text returned to the client includes the
                // stack trace.
                throw new Exception("新打印组件调用异常：" + ex.ToString());
            }
            finally
            {
                outBuf = null;
            }

            // new char[1] holds a single '\0', so this strips the trailing NULs. A 100-byte ASCII
            // reply in a 5 MB buffer ends up as 100 characters.
            outXml = outXml.TrimEnd(new char[1]);
            return outXml;
        }

        /// <summary>
        /// Base64加密，解密是DecodeBase64
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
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
                encode = code;
            }
            return encode;
        }

        /// <summary>
        /// Base64解密，加密是EncodeBase64
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string DecodeBase64(string code)
        {
            string decode = "";
            try
            {
                // Text that is not valid Base64 falls through to the catch and is used as-is, so a
                // plain JSON line is also accepted.
                byte[] bytes = Convert.FromBase64String(code);
                decode = Encoding.UTF8.GetString(bytes);
            }
            catch
            {
                decode = code;
            }
            return decode;
        }
    }
}
