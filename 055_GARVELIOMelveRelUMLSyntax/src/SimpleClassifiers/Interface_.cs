/*
 * Models an interface as a classifier with nested classifiers, attributes, operations, receptions,
 * redefined interfaces and an optional protocol state machine. The five lists start empty, and
 * protocol starts null. Each add method appends to the current list without checking for
 * duplicates. Each set method replaces the list with the caller's own, so an add after a set
 * changes the caller's list.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.StateMachines;

namespace GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers
{
    public class Interface_ : Classifier
    {
        /// <summary>
        /// The lists are public fields, so code may also edit them directly and bypass the add and
        /// set methods.
        /// </summary>
        public List<Classifier> nestedClassifier = new List<Classifier>();
        public List<Property> ownedAttribute = new List<Property>();
        public List<Operation> ownedOperation = new List<Operation>();
        public List<Reception> ownedReception = new List<Reception>();
        public ProtocolStateMachine? protocol;
        public List<Interface_> redefinedInterface = new List<Interface_>();

        public void addNestedClassifier(Classifier classifier)
        {
            nestedClassifier.Add(classifier);
        }

        public void setNestedClassifier(List<Classifier> classifiers)
        {
            this.nestedClassifier = classifiers;
        }

        public void addOwnedAttribute(Property property)
        {
            ownedAttribute.Add(property);
        }

        public void setOwnedAttribute(List<Property> properties)
        {
            this.ownedAttribute = properties;
        }

        public void addOwnedOperation(Operation operation)
        {
            ownedOperation.Add(operation);
        }

        public void setOwnedOperation(List<Operation> operations)
        {
            this.ownedOperation = operations;
        }

        public void addOwnedReception(Reception reception)
        {
            ownedReception.Add(reception);
        }

        public void setOwnedReception(List<Reception> receptions)
        {
            this.ownedReception = receptions;
        }

        /// <summary>
        /// Assigns the reference only and leaves the state machine object itself unchanged.
        /// </summary>
        public void setProtocol(ProtocolStateMachine stateMachine)
        {
            this.protocol = stateMachine;
        }

        public void addRedefinedInterface(Interface_ inter)
        {
            redefinedInterface.Add(inter);
        }

        public void setRedefinedInterface(List<Interface_> interfaces)
        {
            this.redefinedInterface = interfaces;
        }
    }
}
