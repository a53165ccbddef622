/*
 * A Property subtype that describes a port: behavior, conjugation and service flags, an optional
 * protocol state machine, provided and required interfaces, and redefined ports. Each list pairs
 * an appending add with a set that adopts the caller's list.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers
{
    public class Port : Classification.Property
    {
        /// <summary>
        /// isBehavior and isConjugated default to false, while isService defaults to true, so a
        /// port never passed to setIsService reads as a service port.
        /// </summary>
        public bool isBehavior = false;
        public bool isConjugated = false;
        public bool isService = true;
        public StateMachines.ProtocolStateMachine protocol = null;
        /// <summary>
        /// provided and required are stored as given. They are not swapped or recomputed when
        /// isConjugated is true.
        /// </summary>
        public List<SimpleClassifiers.Interface_> provided = new List<SimpleClassifiers.Interface_>();
        public List<Port> redefinedPort = new List<Port>();
        public List<SimpleClassifiers.Interface_> required = new List<SimpleClassifiers.Interface_>();

        public void setIsBehavior(bool behavior)
        {
            isBehavior = behavior;
        }
        public void setIsConjugated(bool Conjugated)
        {
            isConjugated = Conjugated;
        }
        public void setIsService(bool service)
        {
            isService = service;
        }
        /// <summary>
        /// Stores the machine reference only and checks nothing about it.
        /// </summary>
        public void setProtocol(StateMachines.ProtocolStateMachine stateMachine)
        {
            protocol = stateMachine;
        }

        public void addProvided(SimpleClassifiers.Interface_ interface_)
        {
            provided.Add(interface_);
        }
        public void setProvided(List<SimpleClassifiers.Interface_> interfaces)
        {
            provided = interfaces;
        }
        public void addRedefinedPort(Port port)
        {
            redefinedPort.Add(port);
        }
        public void setRedefinedPort(List<Port> ports)
        {
            redefinedPort = ports;
        }
        public void addRequired(SimpleClassifiers.Interface_ interface_)
        {
            required.Add(interface_);
        }
        public void setRequired(List<SimpleClassifiers.Interface_> interfaces)
        {
            required = interfaces;
        }
    }
}
