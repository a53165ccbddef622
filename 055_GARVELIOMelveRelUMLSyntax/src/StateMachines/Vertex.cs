/*
 * Abstract base for state machine vertices that keeps the container region, incoming and outgoing
 * transitions, redefinition contexts and a redefined vertex. Lists start empty, and set methods
 * keep the caller's list.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.StateMachines
{
    public abstract class Vertex : RedefinableElement
    {
        public Region? container;
        public List<Transition> incoming = new List<Transition>();
        public List<Transition> outgoing = new List<Transition>();
        public List<Classifier> redefinitionContext = new List<Classifier>();
        public Vertex? redefinedVertex;

        /// <summary>
        /// Accepts null, which clears the container link.
        /// </summary>
        public void setContainer(Region? region)
        {
            this.container = region;
        }

        public void setIncoming(List<Transition> transitions)
        {
            this.incoming = transitions;
        }

        /// <summary>
        /// incoming and outgoing are not kept in step with a Transition's source and target;
        /// callers update both.
        /// </summary>
        public void addIncoming(Transition transition)
        {
            this.incoming.Add(transition);
        }

        /// <summary>
        /// Accepts null and stores it as given; addOutcoming then appends to whatever list outgoing
        /// holds.
        /// </summary>
        public void setOutgoing(List<Transition>? transitions)
        {
            this.outgoing = transitions;
        }

        public void addOutcoming(Transition transition)
        {
                this.outgoing.Add(transition);
        }

        public void addRedefinitionContext(Classifier classifier)
        {
            this.redefinitionContext.Add(classifier);
        }

        public void setRedefinitionContext(List<Classifier> classifiers)
        {
            this.redefinitionContext = classifiers;
        }

        public void setRedefinedVertex(Vertex vertex)
        {
            this.redefinedVertex = vertex;
        }
    }
}
