/*
 * Asynchronous project storage: it submits a project instance, lists projects as strings and loads
 * one project by its id.
 */
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveRel.AppFrame.Interface.IDAL
{
    public interface IProjectDAL
    {
        Task SubmitProject(ProjectInstance project);
        Task<List<string>> GetProjectList();
        Task<ProjectInstance> GetProjectBy(string id);
    }
}
