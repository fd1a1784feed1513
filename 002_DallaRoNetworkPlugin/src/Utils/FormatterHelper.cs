/*
 * Static helpers that turn objects into JSON, binary-formatted bytes or a name-to-string
 * dictionary and back, and that wrap text in a Unity rich-text color tag. The binary pair catches
 * any exception and returns null, so callers must treat null as failure. GetHtmlColorString packs
 * a Color into one int with ColorToInt and prints it as eight hex digits with DecimalToHex.
 */
using System;
using System.Web.Script.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace DallaRo.Network.Plugin.Utils
{
    public static class FormatterHelper
    {
        public static JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
        public static String ToJson(object obj)
        {
            return javaScriptSerializer.Serialize(obj);
        }

        public static object FromJson(String jsonString)
        {
            return javaScriptSerializer.DeserializeObject(jsonString);
        }

        public static List<T> FromJson<T>(String jsonString)
        {
            // Expects a JSON array, and each element is converted to T.
            return javaScriptSerializer.Deserialize<List<T>>(jsonString);
        }

        public static BinaryFormatter formatter = new BinaryFormatter();
        public static Byte[] Serialize(object obj)
        {
            Byte[] bytes = null;
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    formatter.Serialize(ms, obj);
                    ms.Seek(0L, SeekOrigin.Begin);
                    bytes = new Byte[ms.Length];
                    ms.Read(bytes, 0, bytes.Length);
                }
            }
            catch (Exception)
            {
                // Any failure, such as a type without the Serializable attribute, gives null
                // instead of an exception.
                return null;
            }
            return bytes;
        }

        public static object Deserialize(Byte[] buffer)
        {
            object obj = null;
            try
            {
                using (MemoryStream ms = new MemoryStream(buffer))
                {
                    obj = formatter.Deserialize(ms);
                }
            }
            catch (Exception)
            {
                return null;
            }
            return obj;
        }

        public static Dictionary<string, string> SerializeToDictionary(object obj)
        {
            PropertyInfo[] ps = obj.GetType().GetProperties();
            Dictionary<string, string> dic = new Dictionary<string, string>(ps.Length);
            foreach (var p in ps)
            {
                object value = p.GetValue(obj, null);
                // Null property values become empty strings so that every property gets an entry.
                string str = (value == null) ? string.Empty : value.ToString();
                dic.Add(p.Name, str);
            }
            return dic;
        }

        public static string GetHtmlColorString(string str, Color color)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<color=#");
            string hex = DecimalToHex(ColorToInt(color));
            sb.Append(hex);
            sb.Append(">");
            sb.Append(str);
            sb.Append("</color>");
            return sb.ToString();
        }

        public static int ColorToInt(Color c)
        {
            int retVal = 0;
            // Channels are packed as R, G, B, A from the top byte down, and each must lie in 0..1
            // to fit its byte.
            retVal |= Mathf.RoundToInt(c.r * 255f) << 24;
            retVal |= Mathf.RoundToInt(c.g * 255f) << 16;
            retVal |= Mathf.RoundToInt(c.b * 255f) << 8;
            retVal |= Mathf.RoundToInt(c.a * 255f);
            return retVal;
        }

        public static string DecimalToHex(long num)
        {
            // Masking keeps the low 32 bits, so a negative packed int prints in its unsigned form:
            // opaque red packs to -16776961, masks to 0xFF0000FF and prints "FF0000FF".
            num &= 0xFFFFFFFFL;
            return num.ToString("X8");
        }
    }
}
