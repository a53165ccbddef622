/*
 * Gives tree-shaped view-model rows child rows of their own type, a drop-down choice list, and
 * expand, background and foreground state. These three raise ReactiveUI change notifications so
 * that bound views update.
 */
using Avalonia.Media;
using ReactiveUI;
using System.Collections.ObjectModel;

namespace MelveRel.Sim.Interfaces.Models
{
    public class BaseModel<T> : ReactiveObject where T : class
    {
        /// <summary>
        /// Assigning a new collection raises no notification, because only adds and removes inside
        /// it are observed. The collection stays null until a subclass or a caller sets it.
        /// </summary>
        public ObservableCollection<T> Children { get; set; }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
        }
        bool _isExpanded = false;

        public ObservableCollection<string> ComboBoxItems { get; set; }

        public IBrush CellBackgroundColor
        {
            get => _cellBackgroundColor;
            set => this.RaiseAndSetIfChanged(ref _cellBackgroundColor, value);
        }
        IBrush _cellBackgroundColor;

        public IBrush Foreground
        {
            get => _foreground;
            set => this.RaiseAndSetIfChanged(ref _foreground, value);
        }
        /// <summary>
        /// Rows start with black text, while the background has no default and stays null.
        /// </summary>
        IBrush _foreground = Brushes.Black;
    }
}
