/*
 * Pairs one data property with its value before and after a change; the constructor sets all
 * three, and each stays writable afterwards.
 */
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Command
{
    public class PropertyInfo
    {
        public PropertyInfo(DataProperty property,string oldValue,string newValue)
        {
            DataProperty = property;
            OldValue = oldValue;
            NewValue = newValue;
        }
        public DataProperty DataProperty { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }
}
