/*
 * Resolves views for this assembly's view models by name. Match filters the data, and Build
 * creates the named view, or a text block naming the type it could not find.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace GARVELIO.MelveRel.Property;

/// <summary>
/// 属性分组的视图定位：xxx.PropertyViewModels.UcXxxViewModel 显示为 xxx.PropertyViews.UcXxxView（名称中的 ViewModel 换成 View）
/// </summary>
public class ViewLocator : IDataTemplate
{
    public Control? Build(object? data)
    {
        // Replace changes every occurrence, so namespace segments such as PropertyViewModels
        // become PropertyViews too.
        var typeName = data!.GetType().FullName!.Replace("ViewModel", "View");
        var type = typeof(ViewLocator).Assembly.GetType(typeName);
        if (type != null)
        {
            return (Control)Activator.CreateInstance(type)!;
        }
        return new TextBlock { Text = "Not Found: " + typeName };
    }

    public bool Match(object? data)
    {
        // 本程序集的视图模型（属性分组页、属性分组容器）
        return data != null && data.GetType().Assembly == typeof(ViewLocator).Assembly && data.GetType().Name.EndsWith("ViewModel");
    }
}
