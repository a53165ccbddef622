/*
 * Turns a Dock document into a child form with ReactiveUI change notification, managed by a dock
 * container. ReactiveUI's RaiseAndSetIfChanged reaches listeners through the two IReactiveObject
 * raise methods. Avalonia property changes are forwarded to the same PropertyChanged handlers.
 * Each instance gets a new GUID as its ID. SetTabControl must be called before ShowMe,
 * RefreshCaption or the close command, since they all call into that container. Derived classes
 * fill in InitData and override the virtual hooks; OnClosing can veto a close.
 */
using System;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.Interface;
using MelveRel.AppFrame.UI.UniDock;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.Media.Imaging;
using Dock.Model.Avalonia.Controls;
using ReactiveUI;
using System.Reactive;
using System.ComponentModel;
using Avalonia;

namespace MelveRel.AppFrame.UI.ViewModels;

public abstract class BaseChildViewModel : Document, IBaseChildItem, IReactiveObject
{
    // Document (Dock.Model.Avalonia) is an AvaloniaObject, not a ReactiveObject: these members give
    // the documents the ReactiveUI change notification (RaiseAndSetIfChanged, WhenAnyValue) they use.
    private PropertyChangedEventHandler? propertyChanged;

    private PropertyChangingEventHandler? propertyChanging;

    event PropertyChangedEventHandler? INotifyPropertyChanged.PropertyChanged
    {
        add
        {
            // ReactiveUI's extension prepares its notification support for this object before the
            // handler is stored.
            this.SubscribePropertyChangedEvents();
            propertyChanged += value;
        }
        remove => propertyChanged -= value;
    }

    public event PropertyChangingEventHandler? PropertyChanging
    {
        add
        {
            this.SubscribePropertyChangingEvents();
            propertyChanging += value;
        }
        remove => propertyChanging -= value;
    }

    /// <summary>
    /// ReactiveUI calls these two methods from RaiseAndSetIfChanged, as in IsReadOnly, to reach the
    /// stored handlers.
    /// </summary>
    void IReactiveObject.RaisePropertyChanging(PropertyChangingEventArgs args) => propertyChanging?.Invoke(this, args);

    void IReactiveObject.RaisePropertyChanged(PropertyChangedEventArgs args) => propertyChanged?.Invoke(this, args);

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        // The base call runs first, so Avalonia finishes its own handling before the forwarded
        // event fires.
        base.OnPropertyChanged(change);
        // Dock's own properties (Title, IsActive ...) are reported to the same listeners.
        propertyChanged?.Invoke(this, new PropertyChangedEventArgs(change.Property.Name));
    }

    protected AvaDockContainerViewModel tabControl = null;
    private string id = string.Empty;

    public bool AllowFloat { get; set; } = true;
    public BaseChildViewModel()
    {
        id = Guid.NewGuid().ToString();

        // If OnClosing returns false, the document stays in the container.
        CloseViewCommand = ReactiveCommand.Create(() =>
        {
            if (OnClosing())
            {
                ((IDockContainer)tabControl).RemoveBaseChildForm(this);
            }
        });

    }
    public ReactiveCommand<Unit, Unit> CloseViewCommand { get; set; }
    public abstract void InitData(DataItem dataItem, bool readOnly);

    public virtual bool OnClosing()
    {
        return true;
    }
    public virtual void OnClosed()
    {

    }
    /// <summary>
    /// The tab view reads IsSelected to keep the close button shown when the pointer leaves.
    /// </summary>
    public virtual void OnActivated()
    {
        IsSelected = true;

    }

    public virtual void OnFloating()
    {

    }
    public virtual void OnAdded()
    {

    }
    
    public virtual void SwitchReadonlyStatus(bool readOnly)
    {
        
    }

    #region property

    public string ID { get { return id; } set { id = value; } }



    public Bitmap? Image { get; set; }

    public string? Caption { get; set; }

    private bool isSeleted = false;
    /// <summary>
    /// This setter raises no notification, so bindings are not told when selection changes.
    /// </summary>
    public bool IsSelected { get => isSeleted; set => isSeleted = value; }

    private bool isReadOnly = false;
    /// <summary>
    /// Notifies only when the value actually differs.
    /// </summary>
    public bool IsReadOnly { get => isReadOnly; set => this.RaiseAndSetIfChanged(ref isReadOnly, value); }
    #endregion

    /// <summary>
    /// If the container already holds this ID, the form is activated rather than added twice. For
    /// example, ShowMe("g1") on a present form calls ActivatedChildForm(this, true), and ShowMe()
    /// calls it with false.
    /// </summary>
    public void ShowMe(string newGroupId = "", bool isShow = true)
    {
        if (((IDockContainer)tabControl).IsExist(ID))
        {
            ((IDockContainer)tabControl).ActivatedChildForm(this, !string.IsNullOrEmpty(newGroupId));
        }
        else
        {
            ((IDockContainer)tabControl).AddBaseChildForm(this, newGroupId, isShow);
        }

    }

    public void Close()
    {
        // Unlike ShowMe, this method does nothing when no container has been set.
        if (tabControl != null)
        {
            ((IDockContainer)this.tabControl).RemoveBaseChildForm(this);
        }
    }
    public void RefreshCaption()
    {
        // The caption is only pushed when the form is currently in the container.
        if (((IDockContainer)tabControl).IsExist(ID))
        {
            ((IDockContainer)this.tabControl).UpdateFormText(this);
        }
    }

    public void SetTabControl(AvaDockContainerViewModel tab)
    {
        tabControl = tab;
    }
}
