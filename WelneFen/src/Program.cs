/*
 * Runs a named-pipe server that takes Base64-encoded JSON requests, one per line, and dispatches
 * each to `AXNOperate`. Each result is written back to the client as one Base64 line. An `"init"`
 * request calls `InitializeV3`, and any other request calls `AisinoBusiness`. Every request first
 * stores its `keyPwd` in the static `AXNOperate.keypwd` before dispatch.
 */
using WelneFen.Module;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.RegularExpressions;

namespace WelneFen
{
    public class Program
    {
        public static void Main(string[] args)
        {
            PipeOperate();
        }
        private static void PipeOperate()
        {
            string recXml = string.Empty;
            try
            {
                // The pipe is named after this process's id, so a client must know that id to
                // connect; at most 5 server instances may share the name.
                using (NamedPipeServerStream pipeStream = new NamedPipeServerStream(System.Diagnostics.Process.GetCurrentProcess().Id.ToString(), PipeDirection.InOut, 5))
                {
                    pipeStream.WaitForConnection();
                    pipeStream.ReadMode = PipeTransmissionMode.Byte;
                    var streamWriter = new StreamWriter(pipeStream);
                    var streamReader = new StreamReader(pipeStream);
                    string result = string.Empty;
                    
                    AXNOperate axn = new AXNOperate();
                    // Only the first connected client is served; an empty line or end of stream
                    // (`ReadLine` returns null) stops the loop and disposes the pipe.
                    while (true)
                    {
                        recXml = streamReader.ReadLine();
                        if (string.IsNullOrEmpty(recXml))
                        {
                            Logger.WriteErrLog("入参为空");
                            break;
                        }
                        recXml = DecodeBase64(recXml);
                        Logger.WriteLog("入参：" + MaskKeyPwd(recXml), "Log");
                        Dictionary<string, object> indic = JsonConvert.DeserializeObject<Dictionary<string, object>>(recXml);
                        string operate = indic["operate"].ToString();
                        // Every request must carry `keyPwd`, even non-init ones; a missing key
                        // throws `KeyNotFoundException`, which ends serving.
                        AXNOperate.keypwd = indic["keyPwd"].ToString();
                        if (operate == "init")
                        {
                            result = JsonConvert.SerializeObject(axn.InitializeV3(AXNOperate.keypwd));
                        }
                        else
                        {
                            // A negative or out-of-range `businessId` makes `Convert.ToUInt32`
                            // throw.
                            uint businessId = Convert.ToUInt32(indic["businessId"]);
                            string inputJson = indic["inputJson"].ToString();
                            
                            result = axn.AisinoBusiness(businessId, inputJson);                            
                        }
                        // An init result is serialized to JSON first, while a business result is
                        // already a string; both are then encoded.
                        result = EncodeBase64(result);
                        streamWriter.WriteLine(result);
                        streamWriter.Flush();
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                // This catch wraps the whole session, so one malformed request ends the server
                // rather than only that request.
                Logger.WriteErrLog("报文解析异常,recXml:" + MaskKeyPwd(recXml) + ex.ToString());
            }
        }

        private static string MaskKeyPwd(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // Replaces the quoted or bare `keyPwd` value with `"***"`, e.g. `{"keyPwd": "abc"}`
            // becomes `{"keyPwd": "***"}`.
            return Regex.Replace(text, "(\"keyPwd\"\\s*:\\s*)(\"[^\"]*\"|[^,}\\s]*)", "$1\"***\"");
        }

        public static string EncodeBase64(string code)
        {
            string encode = "";
            byte[] bytes = Encoding.UTF8.GetBytes(code);
            try
            {
                // Encodes UTF-8 bytes, e.g. `"hi"` (0x68 0x69) becomes `"aGk="`.
                encode = Convert.ToBase64String(bytes);
            }
            catch
            {
                encode = code;
            }
            return encode;
        }

        /// Base64解密
        /// 需要解密的字符串
        /// 解密后的字符串
        public static string DecodeBase64(string code)
        {
            string decode = "";
            // Invalid Base64 throws here, outside the try, so it reaches the caller.
            byte[] bytes = Convert.FromBase64String(code);
            try
            {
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
