namespace License.ViewModels;

/// <summary>
/// DataContext of MainWindow/MainView. Each step page (UCSelectOpt, UCImportLic, UCConfigServer,
/// UCCopyMac) creates its own model in XAML, so the main model carries no state of its own.
/// </summary>
public class MainViewModel : ViewModelBase
{
}
