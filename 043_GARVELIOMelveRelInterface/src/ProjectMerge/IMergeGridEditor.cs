namespace GARVELIO.MelveRel.Interface.ProjectMerge;

/// <summary>
/// Merge配置的Grid编辑控件
/// 编辑时Grid的Cell变成这个控件，控件提供了编辑属性值的UI
/// 控件的Panel实现ITextBlockEditor，初始化的Style跟Source，Target Panel一致
/// </summary>
public interface IMergeGridEditor
{
    /// <summary>
    /// Editor实例化时调用，初始化默认值跟事件绑定
    /// </summary>
    void InstantiatedEditor();
    
    /// <summary>
    /// 打开Editor时，读取并设置Target Property Value
    /// </summary>
    object GetDisplayTargetValue(object val);
    
    /// <summary>
    /// 打开Editor时，读取并设置Source Property Value
    /// </summary>
    object GetDisplaySourceValue(object val);
    
    /// <summary>
    /// 打开Editor时，读取并设置Merge Property Value
    /// </summary>
    object GetDisplayMergeValue(object val);
    
    /// <summary>
    /// 界面表示为上次记录的Merge Value，提供初始化控制元素初始值的方法
    /// </summary>
    void InitDefaultValue();

    /// <summary>
    /// 提供自定义Editor验证Merge Value的方法
    /// </summary>
    bool Validate(object val);
}
