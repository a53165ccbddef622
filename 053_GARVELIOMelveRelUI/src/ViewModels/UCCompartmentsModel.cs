/*
 * Keeps two string-to-string maps, Hidens and Selecteds, and moves entries between them through
 * four commands. The commands move either the one selected entry or every entry from Hidens to
 * Selecteds, or back the other way. Each command copies both maps, edits the copies and then
 * assigns fresh instances to the properties, so bound views get change notifications for both
 * maps. HidenSelectItem and SelectedSelectItem hold the single entry that Add and Remove move.
 */
using System.Collections.Generic;
using System.Reactive;
using ReactiveUI;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public class UCCompartmentsModel : ViewModelBase
    {
        public ReactiveCommand<Unit, Unit> AddCommand { get; set; }

        public ReactiveCommand<Unit, Unit> AddAllCommand { get; set; }

        public ReactiveCommand<Unit, Unit> RemoveCommand { get; set; }

        public ReactiveCommand<Unit, Unit> RemoveAllCommand { get; set; }

        private Dictionary<string, string> hidens;

        private Dictionary<string, string> selecteds;

        private KeyValuePair<string, string> hidenSelectItem;

        private KeyValuePair<string, string> selectedSelectItem;

        public Dictionary<string, string> Hidens
        {
            get=> hidens;
            // RaiseAndSetIfChanged compares with default equality, which for Dictionary is
            // reference equality, so editing the current instance in place raises nothing; that is
            // why the commands assign a new instance instead.
            set => this.RaiseAndSetIfChanged(ref hidens, value);
        }

        public Dictionary<string, string> Selecteds
        {
            get => selecteds;
            set => this.RaiseAndSetIfChanged(ref selecteds, value);
        }

        /// <summary>
        /// A default KeyValuePair has a null Key, which Add treats as no selection, and then Add
        /// does nothing.
        /// </summary>
        public KeyValuePair<string, string> HidenSelectItem
        {
            get=> hidenSelectItem;
            set => this.RaiseAndSetIfChanged(ref hidenSelectItem, value);
        }


        public KeyValuePair<string, string> SelectedSelectItem
        {
            get => selectedSelectItem;
            set => this.RaiseAndSetIfChanged(ref selectedSelectItem, value);
        }


        public UCCompartmentsModel()
        {
            Hidens = new Dictionary<string, string>();
            Selecteds = new Dictionary<string, string>();
            AddCommand = ReactiveCommand.Create(Add);
            AddAllCommand = ReactiveCommand.Create(AddAll);
            RemoveCommand = ReactiveCommand.Create(Remove);
            RemoveAllCommand = ReactiveCommand.Create(RemoveAll);
        }

        private async void Add()
        {
            var newSelecteds = new Dictionary<string, string>(Selecteds);
            var newHidens = new Dictionary<string, string>(Hidens);
            // The entry is written to Selecteds whether or not its key is in Hidens, and removing
            // a missing key from the copy has no effect. The indexer overwrites, so an existing
            // key in Selecteds takes the moved value.
            if (hidenSelectItem.Key != null)
            {
                newSelecteds[hidenSelectItem.Key] = hidenSelectItem.Value;
                newHidens.Remove(hidenSelectItem.Key);
                Selecteds = new Dictionary<string, string>(newSelecteds);
                Hidens = new Dictionary<string, string>(newHidens);
            }
        }

        private async void AddAll()
        {
            var newSelecteds = new Dictionary<string, string>(Selecteds);
            var newHidens = new Dictionary<string, string>(Hidens);
            if (hidens != null)
            {
                // Enumerating the live Hidens while only the copies change keeps the enumeration
                // valid. Example: Hidens {a:1, b:2} and Selecteds {c:3} end as Hidens {} and
                // Selecteds {c:3, a:1, b:2}.
                foreach (var item in Hidens)
                {
                    newSelecteds[item.Key] = item.Value;
                    newHidens.Remove(item.Key);
                }
                Selecteds = new Dictionary<string, string>(newSelecteds);
                Hidens = new Dictionary<string, string>(newHidens);
            }
        }

        private async void Remove()
        {
            var newSelecteds = new Dictionary<string, string>(Selecteds);
            var newHidens = new Dictionary<string, string>(Hidens);
            // This mirrors Add: a null Key means nothing is selected in Selecteds, and both maps
            // stay as they are.
            if (selectedSelectItem.Key != null)
            {
                var item = selectedSelectItem;
                newHidens[item.Key] = item.Value;
                newSelecteds.Remove(item.Key);
                Selecteds = new Dictionary<string, string>(newSelecteds);
                Hidens = new Dictionary<string, string>(newHidens);
            }
        }

        private async void RemoveAll()
        {
            var newSelecteds = new Dictionary<string, string>(Selecteds);
            var newHidens = new Dictionary<string, string>(Hidens);
            if (selecteds != null)
            {
                foreach (var item in Selecteds)
                {
                    newHidens[item.Key] = item.Value;
                    newSelecteds.Remove(item.Key);
                }
                Selecteds = new Dictionary<string, string>(newSelecteds);
                Hidens = new Dictionary<string, string>(newHidens);
            }
        }

    }
}
