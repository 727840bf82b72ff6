namespace BaseUI
{
    /// <summary>
    /// 网页地址
    /// </summary>
    public static class WebAddress
    {
        /// <summary>
        /// 程序集内网页资源的域名
        /// </summary>
        public static string LocalDomain { get; set; } = "lantalio.web";

        /// <summary>
        /// 主界面网页
        /// </summary>
        public static string ReleaseSite => "http://" + LocalDomain + "/Web/index.html";
    }
}
