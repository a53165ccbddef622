namespace GARVELIO.MelveRel.Interface.Compare
{
    /// <summary>
    /// Editor used in compare grids; for FreeCombo values the text is a data id and a property name
    /// joined by '#'.
    /// </summary>
    public interface ICompareGridEditor
    {
        /// <summary>
        /// 编辑模式为ComboEdit、FreeCombo并且统一模型类型时初始化数据
        /// </summary>
        void InstantiatedEditor();

        /// <summary>
        /// 获取基线模型数据显示值
        /// </summary>
        /// <param name="val">编辑模式为FreeCombo的时，属性值：数据ID#属性名称</param>
        object GetDisplayBaseValue(object val);

        /// <summary>
        /// 获取当前模型数据显示值
        /// </summary>
        /// <param name="val">编辑模式为FreeCombo的时，属性值：数据ID#属性名称</param>
        object GetDisplayValue(object val);

        /// <summary>
        /// 获取语句属性默认值
        /// </summary>
        void InitDefaultValue();

        /// <summary>
        /// 验证当前属性值
        /// </summary>
        /// <param name="val">编辑模式为FreeCombo的时，属性值：数据ID#属性名称</param>
        bool Validate(object val);
    }
}
