using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using GARVELIO.MelveRel.ConfigurationCache.ExpressionParser;

namespace GARVELIO.MelveRel.Extend
{
    /// <summary>
    /// Fills the text display formats of the customizations. A format is a TextParser whose Key
    /// areas name the properties to show (by name or id) and whose other areas are fixed text,
    /// e.g. the areas "[", Key "id", "] ", Key "name" with id "R1" and name "Speed" give
    /// "[R1] Speed".
    /// </summary>
    public class ExpressionParserService
    {
        private static ExpressionParserService _instance;

        private ExpressionParserService()
        {
        }

        public static ExpressionParserService Instance()
        {
            if (_instance == null)
            {
                _instance = new ExpressionParserService();
            }
            return _instance;
        }

        /// <summary>
        /// The areas of the format that stand for property values, in order.
        /// </summary>
        public List<TextArea> GetVariables(TextParser parser)
        {
            if (parser == null)
            {
                return new List<TextArea>();
            }
            return parser.Areas.Where(o => o.AreaType == AreaType.Key).ToList();
        }

        /// <summary>
        /// The plain text of the format with every variable replaced by its value; a variable
        /// without a value gives empty text.
        /// </summary>
        public string ConvertToSimpleString(TextParser parser, Dictionary<string, string> values)
        {
            if (parser == null)
            {
                return string.Empty;
            }
            var text = new StringBuilder();
            foreach (var area in parser.Areas)
            {
                if (area.AreaType == AreaType.Key)
                {
                    text.Append(GetValue(values, area.Text));
                }
                else
                {
                    text.Append(HttpUtility.HtmlDecode(area.Text));
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// The format as a styled text (TextParser JSON) whose variable areas hold their values,
        /// keeping every area's style; the given format itself is left unchanged.
        /// </summary>
        public string ConvertToJsonString(TextParser parser, Dictionary<string, string> values)
        {
            if (parser == null)
            {
                return string.Empty;
            }
            var result = TextParser.ToBody(parser.ToString()) ?? new TextParser();
            foreach (var area in result.Areas)
            {
                if (area.AreaType == AreaType.Key)
                {
                    area.Text = HttpUtility.HtmlEncode(GetValue(values, area.Text));
                }
            }
            return result.ToString();
        }

        private static string GetValue(Dictionary<string, string> values, string key)
        {
            if (values != null && key != null && values.TryGetValue(key, out var value))
            {
                return value ?? string.Empty;
            }
            return string.Empty;
        }
    }
}
