namespace GARVELIO.MelveRel.PubControl.ReqIdEdit.ReqIdViewModel
{
    /// <summary>
    /// 编号相关的构造型属性名（按 ToString() 作属性名使用）
    /// </summary>
    public enum PropertyKind
    {
        /// <summary>自定义编号规则（JSON）</summary>
        customNumberingData,
    }
}
