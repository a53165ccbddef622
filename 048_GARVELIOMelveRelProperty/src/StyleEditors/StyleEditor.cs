/*
 * Base for one style-grid row. Init binds the row to a canvas, a target and a style definition,
 * and InitDefaultValue then reads the current value without firing anything. Later assignments to
 * Value push the change through the style triggers inside one command transaction. Subclasses
 * supply the control, load it with a value and format display items.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Media;
using ReactiveUI;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Property.Editors;

namespace GARVELIO.MelveRel.Property.StyleEditors
{
    /// <summary>
    /// 样式区编辑器基类：一行样式属性（ElementStyleDefinition）。Value 修改后交给样式触发服务
    /// （StyleTriggerServiceProxyer）按分组刷新图/图元；多选时对每个元素各刷新一次。
    /// </summary>
    public abstract class StyleEditor : ReactiveObject
    {
        /// <summary>
        /// Stays null until a subclass's InstantiatedEditor assigns it, and EditControl hands it
        /// out unchanged.
        /// </summary>
        protected Control editCtl = null!;

        /// <summary>
        /// Writing this field directly, as InitDefaultValue does, skips the Value setter's triggers
        /// and commands.
        /// </summary>
        protected object? _value;

        protected Diagram Canvas = null!;

        /// <summary>
        /// 编辑目标：MapSetModel（图）、单个 IElement 或 IElement[]
        /// </summary>
        protected object Target = null!;

        public ElementStyleDefinition SchemaProperty { get; private set; } = null!;

        public string Group { get; set; } = string.Empty;

        public int GroupIndex { get; set; }

        /// <summary>
        /// Empty before Init, since SchemaProperty starts out null.
        /// </summary>
        public string Name => SchemaProperty?.Name ?? string.Empty;

        public Control EditControl => editCtl;

        /// <summary>
        /// Recomputed from the current value on every read; the Value setter and InitDefaultValue
        /// raise its change notification.
        /// </summary>
        public List<DisplayModel> DisplayValue => GetDisplayValue(_value);

        public object? Value
        {
            get => _value;
            set
            {
                string? oldValue = _value?.ToString();
                // Values are compared as strings, so 2 and "2", or null and null, count as equal
                // and nothing happens.
                if (oldValue == value?.ToString())
                    return;
                _value = value;
                // A diagram row is one of the diagram's Mark flags, which its header is built from; no command records it, so it marks the project changed itself.
                if (Target is MapSetModel diagram)
                {
                    // Mark keys are style names; a null value is stored as null, and the key is
                    // kept.
                    diagram.Mark[SchemaProperty.Name] = value?.ToString();
                    GlobalInterfaceController.Instance().MainViewOperate?.SetProjectStatus(ProjectStatus.Changed);
                }
                // The shape and canvas commands that the triggers record form one undo step.
                WholeCommandService.Instance().BeginTransactionCommandSet("样式修改");
                // Every selected element gets its own trigger call with the same old value, which
                // is the first element's value read by InitDefaultValue or the last value set.
                if (Target is IElement[] elements)
                {
                    foreach (var element in elements)
                    {
                        StyleTriggerServiceProxyer.Instance().RefreshMapByStyleValueChanged(Canvas, element, SchemaProperty, value?.ToString(), oldValue);
                    }
                }
                else
                {
                    StyleTriggerServiceProxyer.Instance().RefreshMapByStyleValueChanged(Canvas, Target, SchemaProperty, value?.ToString(), oldValue);
                }
                WholeCommandService.Instance().EndTransactionCommandSet();
                // Only DisplayValue is raised, so the cell text is rebuilt through
                // GetDisplayValue.
                this.RaisePropertyChanged(nameof(DisplayValue));
            }
        }

        /// <summary>
        /// Subclasses must assign editCtl here, because EditControl and the template selector
        /// return it.
        /// </summary>
        public abstract void InstantiatedEditor();

        /// <summary>
        /// The template selector calls this with Value just before showing the control.
        /// </summary>
        public abstract void FillEditorContent(object? val);

        public abstract List<DisplayModel> GetDisplayValue(object? val);

        /// <summary>
        /// Must run before InitDefaultValue or any Value assignment, since both read SchemaProperty
        /// and pass on Target and Canvas.
        /// </summary>
        public void Init(Diagram canvas, object obj, ElementStyleDefinition styleDefinition)
        {
            Canvas = canvas;
            Target = obj;
            SchemaProperty = styleDefinition;
        }

        /// <summary>
        /// 取目标当前的样式值（多选时取第一个元素的）；读不到的样式项为 null
        /// </summary>
        public virtual void InitDefaultValue()
        {
            // An empty element array falls back to the array itself, which matches no case and
            // yields null.
            object target = Target is IElement[] elements && elements.Length > 0 ? elements[0] : Target;
            // Cases are tried in order: MapSetModel, then IShape, then ILine. For a diagram, a
            // canvas property wins, and Mark is read only for names GetDiagramStyleValue does not
            // know or when Canvas is null.
            _value = target switch
            {
                MapSetModel diagram => GetDiagramStyleValue(Canvas, SchemaProperty.Name) ?? (diagram.Mark.TryGetValue(SchemaProperty.Name, out var mark) ? mark : null),
                IShape shape => SchemaProperty.Name switch
                {
                    "FillColor1" => shape.GetFillColor1(),
                    "FillColor2" => shape.GetFillColor2(),
                    "UseFillColor" => shape.GetIsFillColor(),
                    "PenColor" => shape.BorderPattern.LineColor,
                    "AutoResizing" => shape.AutoResize,
                    "UseFixedConnectionPoints" => shape.UseFixedConnectionPoint,
                    // The labels ShapeStyleTrigger sets the stereotype's visible style by.
                    "ShowStereotypes" => shape.Stereotype.VisibleStyle switch
                    {
                        StereotypeVisibleStyle.HideAll => "不显示",
                        StereotypeVisibleStyle.TextOnly => "文本",
                        StereotypeVisibleStyle.TextAndIcon => "文本和图标",
                        StereotypeVisibleStyle.IconOnly => "图标",
                        StereotypeVisibleStyle.NoteAndText => "形状图和文本",
                        StereotypeVisibleStyle.NoteOnly => "形状图",
                        _ => null
                    },
                    "NameDisplayMode" => shape.TryGetElementItem(out var item) && item.Mark.TryGetValue(StylePropertyConst.NameDisplayMode, out var mode) ? mode : null,
                    _ => null
                },
                ILine line => SchemaProperty.Name switch
                {
                    "PenColor" => line.LinePattern.LineColor,
                    "LineWidth" => line.LinePattern.LineWidth,
                    "RoundedCorners" => line.IsRoundedCorner,
                    _ => null
                },
                _ => null
            };
            this.RaisePropertyChanged(nameof(DisplayValue));
        }

        /// <summary>
        /// Maps diagram style names to live canvas properties; a null canvas or an unknown name
        /// gives null, and "GridSize", for example, returns canvas.GridSize boxed.
        /// </summary>
        private static object? GetDiagramStyleValue(Diagram canvas, string name)
        {
            if (canvas == null)
                return null;
            return name switch
            {
                "ShowGrid" => canvas.ShowGrid,
                "SnapShapesToGrid" => canvas.SnapShapesToGrid,
                "BackgroundColor" => canvas.CanvasBackColor,
                "GridSize" => canvas.GridSize,
                "PenColor" => canvas.BorderColor,
                "LineWidth" => canvas.BorderSize,
                "ShowDiagramFrame" => canvas.ShowBorder,
                "Autosize" => canvas.AutoAdjustsize,
                "UseRoundedCorners" => canvas.IsCornerRound,
                "EnableLineJumpTo" => canvas.AllowLineIntersectPattern,
                _ => null
            };
        }
    }
}
