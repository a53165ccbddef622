using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Interactions;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;

namespace GARVELIO.MelveRel.UMLSyntax.InformationFlows
{
    public class InformationFlow : PackageableElement
    {

        /**
         * References InformationItems that may be carried on this InformationFlow.
         */
       
        public List<Classifier> conveyed = new List<Classifier>();
        /**
         * @generated
         */
        public void addConveyed(Classifier classifier)
        {
            conveyed.Add(classifier);
        }
        public void setConveyed(List<Classifier> classifiers)
        {
            conveyed = classifiers;
        }

        /**
         * Designates the NamedElement or NamedElements that originate the information carried by the InformationFlow.
         */
       
        public NamedElement informationSource = null;
        /**
         * Setter for {@link #getInformationSource informationSource}
         * @generated
         */
        public void setInformationSource(NamedElement element)
        {
            informationSource = element;
        }

        /**
         * Designates the NamedElement or NamedElements that are the ultimate recipient of the information being transferred by the InformationFlow.
         */
      
        public NamedElement informationTarget = null;
        /**
         * Setter for {@link #getInformationTarget informationTarget}
         * @generated
         */
        public void setInformationTarget(NamedElement element)
        {
            informationTarget = element;
        }

        /**
         * References the Relationship that is being realized as allowing the association of a NamedElement that plays the role of an information source with a NamedElement that serves as the target of the information.
         */
       
        public List<Relationship> realization = new List<Relationship>();
        /**
         * Setter for {@link #getRealization realization}
         * @generated
         */
        public void addRealization(Relationship relationship)
        {
            realization.Add(relationship);
        }
        public void setRealization(List<Relationship> relationships)
        {
            realization = relationships;
        }

        /**
         * References ActivityEdges that are realizations of this InformationFlow.
         */
       
        public List<ActivityEdge> realizingActivityEdge = new List<ActivityEdge>();
        /**
         * Setter for {@link #getRealizingActivityEdge realizingActivityEdge}
         * @generated
         */
        public void addRealizingActivityEdge(ActivityEdge activityEdge)
        {
            realizingActivityEdge.Add(activityEdge);
        }
        
        public void setRealizingActivityEdge(List<ActivityEdge> activityEdges)
        {
            realizingActivityEdge = activityEdges;
        }

        /**
         * References Connectors that are realizations of this InformationFlow.
         */
        public List<Connector> realizingConnector = new List<Connector>();
        /**
         * Setter for {@link #getRealizingConnector realizingConnector}
         * @generated
         */
        public void addRealizingConnector(Connector connector)
        {
            realizingConnector.Add(connector);
        }
        public void setRealizingConnector(List<Connector> connectors)
        {
            realizingConnector = connectors;
        }

        /**
         * References Messages that are realizations of this InformationFlow.
         */
        public List<Message> realizingMessage = new List<Message>();
        /**
         * Setter for {@link #getRealizingMessage realizingMessage}
         * @generated
         */
        public void addRealizingMessage(Message message)
        {
            realizingMessage.Add(message);
        }
        public void setRealizingMessage(List<Message> messages)
        {
            realizingMessage = messages;
        }

        /**
         * References the Element or Elements that act as the sources for information flowing across this InformationFlow.  (Subsets)
         */
        [OutputRemark(false)]
        public Element source = null;
        /**
         * Setter for {@link #getSource source}
         * @generated
         */
        public void setSource(Element element)
        {
            source = element;
        }

        /**
         * References the Element or Elements that act as the targets for information flowing across this InformationFlow. (Subsets)
         */
        [OutputRemark(false)]
        public Element target = null;
        /**
         * Setter for {@link #getTarget target}
         * @generated
         */
        public void setTarget(Element element)
        {
            target = element;
        }

        /**
         * Specifies other Elements that are involved in this InformationFlow in addition to those related through source and target.  (Subsets)
         */
        [OutputRemark(false)]
        public List<Element> relatedElement = new List<Element>();
        /**
         * Setter for {@link #getRelatedElement relatedElement}
         * @generated
         */
        public void addRelatedElement(Element element)
        {
            relatedElement.Add(element);
        }
       
        public void setRelatedElement(List<Element> elements)
        {
            relatedElement = elements;
        }
    }

}
