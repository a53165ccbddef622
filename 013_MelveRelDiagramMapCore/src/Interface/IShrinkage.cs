namespace MelveRel.DiagramMap.Core.Interface
{
    /// <summary>
    /// 收缩/展开接口
    /// </summary>
    public interface IShrinkage
    {
        /// <summary>
        /// 获取/设置是否展开状态
        /// </summary>
        bool IsExtendState { get; set; }
        
        /// <summary>
        /// 设置状态
        /// </summary>
        /// <param name="isExtend"></param>
        void SetState(bool isExtend);
    }
}
