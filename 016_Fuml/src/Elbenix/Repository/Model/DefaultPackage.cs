/*
 * Wraps a syntax package and its repository artifact as a model package by passing both unchanged
 * to the base Package constructor.
 */
using Fuml.Syntax.Packages;

namespace Fuml.Elbenix.Repository.Model
{
    /// <summary>
    /// Default package
    /// </summary>
    public class DefaultPackage : Package
    {
        public DefaultPackage(global::Fuml.Syntax.Packages.Package package_, IRepositoryArtifact artifact)
            : base(package_, artifact)
        {
        }
    }

}
