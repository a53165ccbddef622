using System;
using System.Collections.Generic;
using Dock.Avalonia.Controls;
using Dock.Model.Avalonia;
using Dock.Model.Avalonia.Controls;
using Dock.Model.Controls;
using Dock.Model.Core;

namespace MelveRel.AppFrame.UI;

/// <summary>
/// Builds the layout of an AvaDockContainerViewModel: a root dock holding one horizontal
/// proportional dock (MainLayout) whose first child is the main document dock
/// (CurrentDocumentDock). Further document groups are added to MainLayout by the container.
/// Both properties name the parts of the layout built last.
/// </summary>
public class AvaDockFactory : Factory
{
    public IDocumentDock? CurrentDocumentDock { get; private set; }

    public ProportionalDock? MainLayout { get; private set; }

    public override IRootDock CreateLayout()
    {
        var documentDock = new DocumentDock
        {
            Id = "MainDocuments",
            IsCollapsable = false,
            CanCreateDocument = false,
            VisibleDockables = CreateList<IDockable>(),
        };
        var mainLayout = new ProportionalDock
        {
            Id = "MainLayout",
            Orientation = Orientation.Horizontal,
            IsCollapsable = false,
            VisibleDockables = CreateList<IDockable>(documentDock),
            ActiveDockable = documentDock,
        };
        var root = CreateRootDock();
        root.Id = "Root";
        root.IsCollapsable = false;
        root.VisibleDockables = CreateList<IDockable>(mainLayout);
        root.ActiveDockable = mainLayout;
        root.DefaultDockable = mainLayout;

        CurrentDocumentDock = documentDock;
        MainLayout = mainLayout;
        return root;
    }

    public override void InitLayout(IDockable layout)
    {
        // Panels dragged out of the layout float in Dock's own host windows.
        HostWindowLocator = new Dictionary<string, Func<IHostWindow?>>
        {
            [nameof(IDockWindow)] = () => new HostWindow()
        };
        base.InitLayout(layout);
    }
}
