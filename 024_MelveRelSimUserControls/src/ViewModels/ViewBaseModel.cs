/*
 * Generic reactive base that holds an item collection, a grid source of type TSource and the
 * selected item. Source and SelectItem raise change notifications; Items does not.
 */
using System.Collections.ObjectModel;
using ReactiveUI;

namespace MelveRel.Sim.UserControls.ViewModels;

public class ViewBaseModel<T,TSource> : ReactiveObject where T:class
{ 
    public ObservableCollection<T> Items { get; set; }
    
    private TSource _source;
    public TSource Source
    {
        get => _source;
        set => this.RaiseAndSetIfChanged(ref _source, value);
    }

    private T _selectItem;
    public T SelectItem
    {
        get => _selectItem;
        set => this.RaiseAndSetIfChanged(ref _selectItem, value);
    }
}
