/*
 * Creates sequence diagrams, decides which element owns them, and offers to display the owner's
 * properties once a diagram exists. GetFixedBelongOfDiagram keeps Interaction owners and, for
 * Package or other owners, creates a new Interaction to hold the diagram.
 * SpecialProcessingAfterCreation opens a selection window when the owner's owner is a Class or
 * Collaboration. It waits for the window in a nested UI loop, then passes the chosen elements to
 * the diagram operations. IsHaveDisplayedElements decides whether the window is worth showing.
 */
using System.Collections.Generic;
using System.Threading;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Threading;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.DataCreation.Diagraming
{
    /// <summary>
    /// Sequence diagram creator that overrides how the owning element is chosen and what happens
    /// after creation.
    /// </summary>
    public class SequenceDiagramCreation : DiagramDataCreation
    {
        /// <summary>
        /// Returns the id of the element that should own the new diagram; if the owner id cannot be
        /// resolved, the id passed in is returned unchanged.
        /// </summary>
        public override string GetFixedBelongOfDiagram(string owner)
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, owner, out var ownerData))
            {
                if (CustomizationExtend.IsGeneralizationFrom(ownerData.SchemaId, CustomizationExtend.ToSchemaId("TestCase")))
                {
                    // A TestCase owner is kept only when its actual stereotype derives from
                    // Interaction; otherwise control falls through to return the original owner
                    // id.
                    if (CustomizationExtend.TryGetActualMetaClassAndStereotype(SingleApp.Instance().CurrentWork, ownerData.Id, out var _, out var s, out var _))
                    {
                        if (CustomizationExtend.IsGeneralizationFrom(s, CustomizationExtend.ToSchemaId("Interaction")))
                        {
                            return ownerData.Id;
                        }
                    }
                }
                else
                {
                    if (CustomizationExtend.IsGeneralizationFrom(ownerData.SchemaId, 
                            CustomizationExtend.ToSchemaId("Interaction")))
                    {
                        return ownerData.Id;
                    }
                    else if (CustomizationExtend.IsGeneralizationFrom(ownerData.SchemaId,
                                 CustomizationExtend.ToSchemaId("Package")))
                    {
                        // For a Package owner, the base class picks the diagram's owner, and a new
                        // Interaction named after the package is created under it.
                        var ownerOfDiagram = base.GetFixedBelongOfDiagram(owner);
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerOfDiagram,
                                out var _) &&
                            !CustomizationExtend.IsGeneralizationFrom(ownerData.SchemaId, 
                                CustomizationExtend.ToSchemaId("Interaction"))
                            )
                        {
                            //为模型包新建活动交互模型
                            var newInteractionData = DataCreationService
                                .GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("Interaction"))
                                .CreateNew(ownerOfDiagram, ownerData.Value);
                            // If the Interaction service returns null, the code falls through and
                            // returns the original owner id.
                            if (null != newInteractionData)
                            {
                                return newInteractionData.Id;
                            }
                        }
                    }
                    else
                    {
                        // Any owner that is not a TestCase, Interaction or Package gets a new
                        // Interaction child, named after the owner, to hold the diagram.
                        var newInteractionData = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("Interaction"))
                            .CreateNew(owner, ownerData.Value);
                        if (null != newInteractionData)
                        {
                            return newInteractionData.Id;
                        }
                    }

                }

            }
            return owner;
        }

        /// <summary>
        /// Runs only when the diagram's owner, and that owner's own owner, both resolve and the
        /// latter derives from Class or Collaboration.
        /// </summary>
        public override async void SpecialProcessingAfterCreation(DataItem data)
        {
            //顺序图创建后，添加其拥有者的所有带有显示标签的子元素
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.OwnerId, out var owner))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, owner.OwnerId, out var parent))
                {
                    if (CustomizationExtend.IsGeneralizationFrom(parent.SchemaId, CustomizationExtend.ToSchemaId("Class"))
                        || CustomizationExtend.IsGeneralizationFrom(parent.SchemaId, CustomizationExtend.ToSchemaId("Collaboration")))
                    {
                        // Skips the window when neither the owner nor any of its siblings has
                        // Property children.
                        if (!IsHaveDisplayedElements(owner)) return;
                        //显示确认框
                        var windowService =
                            CommonServiceProvider.GetService<IWindowService>();
                        // The view model is loaded from the owner with isShape set to false before
                        // the window opens.
                        var viewModel = new DisplayMapElementViewModel();
                        viewModel.InitData(owner, isShape: false);
                        var result = new List<NestedStructureEntity>();
                        using (var source = new CancellationTokenSource())
                        {
                            // The window is shown only when this code already runs on the UI
                            // thread; otherwise result stays empty and nothing is displayed.
                            if (Dispatcher.UIThread.CheckAccess())
                            {
                                // Posting the window and then running a nested MainLoop keeps this
                                // method waiting until the window finishes; the continuation
                                // cancels the token, which ends the loop.
                                Dispatcher.UIThread.Post(() =>
                                {
                                    windowService.ShowWindow<List<NestedStructureEntity>>(viewModel).ContinueWith(task =>
                                    {
                                        // A null window result keeps the empty list, so closing
                                        // without a selection displays nothing.
                                        if (task.Result != null)
                                        {
                                            result = task.Result;
                                        }
                                        source.Cancel();
                                    });
                                });
                                Dispatcher.UIThread.MainLoop(source.Token);
                            }
                        }
                        if (result?.Count > 0)
                        {
                            // The selected elements are passed on only when the list is not empty,
                            // and only if a DiagramOperate is registered.
                            GlobalInterfaceController.Instance().DiagramOperate?.DisplayElements(result);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Returns true on the first child derived from Property found, first among the given
        /// item's children and then among its owner's children, which include the item's siblings.
        /// </summary>
        private bool IsHaveDisplayedElements(DataItem parentData)
        {
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, parentData.Id, out var list))
            {
                foreach (var dataItem in list)
                {
                    //判断是否是需要显示的类型：属性
                    if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("Property")))
                    {
                        return true;
                    }
                }
            }

            // The list variable is reused for the second lookup by owner id.
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, parentData.OwnerId, out list))
            {
                foreach (var dataItem in list)
                {
                    //判断是否是需要显示的类型：属性
                    if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("Property")))
                    {
                        return true;
                    }
                }
            }
            // Returns false when neither lookup finds a Property-derived child, including when
            // both lookups fail.
            return false;
        }

    }
}
