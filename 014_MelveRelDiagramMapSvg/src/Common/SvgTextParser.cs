/*
 * Holds text areas and a default font name and size read from JSON. ToBody is the entry point and
 * returns null for empty text or when deserialization throws a JsonException.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace MelveRel.DiagramMap.Svg.Common
{
    /// <summary>
    /// JSON格式文本（多个文本区）的解析对象
    /// </summary>
    public class SvgTextParser
    {
        private List<SvgTextArea> m_list = new List<SvgTextArea>();

        /// <summary>
        /// 文本区
        /// </summary>
        public List<SvgTextArea> Areas
        {
            get
            {
                // JSON can assign null through the setter, so the getter creates an empty list
                // again instead of returning null.
                if (m_list == null) m_list = new List<SvgTextArea>();
                return m_list;
            }
            set { m_list = value; }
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
        /// 由JSON文本得到解析对象；空文本或格式错误时返回 null
        /// </summary>
        public static SvgTextParser? ToBody(string str)
        {
            if (string.IsNullOrEmpty(str)) return null;
            try
            {
                // Json.NET returns null for the literal text "null", so the result can be null
                // even when no exception is thrown.
                return JsonConvert.DeserializeObject<SvgTextParser>(str);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
