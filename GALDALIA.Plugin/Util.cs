using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace GALDALIA.Basic.Util.Utils
{
    public interface ILogging
    {
        void Info(string message);
        void Error(string message);
        void Error(Exception ex);
        void Error(string message, Exception ex);
    }

    /// <summary>
    /// Appends dated lines to Logs/yyyy-MM-dd.log beside the host.
    /// </summary>
    public class LoggingManager : ILogging
    {
        static readonly LoggingManager defaultLogging = new LoggingManager();
        static readonly string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

        public static ILogging GetDefaultLogging()
        {
            return defaultLogging;
        }

        public void Info(string message) => Write("INFO", message);

        public void Error(string message) => Write("ERROR", message);

        public void Error(Exception ex) => Write("ERROR", ex.ToString());

        public void Error(string message, Exception ex) => Write("ERROR", message + ex);

        void Write(string level, string message)
        {
            lock (this)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd") + ".log"), $"{DateTime.Now:HH:mm:ss.fff} {level} {message}{Environment.NewLine}");
            }
        }
    }

    public static class XmlUtil
    {
        /// <summary>
        /// The object's XML without declaration or namespaces.
        /// </summary>
        public static string XmlSerialize<T>(T obj)
        {
            var sw = new StringWriter();
            using (var writer = XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true }))
                new XmlSerializer(typeof(T)).Serialize(writer, obj, new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }));
            return sw.ToString();
        }

        /// <summary>
        /// The document's XML, led by an XML declaration (one without encoding if it has none).
        /// </summary>
        public static string ConvertXmlToString(XmlDocument doc)
        {
            return (doc.FirstChild is XmlDeclaration ? "" : "<?xml version=\"1.0\"?>") + doc.OuterXml;
        }
    }

    public static class BrowerUtil
    {
        /// <summary>
        /// Opens the URL in the user's browser: Mono cannot shell-open a URL itself, so outside
        /// Windows xdg-open does it.
        /// </summary>
        public static void OpenBrowerUrl(string url)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("xdg-open", url);
            else
                Process.Start(url);
        }
    }
}

namespace GALDALIA.Basic.Util
{
    public static class ReadAndWriteConfigIni
    {
        public static string GetBase64FromImage(string filePath)
        {
            return Convert.ToBase64String(File.ReadAllBytes(filePath));
        }
    }
}
