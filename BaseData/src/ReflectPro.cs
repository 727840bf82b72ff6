/*
 * Lists the names of an object's public instance properties that hold simple values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BaseData
{
    public class ReflectPro
    {
        /// <summary>
        /// 获取实体类的属性名
        /// </summary>
        /// <typeparam name="T">泛型</typeparam>
        /// <param name="t">实体类</param>
        public static List<string> GetModelProperty<T>(T t)
        {
            var lst=new List<string>();
            const BindingFlags flag = BindingFlags.Public | BindingFlags.Instance;
            if (t == null)
            {
                return lst;
            }
            PropertyInfo[] pArray = t.GetType().GetProperties(flag);
            if (pArray.Length <= 0)
            {
                return lst;
            }
            
            foreach (PropertyInfo p in pArray)
            {
                var name = p.Name;
                var val = p.GetValue(t, null);
                // Keeps value types, which include enums and nullables, and types whose name
                // begins with String; a null argument gives an empty list.
                if (p.PropertyType.IsValueType || p.PropertyType.Name.StartsWith("String"))
                {
                    lst.Add(name);
                }                
            }
            return lst;
        }

    }
}
