using ReactiveUI;

namespace License.ViewModels;

/// <summary>
/// Model of the machine code page: MacAddress is filled by the page's "获取MAC地址" button.
/// </summary>
public class UCCopyMacModel : ViewModelBase
{
    private string _macAddress;

    public string MacAddress
    {
        get => _macAddress;
        set => this.RaiseAndSetIfChanged(ref _macAddress, value);
    }
}
