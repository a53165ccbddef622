using System.Net;
using ReactiveUI;

namespace License.ViewModels;

/// <summary>
/// Model of the licence server page: the address from the IPv4 box and the port as typed.
/// MainView checks both and asks the server before saving them.
/// </summary>
public class UCConfigServerModel : ViewModelBase
{
    private IPAddress _ipAddress;
    private string _port;

    public IPAddress IpAddress
    {
        get => _ipAddress;
        set => this.RaiseAndSetIfChanged(ref _ipAddress, value);
    }

    public string Port
    {
        get => _port;
        set => this.RaiseAndSetIfChanged(ref _port, value);
    }
}
