namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// A combo box entry: the displayed text and the value it stands for.
    /// </summary>
    public class CboItemEntity
    {
        public CboItemEntity(string text, object value)
        {
            Text = text;
            Value = value;
        }

        /// <summary>
        /// The text shown in the combo box.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The value behind the entry, such as an element id or a data item.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Combo boxes without an item template show the entry through ToString.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
