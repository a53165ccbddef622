namespace MelveRel.DiagramMap.Core.Views
{
    /// <summary>
    /// 命令类型
    /// </summary>
    public enum CommandType
    {
        /// <summary>
        /// 执行
        /// </summary>
        Do,
        /// <summary>
        /// 恢复 
        /// </summary>
        Redo,
        /// <summary>
        /// 取消
        /// </summary>
        Undo
    }

    /// <summary>
    /// 修改的方向
    /// </summary>
    public enum ModifyDirection
    {
        /// <summary>
        /// 不知道
        /// </summary>
        None,
        /// <summary>
        /// X轴方向
        /// </summary>
        X,
        /// <summary>
        /// Y轴方向
        /// </summary>
        Y
    }

    /// <summary>
    /// 拖动线的类型
    /// </summary>
    public enum DragLineType
    {
        /// <summary>
        /// 无类型
        /// </summary>
        None,
        /// <summary>
        /// 垂直线
        /// </summary>
        Ver,
        /// <summary>
        /// 水平线
        /// </summary>
        Hor
    }
}
