/*
 * Acts as an Avalonia data template that hands each object to the template registered for its
 * exact runtime type. Match reports whether such a template exists; Build falls back to a
 * placeholder text block.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace MelveRel.AppFrame.UI.ViewModels;

public class ViewModelTemplateSelector : IDataTemplate
{
    private readonly Dictionary<Type, IDataTemplate> _templateMap;

    public ViewModelTemplateSelector()
    {
        _templateMap = new Dictionary<Type, IDataTemplate>();
    }

    /// <summary>
    /// A later registration for the same type replaces the earlier template.
    /// </summary>
    public void RegisterTemplate<TViewModel>(IDataTemplate template)
    {
        _templateMap[typeof(TViewModel)] = template;
    }

    public Control Build(object param)
    {
        // 根据传入对象返回相应的模板
        if (param != null && _templateMap.TryGetValue(param.GetType(), out var template))
        {
            return template.Build(param); // 返回相应的控件
        }

        return new TextBlock { Text = "No Template Found" }; // 默认控件
    }

    public bool Match(object data)
    {
        return data != null && _templateMap.ContainsKey(data.GetType());
    }
}
