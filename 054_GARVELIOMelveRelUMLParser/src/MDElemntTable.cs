using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.UMLParser
{
    /// <summary>
    /// The library types of the current work (UML primitive types, SysML value types), found by
    /// name. A type counts as a library type when its qualified name starts with
    /// "UML_Standard_Profile::" or "SysML_Profile::", the same test the XMI writer uses when it
    /// turns such a type back into an href into UML.xmi or SysML.xmi.
    /// </summary>
    internal static class MDElemntTable
    {
        /// <summary>
        /// Id of the library type named typeName (isUML: from the UML standard profile, else from
        /// the SysML profile), or an empty string when the current work holds no such type.
        /// </summary>
        public static string GetTypeDataByName(string typeName, bool isUML)
        {
            ICurrentService work = SingleApp.Instance().CurrentWork;
            if (string.IsNullOrEmpty(typeName) || work?.ProjectMode == null)
            {
                return string.Empty;
            }
            string prefix = isUML ? "UML_Standard_Profile::" : "SysML_Profile::";
            // Searched in the order TryGetDataItem uses: project, auxiliary resources, referenced projects.
            List<BusinessModel> models = new List<BusinessModel>(work.ProjectMode.ProjectBusiness.Values);
            foreach (ResourceObject resourceObject in work.ProjectMode.AuxiliaryResources.Values)
            {
                models.AddRange(resourceObject.BusinessModels);
            }
            foreach (ProjectInstance projectInstance in work.ProjectMode.ReferencedProject)
            {
                models.AddRange(projectInstance.ProjectBusiness.Values);
            }
            foreach (BusinessModel model in models)
            {
                foreach (DataItem item in model.DataModels.Values)
                {
                    if (item.Value == typeName && work.QualifiedName(item.Id).StartsWith(prefix))
                    {
                        return item.Id;
                    }
                }
            }
            return string.Empty;
        }
    }
}
