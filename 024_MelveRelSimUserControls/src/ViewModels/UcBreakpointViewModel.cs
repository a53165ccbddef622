/*
 * Shows simulation breakpoints as rows of a flat tree data grid and implements adding and clearing
 * them. The grid source wraps the Items collection, so calls that change Items also change the
 * rows the view shows. Each row shows whether it is enabled, the element's full name, and a pause
 * position that shows as text and is edited through a combo box. When the control closes, the
 * breakpoint-setting area on the controller's simulation button is hidden.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Sim.DataService;
using MelveRel.Sim.Interfaces;
using MelveRel.Sim.Interfaces.Models;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using ReactiveUI;
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace MelveRel.Sim.UserControls.ViewModels
{
    public class UcBreakpointViewModel : BaseChildViewModel, ISimulationBreakpoint
    {
        private ObservableCollection<BreakpointModel> items;
        private FlatTreeDataGridSource<BreakpointModel> souurce;

        public List<BreakpointModel> Breakpoints { get; set; }

        public List<BreakpointModel> AllBreakpoint { get; }

        public ObservableCollection<BreakpointModel> Items
        {
            get => items;
            set => this.RaiseAndSetIfChanged(ref items, value);
        }

        public FlatTreeDataGridSource<BreakpointModel> Source
        {
            get => souurce;
            set => this.RaiseAndSetIfChanged(ref souurce, value);
        }

        public UcBreakpointViewModel()
        {
            Items = new ObservableCollection<BreakpointModel>();
            // Items is assigned first because the source is built over that instance, and later
            // changes to the collection show up as grid rows.
            Source = new FlatTreeDataGridSource<BreakpointModel>(Items)
            {
                Columns =
                {
                    new TemplateColumn<BreakpointModel>("生效", new FuncDataTemplate<BreakpointModel>((bl,op)=>
                    {
                        CheckBox checkBox = new CheckBox();
                        // The check box is bound to the row's Enabled property with the default
                        // binding mode.
                        checkBox[!CheckBox.IsCheckedProperty] = new Binding("Enabled",BindingMode.Default);
                        return checkBox;
                    }), null, GridLength.Auto),
                    new TextColumn<BreakpointModel, string>("元素",c=>c.FullName, null, GridLength.Star),
                    new TemplateColumn<BreakpointModel>("暂停位置",
                    new FuncDataTemplate<BreakpointModel>((par,op)=>
                    {
                            // This display template shows the row's Suspend value as text.
                            return new TextBlock()
                            {
                                [!TextBlock.TextProperty] = new Binding("Suspend", BindingMode.Default),
                                Padding = new Thickness(10,0,0,0),
                                Background = new SolidColorBrush(Colors.Transparent),
                                VerticalAlignment = VerticalAlignment.Center
                            };
                    }),
                    new FuncDataTemplate<BreakpointModel>((par,op)=>{
                        // This editing template lists the row's ComboBoxItems, and choosing an
                        // item writes it back to Suspend.
                        return new ComboBox()
                        {
                            [!ComboBox.ItemsSourceProperty] = new Binding("ComboBoxItems", BindingMode.Default),
                            [!ComboBox.SelectedItemProperty] = new Binding("Suspend", BindingMode.Default),
                            BorderThickness = new Thickness(0),
                            Background = new SolidColorBrush(Colors.Transparent)
                        };
                    }), GridLength.Star)
                }
            };
        }
        public void AddBreakpoint(BreakpointModel breakpoint)
        {
            // Nothing checks for duplicates, so adding the same breakpoint twice shows two rows.
            Items.Add(breakpoint);
        }

        public void RemoveBreakpoint(string id)
        {
        }

        public void ClearBreakpoint()
        {
            // Clearing raises a reset notification, which empties the grid in one step.
            Items.Clear();
        }

        public override void InitData(DataItem dataItem, bool readOnly)
        {
            // The data item's Id becomes the view model's ID and its Value becomes the caption.
            ID = dataItem.Id;
            Caption = dataItem.Value;
        }

        public override void OnClosed()
        {
            // The null-conditional skips hiding the area when no simulation button is set.
            SimoxController.Instance().SimulationButton?.SetOperateAreaVisible(OperateArea.BreakpointSetting, false);
        }
    }
}
