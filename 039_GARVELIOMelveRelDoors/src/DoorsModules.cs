/*
 * Serializable data holders for DOORS projects, modules and requirements, with no logic of their
 * own. DoorsProject and DoorsModule objects are stored in TreeNodeModel.Tag by DoorsHelper, which
 * copies their ID and name into the node.
 */
using System;

namespace GARVELIO.MelveRel.Doors
{
    [Serializable]
    public  class DoorsProject
    {
        public string ProjectID { get; set; }
        public string ProjectName { get; set; }
    }

    [Serializable]
    public  class DoorsModule
    {
        public string ProjectID { get; set; }
        public string ProjectName { get; set; }
        public string ModuleID { get; set; }
        public string ModuleName { get; set; }
        public string ModuleFullName { get; set; }
        public string ModuleType { get; set; }
        public string FolderID { get; set; }

        /// <summary>
        /// Returns only the short module name, so any control that shows the object as text
        /// displays ModuleName rather than ModuleFullName.
        /// </summary>
        public override string ToString()
        {
            return this.ModuleName;
        }
    }

    [Serializable]
    public  class DoorsRequirement
    {
        public string ProjectID { get; set; }
        public string ProjectName { get; set; }
        public string ModuleID { get; set; }
        public string ModuleName { get; set; }
        public string RequirementID { get; set; }
        public string ParentReqID { get; set; }
        public int RequirementLevel { get; set; }
        public string RequirementName { get; set; }
        public string RequirementNumber { get; set; }
        public string RequirementText { get; set; }
        public DoorsType Type { get; set; }
    }
}
