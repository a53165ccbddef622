using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 数据只读判断：只读查看/历史模型的项目全部只读；团队项目中未被当前用户锁定的数据只读
    /// </summary>
    public static class DataReadOnlyService
    {
        public static bool IsReadOnlyBy(string dataId)
        {
            if (string.IsNullOrEmpty(dataId)) return false;
            switch (DataStorageService.Instance().ProjectMode)
            {
                case ProjectMode.View:
                case ProjectMode.ModelHistory:
                    return true;
                case ProjectMode.Team:
                    return !CooperatingServiceProxyer.Instance().GetLockingStateBy(dataId);
                default:
                    return false;
            }
        }
    }
}
