/*
 * Backs the shortcut settings window. It wraps the shared binding list in a filtered grid view and
 * refreshes that view each time the search text changes. The save command calls the binding
 * library's Save. The filter delegates to Matches, which is static and reads only its arguments.
 */
using System.Reactive;
using Avalonia.Collections;
using GARVELIO.MelveRel.ShortcutService.Models;
using ReactiveUI;

namespace GARVELIO.MelveRel.ShortcutService.ViewModels
{
    /// <summary>
    /// 快捷键设置窗口
    /// </summary>
    public class KeyBindingsViewModel : ReactiveObject
    {
        private string _searchText = string.Empty;
        private KeyEntity? _selectKeyEntity;

        public KeyBindingsViewModel()
        {
            // The grid shows the same KeyEntity objects that GetKeyGesture scans, so editing a row
            // changes those bindings directly.
            KeyEntities = new DataGridCollectionView(KeyBindingLibraryInitializer.KeyEntities)
            {
                Filter = o => o is KeyEntity k && Matches(k, SearchText)
            };
            SaveCommand = ReactiveCommand.Create(KeyBindingLibraryInitializer.Save);
        }

        public DataGridCollectionView KeyEntities { get; }

        public KeyEntity? SelectKeyEntity
        {
            get => _selectKeyEntity;
            set => this.RaiseAndSetIfChanged(ref _selectKeyEntity, value);
        }

        /// <summary>
        /// 搜索文本：用双引号括起时按快捷键精确查找，否则按命令名或快捷键包含查找
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                this.RaiseAndSetIfChanged(ref _searchText, value);
                // Filter reads SearchText only when the view refreshes, so the refresh has to
                // follow the assignment.
                KeyEntities.Refresh();
            }
        }

        public ReactiveCommand<Unit, Unit> SaveCommand { get; }

        public static bool Matches(KeyEntity entity, string? searchText)
        {
            if (string.IsNullOrWhiteSpace(searchText))
                return true;
            var text = searchText.Trim();
            // A quoted search compares the key exactly and case-sensitively, so "Ctrl+S" keeps
            // only keys equal to Ctrl+S, and "" keeps entries with an empty key. A single quote
            // character has length 1 and falls through to the contains search.
            if (text.Length >= 2 && text.StartsWith('"') && text.EndsWith('"'))
            {
                return entity.Key == text.Substring(1, text.Length - 2);
            }
            return (entity.Command?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false)
                || (entity.Key?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false);
        }
    }
}
