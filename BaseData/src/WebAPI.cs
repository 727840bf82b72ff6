/*
 * Holds three kinds of shared helpers. The first turns strings into DES-encrypted Base64 text and
 * back, using a fixed key and IV. The second is a process-wide event hub, so code can raise
 * plugin, window, user and exit actions without holding a reference to whoever handles them. The
 * third stores proxy and service-host settings and sends GET requests that return text or parsed
 * Json. Get calls sGet, and sGet calls GetClient; both return empty values on failure and never
 * throw.
 */
namespace BaseData
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Cache;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Encode and Decode are inverses: text goes through a DES encryptor into memory and out as
    /// Base64, and Decode runs that path backwards with the same key and IV.
    /// </summary>
    public class Encrypt
    {
        private const string IV_64 = "CHANGEIV";
        private const string KEY_64 = "CHANGEME";

        public static string Decode(string data)
        {
            // Blank input gives "" but input that is not valid Base64 gives null, so callers must
            // handle both. Text that is valid Base64 but not produced by Encode throws from
            // ReadToEnd instead.
            if (string.IsNullOrWhiteSpace(data))
            {
                return "";
            }
            // Each 8-character ASCII constant becomes the 8 bytes that DES requires for both the
            // key and the IV.
            byte[] bytes = Encoding.ASCII.GetBytes(KEY_64);
            byte[] rgbIV = Encoding.ASCII.GetBytes(IV_64);
            byte[] buffer = null;
            try
            {
                buffer = Convert.FromBase64String(data);
            }
            catch
            {
                return null;
            }
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            MemoryStream stream = new MemoryStream(buffer);
            // StreamReader's default UTF-8 decoding matches the StreamWriter default used in
            // Encode.
            return new StreamReader(new CryptoStream(stream, provider.CreateDecryptor(bytes, rgbIV), CryptoStreamMode.Read)).ReadToEnd();
        }

        public static string Encode(string data)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(KEY_64);
            byte[] rgbIV = Encoding.ASCII.GetBytes(IV_64);
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            MemoryStream stream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(stream, provider.CreateEncryptor(bytes, rgbIV), CryptoStreamMode.Write);
            StreamWriter writer = new StreamWriter(cryptoStream);
            writer.Write(data);
            // This flush moves the writer's buffered characters into the crypto stream.
            // FlushFinalBlock must come after it, so the padded last block holds all the text;
            // without that block the output is short and cannot be decoded.
            writer.Flush();
            cryptoStream.FlushFinalBlock();
            writer.Flush();
            // GetBuffer returns the whole internal array, which can be longer than the data, so
            // Length limits the slice. For example, 5 ASCII characters pad to one 8-byte block,
            // which becomes 12 Base64 characters.
            return Convert.ToBase64String(stream.GetBuffer(), 0, (int)stream.Length);
        }
    }

    /// <summary>
    /// A single shared instance. Each raise method calls its event only when a handler is
    /// subscribed, so raising with no subscriber does nothing.
    /// </summary>
    public class GlobalDelegate
    {
        private static GlobalDelegate global;

        public event DownloadPluginEventHanlder DownloadPluginEvent;

        public event ExitSysEventHandler ExitSysEvent;

        public event LocalPluginExistsEventHandler LocalPluginExistsEvent;

        public event OpenPluginEventHandler OpenPluginEvent;

        public event OpenSpecFrmEventHandler OpenSpecFrmEvent;

        public event RefreshPluginEventHandler RefreshPluginEvent;

        public event ShowModelProgressEventHandler ShowModelProgressEvent;

        public event StopPlayVoiceEventHandler StopPlayVoiceEvent;

        public event SwitchUserEventHandler SwitchUserEvent;

        public event UpdateUserInfoEventHanlder UpdateUserInfoEvent;

        public event ViewImgEventHandler ViewImgEvent;

        private GlobalDelegate()
        {
        }

        public void DownloadPlugin(SysPluginModel pluginModel)
        {
            if (this.DownloadPluginEvent != null)
            {
                this.DownloadPluginEvent(pluginModel);
            }
        }

        public void ExitSys(bool IsDirectExit = true)
        {
            if (this.ExitSysEvent != null)
            {
                this.ExitSysEvent(IsDirectExit);
            }
        }

        /// <summary>
        /// Returns null when no handler is subscribed. With several handlers, only the last one's
        /// return value comes back.
        /// </summary>
        public string[] LocalPluginExists(string softKey)
        {
            if (this.LocalPluginExistsEvent != null)
            {
                return this.LocalPluginExistsEvent(softKey);
            }
            return null;
        }

        public void OpenPlugin(SysPluginModel pluginModel)
        {
            if (this.OpenPluginEvent != null)
            {
                this.OpenPluginEvent(pluginModel);
            }
        }

        public void OpenSpecFrm(string url, int width, int height, SpecFrmModel key, string name, bool canclose)
        {
            if (this.OpenSpecFrmEvent != null)
            {
                this.OpenSpecFrmEvent(url, width, height, key, name, canclose);
            }
        }

        public void RefreshPlugin()
        {
            if (this.RefreshPluginEvent != null)
            {
                this.RefreshPluginEvent();
            }
        }

        public void ShowModelProgress(object model)
        {
            if (this.ShowModelProgressEvent != null)
            {
                this.ShowModelProgressEvent(model);
            }
        }

        public void StopPlayVoice(string msgId)
        {
            if (this.StopPlayVoiceEvent != null)
            {
                this.StopPlayVoiceEvent(msgId);
            }
        }

        public void SwitchUser()
        {
            if (this.SwitchUserEvent != null)
            {
                this.SwitchUserEvent();
            }
        }

        public void UpdateUserInfo()
        {
            if (this.UpdateUserInfoEvent != null)
            {
                this.UpdateUserInfoEvent();
            }
        }

        public void ViewImg(string weburl, string imgurl, int width, int heigth, List<string> list)
        {
            if (this.ViewImgEvent != null)
            {
                this.ViewImgEvent(weburl, imgurl, width, heigth, list);
            }
        }

        /// <summary>
        /// The instance is created on first access and then reused, so every caller subscribes to
        /// and raises the same events.
        /// </summary>
        public static GlobalDelegate Instance
        {
            get
            {
                if (global == null)
                {
                    global = new GlobalDelegate();
                }
                return global;
            }
        }

        public delegate void DownloadPluginEventHanlder(SysPluginModel pluginModel);

        public delegate void ExitSysEventHandler(bool IsExit = true);

        public delegate string[] LocalPluginExistsEventHandler(string softKey);

        public delegate void OpenPluginEventHandler(SysPluginModel pluginModel);

        public delegate void OpenSpecFrmEventHandler(string url, int width, int height, SpecFrmModel key, string name, bool canclose);

        public delegate void RefreshPluginEventHandler();

        public delegate void ShowModelProgressEventHandler(object model);

        public delegate void StopPlayVoiceEventHandler(string msgId);

        public delegate void SwitchUserEventHandler();

        public delegate void UpdateUserInfoEventHanlder();

        public delegate void ViewImgEventHandler(string weburl, string imgurl, int width, int heigth, List<string> list);
    }

    /// <summary>
    /// Proxy settings that InitialWebAPI stores in WebAPI.CurrProxyClass.
    /// </summary>
    public class ProxyClass
    {
        public ProxyType ProxyType { get; set; }

        public string ProxyHost { get; set; }

        public int ProxyPort { get; set; }
    }

    public static class WebAPI
    {
        /// <summary>
        /// 服务地址：请求发往这里，代替地址中的主机（appSettings 的 ServiceHost，没有时为本机）；为空时发往地址中的主机
        /// </summary>
        public static string ServiceHost { get; set; } = System.Configuration.ConfigurationManager.AppSettings["ServiceHost"] ?? "http://127.0.0.1:8090/";

        public static ProxyClass CurrProxyClass { get; set; }

        public static void InitialWebAPI(ProxyClass proxy)
        {
            // Only stores the given value, which may be null; it does not check it.
            CurrProxyClass = proxy;
        }

        /// <param name="timeout">超时，毫秒</param>
        /// <param name="useToken">请求带上登录用户的 Token</param>
        public static HttpProc.WebClient GetClient(int timeout, bool useToken)
        {
            // The timeout is in milliseconds, so sGet's 30000 is 30 seconds.
            return new HttpProc.WebClient(useToken) { Timeout = timeout };
        }

        /// <summary>
        /// GET 的回复文本，失败时记录日志并返回 ""
        /// </summary>
        public static string sGet(string url, bool useToken)
        {
            try
            {
                return GetClient(30000, useToken).DownloadString(url);
            }
            catch (Exception ex)
            {
                // Every failure is logged with its URL and flattened to "", so callers cannot tell
                // a failed request from an empty reply.
                AppUtility.WriteLog("WebAPI", url + "：" + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// GET 的回复 Json，失败时为空对象
        /// </summary>
        public static JsonObj Get(string url, bool useToken)
        {
            try
            {
                // If parsing the reply throws, the catch returns a new, empty JsonObj.
                return JsonObj.Parse(sGet(url, useToken));
            }
            catch (Exception)
            {
                return new JsonObj();
            }
        }

        internal static string MapUrl(string url)
        {
            return string.IsNullOrEmpty(ServiceHost) ? url : ServiceHost.TrimEnd('/') + new Uri(url).PathAndQuery;
        }
    }
}
