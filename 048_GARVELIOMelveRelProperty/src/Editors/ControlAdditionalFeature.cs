namespace GARVELIO.MelveRel.Property.Editors
{
    /// <summary>
    /// 语义属性控件的附加特征（SchemaPropertyItem.AdditionalFeature 的取值）：
    /// 依赖附属特征的值取自 AdditionalTarget 所指属性引用的元素。
    /// </summary>
    public enum ControlAdditionalFeature
    {
        dependency附属特征 = 1
    }
}
