/*
 * Wraps parsed text as an IParsedValue. GetValue returns the string as given, and the explicit
 * IParsedValue.GetType reports ValueType.TEXT.
 */
namespace MelveRel.Engine.Scxml2.Model
{
    [System.Serializable]
    public class TextValue : IParsedValue
    {
        private string txt;
        private bool iscdata;
        
        public TextValue(string text, bool isCData)
        {
            this.txt = text;
            this.iscdata = isCData;
        }

        public object GetValue()
        {
            return this.txt;
        }
        ValueType IParsedValue.GetType()
        {
            return ValueType.TEXT;
        }
    }
}
