/*
 * A time-series chart window for one simulation instance, configured from a DataItem's properties
 * and fed from DataCenter runtime values. InitData builds one line series per referenced parameter
 * and sets up the axes, refresh interval and smoothing; Build then shows the window. Start,
 * Continue and external clock ticks run a polling loop that appends (time, value) points to each
 * series' collection until Pause or Stop clears the reading flag. The same point collections are
 * cleared when the window is re-shown or hidden, and are the source for the CSV and PNG exports.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Sim.Interfaces;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.VisualElements;
using ReactiveUI;
using SkiaSharp;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;

namespace MelveRel.Sim.UI.ViewModels
{
    /// <summary>
    /// Implements both the simulation lifecycle (Build/Start/Pause/Continue/Stop) and window
    /// control. OwnerWindow and CartesianChart are assigned from outside and must be set before
    /// Build, HideTimeChart or the exports run.
    /// </summary>
    public class TimeSeriesChartViewModel : ReactiveObject, ISimulationUiOperate, IUiWindowService
    {
        /// <summary>
        /// Chart-facing series list. Each entry wraps the Values collection of a matching
        /// SeriesModel, so points appended during polling show up on the chart.
        /// </summary>
        public ObservableCollection<ISeries> Series { get; set; } = [];
        private LabelVisual _chartLabelVisual;
        public TimeSeriesChartViewModel()
        {
            ExportCsvCommand = ReactiveCommand.CreateFromTask(ExportCsv);
            ExportImgCommand = ReactiveCommand.CreateFromTask(ExportImg);
        }
        /// <summary>
        /// Sets InstanceId before InitData; the polling loop later passes it to DataCenter to look
        /// up each parameter.
        /// </summary>
        public TimeSeriesChartViewModel(DataItem dataItem, string instanceId, string key) : this()
        {
            InstanceId = instanceId;
            Key = key;
            InitData(dataItem);
        }
        public CartesianChart CartesianChart { get; set; }
        public Window OwnerWindow { get; set; }

        public LabelVisual ChartLabelVisual
        {
            get => _chartLabelVisual;
            set => this.RaiseAndSetIfChanged(ref _chartLabelVisual, value);
        }
        public ObservableCollection<Axis> XAxis { get; set; }
        public ObservableCollection<Axis> YAxis { get; set; }

        private bool KeepOpenAfterTermination { get; set; }
        private double lineSmoothness { get; set; }

        /// <summary>
        /// Holds one model per plotted parameter; the polling loop, ClearData and ExportCsv all
        /// iterate it.
        /// </summary>
        private readonly ConcurrentBag<SeriesModel> _seriesModels = [];
        /// <summary>
        /// Delay in milliseconds between polls. It stays 0 unless refreshRate is set, and
        /// TryUpdateValueAsync then turns 0 into 100.
        /// </summary>
        private int _interval = 0;
        /// <summary>
        /// Keeps the polling loop running; Pause and Stop clear it, and the loop exits after its
        /// current delay ends.
        /// </summary>
        private bool _isReading = false;
        private bool _showGridXLine = true;
        private bool _showGridYLine = true;
        private string InstanceId { get; }
        public string Key { get; set; }
        public ReactiveCommand<Unit, Unit> ExportCsvCommand { get; }
        public ReactiveCommand<Unit, Unit> ExportImgCommand { get; }
        public bool Build()
        {
            ShowTimeChart();
            return true;
        }
        public void Start()
        {
            // With an external clock, an ExternalTimeChanged event calls TryUpdateValueAsync
            // when no polling loop is running; otherwise one loop is started here and its
            // task is not awaited.
            if (SimulationTime.UsedTimeKind == ClockMode.ExternalClock)
                NotificationEventHub.ExternalTimeChanged += NotificationEventHub_ExternalTimeChanged;
            else TryUpdateValueAsync();
        }


        /// <summary>
        /// Only clears the flag; points already collected stay, and Continue restarts a loop from
        /// the current run time.
        /// </summary>
        public void Pause()
        {
            _isReading = false;
        }

        public void Continue()
        {
            TryUpdateValueAsync();
        }
        /// <summary>
        /// With KeepOpenAfterTermination false, the window is cleared and hidden; the returned task
        /// is not awaited.
        /// </summary>
        public void Stop()
        {
            _isReading = false;
            if (!KeepOpenAfterTermination)
                HideTimeChart();
        }
        public void CloseWindow()
        {
            OwnerWindow.Close();
        }

        /// <summary>
        /// Reads the optional properties one by one; any property that is missing or fails to parse
        /// leaves the default. The gridX and gridY flags must be read before the axes are created,
        /// because AddXAxis and AddYAxis copy them in at that point.
        /// </summary>
        public void InitData(DataItem dataItem)
        {
            if (dataItem.TryGetDataProperty("title", out var title))
            {
                ChartLabelVisual = new LabelVisual()
                {
                    Text = title.Value,
                    TextSize = 32,
                    Paint = new SolidColorPaint(SKColors.Brown)
                };
            }

            if (dataItem.TryGetDataProperty("value", out var value) &&
                value.Value.IsGuids(out var guids))
            {
                // GUIDs that do not resolve to a DataItem in the current work are skipped, so the
                // chart can end up with fewer series than listed.
                foreach (var guid in guids)
                {
                    if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, guid, out var properyDataItem))
                        continue;

                    SeriesModel model = new(properyDataItem, []);
                    AddSeries(model);
                    _seriesModels.Add(model);
                }
            }

            if (dataItem.TryGetDataProperty("refreshRate", out var refreshRate) &&
                int.TryParse(refreshRate.Value, out var interval))
            {
                // Scales the configured rate by SimulationTime.AlternateUnits and clamps it to at
                // least 5. For example, 2 × 10 gives 20 ms, while 3 × 1 gives 3, which becomes 5.
                var newInternal = interval * SimulationTime.AlternateUnits;
                _interval = newInternal > 5 ? (int)newInternal : 5;
            }

            //是否显示格网，横轴
            if (dataItem.TryGetDataProperty("gridX", out var gridX) &&
                bool.TryParse(gridX.Value, out var showGridX))
                _showGridXLine = showGridX;

            //是否显示格网，纵轴
            if (dataItem.TryGetDataProperty("gridY", out var gridY) &&
                bool.TryParse(gridY.Value, out var showGridY))
                _showGridYLine = showGridY;

            //左侧Y轴标签名
            if (dataItem.TryGetDataProperty("yLabel", out var yLabel))
                AddYAxis(yLabel.Value);
            else AddYAxis(string.Empty);

            if (dataItem.TryGetDataProperty("keepOpenAfterTermination", out var keepOpen) &&
                bool.TryParse(keepOpen.Value, out var isKeepOpen))
                KeepOpenAfterTermination = isKeepOpen;

            if (dataItem.TryGetDataProperty("plotStyle", out var plotStyle))
            {
                // Only "Split" gives fully smoothed curves (1); any other plotStyle gives straight
                // segments (0). Series created earlier in this method are updated with the value
                // here.
                lineSmoothness = plotStyle.Value == "Split"
                                                    ? 1 : 0;
                foreach (var line in Series.OfType<LineSeries<ObservablePoint>>())
                    line.LineSmoothness = lineSmoothness;
            }
            //设置X轴标签名
            AddXAxis(GetTimeUnit());
        }

        /// <summary>
        /// Returns the X-axis label and, as a side effect, sets _timeRatio, the number of
        /// milliseconds per display unit. Without this call the polling loop records a null X.
        /// </summary>
        private string GetTimeUnit()
        {
            var (name, ratio) = SimulationTime.TimeUnit switch
            {
                TimeUnit.Hour => ("时间（h）", (double?)60 * 60 * 1000),
                TimeUnit.Min => ("时间（min）", (double?)60 * 1000),
                TimeUnit.Second => ("时间（s）", (double?)1000),
                _ => ("时间（ms）", (double?)1),
            };
            _timeRatio = ratio;
            return name;
        }

        private double? _timeRatio;
        /// <summary>
        /// GeometryFill, GeometryStroke and Fill are null, so only the line is drawn, with no point
        /// markers or area fill.
        /// </summary>
        private void AddSeries(SeriesModel seriesModel)
        {
            Series.Add(new LineSeries<ObservablePoint>
            {
                Name = seriesModel.Data.Value,
                Values = seriesModel.Values,
                LineSmoothness = lineSmoothness, //0-1 光滑程度
                GeometryFill = null,//圆点填充颜色,
                GeometryStroke = null,//圆点描边颜色
                Fill = null,//区域填充颜色
            });
        }
        private void AddXAxis(string name)
        {
            XAxis = [new Axis
            {
                Name = name,
                SeparatorsPaint = new SolidColorPaint
                {
                    StrokeThickness=0.6F,
                    Color = SKColors.Gray.WithAlpha(150)
                },
                NameTextSize = 15,
                ShowSeparatorLines = _showGridXLine//是否显示格网
            }];
        }
        private void AddYAxis(string name)
        {
            YAxis =
            [
                new Axis
                {
                    Name = name,
                    ShowSeparatorLines = _showGridYLine//是否显示格网,
                }
            ];
        }

        /// <summary>
        /// An external tick starts a loop only when none is reading. After that, the loop's own
        /// delay drives further samples until Pause or Stop.
        /// </summary>
        private void NotificationEventHub_ExternalTimeChanged(double obj)
        {
            if (!_isReading)
                TryUpdateValueAsync();
        }
        /// <summary>
        /// Each pass reads the simulation run time once and converts it to the axis unit. For
        /// example, a run time of 5400000 with TimeUnit.Hour gives 1.5. That single X value is
        /// shared by every series sampled in the same pass.
        /// </summary>
        private async Task TryUpdateValueAsync()
        {
            _isReading = true;
            if (_interval <= 0)
                _interval = 100;
            while (_isReading)
            {
                var runTime = SimulationTime.RunTime;
                var time = _timeRatio != null ? (runTime / _timeRatio) : null;
                foreach (var series in _seriesModels)
                {
                    var par = DataCenter.Instance.GetDataByParameterId(InstanceId, series.Data.Id);
                    // Parameters with no runtime value are skipped for this pass, so series can
                    // differ in point count.
                    if (par?.RuntimeValue is null) continue;
                    if (double.TryParse(par.RuntimeValue.ToString(), out var val))
                    {
                        // double.Equals treats NaN as equal to NaN, so NaN readings add no point.
                        if (val.Equals(double.NaN))
                            continue;
                        series.Values.Add(new ObservablePoint(time, val));
                        series.LastValue = val;
                    }
                }
                await Task.Delay(_interval);
            }
        }

        /// <summary>
        /// If the window is already visible, old points are cleared and the window is brought to
        /// the front. A freshly shown window keeps whatever points exist.
        /// </summary>
        private void ShowTimeChart()
        {
            if (OwnerWindow.IsVisible)
            {
                ClearData();
                OwnerWindow.Activate();
            }
            else
                OwnerWindow.Show();
        }

        /// <summary>
        /// Clears all points, waits 20 ms, then hides the window.
        /// </summary>
        public async Task HideTimeChart()
        {
            ClearData();
            await Task.Delay(20);
            OwnerWindow.Hide();
        }

        private void ClearData()
        {
            foreach (var series in _seriesModels)
                series.Values.Clear();
        }

        /// <summary>
        /// Renders the chart at its current on-screen size to a bitmap at 96 dpi and saves it as
        /// PNG. The width and height are truncated to whole pixels.
        /// </summary>
        private async Task ExportImg()
        {

            FilePickerSaveOptions options = new()
            {
                Title = "保存文件",
                FileTypeChoices =
                [
                    new("Png 文件")
                    {
                        Patterns = ["*.png"],
                    }
                ],
                DefaultExtension = "png"
            };
            //导出文件
            var result = await OwnerWindow.StorageProvider.SaveFilePickerAsync(options);
            //图表
            var chart = this.CartesianChart;
            //截图尺寸
            var pixelSize = new PixelSize((int)chart.Bounds.Width, (int)chart.Bounds.Height);
            //截图dpi
            var dpi = new Vector(96, 96);
            if (result is null)
                return;

            using var renderTarget = new RenderTargetBitmap(pixelSize, dpi);
            // Measure and Arrange lay the chart out at its current bounds before it is rendered
            // into the bitmap.
            chart.Measure(new Avalonia.Size(chart.Bounds.Width, chart.Bounds.Height));
            chart.Arrange(new Avalonia.Rect(chart.Bounds.Size));
            renderTarget.Render(chart);
            await using var fileStream = new FileStream(result.Path.LocalPath, FileMode.Create);
            renderTarget.Save(fileStream);
        }

        /// <summary>
        /// Writes a header row, then one row per point: series name, X, then Y. X is the time in
        /// the axis unit and can be empty if no ratio was set. Series appear in the bag's
        /// enumeration order.
        /// </summary>
        private async Task ExportCsv()
        {
            FilePickerSaveOptions options = new()
            {
                Title = "保存文件",
                FileTypeChoices =
                [
                    new("CSV 文件")
                    {
                        Patterns = ["*.csv"],
                    }
                ],
                DefaultExtension = "csv"
            };
            var result = await OwnerWindow.StorageProvider.SaveFilePickerAsync(options);
            if (result is null)
                return;
            await using var writer = new StreamWriter(result.Path.LocalPath);
            await writer.WriteLineAsync("名称,X,Y");
            foreach (var seriesModel in _seriesModels)
            {
                // ToList copies the points first, so a polling loop adding points during the
                // awaited writes does not change the collection being enumerated.
                foreach (var point in seriesModel.Values.ToList())
                    await writer.WriteLineAsync($"{seriesModel.Data.Value},{point.X},{point.Y}");
            }
        }

        /// <summary>
        /// Pairs the parameter's DataItem with the point collection shared with its LineSeries.
        /// Data.Id is used for the runtime lookup and Data.Value for the series name.
        /// </summary>
        private class SeriesModel
        {
            public SeriesModel(DataItem data, ObservableCollection<ObservablePoint> values)
            {
                Data = data;
                Values = values;
            }
            public DataItem Data { get; }
            public ObservableCollection<ObservablePoint> Values { get; }
            public double LastValue { get; set; }
        }
    }

    /// <summary>
    /// A plain holder for an element and two identifiers.
    /// </summary>
    internal class ElementImage
    {
        internal ElementItem Element { get; set; }
        internal string ModelId { get; set; }
        internal string ActiveId { get; set; }
    }
}
