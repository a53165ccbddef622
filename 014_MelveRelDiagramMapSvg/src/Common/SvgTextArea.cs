/*
 * Holds a text string with a main flag, an optional icon reference and rectangle, a horizontal
 * offset and width, and font styling, all serializable by Newtonsoft.Json.
 */
using Avalonia;
using Avalonia.Media;
using Newtonsoft.Json;

namespace MelveRel.DiagramMap.Svg.Common
{
    /// <summary>
    /// Opt-out mode serializes every public property unless it is marked to be ignored.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class SvgTextArea
    {
        public string Text { get; set; }
        public bool IsMain { get; set; }

        public string IconID { get; set; }

        public string IconFileName { get; set; }

        [JsonConverter(typeof(RectConverter))]
        public Rect IconRect { get; set; }

        public double ToLeft { get; set; }
        public double Width { get; set; }

        public bool IsUnderline { get; set; }
        public bool IsBold { get; set; }

        public FontStyle FontStyle { get; set; } = FontStyle.Normal;


        [JsonConverter(typeof(ColorConverter))]
        public Color FontColor { get; set; } = Colors.Black;

        /// <summary>
        /// Only Text and IsMain are set here, so FontStyle stays Normal and FontColor stays Black.
        /// </summary>
        public SvgTextArea(string text, bool isMain)
        {
            this.Text = text;
            this.IsMain = isMain;
        }
        public override string ToString()
        {
            return this.Text;
        }
    }
}
