/*
 * Creates information-flow relationship items between a source and a target, registers them in the
 * current work and the product tree, then records what the flow conveys. The plain creation path
 * uses FillProperty to link the item to the element it was created under. If that owner is none of
 * the handled kinds, a classifier selection dialog asks the user for the conveyed information. The
 * toolbar path instead relies on SpecialProcessingAfterToolbuttonCreation, whose item-flow editor
 * either stores the conveyed value or removes the new tree node when it is not confirmed.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ursa.Controls;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.DataCreation.Relational
{
    /// <summary>
    /// 信息流转的创建
    /// </summary>
    public class InformationFlowCreation : RelationalDataCreation
    {
        /// <summary>
        /// 创建数据结点
        /// </summary>
        /// <param name="ownerId">带创建数据的所有者</param>
        /// <param name="sourceId">创建数据起始对象</param>
        /// <param name="targetId">创建数据目标对象</param>
        /// <returns>返回创建好的目标数据</returns>
        public override DataItem CreateNew(string ownerId, string sourceId, string targetId)
        {
            var newItem = SingleApp.Instance().CurrentWork.CreateInstance(SchemaId, ownerId);
            newItem.Value = GetIncrementName(newItem);
            newItem.SourceId = sourceId;
            newItem.TargetId = targetId;
            // Both ends must be non-empty; otherwise null is returned before the item is added to
            // the work or the product tree.
            if (string.IsNullOrEmpty(newItem.SourceId) || string.IsNullOrEmpty(newItem.TargetId))
            {
                return null;
            }
            // The stored owner is recomputed from the item, but FillProperty below still receives
            // the caller's ownerId, so the realizing link points at the element the caller passed
            // in.
            newItem.OwnerId = GetMountedOwnerId(newItem);
            AddNewData(newItem, newItem.OwnerId);
            ProductTreeServiceProxyer.Instance().AddTreeNode(newItem);
            // False comes back only when the owner is found and matches none of the handled kinds;
            // an owner id that cannot be resolved counts as success and no dialog appears.
            if (!FillProperty(newItem, ownerId))
            {
                // 弹出模态框，手动填充传输信息
                SpecialProcessingAfterCreation(newItem);
            }
            return newItem;
        }

        /// <summary>
        /// 创建数据结点
        /// </summary>
        /// <param name="ownerId">带创建数据的所有者</param>
        /// <param name="sourceId">创建数据起始对象</param>
        /// <param name="targetId">创建数据目标对象</param>
        /// <param name="toolBarButton">工具箱按钮</param>
        /// <param name="additionalSters">扩展数组</param>
        /// <returns>返回创建好的目标数据</returns>
        public override DataItem CreateNewByToolbutton(string ownerId,
            string sourceId,
            string targetId, ToolBarButton toolBarButton,
            params string[] additionalSters)
        {
            var newItem = SingleApp.Instance().CurrentWork.CreateInstance(SchemaId, ownerId);
            newItem.Value = GetIncrementName(newItem);
            newItem.SourceId = sourceId;
            newItem.TargetId = targetId;
            // 如果父节点类型是架构包，则将项目模型作为所有者，这样属于架构包的右侧模块才可以展示对应数据
            if (toolBarButton.MapType == "998")
            {
                // If no package owner is found, OwnerId is not reassigned in this branch.
                if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(ownerId, out var projectModel))
                {
                    newItem.OwnerId = projectModel.Id;
                }
            }
            else
            {
                newItem.OwnerId = GetMountedOwnerId(newItem);
            }
            // A params array is null only when the caller passes null explicitly; an empty array
            // still reaches TryAttachExtraStereotypes.
            if (additionalSters != null)
            {
                // 存在扩展型构造性衍生类型时，需要处理
                SingleApp.Instance().CurrentWork.TryAttachExtraStereotypes(newItem, additionalSters);
            }

            // Button defaults are applied before AddNewData, so the item is stored with them
            // already set.
            FillDefaultPropertyBy(newItem, toolBarButton);
            AddNewData(newItem, newItem.OwnerId);
            ProductTreeServiceProxyer.Instance().AddTreeNode(newItem);
            // The result is ignored here, so this path never opens the classifier dialog; conveyed
            // information comes from the toolbar post-processing editor instead.
            FillProperty(newItem, ownerId);

            return newItem;
        }

        /// <summary>
        /// 此方法在工具条按钮中被调用,重载方法处理创建元素后之元素属性值处理
        /// </summary>
        /// <param name="data">创建的元素</param>
        /// <param name="line">目标元素</param>
        /// <param name="source">目标元素</param>
        /// <param name="target">目标元素</param>
        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement line, IElement source,
            IElement target)
        {
            // Although CreateItemFlowData is async void, it contains no await, so it runs to
            // completion here, blocked inside the nested dispatcher loop until the dialog closes.
            CreateItemFlowData(data, line, source, target);
        }

        /// <summary>
        /// 创建元件流
        /// </summary>
        private async void CreateItemFlowData(DataItem data, IElement line, IElement source, IElement target)
        {
            // The editor is opened with direction editing disabled and the OK button enabled from
            // the start.
            ItemFlowEditViewModel vm = new ItemFlowEditViewModel();
            vm.DirectionEnabled = false;
            vm.IsEnabledOK = true;
            // Without a customization item for this schema, InitData is skipped and the editor
            // opens uninitialised.
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(data.SchemaId, out CustomizationItem citem))
            {
                vm.InitData(data, data.SourceId, data.TargetId, citem);
            }

            ItemFlowEditView frm = new ItemFlowEditView(vm);
            frm.Topmost = true;
            // Null when the application is not running under a classic desktop lifetime.
            var mainWindow =
                (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
                ?.MainWindow;
            // Stays None unless the dialog closes with OK; any other outcome leads to the deletion
            // branch.
            var result = DialogResult.None;
            using (var cts = new CancellationTokenSource())
            {
                // The dialog is only shown when this runs on the UI thread; from any other thread
                // result stays None and the new item is deleted.
                if (Dispatcher.UIThread.CheckAccess())
                {
                    // Posting queues the dialog, and MainLoop below pumps a nested dispatcher loop
                    // that processes it until the token is cancelled, turning the asynchronous
                    // dialog into a blocking wait.
                    Dispatcher.UIThread.Post(() =>
                    {
                        frm.ShowDialog<DialogResult>(mainWindow).ContinueWith(t =>
                        {
                            if (t.Result == DialogResult.OK)
                            {
                                result = t.Result;
                            }
                            // Cancelling on every outcome is what ends the nested loop; without it
                            // MainLoop would never return.
                            cts.Cancel();
                        });
                    });
                    Dispatcher.UIThread.MainLoop(cts.Token);
                }
            }


            if (result == DialogResult.OK)
            {

                // The conveyed value comes from the editor, and the map element is refreshed so
                // its caption shows the new semantics.
                data.TrySetDataPropertyValue("conveyed", vm.ConveyedInformation);
                data.RefreshMapElement(MapRefreshFirstType.EvenEqual, MapRefreshSecondType.ReloadSemanticProperty, new PropertyItem("", "",data.GetCaptionOfMapElement()));
            }
            else
            {
                // 如果取消则销毁模型数据
                ProductTreeServiceProxyer.Instance().DeleteTreeNode(data);

            }
        }

        /// <summary>
        /// 将传输语义填充目标元素
        /// </summary>
        /// <param name="data"></param>
        /// <param name="ownerId"></param>
        private bool FillProperty(DataItem data, string ownerId)
        {
            // Checks run in order and the first match wins, so a schema that derives from
            // Connector is never tested against the later kinds.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(ownerId, out var owner))
            {
                // 如果所在的元素是连接器类型  所创建的是信息流转类型  信息流转类型是此类型下的子类型如果是此类型，就填其连接器属性
                if (CustomizationExtend.IsGeneralizationFrom(owner.SchemaId,
                        CustomizationExtend.ToSchemaId("Connector"), false, false))
                {
                    data.TrySetDataPropertyValue("realizingConnector", owner.Id);
                }
                // 如果所在的元素是消息类型 所创建的是信息流转类型 信息流转类型是此类型下的子类型如果是此类型，就填其消息属性
                else if (CustomizationExtend.IsGeneralizationFrom(owner.SchemaId,
                             CustomizationExtend.ToSchemaId("Message"), false, false))
                {
                    data.TrySetDataPropertyValue("realizingMessage", owner.Id);
                }
                // 如果所在的元素是活动依赖类型 所创建的是信息流转类型 信息流转类型是此类型下的子类型如果是此类型，就填其活动属性
                else if (CustomizationExtend.IsGeneralizationFrom(owner.SchemaId,
                             CustomizationExtend.ToSchemaId("ActivityEdge"), false, false))
                {
                    data.TrySetDataPropertyValue("realizingActivityEdge", owner.Id);
                }
                // 如果所在的元素是依赖类型 所创建的是信息流转类型 信息流转类型是此类型下的子类型如果是此类型，就填其依赖属性
                else if (CustomizationExtend.IsGeneralizationFrom(owner.SchemaId,
                             CustomizationExtend.ToSchemaId("Association"), false, false)
                         || CustomizationExtend.IsGeneralizationFrom(owner.SchemaId,
                             CustomizationExtend.ToSchemaId("Dependency"), false, false)
                         || CustomizationExtend.IsGeneralizationFrom(owner.SchemaId,
                             CustomizationExtend.ToSchemaId("Generalization"), false, false))
                {
                    // Association, dependency and generalization owners all share the single
                    // realization property.
                    data.TrySetDataPropertyValue("realization", owner.Id);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 创建完成后操作
        /// </summary>
        /// <param name="data"></param>

        public override async void SpecialProcessingAfterCreation(DataItem data)
        {
            // The picker is restricted to schemas of the Classifier kind.
            var pt = new ProjectTreeMultiSelectionView(new MultiSelectionViewModel()
            { FilterSchemaIds = new List<string>() { CustomizationExtend.ToSchemaId("Classifier") } });
            pt.Title = "选择传输信息";

            Window mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
                ?.MainWindow;

            // Awaiting returns control to the caller, so CreateNew can return the item before the
            // user has chosen anything.
            var result = await pt.ShowDialog<List<string>>(mainWindow);
            // A null result leaves conveyed unset, but the item stays in the tree, unlike the
            // toolbar path, which deletes it.
            if (result != null)
            {
                // Selected ids are joined with semicolons, for example ["a","b"] becomes "a;b"; an
                // empty selection stores an empty string.
                data.TrySetDataPropertyValue("conveyed", string.Join(";", result));
                data.RefreshMapElement(MapRefreshFirstType.EvenEqual, MapRefreshSecondType.ReloadSemanticProperty, new PropertyItem("", "",data.GetCaptionOfMapElement()));
              
            }
        }
    }
}
