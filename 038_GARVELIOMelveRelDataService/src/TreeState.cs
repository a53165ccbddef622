namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 树节点的比较状态位（存放在节点的 int State 中，NEW/INIT 按位测试）
    /// </summary>
    public static class TreeState
    {
        public const int INIT = 0x0200;
        public const int NEW = 0x0400;
        public const int DELETED = 0x0800;
    }
}
