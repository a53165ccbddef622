/*
 * Lays the given data items out on the current canvas and then builds their ports, nested child
 * maps and relation lines. It also implements the IDiagramOperate actions on CurrentCanvas: SVG
 * and picture export, header and language refresh, fit, grid, zoom, border, undo and redo,
 * presentation, delete, config import and drag-drop. DisplayElementOfTop2Bottom creates every
 * shape first and only then calls CreatePortAndRelationMap, because ports, child maps and lines
 * attach to shapes that must already exist. The structrueDataIds list is shared state: each layout
 * run resets it, and GetDisplayInternStructure uses it to expand each resolved type only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Interface;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using ReactiveUI;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.DiagramMap.Core.Model;
using GARVELIO.MelveRel.Extend;
using MelveRel.DiagramMap.Core.Model.Line;
using GARVELIO.MelveRel.UI.Views;
using GARVELIO.MelveRel.UI.Presentation.ViewModels;
using GARVELIO.MelveRel.Command.WholeCommand;
using Avalonia.Media;
using MelveRel.DiagramMap.Svg;
using System.IO;
using System.ComponentModel;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    /// <summary>
    /// 建模场景页面设计器
    /// </summary>
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        /// <summary>
        /// 元素从上到下排序并显示，父与子关系
        /// </summary>
        /// <param name="dataItems"></param>
        /// <returns></returns>
        private void DisplayElementOfTop2Bottom(List<DataItem> dataItems)
        {
            // offsetX is the column used for every non-port shape, and offsetY holds the bottom Y
            // of the last created shape so the next shape stacks below it.
            double ComponentOffsetX = 50;
            double ComponentOffsetY = 50;
            double offsetX = 200;
            double offsetY = 50;

            // Resetting the visited list here means GetDisplayInternStructure starts each layout
            // run fresh; a type expanded in an earlier run would otherwise be skipped and show no
            // nested structure.
            structrueDataIds = new List<string>();
            // Collects the nested structure of each item while shapes are being placed; it is
            // consumed after the loop, once every shape is on the canvas.
            Dictionary<DataItem, List<NestedStructureEntity>> structureDic = new Dictionary<DataItem, List<NestedStructureEntity>>();
            foreach (DataItem dataItem in dataItems)
            {
                // The template size of the item's map type is used to centre the shape vertically
                // under the previous one.
                var templateSize = global::MelveRel.DiagramMap.Core.Core.CustomizationCache.GetTemplateElementSize(GetMapTypeBySchemaId(dataItem.SchemaId, dataItem));
                double x;
                double y;
                // Ports are placed at a fixed spot on the left, x = 10 and y = 50 + 25 = 75,
                // whatever was placed before them.
                if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Port")))
                {
                    x = 10;
                    y = ComponentOffsetY + 25;
                }
                else
                {
                    if (offsetX > 1000)
                    {
                        offsetX = 50;
                        x = 100 + templateSize.Width / 2;
                        y = ComponentOffsetX + 25 + templateSize.Height / 2;
                    }
                    else
                    {
                        // Example: with offsetY still at its start value of 50 and a template 60
                        // high, the shape goes to (200, 50 + 80 + 30) = (200, 160).
                        x = offsetX;
                        y = (offsetY + 80) + templateSize.Height / 2;
                    }
                }
                // The Y of the last scene point of the created shape becomes the new offsetY, so
                // the next item is placed 80 units below this one's bottom edge plus half of its
                // own height.
                offsetY = CreateShapeElementByDragNode(dataItem, new(x, y), CurrentCanvas).GetScenePos().Last().Y;

                // Only Property and State items are checked for nested structure, and an empty
                // result is not stored, so every key in the dictionary has something to show.
                if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Property")) || dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("State")))
                {
                    var lst = GetDisplayInternStructure(dataItem);
                    if (lst.Any())
                    {
                        structureDic[dataItem] = lst;
                    }
                }
            }
            // Runs after the loop because ports, child maps and lines need all shapes to exist on
            // the canvas.
            CreatePortAndRelationMap(dataItems, structureDic);
        }

        private void SortDataItemsByRelation(List<DataItem> lstDataItems)
        {
            List<DataItem> tempLstDataItems = new List<DataItem>();
        }
        /// <summary>
        /// 生成Port和关系图
        /// </summary>
        /// <param name="dataItems"></param>
        /// <param name="structureDic"></param>
        private void CreatePortAndRelationMap(List<DataItem> dataItems, Dictionary<DataItem, List<NestedStructureEntity>> structureDic)
        {
            // An empty list does nothing at all, and that includes drawing relation lines.
            if (dataItems.Count > 0)
            {
                foreach (var dataItem in dataItems)
                {
                    // Ports are looked up by typeId. For a Property, the value of its "type"
                    // property replaces its own id, so the ports shown are those of the typing
                    // element.
                    string typeId = dataItem.Id;
                    if (dataItem.TryGetAllElementItems(out ElementItem[] elementItems))
                    {
                        if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Property")))
                        {
                            if (dataItem.TryGetDataProperty("type", out DataProperty dalTypeProperty))
                            {
                                typeId = dalTypeProperty.Value;
                            }
                        }
                        // Each element item of the data item is turned into a diagram element, and
                        // an item that gives null is skipped.
                        foreach (var elementItem in elementItems)
                        {
                            IElement element = elementItem.Transform();
                            if (element == null)
                            {
                                continue;
                            }
                            //创建Port及判断是否需要组分图
                            if (element is IShape shape)
                            {
                                DisplayAllPorts(shape, typeId);
                                // The match is by Id, not by reference. The keys are searched for
                                // the same Id and that key is then used for TryGetValue, so a
                                // different DataItem instance with the same Id still finds its
                                // structure.
                                if (structureDic?.Count > 0)
                                {
                                    var dt = structureDic.Keys.ToList().Find(o => o.Id == dataItem.Id);
                                    if (dt != null && structureDic.TryGetValue(dt, out List<NestedStructureEntity> lstInternStructure))
                                    {
                                        AddChildMapsForShape(shape, lstInternStructure);
                                    }
                                }
                                // Shapes attached to this shape, such as the child maps just
                                // added, get their ports too. Port children and null entries are
                                // skipped, and a Property child uses its "type" value as the port
                                // source in the same way as its parent.
                                var childShapes = shape.GetAttachAllElement();
                                if (childShapes.Count > 0)
                                {
                                    foreach (IShape child in childShapes)
                                    {
                                        if (child is Port || child == null)
                                            continue;

                                        var childShape = child as IShape;
                                        if (childShape.TryGetDataItem(out var childDataItem))
                                        {
                                            var childTypeId = childDataItem.Id;
                                            if (childDataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Property")))
                                            {
                                                if (childDataItem.TryGetDataProperty("type", out DataProperty dalTypeProperty))
                                                {
                                                    childTypeId = dalTypeProperty.Value;
                                                }
                                            }
                                            DisplayAllPorts(childShape, childTypeId);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                //显示所有线关系
                var elements = CurrentCanvas.GetAllElement();
                // Relations are drawn last, after every port exists. The loop covers every element
                // on the canvas, not only those from dataItems, and skips elements with an empty
                // TypeID.
                if (elements.Count > 0)
                {
                    foreach (var element in elements)
                    {
                        {
                            if (string.IsNullOrEmpty(element.TypeID) == false)
                            {
                                DisplayRelations(element);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取Diagram元素内嵌的子图
        /// </summary>
        /// <param name="data"></param>
        private List<NestedStructureEntity> GetDisplayInternStructure(DataItem data)
        {
            // The result is never null: an empty list is returned for null input, for a type
            // already visited, and when nothing qualifies.
            List<NestedStructureEntity> lstDisplayInternStructureIds = new List<NestedStructureEntity>();
            if (data == null) return lstDisplayInternStructureIds;
            var tempData = data;
            // A Property is replaced by the data item its "type" points to, so its nested content
            // comes from its type. If the lookup fails, the property itself is expanded.
            if (((DataProperty)data).SchemaId.IsGeneralizationFrom(ToSchemaId("Property")))
            {
                if (data.TryGetDataProperty("type", out DataProperty tempType) && SingleApp.Instance().CurrentWork.TryGetDataItem(tempType.Value, out DataItem tempDataItem))
                {
                    tempData = tempDataItem;
                }
            }
            if (tempData == null) return lstDisplayInternStructureIds;
            try
            {
                // Each resolved id is expanded only once per layout run. A type reached again
                // returns an empty list, which also ends the recursion when types refer back to an
                // owner.
                if (structrueDataIds.Contains(((DataProperty)tempData).Id)) return lstDisplayInternStructureIds;
                structrueDataIds.Add(((DataProperty)tempData).Id);
                // The child schemas that may be shown inside this element depend on its own
                // schema; see GetSchemaDataByData.
                var lstDisplayInternalShapeTypeIds = GetSchemaDataByData(tempData);
                if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(((DataProperty)tempData).Id, out List<DataItem> children))
                {
                    foreach (var child in children)
                    {
                        bool isCanCreateDes = false;
                        foreach (string id in lstDisplayInternalShapeTypeIds)
                        {
                            // A child qualifies when its schema generalizes from any one of the
                            // allowed ids; the first match is enough.
                            if (((DataProperty)child).SchemaId.IsGeneralizationFrom(id, false, true))
                            {
                                isCanCreateDes = true;
                                break;
                            }
                        }
                        if (isCanCreateDes)
                        {
                            NestedStructureEntity nestedEntity = new NestedStructureEntity();
                            nestedEntity.Entity = ((DataProperty)child).Id;
                            nestedEntity.Checked = true;
                            // An entity id already in the list is not added a second time.
                            if (!lstDisplayInternStructureIds.Exists(o => o.Entity == nestedEntity.Entity))
                            {
                                lstDisplayInternStructureIds.Add(nestedEntity);
                            }
                            // Recursing on the child resolves it to its type in turn, which builds
                            // a tree, for example a Class, then a part typed by another Class,
                            // then that class's parts. SubEntities is set only when the deeper
                            // list is non-empty.
                            var lstResult = GetDisplayInternStructure(child);
                            if (lstResult?.Count > 0)
                            {
                                nestedEntity.SubEntities = lstResult;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the error is written to the console and whatever entries were
                // gathered before it are returned.
                Console.WriteLine(ex);
            }

            return lstDisplayInternStructureIds;
        }


        /// <summary>
        /// Maps the element's schema to the schema ids of the children shown inside it. The first
        /// matching branch wins, and a schema that matches none gives an empty list, so no child
        /// qualifies. Example: a Class gives Property and CollaborationUse, and an Activity gives
        /// ActivityParameterNode only.
        /// </summary>
        private List<string> GetSchemaDataByData(DataItem dataItem)
        {
            List<string> lstDisplayInternalShapeTypeIds = new List<string>();
            if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Collaboration"), false, true))
            {
                lstDisplayInternalShapeTypeIds = new List<string>() { ToSchemaId("Property"), ToSchemaId("CollaborationUse") };
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Class"), false, true) || dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Component"), false, true) || dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Node"), false, true) || dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Property"), false, true))
            {
                lstDisplayInternalShapeTypeIds = new List<string>() { ToSchemaId("Property"), ToSchemaId("CollaborationUse") };
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Package"), false, true))
            {
                lstDisplayInternalShapeTypeIds = new List<string>() { ToSchemaId("Property"), ToSchemaId("Operation"), ToSchemaId("Reception") };
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Activity"), false, true))
            {
                lstDisplayInternalShapeTypeIds = new List<string>() { ToSchemaId("ActivityParameterNode") };
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Collaboration")))
            {
                lstDisplayInternalShapeTypeIds = new List<string>() { ToSchemaId("Property") };
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Interaction")))
            {
                lstDisplayInternalShapeTypeIds = new List<string>() { ToSchemaId("Lifeline") };
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("DataType")))
            {
                lstDisplayInternalShapeTypeIds = new List<string>() { ToSchemaId("Property") };
            }
            return lstDisplayInternalShapeTypeIds;
        }

        /// <summary>
        /// 保存SVG图标
        /// </summary>
        /// <param name="fileName"></param>
        void IDiagramOperate.SavaSVG(string fileName)
        {
            try
            {
                // The exported canvas config is stored on CurrentMapsetModel.MapSetInfo before the
                // SVG text is built from it, so the model is updated even when no file is written
                // afterwards.
                SvgCreator svgCreator = new SvgCreator();
                var configString = CurrentCanvas.ExportDiagramConfig();
                this.CurrentMapsetModel.MapSetInfo = configString;
                string result = svgCreator.CreateSvgFormatText("", this.CurrentMapsetModel.MapSetInfo, CurrentCanvas.GetAllElementMark(), true, false);
                if (result != null)
                    File.WriteAllText(fileName, result);
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// 保存图片
        /// </summary>
        /// <param name="imgName"></param>
        /// <returns></returns>
        IImage IDiagramOperate.SavePicture(string imgName)
        {
            // Returns null when there is no canvas or the image name is null or empty.
            if (CurrentCanvas != null && string.IsNullOrEmpty(imgName) == false)
            {
                return CurrentCanvas.CopyToImage(imgName);
            }
            return null;
        }

        /// <summary>
        /// 更新当前场景图头信息
        /// </summary>
        void IDiagramOperate.ResetDiagramHeaderInfo()
        {
            if (CurrentCanvas != null)
            {
                // The header text is rebuilt from the current mapset model.
                CurrentCanvas.SetDiagramText(GetDiagramHeaderInfo(CurrentMapsetModel), true);
            }
        }

        /// <summary>
        /// 更新语言
        /// </summary>
        void IDiagramOperate.ResetModelLanguage()
        {
            // After the canvas text is translated, the header is refreshed through the interface
            // implementation above.
            CurrentCanvas.TranslateText();
            ((IDiagramOperate)this).ResetDiagramHeaderInfo();
        }
        void IDiagramOperate.OnExpand()
        {
            // Fits the diagram to the current grid size using the Print fill mode.
            var width = _DiagramGridWidth;
            var height = _DiagramGridHeight;

            Size size = new Size(width, height);
            CurrentCanvas.FillDiagram(size, FillFullType.Print);
            var currentLevel = CurrentCanvas.ZoomLevel;
        }

        /// <summary>
        /// 显示网格
        /// </summary>
        void IDiagramOperate.OnGrid()
        {
            // The grid toggle is wrapped in a named transaction command set.
            WholeCommandService.Instance().BeginTransactionCommandSet("显示网格");
            CurrentCanvas.ShowGrid = !CurrentCanvas.ShowGrid;
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        /// <summary>
        /// 缩放页面
        /// </summary>
        /// <param name="value">缩放比例数值</param>
        void IDiagramOperate.OnScale(double value)
        {
            // Returning before BeginTransactionCommandSet means a missing canvas never leaves an
            // open transaction.
            if (CurrentCanvas == null)
                return;
            WholeCommandService.Instance().BeginTransactionCommandSet("画布尺寸");
            CurrentCanvas.SetZoom(value);
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        /// <summary>
        /// 边框是否可见
        /// </summary>
        void IDiagramOperate.SetDiagramFrameVisible()
        {
            // Unlike the grid toggle, the border toggle is not wrapped in a transaction command
            // set.
            CurrentCanvas.ShowBorder = !CurrentCanvas.ShowBorder;
        }

        /// <summary>
        /// 显示和隐藏头部信息
        /// </summary>
        /// <param name="isVisible"></param>
        void IDiagramOperate.SetDiagramInfoVisible(bool isVisible)
        {
        }

        /// <summary>
        /// 场景下的撤销操作
        /// </summary>
        /// <param name="command">为空时 做历史的撤销动作 不为空时做Command撤销动作</param>
        void IDiagramOperate.HistoryOperUndo(ICommand command)
        {
            // A null command undoes the last history step, and a given command is undone directly;
            // the canvas is redrawn afterwards.
            CurrentCanvas.UndoCommand(command);
            CurrentCanvas.Invalidate();
        }

        /// <summary>
        /// 场景下的重做操作
        /// </summary>
        /// <param name="command">为空时 做历史的重做动作 不为空时做Command重做动作</param>
        void IDiagramOperate.HistoryOperRedo(ICommand command)
        {
            CurrentCanvas.RedoCommand(command);
            CurrentCanvas.Invalidate();
        }

        /// <summary>
        /// 演示场景
        /// </summary>
        void IDiagramOperate.OnPresentation()
        {
            // Only diagrams with this schema id get a flow-based presentation; all other diagrams
            // present the whole mapset.
            if (this.CurrentMapsetModel.SchemaId == "81c0a11a-34c6-4017-8c0f-1f48f26e2438")
            {
                List<IElement> lstStartElements = new List<IElement>();
                var childElements = CurrentCanvas.GetAllElement();
                // Start candidates are elements with TypeID "10625" for which the call on them
                // finds no line of TypeID "10664".
                var lstStart = childElements.Where(o => o.TypeID == "10625").ToList();
                foreach (var element in lstStart)
                {
                    var count = element.GetLineWhenIsTrgElement().Count(o => o.TypeID == "10664");
                    if (count == 0)
                    {
                        lstStartElements.Add(element);
                    }
                }
                List<List<IElement>> lstLineElements = new List<List<IElement>>();
                foreach (var lstStartElement in lstStartElements)
                {
                    // Each start element gives a chain of elements from GetElements, and chains of
                    // one element are dropped.
                    var lstPenal = GetElements(lstStartElement);
                    if (lstPenal.Count > 1)
                        lstLineElements.Add(lstPenal);
                }

                if (lstLineElements.Count > 0)
                {
                    // The presentation starts by default at the first chain and its first element.
                    // If the current selection lies in a chain, that chain and the selected
                    // element are used instead.
                    var start = lstLineElements[0];
                    var selectObj = lstLineElements[0][0];
                    if (CurrentCanvas.Selection != null)
                    {
                        foreach (var lstLineElement in lstLineElements)
                        {
                            if (lstLineElement.Exists(o => o.ID == CurrentCanvas.Selection.ID))
                            {
                                start = lstLineElement;
                                selectObj = CurrentCanvas.Selection;
                                break;
                            }
                        }
                    }
                    // The button-state handler is attached before InitDataByFlow, so any change
                    // raised during initialization reaches the view.
                    PresentationViewModel viewModel = new PresentationViewModel();
                    PresentationView view = new PresentationView(viewModel);

                    viewModel.SetButtonIsEnableChanged += view.SetButtonState;

                    viewModel.InitDataByFlow(start, selectObj);
                    // The view model is registered globally before the modal dialog opens. On a
                    // classic desktop lifetime the main window is the owner, otherwise no owner is
                    // passed.
                    GlobalInterfaceController.Instance().PresentationOperate = viewModel;
                    view.ShowDialog(Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop
                        ? desktop.MainWindow
                        : null);
                    return;
                }
                // No chain of two or more elements was found, so the whole mapset is presented, as
                // for other diagram types.
                PresentationViewModel viewModel1 = new PresentationViewModel();
                PresentationView view1 = new PresentationView(viewModel1);
                viewModel1.SetButtonIsEnableChanged += view1.SetButtonState;

                viewModel1.InitData(this.CurrentMapsetModel);
                GlobalInterfaceController.Instance().PresentationOperate = viewModel1;
                view1.ShowDialog(Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop1
                    ? desktop1.MainWindow
                    : null);
                return;
            }
            

            // Any other schema presents the whole mapset in the same way.
            PresentationViewModel viewModel2 = new PresentationViewModel();
            PresentationView view2 = new PresentationView(viewModel2);
            viewModel2.SetButtonIsEnableChanged += view2.SetButtonState;

            viewModel2.InitData(this.CurrentMapsetModel);
            GlobalInterfaceController.Instance().PresentationOperate = viewModel2;

            view2.ShowDialog(Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop2
                ? desktop2.MainWindow
                : null);
        }


        /// <summary>
        /// 场景下的删除操作
        /// </summary>
        /// <param name="elements"></param>
        void IDiagramOperate.DeleteView(List<IElement> elements)
        {
            // With no canvas nothing happens. The finally block closes the transaction command set
            // even when removal throws, so no set stays open.
            if (CurrentCanvas != null)
            {
                //移除图元
                try
                {
                    WholeCommandService.Instance().BeginTransactionCommandSet("删除图元");
                    CurrentCanvas.RemoveElement(elements.ToArray());
                }
                finally
                {
                    WholeCommandService.Instance().EndTransactionCommandSet("");
                }
            }
        }

        /// <summary>
        /// 获取当前模图的画布
        /// </summary>
        /// <returns></returns>
        Diagram IDiagramOperate.GetCurrentDiagram()
        {
            // Returns null when no canvas is set.
            return CurrentCanvas;
        }

        /// <summary>
        /// 导入数据
        /// </summary>
        /// <param name="configString"></param>
        void IDiagramOperate.ImportDiagramConfig(string configString)
        {
            // The config string is handed straight to the canvas with no check.
            CurrentCanvas.ImportDiagramConfig(configString);
        }

        /// <summary>
        /// 重置前进后退
        /// </summary>
        void IDiagramOperate.ResetBackForwardEnable()
        {
            // Refreshes the enabled state of the back and forward commands.
            InitBackForwardEnable();
        }
        /// <summary>
        /// 拖拽添加 传入的IElement在拖拽到另一个IElement上需要添加到subMap的情况
        /// 反之为null；
        /// </summary>
        /// <param name="dataItem"></param>
        bool IDiagramOperate.DragDrop(DataItem dataItem, IElement shape, Avalonia.Point point)
        {
            //创建图元和该元素存在的包关系的Element
            if(IsAllowCreateByDragOrCopy(dataItem))
            {
                // Returns false without creating anything when IsAllowCreateByDragOrCopy rejects
                // the item; any allowed item returns true. A given target shape makes the new
                // element attach to that shape instead of being placed freely.
                if (shape != null)
                {
                    AttachToElementProcess(dataItem, shape, point);
                }
                else
                {
                    IShape parentShape = null;
                    #region 判下当前点是否落在某个节点上
                    // The drop point is converted to scene coordinates and hit-tested. The first
                    // shape hit becomes the parent, and no hit leaves the parent null.
                    Point scenePt = this.CurrentCanvas.GetScenePtByDiagramPt(point);
                    var childShapes = this.CurrentCanvas.GetHitTestAllShapeElement(scenePt);
                    if (childShapes.Count > 0)
                    {
                        var child = childShapes[0];
                        if (child != null)
                        {
                            parentShape = child;
                        }
                    }
                    #endregion
                    // The new shape is placed 150 units to the right of the drop point before the
                    // conversion. Example: a drop at (100, 40) becomes the diagram point (250,
                    // 40), which is then converted to scene coordinates.
                    CreateShapeElementByDragNode(dataItem, this.CurrentCanvas.GetScenePtByDiagramPt(new Point(point.X + 150, point.Y)), CurrentCanvas, parentShape);
                }
                return true;
            }
            return false;
        }
    }
}
