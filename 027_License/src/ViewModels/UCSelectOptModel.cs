using ReactiveUI;

namespace License.ViewModels;

/// <summary>
/// Model of the first page: the radio buttons bind OptType through EnumToBooleanConverter, and
/// MainView's "下一步" opens the page that OptType names.
/// </summary>
public class UCSelectOptModel : ViewModelBase
{
    private OperateType _optType;

    public OperateType OptType
    {
        get => _optType;
        set => this.RaiseAndSetIfChanged(ref _optType, value);
    }
}
