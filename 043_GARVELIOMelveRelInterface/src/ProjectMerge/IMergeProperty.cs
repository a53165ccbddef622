using System.Collections.Generic;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Interface.ProjectMerge;

/// <summary>
/// Merge Property属性面板组件接口
/// </summary>
public interface IMergeProperty
{
    /// <summary>
    /// 初始化属性相关界面，显示的Property和Property值从properties参数获取
    /// </summary>
    void ShowProperty(DataItem dataItem, List<MergeProperty> properties, bool readOnly);
}
