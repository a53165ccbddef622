using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Interactions;

namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public abstract class MessageEnd : NamedElement
    {

        /**
         * References the Message for which this represents an end.  This is the message to which the event occurrence belongs.
         */
      
        public Message message = null;
        /**
          * Setter for {@link #getMessage message}
          * @generated
          */
        public void setMessage(Message msg)
        {
            message = msg;
        }
    }

}
