using System.Linq;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.DataCreation
{
    /// <summary>
    /// Resource lookups on the open project.
    /// </summary>
    internal static class ProjectInstanceExtends
    {
        /// <summary>
        /// Whether the project already holds the named resource, either as an auxiliary resource
        /// (ResourceObject.ResourceName) or as a referenced project (its ProjectName).
        /// </summary>
        public static bool IsExistResource(this ProjectInstance project, string resourceName)
        {
            if (project == null || string.IsNullOrEmpty(resourceName))
            {
                return false;
            }
            if (project.AuxiliaryResources != null
                && project.AuxiliaryResources.Values.Any(o => o?.ResourceName == resourceName))
            {
                return true;
            }
            return project.ReferencedProject != null
                && project.ReferencedProject.Any(o => o?.ProjectService?.ProjectName == resourceName);
        }
    }
}
