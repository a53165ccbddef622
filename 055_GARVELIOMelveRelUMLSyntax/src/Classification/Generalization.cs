/*
 * Models a UML Generalization as a directed link whose general and specific ends are plain
 * Classifier fields, with a list of GeneralizationSets and an isSubstitutable flag that starts
 * true. None of the setters updates the classifiers or sets at either end:
 * Classifier.generalization, Classifier.general and GeneralizationSet.generalization must be
 * filled separately.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    public class Generalization : DirectedRelationship
    {
        /// <summary>
        /// Both ends start null; no check stops general and specific from being the same
        /// classifier.
        /// </summary>
        public Classifier general=null;

        public List<GeneralizationSet> generalizationSet = new List<GeneralizationSet>();

        /// 
        /// Condition to determine if a specific Generalization is substitutable or not in the context of an instance of the
        /// specific classifier.
        /// 
        public bool isSubstitutable = true;


        [OutputRemark(false)]
        public Classifier specific=null;

        public void setGeneral(Classifier general)
        {
            this.general = general;
        }


        /// <summary>
        /// Does not add this Generalization to the set's own generalization list.
        /// </summary>
        public void addGeneralizationSet(GeneralizationSet generalizationSet)
        {
            this.generalizationSet.Add(generalizationSet);
        }


        public void setGeneralizationSet(List<GeneralizationSet> generalizationSets)
        {
            generalizationSet = generalizationSets;
        }


        public void setIsSubstitutable(bool isSubstitutable)
        {
            this.isSubstitutable = isSubstitutable;
        }


        public void setSpecific(Classifier specific)
        {
            this.specific = specific;
        }
    }

    /// <summary>
    /// Index-based wrapper over List&lt;Generalization&gt;, with the same range rules as
    /// ClassifierList.
    /// </summary>
    public class GeneralizationList : List<Generalization>
    {
        public GeneralizationList() : base()
        {
        }

        public Generalization getValue(int i)
        {
            return this[i];
        }

        public void addValue(Generalization v)
        {
            this.Add(v);
        }

        public void addValue(int i, Generalization v)
        {
            this.Insert(i, v);
        }

        public void setValue(int i, Generalization v)
        {
            this[i] = v;
        }

        public void removeValue(int i)
        {
            this.RemoveAt(i);
        }
    }
}
