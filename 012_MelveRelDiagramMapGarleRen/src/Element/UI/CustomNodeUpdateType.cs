namespace MelveRel.DiagramMap.GarleRen.Element.UI
{
    /// <summary>
    /// 界面控件图元的业务更新类型（与图形刷新指令 UI_* 的取值一致，基数 0x60000）
    /// </summary>
    public static class CustomNodeUpdateType
    {
        /// <summary>
        /// 窗体是否显示最小化按钮
        /// </summary>
        public const int FrameWindow_VisibleMinBox = 393222;

        /// <summary>
        /// 窗体是否显示最大化按钮
        /// </summary>
        public const int FrameWindow_VisibleMaxBox = 393223;

        /// <summary>
        /// 分组框是否显示标题
        /// </summary>
        public const int GroupBox_Visible = 393235;
    }
}
