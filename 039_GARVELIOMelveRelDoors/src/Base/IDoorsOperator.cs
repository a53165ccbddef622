/*
 * Declares the operations of a DOORS client used by the rest of the program. Initial takes a path
 * plus user name and password, Open takes a project id and a native window handle, and Close takes
 * nothing. Queries return string, while most module, object, baseline and permission operations
 * return bool. Modules are named either by a module id or by a project id with a folder name and a
 * module name, and baselines by major, minor and suffix.
 */
namespace GARVELIO.MelveRel.Doors.Base
{
    public interface IDoorsOperator
    {
        bool Initial(string doorsPath, string userName, string password);

        /// <summary>
        /// nint is a native-sized integer, the size of a platform window handle.
        /// </summary>
        bool Open(string projectId, nint windowHandle);

        void Close();

        string GetProjects();

        string GetProjectById(string projectId);

        string GetModulesInProject(string projectId);

        string GetItemsInProject(string projectId);

        string GetModuleById(string moduleId);

        bool OpenModule(string moduleId);

        /// <summary>
        /// 判断模块是否存在
        /// </summary>
        bool ExistsModule(string doorsProId, string modDirName, string modName);

        /// <summary>
        /// 删除模块
        /// </summary>
        bool DeleteModule(string doorsProId, string modDirName, string modName);

        /// <summary>
        /// Returns a string, unlike CreateModuleAndImportRtf, which returns bool and takes its
        /// folder name last instead of second.
        /// </summary>
        string CreateModule(string doorsProId, string modDirName, string modName, string modDescription);

        /// <summary>
        /// 清空模块
        /// </summary>
        bool EmptyModule(string doorsProId, string modDirName, string modName);

        string GetModuleId(string doorsProId, string modDirName, string modName);

        bool CreateModuleAndImportRtf(string doorsProId, string rtfPath, string modName, string modDescription, string modDirName);

        string GetObjectsInModule(string moduleId);

        /// <summary>
        /// The object id comes before the module id here, and it is an int while module ids are
        /// strings.
        /// </summary>
        string GetObjectById(int objectId, string moduleId);

        bool SelectObject(int objectId, string moduleId);

        bool AppendObject(string modId, int level, string strHeading, string strShorText, string strContext);

        string GetBaselinesInModule(string moduleId);

        /// <summary>
        /// Major, minor and suffix together pick one baseline of the module named by moduleId.
        /// </summary>
        string GetObjectsInBaseline(int major, int minor, string suffix, string moduleId);

        bool OpenBaseline(int major, int minor, string suffix, string moduleId);

        /// <summary>
        /// 获取模块的时间戳信息
        /// </summary>
        string GetModuleTimeStampInfoByModId(string strModId);

        /// <summary>
        /// 设置模块只读权限
        /// </summary>
        void SetModuleReadOnlyForAllUsers(string strModId);

        /// <summary>
        /// 为指定用户设置模块写权限
        /// </summary>
        bool ChangeWriteRightFor(string doorsUserName, string strModId);

        /// <summary>
        /// 更改权限
        /// </summary>
        bool ChangeRightFor(string doorsUserName, string strVisitValue, string strModId);

        string GetComparativeTimeStampInfosByModJsonValue(string strModJsonValue);

        /// <summary>
        /// 回滚到指定版本
        /// </summary>
        bool RollBackModuleTimeStampInfoByModJsonValue(string strModJsonValue);
    }
}
