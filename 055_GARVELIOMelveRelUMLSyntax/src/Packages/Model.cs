/*
 * A package with an optional viewpoint string that stays null until setViewpoint runs.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Packages
{
    public class Model : Package
    {
        public string? viewpoint { get; set; }
        public void setViewpoint(string strView)
        {
            this.viewpoint = strView;
        }
    }
}
