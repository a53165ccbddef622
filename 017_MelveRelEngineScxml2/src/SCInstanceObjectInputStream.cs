/*
 * An empty class: only a parameterless constructor, no fields or methods.
 */
namespace MelveRel.Engine.Scxml2
{
    public class SCInstanceObjectInputStream
    {
        public SCInstanceObjectInputStream()
        {

        }
    }


}
