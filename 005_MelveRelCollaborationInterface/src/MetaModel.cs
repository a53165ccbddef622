/*
 * Holds a metamodel's id, name, version and file; ToString returns only the name, so lists display
 * it.
 */
namespace MelveRel.Collaboration.Interface
{
    public class MetaModel
    {
        public string MetaModelId { get; set; }

        public string MetaModelName { get; set; }

        public string ModelVersion { get; set; }  

        public string ModelFile {  get; set; }  

        public override string ToString()
        {
            return MetaModelName;
        }
    }
}
