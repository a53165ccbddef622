namespace MelveRel.DiagramMap.GarleRen.Element.UseCase
{
    /// <summary>
    /// 用例的业务更新类型（与图形刷新指令 Uc_* 的取值一致，基数 0x10000）
    /// </summary>
    public enum CustomUpdateType
    {
        /// <summary>
        /// 扩展点
        /// </summary>
        ExtendPoint = 0x10000,

        /// <summary>
        /// 关联标记（影响主文本区的高度和文本位置）
        /// </summary>
        ExtendPointAndTextMetaDrawing = 0x10002,
    }
}
