/*
 * Drives the simulation toolbar: it holds the enabled flags, the start/pause label and icon, and
 * the elapsed-time text that the view binds to. Each button raises a public event that outside
 * code handles. The constructor registers the instance with SimoxController as its simulation
 * button. Two helpers then switch groups of bool flags by reflecting over the public properties.
 * The start/pause button steps through a small state machine keyed on its label. A 100 ms timer
 * turns SimulationTime.RunTime into display text. Simulation status notifications start and stop
 * that timer.
 */
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Sim.DataService;
using MelveRel.Sim.Interfaces;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace MelveRel.Sim.UserControls.ViewModels
{
	public class UcToolBarViewModel : ReactiveObject, ISimulationButton
	{
		// 编译按钮
		private bool _canCompile;
		public ReactiveCommand<Unit, Unit> CompileCommand { get; }

		//启动/暂停按钮
		private IImage _startPauseImage = new Bitmap(AssetLoader.Open(new Uri("avares://MelveRel.Sim.UserControls/Assets/开始仿真.png")));
		public IImage StartPauseImage
		{
			get => _startPauseImage;
			set => this.RaiseAndSetIfChanged(ref _startPauseImage, value);
		}

		/// <summary>
		/// This label is also the state of the start/pause state machine in OnStartPause. A value
		/// other than these three labels makes the button do nothing.
		/// </summary>
		private string _startPauseName = "开始";
		public string StartPauseName
		{
			get => _startPauseName;
			set => this.RaiseAndSetIfChanged(ref _startPauseName, value);
		}

		private bool _canStartPause;
		public ReactiveCommand<Unit, Unit> StartPauseCommand { get; }

		//步进/跳步/结束/播报时间
		private bool _canStep;
		private bool _canStepSkip;
		private bool _canEnd;

		public bool CanStep
		{
			get => _canStep;
			set => this.RaiseAndSetIfChanged(ref _canStep, value);
		}
		public bool CanStepSkip
		{
			get => _canStepSkip;
			set => this.RaiseAndSetIfChanged(ref _canStepSkip, value);
		}

		private bool _canToggleWatch;
		public bool CanToggleWatch
		{
			get => _canToggleWatch;
			set => this.RaiseAndSetIfChanged(ref _canToggleWatch, value);
		}

		public ReactiveCommand<Unit, Unit> StepCommand { get; }
		public ReactiveCommand<Unit, Unit> StepSkipCommand { get; }
		public bool CanEnd
		{
			get => _canEnd;
			set => this.RaiseAndSetIfChanged(ref _canEnd, value);
		}

		private bool _canRefresh;
		public bool CanRefresh
		{
			get => _canRefresh;
			set => this.RaiseAndSetIfChanged(ref _canRefresh, value);
		}

		private bool _canSeqDiagram;
		public bool CanSeqDiagram
		{
			get => _canSeqDiagram;
			set => this.RaiseAndSetIfChanged(ref _canSeqDiagram, value);
		}
		public ReactiveCommand<Unit, Unit> EndCommand { get; }
		public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
		public ReactiveCommand<Unit, Unit> SeqDiagramCommand { get; }

		//切换控制台/会话/变量/断点/触发器
		private readonly string[] _toggleButtons = new string[] { "CanToggleSession", "CanToggleConsole", "CanToggleVariable", "CanToggleBreakpoint", "CanToggleEvent", "CanToggleAutoOpenDgms", "CanToggleWatch", "SimTimeVisible" };
		private bool _canToggleConsole;
		private bool _canToggleSession;
		private bool _canToggleVariable;
		private bool _canToggleBreakpoint;
		private bool _canToggleEvent;
		private bool _canToggleAutoOpen;
		public ReactiveCommand<Unit, Unit> ToggleConsoleCommand { get; }
		public ReactiveCommand<Unit, Unit> ToggleSessionCommand { get; }
		public ReactiveCommand<Unit, Unit> ToggleVariableCommand { get; }
		public ReactiveCommand<Unit, Unit> ToggleBreakpointCommand { get; }
		public ReactiveCommand<Unit, Unit> ToggleEventCommand { get; }
		public ReactiveCommand<Unit, Unit> ToggleWatchCommand { get; }

		//速度滑块
		private double _sliderValue = 90;
		public ReactiveCommand<double, Unit> SpeedChangedCommand { get; }

		//自动打开图表
		public ReactiveCommand<Unit, Unit> AutoOpenDgmsCommand { get; }

		/// <summary>
		/// Filled lazily by the first SetButtonState or SetButtonStateOnly call and reused after
		/// that.
		/// </summary>
		private PropertyInfo[] _propertyInfos;

		/// <summary>
		/// Fires every 100 ms on a thread-pool thread. It only runs while the simulation status is
		/// Works.
		/// </summary>
		private Timer timer = new Timer(100);

		string simTime = "00:00:00";
		bool simTimeVisible = false;
		//仿真时间播报
		public ReactiveCommand<Unit, Unit> SimulationTimeCommand { get; }

		public UcToolBarViewModel()
		{
			// Registers this instance globally so engine-side code can reach SetOperateAreaVisible
			// through ISimulationButton. A later instance replaces the earlier one.
			SimoxController.Instance().SimulationButton = this;

			CompileCommand = ReactiveCommand.CreateFromTask(OnCompile);
			StartPauseCommand = ReactiveCommand.Create(OnStartPause);
			StepCommand = ReactiveCommand.Create(OnStep);
			StepSkipCommand = ReactiveCommand.Create(OnStepSkip);
			EndCommand = ReactiveCommand.Create(OnEnd);
			RefreshCommand = ReactiveCommand.Create(OnRefresh);
			SeqDiagramCommand = ReactiveCommand.Create(OnSeqDiagram);
			ToggleConsoleCommand = ReactiveCommand.Create(OnConsoleToggle);
			ToggleSessionCommand = ReactiveCommand.Create(OnSessionToggle);
			ToggleVariableCommand = ReactiveCommand.Create(OnVariableToggle);
			ToggleBreakpointCommand = ReactiveCommand.Create(OnBreakpointToggle);
			ToggleEventCommand = ReactiveCommand.Create(OnEventToggle);
			SpeedChangedCommand = ReactiveCommand.Create<double>(OnSpeedChanged);
			AutoOpenDgmsCommand = ReactiveCommand.Create(AutoOpenDgms);

			// Flips SimTimeVisible. The timer handler checks that flag before formatting, so
			// hiding the time also stops text updates.
			SimulationTimeCommand = ReactiveCommand.Create(() =>
			{
				SimTimeVisible = !SimTimeVisible;
			});

			ToggleWatchCommand = ReactiveCommand.Create(OnWatchToggle);

			// The backing fields are set directly, so no change notifications are raised during
			// construction.
			_canToggleConsole = true;
			_canToggleSession = true;
			_canToggleVariable = true;
			_canToggleBreakpoint = true;
			_canToggleEvent = true;
			_canToggleAutoOpen = true;
			_canToggleWatch = true;

			// At startup only CanCompile is true. Every other run-state flag is set false by
			// SetButtonState.
			SetButtonState(["CanCompile"]);

			// Elapsed runs off the UI thread, so the formatted text is posted to the Avalonia
			// dispatcher before it touches the bound SimTime property.
			timer.Elapsed += (s, e) =>
			{
				if (SimTimeVisible)
				{
					TimeSpan timeSpan = TimeSpan.FromMilliseconds(SimulationTime.RunTime);
					// Hours come from the truncated TotalHours so they can go past 23. For
					// example, RunTime 3723456 ms gives 1 h, 2 min, 3 s and 456 ms, shown as
					// 01:02:03,456.
					string text = $"时间：{(int)timeSpan.TotalHours:00}:{timeSpan.Minutes:00}:{timeSpan.Seconds:00},{timeSpan.Milliseconds:000}";
					Dispatcher.UIThread.Post(() => SimTime = text);
				}
			};

			// Works starts the timer. Initialized only resets the text and leaves the timer's
			// state as it is. Every other status stops the timer.
			NotificationEventHub.SimulationStatusChanged += (status) =>
			{
				if (status == SimulationStatus.Works)
				{
					timer.Start();
				}
				else if (status == SimulationStatus.Initialized)
				{
					SimTime = "时间：00:00:00,000";
				}
				else
				{
					timer.Stop();
				}
			};
		}
		/// <summary>
		/// Sets each named run-state flag to state and every other public bool to the opposite
		/// value. This makes the list the complete set of enabled buttons. Properties of other
		/// types, SimTimeVisible and the _toggleButtons entries are skipped.
		/// </summary>
		private void SetButtonState(string[] buttons, bool state = true)
		{
			if (_propertyInfos is not { Length: > 0 })
				_propertyInfos = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
			foreach (var propertyInfo in _propertyInfos)
			{
				if (propertyInfo.Name == "SimTimeVisible")
					continue;
				if (propertyInfo.PropertyType != typeof(bool))
					continue;
				if (_toggleButtons.Contains(propertyInfo.Name))
					continue;
				// For example, ["CanCompile", "CanRefresh"] turns those two on and turns CanStep,
				// CanStepSkip, CanEnd, CanSeqDiagram and CanStartPause off.
				if (buttons.Contains(propertyInfo.Name))
					propertyInfo.SetValue(this, state);
				else
					propertyInfo.SetValue(this, !state);
			}
		}

		/// <summary>
		/// Changes only the named flags and leaves every other flag as it is. OnCompile uses this
		/// to disable the compile button without touching the rest.
		/// </summary>
		private void SetButtonStateOnly(string[] buttons, bool state = true)
		{
			if (_propertyInfos is not { Length: > 0 })
				_propertyInfos = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
			foreach (var propertyInfo in _propertyInfos)
			{
				if (propertyInfo.PropertyType != typeof(bool))
					continue;
				if (_toggleButtons.Contains(propertyInfo.Name))
					continue;
				if (buttons.Contains(propertyInfo.Name))
					propertyInfo.SetValue(this, state);
			}
		}

		#region event

		/// <summary>
		///  编译
		/// </summary>
		public event Func<Task<bool>> CompileClickEvent;
		/// <summary>
		///  开始
		/// </summary>
		public event Action StartClickEvent;
		/// <summary>
		///  暂停
		/// </summary>
		public event Action PauseClickEvent;
		/// <summary>
		///  继续
		/// </summary>
		public event Action ResumeClickEvent;
		/// <summary>
		///  步进
		/// </summary>
		public event Action StepClickEvent;
		/// <summary>
		///  跳步
		/// </summary>
		public event Action StepSkipClickEvent;
		/// <summary>
		///  结束
		/// </summary>
		public event Action FinishClickEvent;
		/// <summary>
		///  时序图
		/// </summary>
		public event Action SeqDiagramClickEvent;
		/// <summary>
		///  刷新
		/// </summary>
		public event Action RefreshClickEvent;
		/// <summary>
		///  仿真步时间
		/// </summary>
		public event Action<double> SpeedChangedEvent;

		#endregion

		private async Task OnCompile()
		{
			// Used when CompileClickEvent has no subscriber, so a click with no handler counts as
			// a failed compile.
			Task<bool> defaultTask = Task.FromResult(false);

			//编译未通过时不让点击编译按钮
			SetButtonStateOnly(["CanCompile"], false);
			bool b = await (CompileClickEvent?.Invoke() ?? defaultTask);
			// Success enables only start/pause and the sequence diagram. Failure puts the toolbar
			// back to compile-only.
			if (b)
				SetButtonState(["CanStartPause", "CanSeqDiagram"]);
			else
				SetButtonState(["CanCompile"]);
		}

		private void OnStartPause()
		{
			// Start goes to Pause, Pause goes to Resume, and Resume goes back to Pause. Only the
			// paused state enables Step and StepSkip. The label and icon change before the event
			// is raised.
			if (_startPauseName == "开始")
			{
				StartPauseImage = new Bitmap(AssetLoader.Open(new Uri("avares://MelveRel.Sim.UserControls/Assets/暂停仿真.png")));
				StartPauseName = "暂停";
				SetButtonState(["CanStartPause", "CanEnd", "CanSeqDiagram"]);
				StartClickEvent?.Invoke();
			}
			else if (_startPauseName == "暂停")
			{
				StartPauseImage = new Bitmap(AssetLoader.Open(new Uri("avares://MelveRel.Sim.UserControls/Assets/继续仿真.png")));
				StartPauseName = "继续";
				SetButtonState(["CanStartPause", "CanEnd", "CanStep", "CanStepSkip", "CanSeqDiagram"]);
				PauseClickEvent?.Invoke();
			}
			else if (_startPauseName == "继续")
			{
				StartPauseImage = new Bitmap(AssetLoader.Open(new Uri("avares://MelveRel.Sim.UserControls/Assets/暂停仿真.png")));
				StartPauseName = "暂停";
				SetButtonState(["CanStartPause", "CanEnd", "CanSeqDiagram"]);
				ResumeClickEvent?.Invoke();
			}
		}

		private void OnStep()
		{
			StepClickEvent?.Invoke();
		}
		private void OnStepSkip()
		{
			StepSkipClickEvent?.Invoke();
		}

		/// <summary>
		/// Puts the start/pause button back to its initial label and icon and enables only compile
		/// and refresh, so a new run needs a fresh compile.
		/// </summary>
		private void OnEnd()
		{
			StartPauseImage = new Bitmap(AssetLoader.Open(new Uri("avares://MelveRel.Sim.UserControls/Assets/开始仿真.png")));
			StartPauseName = "开始";
			SetButtonState(["CanCompile", "CanRefresh"]);
			FinishClickEvent?.Invoke();
		}

		private void OnRefresh()
		{
			RefreshClickEvent?.Invoke();
		}

		private void OnSeqDiagram()
		{
			SeqDiagramClickEvent?.Invoke();
		}

		public event Action<bool> ConsoleWindowsEvent;
		public event Action<bool> SessionWindowsEvent;
		public event Action<bool> BreakpointWindowsEvent;
		public event Action<bool> VarsWindowsEvent;
		public event Action<bool> TriggersWindowsEvent;

		public event Action<bool> WatchClickEvent;

		/// <summary>
		/// The toggle handlers forward the current value of their flag and never flip it
		/// themselves. Flags change through bindings or SetOperateAreaVisible.
		/// </summary>
		private void OnConsoleToggle()
		{
			ConsoleWindowsEvent?.Invoke(CanToggleConsole);
		}

		private void OnSessionToggle()
		{
			SessionWindowsEvent?.Invoke(CanToggleSession);
		}

		private void OnVariableToggle()
		{
			VarsWindowsEvent?.Invoke(CanToggleVariable);
		}

		private void OnBreakpointToggle()
		{
			BreakpointWindowsEvent?.Invoke(CanToggleBreakpoint);
		}

		private void OnEventToggle()
		{
			TriggersWindowsEvent?.Invoke(CanToggleEvent);
		}

		private void OnSpeedChanged(double speed)
		{
			SpeedChangedEvent?.Invoke(speed);
		}

		private void OnWatchToggle()
		{
			WatchClickEvent?.Invoke(CanToggleWatch);
		}

		public event Action<bool> AutoOpenDgmsEvent;
		private void AutoOpenDgms()
		{
			AutoOpenDgmsEvent?.Invoke(CanToggleAutoOpenDgms);
		}

		/// <summary>
		/// Outside code calls this to sync a toggle flag with a pane's real visibility. An area
		/// with no matching case is ignored, and CanToggleAutoOpenDgms has no case.
		/// </summary>
		public void SetOperateAreaVisible(OperateArea operateArea, bool visible)
		{
			switch (operateArea)
			{
				case OperateArea.控制台:
					CanToggleConsole = visible;
					break;
				case OperateArea.会话:
					CanToggleSession = visible;
					break;
				case OperateArea.变量:
					CanToggleVariable = visible;
					break;
				case OperateArea.断点:
					CanToggleBreakpoint = visible;
					break;
				case OperateArea.触发器:
					CanToggleEvent = visible;
					break;
				case OperateArea.监视:
					CanToggleWatch = visible;
					break;
			}
		}

		#region propertys

		public bool CanCompile
		{
			get => _canCompile;
			set => this.RaiseAndSetIfChanged(ref _canCompile, value);
		}

		public double SliderValue
		{
			get => _sliderValue;
			set => this.RaiseAndSetIfChanged(ref _sliderValue, value);
		}

		public bool CanStartPause
		{
			get => _canStartPause;
			set => this.RaiseAndSetIfChanged(ref _canStartPause, value);
		}


		public bool CanToggleConsole
		{
			get => _canToggleConsole;
			set => this.RaiseAndSetIfChanged(ref _canToggleConsole, value);
		}
		public bool CanToggleSession
		{
			get => _canToggleSession;
			set => this.RaiseAndSetIfChanged(ref _canToggleSession, value);
		}
		public bool CanToggleVariable
		{
			get => _canToggleVariable;
			set => this.RaiseAndSetIfChanged(ref _canToggleVariable, value);
		}
		public bool CanToggleBreakpoint
		{
			get => _canToggleBreakpoint;
			set => this.RaiseAndSetIfChanged(ref _canToggleBreakpoint, value);
		}
		public bool CanToggleEvent
		{
			get => _canToggleEvent;
			set => this.RaiseAndSetIfChanged(ref _canToggleEvent, value);
		}
		public bool CanToggleAutoOpenDgms
		{
			get => _canToggleAutoOpen;
			set => this.RaiseAndSetIfChanged(ref _canToggleAutoOpen, value);
		}
		public string SimTime
		{
			get => simTime;
			set => this.RaiseAndSetIfChanged(ref simTime, value);
		}

		public bool SimTimeVisible
		{
			get => simTimeVisible;
			set => this.RaiseAndSetIfChanged(ref simTimeVisible, value);
		}
		#endregion
	}
}
