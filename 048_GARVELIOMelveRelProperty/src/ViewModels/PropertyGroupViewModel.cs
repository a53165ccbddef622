/*
 * Keeps a browser-like history of property panels and moves through it with Back and Forward
 * commands. InitUI must run after MainData, IsReadOnly and PropertyTabType are set; it resets the
 * history and opens the first panel. Each panel can open another one through its CreatePopupEvent,
 * which is wired to CreatePopup. Opening a panel while an earlier one is shown drops every panel
 * after it. The title is rebuilt from the shown item's Value, with each line break turned into a
 * space.
 */
using System.Collections.Generic;
using System.Reactive;
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels;
using Avalonia.Controls;

namespace GARVELIO.MelveRel.Property.ViewModels
{
    public class PropertyGroupViewModel : ViewModelBase
    {

        /// <summary>
        /// Panels in the order they were opened; the position of the shown panel is found with
        /// IndexOf on each navigation step, so the Back and Forward enabled flags depend on it.
        /// </summary>
        private List<UcPropertyGroupViewModel> popups;
        private UcPropertyGroupViewModel currentViewModel;
        private bool backEnabled;


        private bool forwardEnabled;


        private string formTitle;

        //属性数据项
        public DataItem MainData { get; set; }
        public PropertyTabType PropertyTabType { get; set; }

        public bool IsReadOnly { get; set; }
        public UcPropertyGroupViewModel CurrentViewModel
        {
            get => currentViewModel;
            private set => this.RaiseAndSetIfChanged(ref currentViewModel, value);
        }

        public bool BackEnabled
        {
            get => backEnabled;
            private set => this.RaiseAndSetIfChanged(ref backEnabled, value);
        }

        public bool ForwardEnabled
        {
            get => forwardEnabled;
            private set => this.RaiseAndSetIfChanged(ref forwardEnabled, value);
        }

        public string FormTitle
        {
            get => formTitle;
            private set => this.RaiseAndSetIfChanged(ref formTitle, value);
        }

        public ReactiveCommand<Unit, Unit> BackCommand { get; set; }
        public ReactiveCommand<Unit, Unit> ForwardCommand { get; set; }


        public PropertyGroupViewModel()
        {
            
            BackCommand = ReactiveCommand.Create(BackClick);
            ForwardCommand = ReactiveCommand.Create(ForwardClick);
        }

        /// <summary>
        /// If MainData is null, CreatePopup returns early, so no panel is created and the history
        /// stays empty.
        /// </summary>
        public void InitUI()
        {
            
            BackEnabled = false;
            ForwardEnabled = false;
            popups = new List<UcPropertyGroupViewModel>();
            this.CreatePopup(MainData, IsReadOnly, PropertyTabType);
        }

        /// <summary>
        /// Only forwards the update when its Id matches the item of the panel being shown; updates
        /// for other items, including panels elsewhere in the history, are ignored.
        /// </summary>
        public void RefreshProperty(DataItem dataItem)
        {
            if (dataItem == null)
            {
                return;
            }
            if (currentViewModel?.MainData != null)
            {
                if (currentViewModel?.MainData.Id == dataItem.Id)
                {
                    currentViewModel?.RefreshProperty(dataItem);
                }
            }
        }
        
        /// <summary>
        /// Also subscribed to each new panel's CreatePopupEvent, so panels opened from inside a
        /// panel join the same history.
        /// </summary>
        private void CreatePopup(DataItem dataItem, bool readOnly, PropertyTabType propertyTab)
        {
            if (dataItem == null)
            {
                return;
            }
            FormTitle = dataItem.Value.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ") + "属性";
            if (CurrentViewModel != null)
            {
                // Example: history [A,B,C] with B shown gives index 1; Count 3 > 2, so
                // RemoveRange(2,1) drops C and the new panel D is appended, giving [A,B,D].
                var index = popups.IndexOf(CurrentViewModel);
                if (popups.Count > index + 1)
                {
                    popups.RemoveRange(index + 1, popups.Count - index - 1);
                }
            }
            var popup = new UcPropertyGroupViewModel();
            popup.CreatePopupEvent += CreatePopup;
            popup.MainData = dataItem;
            popup.IsReadOnly = readOnly;
            popup.PropertyTabType = propertyTab;
            popup.InitUI();
            CurrentViewModel = popup;
            popups.Add(popup);
            // The new panel is always last, so Forward is disabled; Back is enabled only when an
            // earlier panel exists.
            if (popups.Count > 1)
            {
                BackEnabled = true;
                ForwardEnabled = false;
            }
            else
            {
                BackEnabled = false;
                ForwardEnabled = false;
            }
        }
        
        private void BackClick()
        {
            // On the first panel IndexOf gives 0, so index is -1 and nothing is shown or changed
            // except the check below.
            var index = popups.IndexOf(currentViewModel) -1;
            if (index >= 0)
            {
                var vm = popups[index];
                if (vm != null)
                {
                    FormTitle = vm.MainData.Value.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ") + "属性";
                    // Refreshes the earlier panel from its own stored item before showing it
                    // again.
                    vm.RefreshProperty(vm.MainData);
                    CurrentViewModel = vm;
                    ForwardEnabled = true;
                }
            }

            if (index == 0)
            {
                BackEnabled = false;
            }
        }

        private void ForwardClick()
        {
            // Example: three panels with index 1 shown gives index 2, which is shown, and since 2
            // equals Count - 1 Forward is then disabled.
            var index = popups.IndexOf(currentViewModel) + 1;
            if (index <= popups.Count - 1)
            {
                var vm = popups[index];
                if (vm != null)
                {
                    FormTitle = vm.MainData.Value.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ") + "属性";
                    vm.RefreshProperty(vm.MainData);
                    CurrentViewModel = vm;
                    BackEnabled = true;
                }
            }

            if (index == popups.Count - 1)
            {
                ForwardEnabled = false;
            }
        }
    }
}
