/*
 * Adds the follow-up model items a new state needs once its diagram shape exists. The state's type
 * flags decide the path. An orthogonal state gets two regions and a composite state gets one. A
 * submachine state blocks on a modal state-machine picker and links the state to the chosen
 * machine and its diagram. Separately, a state dropped onto an element whose TypeID is neither
 * null nor "2400" gets a new region under its owner and is reattached to it. That owner is then
 * marked composite.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;


namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public class StateCreation : NonRelationalDataCreation
    {
        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {
            StateType stateType = data.GetStateType();
            string typeId = ((IShape)element)?.AttachElem?.TypeID;
            // A null TypeID, whether from a non-shape element or a shape with no attached element,
            // skips reattachment.
            if (typeId != null && typeId != "2400")
            {
                // The region is owned by the new state's owner, not by the state, so the state is
                // placed into it.
                var region = DataCreationService.GetService<INonRelationalDataCreation>(SchemaOrigin.Original.ToSchemaId("Region")).CreateNew(data.OwnerId);
                // The shape is attached to the first element item of the new region at its current
                // scene position.
                if (region.TryGetAllElementItems(out var items))
                {
                    ((IShape)element)?.SetAttachID(items[0].Id, element.GetScenePos(), true);
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(region.OwnerId, out var state))
                    {
                        // The owner now holds a region, so it is switched from simple to
                        // composite.
                        state.TrySetDataPropertyValue("isSimple", false.ToString());
                        state.TrySetDataPropertyValue("isComposite", true.ToString());
                    }
                }
            }
            // Orthogonal is tested before composite. A type carrying both flags therefore gets two
            // regions, not three.
            if ((stateType & StateType.Orthogonal) == StateType.Orthogonal)
            {
                DataCreationService.GetService<INonRelationalDataCreation>(SchemaOrigin.Original.ToSchemaId("Region")).CreateNew(data.Id);
                DataCreationService.GetService<INonRelationalDataCreation>(SchemaOrigin.Original.ToSchemaId("Region")).CreateNew(data.Id);
            }
            else if((stateType& StateType.Compostite)==StateType.Compostite)
            {
                DataCreationService.GetService<INonRelationalDataCreation>(SchemaOrigin.Original.ToSchemaId("Region")).CreateNew(data.Id);
            }
            else if ((stateType & StateType.Submachine) == StateType.Submachine)
            {
                // The picker lists only items of the StateMachine schema.
                SingleSelectionViewModel viewModel = new SingleSelectionViewModel();
                viewModel.FilterSchemaIds = new List<string>() { SchemaOrigin.Original.ToSchemaId("StateMachine") };
                ProjectTreeSingleSelectionView frm = new ProjectTreeSingleSelectionView(viewModel);
                frm.Title = "选择状态机";
                var lifetime = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                Avalonia.Controls.Window? mainWindow = lifetime?.MainWindow;
                var returnId = string.Empty;
                //不想开一个新线程，通过控制事件循环来让方法阻塞
                using (System.Threading.CancellationTokenSource loop = new System.Threading.CancellationTokenSource())
                {
                    // Off the UI thread no dialog is shown, returnId stays empty, and the state
                    // falls through to the simple branch below.
                    if (Dispatcher.UIThread.CheckAccess())
                    {
                        // Posting defers the dialog until MainLoop below starts pumping messages.
                        // The continuation then cancels the token, which ends that loop and lets
                        // this method continue.
                        Dispatcher.UIThread.Post(() =>
                        {
                           
                            frm.ShowDialog<string>(mainWindow).ContinueWith(t => { 
                                // A dismissed dialog yields null, which leaves returnId empty.
                                if (t.Result!=null)
                                {
                                    returnId = t.Result;
                                
                                }
                                loop.Cancel();
                            });
                        });

                        // 进入消息循环（会“阻塞”在这里，但仍处理输入消息）
                        Dispatcher.UIThread.MainLoop(loop.Token);
                    }
                }

                if (!string.IsNullOrEmpty(returnId))
                {

                    data.TrySetDataPropertyValue("submachine", returnId);
                    // The tree node and the shape's property, name and hyperlink display are
                    // refreshed after the submachine reference is stored.
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(data);
                    element.RefreshMapElement(MapRefreshFirstType.Property | MapRefreshFirstType.Name | MapRefreshFirstType.ActiveHyperlink, default, new PropertyItem("",OperType.Update));

                    DataItem? machine = null;
                   
                    // The first child of the chosen machine whose schema resolves to a custom
                    // diagram becomes the hyperlink target. Later diagrams are ignored.
                    if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(returnId, out var machines))
                    {
                        
                        foreach(var item in machines)
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(item.SchemaId, out var info))
                            {
                                machine = item;
                                break;
                            }
                        }
    
                    }


                    if (machine != null)
                    {
                        data.TrySetDataPropertyValue("Active Hyperlink",machine.Id);
                        HyperlinkService.SetHyperlinkImage(machine, data);
                    }

                }
                else
                {
                    // With no machine chosen, the state reverts to a plain simple state and its
                    // tree icon is refreshed.
                    data.TrySetDataPropertyValue("isSimple", true.ToString());
                    data.TrySetDataPropertyValue("isSubmachineState", false.ToString());
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeImage(data);
                }
                // This runs only on the submachine path, whether or not a machine was chosen.
                ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Same);
            }
        }
        /// <summary>
        /// Reads the four state-kind properties from the item. Each out flag starts false and stays
        /// false when its property is absent or its text does not parse as a boolean. For example,
        /// "True" gives true, while "yes" or an empty value gives false.
        /// </summary>
        void GetStateProperty(DataItem dataItem,out bool simpleState, out bool compositeState, out bool orthogonalState, out bool submachineState)
        {
            simpleState = false;
            compositeState = false;
            orthogonalState = false;
            submachineState = false;
            if (dataItem.TryGetDataProperty("isSimple", out var isSimpleProerty))
            {
                bool.TryParse(isSimpleProerty.Value, out simpleState);
            }
            if (dataItem.TryGetDataProperty("isComposite", out var isCompositeProerty))
            {
                bool.TryParse(isCompositeProerty.Value, out compositeState);
            }
            if (dataItem.TryGetDataProperty("isOrthogonal", out var isOrthogonalProerty))
            {
                bool.TryParse(isOrthogonalProerty.Value, out orthogonalState);
            }
            if (dataItem.TryGetDataProperty("isSubmachineState", out var isSubmachineStateProerty))
            {
                bool.TryParse(isSubmachineStateProerty.Value, out submachineState);
            }
        }
    }
}
