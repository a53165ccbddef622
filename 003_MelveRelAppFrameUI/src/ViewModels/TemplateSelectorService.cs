/*
 * Maps view-model types to data templates and returns the one registered for an object's exact
 * runtime type. Registering a type again replaces its template; null, subclassed or unregistered
 * items get null.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls.Templates;

namespace MelveRel.AppFrame.UI.ViewModels;

public class TemplateSelectorService : ITemplateSelectorService
{
    private readonly Dictionary<Type, IDataTemplate> _templateDictionary = new();

    public void RegisterTemplate<TViewModel>(IDataTemplate template)
    {
        _templateDictionary[typeof(TViewModel)] = template;
    }

    public IDataTemplate SelectTemplate(object item)
    {
        if (item != null && _templateDictionary.TryGetValue(item.GetType(), out var template))
        {
            return template;
        }

        return null;
    }
}
