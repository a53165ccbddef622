/*
 * Holds the open tabs of a tabbed workspace as an observable collection of child view models and
 * implements the container interface used to add, find, select and close them. Adding or
 * activating a form goes through SelectedTab, whose setter deselects the old tab and activates the
 * new one. A dictionary of views keyed by tab ID sits alongside Tabs, and each removal path also
 * drops the matching entry. CreateMenu builds a right-click menu whose commands call back into the
 * same interface methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelveRel.AppFrame.UI.Interface;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using ReactiveUI;

namespace MelveRel.AppFrame.UI.ViewModels;

public sealed class TabbedContainerViewModel : ViewModelBase, ITabbedContainer
{
    public DataTemplates ViewTemplates { get; set; }
    public ObservableCollection<BaseChildViewModel> Tabs { get; set; }

    private BaseChildViewModel selectedTab;

    public BaseChildViewModel SelectedTab
    {
        get { return selectedTab; }
        // The old tab is deselected before the assignment, and OnActivated runs afterwards.
        // Setting the same tab again still repeats both steps, but no change notification is
        // raised for it. Setting null deselects the old tab without activating anything.
        set
        {
            if (selectedTab != null)
            {
                selectedTab.IsSelected = false;
            }

            // 更新当前值
            this.RaiseAndSetIfChanged(ref selectedTab, value);

            if (selectedTab != null)
            {
                selectedTab.OnActivated();
            }
        }
    }


    // 视图缓存
    private readonly Dictionary<string, UserControl> viewCache = new();

    public TabbedContainerViewModel()
    {
        Tabs = new ObservableCollection<BaseChildViewModel>();
    }

    public UserControl GetOrCreateView(BaseChildViewModel viewModel, Type type)
    {
        return null;
    }

    /// <summary>
    /// Builds a new menu on each call for the given tab. Items that act on several tabs are hidden
    /// when Tabs.Count is 1 or less; this is decided when the menu is built, not when it opens. The
    /// commands cast to ITabbedContainer because those methods are explicit interface
    /// implementations.
    /// </summary>
    internal ContextMenu CreateMenu(BaseChildViewModel viewModel)
    {
        var rMenu = new ContextMenu();

        rMenu.Items.Add(new MenuItem()
        {
            Header = "关闭全部标签",
            Command = ReactiveCommand.Create(() => { ((ITabbedContainer)this).RemoveAll(); })
        });
        rMenu.Items.Add(new MenuItem()
        {
            Header = "关闭标签",
            Command = ReactiveCommand.Create(() => { ((ITabbedContainer)this).RemoveBaseChildForm(viewModel); })
        });
        rMenu.Items.Add(new MenuItem()
        {
            Header = "关闭其他标签",
            IsVisible = Tabs.Count > 1,
            Command = ReactiveCommand.Create(() => { ((ITabbedContainer)this).RemoveAllExcept(viewModel); })
        });
        rMenu.Items.Add(new Separator()
        {
            IsVisible = Tabs.Count > 1,
        });
        rMenu.Items.Add(new MenuItem()
        {
            Header = "垂直排布",
            IsVisible = Tabs.Count > 1,
            Command = ReactiveCommand.Create(() => { ((ITabbedContainer)this).RemoveAll(); })
        });
        rMenu.Items.Add(new MenuItem()
        {
            Header = "水平排布",
            IsVisible = Tabs.Count > 1,
            Command = ReactiveCommand.Create(() => { ((ITabbedContainer)this).RemoveAll(); })
        });

        return rMenu;
    }

    /// <summary>
    /// Activator needs a public parameterless constructor on the type. If the instance is not a
    /// BaseChildViewModel, the as cast makes the result null.
    /// </summary>
    IBaseChildItem ITabbedContainer.CreateNew(Type type)
    {
        var item = Activator.CreateInstance(type) as BaseChildViewModel;
        if (item != null)
        {
        }

        return item;
    }

    /// <summary>
    /// Appends the tab and then selects it, so its OnActivated runs through the SelectedTab setter.
    /// </summary>
    void ITabbedContainer.AddBaseChildForm(IBaseChildItem frm, bool inNewGroup)
    {
        Tabs.Add(frm as BaseChildViewModel);
        SelectedTab = frm as BaseChildViewModel;
    }

    void ITabbedContainer.AddBaseChildFormInNewGrougp(IBaseChildItem frm)
    {
    }

    bool ITabbedContainer.IsExist(string id)
    {
        return Tabs.FirstOrDefault(o => o.ID == id) != null;
    }

    void ITabbedContainer.ActivatedChildForm(IBaseChildItem frm, bool inNewGroup)
    {
        SelectedTab = frm as BaseChildViewModel;
    }

    IBaseChildItem[] ITabbedContainer.FindAllBaseChildForm()
    {
        var items = Tabs.ToArray();
        return items;
    }

    /// <summary>
    /// Matches on the exact runtime type, so subclasses of the requested type are not included.
    /// </summary>
    List<IBaseChildItem> ITabbedContainer.FindAllBaseChildForm(Type type)
    {
        var items = new List<IBaseChildItem>();
        foreach (var t in Tabs)
        {
            if (t.GetType() == type)
            {
                items.Add(t);
            }
        }

        return items;
    }

    IBaseChildItem ITabbedContainer.FindBaseChildForm(string id)
    {
        return Tabs.FirstOrDefault(o => o.ID == id);
    }

    IBaseChildItem ITabbedContainer.GetActivatedForm()
    {
        return null;
    }


    /// <summary>
    /// Closing can be vetoed: if OnClosing returns false, the tab stays. Otherwise OnClosed runs
    /// first, then the tab and its cached view are removed. Items that are not BaseChildViewModel
    /// are ignored.
    /// </summary>
    void ITabbedContainer.RemoveBaseChildForm(IBaseChildItem frm)
    {
        if (frm is BaseChildViewModel baseChildViewModel)
        {
            if (baseChildViewModel.OnClosing())
            {
                baseChildViewModel.OnClosed();
                Tabs.Remove(frm as BaseChildViewModel);
                viewCache.Remove(frm.ID);
            }
        }
    }

    void ITabbedContainer.RemoveAll()
    {
        Tabs.Clear();
        viewCache.Clear();
    }

    /// <summary>
    /// Walks backwards so that RemoveAt never shifts an index still to be visited. For tabs A, B, C
    /// keeping B: i=2 removes C, i=1 keeps B, and i=0 removes A. The ID is read before RemoveAt
    /// because Tabs[i] no longer names that tab afterwards.
    /// </summary>
    void ITabbedContainer.RemoveAllExcept(IBaseChildItem frm)
    {
        for (var i = Tabs.Count - 1; i >= 0; i--)
        {
            if (Tabs[i].ID != frm.ID)
            {
                var removedId = Tabs[i].ID;
                Tabs.RemoveAt(i);
                viewCache.Remove(removedId);
            }
        }
    }

    void ITabbedContainer.UpdateFormText(IBaseChildItem frm)
    {
    }
}
