/*
 * Prepares a dialog for creating a note: it holds a title header view model and a collaboration
 * note model. InitData must be called to fill in the header texts.
 */
using MelveRel.Collaboration.Model;
using ReactiveUI;
using GARVELIO.MelveRel.Interface;
using System.IO;
using System.Reflection;
using System;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.Property.ViewModels;

public class CreateNodeViewModel : ViewModelBase
{
    private TitleViewModel titleViewModel;
    public TitleViewModel TitleViewModel
    {
        get => titleViewModel;
        set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
    }

    public CooperationNoteModel NoteModel { get; set; }

    public CreateNodeViewModel()
    {
        titleViewModel = new TitleViewModel();
    }
    public void InitData()
    {
        InitTitleViewModel();
    }

    private void InitTitleViewModel()
    {
        titleViewModel.Title = "批注";
        titleViewModel.Description = "创建批注";
        // Opens the embedded icon resource and disposes it right away. Any exception is only
        // written to the console, so InitData does not throw here.
        try
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string name = "Assets.文档生成94.png";
            using Stream stream = assembly.GetManifestResourceStream(name);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"加载弹窗图标异常:{ex.Message}");
        }
    }
}
