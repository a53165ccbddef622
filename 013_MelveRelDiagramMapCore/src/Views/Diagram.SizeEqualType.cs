/*
 * Adds a nested public enum SizeEqualType, with the values Width, Height and Size, to the partial
 * Diagram user control, which implements IDiagram, IDiagramProperty, IDiagramFun and IDisposable.
 */
using Avalonia;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Rendering;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Line;
using System;

namespace MelveRel.DiagramMap.Core.Views
{
    public partial class Diagram : global::Avalonia.Controls.UserControl, IDiagram, IDiagramProperty, IDiagramFun, IDisposable
    {

        public enum SizeEqualType { Width, Height, Size }

    }
}
