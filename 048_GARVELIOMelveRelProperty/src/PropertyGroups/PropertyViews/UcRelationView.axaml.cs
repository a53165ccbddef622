/*
 * An Avalonia user control for a relation view whose constructor builds its visual tree from the
 * paired markup.
 */
using System.Collections.Concurrent;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;

public partial class UcRelationView : UserControl
{
    public UcRelationView()
    {
        // Runs first so the controls declared in the markup exist before anything uses them.
        this.InitializeComponent();
    }
}
