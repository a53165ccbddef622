/*
 * Creates collaboration uses and makes the user pick the Collaboration they are typed by. Both
 * CreateNew and CreateNewByToolbutton call the base creation first and then SetTypeProperty. That
 * method shows a modal project-tree picker filtered to Collaboration items and writes the chosen
 * id to the "type" property. Only CreateNew also links the new item as the "representation" of an
 * owner whose schema derives from Class.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using System.Collections.Generic;
using System.Threading;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public  class CollaborationUseCreation: NonRelationalDataCreation
    {
       

        public override DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.自动)
        {
            // The item must exist before the picker runs, because the chosen type is written onto
            // it.
            var data = base.CreateNew(ownerId, name);
            SetTypeProperty(data);
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(ownerId, out DataItem ownerdata))
            {
                // Owners whose schema does not derive from Class are left unchanged; otherwise
                // their "representation" property receives the new item's id.
                if (ownerdata.SchemaId.IsGeneralizationFrom(MetaClassConst.Class.ToSchemaId()))
                {
                    ownerdata.TrySetDataPropertyValue("representation", data.Id);
                }
            }
            return data;
        }

        public override DataItem CreateNewByToolbutton(string ownerId, ToolBarButton toolBarButton, params string[] additionalSters)
        {
            // Toolbar creation sets the type but never touches the owner's representation.
            var data = base.CreateNewByToolbutton(ownerId, toolBarButton, additionalSters);
            SetTypeProperty(data);
            return data;
        }

        /// <summary>
        /// 必输入的属性赋值
        /// </summary>
        /// <param name="data"></param>
        private void SetTypeProperty(DataItem data)
        {
            // This method waits on the picker by posting it and running a nested dispatcher loop
            // until the continuation cancels cts. When it is not called on the UI thread, no
            // picker is shown.
            SingleSelectionViewModel ssViewModel = new SingleSelectionViewModel();
            ssViewModel.FilterSchemaIds = new List<string>() { "Collaboration".ToSchemaId() };
            ProjectTreeSingleSelectionView projectTreeSingleSelectionView1 = new ProjectTreeSingleSelectionView(ssViewModel);
            projectTreeSingleSelectionView1.Title = "选择协作";

            IClassicDesktopStyleApplicationLifetime? desktop = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            var owner = desktop?.MainWindow;
            string result = null;
            using var cts = new CancellationTokenSource();
            if (Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() =>
                {
                    projectTreeSingleSelectionView1.ShowDialog<string>(owner).ContinueWith(t =>
                    {
                        if (t.Result != null)
                        {
                            result = t.Result;
                        }
                        cts.Cancel();
                    });
                });
                Dispatcher.UIThread.MainLoop(cts.Token);
            }
            // Only a confirmed choice updates "type" and the tree node; a cancelled picker leaves
            // the item without a type.
            if (result != null)
            {
                data.TrySetDataPropertyValue("type", result);
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(data);
            }
        }
    }
}
