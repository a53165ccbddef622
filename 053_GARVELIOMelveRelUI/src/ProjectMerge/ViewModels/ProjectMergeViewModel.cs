/*
 * Holds the inputs of the project merge dialog: source, target and ancestor paths, two merge-mode
 * flags and a title banner. InitData must be called after construction to fill the banner and to
 * seed TargetPath from the shared data storage service.
 */
using Avalonia.Media.Imaging;
using ReactiveUI;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.UI.ProjectMerge.ViewModels;

public class ProjectMergeViewModel : ViewModelBase
{
    private TitleViewModel titleViewModel;
    /// <summary>
    /// Backing field for TargetPath; only this path and TitleViewModel raise change notifications,
    /// so setting the other properties from code does not refresh bound views.
    /// </summary>
    private string _targetPath;
    public bool IsThreeWay { get; set; } = true;

    public ProjectMergeViewModel()
    {
        titleViewModel = new TitleViewModel();
    }

    public TitleViewModel TitleViewModel
    {
        get => titleViewModel;
        set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
    }

    public string SourcePath { get; set; }

    public string TargetPath
    {
        get => _targetPath;
        set => this.RaiseAndSetIfChanged(ref _targetPath, value);
    }

    public string AncestorPath { get; set; }

    public bool IsTwoWay { get; set; }

    public void InitData()
    {
        InitTitleViewModel();
        // Each call overwrites any target path already set with the storage service's current
        // modzip path.
        TargetPath = DataStorageService.Instance().ModzipPath;
    }

    private void InitTitleViewModel()
    {
        titleViewModel.Title = "模型合并";
        titleViewModel.Description = "模型合并允许在工程的不同版本之间发现和复制更改。如果合并工程的公共父工程（祖先）可用，则使用3路合并，否则使用2路合并。";
        // Bitmap loads from a relative file path, so the image resolves against the process
        // working directory.
        titleViewModel.Image = new Bitmap("Images/Assets/L_工程合并.png");
    }
}
