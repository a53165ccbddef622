/*
 * Two canvas callbacks are served here: term tooltips for text areas, and rules on whether an
 * element may stand alone or attach to a target. For a tooltip, Canvas_FormatTextNotify finds the
 * term whose Id equals the text area's IconID among the project's terms. It builds a message from
 * the term value and its documentation, and OpenToolTipInfoAsync shows it on the UI thread.
 * Canvas_AllowSelfAloneExist applies schema generalization rules and falls back to
 * IsAllowToAttach. Canvas_AllowToAttach refuses new targets for elements whose product-tree state
 * is not None, and otherwise defers to AllowToAttach.
 */
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Modelib.Common;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Threading;
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json;
using ReactiveUI;
using Serilog;
using System;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Word;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.UI.Models;
using GARVELIO.MelveRel.DataService;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reactive;
using System.Security.Cryptography;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using System.Threading.Channels;
using System.Windows.Input;
using Avalonia.Controls.Primitives;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.DataAccess;
using System.Text.Json;
using DocumentFormat.OpenXml.Wordprocessing;
using MelveRel.Controls.Matrix;
using MelveRel.Controls.Matrix.Models;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    /// <summary>
    /// 建模设计用户控件
    /// </summary>
    public partial class ModelingDesignViewModel: BaseChildViewModel,IDiagramOperate
    {
        #region 截取术语描述提示
        private void Canvas_FormatTextNotify(TextArea TextObj)
        {
            // Text areas without an IconID produce no tooltip.
            if (TextObj != null && !string.IsNullOrEmpty(TextObj.IconID))
            {
                // The term list is fetched again from the data access service on every
                // notification, and Find returns the first term with a matching Id, or null.
                var termObj = GetTermDatasOfProject().Find(o => o.Id == TextObj.IconID);
                if (termObj != null)
                {
                    var documntStr=string.Empty;
                    if (termObj.TryGetDataProperty("Documention", out DataProperty documention))
                    {
                        documntStr =documention.Value;
                        // "$vp" markers are stripped from the documentation before the "$1"
                        // placeholder is handled.
                        documntStr= documntStr.Replace("$vp","");
                        if (documntStr.Contains("$1"))
                        {
                            // The pattern is the term value without "$1", escaped literally,
                            // followed by a captured digit run. For example, term "Step$1" and
                            // text "Step3 done" give the pattern "Step(\d+)", which captures "3",
                            // so documentation "Runs step $1" becomes "Runs step 3".
                            string pattern = Regex.Escape(termObj.Value.Replace("$1", "")) + @"(\d+)";
                            Match match = Regex.Match(TextObj.Text, pattern);
                            // 判断是否匹配成功
                            if (match.Success && match.Groups.Count > 1)
                            {
                                // 获取$1的匹配结果（比如"3"）
                                string matchValue = match.Groups[1].Value;
                                // The capture is always digits, but a run too long for int fails
                                // TryParse, and "$1" is then left in the description unchanged.
                                if (int.TryParse(matchValue, out int _))
                                {
                                    documntStr=documntStr.Replace("$1", matchValue);
                                }
                            }

                        }
                    }
                    // "\r" separates the term line from the description line; without a
                    // Documention property, the description part is empty.
                    var message = "术语：" + termObj.Value + "\r描述：" + documntStr;
                    OpenToolTipInfoAsync(message);
                }
            }
        }

        private async Task OpenToolTipInfoAsync(string tipMsg)
        {
            await Dispatcher.UIThread.InvokeAsync((() =>
            {
                // A new TooltipWindow is created for each message and handed the current canvas
                // through HoverHandled.
                var win = new TooltipWindow();
                win.Content = tipMsg;
                win.HoverHandled(CurrentCanvas);
            }));
        }
        /// <summary>
        /// 获取当前系统工程模型库中的术语
        /// </summary>
        /// <returns></returns>
        private static List<DataItem> GetTermDatasOfProject()
        {
            // Starts as an empty list, so callers get an empty list rather than null when the
            // service is unavailable or the project has no terms.
            var termDatas = new List<DataItem>();
            var projId = SingleApp.Instance().CurrentWork.ProjectMode.Key;
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var da))
            {
                var list = da.GetAllDataItemsByGeneralSchemaId(projId, "Term".ToSchemaId(SchemaOrigin.InformURL));
                if (list.Count > 0)
                {
                    termDatas = list;
                }
            }
            return termDatas;
        }

        #endregion
        #region 判断schema是否允许单独存在和允许连接
        /// <summary>
        /// 查询schema是否允许单独存在
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool Canvas_AllowSelfAloneExist(IElement arg)
        {
            // An element with no schema id skips every rule below and goes straight to the
            // IsAllowToAttach fallback.
            var schemaId = GetSchemaIdByElement(arg);
            if (!string.IsNullOrEmpty(schemaId))
            {
                // Property-derived schemas may stand alone only on deployment diagrams; there they
                // still go through the fallback check.
                if (schemaId.IsGeneralizationFrom("Property".ToSchemaId(SchemaOrigin.InformURL)))
                {
                    if (DiagramObject.BaseType != UMLDiagramType.UMLDeploymentDiagram)
                    {
                        return false;
                    }
                }
                else
                {
                    // State invariants, time constraints and constraints are never allowed to
                    // exist alone.
                    if (schemaId.IsGeneralizationFrom("StateInvariant".ToSchemaId(SchemaOrigin.InformURL))
                        || schemaId.IsGeneralizationFrom("TimeConstraint".ToSchemaId(SchemaOrigin.InformURL))
                        || schemaId.IsGeneralizationFrom("Constraint".ToSchemaId(SchemaOrigin.InformURL)))
                    {
                        return false;
                    }
                    else if (schemaId.IsGeneralizationFrom("Inactive".ToSchemaId(SchemaOrigin.InformURL)))
                    {
                        // An Inactive-derived schema may stand alone only if it also derives from
                        // both Component and Frame.
                        if (schemaId.IsGeneralizationFrom("Component".ToSchemaId(SchemaOrigin.InformURL)))
                        {
                            if (schemaId.IsGeneralizationFrom("Frame".ToSchemaId(SchemaOrigin.InformURL)))
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        return false;
                    }
                    else if (schemaId.IsGeneralizationFrom("Component".ToSchemaId(SchemaOrigin.InformURL)))
                    {
                        // Component-derived schemas may stand alone when they match Component
                        // under the overload given true, or derive from Frame or ModelBus; all
                        // others are refused.
                        if (schemaId.IsGeneralizationFrom("Component".ToSchemaId(SchemaOrigin.InformURL), true))
                        {
                            return true;
                        }
                        else if (schemaId.IsGeneralizationFrom("Frame".ToSchemaId(SchemaOrigin.InformURL)))
                        {
                            return true;
                        }
                        else if (schemaId.IsGeneralizationFrom("ModelBus".ToSchemaId(SchemaOrigin.InformURL)))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (schemaId.IsGeneralizationFrom("Pseudostate".ToSchemaId(SchemaOrigin.InformURL)))
                    {
                        // These four pseudostate type IDs are refused outright, and other
                        // pseudostates reach the fallback.
                        if (
                            arg.TypeID == "10602" ||
                            arg.TypeID == "10603" ||
                            arg.TypeID == "10600" ||
                            arg.TypeID == "10601")
                        {
                            return false;
                        }
                    }
                }

            }

            // Reached only when no rule above returned; the last two arguments are passed as null.
            return IsAllowToAttach(arg, schemaId, null, null);
        }
        /// <summary>
        /// 查询schema是否允许连接到目标
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        /// <returns></returns>
        private AttachType Canvas_AllowToAttach(IElement arg1, IElement arg2)
        {
            var arg1SchemaId = GetSchemaIdByElement(arg1);
            if (arg1.TryGetDataItem(out var item1))
            {
                // A source whose data item has a tree-node state other than None is pinned to its
                // current attachment.
                if (ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(item1.Id) != DataItemState.None)
                {
                    if (arg1 is IShape shape)
                    {
                        // This source check applies only when the shape already has an AttachElem
                        // and a target is given.
                        if (shape.AttachElem != null && arg2 != null)
                        {
                            if (shape.AttachElem?.ID != arg2.ID)
                            {
                                return AttachType.None;
                            }
                        }
                    }
                }
            }
            if (arg2 != null)
            {
                if (arg2.TryGetDataItem(out var item2))
                {
                    // When the target's state is not None, the source shape must already be
                    // attached to exactly that target. A shape with no AttachElem yields a null
                    // ID, which differs from the target's ID, so it gets None.
                    if (ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(item2.Id) != DataItemState.None)
                    {
                        if (arg1 is IShape shape)
                        {
                            if (shape.AttachElem?.ID != arg2.ID)
                            {
                                return AttachType.None;
                            }
                        }
                    }
                }
            }

            // Only when neither pinning check refused does the decision pass to AllowToAttach with
            // the source's schema id, type id, element id and target.
            return AllowToAttach(arg1SchemaId, arg1.TypeID, arg1.ID, arg2);
        }
        #endregion
    }
}
