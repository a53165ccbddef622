/*
 * Avalonia reactive window that closes itself when its view model raises RequestClose; the handler
 * is attached on activation, so ViewModel must be assigned before the window is shown.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ReactiveUI;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.Modelib.ViewModels;
using System.Reactive.Disposables;


namespace GARVELIO.MelveRel.Modelib.Views;

/// <summary>
/// 模型库配置窗口
/// </summary>
public partial class ModelibConfigView : ReactiveWindow<ModelibConfigViewModel>
{
    /// <summary>
    /// 构造函数
    /// </summary>
    public ModelibConfigView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            this.ViewModel!.RequestClose += (obj) =>
            {
                // The event argument becomes the window's result, which a caller awaiting
                // ShowDialog receives.
                this.Close(obj);
            };
        });
    }

    /// <summary>
    /// 初始化Xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
            AvaloniaXamlLoader.Load(this);
    }
}
