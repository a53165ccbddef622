/*
 * A multiplicity element that attaches one connector end to a role, with optional defining-end and
 * part-with-port properties. All three start null.
 */
namespace GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers
{
    public class ConnectorEnd : CommonStructure.MultiplicityElement
    {
        public Classification.Property definingEnd = null;
        public Classification.Property partWithPort = null;
        public ConnectableElement role = null;

        public void setDefiningEnd(Classification.Property property)
        {
            definingEnd = property;
        }
        public void setPartWithPort(Classification.Property property)
        {
            partWithPort = property;
        }
        /// <summary>
        /// setRole does not add this end to the role's end list.
        /// </summary>
        public void setRole(ConnectableElement element)
        {
            role = element;
        }
    }
}
