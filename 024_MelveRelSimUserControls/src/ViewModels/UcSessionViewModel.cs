/*
 * Shows simulation sessions as a tree in a TreeDataGrid and reports selection and double-clicks to
 * listeners through events. InitData takes a flat session list, links children to parents by Pid
 * and Id, builds a single-column hierarchical source with an icon and caption per row, and selects
 * the first row. JobManager start and end notifications are moved onto the UI thread and rewrite
 * captions. The first root and the session matched by instance, context and data keys get a
 * running or finished suffix. _starting records whether a run is in progress between those
 * notifications.
 */
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Sim.DataService;
using MelveRel.Sim.Interfaces;
using MelveRel.Sim.Interfaces.Models;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GARVELIO.MelveRel.DataService;
using Binding = Avalonia.Data.Binding;
using MelveRel.Engine.SchedulingEngine.Interfaces;

namespace MelveRel.Sim.UserControls.ViewModels
{
    public class UcSessionViewModel : BaseChildViewModel, ISessionOperate
    {
        private ObservableCollection<SimulationSession> items;
        private HierarchicalTreeDataGridSource<SimulationSession> souurce;
        private SimulationSession selectedItem;
        /// <summary>
        /// Holds the flat list from the last InitData. The job handlers search it so that nested
        /// sessions are found, and Clear leaves it intact.
        /// </summary>
        private List<SimulationSession> _sessions;
        public ObservableCollection<SimulationSession> Items
        {
            get { return items; }
            set
            {
                this.RaiseAndSetIfChanged(ref items, value);
            }
        }

        public HierarchicalTreeDataGridSource<SimulationSession> Source
        {
            get { return souurce; }
            set
            {
                this.RaiseAndSetIfChanged(ref souurce, value);
            }
        }

        public SimulationSession SelectItem
        {
            get { return selectedItem; }
            set
            {
                this.RaiseAndSetIfChanged(ref selectedItem, value);
            }
        }
        /// <summary>
        /// Raised on grid selection changes, including the first selection that InitData makes.
        /// </summary>
        public event Action<SimulationSession> SelectNodeChanged;

        public event Action<SimulationSession> NodeDoubleClick;

        public event Action ClearSimulationInfo;

        /// <summary>
        /// True between a job start and the next job end. It stops the first root's caption from
        /// being rewritten on repeated start or end notifications.
        /// </summary>
        private bool _starting = false;
        public UcSessionViewModel()
        {
            JobManager.JobStartAction += JobManager_JobStartAction;
            JobManager.JobEndAction += JobManager_JobEndAction;
        }



        public void InitData(List<SimulationSession> sessions)
        {
            _sessions = sessions;
            // Roots are sessions with a blank Pid; a session whose Pid matches no Id never appears
            // in the tree.
            var root = sessions.Where(c => string.IsNullOrWhiteSpace(c.Pid)).ToList();


            Items = new ObservableCollection<SimulationSession>(root);
            foreach (var item in Items)
            {
                item.IsExpanded = true;
            }
            // Children collections are rebuilt recursively from the full list, and every
            // descendant is marked expanded like the roots.
            root.ForEach(root =>
            {
                AddChildData(root, sessions);
            });
            // The Children selector drives expansion, and IsExpanded gives each row its starting
            // expanded state.
            var source = new HierarchicalTreeDataGridSource<SimulationSession>(Items)
            {
                Columns =
                {
                    new HierarchicalExpanderColumn<SimulationSession>
                    (
                        new TemplateColumn<SimulationSession>
                        (
                            "实例",
                            new FuncDataTemplate<SimulationSession>(
                                (par, _) =>
                                {
                                    Bitmap bitmap = null;
                                    // Icons are looked up by SchemaId. A missing id or entry
                                    // leaves the image empty but keeps its 16-pixel slot.
                                    if (par != null&&par.SchemaId!=null)
                                    ImageProvider.Instance().TreeImageList.TryGetValue(par.SchemaId, out bitmap);
                                    StackPanel stackPanel = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
                                    stackPanel.Children.Add(new Image
                                    {
                                        Source = bitmap,
                                        Width = 16,
                                        Height = 16,
                                        Margin = new Avalonia.Thickness(0, 0, 5, 0)
                                    });

                                    // Text is bound to Caption by name rather than copied. Caption
                                    // changes from the job handlers can then show in the row when
                                    // the session raises change notifications.
                                    stackPanel.Children.Add(new TextBlock
                                    {
                                        [!TextBlock.TextProperty] = new Binding("Caption"),
                                        VerticalAlignment = VerticalAlignment.Center,
                                    });
                                    return stackPanel;
                                }),
                            null,
                            new GridLength(1, GridUnitType.Star)
                        ),
                        x => x.Children,
                        null,
                        x => x.IsExpanded
                    )
                }
            };
            Source = source;
            if (Source.RowSelection != null)
            {
                // The handler is attached before index 0 is selected, so the first root's
                // selection is reported through SelectItem and SelectNodeChanged.
                Source.RowSelection.SelectionChanged += SelectionChanged;
                Source.RowSelection.SelectedIndex = new IndexPath(0);
            }

        }
        private void AddChildData(SimulationSession session, ICollection<SimulationSession> sessions)
        {
            // Children are matched by a Pid equal to the parent's Id, and any existing Children
            // collection is replaced.
            var temp = sessions.Where(c => c.Pid == session.Id).ToList();
            session.Children = new ObservableCollection<SimulationSession>(temp);
            temp.ForEach(child =>
            {
                child.IsExpanded = true;
                AddChildData(child, sessions);
            });
        }
        private void SelectionChanged(object? sender, TreeSelectionModelSelectionChangedEventArgs<SimulationSession> e)
        {
            // Only a non-null selected item is passed on; clearing the selection leaves SelectItem
            // at its last value.
            if (Source?.Selection is ITreeDataGridRowSelectionModel<SimulationSession> model && model.SelectedItem != null)
            {

                SelectItem = model.SelectedItem;
                SelectNodeChanged?.Invoke(SelectItem);
            }
        }

        public void SetFocusedSession(string id)
        {
            // Only top-level Items are searched, by DataId. Setting SelectItem here neither moves
            // the grid's row selection nor raises SelectNodeChanged.
            var item = Items?.FirstOrDefault(c => c.DataId == id);

            if (item != null)
            {
                SelectItem = item;
            }
        }

        public void SelectionRowDoubleTapped(SimulationSession session)
        {

            NodeDoubleClick?.Invoke(session);
        }

        private void JobManager_JobEndAction(JobEndInfo info)
        {
            // Notifications may arrive off the UI thread. The handler re-posts itself so that
            // caption changes happen on the UI thread, then returns.
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() =>
                {
                    JobManager_JobEndAction(info);
                });
                return;
            }
            // The first root shows (结束) only if a start was seen. Captions are rebuilt from Name,
            // so suffixes replace each other rather than pile up: Run1(运行中) becomes Run1(结束).
            if (Items?.Count > 0&& _starting == true)
            {
                Items[0].Caption = Items[0].Name + "(结束)";

            }
            _starting = false;
            // A session matches only when its instance, context and data keys all equal the job
            // info's keys; with no match, no other caption changes.
            var session = _sessions?.FirstOrDefault(c => c.InstanceId == info.InstanceKey &&  c.ContextId == info.ContextKey &&  c.DataId == info.Key);
            if (session != null)
            {
                session.Caption = session.Name + "(结束)";
            }
            
        }

        private void JobManager_JobStartAction(JobStartInfo info)
        {
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() =>
                {
                    JobManager_JobStartAction(info);
                });
                return;
            }
            // Only the first start after an end marks the first root as running.
            if (Items?.Count > 0&& _starting == false)
            {
                Items[0].Caption = Items[0].Name + "(运行中)";

            }
            _starting = true;
            var session = _sessions?.FirstOrDefault(c => c.InstanceId == info.InstanceKey && c.ContextId == info.ContextKey && c.DataId == info.Key);
            if (session != null)
            {
                session.Caption =  session.Name+ "(运行中)";

            }
        }

        public void Clear()
        {
            // Only the top-level collection is cleared. _sessions still holds the sessions, so
            // later job notifications still update their captions.
            Items?.Clear();
        }

        public override void InitData(DataItem dataItem, bool readOnly)
        {
            // The panel's ID and Caption come from the data item's Id and Value.
            ID = dataItem.Id;

            Caption = dataItem.Value;
        }

        public override void OnClosed()
        {
            // Closing hides the session area on the simulation button, if one exists.
            SimoxController.Instance().SimulationButton?.SetOperateAreaVisible(OperateArea.Session, false);
        }
    }
}
