/*
 * Named model element whose qualifiedName is rebuilt only by setName and _setNamespace. Each
 * rebuild uses the namespace's qualifiedName as it is at that moment.
 */
namespace Fuml.Syntax.CommonStructure
{
    public abstract class NamedElement : Element
    {
        public string name = "";
        public string qualifiedName = "";
        public VisibilityKind visibility;
        public Namespace namespace_ = null;
        public void setName(string name)
        {
            this.name = name;
            // A null name leaves qualifiedName unchanged. With namespace qualifiedName "P" and
            // name "X" it becomes "P::X"; with no namespace it is just "X".
            if (name != null)
            {
                if (namespace_ == null)
                {
                    qualifiedName = name;
                }
                else if (namespace_.qualifiedName != null)
                {
                    qualifiedName = namespace_.qualifiedName + "::" + name;
                }
            }
        }

        public void setVisibility(VisibilityKind visibility)
        {
            this.visibility = visibility;
        }

        /// <summary>
        /// If the new namespace has a null qualifiedName, qualifiedName keeps its old value.
        /// </summary>
        public void _setNamespace(Namespace namespace_)
        {
            this.namespace_ = namespace_;
            if (name != null)
            {
                if (this.namespace_ == null)
                {
                    qualifiedName = name;
                }
                else if (this.namespace_.qualifiedName != null)
                {
                    qualifiedName = this.namespace_.qualifiedName + "::" + name;
                }
            }
        }
    }
}
