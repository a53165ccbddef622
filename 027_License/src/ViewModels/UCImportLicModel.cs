using ReactiveUI;

namespace License.ViewModels;

/// <summary>
/// Model of the import page: Path is the chosen licence file that MainView checks and copies.
/// </summary>
public class UCImportLicModel : ViewModelBase
{
    private string _path;

    public string Path
    {
        get => _path;
        set => this.RaiseAndSetIfChanged(ref _path, value);
    }
}
