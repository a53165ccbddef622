/*
 * Hosts a transparent Diagram canvas that previews a single element. InitMapTemplate registers one
 * template under a map type id. CreateElement clears the canvas, builds a shape or a line
 * depending on ElementMapType, stores it in Element and redraws. ElementMapType must be set before
 * CreateElement; any value other than Shape or Line leaves Element null.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using Avalonia;
using Avalonia.Layout;
using Avalonia.Media;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    /// <summary>
    /// 图元预览数据模型
    /// </summary>
    public class PreViewMapViewModel : ViewModelBase
    {
        /// <summary>
        /// Selects which builder CreateElement uses; set by the caller beforehand.
        /// </summary>
        public ElementMapType ElementMapType;
        public Diagram Canvas { get; set; }
        public IElement Element { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        private TitleViewModel titleViewModel = new TitleViewModel();
        public TitleViewModel TitleViewModel
        {
            get { return titleViewModel; }
            set { this.RaiseAndSetIfChanged(ref titleViewModel, value); }
        }
        public PreViewMapViewModel()
        {
            Diagram diagram = new Diagram()
            {
                Background = Brushes.Transparent,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Margin = new Thickness(0)
            };
            Canvas = diagram;
            TitleViewModel.Title = "图元预览";
            TitleViewModel.Description = "实时显示图元样式属性设置效果。";
        }
        /// <summary>
        /// 初始化自定义图元数据
        /// </summary>
        public void InitMapTemplate(string mapTypeId, string templateData)
        {
            // A new dictionary holding only this one template is passed on each call.
            Dictionary<string, string> dicMapTypes = new Dictionary<string, string>();
            dicMapTypes.Add(mapTypeId, templateData);
            Canvas.SetElementTemplate(dicMapTypes);
        }
        public void CreateElement(string name, string mapType)
        {
            // Clears the canvas first so only the newly built element is previewed.
            Canvas.ClearElement(false);
            IElement element = null;
            switch (ElementMapType)
            {
                case ElementMapType.Shape:
                    element = CreateShape(name, mapType);
                    break;
                case ElementMapType.Line:
                    element = CreateLine(name, mapType);
                    break;
                default:
                    break;
            }
            Element = element;
            RefreshCanvas();
        }
        /// <summary>
        ///  创建 Shape
        /// </summary>
        /// <param name="name"></param>
        /// <param name="mapType"></param>
        /// <returns></returns>
        private ShapeMeta CreateShape(string name, string mapType)
        {
            // The call may return several elements; the first whose MapType is Shape is kept. The
            // result is null if there is no such element or the array is null.
            IElement[] elements = Canvas.CreateShapeElement(new ShapeCreatingParam(null, name, name, mapType, new Point(200, 150)));

            return elements?.FirstOrDefault(g => g.MapType == MapType.Shape) as ShapeMeta;
        }
        /// <summary>
        ///  创建 Line
        /// </summary>
        /// <param name="name"></param>
        /// <param name="mapType"></param>
        /// <returns></returns>
        private LineMeta CreateLine(string name, string mapType)
        {
            // The line is horizontal, 300 units long, from (100,100) to (400,100). Both endpoints
            // are created before the line that joins them.
            IEndPoint startNode = Canvas.CreateEndPoint(null, null, true, new Point(100, 100));
            IEndPoint endNode = Canvas.CreateEndPoint(null, null, false, new Point(400, 100));
            IElement[] elements = Canvas.CreateLineElement(new LineCreatingParam(null, null, null, mapType, null, null, null, startNode, endNode));

            return elements?.FirstOrDefault(g => g.MapType == MapType.Line) as LineMeta;
        }
        /// <summary>
        /// Redraws the canvas so style changes become visible.
        /// </summary>
        public void RefreshCanvas()
        {
            Canvas.InvalidateVisual();
        }
    }
}
