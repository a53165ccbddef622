/*
 * Maps a view model to its view by type name for Avalonia data templates, and shows a text block
 * when no view type is found.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MelveRel.AppFrame.UI.ViewModels;

namespace GARVELIO.MelveRel.App;

public class ViewLocator : IDataTemplate
{
    public Control? Build(object? data)
    {
        // Every "ViewModel" in the full name is replaced, namespace included:
        // X.ViewModels.MainViewModel becomes X.Views.MainView.
        var typeName = data!.GetType().FullName!.Replace("ViewModel", "View");
        // A name without an assembly only resolves types in the calling assembly or the core
        // library.
        var type = Type.GetType(typeName);

        if (type != null)
        {
            var control = (Control)Activator.CreateInstance(type)!;
            return control;
        }
        
        return new TextBlock { Text = "Not Found: " + typeName };
    }

    public bool Match(object? data)
    {
        // Only ViewModelBase instances reach Build through this template.
        return data is ViewModelBase;
    }
}
