/*
 * Holds three Chinese label strings for yes/no project settings. These are display text, not GUID
 * ids.
 */
namespace GARVELIO.MelveRel.CommonClass
{
    public class ProjectConfigerConst
    {
        #region 项目配置

        public const string AutoValidate = "是否自动检查模型完整性";
        public const string FrameView = "是否选择架构视图内容";
        public const string EngineerMode = "是否系统工程师交互模式";

        #endregion
    }
}
