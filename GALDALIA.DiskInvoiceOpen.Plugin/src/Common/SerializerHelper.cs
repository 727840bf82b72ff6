/*
 * Wraps XmlSerializer to save an object to a file and load it back, and to convert an object to or
 * from an XML string. The file methods open the stream with FileShare.ReadWrite and close it in
 * finally, whether serialization succeeds or fails, and they pass any exception on to the caller.
 * The string methods use an XmlWriter over a StringBuilder and an XmlTextReader with resolution
 * turned off.
 */
namespace Common
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// 序列化助手
    /// </summary>
    public class SerializerHelper
    {
        public static void SaveXml(object obj, string filename)
        {
            FileStream fs = null;
            try
            {
                // FileMode.Create replaces the content of any existing file of that name.
                fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                // The runtime type of obj decides the XML shape; a null obj throws here, and
                // finally still runs, though fs is still null at that point.
                XmlSerializer xs = new XmlSerializer(obj.GetType());
                xs.Serialize(fs, obj);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }

        public static object LoadXml(Type type, string filename)
        {
            FileStream fs = null;
            try
            {
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                XmlSerializer xs = new XmlSerializer(type);
                // The result is returned as object, so the caller must cast it to the requested
                // type.
                return xs.Deserialize(fs);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }

        public static string ToXml<T>(T item)
        {
            XmlSerializer x = new XmlSerializer(item.GetType());
            StringBuilder sb = new StringBuilder();
            // An XmlWriter over a StringBuilder writes UTF-16, so the emitted declaration names
            // utf-16.
            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(sb))
            {
                x.Serialize(writer, item);
                return sb.ToString();
            }
        }

        /// <summary>
        /// XML反序列化成对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="str">XML字符串</param>
        /// <returns></returns>
        public static T FromXml<T>(string str)
        {
            XmlSerializer x = new XmlSerializer(typeof(T));
            System.Xml.XmlTextReader textReader = new System.Xml.XmlTextReader(new StringReader(str));
            // With a null XmlResolver the reader does not fetch external DTDs or entities named in
            // the string.
            textReader.XmlResolver = null;
            using (System.Xml.XmlReader xmlReader = textReader)
            {
                return (T)x.Deserialize(xmlReader);
            }
        }
    }
}
