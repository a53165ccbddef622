/*
 * Shows the simulation parameters of one session as a tree grid with a name and a value column,
 * lets the user edit values in place, and colors rows by validation results.
 * InitData(SimulationSession) looks up the flat parameter list in PropertyDic under an
 * "InstanceId_ContextId_DataId" key, links parents to children by Pid, builds the grid source and
 * asks the watch window to resync. Edits go from the cell editors through CelleValueChanged to
 * DataCenter on a worker task. ParameterChanged events from NotificationEventHub write runtime
 * values back into the same SimulationParameter objects. ExecuteValidate events record pass or
 * fail per "AttachedPart@DataId" in _validDic, copy it along TransportChain, and then recolor the
 * tree on the UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Sim.DataService;
using MelveRel.Sim.DataService.DataDefinition;
using MelveRel.Sim.Interfaces;
using MelveRel.Sim.Interfaces.Models;
using ReactiveUI;
using Ursa.Common;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.CommonClass;
using Avalonia.Layout;
using Avalonia.Data;
using Avalonia.Data.Converters;
using System.Diagnostics;

namespace MelveRel.Sim.UserControls.ViewModels
{
  public class UcVariableViewModel : BaseChildViewModel, IActivatableViewModel, IDisposable
  {
    #region 属性
    /// <summary>
    /// 数据列表
    /// </summary>
    private ObservableCollection<SimulationParameter> items;

    public ObservableCollection<SimulationParameter> Items
    {
      get { return items; }
      set { this.RaiseAndSetIfChanged(ref items, value); }
    }

    private HierarchicalTreeDataGridSource<SimulationParameter> souurce;

    public HierarchicalTreeDataGridSource<SimulationParameter> Source
    {
      get { return souurce; }
      set { this.RaiseAndSetIfChanged(ref souurce, value); }
    }

    /// <summary>
    /// Expression-bodied, so each read returns a new ViewModelActivator instance.
    /// </summary>
    public ViewModelActivator Activator => new ViewModelActivator();
    #endregion

    #region 命令

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ExportNewCommand { get; set; }

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ExportExistCommand { get; set; }
    public ReactiveCommand<SimulationParameter, System.Reactive.Unit> AddWatchCommand { get; set; }
    #endregion

    #region 事件区域
    public event OutputInstanceEventHandler OutputInstanceEvent;
    #endregion

    #region 变量区域    
    /// <summary>
    /// Keyed by "AttachedPart@DataId"; true means the entry passed validation. It is written by the
    /// ExecuteValidate handler, which may run off the UI thread, and read during recoloring on the
    /// UI thread. Setting TransportChain empties it.
    /// </summary>
    private readonly ConcurrentDictionary<string, bool> _validDic = new ConcurrentDictionary<string, bool>();
    #endregion

    public UcVariableViewModel()
    {
      // The hub events are static, so they keep this instance reachable until Dispose detaches
      // them.
      NotificationEventHub.ParameterChanged += NotificationEventHub_ParameterChanged;
      NotificationEventHub.ExecuteValidate += NotificationEventHub_ExecuteValidate;
      // Both export commands share BtnOutput; the flag tells OutputInstanceEvent subscribers
      // whether to export to a new target (true) or an existing one (false).
      ExportNewCommand = ReactiveCommand.Create(() => BtnOutput(true));
      ExportExistCommand = ReactiveCommand.Create(() => BtnOutput(false));
      this.AddWatchCommand = ReactiveCommand.Create<SimulationParameter>(this.AddWatch);
    }

    public void Dispose()
    {
      NotificationEventHub.ParameterChanged -= NotificationEventHub_ParameterChanged;
      NotificationEventHub.ExecuteValidate -= NotificationEventHub_ExecuteValidate;
      _messageBusSubscription?.Dispose();
    }

    #region 属性
    /// <summary>
    /// 选中的参数
    /// </summary>
    SimulationParameter _selectionParmeter { get; set; }
    /// <summary>
    /// 传送链
    /// </summary>
    public Dictionary<string, List<string>> TransportChain { set { _transportChain = value; _validDic?.Clear(); } }

    /// <summary>
    /// 参数属性字典
    /// </summary>
    public Dictionary<string, List<SimulationParameter>> PropertyDic { set { _propertyDic = value; } }
    #endregion

    #region 方法区域
    public override void InitData(DataItem dataItem, bool readOnly)
    {
      // Only the identity and caption are taken from the data item; the parameter tree is loaded
      // by the session overload.
      this.ID = dataItem.Id;
      this.Caption = dataItem.Value;
    }

    public override void OnClosed()
    {
      // Hides the property-page operate area of the simulation button when this view closes.
      SimoxController.Instance().SimulationButton?.SetOperateAreaVisible(OperateArea.属性页, false);
    }

    /// <summary>
    /// 初始化数据
    /// </summary>
    /// <param name="sessionModel"></param>
    public void InitData(SimulationSession sessionModel)
    {
      try
      {

        // A session that matches the current one on Id, ContextId and InstanceId is ignored.
        // Because this return is inside the method, the columns are not rebuilt and the watch
        // window is not resynced, so expansion state survives.
        if (_currentSession != null && _currentSession.Id == sessionModel.Id && _currentSession.ContextId == sessionModel.ContextId && _currentSession.InstanceId == sessionModel.InstanceId)
          return;
        _currentSession = sessionModel;
        // 防止数据变换后列表未情况
        Clear();
        if (_propertyDic == null || _propertyDic.Count == 0) return;
        // Example: InstanceId "I1", ContextId "C2" and DataId "D3" give the key "I1_C2_D3". On a
        // miss TryGetValue sets allParameters to null, so SyncWatchWindowAfterRestart then sends
        // nothing.
        if (_propertyDic.TryGetValue($"{sessionModel?.InstanceId}_{sessionModel?.ContextId}_{sessionModel?.DataId}", out allParameters))
        {
          // 取以及节点
          var root = allParameters.FindAll(c => string.IsNullOrWhiteSpace(c.Pid)).ToList();
          // Roots are the entries whose Pid is null or whitespace. The recursion attaches every
          // descendant, and the same objects become the rows the grid and the hub handlers update.
          root.ForEach(root => AddChildData(root, allParameters));
          Items = new ObservableCollection<SimulationParameter>(root);
        }

      }
      catch (Exception ex)
      {
        // Errors go only to the console as an error message. Column creation and the watch resync
        // below still run with whatever Items holds.
        SimoxController.Instance().ConsoleService?.WriteLine(ex.Message, MsgType.错误);
      }

      CreateColumns();
      SyncWatchWindowAfterRestart();

    }

    /// <summary>
    /// 创建列
    /// </summary>
    private void CreateColumns()
    {
      // Nothing is built while Items is null, that is, before any session has loaded rows. Each
      // call replaces Source with a new source over the current Items.
      if (Items != null)
      {
        //展开第一节点
        ExpandFirstLevel();
        // The name column is the expander column. It takes child rows from Children and binds
        // expansion to IsExpanded, so ExpandFirstLevel must run before the source is created.
        Source = new HierarchicalTreeDataGridSource<SimulationParameter>(Items)
        {
          Columns =
      {
          new HierarchicalExpanderColumn<SimulationParameter>(
              new TemplateColumn<SimulationParameter>("名称", new FuncDataTemplate<SimulationParameter?>((par,_) =>
              {
                Bitmap image = null;
                // Looks up the icon by SchemaId. A miss or a null SchemaId leaves the image null,
                // but the 16-pixel slot and margin are still laid out, so names stay aligned.
                if (par!=null&&par.SchemaId!=null)
                  ImageProvider.Instance().TreeImageList.TryGetValue(par.SchemaId,out image);
                 return new StackPanel
                 {
                   Orientation=Avalonia.Layout.Orientation.Horizontal,
                   VerticalAlignment=Avalonia.Layout.VerticalAlignment.Center,
                   Children =
                    {
                      new Image
                      {
                          Source = image,
                          Width = 16,
                          Height = 16,
                          Margin = new Thickness(0, 0, 5, 0)
                      },
                      new TextBlock {
                        [!TextBlock.TextProperty] = new Binding("DisplayName"),
                        VerticalAlignment=Avalonia.Layout.VerticalAlignment.Center
                      }
                    }
                 };
              },supportsRecycling: false), new FuncDataTemplate<SimulationParameter?>((par,_)=>
              {
                  // The name column's editing template also returns the value editor, so editing
                  // either cell writes to Value.
                  return CreateEditColumnControl(par);
                },supportsRecycling: false),    
                width: new GridLength(1, GridUnitType.Star)),
              x => x.Children,
              null,
              x=>x.IsExpanded),
          new TemplateColumn<SimulationParameter>("值", new FuncDataTemplate<SimulationParameter?>((par,_) => 
          {
             // Binds Value, CellBackgroundColor and Foreground, which FindParameterRecursive sets
             // to show validation results.
             return new TreeDataGridTextCell 
             {
               [!TreeDataGridTextCell.ValueProperty]=new Binding("Value"),
               [!TreeDataGridTextCell.BackgroundProperty] = new Binding("CellBackgroundColor"),
               [!TreeDataGridTextCell.ForegroundProperty] = new Binding("Foreground"),
               Padding = new Thickness(10, 0, 0, 0),//控制文本对齐于树形线缩进
               VerticalAlignment=Avalonia.Layout.VerticalAlignment.Center
             };
          },supportsRecycling: false),new FuncDataTemplate<SimulationParameter?>((par,_)=>   
              { 
                  return CreateEditColumnControl(par);
                },supportsRecycling: false),
          new GridLength(1, GridUnitType.Star))
        }
        };
        if (Source != null)
        {
          // A row selection model is needed because edits are applied to the parameter recorded by
          // RowSelection_SelectionChanged, not to the cell's own data.
          Source.Selection = new TreeDataGridRowSelectionModel<SimulationParameter>(Source);
          Source.RowSelection.SelectionChanged += RowSelection_SelectionChanged;
        }

      }
    }

    /// <summary>
    /// Roots are expanded and their direct children collapsed. Deeper levels keep whatever
    /// IsExpanded they already had.
    /// </summary>
    private void ExpandFirstLevel()
    {
      //展开第一节点
      foreach (var item in Items)
      {
        item.IsExpanded = true;
        if (item.Children != null)
        {
          foreach (var child in item.Children)
          {
            child.IsExpanded = false;
          }
        }
      }
    }

    /// <summary>
    /// 创建编辑控件
    /// </summary>
    /// <param name="par"></param>
    /// <returns></returns>
    private Control CreateEditColumnControl(SimulationParameter? par)
    {
      // Entries whose Type is "Boolean" get a drop-down filled from ComboBoxItems, with the
      // selected item bound to Value through CaseInsensitiveBoolConverter. All other types get a
      // text box.
      if (par?.Type == "Boolean")
      {
        var converter = new CaseInsensitiveBoolConverter();
        var com = new ComboBox()
        {
          [!ItemsControl.ItemsSourceProperty] = new Binding("ComboBoxItems"),
          [!SelectingItemsControl.SelectedItemProperty] = new Binding("Value")
          {
            Converter = converter
          },
          BorderThickness = new Thickness(0),
          Background = new SolidColorBrush(Colors.Transparent),
          HorizontalAlignment = HorizontalAlignment.Left
        };
        // A new selection is committed right away through CelleValueChanged.
        com.SelectionChanged += ComboBox_SelectionChanged;
        // Opens the list as soon as the editor is created, so one click picks the value.
        com.IsDropDownOpen = true;
        return com;
      }
      var tb = new TextBox()
      {
        [!TextBox.TextProperty] = new Binding("Value")
        {
          UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
        },
        BorderThickness = new Thickness(0),
        Background = new SolidColorBrush(Colors.Transparent),
      };
      tb.LostFocus += Tb_LostFocus;
      // Deferred at Input priority so focus and select-all run after the template has returned the
      // box and it sits in the cell.
      Dispatcher.UIThread.Post(() =>
      {
        tb.Focus(NavigationMethod.Unspecified);
        tb.SelectAll();
      }, DispatcherPriority.Input);
      return tb;
    }

    /// <summary>
    /// 添加子节点
    /// </summary>
    /// <param name="root"></param>
    /// <param name="parameters"></param>
    private void AddChildData(SimulationParameter root, ICollection<SimulationParameter> parameters)
    {
      // Scans the whole list for each node, so building the tree takes quadratic time in the
      // number of parameters. Leaves keep their existing Children value because it is assigned
      // only when matches exist.
      var children = parameters.Where(c => c.Pid == root.Id).ToList();
      if (children.Count == 0) return;//递归的终止条件
      root.Children = new ObservableCollection<SimulationParameter>(children);
      children.ForEach(child => AddChildData(child, parameters));
    }

    /// <summary>
    /// 清除
    /// </summary>
    public void Clear()
    {
      // Clears in place, which also empties the rows that the current Source shows.
      Items?.Clear();
    }

    /// <summary>
    /// 输出
    /// </summary>
    /// <param name="isNew"></param>
    private void BtnOutput(bool isNew)
    {
      // Exports only one subtree: the first entry whose Pid matches no Id in the list, such as a
      // root with an empty Pid.
      if (_propertyDic == null) return;
      var lst = new List<SimulationParameter>();
      if (_propertyDic.TryGetValue($"{_currentSession?.InstanceId}_{_currentSession?.ContextId}_{_currentSession?.DataId}", out var dataSource))
      {
        var par = dataSource.Find(o => !dataSource.Exists(a => o.Pid == a.Id));
        // The walk is depth first. Example: root R with detail D1 and child C1, and C1 with detail
        // D2, yields [R, D1, C1, D2]. Entries of other property kinds are left out.
        if (par != null) ToModel(par);
        //输出
        if (lst.Count > 0)
        {
          // The event is raised only when the list is non-empty, with isNew taken from the command
          // that was invoked.
          OutputInstanceEvent?.Invoke(lst, isNew);
        }
      }
      void ToModel(SimulationParameter model)
      {
        lst.Add(model);
        var modelDetails = dataSource.FindAll(o => o.Pid == model.Id && CommonMethods.GetPropertyKind(o) == PropertyKind.Detail);
        lst.AddRange(modelDetails);
        var children = dataSource.FindAll(o => o.Pid == model.Id && CommonMethods.GetPropertyKind(o) == PropertyKind.Child);
        foreach (var child in children)
          ToModel(child);
      }
    }



    private void AddWatch(SimulationParameter parameter)
    {
      // Sent on the ReactiveUI message bus as a (string, SimulationParameter) tuple. The string
      // names the action.
      MessageBus.Current.SendMessage((nameof(AddWatch), parameter));
    }

    public void SyncWatchWindowAfterRestart()
    {
      if (allParameters == null) return;
      // Sends the whole flat parameter list of the current session, not only the tree roots.
      MessageBus.Current.SendMessage(("SyncAllAfterRestart", allParameters));
    }


    private void RowSelection_SelectionChanged(object? sender, TreeSelectionModelSelectionChangedEventArgs<SimulationParameter> e)
    {
      var model = Source?.Selection as ITreeDataGridRowSelectionModel<SimulationParameter>;
      // Clearing the selection keeps the previously selected parameter, so later edits still go to
      // it.
      if (model?.SelectedItem != null)
      {
        _selectionParmeter = model.SelectedItem;//单选
      }
    }
    private void ComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
      if (sender is ComboBox comboBox && comboBox.SelectedItem != null)
      {
        CelleValueChanged(comboBox.SelectedItem?.ToString());
      }
    }
    private void Tb_LostFocus(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
      if (sender is TextBox textBox)
      {
        CelleValueChanged(textBox.Text);
      }
    }
    private void CelleValueChanged(string? value)
    {
      // Looks up, in the current session's list, the entry with the same Id as the selected row
      // and stores the new value there before sending it on.
      if (_propertyDic == null) return;
      var propertyCurr = _propertyDic[$"{_currentSession.InstanceId}_{_currentSession.ContextId}_{_currentSession.DataId}"].Find(o => o.Id == _selectionParmeter?.Id);
      if (propertyCurr != null)
      {
        var dataId = _selectionParmeter.DataId;
        var index = 0;
        propertyCurr.Value = value;
        // 处理多值参数
        if (propertyCurr.DataId.Contains('_'))
        {
          var splitParameterId = GeneralExtensionClass.ToListBySplit(propertyCurr.DataId, '_');
          if (splitParameterId.Length == 2)
          {
            dataId = splitParameterId[0];
            index = GeneralExtensionClass.StringToInt(splitParameterId[1]);
          }
        }
        // Runs on the thread pool so the data-center update does not block the UI. Value is read
        // when the task runs.
        System.Threading.Tasks.Task.Run(() =>
        {
          DataCenter.Instance.UpdateDataByParameterId(_currentSession.InstanceId, dataId, propertyCurr.AttachedPart, propertyCurr.Value, index, true);
        });
      }
    }

    /// <summary>
    /// 通知输出项参数设置程序
    /// </summary>
    /// <param name="instanceId"></param>
    /// <param name="datas"></param>
    private void NotificationEventHub_ParameterChanged(string instanceId, List<SceneData> datas)
    {
      // The lookup key is the instance id joined to the scene id with "_". Inside it, candidates
      // must share the parameter's id prefix and scope, where "All" on either side matches any
      // scope.
      if (_propertyDic == null) return;
      foreach (var item in datas)
      {
        if (_propertyDic.TryGetValue(instanceId + "_" + item.SceneId, out var dataSource))
        {
          foreach (var par in item.ContextParameters)
          {
            var modelDatas = dataSource.FindAll(o => o.DataId.StartsWith(par.Id) && (o.AttachedPart == par.ActionScope || o.AttachedPart == "All" || par.ActionScope == "All") && o.InstanceId == instanceId);
            foreach (var data in modelDatas)
            {
              // Keeps only an exact id or an "id_" element. Example: a parameter "P1" keeps "P1"
              // and "P1_2" but not "P10".
              if (data.DataId != par.Id && !data.DataId.StartsWith(par.Id + "_")) continue;
              if (data.IsMultiValues)
              {
                // Updates every "P_i" element and stores the joined form on the aggregate entry,
                // for example "[1, 2.5]".
                data.Value = ProcessMultiValues(par, dataSource);
              }
              else if (data.IsMultiSlots)
              {
                var multipleValues = ProcessMultiSlots(par, dataSource);
                // Index counts slots from 1. An index past the slot count leaves the value
                // unchanged, and index 0 shows all slots in brackets.
                if (data.Index > 0)
                {
                  if (data.Index <= multipleValues.Count)
                    data.Value = multipleValues[data.Index - 1];
                }
                else
                {
                  data.Value = "[" + string.Join(", ", multipleValues) + "]";
                }
              }
              else
              {
                // Element entries such as "P_1" that are neither multi-values nor multi-slots are
                // skipped here.
                if (par.Id != data.DataId) continue;
                // Real values are rounded to five decimals, so 1.2345678 becomes "1.23457". A null
                // runtime value clears Value.
                data.Value = par.Type == "Real" && par.RuntimeValue != null ? Math.Round((double)par.RuntimeValue, 5).ToString() : par.RuntimeValue?.ToString();
              }
            }
          }
        }
      }
    }

    private void NotificationEventHub_ExecuteValidate(string arg1, ExecuteMessageEventArg arg2)
    {
      if (_propertyDic == null) return;
      // The key is built from the instance id, the message context and the sender, in the same
      // form InitData uses. Events for sessions not in PropertyDic are ignored.
      _propertyDic.TryGetValue($"{arg1}_{arg2.Context}_{arg2.Sender}", out var dataSource);
      if (dataSource == null) { return; }
      // 记录数据
      foreach (var item in arg2.Message?.ParAnimationMsg!)
      {
        string dataId = item.Key;
        string? scope = null;
        if (item.Key.Contains("@"))
        {
          // Splits at the last '@'. Example: "Arm@Left@Speed" gives scope "Arm@Left" and data id
          // "Speed". Without '@' the scope stays null and any AttachedPart matches.
          dataId = item.Key.Substring(item.Key.LastIndexOf('@') + 1);
          scope = item.Key.Substring(0, item.Key.LastIndexOf('@'));
        }
        var model = dataSource.Find(o => o.DataId == dataId && (string.IsNullOrEmpty(scope) || o.AttachedPart == scope) && o.InstanceId == arg1);
        if (model != null)
        {
          // The value's string form must parse as a boolean. "True" or "true" marks a pass, and
          // anything else, including unparsable text, marks a fail.
          if (bool.TryParse(item.Value.ToString(), out var magnetStatus))
          {
            if (magnetStatus == true)
            {
              model.IsValidate = true;
            }
            else
            {
              model.IsValidate = false;
            }
          }
          else
          {
            model.IsValidate = false;
          }

          // Recorded under the entry's own AttachedPart and DataId, which is the key
          // FindParameterRecursive looks up.
          _validDic[model.AttachedPart + "@" + model.DataId] = model.IsValidate;
          // 判断是否为传送数据
          if (_transportChain.TryGetValue(model.AttachedPart + "@" + model.DataId, out var reses))
          {
            foreach (var chainedKey in reses)
            {
              _validDic[chainedKey] = model.IsValidate;
            }
          }
        }
      }
      // Brushes are changed on the UI thread: directly when already on it, otherwise by posting.
      if (Dispatcher.UIThread.CheckAccess())
      {
        FindParameterRecursive(Items);
      }
      else
      {
        Dispatcher.UIThread.Post(() => FindParameterRecursive(Items));
      }

    }

    private void FindParameterRecursive(IEnumerable<SimulationParameter> collection)
    {
      foreach (var item in collection)
      {
        string path = item.AttachedPart + "@" + item.DataId;
        // A true value colors the row green and false colors it red. Entries with no recorded
        // result keep their current colors.
        if (_validDic.TryGetValue(path, out var isIllegal))
        {
          if (isIllegal)
          {
            item.Foreground = new SolidColorBrush(Color.FromRgb(0, 92, 0));
            item.CellBackgroundColor = new SolidColorBrush(Color.FromRgb(219, 239, 212));
          }
          else
          {
            item.Foreground = new SolidColorBrush(Color.FromRgb(222, 45, 45));
            item.CellBackgroundColor = new SolidColorBrush(Color.FromRgb(252, 199, 199));
          }
        }
        if (item.Children != null && item.Children.Any())
        {
          FindParameterRecursive(item.Children);//递归根子节点
        }
      }
    }

    private string ProcessMultiValues(ContextParameter par, List<SimulationParameter> dataSource)
    {
      List<string> multipleValues = new List<string>();
      // Element i is the entry with DataId "P_{i+1}" in the parameter's ActionScope. A null
      // MultipleValues list ends the loop at once and gives "[]".
      for (int i = 0; i < par.MultipleValues?.Count; i++)
      {
        var id = par.Id + "_" + (i + 1).ToString();
        var model = dataSource.Find(o => o.DataId == id && o.AttachedPart == par.ActionScope);
        if (model != null)
        {
          Trace.WriteLine("Begin:" + string.Join(",", par.MultipleValues[i]));
          // Numbers are rounded to five decimals, for example 1.0000049 becomes "1". Non-numeric
          // values are kept as text, and elements with no matching entry are left out of the
          // result.
          model.Value = double.TryParse(par.MultipleValues[i]?.ToString(), out var res) ? Math.Round(res, 5).ToString() : par.MultipleValues[i]?.ToString();
          Trace.WriteLine("end:" + model.Value);
          multipleValues.Add(model.Value);
        }
      }
      return "[" + string.Join(", ", multipleValues) + "]";
    }

    private List<string> ProcessMultiSlots(ContextParameter par, List<SimulationParameter> dataSource)
    {
      List<string> multipleValues = new List<string>();
      // Same mapping as ProcessMultiValues but over AlternateValues. The list is returned unjoined
      // so callers can pick one slot by index.
      for (int i = 0; i < par.AlternateValues.Length; i++)
      {
        var id = par.Id + "_" + (i + 1).ToString();
        var model = dataSource.Find(o => o.DataId == id && o.AttachedPart == par.ActionScope);
        if (model != null)
        {
          model.Value = double.TryParse(par.AlternateValues[i]?.ToString(), out var res) ? Math.Round(res, 5).ToString() : par.AlternateValues[i]?.ToString();
          multipleValues.Add(model.Value);
        }
      }
      return multipleValues;
    }
    #endregion
    //------------------------变量定义-----------------
    
/// <summary>
/// 当前会话
/// </summary>
private SimulationSession _currentSession;
/// <summary>
/// 参数属性字典
/// </summary>
private Dictionary<string,List<SimulationParameter>> _propertyDic;
 /// <summary>
  /// 关联数据链
  /// </summary>
  private Dictionary<string, List<string>> _transportChain;
    /// <summary>
    /// 消息订阅者
    /// </summary>
    private readonly IDisposable _messageBusSubscription;
  /// <summary>
  /// 所有的小树型列数据
  /// </summary>
  List<SimulationParameter> allParameters;
  }
}
