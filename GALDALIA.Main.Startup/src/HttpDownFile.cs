/*
 * Updates a local file over HTTP in two requests. DownProc first asks fetchUrl for a download
 * address, sending the local version as a query parameter, and then streams the body at that
 * address into fileName. GetDownUrl returns an empty string on any failure, and DownProc treats
 * that as nothing to download, so callers only ever see true or false. The constructor's three
 * values are the only shared state and never change afterwards.
 */
using System.Text;
using System.Net;
using System.IO;


namespace GALDALIA.Main.Startup
{
    public class HttpDownFile
    {
        private string fileName { get; set; } //存储的文件名
        private string fetchUrl { get; set; } //获取下载地址的参数
        private string version { get; set; } //本地版本号

        /// <param name="fileName">本地文件名</param>
        /// <param name="url">获取下载地址的参数</param>
        /// <param name="version">本地版本号</param>
        public HttpDownFile(string fileName, string url,string version)
        {
            this.fileName = fileName;
            this.fetchUrl = url;
            this.version = version;
        }



        /// <summary>
        /// 获取下载地址
        /// </summary>
        /// <returns></returns>
        private string GetDownUrl()
        {
            string url = string.Empty;
            try
            {
                // The whole response body, read as text, becomes the download address just as it
                // is.
                System.Net.WebRequest wReq = System.Net.WebRequest.Create(fetchUrl + "?version=" + version);
                System.Net.WebResponse wResp = wReq.GetResponse();
                System.IO.Stream s = wResp.GetResponseStream();
                using (System.IO.StreamReader sr = new System.IO.StreamReader(s, System.Text.Encoding.Default))
                {
                    url = sr.ReadToEnd();
                }
            }
            catch
            {
                // Any failure, such as an unreachable server or an error status, gives an empty
                // string instead of an exception.
                url = string.Empty;
            }
            return url;

        }

        /// <summary>
        /// http方式下载文件
        /// </summary>
        /// <param name="downUrl">下载文件地址</param>
        /// <returns></returns>
        private bool StartDownFile(string downUrl)
        {
            bool result = false;
            // The data goes to a side file first and replaces the local file only once it is all
            // there, so a failed download leaves the old file as it was.
            string partName = fileName + ".part";
            System.Net.HttpWebResponse myrp = null;
            System.IO.Stream st = null;
            System.IO.Stream so = null;
            try
            {
                System.Net.HttpWebRequest Myrq = System.Net.WebRequest.Create(downUrl) as System.Net.HttpWebRequest; //创建一个http对象
                myrp = Myrq.GetResponse() as System.Net.HttpWebResponse; //使用HttpWebRequest.GetResponse()方法获得HttpWebResponse对象
                long totalBytes = myrp.ContentLength; //从Internet资源返回数据的总字节数
                st = myrp.GetResponseStream(); //创建一个Stream对象
                so = new System.IO.FileStream(partName, System.IO.FileMode.Create);//将Internet资源返回的数据写入文件        
                long totalDownloadedByte = 0;
                // Copies in 1 KB chunks until Read returns 0, which marks the end of the response
                // stream.
                byte[] by = new byte[1024];
                int osize = st.Read(by, 0, by.Length); //使用Read方法从响应中读取数据
                while (osize > 0)
                {
                    totalDownloadedByte = osize + totalDownloadedByte;
                    so.Write(by, 0, osize);
                    osize = st.Read(by, 0, by.Length); //使用read方法从响应中读取数据
                }
                // Both streams are closed before the copy so the side file is complete on disk and
                // no longer held open.
                so.Close();
                st.Close();
                // Copying with overwrite replaces any existing local file, and then the side file
                // is removed.
                File.Copy(partName, fileName, true);
                File.Delete(partName);
                result = true;
            }
            catch
            {
                // On failure the side file stays on disk, and the next attempt truncates it
                // through FileMode.Create.
                so?.Close();
                st?.Close();
                myrp?.Close();
                result = false;
            }
            return result;
        }


        /// <summary>
        /// 实施下载文件方法
        /// </summary>
        /// <returns></returns>
        public bool DownProc()
        {
            bool result = false;
            string downUrl = GetDownUrl();
            // An empty address skips the download, so the method returns false.
            if (downUrl != null && downUrl != string.Empty)
            {
                result = StartDownFile(downUrl); //调用                
            }
            return result;
        }

    }
}
