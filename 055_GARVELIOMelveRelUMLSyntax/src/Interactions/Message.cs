using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Interactions;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class Message : NamedElement
    {

        /**
         * References the argument values of the message.
         */
       
        public List<ValueSpecification> argument = new List<ValueSpecification>();
        /**
         * Setter for {@link #getArgument argument}
         * @generated
         */
        public void addArgument(ValueSpecification specification)
        {
            argument.Add(specification);
        }

        public void setArgument(List<ValueSpecification> valueSpecifications)
        {
            this.argument = valueSpecifications;
        }

        /**
         * References the connector that this Message is sent over.
         */
      
        public Connector connector = null;
        /**
         * Setter for {@link #getConnector connector}
         * @generated
         */
        public void setConnector(Connector conn)
        {
            connector = conn;
        }

        /**
         * References the Interaction owning this Message.
         */
       
        public Interaction interaction = null;
        /**
         * Setter for {@link #getInteraction interaction}
         * @generated
         */
        public void setInteraction(Interaction interac)
        {
            interaction = interac;
        }

        /**
         * Specifies the MessageKind.
         */
        
        public MessageKind messageKind;
        
        public void setMessageKind(MessageKind kind)
        {
            messageKind = kind;
        }

        /**
         * Specifies the kind of communication that is represented by the Message.
         */
      
        public MessageSort messageSort ;
       
        public void setMessageSort(MessageSort sort)
        {
            this.messageSort = sort;
        }

        /**
         * References the event occurrence that details the receipt of the Message; its fragment ordering is thus given as the occurrence’s ordering.
         */
       
        public MessageEnd receiveEvent = null;
        /**
         * Setter for {@link #getReceiveEvent receiveEvent}
         * @generated
         */
        public void setReceiveEvent(MessageEnd messageEnd)
        {
            receiveEvent = messageEnd;
        }

        /**
         * References the event occurrence that details the sending of the Message.
         */
       
        public MessageEnd sendEvent = null;
        /**
         * Setter for {@link #getSendEvent sendEvent}
         * @generated
         */
        public void setSendEvent(MessageEnd messageEnd)
        {
            sendEvent = messageEnd;
        }

        /**
         * References the signature of the message invoked (such as the name of an operation requesting a reply).
         */
       
        public NamedElement signature = null;
        /**
         * Setter for {@link #getSignature signature}
         * @generated
         */
        public void setSignature(NamedElement element)
        {
            signature = element;
        }
    }

}
