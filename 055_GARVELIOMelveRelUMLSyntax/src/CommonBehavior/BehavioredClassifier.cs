/*
 * Classifier base that adds one classifier behavior plus lists of interface realizations and owned
 * behaviors, each with a plain setter or appender.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers;

namespace GARVELIO.MelveRel.UMLSyntax.CommonBehavior
{
    public abstract class BehavioredClassifier : Classifier
    {
        /// <summary>
        /// Independent of ownedBehavior: setting it does not add the behavior to that list.
        /// </summary>
        public Behavior classifierBehavior = null;
        public List<InterfaceRealization> interfaceRealization = new List<InterfaceRealization>();
        public List<Behavior> ownedBehavior = new List<Behavior>();

        protected BehavioredClassifier()
        {
        }

        public void setClassifierBehavior(Behavior behavior)
        {
            classifierBehavior = behavior;
        }

        public void addInterfaceRealization(InterfaceRealization realization)
        {
            interfaceRealization.Add(realization);
        }

        public void setInterfaceRealization(List<InterfaceRealization> interfaceRealizations)
        {
            // Keeps the caller's list object itself, so later changes through either reference are
            // shared; passing null makes later addInterfaceRealization calls throw.
            interfaceRealization = interfaceRealizations;
        }

        public void addOwnedBehavior(Behavior behavior)
        {
            ownedBehavior.Add(behavior);
        }

        public void setOwnedBehavior(List<Behavior> behaviors)
        {
            // Same reference-keeping replacement, for ownedBehavior.
            ownedBehavior = behaviors;
        }
    }
}
