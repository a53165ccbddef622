/*
 * Shows the triggers of the selected simulation session in a two-column flat grid with a name
 * column and an activate button. The list comes from EventDic, whose key is built from the
 * session's instance, context and data ids. Pressing a row's button sends an ActivateTrigger
 * signal message on a background task. If DataCenter holds a signal for the event, the message
 * carries that signal's id, name and parameters. Closing the pane tells the toolbar that the
 * triggers area is hidden.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Sim.DataService;
using MelveRel.Sim.Interfaces;
using MelveRel.Sim.Interfaces.Models;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using ReactiveUI;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using System.Threading.Tasks;

namespace MelveRel.Sim.UserControls.ViewModels
{
    public class UcTriggerViewModel : BaseChildViewModel
    {
        ObservableCollection<SimulationEvent> items;

        public ObservableCollection<SimulationEvent> Items
        {
            get => items;
            set => this.RaiseAndSetIfChanged(ref items, value);
        }

        FlatTreeDataGridSource<SimulationEvent> souurce;
        public FlatTreeDataGridSource<SimulationEvent> Source
        {
            get => souurce; set => this.RaiseAndSetIfChanged(ref souurce, value);
        }
        /// <summary>
        /// Filled from outside this class. Keys have the form InstanceId_ContextId_DataId and must
        /// match the string built in InitData.
        /// </summary>
        public Dictionary<string, List<SimulationEvent>> EventDic { get; set; }
        /// <summary>
        /// Stays set until the next InitData call. Button clicks read it for the message sender and
        /// context.
        /// </summary>
        SimulationSession CurrentSession;
        public UcTriggerViewModel()
        {
        }
        /// <summary>
        /// 数据初始化
        /// </summary>
        /// <param name="sessionModel">当前选中会话</param>
        public void InitData(SimulationSession sessionModel)
        {
            CurrentSession = sessionModel;
            // For example, InstanceId "A", ContextId "C" and DataId "D" give the key "A_C_D". A
            // null session gives "__".
            if (EventDic != null && EventDic.TryGetValue($"{sessionModel?.InstanceId}_{sessionModel?.ContextId}_{sessionModel?.DataId}", out List<SimulationEvent> eventList))
            {
                // Each successful lookup builds a new collection and a new grid source, so Source
                // always wraps the current Items.
                Items = new ObservableCollection<SimulationEvent>(eventList);

                //处理触发器数据
                Source = new FlatTreeDataGridSource<SimulationEvent>(Items)
                {
                    Columns =
                    {
                        new TemplateColumn<SimulationEvent>("名称",
                            new FuncDataTemplate<SimulationEvent>((par, op) =>
                            {
                                var tB = new TextBlock { Text = par?.Name, Padding = new Avalonia.Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
                               
                                return tB;
                            }),
                            null,
                            width: new GridLength(1, GridUnitType.Star)),
                        new TemplateColumn<SimulationEvent>("动作",
                            new FuncDataTemplate<SimulationEvent>((par, op) =>
                            {
                                // Carries the row's event as its DataContext, which
                                // BtnAction_Click reads back when the button is pressed.
                                Button btn = new Button { DataContext = par, Content = "激活", Height = 24, FontSize = 12, MaxHeight = 24, MinHeight = 24, Margin = new Thickness(5, 0, 0, 0), Padding = new Thickness(8, 3, 8, 3), HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Center };
                                btn.Click += BtnAction_Click;
                                return btn;
                            }),
                            null,
                            width: new GridLength(80)),
                    },
                };
            }
            else
            {
                // On a miss the current list is emptied in place and Source is kept, so the grid
                // shows no rows.
                Items?.Clear();
            }
        }
        private void BtnAction_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is SimulationEvent par)
            {
                string trigger = par.Name;
                string id = par.Id;
                string key = par.DataId;
                string instanceId = par.InstanceId;
                // The event's DataId is the signal key. A known signal sends its own id, name and
                // parameters. Otherwise only DataId and the event name are sent.
                SignalData signalData = DataCenter.Instance.GetSignalById(instanceId, key);
                if (signalData != null)
                {
                    // CurrentSession is read when the task runs, not when the button is clicked.
                    Task.Run(() =>
                    {
                        SchedulingMQ.SendMessage(instanceId, new SignalMessageEventArg()
                        {
                            Sender = CurrentSession.DataId,
                            Context = CurrentSession.ContextId,
                            Message = new SignalMessage()
                            {
                                SendType = SignalSendType.ActivateTrigger,
                                Id = signalData.SignalId,
                                Name = signalData.SignalName,
                                Parameters = signalData.SignalParameters.ToArray(),
                            }
                        });
                    });
                }
                else
                {
                    Task.Run(() =>
                    {
                        SchedulingMQ.SendMessage(instanceId, new SignalMessageEventArg()
                        {
                            Sender = CurrentSession.DataId,
                            Context = CurrentSession.ContextId,
                            Message = new SignalMessage()
                            {
                                SendType = SignalSendType.ActivateTrigger,
                                Id = key,
                                Name = trigger,
                            }
                        });
                    });
                }
            }
        }

        public void Clear()
        {
            Items?.Clear();
        }
        /// <summary>
        /// This framework overload only sets ID and Caption and does not load any triggers.
        /// </summary>
        public override void InitData(DataItem dataItem, bool readOnly)
        {
            ID = dataItem.Id;
            Caption = dataItem.Value;
        }
        public override void OnClosed()
        {
            // Clears CanToggleEvent on the toolbar registered with SimoxController. If none is
            // registered, nothing happens.
            SimoxController.Instance().SimulationButton?.SetOperateAreaVisible(OperateArea.触发器, false);
        }
    }
}
