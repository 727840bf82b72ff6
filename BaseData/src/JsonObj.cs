using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BaseData
{
    /// <summary>
    /// Json 对象：对象为 Dictionary&lt;string, object&gt;，数组为 ArrayList
    /// </summary>
    public class JsonObj
    {
        private readonly JObject obj;

        public JsonObj() : this(new JObject())
        {
        }

        private JsonObj(JObject obj)
        {
            this.obj = obj;
        }

        /// <summary>
        /// 解析 Json 对象，格式不对时抛出异常
        /// </summary>
        public static JsonObj Parse(string json)
        {
            return new JsonObj(JObject.Parse(json));
        }

        /// <summary>
        /// 解析 Json 数组，不是数组时返回 null
        /// </summary>
        public static ArrayList ParseArray(string json)
        {
            try
            {
                return (ArrayList)ToObject(JArray.Parse(json));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string Obj2Json<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// 值的文本，数字与布尔值也转为文本；没有或为 null 时为 ""
        /// </summary>
        public string Get(string key)
        {
            JToken token = obj[key];
            if (token is JValue)
            {
                return MdConvert.ToString(((JValue)token).Value, "");
            }
            return token == null ? "" : token.ToString(Formatting.None);
        }

        public ArrayList GetArrayList(string key)
        {
            return ToObject(obj[key]) as ArrayList;
        }

        private static object ToObject(JToken token)
        {
            if (token is JArray)
            {
                return new ArrayList(token.Select(ToObject).ToList());
            }
            if (token is JObject)
            {
                return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToObject(p.Value));
            }
            return (token as JValue)?.Value;
        }

        /// <summary>
        /// 读取 Json 文件，没有或读不了时为新对象
        /// </summary>
        public static T Load<T>(string path) where T : new()
        {
            try
            {
                if (File.Exists(path))
                {
                    return JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? new T();
                }
            }
            catch (Exception)
            {
            }
            return new T();
        }

        public static bool Save(string path, object value)
        {
            try
            {
                File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
