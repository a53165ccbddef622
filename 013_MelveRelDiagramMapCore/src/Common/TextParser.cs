/*
 * Holds styled text as a list of TextArea parts plus a default font name and size, and moves it to
 * and from JSON with Newtonsoft.Json. Text joins the parts' text, and GetMainText and SetMainText
 * work on the first area flagged IsMain. GetWidth adds up each area's formatted width. IsJsonStr
 * checks that a string parses as a JSON object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Layout;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 文本解析对象
    /// </summary>
    public class TextParser
    {
        List<TextArea> m_list;
        string m_text = null;
        
        /// <summary>
        /// 文本
        /// </summary>
        [JsonIgnore]
        public string Text
        {
            get 
            {
                // The joined text is cached in m_text once it is non-empty, and later changes to
                // Areas do not refresh it. JsonIgnore keeps it out of the JSON.
                if( string.IsNullOrEmpty( m_text ) )
                {
                    foreach( TextArea ta in Areas )
                    {
                        m_text += ta.Text;
                    }
                }

                return m_text;
            }
        }
      
        /// <summary>
        /// 文本区
        /// </summary>
        public List<TextArea> Areas
        {
            get 
            {
                // Recreated on demand, so a null assigned through the setter or read from JSON
                // still yields an empty list.
                if( m_list == null )
                    m_list = new List<TextArea>();
                return m_list;
            }
            set
            {
                m_list = value;
            }
        }

        /// <summary>
        /// 缺省字体名
        /// </summary>
        public string FontName { get; set; } = "Microsoft YaHei UI";

        /// <summary>
        /// 缺省字体大小
        /// </summary>
        public float FontSize { get; set; } = 8;
            
        /// <summary>
        /// 构造
        /// </summary>
        public TextParser()
        {
            m_list = new List<TextArea>();
        }


        public override string ToString()
        {
            // Serialises the whole object, including Areas and the default font settings, in the
            // form ToBody reads back.
            return JsonConvert.SerializeObject(this);
        }


        public static TextParser ToBody(string str)
        {
            TextParser ret = null;

            // Any deserialisation exception is swallowed and null returned, and the JSON text
            // "null" also gives null, so callers must check the result.
            try
            {
                ret = JsonConvert.DeserializeObject<TextParser>(str);
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// 获取主文本
        /// </summary>
        /// <returns></returns>
        public string GetMainText()
        {
            // Only the first area with IsMain is used; without one, GetMainText returns null and
            // SetMainText does nothing.
            TextArea ta = Areas.FirstOrDefault(c => c.IsMain);
            if (ta != null)
            {
                return ta.Text;
            }
            return null;
        }

        /// <summary>
        /// 设置主文本
        /// </summary>
        /// <param name="text"></param>
        public void SetMainText(string text)
        {
            TextArea ta = Areas.FirstOrDefault(c => c.IsMain);
            if (ta != null)
            {
                ta.Text = text;
            }
        }

        /// <summary>
        /// 判断字符串是否是JSON
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static bool IsJsonStr(string jsonString)
        {
            return IsJsonByJToken(jsonString);
        }

        private static bool IsJsonStrByTextParser(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString) || !jsonString.Contains("{")) return false;
            try
            {
                TextParser te = ToBody(jsonString);
                return te != null;
            }
            catch
            {
                return false;
            }
        }

        private static bool IsJsonByJToken1(string jsonString)
        {
            if (string.IsNullOrWhiteSpace(jsonString))
                return false;

            // 去除首尾空格
            jsonString = jsonString.Trim();

            // 检查基本特征
            if (!(jsonString.StartsWith("{") && jsonString.EndsWith("}")) &&
                !(jsonString.StartsWith("[") && jsonString.EndsWith("]")))
            {
                return false;
            }

            try
            {
                // 尝试序列化为JToken
                JToken.Parse(jsonString);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool IsJsonByJToken(string jsonString)
        {
            // The trimmed input must start and end with matching braces or brackets before parsing
            // is tried. A bracketed array parses but fails the type check, so "[1]" gives false
            // while " {"a":1} " gives true.
            if (string.IsNullOrWhiteSpace(jsonString))
                return false;

            // 去除首尾空格
            jsonString = jsonString.Trim();

            // 检查基本特征
            if (!(jsonString.StartsWith("{") && jsonString.EndsWith("}")) &&
                !(jsonString.StartsWith("[") && jsonString.EndsWith("]")))
            {
                return false;
            }

            try
            {
                JToken parsedToken = JToken.Parse(jsonString);

                // 只有对象才算 JSON
                return parsedToken.Type == JTokenType.Object;
            }
            catch (JsonReaderException)
            {
                // JSON 格式错误
                return false;
            }
            catch (Exception)
            {
                // 捕获其他异常
                return false;
            }
        }

        /// <summary>
        /// 获取文本所占宽
        /// </summary>
        /// <returns></returns>
        public double GetWidth()
        {
            double total = 0;
            foreach (TextArea ta in Areas)
            {
                // Widths of all areas are summed; an area whose GetFormattedText returns null adds
                // nothing.
                FormattedText size = ta.GetFormattedText(this,0);
                if( size != null )
                    total += size.Width;
            }
            return total;
        }
    }
}
