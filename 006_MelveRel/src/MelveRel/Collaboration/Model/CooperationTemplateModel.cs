/*
 * Stores a MessagePack-serialized description, which starts empty, on top of the base model, and
 * shows an instance as its inherited Name.
 */
using MessagePack;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject]
    public class CooperationTemplateModel : SecondModel
    {
        public CooperationTemplateModel() : base()
        {
            Description = string.Empty;
        }
        [Key(9)]
        public string Description { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
