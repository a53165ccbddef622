/*
 * Holds one shortcut binding whose command, key and region raise ReactiveUI change notifications,
 * so views bound to it update when any of them is edited.
 */
using ReactiveUI;

namespace GARVELIO.MelveRel.ShortcutService.Models
{
    /// <summary>
    /// 一条快捷键绑定：命令名、按键组合、作用区域
    /// </summary>
    public class KeyEntity : ReactiveObject
    {
        private string _command = string.Empty;
        private string _key = string.Empty;
        private RegionType _region;

        public string Command
        {
            get => _command;
            set => this.RaiseAndSetIfChanged(ref _command, value);
        }

        public string Key
        {
            get => _key;
            set => this.RaiseAndSetIfChanged(ref _key, value);
        }

        public RegionType Region
        {
            get => _region;
            set
            {
                this.RaiseAndSetIfChanged(ref _region, value);
                // RegionDisplayName has no backing field, so its change is announced here on every
                // Region assignment, even when the value is unchanged.
                this.RaisePropertyChanged(nameof(RegionDisplayName));
            }
        }

        public string RegionDisplayName => Region.ToString();
    }
}
