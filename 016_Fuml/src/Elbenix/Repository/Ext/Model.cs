using Fuml.Syntax.Packages;

namespace Fuml.Elbenix.Repository.Ext
{
    /// <summary>
    /// The root of a generated fUML model (uml:Model): a package holding the model's packaged
    /// elements, with the workspace key as its xmi:id and the project name as its name.
    /// </summary>
    public class Model : Package
    {
    }
}
