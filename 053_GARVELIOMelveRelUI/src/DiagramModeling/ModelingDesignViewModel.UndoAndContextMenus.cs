/*
 * Part of the diagram modelling view model: it matches an output port with a free input port of
 * the same type, sets the toolbar's fold and per-diagram toggle state, and builds the right-click
 * menus for the canvas and for single elements. Most edits made from these menus sit between
 * WholeCommandService.BeginTransactionCommandSet and EndTransactionCommandSet, so each action
 * becomes one named undo step; the begin call must come before the changes and the end call after
 * them. The handlers share CurrentCanvas, CurrentMapsetModel and DiagramObject, and they read them
 * when they run, not when the menu is built.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Serilog;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataInteraction;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.Word;

namespace GARVELIO.MelveRel.UI.DiagramModeling;

/// <summary>
/// 图modeling视图模型
/// </summary>
public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
{
    /// <summary>
    /// Returns the first input port map that is not in connectedInportMaps and has no connector
    /// line. It must have the same "type" value as outPortMap, a non-empty direction on both sides
    /// and a different data item id. Its direction must differ from the output's, or both
    /// directions must be "inout". For example, out "out" with in "in" matches, "in" with "in" is
    /// skipped, and "inout" with "inout" matches. It returns null when the output port already has
    /// a connector, when no free candidate is left, or when the output has no "type".
    /// </summary>
    private IElement? GetInportMapByOutPortMapAndConnectedPort(IElement outPortMap, List<IElement> inPortMaps, List<IElement> connectedInportMaps)
    {
        // Stays null until a match is found and is returned on every exit path, the exception path
        // included.
        IElement? inportMap = null;
        try
        {
            if (!IsElementLinesContainConnector(outPortMap))
            {
                // Except takes out the ports that are already connected, and the set difference
                // also drops duplicate candidates.
                var differentPortMaps = inPortMaps.Except(connectedInportMaps).ToList();
                if (differentPortMaps != null && differentPortMaps.Count() == 0)
                {
                    return inportMap;
                }
                // The output port's "type" property is the key that every candidate is compared
                // against; without it no candidate is checked.
                if (outPortMap.TryGetDataItem(out DataItem? dataItem) && dataItem.TryGetDataProperty("type", out DataProperty? dataPropertyTemp))
                {
                    foreach (var item in differentPortMaps)
                    {
                        // A candidate must itself be free of connector lines and carry its own
                        // "type" property.
                        if (!IsElementLinesContainConnector(item) && item.TryGetDataItem(out DataItem? inPortDataItemTemp) && inPortDataItemTemp.TryGetDataProperty("type", out var dataProperty))
                        {
                            if (dataPropertyTemp.Value == dataProperty.Value)
                            {
                                string outportDirect = GetPortMapDirect(dataItem);
                                string inportDirect = GetPortMapDirect(inPortDataItemTemp);
                                // A blank direction on either port, or the same data item behind
                                // both maps, rules the candidate out and the scan moves on.
                                if (string.IsNullOrEmpty(outportDirect) || string.IsNullOrEmpty(inportDirect) || dataItem.Id == inPortDataItemTemp.Id)
                                {
                                    continue;
                                }
                                ///方向都不为空，端口ID也不能相等
                                if (outportDirect != inportDirect || outportDirect == "inout" && inportDirect == "inout")
                                {
                                    // The first candidate that qualifies wins, so the order of
                                    // inPortMaps decides the result when several match.
                                    inportMap = item;
                                    break;
                                }

                            }
                        }
                    }
                }

            }

            return inportMap;
        }
        catch (Exception ex)
        {
            // The error is only written to the console and the method returns what it found so
            // far, normally null.
            Console.WriteLine("GetInportMapByOutPortMapAndConnectedPort异常:" + ex.Message);
            return inportMap;
        }

    }

    #region 控制按钮的启用禁用状态 

    /// <summary>
    /// FoldEnable and UnfoldEnable always hold opposite values; true enables fold and disables
    /// unfold.
    /// </summary>
    private void SetFoldEnabled(bool flag)
    {
        FoldEnable = flag;
        UnfoldEnable = !flag;
    }


    #endregion

    #region 撤销注册

    /// <summary>
    /// 开始事务性
    /// </summary>
    /// <param name="cmdName">命令名称</param>
    private void StartRegister(string cmdName)
    {
        // A null or empty name falls back to the generic edit label, so the transaction always has
        // a name.
        if (string.IsNullOrEmpty(cmdName))
            cmdName = "修改图元";
        // Must be paired with EndRegister(); the changes made between the two calls are grouped
        // under this transaction.
        WholeCommandService.Instance().BeginTransactionCommandSet(cmdName);
    }

    private void EndRegister()
    {

        // Closes the transaction opened by StartRegister(string) and passes an empty name.
        WholeCommandService.Instance().EndTransactionCommandSet("");
    }

    private List<ElementItem> StartRegister(bool isMultiple = false)
    {
        return new List<ElementItem>();
    }

    private void EndRegister(List<ElementItem> oldmaps, bool isMultiple = false)
    {

    }

    #endregion

    #region 交互命令

    /// <summary>
    /// All four visibility flags are cleared first, so buttons from an earlier diagram type do not
    /// stay visible. Only the flags for the current BaseType are then turned back on. Sequence
    /// diagrams show the message-move and nested-bar toggles, and activity diagrams show the
    /// behaviour-create toggle.
    /// </summary>
    void SelectionButtonVisible()
    {

        MessageMoveVisible = false;
        MessageBarNestedVisible = false;
        ExecutionSpecificationVisible = false;
        BehaviorCreateVisible = false;
        if (DiagramObject.BaseType == UMLDiagramType.SequenceDiagram)
        {
            MessageMoveVisible = true;
            MessageBarNestedVisible = true;
            // The canvas holds the real toggle states, and the selected flags are copied from it.
            bool messageMoveButtonState = CurrentCanvas.GetMsgMoveProperty();
            bool messageBarNestedButtonState = CurrentCanvas.GetMsgBarNestedProperty();
            MessageMoveSelected = messageMoveButtonState;
            MessageBarNestedSelected = messageBarNestedButtonState;
            // The execution-specification button appears only when the Mark value parses as false.
            // For example, "False" shows it and "true" hides it. A missing or unparseable value
            // leaves EnableExecutionSpecification unchanged and the button hidden.
            if (CurrentMapsetModel.Mark.TryGetValue("enableExecutionSpecification", out var enable) && bool.TryParse(enable, out var enableNew))
            {
                EnableExecutionSpecification = enableNew;
                if (!enableNew)
                {
                    ExecutionSpecificationVisible = true;
                }
            }
        }
        else if (DiagramObject.BaseType == UMLDiagramType.Activity)
        {
            BehaviorCreateVisible = true;
            BehaviorCreateSelected = Global.BehaviorCreateMode;
        }
        else if (DiagramObject.Id== "59bad1d0-8b27-4b15-bd9e-2104e6183179")//语义端口矩阵
        {
            // The flag is only ever set here, never cleared, so it stays true after a later call
            // for another diagram.
            autoWireIsEnable = true;
        }
    }

    /// <summary>
    /// 流程端口是否携带消息移动
    /// </summary>
    private void MoveDependentMessages(bool isSelected)
    {
        // The toggle state is stored on the canvas, and MouseButtonSelected is set to true after
        // every toggle, as in the handlers that follow.
        CurrentCanvas.SetMsgMoveProperty(isSelected);
        MouseButtonSelected = true;

    }
    /// <summary>
    /// 是否自动插入内嵌的激活条
    /// </summary>
    /// <param name="isSelected"></param>
    private void AutoInsertNestedActivation(bool isSelected)
    {
        CurrentCanvas.SetMsgBarNestedProperty(isSelected);
        MouseButtonSelected = true;

    }

    /// <summary>
    /// 行为创建模式
    /// </summary>
    /// <param name="isSelected"></param>
    private void BehaviorCreateMode(bool isSelected)
    {
        MouseButtonSelected = true;
        // The setting is written only when it differs from Global.BehaviorCreateMode, and it is
        // stored as lowercase "true" or "false".
        if (Global.BehaviorCreateMode != isSelected)
        {
            Configuration.UpdateAppSettings("BehaviorCreateMode", isSelected.ToString().ToLower());
        }

    }

    /// <summary>
    /// 切换到时序图的执行规约建模模式
    /// </summary>
    async void MessageExecutionSpecification()
    {
        // Only a Yes result changes the mode; MouseButtonSelected is set to true whatever the
        // answer.
        var result = await SysMessageBox.Show("切换到执行规约建模模式是单向的，请确定是否切换？", "提示",
                SysMessageBoxButtons.YesNo, null);
        if (SysDialogResult.Yes == result)
        {
            // The switch happens only when Mark already has the key. The value becomes "True",
            // which SelectionButtonVisible parses as enabled, so the button stays hidden on later
            // refreshes.
            if(CurrentMapsetModel.Mark.TryGetValue("enableExecutionSpecification",out var enable))
            {
                CurrentMapsetModel.Mark["enableExecutionSpecification"] = true.ToString();
                ExecutionSpecificationVisible = false;
                AutoCreateExecutionSpecification();
            }
        }
        MouseButtonSelected = true;
    }


    #endregion


    #region 右键菜单

    /// <summary>
    /// 添加画布上打开右键菜单逻辑并拓展右键菜单
    /// </summary>
    public void AddContentCanvasContextMenu()
    {
        // A fresh menu is built on each call and installed as the canvas's DefContextMenu at the
        // end.
        ContextMenu contentMenu = new ContextMenu();
        MenuItem menuAttribute = new MenuItem();
        menuAttribute.Header = Language.Resources.AttributeBtnTitle;
        menuAttribute.Icon = NavigationIcons.Instance().CanvasContextMenuIconDic?["AttributeBtn"];
        menuAttribute.Command = ReactiveCommand.Create(() =>
        {
            GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(CurrentMapsetModel);
        });


        MenuItem menuGridLine = new MenuItem();
        menuGridLine.Header = Language.Resources.ShowOrHideCanvasGridLine;
        menuGridLine.Icon = NavigationIcons.Instance().CanvasContextMenuIconDic?["ShowOrHideCanvasGridLine"];
        // The flip of the grid flag sits inside its own transaction, so one click is one undo
        // step; the border item below works the same way.
        menuGridLine.Click += new EventHandler<RoutedEventArgs>((sender, e) => { WholeCommandService.Instance().BeginTransactionCommandSet("显示网格"); CurrentCanvas.ShowGrid = !(CurrentCanvas.ShowGrid); WholeCommandService.Instance().EndTransactionCommandSet(""); });

        MenuItem menuBorderFrame = new MenuItem();
        menuBorderFrame.Header = Language.Resources.ShowOrHideCanvasBorderFrame;
        menuBorderFrame.Icon = NavigationIcons.Instance().CanvasContextMenuIconDic?["ShowOrHideCanvasBorderFrame"];
        menuBorderFrame.Click += new EventHandler<RoutedEventArgs>((sender, e) => { WholeCommandService.Instance().BeginTransactionCommandSet("显示图框架"); CurrentCanvas.ShowBorder = !(CurrentCanvas.ShowBorder); WholeCommandService.Instance().EndTransactionCommandSet(""); });

        MenuItem menuCanvasInfo = new MenuItem();
        menuCanvasInfo.Header = Language.Resources.ShowOrHideCanvasInfo;
        menuCanvasInfo.Icon = NavigationIcons.Instance().CanvasContextMenuIconDic?["ShowOrHideCanvasInfo"];
        menuCanvasInfo.Click += new EventHandler<RoutedEventArgs>((sender, e) =>
        {
            WholeCommandService.Instance().BeginTransactionCommandSet("显示图信息");
            // Reads the table's visibility before the toggle, and the rest of this handler uses
            // that value.
            menuCanvasInfo.IsChecked = CurrentCanvas.GetTableVisible();

            // The info table fields are created only on the first use. Author and the two dates
            // default to an empty string when the property is missing. DiagramName and ModifyDate
            // are marked as real-time values, while Author and CreationDate keep the value read
            // here.
            if (!CurrentCanvas.TableIsExist())
            {
                string author = string.Empty;
                string createDate = string.Empty;
                string modifyDate = string.Empty;
                if (CurrentMapsetModel.TryGetDataProperty("Author", out var p))
                {
                    author =
                        p.Value;
                }
                if (CurrentMapsetModel.TryGetDataProperty("Creation date", out var p1))
                {
                    createDate =
                        p1.Value;
                }
                if (CurrentMapsetModel.TryGetDataProperty("Modification date", out var p2))
                {
                    modifyDate =
                        p2.Value;
                }
                CurrentCanvas.AddTableField(new TableField[] {
                    new TableField { FriendName = "图名称", Name = "DiagramName", Value = CurrentMapsetModel.Value, RealtimeValue = true },
                    new TableField { FriendName = "作者", Name = "Author", Value = author, RealtimeValue = false },
                    new TableField { FriendName = "创建日期", Name = "CreationDate", Value = createDate, RealtimeValue = false },
                    new TableField { FriendName = "修改日期", Name = "ModifyDate", Value = modifyDate, RealtimeValue = true }
                });
            }
            // IsChecked holds the table's visibility read before the click. The commands record the
            // old value and its negation as the new value, and the mark and visibility are set to the
            // new value.
            BusinessCommandService.Instance().ExecuteCommand(new ModifyMapSetInfoCommand(CurrentMapsetModel, menuCanvasInfo.IsChecked.ToString(), (!menuCanvasInfo.IsChecked).ToString(), "ShowDiagramInfo"));
            BusinessCommandService.Instance().ExecuteCommand(new ModifyDiagramCommand(CurrentMapsetModel, "ShowDiagramInfo", menuCanvasInfo.IsChecked.ToString(), (!menuCanvasInfo.IsChecked).ToString()));

            // For example, with the table visible, IsChecked is true, the commands record "True"
            // to "False", the table is hidden and Mark holds "False".
            CurrentCanvas.SetTableVisible(!menuCanvasInfo.IsChecked);
            CurrentMapsetModel.Mark["ShowDiagramInfo"] = (!menuCanvasInfo.IsChecked).ToString();
            WholeCommandService.Instance().EndTransactionCommandSet("");


        });

        MenuItem menuShowElement = new MenuItem();
        menuShowElement.Header = Language.Resources.ShowElementMenuHeader;
        menuShowElement.Command = ReactiveCommand.CreateFromTask(async () =>
        {
            // Nothing happens unless the diagram's owner is found in the current work; that owner
            // fills the selection dialog.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(CurrentMapsetModel.OwnerId, out DataItem? owner))
            {
                var windowService = CommonServiceProvider.GetService<IWindowService>();
                DisplayMapElementViewModel displayMapElementViewModel = new DisplayMapElementViewModel();
                // The list passed to SetExistData is gathered with the ActivityParameterNode
                // schema id on activity diagrams and with no argument on other diagrams.
                if (DiagramObject.BaseType == UMLDiagramType.Activity)
                {
                    var nestElements = GetDisplayMaps("ActivityParameterNode".ToSchemaId());
                    displayMapElementViewModel.SetExistData(nestElements.ToArray());
                }
                else
                {
                    var nestElements = GetDisplayMaps();
                    displayMapElementViewModel.SetExistData(nestElements.ToArray());
                }
                displayMapElementViewModel.InitData(owner!, false);
                var selectResult = await windowService.ShowWindow<List<NestedStructureEntity>>(displayMapElementViewModel);
                // A cancelled dialog (null) or an empty selection opens no transaction and changes
                // nothing.
                if (selectResult?.Count > 0)
                {
                    // 开启事务 
                    WholeCommandService.Instance().BeginTransactionCommandSet("显示元素");
                    ((IDiagramOperate)this).DisplayElements(selectResult);
                    WholeCommandService.Instance().EndTransactionCommandSet("");
                }
            }
        });

        MenuItem menuPasteToCenter = new MenuItem();
        menuPasteToCenter.Header = Language.Resources.PasteToCenter;
        menuPasteToCenter.Icon = NavigationIcons.Instance().CanvasContextMenuIconDic?["PasteToCenter"];
        menuPasteToCenter.Command = ReactiveCommand.Create(() =>
        {
            // Both paste items pass the diagram id to FixPositionTreeNode and differ only in the
            // target key, "Central" here and "Diagram" below.
            ProductTreeServiceProxyer.Instance().FixPositionTreeNode(CurrentMapsetModel.Id, "Central");

        });

        MenuItem menuPasteToPartDir = new MenuItem();
        menuPasteToPartDir.Header = Language.Resources.PasteToPartDir;
        menuPasteToPartDir.Icon = NavigationIcons.Instance().CanvasContextMenuIconDic?["PasteToPartDir"];
        menuPasteToPartDir.Command = ReactiveCommand.Create(() =>
        {
            ProductTreeServiceProxyer.Instance().FixPositionTreeNode(CurrentMapsetModel.Id, "Diagram");

        });
        // BelongAnalysisItem is captured when the menu is built, so the plain simulation item uses
        // that value even if the property changes later.
        DataItem dataItem = BelongAnalysisItem;
        MenuItem menuSimulationModeling = new MenuItem();
        menuSimulationModeling.Header = Language.Resources.SimulationModelingMenuHeader;
        menuSimulationModeling.Icon = NavigationIcons.Instance().CanvasContextMenuIconDic?["SimulationModeling"];

        menuSimulationModeling.Command = ReactiveCommand.Create(() =>
        {
            GlobalInterfaceController.Instance().MainViewOperate.ShowOperateArea(OperateAreaType.ActivitySimulation);
            //初始化窗口
            SimulationDiagramService.Instance.SimulationInitHandel?.Invoke(dataItem, null);
        });
        MenuItem menuSimulationModelingWithParam = new MenuItem();
        menuSimulationModelingWithParam.Header = Language.Resources.SimulationModelingWithParameterMenuHeader;
        ToolTip.SetTip(menuSimulationModelingWithParam, menuSimulationModelingWithParam.Header);
        menuSimulationModelingWithParam.Icon = NavigationIcons.Instance().CanvasContextMenuIconDic?["PasteToPartDir"];

        // This handler reads BelongAnalysisItem at click time, not at build time as the item above
        // does.
        menuSimulationModelingWithParam.Click += (async (sender, e) =>
        {
            //初始化窗口
            await SimulationDiagramService.Instance.SimulationInitWithParamHandel?.Invoke(BelongAnalysisItem);
        });

        // The order of the Items calls is the order on screen. Plain simulation appears only on
        // the two multi-view diagram types, simulation with parameters appears always, and saving
        // the analysis result appears only on requirement analysis diagrams.
        contentMenu.Items.Add(menuAttribute);
        contentMenu.Items.Add(new Separator());
        contentMenu.Items.Add(menuGridLine);
        contentMenu.Items.Add(menuBorderFrame);
        contentMenu.Items.Add(menuCanvasInfo);
        contentMenu.Items.Add(menuShowElement);
        contentMenu.Items.Add(new Separator());
        contentMenu.Items.Add(menuPasteToCenter);
        contentMenu.Items.Add(menuPasteToPartDir);
        contentMenu.Items.Add(new Separator());
        if (DiagramObject.BaseType == UMLDiagramType.MultiViewDiagram || DiagramObject.BaseType == UMLDiagramType.MultiViewDiagram_Software)
        {
            contentMenu.Items.Add(menuSimulationModeling);
        }

        contentMenu.Items.Add(menuSimulationModelingWithParam);

        if (DiagramObject.BaseType == UMLDiagramType.RequirementAnalysisDiagram)
        {
            MenuItem menuRegistAnalysisResult = new MenuItem();
            menuRegistAnalysisResult.Header = Language.Resources.SaveAnalysisResultMenu;
            menuRegistAnalysisResult.Icon = NavigationIcons.Instance().CanvasContextMenuIconDic?["SimulationModeling"];
            menuRegistAnalysisResult.Click += MenuRegistAnalysisResult_Click;
            contentMenu.Items.Add(menuRegistAnalysisResult);
        }

        contentMenu.PlacementMode = PlacementMode.Pointer;
        contentMenu.Classes.Add("contextMenu");
        this.CurrentCanvas.DefContextMenu = contentMenu;

    }

    /// <summary>
    /// 添加模型元素上点击右键的菜单
    /// </summary>
    public async void AddContentModelContextMenu(ContextMenu contextMenu, DataItem data, IElement? element)
    {
        // Appends items to the supplied contextMenu and keeps what is already in it. With a data
        // item it adds attribute, separator, paste-to-part-directory and a tree delete. Without
        // one it adds an optional compartment edit, paste-to-part-directory, a separator and a
        // canvas remove. With neither a data item nor an element it returns early.
        MenuItem menuButtonAttribute = new MenuItem();
        menuButtonAttribute.PointerPressed += (sender, e) =>
        {
            Avalonia.Point position = e.GetPosition(contextMenu); // 获取鼠标或触摸点相对于菜单的位置
            var screenPoint = contextMenu.PointToScreen(position); // 将菜单的相对位置转换为屏幕绝对位置
            // The stored screen position is moved 300 pixels up from the press point.
            MousePosition = new PixelPoint(screenPoint.X, screenPoint.Y - 300);
        };
        menuButtonAttribute.Command = ReactiveCommand.Create(() =>
        {
            GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(data);
        });

        // Both schema comparisons are evaluated, and a match on either adds the central-area item.
        if (data != null && (data.SchemaId == OperateControlSchemas.SchemaDataModel | data.SchemaId == OperateControlSchemas.SchemaRequirementAnalysisInformationExchange))
        {
            MenuItem menuButtonCentralArea = new MenuItem();
            menuButtonCentralArea.Command = ReactiveCommand.Create(() =>
            {
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(data.Id, "Central");

            });


            contextMenu.Items.Add(menuButtonCentralArea);
        }

        MenuItem menuButtonPartDir = new MenuItem();
        menuButtonPartDir.Command = ReactiveCommand.Create(() =>
        {
            ProductTreeServiceProxyer.Instance().FixPositionTreeNode(data.Id, "Diagram");
        });
        // On every diagram type except the data dictionary, a canvas delete item is added. When
        // the element is a text label whose parent is a shape of type "10560", the parent shape is
        // removed instead, and the transaction is closed before the early return.
        if (this.DiagramObject.BaseType != UMLDiagramType.DataDictionary)
        {
            MenuItem menuButtonDelete = new MenuItem();
            menuButtonDelete.Command = ReactiveCommand.Create(() =>
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("删除图元");
                if (element is ITextMeta textMeta)
                {
                    IElement? owner = textMeta.Parent;
                    if (owner is IShape shape && owner.TypeID == "10560")
                    {
                        CurrentCanvas.RemoveElement(shape);
                        WholeCommandService.Instance().EndTransactionCommandSet("");
                        return;
                    }
                }
                CurrentCanvas.RemoveElement(element);
                WholeCommandService.Instance().EndTransactionCommandSet("");

            });
            contextMenu.Items.Add(menuButtonDelete);
        }
        // With a data item, delete removes the model's tree node through localDelete, and the
        // transaction is named after data.Value.
        if (data != null)
        {
            menuButtonAttribute.Header = Language.Resources.AttributeBtnTitle;
            menuButtonAttribute.Icon = NavigationIcons.Instance().CanvasContextMenuIconDic?["AttributeBtn"];

            menuButtonPartDir.Header = Language.Resources.PasteToPartDir;

            MenuItem menuButtonDelete = new MenuItem();
            menuButtonDelete.Header = Language.Resources.RemoveBtnTitle;
            menuButtonDelete.Icon = NavigationIcons.Instance().CanvasContextMenuIconDic?["RemoveButton"];
            menuButtonDelete.Command = ReactiveCommand.Create(() =>
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("删除模型：" + data.Value);
                ProductTreeServiceProxyer.Instance().DeleteTreeNode(data, TreeOperate.localDelete);
                WholeCommandService.Instance().EndTransactionCommandSet("");


            });

            contextMenu.Items.Add(menuButtonAttribute);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(menuButtonPartDir);
            contextMenu.Items.Add(menuButtonDelete);

        }
        else
        {
            // 右键点击空白处的元素异常处理
            if (element is null)
            {
                return;
            }

            // For format type 5, ShowElementV1 is awaited first. Because the method is async void,
            // the items that follow are added only after that call completes.
            if (element.ModelFormatType == 5)
            {
                await ShowElementV1(CurrentMapsetModel, element.ModelType);
            }
            else if (ElementScriptConfig.ElementToEditCompartments.Contains(element.TypeID) || (element.TryGetDataItem(out var data1) && data1.SchemaId == OperateControlSchemas.SchemaScriptConfigure))
            {
                MenuItem menuButtonEdit = new MenuItem();
                menuButtonEdit.Header = Language.Resources.EditElementValueMenuHeader;
                menuButtonEdit.Icon = NavigationIcons.Instance().CanvasContextMenuIconDic?["EditElementValueMenu"];
                menuButtonEdit.Click += new EventHandler<RoutedEventArgs>((sender, e) =>
                {
                    WholeCommandService.Instance().BeginTransactionCommandSet("编辑区段");
                    EditCompartments(element);
                    WholeCommandService.Instance().EndTransactionCommandSet("");
                });
                contextMenu.Items.Add(menuButtonEdit);
            }



            MenuItem menuButtonRemove = new MenuItem();
            menuButtonRemove.Header = Language.Resources.RemoveBtnTitle;
            menuButtonRemove.Icon = NavigationIcons.Instance().CanvasContextMenuIconDic?["RemoveButton"];
            menuButtonRemove.Command = ReactiveCommand.Create(() =>
            {
                // Only elements with TypeID "10622" are handled. The id at the other end is
                // removed from the Comment end's "annotatedElement" list, and then the line leaves
                // the canvas.
                if (element.TypeID == "10622")
                {
                    WholeCommandService.Instance().BeginTransactionCommandSet("删除注释线");
                    if (element is ILine comment)
                    {
                        IElement source = comment.GetSourceElement();
                        IElement target = comment.GetTargetElement();
                        if (source.TryGetDataItem(out var sourceData) && target.TryGetDataItem(out var targetData))
                        {
                            // The "id;" form is removed when present, and otherwise the bare id is
                            // removed. For example, "a;b;" without a gives "b;", and "a" gives "".
                            if (sourceData.SchemaId.IsGeneralizationFrom("Comment".ToSchemaId()))
                            {
                                if (sourceData.TryGetDataProperty("annotatedElement", out var annotatedElement))
                                    sourceData.TrySetDataPropertyValue("annotatedElement", annotatedElement.Value.Contains(targetData.Id + ";") ? annotatedElement.Value.Replace(targetData.Id + ";", "") : annotatedElement.Value.Replace(targetData.Id, ""));

                            }
                            else if (targetData.SchemaId.IsGeneralizationFrom("Comment".ToSchemaId()))
                            {
                                if (targetData.TryGetDataProperty("annotatedElement", out var annotatedElement))
                                    targetData.TrySetDataPropertyValue("annotatedElement", annotatedElement.Value.Contains(sourceData.Id + ";") ? annotatedElement.Value.Replace(sourceData.Id + ";", "") : annotatedElement.Value.Replace(sourceData.Id, ""));
                            }
                        }
                    }
                    if (this.CurrentCanvas != null)
                    {
                        CurrentCanvas.RemoveElement(element);

                    }
                    WholeCommandService.Instance().EndTransactionCommandSet("");

                }
            });


            contextMenu.Items.Add(menuButtonPartDir);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(menuButtonRemove);
        }
        contextMenu.PlacementMode = PlacementMode.Pointer;
        contextMenu.Classes.Add("contextMenu");
        // A press on this menu clears the diagram's default menu. Both handlers act only when
        // CurrentCanvas is a Diagram.
        contextMenu.PointerPressed += (sender, e) =>
        {
            if (sender is ContextMenu menu && CurrentCanvas is Diagram diagram)
            {
                diagram.DefContextMenu = null;
            }
        };
        // On close this element menu becomes the diagram's DefContextMenu, mouse capture is
        // released and the selection is emptied.
        contextMenu.Closed += (arg1, arg2) =>
        {
            if (arg1 is ContextMenu menu && CurrentCanvas is Diagram diagram)
            {
                diagram.DefContextMenu = menu;
                diagram.ReleaseMouseCapture();
                diagram.SelectedElements.Clear();
            }
        };

    }



    #endregion

}
