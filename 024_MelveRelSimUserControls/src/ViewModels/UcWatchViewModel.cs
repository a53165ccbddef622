/*
 * Keeps a watch list of simulation parameters and shows it in a two-column tree data grid with a
 * display name and a value. Parameters arrive over the ReactiveUI message bus. An "AddWatch"
 * message adds or replaces one entry keyed by attached part and data id. A "SyncAllAfterRestart"
 * message rebuilds the lookup pool and swaps each watched entry for its new instance. Both
 * handlers run on the Avalonia UI scheduler, so Items changes happen on the UI thread, and the
 * pool also feeds the dotted display path built for each added parameter.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Sim.DataService;
using MelveRel.Sim.Interfaces;
using MelveRel.Sim.Interfaces.Models;
using ReactiveUI;
using Avalonia.ReactiveUI;
using System.Reactive.Linq;
using MelveRel.AppFrame.Core.Extends;

namespace MelveRel.Sim.UserControls.ViewModels;

public class UcWatchViewModel : BaseChildViewModel
{
    private ObservableCollection<SimulationParameter> items;
    public ObservableCollection<SimulationParameter> Items
    {
        get => items;
        set => this.RaiseAndSetIfChanged(ref items, value);
    }

    private FlatTreeDataGridSource<SimulationParameter> souurce;
    public FlatTreeDataGridSource<SimulationParameter> Source
    {
        get => souurce;
        set => this.RaiseAndSetIfChanged(ref souurce, value);
    }

    public ReactiveCommand<Unit, Unit> RemoveCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearCommand { get; }

    // 当前界面缓存的所有参数池
    private Dictionary<string, SimulationParameter> _allParametersPool = new Dictionary<string, SimulationParameter>();

    public UcWatchViewModel()
    {
        // Items must exist before CreateColumns runs, because the grid source is only built when
        // Items is non-null and it binds that exact collection instance.
        Items = new ObservableCollection<SimulationParameter>();

        CreateColumns();

        // 分离增量监听和全量监听
        MessageBus.Current.Listen<(string, SimulationParameter)>()
            .Where(msg => msg.Item1 == "AddWatch")
            .ObserveOn(AvaloniaScheduler.Instance)
            .Subscribe(msg =>
            {
                var incoming = msg.Item2;
                // The path is resolved against the current pool, so a parameter added before any
                // sync message gets only its own name, or "Unknown".
                incoming.DisplayName = BuildConstraintPath(incoming);
                // Identity is the string AttachedPart + "@" + DataId. For example, part "P1" and
                // id "v" give "P1@v", so a second AddWatch for the same pair does not create a
                // duplicate row.
                var existing = Items.FirstOrDefault(x => x.AttachedPart + "@" + x.DataId == incoming.AttachedPart + "@" + incoming.DataId);
                if (existing == null)
                {
                    Items.Add(incoming);
                }
                else if (existing != incoming)
                {
                    // Replacing at the same index keeps the row's position in the grid while
                    // pointing it at the newer object.
                    int idx = Items.IndexOf(existing);
                    Items[idx] = incoming; 
                }
            });

        MessageBus.Current.Listen<(string, List<SimulationParameter>)>()
            .Where(msg => msg.Item1 == "SyncAllAfterRestart")
            .ObserveOn(AvaloniaScheduler.Instance)
            .Subscribe(msg => 
            {
                SyncReferences(msg.Item2);
            });

        RemoveCommand = ReactiveCommand.Create(() =>
        {
            // Only the currently selected row is removed; with no selection the command does
            // nothing.
            var selectedItem = Source?.RowSelection?.SelectedItem as SimulationParameter;
            if (selectedItem != null)
                Items.Remove(selectedItem);
        });

        ClearCommand = ReactiveCommand.Create(() =>
        {
            Items.Clear();
        });
    }

    private void SyncReferences(List<SimulationParameter> newPool)
    {
        if (newPool == null) return;
        // Entries without a DataId are dropped, and duplicate keys keep only their first
        // occurrence, since ToDictionary would throw on repeated keys. The pool is rebuilt even
        // when nothing is watched, so later AddWatch messages can still resolve paths.
        _allParametersPool = newPool.Where(x => x.DataId != null).GroupBy(x => x.AttachedPart + "@" + x.DataId).ToDictionary(g => g.Key, g => g.First());
        if (Items?.Count == 0) return;

        for (int i = 0; i < Items.Count; i++)
        {
            string key = Items[i].AttachedPart + "@" + Items[i].DataId;
            if (key != null && _allParametersPool.TryGetValue(key, out var newRef))
            {
                // The display path already built is copied onto the new instance so the name
                // column does not revert after a restart. Watched items with no match keep their
                // old object.
                newRef.DisplayName = Items[i].DisplayName;
                if (Items[i] != newRef)
                {
                    Items[i] = newRef;
                }
            }
        }
    }

    private void CreateColumns()
    {
        if (Items != null)
        {
            // The source wraps the Items collection itself, so Add, Remove and index replacement
            // show up in the grid without rebuilding the columns.
            Source = new FlatTreeDataGridSource<SimulationParameter>(Items)
            {
                Columns =
                {
                    new TextColumn<SimulationParameter, string>("名称", x => x.DisplayName,new GridLength(1,GridUnitType.Star)),
                    new TemplateColumn<SimulationParameter>("值", new FuncDataTemplate<SimulationParameter>((value, namescope) =>
                    {
                        // The cell binds to the Value property of the row's data context, so it
                        // follows value changes on the parameter object.
                        var textCell = new TreeDataGridTextCell
                        {
                            [!TreeDataGridTextCell.ValueProperty] = new Avalonia.Data.Binding("Value"),
                            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                            Padding = new Avalonia.Thickness(10, 0, 0, 0)
                        };
                        return textCell;
                    }),null,new GridLength(1,GridUnitType.Star)),
                }
            };
            // A row selection model is set so that RemoveCommand can read
            // RowSelection.SelectedItem.
            Source.Selection = new TreeDataGridRowSelectionModel<SimulationParameter>(Source);
        }
    }

    /// <summary>
    /// 根据参数向上构建它的“逻辑属性链路”
    /// </summary>
    private string BuildConstraintPath(SimulationParameter parameter)
    {
        var segments = new List<string>();
        var current = parameter;
        // The loop walks up through Pid, finding each parent by Id in the pool, and collects one
        // segment per constraint or part property ancestor. It stops at a missing parent or at any
        // other kind.
        while (current != null && !string.IsNullOrEmpty(current.Pid))
        {
            var parent = _allParametersPool.Values.FirstOrDefault(x => x.Id == current.Pid);
            if (parent == null) break;
            if (parent.SchemaId.IsGeneralizationFrom("ConstraintProperty".ToSchemaId()))
            {
                if (!string.IsNullOrEmpty(parent.TypeValue) && parent.TypeValue.Contains(':'))
                {
                    // Takes the text between the first and any second colon, trimmed; for example,
                    // TypeValue "c1 : Eq" yields "Eq".
                    var innerType = parent.TypeValue.Split(':')[1].Trim();
                    segments.Add(innerType);
                }
                else
                {
                    segments.Add(parent.Name);
                }
            }
            else if (parent.SchemaId.IsGeneralizationFrom("PartProperty".ToSchemaId()))
            {
                segments.Add(parent.Name);
            }
            else
            {
                break;
            }
            current = parent;
        }
        // Segments are gathered from the nearest parent outward, so reversing them puts the
        // outermost first. For example, constraint "Eq" under part "body" with parameter "x" gives
        // "body.Eq.x".
        segments.Reverse();
        segments.Add(parameter.Name ?? "Unknown");
        return string.Join(".", segments);
    }

    public override void InitData(DataItem dataItem, bool readOnly)
    {
        // Only the identity and the caption are taken from the data item.
        ID = dataItem.Id;
        Caption = dataItem.Value;
    }

    public override void OnClosed()
    {
        // Closing the view hides the watch panel area on the simulation button, when that button
        // exists.
        SimoxController.Instance().SimulationButton?.SetOperateAreaVisible(OperateArea.WatchPanel, false);
    }
}
