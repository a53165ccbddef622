namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// One style property that the style panel offers for an element: ID and ControlType choose
    /// its editor, Name is the style key the style triggers act on, MarkId is the group it is shown
    /// in and the key that routes its changes to a style trigger, and Visibility is the lowest
    /// level that shows it (1 standard, 2 expert).
    /// </summary>
    public class ElementStyleDefinition
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string MarkId { get; set; }
        public string ControlType { get; set; }
        public int Visibility { get; set; }

        /// <summary>
        /// The options of a drop-down style value, separated by ';'.
        /// </summary>
        public string ControlFill { get; set; }
    }
}
