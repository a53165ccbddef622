/*
 * Toolbar state and commands for a diagram-modeling view model. Toggle properties bound to toolbar
 * buttons raise change notifications, then either set the mouse mode on CurrentCanvas or call a
 * mode method with the new value. InitToolbarCommands wraps each click handler in a
 * ReactiveCommand. ResetBtnEnable recomputes the many Enable flags from a selection: it first
 * disables a baseline set, then re-enables a group chosen by what kind of element is selected,
 * then applies overrides from the canvas selection, project mode and diagram type. Each layout
 * handler runs its canvas layout between BeginTransactionCommandSet and EndTransactionCommandSet
 * on WholeCommandService.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Algorithm.Layout;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using ReactiveUI;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;

using Avalonia.Media;
namespace GARVELIO.MelveRel.UI.DiagramModeling;

public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
{
    #region 文字工具栏属性 
    //文字倾斜
    public bool FontItalicsChecked
    {
        get { return this.fontItalicsChecked; }
        set
        {
            // The property name is passed as a literal string, so renaming the property without
            // updating the string breaks binding notifications.
            this.RaiseAndSetIfChanged(ref this.fontItalicsChecked, value,"FontItalicsChecked");
        }
    }
    #endregion
    #region 视图工具栏属性

    /// <summary>
    /// 鼠标工具
    /// </summary>
    public bool MouseButtonSelected
    {
        get { return this.mouseButtonSelected; }
        set { 
            // The canvas mode is assigned on every write, even when RaiseAndSetIfChanged found the
            // value unchanged, so CurrentCanvas must already exist before the binding first writes
            // this property.
            this.RaiseAndSetIfChanged(ref this.mouseButtonSelected, value,"MouseButtonSelected");
            // true selects Select and false selects DragAll, which makes this the mirror of
            // MouseHandSelected; when both toggles are written, the last write decides the canvas
            // mode.
            CurrentCanvas.MouseOper = value ? MouseOper.Select : MouseOper.DragAll;
        }
    }

    /// <summary>
    /// 拖拉图
    /// </summary>
    public bool MouseHandSelected
    {
        get { return this.mouseHandSelected; }
        set
        {
            this.RaiseAndSetIfChanged(ref this.mouseHandSelected, value,"MouseHandSelected");
            // Inverse of the mapping in MouseButtonSelected: true gives DragAll and false gives
            // Select.
            CurrentCanvas.MouseOper = value ? MouseOper.DragAll : MouseOper.Select;
        }
    }

    /// <summary>
    /// 放大工具
    /// </summary>
    public bool MouseExpandSelected
    {
        get { return this.mouseExpandSelected; }
        set {
            this.RaiseAndSetIfChanged(ref this.mouseExpandSelected, value,"MouseExpandSelected");
            // Only selecting the tool changes the canvas mode. Deselecting leaves ExpandSet in
            // place until another tool's setter assigns a different mode.
            if (value)
            {
                CurrentCanvas.MouseOper = MouseOper.ExpandSet;
            }
        }
    }

    /// <summary>
    /// 缩小工具
    /// </summary>
    public bool MouseCompactSelected
    {
        get { return this.mouseCompactSelected; }
        set {
            this.RaiseAndSetIfChanged(ref this.mouseCompactSelected, value,"MouseCompactSelected");
            // As with the expand tool, false does not restore a mode; a false write only updates
            // the flag.
            if (value)
            {
                CurrentCanvas.MouseOper = MouseOper.CompactSet;
            }
        }
    }

    /// <summary>
    /// 显示消息移动
    /// </summary>
    public bool MessageMoveVisible
    {
        get { return messageMoveVisible; }
        set {
            this.RaiseAndSetIfChanged(ref this.messageMoveVisible, value,"MessageMoveVisible");
        }
    }

    /// <summary>
    /// 显示消息执行描述
    /// </summary>
    public bool MessageBarNestedVisible
    {
        get { return messageBarNestedVisible; }
        set {
            this.RaiseAndSetIfChanged(ref this.messageBarNestedVisible, value,"MessageBarNestedVisible");
        }
    }

    /// <summary>
    /// 显示执行规格
    /// </summary>
    public bool ExecutionSpecificationVisible
    {
        get { return executionSpecificationVisible; }
        set {
            this.RaiseAndSetIfChanged(ref this.executionSpecificationVisible, value,"ExecutionSpecificationVisible");
        }
    }

    /// <summary>
    /// 显示行为创建工具
    /// </summary>
    public bool BehaviorCreateVisible
    {
        get => behaviorCreateVisible;
        set
        {
            this.RaiseAndSetIfChanged(ref this.behaviorCreateVisible, value,"BehaviorCreateVisible");
        }
    }

    /// <summary>
    /// 消息移动
    /// </summary>
    public bool MessageMoveSelected
    {
        get { return this.messageMoveSelected; }
        set
        {
            this.RaiseAndSetIfChanged(ref this.messageMoveSelected, value,"MessageMoveSelected");
            // MoveDependentMessages receives the new value on every write, including writes that
            // do not change the stored flag.
            MoveDependentMessages(value);
        }
    }
    /// <summary>
    /// 消息嵌套自动插入执行描述
    /// </summary>
    public bool MessageBarNestedSelected
    {
        get { return this.messageBarNestedSelected; }
        set
        {
            this.RaiseAndSetIfChanged(ref this.messageBarNestedSelected, value,"MessageBarNestedSelected");
            // AutoInsertNestedActivation is called with both true and false, so it is responsible
            // for switching the behaviour both on and off.
            AutoInsertNestedActivation(value);
        }
    }
    /// <summary>
    /// 切换行为创建状态
    /// </summary>
    public bool BehaviorCreateSelected
    {
        get => behaviorCreateSelected;
        set
        {
            this.RaiseAndSetIfChanged(ref this.behaviorCreateSelected, value,"BehaviorCreateSelected");
            // BehaviorCreateMode runs after the notification, so bindings already see the new
            // value when the mode switch happens.
            BehaviorCreateMode(value);
        }
    }

    /// <summary>
    /// 弹窗自动连线
    /// </summary>
    public bool AutoWireIsEnable
    {
        get { return autoWireIsEnable; }
        set { 
            this.RaiseAndSetIfChanged(ref this.autoWireIsEnable, value,"AutoWireIsEnable");
        }
    }
    #endregion
    #region  工具栏命令
    /// <summary>
    /// All command properties stay null until InitToolbarCommands assigns them; views that bind
    /// before then get no command.
    /// </summary>
    public ReactiveCommand<Unit, Unit> LayoutUpToDownCommand { get; private set; } // 从上向下模型布局  
    public ReactiveCommand<Unit, Unit> LayoutRightToLeftCommand { get; private set; } // 从右向左模型布局
    public ReactiveCommand<Unit, Unit> LayoutLeftToRightCommand { get; private set; } // 从左向右模型布局
    public ReactiveCommand<Unit, Unit> LayoutPortConnectCommand { get; private set; } // 模型连线布局

    public ReactiveCommand<Unit, Unit> DoBackCommand { get; private set; } // 撤销
    public ReactiveCommand<Unit, Unit> DoForwardCommand { get; private set; } // 重做

    public ReactiveCommand<Unit, Unit> RotateCommand { get; private set; } // 旋转模型
    public ReactiveCommand<Unit, Unit> AlignLeftCommand { get; private set; } // 左对齐
    public ReactiveCommand<Unit, Unit> AlignVerMidCommand { get; private set; } //垂直居中对齐
    public ReactiveCommand<Unit, Unit> AlignRightCommand { get; private set; } // 右对齐
    public ReactiveCommand<Unit, Unit> AlignTopCommand { get; private set; } // 上对齐
    public ReactiveCommand<Unit, Unit> AlignHorMidCommand { get; private set; } // 水平居中对齐
    public ReactiveCommand<Unit, Unit> AlignBottomCommand { get; private set; } // 下对齐
    public ReactiveCommand<Unit, Unit> HorEquidstanceCommand { get; private set; } // 水平等距
    public ReactiveCommand<Unit, Unit> VerEquidstanceCommand { get; private set; } // 垂直等距
    public ReactiveCommand<Unit, Unit> EqualWidthCommand { get; private set; } // 相等宽度
    public ReactiveCommand<Unit, Unit> EqualHeightCommand { get; private set; } // 相等高度
    public ReactiveCommand<Unit, Unit> EqualSizeCommand { get; private set; } // 相等大小
    public ReactiveCommand<Unit, Unit> FoldCommand { get; private set; } // 折叠
    public ReactiveCommand<Unit, Unit> UnfoldCommand { get; private set; } // 展开
    public ReactiveCommand<Unit, Unit> BlackBoxCommand { get; private set; } // 黑箱
    public ReactiveCommand<Unit, Unit> PicDisplayCommand { get; private set; } // 图标显示
    public ReactiveCommand<Unit, Unit> DefaultSizeCommand { get; private set; } // 默认大小
    public ReactiveCommand<Unit, Unit> StraightLineCommand { get; private set; } // 直线线路
    public ReactiveCommand<Unit, Unit> RightAngleLineCommand { get; private set; } // 直角线路
    public ReactiveCommand<Unit, Unit> CurveLineCommand { get; private set; } // 曲线线路


    public ReactiveCommand<Unit, Unit> FontFamilyCommand { get; private set; } // 字体名称
    public ReactiveCommand<Unit, Unit> FontBoldCommand { get; private set; } // 加粗
    public ReactiveCommand<Unit, Unit> FontItalicsCommand { get; private set; } // 倾斜
    public ReactiveCommand<Unit, Unit> FontUnderlineCommand { get; private set; } // 下划线


    public ReactiveCommand<Unit, Unit> CopyCommand { get; private set; } // 复制
    public ReactiveCommand<Unit, Unit> PasteCommand { get; private set; } // 粘贴
    public ReactiveCommand<Unit, Unit> DeleteModelCommand { get; private set; } // 从模型删除
    public ReactiveCommand<Unit, Unit> RemoveEleCommand { get; private set; } // 从视图删除
    public ReactiveCommand<Unit, Unit> SelectSameTypeCommand { get; private set; } // 选择同类
    public ReactiveCommand<Unit, Unit> SelectSameStereotypeCommand { get; private set; } // 选择相同构造型
    public ReactiveCommand<Unit, Unit> SelectConnectedCommand { get; private set; } // 选择连接
    public ReactiveCommand<Unit, Unit> SelectAllCommand { get; private set; }// 全选
    public ReactiveCommand<Unit, Unit> SavePicCommand { get; private set; } // 保存当前图 
    public ReactiveCommand<Unit, Unit> FindCommand { get; private set; } // 属性查询

    public ReactiveCommand<Unit, Unit> ExecutionSpecificationCommand { get; private set; } // 执行片段

    public ReactiveCommand<Unit, Unit> AutoWireCommand { get; private set; } // 弹窗自动连线

    /// <summary>
    /// 工具栏命令绑定
    /// </summary>
    private void InitToolbarCommands()
    {
        // 分布
        LayoutUpToDownCommand = ReactiveCommand.Create(BarLayoutUpToDown_ItemClick);
        // Right-to-left is wired to the handler that passes LayoutDirectionType.RightBottom, and
        // left-to-right to the one that passes LeftTop.
        LayoutRightToLeftCommand = ReactiveCommand.Create(BarLayoutRightToLight_ItemClick);
        LayoutLeftToRightCommand = ReactiveCommand.Create(BarLayoutLiftToRight_ItemClick);
        LayoutPortConnectCommand = ReactiveCommand.Create(BarLayoutPortConnect_ItemClick);
        // 撤销恢复
        DoBackCommand = ReactiveCommand.Create(btnDoBack_ItemClick);
        DoForwardCommand = ReactiveCommand.Create(btnDoForward_ItemClick);
        // 对齐同步
        RotateCommand = ReactiveCommand.Create(btnRotate_ItemClick);
        AlignLeftCommand = ReactiveCommand.Create(barAlignLeft_ItemClick);
        AlignVerMidCommand = ReactiveCommand.Create(btnAlignVerMid_ItemClick);
        AlignRightCommand = ReactiveCommand.Create(btnAlignRight_ItemClick);
        AlignTopCommand = ReactiveCommand.Create(btnAlignTop_ItemClick);
        AlignHorMidCommand = ReactiveCommand.Create(btnAlignHorMid_ItemClick);
        AlignBottomCommand = ReactiveCommand.Create(btnAlignBottom_ItemClick);
        HorEquidstanceCommand = ReactiveCommand.Create(btnHorEquidstance_ItemClick);
        VerEquidstanceCommand = ReactiveCommand.Create(btnVerEquidstance_ItemClick);
        EqualWidthCommand = ReactiveCommand.Create(btnEqualWidth_ItemClick);
        EqualHeightCommand = ReactiveCommand.Create(btnEqualHeight_ItemClick);
        EqualSizeCommand = ReactiveCommand.Create(btnEqualSize_ItemClick);
        // 抽象化和默认大小
        FoldCommand = ReactiveCommand.Create(btnFold_ItemClick);
        UnfoldCommand = ReactiveCommand.Create(btnUnfold_ItemClick);
        BlackBoxCommand = ReactiveCommand.Create(btnBlackBox_ItemClick);
        PicDisplayCommand = ReactiveCommand.Create(btnPicDisplay_ItemClick);
        DefaultSizeCommand = ReactiveCommand.Create(btnDefaultSize_ItemClick);
        StraightLineCommand = ReactiveCommand.Create(btnStraightLine_ItemClick);
        RightAngleLineCommand = ReactiveCommand.Create(btnRightAngleLine_ItemClick);
        CurveLineCommand = ReactiveCommand.Create(btnCurveLine_ItemClick);

        // 文字操作
        FontFamilyCommand = ReactiveCommand.Create(() => cbxFontFamily_EditValueChanged(null, EventArgs.Empty));
        FontBoldCommand = ReactiveCommand.Create(btnFontBold_ItemClick);
        FontItalicsCommand = ReactiveCommand.Create(btnFontItalics_ItemClick);
        FontUnderlineCommand = ReactiveCommand.Create(btnFontUnderline_ItemClick);

        // 编辑修改
        CopyCommand = ReactiveCommand.Create(btnCopy_ItemClick);
        PasteCommand = ReactiveCommand.Create(btnPaste_ItemClick);
        DeleteModelCommand = ReactiveCommand.Create(btnDeleteModel_ItemClick);
        RemoveEleCommand = ReactiveCommand.Create(btnDeleteView_ItemClick);
        SelectSameTypeCommand = ReactiveCommand.Create(btnSelectSame_ItemClick);
        SelectSameStereotypeCommand = ReactiveCommand.Create(btnSelectSameStereotype_ItemClick);
        SelectConnectedCommand = ReactiveCommand.Create(btnSelectConnected_ItemClick);
        SelectAllCommand = ReactiveCommand.Create(btnSelectAll_ItemClick);

        // 保存与查询
        SavePicCommand = ReactiveCommand.Create(btnSavePic_ItemClick);
        FindCommand = ReactiveCommand.Create(btnFind_ItemClick);

        // 执行片段
        ExecutionSpecificationCommand = ReactiveCommand.Create(MessageExecutionSpecification);

        // 弹窗自动连线
        AutoWireCommand = ReactiveCommand.Create(btnAutowiring_ItemClick);
    }

    /// <summary>
    /// 设置按钮的启用还是禁用
    /// </summary>
    /// <param name="maps"></param>
    private void ResetBtnEnable(IElement[] maps, bool readOnly = false)
    {
        // Read-only mode disables all five button groups and returns early, which skips every
        // selection-based and diagram-based override further down.
        if(readOnly)
        {
            SetDefaultBtnsEnable(false);
            SetMultiShapeBtnsEnable(false);
            SetSingleShapeBtnsEnable(false);
            SetLineBtnsEnable(false);
            SetTextBtnsEnable(false);
            return;
        }
        // A null or empty selection only disables the baseline set; the canvas-selection,
        // project-mode and diagram checks below still run.
        if (maps == null || maps.Length==0)
        {
            SetDefaultBtnsEnable(false);
        }
        else
        {
            // Elements whose TypeID is empty are dropped before counting, so a selection made only
            // of such elements yields count 0 and no group setter runs.
            var list = maps.Where(o => o.TypeID != "").ToList();

            // 选中的图元只有1个
            if (list.Count == 1)
            {
                // The checks run in order: IShape, then ILine, then ITextOper, then TypeID "0",
                // and the first match wins. An element that is both IShape and ITextOper therefore
                // gets the shape path.
                IShape? shape = list[0] as IShape;
                if (shape != null)
                {
                    SetDefaultBtnsEnable(false);
                    SetSingleShapeBtnsEnable(true);
                    // SetSingleShapeBtnsEnable has just enabled both PicDisplay and BlackBox, and
                    // this narrows them to one. A LargeIcon or SmallIcon style enables only
                    // BlackBox; any other style enables only PicDisplay.
                    if (shape.Stereotype.VisibleStyle == StereotypeVisibleStyle.LargeIcon
                        || shape.Stereotype.VisibleStyle == StereotypeVisibleStyle.SmallIcon)
                    {
                        PicDisplayEnable = false;
                        BlackBoxEnable = true;
                    }
                    else
                    {
                        PicDisplayEnable = true;
                        BlackBoxEnable = false;
                    }
                }
                else if (list[0] is ILine)
                {
                    SetDefaultBtnsEnable(false);
                    SetLineBtnsEnable(true);
                }
                else if(list[0] is ITextOper)
                {
                    SetDefaultBtnsEnable(false);
                    SetSingleShapeBtnsEnable(true);
                    // Text-operating elements get the single-shape set except default size, which
                    // is switched back off right after.
                    DefaultSizeEnable = false;
                }
                else if(list[0].TypeID == "0")
                {
                    // Only elements with TypeID "0" that matched none of the interfaces above
                    // reach this text-button set.
                    SetDefaultBtnsEnable(false);
                    SetTextBtnsEnable(true);
                }
                // Runs for every single selection, even when no branch above matched. It
                // re-enables all font controls and loads their checked state from the element.
                InitFontButtons(list[0]);
            }
            else if (list.Count > 1)
            {
                SetDefaultBtnsEnable(false);
                SetMultiShapeBtnsEnable(true);
                // With several elements selected, the font toggles show the first filtered
                // element's size and style only.
                InitFontButtons(list[0]);
            }
        }
        // These checks run after the group setters and override them. Rotate is reset to false
        // here and is re-enabled only for an IRotate selection, even when a group setter enabled
        // it.
        if (CurrentCanvas != null && CurrentCanvas.Selection != null)
        {
            RotateEnable = false;
            if (CurrentCanvas.Selection is IRotate)
            {
                RotateEnable = true;
            }
            else if (CurrentCanvas.Selection is IShrinkage)
            {
                // Only one of Fold and Unfold is turned on here, according to IsExtendState. The
                // other keeps whatever the group setters left, which is false after
                // SetDefaultBtnsEnable(false).
                var s = CurrentCanvas.Selection as IShrinkage;
                if (s.IsExtendState)
                {
                    FoldEnable = true;
                }
                else
                {
                    UnfoldEnable = true;
                }
            }
            else if (ExtendMethodService.TryGetDataItem(CurrentCanvas.Selection, out var _))
            {
                // Find is enabled only for selections that are neither IRotate nor IShrinkage but
                // do map to a data item. IRotate and IShrinkage selections keep the Find value set
                // earlier.
                FindEnable = true;
            }
            else
            {
                FindEnable = false;
                DeleteModelEnable = false;
            }

            // This check runs for every selection type. A selection with a data item whose
            // tree-node state is anything other than DataItemState.Do cannot be deleted from the
            // model.
            if ((ExtendMethodService.TryGetDataItem(CurrentCanvas.Selection, out var item))
                && (ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(item.Id) != DataItemState.Do))
            {
                DeleteModelEnable = false;
            }
        }

        // In WAD project mode, deleting from the model is disabled whatever is selected.
        if (DataStorageService.Instance().ProjectMode == ProjectMode.WAD)
        {
            DeleteModelEnable = false;
        }

        // The diagram is matched by exact name. Copy and paste are switched off here after any
        // group setter enabled copy.
        if (DiagramObject.Name == "User Interface Modeling Diagram")
        {
            CopyEnable = false;
            PasteEnable = false;
        }
        //当模型是业务矩阵图和组织架构图最佳布局
        LayoutVisible = false;
        if (DiagramObject.BaseType == UMLDiagramType.BusinessMatrix || DiagramObject.BaseType == UMLDiagramType.OrgChart || DiagramObject.BaseType == UMLDiagramType.GARVELIODescriptionDiagram)
        {
            LayoutVisible = true;
        }

        // 禁用布局按钮
        if (DiagramObject.Name == "User Interface Modeling Diagram") 
        {
            // This name check has to stay after the type check, because it overrides LayoutVisible
            // back to false.
            LayoutVisible = false;
        }
    }

    /// <summary>
    /// 设置按钮的启用还是禁用
    /// </summary>
    /// <param name="flag"></param>
    private void SetDefaultBtnsEnable(bool flag)
    {
        // Baseline reset: ResetBtnEnable only calls this with false, before a narrower group
        // setter re-enables its subset. It leaves FindEnable, PasteEnable and LayoutVisible
        // untouched.
        RotateEnable = flag;
        AlignLeftEnable = flag;
        AlignHorMidEnable = flag;
        AlignRightEnable = flag;
        AlignTopEnable = flag;
        AlignVerMidEnable = flag;
        AlignBottomEnable = flag;
        HorEquidstanceEnable = flag;
        VerEquidstanceEnable = flag;
        EqualWidthEnable = flag;
        EqualHeightEnable = flag;
        EqualSizeEnable = flag;
        FoldEnable = flag;
        UnfoldEnable = flag;
        BlackBoxEnable = flag;
        PicDisplayEnable = flag;
        DefaultSizeEnable = flag;
        StraightLineEnable = flag;
        CurveLineEnable = flag;
        RightAngleLineEnable = flag;
        CopyEnable = flag;
        DeleteModelEnable = flag;
        RemoveViewEnable = flag;
        SelectSameEnable = flag;
        FontBoldEnable = flag;
        FontUnderlineEnable = flag;
        FontItalicsEnable = flag;
        FontSizeEnable = flag;
    }

    /// <summary>
    /// 设置禁用按钮的启用还是禁用
    /// </summary>
    /// <param name="flag"></param>
    private void SetForbiddenBtnsEnable(bool flag)
    {
        // Covers the same eleven alignment, spacing and equal-size flags that
        // SetMultiShapeBtnsEnable starts with, without touching rotation, editing or font flags.
        AlignLeftEnable = flag;
        AlignHorMidEnable = flag;
        AlignRightEnable = flag;
        AlignTopEnable = flag;
        AlignVerMidEnable = flag;
        AlignBottomEnable = flag;
        HorEquidstanceEnable = flag;
        VerEquidstanceEnable = flag;
        EqualWidthEnable = flag;
        EqualHeightEnable = flag;
        EqualSizeEnable = flag;
    }

    /// <summary>
    /// 设置按钮启用
    /// </summary>
    /// <param name="flag"></param>
    private void SetMultiShapeBtnsEnable(bool flag)
    {
        // Multi-selection group: alignment, equal spacing and equal size only make sense with
        // several elements. It does not set FontSize, SelectSame or Find, although InitFontButtons
        // enables FontSize afterwards.
        AlignLeftEnable = flag;
        AlignHorMidEnable = flag;
        AlignRightEnable = flag;
        AlignTopEnable = flag;
        AlignVerMidEnable = flag;
        AlignBottomEnable = flag;
        HorEquidstanceEnable = flag;
        VerEquidstanceEnable = flag;
        EqualWidthEnable = flag;
        EqualHeightEnable = flag;
        EqualSizeEnable = flag;
        RemoveViewEnable = flag;
        DeleteModelEnable = flag;
        CopyEnable = flag;
        DefaultSizeEnable = flag;
        FontBoldEnable = flag;
        FontUnderlineEnable = flag;
        FontItalicsEnable = flag;
    }

    /// <summary>
    /// 设置按钮启用
    /// </summary>
    /// <param name="flag"></param>
    private void SetSingleShapeBtnsEnable(bool flag)
    {
        // Single-element group without alignment. It enables both PicDisplay and BlackBox, and
        // ResetBtnEnable then keeps only one of them for IShape elements.
        DefaultSizeEnable = flag;
        DeleteModelEnable = flag;
        RemoveViewEnable = flag;
        SelectSameEnable = flag;
        CopyEnable = flag;
        FontBoldEnable = flag;
        FontUnderlineEnable = flag;
        FontItalicsEnable = flag;
        PicDisplayEnable = flag;
        BlackBoxEnable = flag;

        FindEnable = flag;
    }

    /// <summary>
    /// 设置线路按钮启用
    /// </summary>
    /// <param name="flag"></param>
    private void SetLineBtnsEnable(bool flag)
    {
        // Line group: the three routing styles plus delete, remove, select-same, font toggles and
        // Find. Copy and default size are not enabled for a line.
        StraightLineEnable = flag;
        CurveLineEnable = flag;
        RightAngleLineEnable = flag;
        DeleteModelEnable = flag;
        RemoveViewEnable = flag;
        SelectSameEnable = flag;
        FontBoldEnable = flag;
        FontUnderlineEnable = flag;
        FontItalicsEnable = flag;

        FindEnable = flag;
    }
    /// <summary>
    /// 设置文字图元工具栏状态
    /// </summary>
    /// <param name="flag"></param>
    private void SetTextBtnsEnable(bool flag)
    {
        // Text group: delete, remove and the font controls including FontSize. Copy, select-same
        // and Find are not enabled.
        DeleteModelEnable = flag;
        RemoveViewEnable = flag;
        FontBoldEnable = flag;
        FontUnderlineEnable = flag;
        FontItalicsEnable = flag;
        FontSizeEnable = flag;
    }

    private void InitFontButtons(IElement mapElement)
    {
        // These four font controls are enabled unconditionally, so they override whatever the
        // group setter left.
        FontBoldEnable = true;
        FontItalicsEnable = true;
        FontUnderlineEnable = true;
        FontSizeEnable = true;
        // The flag is cleared while FontSize is loaded from the element and set back to true
        // afterwards, so code that reads it can tell this assignment from a user choice. It ends
        // up true no matter what it was before.
        _isManualSelection = false;
        FontSize = mapElement.GetFontSize();
        _isManualSelection = true;
        // GetFontStyle returns combined flags that are tested bit by bit. For example,
        // Bold|Underline checks Bold and Underline and unchecks Italic.
        if ((mapElement.GetFontStyle() & AvaloniaFontStyle.Bold) > 0)
        {
            FontBoldChecked = true;
        }
        else
        {
            FontBoldChecked = false;
        }

        if ((mapElement.GetFontStyle() & AvaloniaFontStyle.Italic) > 0)
        {
            FontItalicsChecked = true;
        }
        else
        {
            FontItalicsChecked = false;
        }
        if ((mapElement.GetFontStyle() & AvaloniaFontStyle.Underline) > 0)
        {
            FontUnderlineChecked = true;
        }
        else
        {
            FontUnderlineChecked = false;
        }
    }
    #endregion

    #region 视图页工具栏按钮命令
    private void BarLayoutUpToDown_ItemClick()
    {
        // The layout call sits between the begin and end of a transaction labelled "图元布局"; the end
        // call is given an empty string.
        WholeCommandService.Instance().BeginTransactionCommandSet("图元布局");
        // Up-to-down is requested as LayoutDirectionType.DownLeft.
        CurrentCanvas.OrganizationLayout(LayoutDirectionType.DownLeft);
        WholeCommandService.Instance().EndTransactionCommandSet(string.Empty);

    }
    private void BarLayoutLiftToRight_ItemClick()
    {
        WholeCommandService.Instance().BeginTransactionCommandSet("图元布局");
        // Left-to-right is requested as LayoutDirectionType.LeftTop.
        CurrentCanvas.OrganizationLayout(LayoutDirectionType.LeftTop);
        WholeCommandService.Instance().EndTransactionCommandSet(string.Empty);
    }

    private void BarLayoutRightToLight_ItemClick()
    {
        WholeCommandService.Instance().BeginTransactionCommandSet("图元布局");
        // Right-to-left is requested as LayoutDirectionType.RightBottom.
        CurrentCanvas.OrganizationLayout(LayoutDirectionType.RightBottom);
        WholeCommandService.Instance().EndTransactionCommandSet(string.Empty);
    }

    private void BarLayoutPortConnect_ItemClick()
    {
        WholeCommandService.Instance().BeginTransactionCommandSet("图元布局");
        // A new PortLayouter is created for each click and lays out the models on the whole
        // current canvas, not just the selection.
        PortLayouter PortLayouter = new PortLayouter();
        PortLayouter.LayoutModels(CurrentCanvas);
        WholeCommandService.Instance().EndTransactionCommandSet(string.Empty);

    }
    #endregion
}
