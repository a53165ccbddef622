/*
 * Contract for project-level actions: creating, opening, closing and reopening local or team
 * projects, plus clearing hidden open diagrams and commands. The close methods return a task of
 * bool, and onlyClose defaults to false.
 */
using System.Threading.Tasks;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Interface
{
    public interface IMainFuncOperate
    {
        void CreateProject();
        Task OpenProject(string fullPath, bool isWelcomeView = false);
        Task<bool> CloseProject(bool onlyClose = false, bool isTeam = false);
        Task<bool> CloseAllProject(bool onlyClose = false);
        void ReopenProject(ProjectMode projectMode);
        Task CreateTeamProject();
        Task OpenTeamProject();
        void HistoricalTracing();
        void RemoveHideOpenDiagram(string key);
        void RemoveHideOpenDiagram();
        void RemoveWholeCommand();
    }
}
