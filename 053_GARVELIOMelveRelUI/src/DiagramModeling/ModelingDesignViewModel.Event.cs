/*
 * Decides whether the diagram canvas may create or reconnect a line, or drop a shape onto a line,
 * and attaches a dragged shape to a target. Canvas_AllowConnLine first works out whether an
 * existing line is being reconnected (the line already has a data item) or a new one is being
 * drawn. For new lines it may swap the ends when the shared isOpposite flag is set. It then
 * applies rules keyed on the line's TypeID string, and finally falls back to schema checks based
 * on CurrentCreatingInfo. Canvas_AllowDropShapeToLine splits the line around the dropped shape and
 * requires both halves to pass IsAllowConnLine. A true result lets the canvas go ahead.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Threading;
using MagicOnion;
using ReactiveUI;
using System;
using System.Linq;
using System.Linq.Expressions;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.ORM;
using DataAccessService = GARVELIO.MelveRel.DataAccess.DataAccessService;

namespace GARVELIO.MelveRel.UI.DiagramModeling;

public partial class ModelingDesignViewModel
{
    #region 连接线的时候判断连线的锚点位置是否允许连接
    /// <summary>
    /// True 表示允许创建
    /// False 表示不允许创建
    /// </summary>
    /// <param name="arg"></param>
    /// <returns></returns>
    private bool Canvas_AllowCreateAloneLine(string arg)
    {
        // Returns false for every argument, so no stand-alone line is ever allowed.
        return false;
    }

    /// <summary>
    /// True 表示允许创建
    /// False 表示不允许创建
    /// </summary>
    /// <param name="arg"></param>
    /// <returns></returns>
    private bool Canvas_AllowConnLine(ConnectingLineEventArgs arg)
    {
        // isModify becomes true only when the line already carries a data item, meaning an
        // existing line is being reconnected rather than drawn. isSource records which end is
        // moving and is passed to IsAllowConnLine in that case.
        bool isModify = false;
        bool isSource = true;

        if (arg.Line.TryGetDataItem(out DataItem? line))
        {
            // A reconnection needs both proposed ends resolved; an end left over empty space
            // rejects it.
            if (arg.SrcElem == null || arg.TrgElem == null)
            {
                return false;
            }
            var srcElem = arg.Line.GetSourceElement();
            var trgElem = arg.Line.GetTargetElement();

            // The line's current ends are compared with the proposed arg ends. Example: current
            // A→B and proposed A→C keep the source and change the target, so isSource becomes
            // false because the target end is the one moving.
            if (srcElem.ID == arg.SrcElem.ID && trgElem.ID != arg.TrgElem.ID) //同一个源，不同目标
            {
                isSource = false;
            }

            isModify = true;
        }
        else
        {
            if (arg.TrgElem == null && IsSideBarCreateElement)//侧边栏点击创建图元时，需初始化连线，需满足该条件
            {
                // The answer here is simply arg.iStart, so only the start phase is accepted while
                // no target exists.
                return arg.iStart;
            }

            // A new type "10629" line that already has both ends set on the line object is
            // rejected when either proposed end is missing.
            if (arg.Line.TypeID == "10629")
            {
                var srcElem = arg.Line.GetSourceElement();
                var trgElem = arg.Line.GetTargetElement();

                if (srcElem != null && trgElem != null)
                {
                    if (arg.SrcElem == null || arg.TrgElem == null)
                    {
                        return false;
                    }
                }
            }
        }

        //待修改连线
        if (isModify)
        {
            // Existing lines of type "10690", or whose data item generalizes Message or
            // TemplateBinding, can never be reconnected. line is non-null here because isModify is
            // set only after TryGetDataItem succeeded.
            if (arg.Line.TypeID == "10690")
                return false;

            //消息
            if (line.SchemaId.IsGeneralizationFrom("Message".ToSchemaId(SchemaOrigin.UML)))
                return false;

            if (line.SchemaId.IsGeneralizationFrom("TemplateBinding".ToSchemaId(SchemaOrigin.UML)))
                return false;
        }

        var srcElement = arg.SrcElem;
        var trgElement = arg.TrgElem;
        // For new lines with isOpposite set, the ends are swapped so the later checks on
        // srcElement and trgElement see the logical source and target. Checks that read
        // arg.SrcElem and arg.TrgElem directly still see the unswapped ends. Reconnections are
        // never swapped.
        if (!isModify && isOpposite)
        {
            srcElement = arg.TrgElem;
            trgElement = arg.SrcElem;
        }

        // Text elements can be neither end of any line.
        if (srcElement is ITextMeta || trgElement is ITextMeta)
        {
            return false;
        }

        //源连线是否是关联类
        if (srcElement is ILine)
        {
            // A line may serve as an end, but not when its data item generalizes from an
            // association class. The target is checked only when the source is not itself a line.
            if (srcElement.TryGetDataItem(out DataItem? ds) && SingleApp.Instance().CurrentWork.IsGeneralizedFromAssociationClass(ds))
            {
                return false;
            }
        }
        //目标连线是否是关联类
        else if (trgElement is ILine elm && elm.TryGetDataItem(out DataItem? md) && SingleApp.Instance().CurrentWork.IsGeneralizedFromAssociationClass(md))
        {
            return false;
        }

        // Type 10622 attaches while the first end is being placed, and otherwise needs one end of
        // type 10620 or one end generalized from Comment. With a null source and a non-null
        // target, only the target is examined.
        if (arg.Line.TypeID == "10622")
        {
            if (srcElement != null && trgElement == null)
            {
                if (!arg.iStart) return false;

                return true;
            }
            if (srcElement?.TypeID == "10620" ||
                trgElement?.TypeID == "10620")
            {
                return true;
            }
            //源目标是注释类则可连接
            if (srcElement != null && srcElement.TryGetDataItem(out DataItem? dicAs) &&
                dicAs.SchemaId.IsGeneralizationFrom("Comment".ToSchemaId(SchemaOrigin.UML)))
            {
                return true;
            }
            if (trgElement != null && trgElement.TryGetDataItem(out var icAs) &&
                icAs.SchemaId.IsGeneralizationFrom("Comment".ToSchemaId(SchemaOrigin.UML)))
            {
                return true;
            }
            return false;
        }

        // Type "10629" uses the unswapped arg ends. A source with no target is accepted during the
        // start phase; otherwise IsAllowConnectByContainment decides.
        if (arg.Line.TypeID == "10629")
        {
            if (arg.SrcElem != null && arg.TrgElem == null && arg.iStart)
            {
                return true;
            }

            //允许同时以包含图元为源和目标
            return IsAllowConnectByContainment(arg.SrcElem, arg.TrgElem);
        }

        // Type "10067": in the start phase the source must generalize Classifier. With both ends
        // set, only the target's Classifier generalization matters. A missing source falls through
        // to false.
        if (arg.Line.TypeID == "10067")
        {
            if (srcElement != null && trgElement == null)
            {
                if (!arg.iStart) return false;

                if (srcElement.TryGetDataItem(out var dic) && dic.SchemaId.IsGeneralizationFrom("Classifier".ToSchemaId(SchemaOrigin.UML)))
                {
                    return true;
                }
            }
            else if (srcElement != null && trgElement != null)
            {
                if (trgElement.TryGetDataItem(out var dic) && dic.SchemaId.IsGeneralizationFrom("Classifier".ToSchemaId(SchemaOrigin.UML)))
                {
                    return true;
                }
            }

            return false;
        }

        // Type "998" depends only on the source, and the target is ignored. The source's data item
        // must generalize one of the listed relationship schemas. The source's own TypeID must
        // also not be in the listed set, which repeats line TypeIDs handled further down.
        if (arg.Line.TypeID == "998")
        {
            if (srcElement != null && srcElement.TryGetDataItem(out var dic))
            {
                if (dic.SchemaId.IsGeneralizationFrom("Connector".ToSchemaId(SchemaOrigin.UML)) ||
                    dic.SchemaId.IsGeneralizationFrom("Association".ToSchemaId(SchemaOrigin.UML)) ||
                    dic.SchemaId.IsGeneralizationFrom("ActivityEdge".ToSchemaId(SchemaOrigin.UML)) ||
                    dic.SchemaId.IsGeneralizationFrom("Message".ToSchemaId(SchemaOrigin.UML)) ||
                    dic.SchemaId.IsGeneralizationFrom("Dependency".ToSchemaId(SchemaOrigin.UML)) ||
                    dic.SchemaId.IsGeneralizationFrom("Generalization".ToSchemaId(SchemaOrigin.UML)))
                {
                    if (srcElement.TypeID == "10613" || srcElement.TypeID == "10614" ||
                        srcElement.TypeID == "10679" || srcElement.TypeID == "10680" ||
                        srcElement.TypeID == "10681" || srcElement.TypeID == "10682" ||
                        srcElement.TypeID == "10683" || srcElement.TypeID == "10684")
                    {
                        return false;
                    }

                    return true;
                }
            }

            return false;
        }

        if (arg.Line.TypeID == "10632" ||
            arg.Line.TypeID == "10633" ||
            arg.Line.TypeID == "10614" ||
            arg.Line.TypeID == "10613")
        {
            // These line types accept any target, as long as the source is of type "2415" or its
            // data item generalizes Lifeline or BehaviorExecutionSpecification. iStart is not
            // consulted.
            if (srcElement?.TypeID == "2415")
            {
                return true;
            }
            if (srcElement != null && srcElement.TryGetDataItem(out var dic) &&
                (dic.SchemaId.IsGeneralizationFrom("Lifeline".ToSchemaId(SchemaOrigin.UML)) ||
                 dic.SchemaId.IsGeneralizationFrom("BehaviorExecutionSpecification".ToSchemaId(SchemaOrigin.UML))))
            {
                return true;
            }

            return false;
        }

        // Type "10656" follows the same pattern as type "10067", with InstanceSpecification in
        // place of Classifier.
        if (arg.Line.TypeID == "10656")
        {
            if (srcElement != null && trgElement == null)
            {
                if (!arg.iStart) return false;

                if (srcElement.TryGetDataItem(out var dic) && dic.SchemaId.IsGeneralizationFrom("InstanceSpecification".ToSchemaId(SchemaOrigin.UML)))
                {
                    return true;
                }
            }
            else if (srcElement != null && trgElement != null)
            {
                if (trgElement.TryGetDataItem(out var dic) && dic.SchemaId.IsGeneralizationFrom("InstanceSpecification".ToSchemaId(SchemaOrigin.UML)))
                {
                    return true;
                }
            }

            return false;
        }

        if (arg.Line.TypeID == "10679" ||
            arg.Line.TypeID == "10680" ||
            arg.Line.TypeID == "10681" ||
            arg.Line.TypeID == "10682" ||
            arg.Line.TypeID == "10683" ||
            arg.Line.TypeID == "10684")
        {
            // The source is checked first. If it has a data item, only its Connector
            // generalization counts and the target is never looked at. The target is examined only
            // when the source is null or has no data item.
            if (srcElement != null && srcElement.TryGetDataItem(out var dic))
            {
                if (dic.SchemaId.IsGeneralizationFrom("Connector".ToSchemaId(SchemaOrigin.UML)))
                {
                    return true;
                }
            }
            else if (trgElement != null && trgElement.TryGetDataItem(out var dit) &&
                     dit.SchemaId.IsGeneralizationFrom("Connector".ToSchemaId(SchemaOrigin.UML)))
            {
                return true;
            }

            return false;
        }
        if (arg.Line.TypeID == "10690")
        {
            if (srcElement != null && trgElement == null)
            {
                if (!arg.iStart) return false;
                if (srcElement.TryGetDataItem(out var dic) && dic.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(SchemaOrigin.UML)))
                {
                    return true;
                }
            }
            else if (srcElement != null && trgElement != null)
            {
                // With both ends set, the target must generalize CollaborationUse and have a
                // "type" property. That value must identify an item with at least one child
                // generalizing Property. Each failed lookup, including an unavailable data access
                // service, rejects the line.
                if (!trgElement.TryGetDataItem(out var dic)) return false;
                if (!dic.SchemaId.IsGeneralizationFrom("CollaborationUse".ToSchemaId(SchemaOrigin.UML))) return false;
                if (!dic.TryGetDataProperty("type", out var dp)) return false;
                if (!DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dia)) return false;
                var did = dia.GetChildDataItemsByGeneralSchemaId(dp.Value, "Property".ToSchemaId(SchemaOrigin.UML));

                if (did is {Count: > 0})
                {
                    return true;
                }
            }

            return false;
        }
        if (arg.Line.TypeID == "10696")
        {
            // Type "10696" is accepted unconditionally, before the checks on which ends are
            // present.
            return true;
        }

        // The remaining line types split by which ends are present. With neither end present,
        // nothing below matches and the method returns false.
        if (srcElement != null && trgElement == null)
        {
            if (!arg.iStart) return false;

            // With only a source in the start phase, these types are accepted outright when the
            // source is the canvas or of type "2415". Otherwise they continue to the creating-info
            // check below.
            if (arg.Line.TypeID == "10456" ||
                arg.Line.TypeID == "10608" ||
                arg.Line.TypeID == "10609" ||
                arg.Line.TypeID == "10611" ||
                arg.Line.TypeID == "10612" ||
                arg.Line.TypeID == "10631" ||
                arg.Line.TypeID == "10112" ||
                arg.Line.TypeID == "10154" ||
                arg.Line.TypeID == "10186")
            {
                if (srcElement.ID == "Canvas" || srcElement.TypeID == "2415")
                {
                    return true;
                }
            }
            else if (arg.Line.TypeID == "10610")
            {
                // This reads the possibly swapped srcElement.
                if (srcElement.TypeID == "2415")
                {
                    return true;
                }
            }
            else if (arg.Line.TypeID == "10664")
            {
                // A type "10664" line from a "10625" source is accepted only when that source has
                // no outgoing "10664" line yet, which limits each such source to one.
                if (srcElement.TypeID == "10625" && srcElement.GetLineWhenIsSrcElement().Count(o => o.TypeID == "10664") == 0)
                {
                    return true;
                }
            }

            // Reached when no shortcut above returned. IsAllowConnLineOfSource decides for the
            // schema being created; with no valid creating info or no source data item, the result
            // is false.
            if (srcElement.TryGetDataItem(out var dc) && CurrentCreatingInfo.IsValid())
            {
                var schemaId = CurrentCreatingInfo.Customization.Id;
                return IsAllowConnLineOfSource(schemaId, dc, arg);
            }
        }
        else if (srcElement == null && trgElement != null)
        {
            // With only a target, the request is also limited to the start phase and is decided by
            // IsAllowConnLineOfTarget for the schema being created.
            if (!arg.iStart) return false;

            if (trgElement.TryGetDataItem(out var di) && CurrentCreatingInfo.IsValid())
            {
                var schemaId = CurrentCreatingInfo.Customization.Id;
                return IsAllowConnLineOfTarget(schemaId, di, arg);
            }
        }
        else if (srcElement != null && trgElement != null)
        {
            if (arg.Line.TypeID == "10456" ||
                arg.Line.TypeID == "10608" ||
                arg.Line.TypeID == "10609" ||
                arg.Line.TypeID == "10611" ||
                arg.Line.TypeID == "10612" ||
                arg.Line.TypeID == "10631" ||
                arg.Line.TypeID == "10112" ||
                arg.Line.TypeID == "10154" ||
                arg.Line.TypeID == "10186")
            {
                // From the canvas or a "2415" source, a data-backed target must generalize one of
                // the keys from GetConnectionConstraintsOfTargetEnd. The first match hands off to
                // SpecialProcessIsAllowConnLineOfTarget; no match or a null key list rejects.
                // Example: with keys {A, B}, a target derived from B gets the special-process
                // result, and one derived from neither gets false.
                if (srcElement.ID == "Canvas" || srcElement.TypeID == "2415")
                {
                    //目标图元
                    if (trgElement.TryGetDataItem(out var dtr) && CurrentCreatingInfo.IsValid())
                    {
                        var schemaId = dtr.SchemaId;
                        var currentToId = CurrentCreatingInfo.Customization.Id;
                        var customKeys = GetConnectionConstraintsOfTargetEnd(currentToId);
                        if (customKeys != null)
                        {
                            foreach (var customKey in customKeys)
                            {
                                if (schemaId.IsGeneralizationFrom(customKey))
                                {
                                    return SpecialProcessIsAllowConnLineOfTarget(currentToId, dtr, arg);
                                }
                            }
                        }

                        return false;
                    }
                    else if (trgElement.TypeID == "2415")
                    {
                        // Reached when the target has no data item or creating info is invalid. A
                        // "2415" target is then passed to the special process with a null data
                        // item.
                        return SpecialProcessIsAllowConnLineOfTarget(CurrentCreatingInfo.Customization.Id, null, arg);
                    }
                }
                else if (srcElement.TryGetDataItem(out var dsr) && trgElement.TypeID == "2415")
                {
                    // From a data-backed source to a "2415" target, the same special process
                    // decides. If it does not apply, control falls through to the general check
                    // below.
                    return SpecialProcessIsAllowConnLineOfTarget(CurrentCreatingInfo.Customization.Id, null, arg);
                }
            }
            else if (arg.Line.TypeID == "10610")
            {
                // This check reads the unswapped arg ends, unlike the checks on srcElement above.
                if (arg.TrgElem.ID == "Canvas" || arg.SrcElem.TypeID == "2415")
                {
                    return SpecialProcessIsAllowConnLineOfTarget(CurrentCreatingInfo.Customization.Id, null, arg);
                }
                if (srcElement.TryGetDataItem(out var dsr) && trgElement.TypeID == "2415")
                {
                    return SpecialProcessIsAllowConnLineOfTarget(CurrentCreatingInfo.Customization.Id, null, arg);
                }
            }
            else if (arg.Line.TypeID == "10664")
            {
                // Type "10664" with both ends set only needs a "10625" target.
                return trgElement.TypeID == "10625";
            }

            // General fallback when both ends have data items. A reconnection checks the existing
            // line's schema and passes isSource; a new line checks the schema being created and
            // passes isOpposite.
            if (srcElement.TryGetDataItem(out var drsc) && trgElement.TryGetDataItem(out var dopt))
            {
                if (isModify)
                {
                    return IsAllowConnLine(line.SchemaId, drsc, dopt, arg, isSource);
                }
                if (CurrentCreatingInfo.IsValid())
                {
                    var schemaId = CurrentCreatingInfo.Customization.Id;
                    return IsAllowConnLine(schemaId, drsc, dopt, arg, isOpposite);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// 拖入图形到线上
    /// </summary>
    /// <param name="arg"></param>
    private bool Canvas_AllowDropShapeToLine(InsertInfo arg)
    {
        //允许通用图元拖入线上
        if (arg.CurrShape.TypeID == "10623")
        {
            return true;
        }

        if (arg.Line.TryGetDataItem(out var dl))
        {
            // The line must have a data item and the dropped shape must resolve to one, or the
            // drop is rejected.
            var datai = GetDataItemByElement(arg.CurrShape);
            //源图元
            arg.SrcElem.TryGetDataItem(out var ds);
            //目标图元
            arg.TrgElem.TryGetDataItem(out var md);

            if (datai == null)
            {
                return false;
            }
            // A TimeConstraint shape may be dropped on a Message line regardless of the line's
            // ends.
            if (datai.SchemaId.IsGeneralizationFrom("TimeConstraint".ToSchemaId(SchemaOrigin.UML)) &&
                dl.SchemaId.IsGeneralizationFrom("Message".ToSchemaId(SchemaOrigin.UML)))
            {
                return true;
            }

            // Every other drop needs data items on both line ends.
            if (ds == null || md == null)
            {
                return false;
            }

            // The drop is tested as two lines: source to shape (last flag false), then shape to
            // target (true), both using the original line's schema. Only when both pass does
            // SpecialProcessIsAllowInserterShape give the final answer.
            var firstHalfArgs = new ConnectingLineEventArgs(arg.SrcElem, (IElement)arg.CurrShape, arg.Line, false);
            if (!IsAllowConnLine(dl.SchemaId, ds, datai, firstHalfArgs, false))
            {
                return false;
            }
            var secondHalfArgs = new ConnectingLineEventArgs((IElement)arg.CurrShape, arg.TrgElem, arg.Line, true);
            if (IsAllowConnLine(dl.SchemaId, datai, md, secondHalfArgs, true))
            {
                return SpecialProcessIsAllowInserterShape(dl, datai, arg.CurrShape);
            }
        }

        return false;
    }

    private void Canvas_AttachReturn(IElement draggedShape, IElement targetShape)
    {
        // Both elements must have data items, but only targetShape and draggedShape's item are
        // used. The attach point is passed as the default Point (0,0).
        if (draggedShape.TryGetDataItem(out var di) && targetShape.TryGetDataItem(out var dta))
        {
            AttachToElementProcess(di, targetShape, default(Point));
        }
    }
    #endregion
}
