using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.Actions
{
    /// <summary>
    /// Changes the classifiers of the object on the object_ pin: oldClassifier ones are removed
    /// and newClassifier ones added (all others too when isReplaceAll). Both lists start empty.
    /// </summary>
    public class ReclassifyObjectAction : Actions.Action_
    {
        public void setIsReplaceAll(bool isReplaceAll)
        {
            this.isReplaceAll = isReplaceAll;
        }

        public void setObject(Actions.InputPin obj)
        {
            this.object_ = obj;
        }

        public void addNewClassifier(Classification.Classifier classifier)
        {
            this.newClassifier.Add(classifier);
        }

        public void addOldClassifier(Classification.Classifier classifier)
        {
            this.oldClassifier.Add(classifier);
        }

        /**
        * If true, every classifier of the object is removed before the new ones are added, not only the old ones.
        */
        public bool isReplaceAll = false;
        public List<Classification.Classifier> newClassifier = new List<Classification.Classifier>();
        /**
        * The input pin that gives the object to be reclassified.
        */
        public Actions.InputPin object_ = null;
        public List<Classification.Classifier> oldClassifier = new List<Classification.Classifier>();
    }
}
