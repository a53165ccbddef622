/*
 * A named checkbox entry whose name and checked flag are set together through the constructor.
 */
namespace MelveRel.Collaboration.Impl.Model
{
    public class ConfigItem
    {

        public ConfigItem(string name, bool isCheck)
        {
            Name = name;
            IsCheck = isCheck;
        }
        public string Name { get; set; }
        public bool IsCheck { get; set; }
    }
}
