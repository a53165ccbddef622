namespace GARVELIO.MelveRel.Property.Editors
{
    /// <summary>
    /// 元素条件：规格编辑器从属性值的 JSON 文本反序列化得到（见 SpecificationEditor.GetElementCondition）。
    /// </summary>
    public class ElementsCondition
    {
    }
}
