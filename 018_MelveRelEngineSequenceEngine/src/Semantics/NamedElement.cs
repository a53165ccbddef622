/*
 * Abstract element adding a name, set via property or setName alike.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public abstract class NamedElement : Element
    {

        public string name { get; set; } 

        public void setName(string name)
        {
            this.name = name; 
        }
    }
}
