/*
 * Maps a view model to its view by name: Match accepts any ViewModelBase, and Build replaces every
 * "ViewModel" in the model's full type name with "View" and creates that type. For example,
 * MelveRel.Controls.TreeMap.ViewModels.MainViewModel resolves to
 * MelveRel.Controls.TreeMap.Views.MainView.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MelveRel.Controls.TreeMap.ViewModels;

namespace MelveRel.Controls.TreeMap;

public class ViewLocator : IDataTemplate
{
    /// <summary>
    /// 根据视图模型参数构建对应的控件视图
    /// </summary>
    /// <param name="param"></param>
    /// <returns></returns>
    public Control? Build(object? param)
    {
        if (param is null) return null;

        //视图模型名称固定为"视图名称+后缀Model"
        var viewName = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        // Type.GetType with a plain full name searches only the calling assembly and the core
        // library, so views in other assemblies fall through to the TextBlock.
        var viewModelType = Type.GetType(viewName);
        if (viewModelType is not null)
        {
            return (Control)Activator.CreateInstance(viewModelType)!;//创建视图的实例
        }
        return new TextBlock { Text = "Not Found: " + viewName };
    }
    
    /// <summary>
    /// 数据模板匹配
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public bool Match(object? data)
    {
        return data is ViewModelBase;//当前所有视图模型的基类为ViewModelBase
    }
}
