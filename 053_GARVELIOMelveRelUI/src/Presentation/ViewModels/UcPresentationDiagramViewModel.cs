/*
 * Loads a stored diagram into a canvas for presentation. InitData resolves the item's map set and
 * diagram definition and sets the tab caption and icon. ShowDiagram later configures the assigned
 * CurrentCanvas, recreates each element from the stored model and writes the title text. The
 * canvas, map set and diagram definition are shared state, so ShowDiagram relies on InitData
 * having found both and on CurrentCanvas being assigned beforehand. Double-clicking an element
 * that has an "Active Hyperlink" property opens that link in presentation mode.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Common;
using Avalonia;
using Avalonia.Media;
using Serilog;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.ConfigurationCache;

namespace GARVELIO.MelveRel.UI.Presentation.ViewModels;

public class UcPresentationDiagramViewModel : BaseChildViewModel
{
    #region 属性

    /// <summary>
    /// This class never sets it; it must be assigned before ShowDiagram runs.
    /// </summary>
    public Diagram CurrentCanvas { get; set; }
    public MapSetModel CurrentMapsetModel { get; private set; }
    private DiagramObject DiagramObject;

    /// <summary>
    /// Write-only from outside. InitData reads it to extend the caption, so it must be set before
    /// InitData.
    /// </summary>
    public string PresentationAddInfo { private get; set; }

    private bool IsReadOnly;
    #endregion

    #region 构造器

    public UcPresentationDiagramViewModel()
    {

    }

    #endregion

    #region 初始化
    public override void InitData(DataItem dataItem, bool readOnly)
    {
        // The incoming flag is ignored, and presentation diagrams open read-only.
        readOnly = true;
        IsReadOnly = readOnly;
        base.ID = dataItem.Id;
        //要把超链附加信息显示到节点上
        base.Caption = string.IsNullOrEmpty(PresentationAddInfo) ? dataItem.Value : dataItem.Value + "  " + PresentationAddInfo;
        // If the map set or its diagram definition is missing, the method returns early with the
        // caption already applied and CurrentMapsetModel or DiagramObject left unset.
        if (!SingleApp.Instance().CurrentWork.TryGetMapSet(dataItem.Id, out var mapSetModel))
            return;
        CurrentMapsetModel = mapSetModel;
        if (!SingleApp.Instance().CurrentWork.TryGetCustomDiagram(CurrentMapsetModel.SchemaId, out var metaDiagram))
            return;
        DiagramObject = metaDiagram as DiagramObject;

        Image = ProductImageService.Instance().GetImageByUrl(DiagramObject.Icon);
    }
    #endregion
    #region 方法
    public void ShowDiagram()
    {
        // Canvas settings and permissions come first, then the elements are added, then the title
        // text is drawn from the map set's Mark flags.
        InitDrawingArea(IsReadOnly);
        OpenDiagram();
        SetDiagramFrameInfo();
    }

    private void InitDrawingArea(bool readOnly)
    {
        if (CurrentCanvas != null)
        {
            CurrentCanvas.DiagramID = CurrentMapsetModel.Id;
            CurrentCanvas.SupportRedoUndo = false;
            // Runs before the size check, so any display size it imports is the one tested below.
            CurrentCanvas.ImportDiagramConfig(CurrentMapsetModel.MapSetInfo);

            // A 500x500 display size is replaced by one fitted to the canvas. A 1000x600 canvas
            // gives 850 wide, since 1000 exceeds 850, and 520 high, since 600 does not exceed 650
            // and 600 minus 80 is 520.
            if (CurrentCanvas.DisplayHeight == 500 && CurrentCanvas.DisplayWidth == 500)
            {
                CurrentCanvas.DisplayWidth = (int)(CurrentCanvas.Width > 850 ? 850 : CurrentCanvas.Width - 80);
                CurrentCanvas.DisplayHeight = (int)(CurrentCanvas.Height > 650 ? 650 : CurrentCanvas.Height - 80);
            }

            if (readOnly)
                CurrentCanvas.PermissionType = PermissionType.ReadOnly;
            //设计法绘图区UML时序图打开下进入自动关闭开关
            if (DiagramObject.BaseType == UMLDiagramType.SequenceDiagram && !CurrentMapsetModel.Mark.ContainsKey("enableExecutionSpecification"))
                CurrentMapsetModel.Mark["enableExecutionSpecification"] = false.ToString();

            SwitchReadonlyStatus(readOnly);
        }

        // Called even when CurrentCanvas is null, because the method checks that itself. Each
        // ShowDiagram call adds another DoubleClickedElement handler.
        InitionCanvasEvent(CurrentCanvas);
    }

    private void InitionCanvasEvent(Diagram canvas)
    {
        if (CurrentCanvas != null)
        {
            // The null check is on CurrentCanvas but the parameter is subscribed; the only caller
            // passes CurrentCanvas, so they are the same object.
            canvas.DoubleClickedElement += Canvas_DoubleClickedElement;
        }
    }

    private void OpenDiagram()
    {
        try
        {
            // Any exception here is only written to the console, and ShowDiagram still goes on to
            // draw the title text.
            Transform(CurrentCanvas, CurrentMapsetModel);
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// 加载图形
    /// </summary>
    /// <param name="diagram"></param>
    /// <param name="mapSetModel"></param>
    private void Transform(Diagram diagram, MapSetModel mapSetModel, bool isClone = false)
    {
        #region  2 载入图元
        // Elements are collected first and added in one AddElements call. An item that throws
        // while converting is logged and skipped, and a null result is dropped.
        List<IElement> desElements = new List<IElement>();
        foreach (var elementItem in mapSetModel.ElementModels.Values)
        {
            try
            {
                // ElementInfo holds HTML-escaped quotes (&quot;). This rewrite changes the stored
                // model, not just the display.
                if (elementItem.ElementType == null && elementItem.ElementInfo.Contains("FontColor&quot;:&quot;Gray"))
                {
                    // Only untyped items are rewritten, and Replace changes every occurrence, for
                    // example "FontColor&quot;:&quot;Gray" becomes
                    // "FontColor&quot;:&quot;DimGray".
                    elementItem.ElementInfo = elementItem.ElementInfo.Replace("FontColor&quot;:&quot;Gray", "FontColor&quot;:&quot;DimGray");
                }
                IElement ele = CustomizationCache.CreateElement(elementItem.ElementType, elementItem.ElementInfo);
                if (ele != null)
                {
                    // The only call here passes isClone as false, so DiagramID is not reassigned.
                    if (isClone)
                    {
                        ele.DiagramID = diagram.DiagramID;
                    }
                    desElements.Add(ele);
                }
            }
            catch (Exception ex)
            {
                Log.Error("图元转换异常", ex);
            }

        }
        diagram.AddElements(desElements.ToArray());
        #endregion
    }

    /// <summary>
    /// 设置标题栏和标志文字
    /// </summary>
    public void SetDiagramFrameInfo()
    {
        // The owner info is set only when Mark["ShowOwner"] parses as true; a missing or
        // unparsable value skips it.
        CurrentCanvas.SetDiagramText(GetDiagramHeaderInfo(CurrentMapsetModel), true);

        //是否显示绘制者属性
        if (CurrentMapsetModel.Mark.TryGetValue("ShowOwner", out var isShow) && bool.TryParse(isShow, out var isResult) && isResult)
        {
            GlobalInterfaceController.Instance().MainViewOperate.SetDiagramOwnerInfo(CurrentMapsetModel, isResult);
        }

    }

    private string GetDiagramHeaderInfo(MapSetModel mapsetModel)
    {
        //标题数据提前做表头信息
        if (mapsetModel.Mark.Count < 3)//只有表格类型、绘图区类型、是否需要更新三个属性
        {
            InitDiagramHeaderProperty(mapsetModel);
        }
        #region 获取文本框架信息
        var strContextKind = string.Empty;
        var strDiagramType = string.Empty;
        var strContextType = string.Empty;
        var strContextName = string.Empty;
        var strDiagramName = string.Empty;
        var fontColor = Colors.Black;
        // Each part appears only when its Mark flag parses as true. The context parts also need
        // OwnerId to resolve to a data item, or they stay empty.
        if (mapsetModel.Mark.TryGetValue("ShowContextKind", out var isShowContextKind) && bool.TryParse(isShowContextKind, out var isShow)
            && isShow && SingleApp.Instance().CurrentWork.TryGetDataItem(mapsetModel.OwnerId, out var contextKind))
        {
            strContextKind = contextKind.GetModelKind(LocalConfiger.Instance().IsStereotypeChinese) + " ";
        }

        if (mapsetModel.Mark.TryGetValue("ShowDiagramType", out var isShowDiagramType) && bool.TryParse(isShowDiagramType, out var isShowType) && isShowType)
        {
            // If ShowAbbreviatedType is present, true picks the abbreviation and any other value
            // picks the caption. If it is absent, the language setting picks the Chinese caption
            // or the English name.
            if (mapsetModel.Mark.TryGetValue("ShowAbbreviatedType", out var isShowAbbreviatedType))
            {
                if (bool.TryParse(isShowAbbreviatedType, out var isUseAbbrev) && isUseAbbrev)
                {
                    strDiagramType = DiagramObject.Abbreviation;
                }
                else
                {
                    strDiagramType = DiagramObject.Caption;
                }
            }
            else
            {
                strDiagramType = LocalConfiger.Instance().IsStereotypeChinese ? DiagramObject.Caption : DiagramObject.Name;
            }
        }

        if (mapsetModel.Mark.TryGetValue("ShowContextType", out var isShowContextType) && bool.TryParse(isShowContextType, out var isContextType) &&
            isContextType && SingleApp.Instance().CurrentWork.TryGetDataItem(mapsetModel.OwnerId, out var contextItem))
        {
            strContextType = "[" + contextItem.GetModelCaption(LocalConfiger.Instance().IsStereotypeChinese) + "] ";
        }

        if (mapsetModel.Mark.TryGetValue("ShowContextName", out var isShowContextName) && bool.TryParse(isShowContextName, out var isContextName) &&
            isContextName && SingleApp.Instance().CurrentWork.TryGetDataItem(mapsetModel.OwnerId, out var context))
        {
            strContextName = context.Value;
        }

        if (mapsetModel.Mark.TryGetValue("ShowDiagramName", out var isShowDiagramName) && bool.TryParse(isShowDiagramName, out var isDiagramName) &&
            isDiagramName)
        {
            strDiagramName = mapsetModel.Value;
        }

        mapsetModel.Mark.TryGetValue("TextColor", out var textColor);
        #endregion

        // Example: kind "K ", type "T", context type "[C] ", context name "N" and diagram name "D"
        // give the areas "K T ", "[C] N", "[ " and "D]", and the last one carries the diagram's
        // icon.
        return new TextParser
        {
            Areas = {
                new TextArea(strContextKind + strDiagramType + " ", false){ FontColor = fontColor},//文本样式 默认&lt;&lt;01图&gt;&gt, 可选 01图或01
                new TextArea(strContextType + strContextName, false){ FontColor = fontColor},//开始+类型+结束
                new TextArea("[ ", false){ FontColor = fontColor},//开始+名称
                new TextArea(strDiagramName + "]", false){ IconID = DiagramObject.Id, IconFileName =
                    ProductImageService.Instance().GetSvgPathBy(DiagramObject.SVGIcon),
                    FontColor = fontColor}
            }
        }.ToString();
    }

    private void InitDiagramHeaderProperty(MapSetModel mapsetModel)
    {
        if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(mapsetModel.SchemaId, out var metaDiagram))
        {
            // SysML-category diagrams and the three named kinds get name, abbreviated type,
            // context type and context name. UML diagrams get name, context kind and context name.
            // All others get name and type. Each default is added only when its key is missing,
            // and TextColor defaults to Black in every branch.
            if (metaDiagram.Category.StartsWith("SysML") || metaDiagram.Caption == "需求图" || metaDiagram.Caption == "视图视点图"
                || metaDiagram.Name == "User Interface Modeling Diagram")
            {
                if (!mapsetModel.Mark.ContainsKey("ShowDiagramName"))
                {
                    mapsetModel.Mark["ShowDiagramName"] = true.ToString();
                }
                if (!mapsetModel.Mark.ContainsKey("ShowDiagramType"))
                {
                    mapsetModel.Mark["ShowDiagramType"] = true.ToString();
                }
                if (!mapsetModel.Mark.ContainsKey("ShowAbbreviatedType"))
                {
                    mapsetModel.Mark["ShowAbbreviatedType"] = true.ToString();
                }
                if (!mapsetModel.Mark.ContainsKey("ShowContextType"))
                {
                    mapsetModel.Mark["ShowContextType"] = true.ToString();
                }
                if (!mapsetModel.Mark.ContainsKey("ShowContextName"))
                {
                    mapsetModel.Mark["ShowContextName"] = true.ToString();
                }
                if (!mapsetModel.Mark.ContainsKey("TextColor"))
                {
                    mapsetModel.Mark["TextColor"] = "Black";
                }
            }
            else if (metaDiagram.Category.StartsWith("UML"))
            {
                if (!mapsetModel.Mark.ContainsKey("ShowDiagramName"))
                {
                    mapsetModel.Mark["ShowDiagramName"] = true.ToString();
                }
                if (!mapsetModel.Mark.ContainsKey("ShowContextKind"))
                {
                    mapsetModel.Mark["ShowContextKind"] = true.ToString();
                }
                if (!mapsetModel.Mark.ContainsKey("ShowContextName"))
                {
                    mapsetModel.Mark["ShowContextName"] = true.ToString();
                }
                if (!mapsetModel.Mark.ContainsKey("TextColor"))
                {
                    mapsetModel.Mark["TextColor"] = "Black";
                }
            }
            else
            {
                if (!mapsetModel.Mark.ContainsKey("ShowDiagramName"))
                {
                    mapsetModel.Mark["ShowDiagramName"] = true.ToString();
                }
                if (!mapsetModel.Mark.ContainsKey("ShowDiagramType"))
                {
                    mapsetModel.Mark["ShowDiagramType"] = true.ToString();
                }
                if (!mapsetModel.Mark.ContainsKey("TextColor"))
                {
                    mapsetModel.Mark["TextColor"] = "Black";
                }
            }

        }
    }
    #endregion

    #region 如果找到超链节点 就打开

    /// <summary>
    /// 如果找到超链节点 就打开。
    /// </summary>
    /// <param name="element"></param>
    void Canvas_ClickedHyperLinksSign(IElement element)
    {
        if (element.TryGetDataItem(out var elementDataItem)
           && elementDataItem.TryGetDataProperty("Active Hyperlink", out var activeHyperlinkProperty))
        {
            DataService.HyperlinkService.TryPresentationOpenHyperlinkBy(activeHyperlinkProperty.Value);
        }
    }


    private void Canvas_DoubleClickedElement(IElement obj)
    {
        // Only elements whose data item holds an "Active Hyperlink" property react. Its value goes
        // to HyperlinkService, which opens it in presentation mode.
        if (obj.TryGetDataItem(out var elementDataItem)
           && elementDataItem.TryGetDataProperty("Active Hyperlink", out var activeHyperlinkProperty))
        {
            DataService.HyperlinkService.TryPresentationOpenHyperlinkBy(activeHyperlinkProperty.Value);
        }
    }
    #endregion
}
