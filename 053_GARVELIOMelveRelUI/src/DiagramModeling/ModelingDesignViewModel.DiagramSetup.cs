/*
 * Connects a diagram canvas to this view model, fills the canvas from a stored map set, builds the
 * diagram header text and finds toolbar buttons by id. InitionCanvasEvent has to run on a canvas
 * before its events can reach the Canvas_* handlers. OpenDiagram then builds elements for
 * CurrentCanvas from CurrentMapsetModel through CustomizationCache. The header reads display flags
 * kept as text in the map set's Mark dictionary, parses them with bool.TryParse, and joins them
 * with owner data from the current work. Button lookup tries the current diagram's own toolbar
 * first, then groups borrowed from other diagrams, then diagrams cached for the sidebar.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using DynamicData;
using IDiagram = MelveRel.DiagramMap.Core.Interface.IDiagram;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.DiagramMap.Svg;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.ConfigurationCache.ExpressionParser;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataInteraction;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Word;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using MelveRel.Collaboration.Model;
using Serilog;

namespace GARVELIO.MelveRel.UI.DiagramModeling;

/// <summary>
/// 建模设计视图视图模型
/// </summary>
public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
{
    #region 图元绘制后触发事件

    /// <summary>
    /// 初始化画布事件
    /// </summary>
    /// <param name="canvas"></param>
    private void InitionCanvasEvent(Diagram canvas)
    {
        // Each canvas notification is routed to a matching Canvas_* handler in this class; calling
        // this twice on the same canvas would subscribe every handler twice, so each event would
        // be handled twice.
        canvas.DiagramParamChanged += Canvas_DiagramParamChanged;
        canvas.ZoomChanged += Canvas_ZoomChanged;
        canvas.KeyDown += Canvas_KeyDown;
        canvas.CreatingElementTypeChanged += Canvas_CreatingElementTypeChanged;
        canvas.GetElementImageFile += Canvas_GetElementImageFile;
        canvas.ClickedGotoMark += Canvas_ClickedGotoMark;
        canvas.ClickClassLeftMark += Canvas_ClickClassLeftMark;
        canvas.ClickedClassRightMark += Canvas_ClickedClassRightMark;
        canvas.AddCompartmentDefaultValue += Canvas_AddCompartmentDefaultValue;
        canvas.NotifyMouseOperToBusiness += Canvas_NotifyMouseOperToBusiness;
        canvas.CreatedElement += Canvas_CreatedElement;
        canvas.ModifiedElement += Canvas_ModifiedElement;
        canvas.DeletedElement += Canvas_DeletedElement;
        canvas.CreatingElement += Canvas_CreatingElement;
        canvas.DeletingElement += Canvas_DeletingElement;
        canvas.NameChanging += Canvas_NameChanging;
        canvas.DoubleClickedElement += Canvas_DoubleClickedElement;
        canvas.SelectedElement += Canvas_SelectedElement;
        canvas.GetEditType += Canvas_GetEditType;
        canvas.NameChanged += Canvas_NameChanged;
        canvas.TextChanged += Canvas_TextChanged;
        canvas.GetStereotypeConversion += Canvas_GetStereotypeConversion;
        canvas.GetTranslateText += Canvas_GetTranslateText;
        canvas.GetTranslateCompartment += Canvas_GetTranslateCompartment;
        canvas.FormatTextNotify += Canvas_FormatTextNotify;
        canvas.AllowDragDropData += Canvas_AllowDragDropData;
        canvas.DragDropData += Canvas_DragDropData;
        canvas.AttachIDChanged += Canvas_AttachIDChanged;
        canvas.AllowToAttach += Canvas_AllowToAttach;
        canvas.AllowSelfAloneExist += Canvas_AllowSelfAloneExist;
        canvas.AllowCreateAloneLine += Canvas_AllowCreateAloneLine;
        canvas.AllowConnLine += Canvas_AllowConnLine;
        canvas.AllowDropShapeToLine += Canvas_AllowDropShapeToLine;
        canvas.AttachReturn += Canvas_AttachReturn;
        canvas.GetDataObject += Canvas_GetDataObject;
        canvas.GetFormats += Canvas_GetFormats;
        canvas.SetData += Canvas_SetData;
        canvas.PointerPressed += Canvas_PointerPressed;
        canvas.ModifySeqElement += Canvas_ModifySeqElement;
        canvas.GetShapeInsertType += Canvas_GetShapeInsertType;
        canvas.LineEndPointChanged += Canvas_LineEndPointChanged;
        canvas.StoreInsertInfoToBusiness += Canvas_StoreInsertInfoToBusiness;
        canvas.TempLineTargetClicked += Canvas_TempLineTargetClicked;
        canvas.CommandTrigger += Canvas_CommandTrigger;
        canvas.OperStartNotfiy += Canvas_OperStartNotfiy;
        canvas.OperEndNotfiy += Canvas_OperEndNotfiy;
        canvas.GetAllElements += Canvas_GetAllElements;
        canvas.OverviewImageTypeChanged += Canvas_OverviewImageTypeChanged;
        canvas.GetTableOrMatrix += Canvas_GetTableOrMatrix;
        canvas.GetRepresentType += Canvas_OnGeRepresentType;
        canvas.AddSysLegendItem += Canvas_AddSysLegendItem;
        canvas.GetLineConnInfo += Canvas_GetLineConnInfo;
        canvas.ConvertElementComplete += Canvas_ConvertElementComplete;
        canvas.UpdateSaveMark += Canvas_UpdateSaveMark;
        canvas.AllowAttachIDChanged += Canvas_AllowAttachIDChanged;
        // Tunnel routing runs this before bubbling handlers such as Canvas_PointerPressed, so
        // MousePosition already holds the current click; passing false means presses another
        // handler has already marked handled are skipped.
        canvas.AddHandler(InputElement.PointerPressedEvent, (sender, e) =>
        {
            // The position is taken relative to the canvas and then converted to screen pixels, so
            // MousePosition can be used to place things outside the canvas, such as popups.
            var point = e.GetPosition(canvas);
            var p = canvas.PointToScreen(point);
            MousePosition = new PixelPoint(p.X, p.Y);
        }, RoutingStrategies.Tunnel, false);
    }



    #endregion

    #region 图展示

    /// <summary>
    /// 打开图
    /// </summary>
    private void OpenDiagram()
    {
        // Any failure while building the canvas is only written to the console, so a diagram that
        // fails to open shows up as empty or partial rather than stopping the caller.
        try
        {
            // Draws the elements of the current map set onto the current canvas without cloning,
            // so each element keeps the DiagramID stored with it.
            Transform(CurrentCanvas, CurrentMapsetModel);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }


    /// <summary>
    /// 显示图形
    /// </summary>
    /// <param name="diagram"></param>
    /// <param name="mapSetModel"></param>
    /// <param name="isClone"></param>
    private void Transform(Diagram diagram, MapSetModel mapSetModel, bool isClone = false)
    {
        // Elements are gathered first and added in one AddElements call; an item that throws or
        // yields null is left out, and the rest of the diagram still loads.
        List<IElement> iElements = new();
        foreach (ElementItem elementItem in mapSetModel.ElementModels.Values)
        {
            try
            {
                // The element type chooses which element class CustomizationCache builds from the
                // stored ElementInfo; a null result is treated as an unknown type and skipped.
                var iElement = CustomizationCache.CreateElement(elementItem.ElementType, elementItem.ElementInfo);
                if (iElement != null)
                {
                    // When copying into another diagram, each element takes the target diagram's
                    // id so that it belongs to the diagram it is added to.
                    if (isClone)
                    {
                        iElement.DiagramID = diagram.DiagramID;
                    }

                    iElements.Add(iElement);
                }
            }
            catch (Exception e)
            {
                // Only this one element is dropped; the loop goes on with the next stored item.
                Log.Error("图元转换异常", e);
            }
        }
        // If no item converts, an empty array is passed.
        diagram.AddElements(iElements.ToArray());
    }

    #endregion

    #region 图 快捷键事件

    /// <summary>
    /// 设置图头信息
    /// </summary>
    public void SetDiagramFrameInfo()
    {
        ((IDiagramOperate)this).ResetDiagramHeaderInfo();
        // The header is always reset first; owner info is only added when the ShowOwner mark
        // exists and parses as true, so a missing, unparsable or false value leaves just the reset
        // header.
        if (CurrentMapsetModel.Mark.TryGetValue("ShowOwner", out var showOwner))
        {
            if (bool.TryParse(showOwner, out var isShowOwner))
            {
                if (isShowOwner)
                {
                    GlobalInterfaceController.Instance().MainViewOperate.SetDiagramOwnerInfo(CurrentMapsetModel, isShowOwner);
                }
            }
        }
    }

    /// <summary>
    /// 获取图头信息
    /// </summary>
    private string GetDiagramHeaderInfo(MapSetModel mapsetModel)
    {
        // A map set with fewer than three marks is treated as not yet set up, and its header marks
        // are filled in before any of them are read below.
        if (mapsetModel.Mark.Count < 3) InitDiagramHeaderProperty(mapsetModel);
        string colorString = string.Empty;
        string diagramType = string.Empty;
        string modelType = string.Empty;
        string modelName = string.Empty;
        string diagamName = string.Empty;
        Color ocolor = Colors.Black;
        // Each header part is shown only when its mark parses as true, and, where it needs owner
        // data, only when the owner item is found; otherwise the part stays an empty string.
        if (mapsetModel.Mark.TryGetValue("ShowContextKind", out var showContextKindVale) &&
            bool.TryParse(showContextKindVale, out var isShowContextKind) && isShowContextKind && SingleApp.Instance().CurrentWork.TryGetDataItem(mapsetModel.OwnerId, out var ownrerItem))
        {
            colorString = ExtendMethodService.GetModelKind(ownrerItem, LocalConfiger.Instance().IsStereotypeChinese) + " ";
        }

        // The diagram type comes from the custom diagram registered under the map set's SchemaId
        // and is used only if that diagram is a DiagramObject.
        if (mapsetModel.Mark.TryGetValue("ShowDiagramType", out var showDiagramTypeValue) &&
            bool.TryParse(showDiagramTypeValue, out var isShowDiagramType) && isShowDiagramType &&
            SingleApp.Instance().CurrentWork.TryGetCustomDiagram(mapsetModel.SchemaId, out var diagram))
        {
            if (diagram is DiagramObject metaDiagram)
            {
                // If ShowAbbreviatedType is present, true gives the abbreviation, while false or
                // an unparsable value gives the caption; for example, "true" with abbreviation
                // "bdd" yields "bdd".
                if (mapsetModel.Mark.TryGetValue("ShowAbbreviatedType", out var showAbbreviatedTypeValue))
                {
                    if (bool.TryParse(showAbbreviatedTypeValue, out var isShowAbbreviatedType) && isShowAbbreviatedType)
                    {
                        diagramType = metaDiagram.Abbreviation;
                    }
                    else
                    {
                        diagramType = metaDiagram.Caption;
                    }
                }
                else
                {
                    // With no abbreviation mark, the language setting decides: Chinese stereotypes
                    // show the caption, otherwise the internal name.
                    diagramType = LocalConfiger.Instance().IsStereotypeChinese ? metaDiagram.Caption : metaDiagram.Name;
                }
            }
        }

        // The owner's caption is wrapped in brackets with a trailing space, for example "[Block]
        // ", and is then put in front of the owner's name.
        if (mapsetModel.Mark.TryGetValue("ShowContextType", out var showContextTypeValue) &&
            bool.TryParse(showContextTypeValue, out var isShowContextType) && isShowContextType && SingleApp.Instance().CurrentWork.TryGetDataItem(mapsetModel.OwnerId, out var parentitem))
        {
            modelType = $"[{ExtendMethodService.GetModelCaption(parentitem, LocalConfiger.Instance().IsStereotypeChinese)}] ";
        }

        if (mapsetModel.Mark.TryGetValue("ShowContextName", out var showContextNameValue) &&
            bool.TryParse(showContextNameValue, out var isShowContextName) && isShowContextName && SingleApp.Instance().CurrentWork.TryGetDataItem(mapsetModel.OwnerId, out var item))
        {
            modelName = item.Value;
        }
        // The diagram's own name comes from the map set's Value.
        if (mapsetModel.Mark.TryGetValue("ShowDiagramName", out var showDiagramNameValue) &&
            bool.TryParse(showDiagramNameValue, out var isShowDiagramName) && isShowDiagramName)
        {
            diagamName = mapsetModel.Value;
        }

        mapsetModel.Mark.TryGetValue("TextColor", out var TextColor);
        // Four text areas are built, all in black: kind plus type, owner type plus owner name, an
        // opening "[ ", and the diagram name with a closing "]". For example, "block bdd ",
        // "[Block] Sys", "[ ", "Main]". The last area carries the icon of this view model's
        // DiagramObject, not of the map set passed in.
        string header = new global::MelveRel.DiagramMap.Core.Common.TextParser
        {
            Areas =
            {
                new(colorString + diagramType + " ", false)
                    { FontColor = ocolor },
                new(modelType + modelName, false)
                    { FontColor = ocolor },
                new("[ ", false)
                    { FontColor = ocolor },
                new(diagamName + "]",
                        false)
                {
                    IconID = DiagramObject.Id,
                    IconFileName = ProductImageService.Instance().GetSvgPathBy(DiagramObject.SVGIcon)
                , FontColor = ocolor
                }
            }
        }.ToString();
        // The returned text is whatever TextParser produces from these areas, so callers must read
        // it with the same parser format.
        return header;
    }

    /// <summary>
    /// 通过图按钮id获取工具栏按钮对象
    /// </summary>
    /// <param name="btnId"></param>
    /// <returns></returns>
    private ToolBarButton GetDiagramButtonById(string btnId)
    {
        ToolBarButton tb = null;
        // The current diagram's own toolbar is asked first; the later searches run only when it
        // returns null.
        tb = DiagramObject.ToolBarConfiguration[btnId];
        if (tb == null)
        {
            // 查找其他图工具栏，按钮一样的情况
            foreach (ToolBarGroup group in DiagramObject.ToolBarConfiguration.ToolBarGroups)
            {
                // Only groups borrowed from another diagram are followed; the button is looked for
                // in the group with the same Id inside that source diagram.
                if (string.IsNullOrEmpty(group.FromDiagram) == false)
                {
                    MetaDiagram fromtargetDiagram = SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.Find(o => o.Id == group.FromDiagram);
                    // A source id that is missing from DiagramItems, or that does not point to a
                    // DiagramObject, is skipped.
                    if (fromtargetDiagram != null && fromtargetDiagram is DiagramObject fromtargetDiagramInfo)
                    {
                        var fromgroup = fromtargetDiagramInfo.ToolBarConfiguration.ToolBarGroups.Find(o => o.Id == group.Id);
                        {
                            if (fromgroup != null)
                            {
                                tb = fromgroup.ToolBarButtons.Find(o => o.Id == btnId);
                                if (tb != null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // As a last step, diagrams cached for the sidebar of the same category are searched,
            // except those already covered by the borrowed-group pass.
            if (tb == null)
            {
                SideBarConfigItem? sideBarConfigItem = GetCacheSideBarItem(DiagramObject);
                if (sideBarConfigItem != null)
                {
                    foreach (var cacheDiagram in sideBarConfigItem.DiagramObjects)
                    {
                        if (IsFindCacheDigram(cacheDiagram))
                        {
                            foreach (var cacheGroup in cacheDiagram.ToolBarConfiguration.ToolBarGroups)
                            {
                                // Groups named "通用" or "字典" and groups borrowed from other
                                // diagrams are skipped, so only groups that a cached diagram
                                // defines itself are searched.
                                if (cacheGroup.Name != "通用" && cacheGroup.Name != "字典" && string.IsNullOrEmpty(cacheGroup.FromDiagram))
                                {
                                    tb = cacheGroup.ToolBarButtons.Find(o => o.Id == btnId);
                                    if (tb != null)
                                    {
                                        break;
                                    }
                                }
                            }
                            // This second break leaves the loop over cached diagrams once the
                            // inner loop has found the button; the first match in cache order
                            // wins.
                            if (tb != null)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }
        // Null means no search found the button.
        return tb;
    }

    /// <summary>
    /// 获取缓存的侧边栏配置
    /// </summary>
    /// <param name="DiagramObject"></param>
    /// <returns></returns>
    private SideBarConfigItem? GetCacheSideBarItem(DiagramObject DiagramObject)
    {
        SideBarConfigItem? SidebarConfigItem = null;
        if (DiagramObject != null)
        {
            // A null diagram or a null category gives no sidebar item.
            var diagramCategory = DiagramObject.Category;
            if (diagramCategory != null)
            {
                // The "视图视点图" category shares the "SysML图" sidebar, so it is renamed before
                // matching.
                diagramCategory = (diagramCategory == "视图视点图") ? "SysML图" : diagramCategory;
                // The match is by substring: the first cached sidebar whose name appears in the
                // category is returned, for example a sidebar named "SysML" for the category
                // "SysML图".
                SidebarConfigItem = MapSideBarConfigCacheService.Instance().SideBarCacheConfigs.Find(o => diagramCategory.Contains(o.SideBarName));
            }
        }

        return SidebarConfigItem;
    }

    /// <summary>
    /// 查找是否在指定的缓存图中
    /// </summary>
    /// <param name="cacheDiagram"></param>
    /// <returns></returns>
    private bool IsFindCacheDigram(DiagramObject cacheDiagram)
    {
        // The current diagram itself is never treated as a cache source, because its own toolbar
        // was already searched first.
        if (DiagramObject.Id == cacheDiagram.Id)
        {
            return false;
        }

        // FindAll returns a list, so this is true only when no group of the current diagram is
        // borrowed from the cached diagram; those diagrams were already searched through their
        // borrowed groups.
        return DiagramObject.ToolBarConfiguration.ToolBarGroups.FindAll(o => o.FromDiagram == cacheDiagram.Id)?.Count==0;
    }
    #endregion
}
