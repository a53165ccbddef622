/*
 * Classifies what is dragged onto the diagram, collects a value from a modal picker while an
 * element is being created, and attaches hyperlinks to data items. GetDragInfo tries the dragged
 * text as a JSON list of tree nodes first, then the raw text payload as a ModelibEntity. Unless
 * isCreatingByCommand is set, CreatingElement opens the picker chosen by the argument's TypeID and
 * blocks until it closes. It then leaves the choice in tempValueInCreating or flags the argument
 * as cancelled. AddHyperLink reuses a matching tagged value or owned diagram, or creates a tagged
 * value, then points data's HyperlinkRef relation and Active Hyperlink property at it.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.Modelib.Common;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Threading;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using GARVELIO.MelveRel.Word;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        /// <summary>
        /// Returns the drag kind and hands the matching payload back through obj: a list of
        /// MTreeNodeEntity for tree drags, a ModelibEntity for entity drags, or null for OtherNode.
        /// For example, text holding a JSON array of two nodes gives ModelTreeMultipleNode, with
        /// obj set to that two-item list.
        /// </summary>
        public DragNodeType GetDragInfo(IDataObject data, out object obj)
        {
            //尝试获取图最常用的数据类型，如单个ModelEntity等
            obj = null;
            string jsonStr = data.GetText();
            if (!string.IsNullOrEmpty(jsonStr))
            {
                // Any parse failure, such as plain text that is not JSON, is swallowed here so
                // that the entity check below still runs.
                try
                {
                    var nodeEntity = JsonSerializer.Deserialize<List<MTreeNodeEntity>>(jsonStr);
                    // A JSON literal null deserializes to null and falls through; an empty array
                    // yields a non-null list of count 0 and is reported as ModelTreeMultipleNode.
                    if (nodeEntity != null)
                    {
                        obj = nodeEntity;
                        // Exactly one node selects the single-node kind; every other count selects
                        // the multiple kind.
                        if (nodeEntity.Count == 1)
                        {
                            return DragNodeType.ModelTreeNode;
                        }
                        else
                        {
                            return DragNodeType.ModelTreeMultipleNode;
                        }
                    }
                }
                catch { }
            }
            // Reached when there is no text, the text is not a JSON node list, or it deserializes
            // to null. The object stored under the Text format is then tested for being a
            // ModelibEntity instance.
            var modelEntity = data.Get(DataFormats.Text) as ModelibEntity;
            if (modelEntity != null)
            {
                obj = modelEntity;
                return DragNodeType.ModelEntity;
            }
            // obj is still null here.
            return DragNodeType.OtherNode;
        }

        /// <summary>
        /// 创建元素，应用于编辑图元素属性时选择图元素
        /// 并且可以直接使用，在属性编辑的文本框创建元素，然后选择元素，删除重新选择
        /// 也可用于创建至符合数据类型为Data、关系和不可创建的
        /// 在特殊情况下，需要自定义数据类型时，不使用此方法
        /// </summary>
        private void CreatingElement(CreateParamArg paramArg)
        {
            // isCreating is raised before the command check, so it stays true even when the method
            // returns early below.
            isCreating = true;

            // When creation is driven by a command, no picker is shown and tempValueInCreating
            // keeps whatever value it already had.
            if (isCreatingByCommand)
            {
                return;
            }
            // Cleared so an earlier choice never carries over. A TypeID with no matching case
            // leaves the value empty and IsCancel untouched.
            tempValueInCreating = string.Empty;

            //由于依赖的Window有顺序，为了保证程序可用性和可维护性，这些统一放到设计器里
            switch (paramArg.Param.TypeID)
            {
                // Meta-class picker, placed at the last recorded mouse position; a non-null string
                // result becomes tempValueInCreating.
                case "10000":
                    var meta = new SelectMetaClassViewModel();
                    var metaFrm = new SelectMetaClassView(meta);
                    // The dialog owner is the main window of the classic desktop lifetime, if the
                    // application runs with one.
                    var lifetime1 = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                    Window mainWindow1 = lifetime1?.MainWindow;
                    metaFrm.Position = this.MousePosition;
                    // The token source signals that the dialog has closed. The continuation
                    // cancels it, and both branches below wait for that cancel before leaving the
                    // using block.
                    using (CancellationTokenSource cts = new CancellationTokenSource())
                    {
                        //问题是主线程不再响应消息
                        if (Dispatcher.UIThread.CheckAccess())
                        {
                            // On the UI thread the dialog is posted rather than awaited, and the
                            // nested dispatcher loop below keeps handling UI messages until the
                            // token is cancelled, so the method returns only after the user has
                            // answered.
                            Dispatcher.UIThread.Post(() =>
                            {
                                metaFrm.ShowDialog<string>(mainWindow1).ContinueWith((res) =>
                                {
                                    // A null result means the dialog closed without a choice,
                                    // which marks the creation as cancelled.
                                    if (res.Result != null)
                                    {
                                        tempValueInCreating = res.Result;
                                    }
                                    else
                                    {
                                        paramArg.IsCancel = true;
                                    }
                                    cts.Cancel();
                                });
                            });
                            // Returns once cts.Cancel runs in the dialog's continuation.
                            Dispatcher.UIThread.MainLoop(cts.Token);
                        }
                        else
                        {
                            // Off the UI thread the dialog is queued to the dispatcher, and this
                            // thread spins on the token until the continuation cancels it.
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                metaFrm.ShowDialog<string>(mainWindow1).ContinueWith((res) =>
                                {
                                    if (res.Result != null)
                                    {
                                        tempValueInCreating = res.Result;
                                    }
                                    else
                                    {
                                        paramArg.IsCancel = true;
                                    }
                                    cts.Cancel();
                                });
                            });
                            while (!cts.IsCancellationRequested) ;
                        }
                    }
                    break;

                // Image file picker with single selection and one filter covering the listed image
                // extensions.
                case "10624":
                    OpenFileDialog dialog = new OpenFileDialog();
                    dialog.Title = "选择图片";
                    dialog.AllowMultiple = false;
                    //设置筛选器
                    var fileFilter = new FileDialogFilter
                    {
                        Name = "图片文件",
                        Extensions = new List<string>() { "png", "ico", "jpeg", "jpg", "bmp", "svg" }
                    };
                    dialog.Filters = new List<FileDialogFilter>() { fileFilter };
                    var lifetime2 = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                    Window mainWindow2 = lifetime2?.MainWindow;
                    // ShowAsync is opened on the UI thread and the caller waits on cts until the
                    // file dialog closes; only the first selected path is kept.
                    string[] strPath = null;
                    using (CancellationTokenSource cts = new CancellationTokenSource())
                    {
                        if (Dispatcher.UIThread.CheckAccess())
                        {
                            Dispatcher.UIThread.Post(() =>
                            {
                                dialog.ShowAsync(mainWindow2).ContinueWith((res) =>
                                {
                                    // A faulted or cancelled dialog task is treated like an empty
                                    // selection, so it ends as a cancelled creation below.
                                    strPath = res.Status == TaskStatus.RanToCompletion ? res.Result : null;
                                    cts.Cancel();
                                });
                            });
                            Dispatcher.UIThread.MainLoop(cts.Token);
                        }
                        else
                        {
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                dialog.ShowAsync(mainWindow2).ContinueWith((res) =>
                                {
                                    strPath = res.Status == TaskStatus.RanToCompletion ? res.Result : null;
                                    cts.Cancel();
                                });
                            });
                            while (!cts.IsCancellationRequested) ;
                        }
                    }
                    // A null or empty array, for example when the dialog is closed without
                    // picking, marks the creation as cancelled.
                    if (strPath != null && strPath.Length > 0)
                    {
                        tempValueInCreating = strPath[0];
                    }
                    else
                    {
                        paramArg.IsCancel = true;
                    }
                    break;

                // Project-tree picker restricted to items of the Diagram schema; its string result
                // is handled the same way as the meta-class picker's.
                case "10625":
                    var singleDiagram = new SingleSelectionViewModel();
                    singleDiagram.FilterSchemaIds = new List<string>() { "Diagram".ToSchemaId(SchemaOrigin.MelveRel) };
                    var diagramFrm = new ProjectTreeSingleSelectionView(singleDiagram);
                    diagramFrm.Title = "选择图";
                    var lifetime3 = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                    Window mainWindow3 = lifetime3?.MainWindow;
                    using (CancellationTokenSource cts = new CancellationTokenSource())
                    {
                        //问题是主线程不再响应消息
                        if (Dispatcher.UIThread.CheckAccess())
                        {
                            Dispatcher.UIThread.Post(() =>
                            {
                                diagramFrm.ShowDialog<string>(mainWindow3).ContinueWith((res) =>
                                {
                                    if (res.Result != null)
                                    {
                                        tempValueInCreating = res.Result;
                                    }
                                    else
                                    {
                                        paramArg.IsCancel = true;
                                    }
                                    cts.Cancel();
                                });
                            });
                            Dispatcher.UIThread.MainLoop(cts.Token);
                        }
                        else
                        {
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                diagramFrm.ShowDialog<string>(mainWindow3).ContinueWith((res) =>
                                {
                                    if (res.Result != null)
                                    {
                                        tempValueInCreating = res.Result;
                                    }
                                    else
                                    {
                                        paramArg.IsCancel = true;
                                    }
                                    cts.Cancel();
                                });
                            });
                            while (!cts.IsCancellationRequested) ;
                        }
                    }
                    break;

                // Same project-tree picker, restricted to the Package schema instead.
                case "10663":
                    var singlePackage = new SingleSelectionViewModel();
                    singlePackage.FilterSchemaIds = new List<string>() { "Package".ToSchemaId(SchemaOrigin.MelveRel) };
                    var packageFrm = new ProjectTreeSingleSelectionView(singlePackage);
                    packageFrm.Title = "选择包";
                    var lifetime4 = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                    Window mainWindow4 = lifetime4?.MainWindow;

                    //问题是主线程不再响应消息
                    using (CancellationTokenSource cts = new CancellationTokenSource())
                    {
                        if (Dispatcher.UIThread.CheckAccess())
                        {
                            Dispatcher.UIThread.Post(() =>
                            {
                                packageFrm.ShowDialog<string>(mainWindow4).ContinueWith((res) =>
                                {
                                    if (res.Result != null)
                                    {
                                        tempValueInCreating = res.Result;
                                    }
                                    else
                                    {
                                        paramArg.IsCancel = true;
                                    }
                                    cts.Cancel();
                                });
                            });
                            Dispatcher.UIThread.MainLoop(cts.Token);
                        }
                        else
                        {
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                packageFrm.ShowDialog<string>(mainWindow4).ContinueWith((res) =>
                                {
                                    if (res.Result != null)
                                    {
                                        tempValueInCreating = res.Result;
                                    }
                                    else
                                    {
                                        paramArg.IsCancel = true;
                                    }
                                    cts.Cancel();
                                });
                            });
                            while (!cts.IsCancellationRequested) ;
                        }
                    }


                    break;
            }
        }
        /// <summary>
        /// 添加超链接关系
        /// </summary>
        private void AddHyperLink(DataItem hyperlink, DataItem data)
        {
            // dataAdded ends up as the item the hyperlink should point at: an existing match, a
            // newly created tagged value, or null when nothing needs to change. oldData holds the
            // existing match.
            DataItem dataAdded = null;
            bool found = false;
            DataItem oldData = null;
            // If the item access service is unavailable, the lookup is skipped and a new tagged
            // value is created below.
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var iteaccess))
            {
                var hyperLinks = iteaccess.GetHyperlinks(data.Id);
                if (hyperLinks.Count > 0)
                {
                    // A match is a link whose schema is a generalization of ElementTaggedValue and
                    // whose value property equals the target's Id; the first match wins.
                    foreach (var link in hyperLinks)
                    {
                        //找到超链接
                        if (link.SchemaId.IsGeneralizationFrom("ElementTaggedValue".ToSchemaId(SchemaOrigin.MelveRel))
                            && link.TryGetDataProperty("value", out var value)
                            && value.Value == hyperlink.Id)
                        {
                            found = true;
                            oldData = link;
                            break;
                        }
                    }
                }
                if (found == false)
                {
                    // Checked only when no tagged value matched: a diagram owned by data whose Id
                    // is the target itself also counts as an existing link.
                    var diagrams = iteaccess.TryGetOwnedDiagrams(data);
                    // The null-conditional makes a null diagram list count as empty.
                    if (diagrams?.Count > 0)
                    {
                        foreach (var diagram in diagrams)
                        {
                            if (diagram.Id == hyperlink.Id)
                            {
                                found = true;
                                oldData = diagram;
                                break;
                            }
                        }
                    }
                }
            }
            if (found == false)
            {
                //先构造一个空数据，添加进去
                var dataCreate = DataCreationService.GetService<INonRelationalDataCreation>("ElementTaggedValue".ToSchemaId(SchemaOrigin.MelveRel));
                // The new tagged value is created under data; a null result stops the method with
                // nothing changed.
                var addedData = dataCreate.CreateNew(data.Id);
                if (addedData == null)
                {
                    return;
                }
                //没找到，复制一个数据
                addedData.Value = data.Value;
                // The relation from the new tagged value to the target is stored in the package
                // that owns data. Without an owning package the relation is skipped, but the
                // tagged value is still filled in.
                if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, data.Id, out var package))
                {
                    var relation = new DataRelation() { SourceId = addedData.Id, TargetId = hyperlink.Id, RelationType = ("HyperlinkRef") };
                    DataStorageService.Instance().AddRelationData(relation, package.Id);
                }
                // Storing the target Id in value lets the lookup above find this tagged value on a
                // later call with the same target, so it is reused instead of created again.
                addedData.TrySetDataPropertyValue("value", hyperlink.Id);
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(addedData);//该方法用于刷新树结点名称

                dataAdded = addedData;
            }
            else
            {
                // An existing match is applied again only when data has an Active Hyperlink
                // property whose value differs from it. If it is already active, or the property
                // is missing, dataAdded stays null and nothing below runs.
                if (data.TryGetDataProperty("Active Hyperlink", out var hyperLink) && hyperLink.Value != oldData?.Id)
                {
                    dataAdded = oldData;
                }
            }

            // Example: linking data to a target D for the first time, where D is not one of data's
            // diagrams, creates tagged value T with value D and a T to D relation. Data's
            // HyperlinkRef relation and Active Hyperlink then point at T.
            if (dataAdded != null)
            {
                //更新关系区中超连关系
                bool foundRs = false;
                // Only the first HyperlinkRef relation leaving data is retargeted; a new one is
                // added only when none is found.
                if (DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, data.Id, out var relations))
                {
                    foreach (var rel in relations)
                    {
                        if (rel.RelationType == "HyperlinkRef")
                        {
                            foundRs = true;
                            rel.TargetId = dataAdded.Id;
                            break;
                        }
                    }
                }
                if (foundRs == false)
                {
                    //构造HyperlinkRef关系
                    if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, data.Id, out var package))
                    {
                        var relation = new DataRelation() { SourceId = data.Id, TargetId = dataAdded.Id, RelationType = ("HyperlinkRef") };
                        DataStorageService.Instance().AddRelationData(relation, package.Id);
                    }
                }

                data.TrySetDataPropertyValue("Active Hyperlink", dataAdded.Id);
                // Applied after the relation and the Active Hyperlink property both point at
                // dataAdded.
                HyperlinkService.SetHyperlinkImage(dataAdded, data);
            }
        }
        /// <summary>
        /// 判断是否需要显示 显示图片数据、交互序列、并行编号、扇出、顺序
        /// </summary>
        private bool IsNeedDisplayDefaultTags(DataItem data)
        {
            // True only when the item's schema is a generalization of FlowProperty; every other
            // schema returns false.
            if (data.SchemaId.IsGeneralizationFrom("FlowProperty".ToSchemaId(SchemaOrigin.MelveRel)))
            {
                return true;
            }
            return false;
        }
    }
}
