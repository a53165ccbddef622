/*
 * A Class_ extended with an icon Image, its owning profile and a Metaclass list of classes. The
 * icon and profile stay null until set. addMetaclass appends, and setMetaclass keeps the caller's
 * list.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;

namespace GARVELIO.MelveRel.UMLSyntax.Packages
{
    public class Stereotype : Class_
    {
        public Image? icon;
        public Profile? profile;
        public List<Class_> Metaclass = new List<Class_>();

        public void setIcon(Image image) {
            this.icon = image;
        }

        public void setProfile(Profile file) {
            this.profile = file;
        }

        public void addMetaclass(Class_ cls) {
            this.Metaclass.Add(cls);
        }

        public void setMetaclass(List<Class_> classes) {
            this.Metaclass = classes;
        }
    }
}
