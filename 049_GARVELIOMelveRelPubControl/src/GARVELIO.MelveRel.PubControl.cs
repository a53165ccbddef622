/*
 * Implements Avalonia property-grid cell editors that read and write entries of a shared
 * dictionary of CustomPropertyInfo keyed by property name. GridBaseEditor holds the name,
 * dictionary and current value, and each subclass builds its own control in InstantiatedEditor and
 * pushes user edits back through the Value setter. That setter writes into the dictionary entry,
 * refreshes DisplayValue and raises EditorValueChanged. PropertyCellEditingTemplateSeletor fills
 * an editor from its Value and returns that editor's control when a cell enters editing. Init must
 * run before anything that reads the name or dictionary, and InstantiatedEditor must run before
 * FillEditorContent or Build. CustomPropertyConst supplies default adornment property definitions
 * whose keys and values match the combo-box choices.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.PubControl
{
    /// <summary>
    /// Shows the value as text with a "..." button that opens a modal color picker; on OK the
    /// chosen Color object, not a string, becomes Value.
    /// </summary>
    public class ColorSelectEditor : GridBaseEditor
    {
        private Grid grid;
        private TextBlock textBlock;
        private Button button;
        public override void InstantiatedEditor()
        {
            // A star column holds the text, and a fixed 26-pixel column matches the button width.
            grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));

            textBlock = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(textBlock, 0);
            grid.Children.Add(textBlock);

            button = new Button
            {
                Content = "...",
                Width = 26,
                Padding = new Avalonia.Thickness(0),
            };
            Grid.SetColumn(button, 1);
            grid.Children.Add(button);
            button.Click += Button_Click;

            // Each call builds a new grid and new children, so handlers are attached to fresh
            // controls rather than added twice to the same ones.
            editCtl = grid;
            // The position is recorded from pressed events that bubble up to the grid; until one
            // arrives, MousePosition keeps its default value.
            editCtl.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, RoutingStrategies.Bubble);
        }
        public override void FillEditorContent(object val)
        {
            try
            {
                // Exceptions are written to the console and not rethrown; a null value leaves the
                // text empty.
                textBlock.Text = val?.ToString();
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        public override List<AdornmentDisplayModel> GetDisplayValue(object val)
        {
            // One entry whose Text is the value's string, or null when the value is null.
            List<AdornmentDisplayModel> list = new List<AdornmentDisplayModel>
            {
                new AdornmentDisplayModel{ Text = val?.ToString() }
            };
            return list;
        }
        /// <summary>
        /// Screen position returned by ClampPopupPosition and used as the dialog's Position.
        /// </summary>
        PixelPoint MousePosition;

        /// <summary>
        /// 鼠标点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnPointerPressed(object sender, PointerPressedEventArgs e)
        {
            // The point is taken relative to the editor and converted to screen pixels; it is then
            // passed with 420 and 500 to ClampPopupPosition, whose result is kept.
            Avalonia.Point pointInGrid = e.GetPosition(editCtl);
            // 将坐标转换为屏幕坐标
            Avalonia.PixelPoint screenPoint = editCtl.PointToScreen(pointInGrid);
            MousePosition = GARVELIO.MelveRel.CommonClass.PopupWindowClass.ClampPopupPosition(editCtl, screenPoint, 420, 500);
        }
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ColorSelectEditorViewModel vm = new ColorSelectEditorViewModel();
                Color selectedColor = Colors.Black;
                if (newValue != null)
                {
                    // Because selectedColor is an out argument, a failed parse leaves whatever
                    // TryParse assigns, not necessarily black; a string such as "#FF0000" parses
                    // to red.
                    Color.TryParse(newValue?.ToString(), out selectedColor);
                }
                ColorSelectEditorView view = new ColorSelectEditorView(vm) { MinHeight = 500, MinWidth = 400, Title = "选择颜色", Position = MousePosition };
                // Subscribed before InitDefaultColor so that, if that call raises
                // DefaultColorChanged, the view is already listening.
                vm.DefaultColorChanged += view.SetColorViewDefaultValue;
                vm.InitDefaultColor(selectedColor);
                // The dialog is owned by the desktop main window, or by none when the lifetime is
                // not a classic desktop one; any result other than OK leaves Value untouched.
                if (await view.ShowDialog<Ursa.Controls.DialogResult>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow) == Ursa.Controls.DialogResult.OK)
                {
                    _ = vm.SelectedColor;
                    // Going through the Value setter writes the color into the dictionary entry
                    // and raises EditorValueChanged.
                    Value = vm.SelectedColor;
                }
            }
            catch (Exception ex)
            {
                // Errors are caught here because an exception escaping an async void handler would
                // be rethrown on the UI synchronization context.
                Console.WriteLine("图元样式颜色选择编辑器异常:" + ex.Message);
            }
        }
    }
    /// <summary>
    /// Drop-down editor whose choices are chosen from the property name and loaded on first fill;
    /// the selected item's string becomes Value.
    /// </summary>
    public class ComboSelectEditor : GridBaseEditor
    {
        private ComboBox comboBox;
        /// <summary>
        /// True while FillEditorContent sets the selection, so that programmatic changes are not
        /// written back as edits.
        /// </summary>
        private bool isInit;
        public override void InstantiatedEditor()
        {
            // The control and its handler are created only once and reused on later calls.
            if (comboBox == null)
            {
                comboBox = new ComboBox();
                comboBox.HorizontalAlignment = HorizontalAlignment.Stretch;
                comboBox.SelectionChanged += ComboBox_SelectionChanged;
            }
            editCtl = comboBox;
        }
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the selection change raised by FillEditorContent setting SelectedItem.
            if (isInit)
            {
                return;
            }
            if (sender is ComboBox comboBox)
            {
                // Enum items are stored as their name string, so Value is always a string here.
                Value = comboBox.SelectedItem.ToString();
            }
        }
        public override List<AdornmentDisplayModel> GetDisplayValue(object val)
        {
            List<AdornmentDisplayModel> list = new List<AdornmentDisplayModel>
            {
                new AdornmentDisplayModel{ Text = val?.ToString() }
            };
            return list;
        }

        public override void FillEditorContent(object val)
        {
            isInit = true;
            // Items load lazily on the first fill and are never reloaded; the name is fixed by
            // Init beforehand.
            if (comboBox.Items.Count == 0)
            {
                SetComboBoxItems();
            }
            comboBox.SelectedItem = val?.ToString();
            // The list opens as soon as the cell enters editing, so one click shows the choices.
            comboBox.IsDropDownOpen = true;
            isInit = false;
        }
        private void SetComboBoxItems()
        {
            // The exact-name switch and the substring checks below both add items, so one name can
            // draw items from several sources; Contains keeps earlier entries from repeating.
            comboBox.Items.Clear();
            List<string> list = null;
            // Exact names pick a fixed string list; for example "ColumnSortingMode" yields
            // Ascending, Descending and Custom.
            switch (name)
            {
                case "LegendLocation":
                    list = new List<string> { "Top-Left Corner", "Above Column Header", "Do Not Display" };
                    break;
                case "Direction":
                    list = new List<string> { "Row to column", "Column to row", "Both" };
                    break;
                case "ColumnOwnerDisplayMode":
                case "RowOwnerDisplayMode":
                    list = new List<string> { "Compact tree", "Hidden", "Full qualified name", "Complete tree" };
                    break;
                case "ColumnTextDirection":
                    list = new List<string> { "Vertical", "Horizontal" };
                    break;
                case "RowSortingMode":
                case "ColumnSortingMode":
                    list = new List<string> { "Ascending", "Descending", "Custom" };
                    break;
                case "ShowElement":
                    list = new List<string> { "All", "With relations", "Winthout relations", "Columns without relations", "Row without relations" };
                    break;
                case "Layout":
                    list = new List<string> { "Tree", "Radial" };
                    break;
                case "UseFill":
                    list = new List<string> { "Same as Target", "True", "False" };
                    break;
                case "RepresentAs":
                    list = new List<string> { "Square Shape", "Rectangular Shape", "Line", "Extended Line" };
                    break;
            }
            if (list != null)
            {
                foreach (var t in list)
                {
                    if (!comboBox.Items.Contains(t))
                    {
                        comboBox.Items.Add(t);
                    }
                }
            }
            // name must be non-null here because Contains is called on it; any name containing
            // "VisibleStyle" gets every value of that enum as boxed enum items, not strings.
            if (name.Contains("VisibleStyle"))
            {
                foreach (var t in Enum.GetValues(typeof(global::MelveRel.DiagramMap.Core.Common.StereotypeVisibleStyle)))
                {
                    if (!comboBox.Items.Contains(t))
                    {
                        comboBox.Items.Add(t);
                    }
                }
            }
            if (name.Contains("LineType"))
            {
                foreach (var t in Enum.GetValues(typeof(global::MelveRel.DiagramMap.Core.Common.LineType)))
                {
                    if (!comboBox.Items.Contains(t))
                    {
                        comboBox.Items.Add(t);
                    }
                }
            }
            if (name.Contains("FillMode"))
            {
                foreach (var t in Enum.GetValues(typeof(global::MelveRel.DiagramMap.Core.Common.FillPattern.RegionFillMode)))
                {
                    if (!comboBox.Items.Contains(t))
                    {
                        comboBox.Items.Add(t);
                    }
                }
            }
            if (name.Contains("FontStyle"))
            {
                foreach (var t in Enum.GetValues(typeof(FontStyle)))
                {
                    if (!comboBox.Items.Contains(t))
                    {
                        comboBox.Items.Add(t);
                    }
                }
            }
            if (name.Contains("DashStyle"))
            {
                // These two strings are added without the Contains check used above.
                comboBox.Items.Add("虚线");
                comboBox.Items.Add("实线");
            }
        }
    }
    /// <summary>
    /// 表格编辑项基类
    /// </summary>
    public abstract class GridBaseEditor: ReactiveObject
    {
        /// <summary>
        /// 属性集合字典
        /// </summary>
        public Dictionary<string, CustomPropertyInfo> MainDataDic;
        /// <summary>
        /// 添加事件 当前编辑项的值改变时触发
        /// </summary>
        public event Action<string, object> EditorValueChanged;
        /// <summary>
        /// 主数据项
        /// </summary>
        public DataItem MainDataItem;
        /// <summary>
        /// Backing fields for state kept per property row.
        /// </summary>
        protected string oldValue;
        protected string group;
        /// <summary>
        /// 默认显示的文本
        /// </summary>
        protected List<AdornmentDisplayModel> displayValue;
        /// <summary>
        /// The getter recomputes the list from newValue on every read and overwrites the field
        /// without notifying.
        /// </summary>
        public List<AdornmentDisplayModel> DisplayValue
        {
            get {
                displayValue = GetDisplayValue(newValue);
                return displayValue;
            }
            // SetValue assigns a new list each time, so the reference comparison always sees a
            // change and raises PropertyChanged, which makes bindings re-read the getter.
            set => this.RaiseAndSetIfChanged(ref displayValue, value);
        }
        protected bool isApply;
        /// <summary>
        /// 是否应用属性值
        /// </summary>
        public bool IsApply
        {
            get
            {
                return isApply;
            }
            set => this.RaiseAndSetIfChanged(ref isApply, value);
        }
        /// <summary>
        /// 分组名称
        /// </summary>
        public string Group
        {
            get
            {
                return group;
            }
            set
            {
                group = value;
            }
        }
        /// <summary>
        /// Plain auto-property with no logic in this class.
        /// </summary>
        public int GroupIndex { get; set; }
        protected string name;
        /// <summary>
        /// 属性名称
        /// </summary>
        public string Name
        {
            // Set only by Init; Key returns the same name.
            get
            {
                return name;
            }
        }

        protected string _nameAs;
        /// <summary>
        /// 属性显示名称
        /// </summary>
        public string NameAs
        {
            get
            {
                // The getter reads PropertyNameAs from the dictionary, returning null when the
                // name is not a key, and does not read _nameAs.
                return GetDisplayNameAs();
            }
            set
            {
                _nameAs = value;
            }
        }
        /// <summary>
        /// 属性键值
        /// </summary>
        public string Key
        {
            get
            {
                return name;
            }
        }
        protected object newValue;
        /// <summary>
        /// 新属性值
        /// </summary>
        public object Value
        {
            get
            {
                return newValue;
            }
            // Order matters: the dictionary and display are updated first, so EditorValueChanged
            // listeners see the stored value; there is no equality check, so setting the same
            // value raises the event again.
            set
            {
                newValue = value;
                SetValue();
                EditorValueChanged?.Invoke(name, newValue);
            }
        }

        protected string _controlType;
        /// <summary>
        /// 控件类型
        /// </summary>
        public string ControlType
        {
            get
            {
                return _controlType;
            }
            set
            {
                _controlType = value;
            }
        }
        /// <summary>
        /// Set by each subclass's InstantiatedEditor and stays null until then.
        /// </summary>
        protected Control editCtl;
        /// <summary>
        /// 编辑项控件
        /// </summary>
        public Control EditControl
        {
            get { return editCtl; }
        }
        /// <summary>
        /// 初始化编辑项控件
        /// </summary>
        public abstract void InstantiatedEditor();
        /// <summary>
        /// 初始默认属性值
        /// </summary>
        public virtual void InitDefaultValue()
        {
            // For the "owner" property whose item has the fixed owner id checked here, the value
            // is forced to an empty string; MainDataItem is read only when the name is "owner", so
            // it must be set in that case.
            if (name == "owner" && MainDataItem.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")
            {
                newValue = "";
                return;
            }
            // A missing key or a null entry leaves newValue unchanged.
            if (MainDataDic.TryGetValue(name, out var cusInfo))
            {
                if (cusInfo != null)
                {
                    newValue = cusInfo.PropertyValue;
                }
            }
        }
        /// <summary>
        /// 属性值验证 验证新值是否合法
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public virtual bool Validate(object val)
        {
            // Accepts every value; subclasses shown here do not override it.
            return true;
        }
        /// <summary>
        /// 更改新属性值
        /// </summary>
        public virtual bool TrySetValue()
        {
            // "Applied Stereotype" is not written back; both paths report success.
            if (Name == "Applied Stereotype")
            {
                return true;
            }
            SetValue();
            return true;
        }

        /// <summary>
        /// 初始化属性值
        /// </summary>
        /// <param name="dataDic">属性集合字典</param>
        /// <param name="propertyName">属性名称</param>
        /// <param name="controlType">控件类型</param>
        public void Init(Dictionary<string, CustomPropertyInfo> dataDic, string propertyName, string controlType)
        {
            // The controlType argument is not stored.
            MainDataDic = dataDic;
            name = propertyName;
        }
        /// <summary>
        /// 设置属性值并更改显示文本
        /// </summary>
        public virtual void SetValue()
        {
            // Only names present in the dictionary are written; otherwise neither the value nor
            // the display is updated.
            if (MainDataDic.Keys.Contains(name))
            {
                MainDataDic[name].PropertyValue = newValue;
                DisplayValue = GetDisplayValue(newValue);
            }
        }
        /// <summary>
        /// 设置显示文本
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public abstract List<AdornmentDisplayModel> GetDisplayValue(object val);

        /// <summary>
        /// 填充编辑器属性值
        /// </summary>
        /// <param name="val"></param>
        public abstract void FillEditorContent(object val);

        /// <summary>
        /// Backs NameAs.
        /// </summary>
        private string GetDisplayNameAs()
        {
            if (MainDataDic.Keys.Contains(name))
            {
                return MainDataDic[name].PropertyNameAs;
            }
            return null;
        }
    }
    /// <summary>
    /// 图例展示模型
    /// </summary>
    public class AdornmentDisplayModel : ReactiveObject
    {
        /// <summary>
        /// 图标
        /// </summary>
        public string Icon { get; set; }
        /// <summary>
        /// 文本
        /// </summary>
        public string Text
        {
            get => text;
            set => this.RaiseAndSetIfChanged(ref text, value);
        }
        private string text;
        /// <summary>
        /// 数据ID
        /// </summary>
        public string DataId { get; set; }
    }
    /// <summary>
    /// Digits-only text box whose text, as a string, becomes Value when Enter is pressed or focus
    /// is lost.
    /// </summary>
    public class IntegerEditor : GridBaseEditor
    {
        private TextBox textBox;
        public override void InstantiatedEditor()
        {
            // The control and its four handlers are attached only once.
            if (textBox == null)
            {
                textBox = new TextBox();
                textBox.PastingFromClipboard += IntegerTextBox_Pasting;
                // The handler is registered with Tunnel routing so it runs before the TextBox
                // inserts the text, letting Handled block the character.
                textBox.AddHandler(InputElement.TextInputEvent, IntegerTextBox_TextInput, RoutingStrategies.Tunnel);
                textBox.KeyDown += TextBox_KeyDown;
                textBox.LostFocus += TextBox_LostFocus;
            }
            editCtl = textBox;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var box = sender as TextBox;
            // Deletions do not raise TextInput, so the box can be cleared; losing focus then sets
            // Value to an empty string.
            Value = box?.Text;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var box = sender as TextBox;
            if (box != null)
            {
                // Both the logical and physical key must be Enter, so the numeric-keypad Enter,
                // whose physical key differs, does not commit.
                if (e.Key == Avalonia.Input.Key.Enter && e.PhysicalKey == Avalonia.Input.PhysicalKey.Enter)
                {
                    Value = box?.Text;
                    return;
                }
            }

        }
        public override List<AdornmentDisplayModel> GetDisplayValue(object val)
        {
            List<AdornmentDisplayModel> list = new List<AdornmentDisplayModel>
            {
                new AdornmentDisplayModel{ Text = val?.ToString() }
            };
            return list;
        }
        private void IntegerTextBox_TextInput(object sender, TextInputEventArgs e)
        {
            // Typing "7" passes, while "a" or "-" is blocked, so negative numbers cannot be
            // entered.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private async void IntegerTextBox_Pasting(object sender, RoutedEventArgs e)
        {
            // The default paste is blocked; the clipboard text is inserted only if it is all
            // digits.
            e.Handled = true;
            // Handled was set before this await because once the method yields, the routed event
            // has finished and a later change could not stop the default paste.
            var clipboard = TopLevel.GetTopLevel(textBox)?.Clipboard;
            string text = clipboard == null ? null : await clipboard.GetTextAsync();
            // A missing clipboard or top level means nothing is pasted; "123" is inserted, while
            // "12a" is rejected whole.
            if (text != null && IsTextAllowed(text))
            {
                // Replaces the selection, or inserts at the caret when nothing is selected.
                textBox.SelectedText = text;
            }
        }

        private static bool IsTextAllowed(string text)
        {
            // Empty or null text counts as not allowed.
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            // The pattern finds any non-digit run, so the text passes only when every character is
            // 0–9.
            Regex regex = new Regex("[^0-9]+");
            return !regex.IsMatch(text);
        }
        public override void FillEditorContent(object val)
        {
            textBox.Text = val?.ToString();
        }
    }
    /// <summary>
    /// Same layout as the color editor, but Value holds a LineStyleInfo object that is edited in a
    /// modal line-style dialog.
    /// </summary>
    public class LineStyleEditor : GridBaseEditor
    {
        private Grid grid;
        private TextBlock textBlock;
        private Button button;

        public override void InstantiatedEditor()
        {
            grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));

            textBlock = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(textBlock, 0);
            grid.Children.Add(textBlock);

            button = new Button
            {
                Content = "...",
                Width = 26,
                Padding = new Avalonia.Thickness(0),
            };
            Grid.SetColumn(button, 1);
            grid.Children.Add(button);
            button.Click += Button_Click;

            editCtl = grid;
            editCtl.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, RoutingStrategies.Bubble);
        }
        public override List<AdornmentDisplayModel> GetDisplayValue(object val)
        {
            // A LineStyleInfo shows its LineStyleName; any other value falls back to its string.
            if (val is LineStyleInfo style)
            {
                List<AdornmentDisplayModel> list = new List<AdornmentDisplayModel>
                {
                    new AdornmentDisplayModel{ Text = style.LineStyleName }
                };
                return list;
            }
            else
            {
                List<AdornmentDisplayModel> list = new List<AdornmentDisplayModel>
                {
                    new AdornmentDisplayModel{ Text = val?.ToString() }
                };
                return list;
            }
        }

        public override void FillEditorContent(object val)
        {
            // Uses ToString rather than LineStyleName as GetDisplayValue does.
            textBlock.Text = val?.ToString();
        }
        PixelPoint MousePosition;

        /// <summary>
        /// 鼠标点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnPointerPressed(object sender, PointerPressedEventArgs e)
        {
            // Same conversion as in ColorSelectEditor: position relative to the editor, converted
            // to screen pixels, then passed with 420 and 500 to ClampPopupPosition.
            Avalonia.Point pointInGrid = e.GetPosition(editCtl);
           // 将坐标转换为屏幕坐标
            Avalonia.PixelPoint screenPoint = editCtl.PointToScreen(pointInGrid);
            MousePosition = GARVELIO.MelveRel.CommonClass.PopupWindowClass.ClampPopupPosition(editCtl,screenPoint, 420, 500);
        }
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // Value must be null or a LineStyleInfo, since any other type makes the cast throw;
            // null starts from a new LineStyleInfo.
            var lineStyle = (LineStyleInfo)Value;
            if(lineStyle== null)
            {
                lineStyle= new LineStyleInfo();
            }
            Legend.Views.LineStyleView aboutWindow = new Legend.Views.LineStyleView();
            Legend.ViewModels.LineStyleViewModel viewModel = new Legend.ViewModels.LineStyleViewModel();
            viewModel.LineStyleInfo = lineStyle;
            // LineStyleInfo is assigned before InitData, so initialization sees the current style.
            viewModel.InitData();
            aboutWindow.DataContext = viewModel;

            if (await aboutWindow.ShowDialog<Ursa.Controls.DialogResult>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow) == Ursa.Controls.DialogResult.OK)
            {
                // Only an OK result stores the view model's style through the Value setter.
                Value= viewModel.LineStyleInfo;
            }
        }
    }
    /// <summary>
    /// Chooses the editing template for property cells: any GridBaseEditor matches.
    /// </summary>
    public class PropertyCellEditingTemplateSeletor : IDataTemplate
    {
        public bool Match(object data)
        {
            if (data == null)
            {
                return false;
            }
            return data is GridBaseEditor;
        }

        public Control Build(object data)
        {
           // Build returns the editor's own control instance rather than a new one, so
           // InstantiatedEditor must have run; a control can have only one visual parent at a
           // time.
           GridBaseEditor current = (GridBaseEditor)data;
            // Refilled on every build, so the cell always starts from the current Value.
            current.FillEditorContent(current.Value);
            return current.EditControl;
        }
    }
    /// <summary>
    /// The same eight adornment definitions as a keyed dictionary and as an ordered list; each
    /// holds separate CustomPropertyInfo instances, so changing one does not affect the other.
    /// </summary>
    public class CustomPropertyConst
    {
        public static Dictionary<string, CustomPropertyInfo> AdornmentDic = new Dictionary<string, CustomPropertyInfo>
        {
            { "UseFill", new CustomPropertyInfo{ PropertyNameAs = "使用填充",ControlType = "ComboBoxEdit", GroupName = PropertyGroupName.Adornment,PropertyValue= "Same as Target"} },
            { "FillColor", new CustomPropertyInfo{ PropertyNameAs = "填充色",ControlType = "ColorSelectEdit", GroupName = PropertyGroupName.Adornment} },
            { "BackgroundColor", new CustomPropertyInfo{ PropertyNameAs = "背景色",ControlType = "ColorSelectEdit", GroupName = PropertyGroupName.Adornment} },
            { "PenColor", new CustomPropertyInfo{ PropertyNameAs = "边框色",ControlType = "ColorSelectEdit", GroupName = PropertyGroupName.Adornment} },
            { "TextColor", new CustomPropertyInfo{ PropertyNameAs = "文本色",ControlType = "ColorSelectEdit", GroupName = PropertyGroupName.Adornment} },
            { "LineWidth", new CustomPropertyInfo{ PropertyNameAs = "线宽",ControlType = "IntegerEdit", GroupName = PropertyGroupName.Adornment} },
            { "LineStyleInfo", new CustomPropertyInfo{ PropertyNameAs = "线类型",ControlType = "LineStyleEdit", GroupName = PropertyGroupName.Adornment} },
            { "RepresentAs", new CustomPropertyInfo{ PropertyNameAs = "表示形式",ControlType = "ComboBoxEdit", GroupName = PropertyGroupName.Adornment,PropertyValue= "Square Shape"} },
        };
        public static List<Tuple<string, CustomPropertyInfo>> AdornmentList = new List<Tuple<string, CustomPropertyInfo>>
        {
            new Tuple<string,CustomPropertyInfo>("UseFill", new CustomPropertyInfo(){ PropertyNameAs = "使用填充",ControlType = "ComboBoxEdit", GroupName = PropertyGroupName.Adornment,PropertyValue= "Same as Target"}),
            new Tuple<string,CustomPropertyInfo>("FillColor", new CustomPropertyInfo{ PropertyNameAs = "填充色",ControlType = "ColorSelectEdit", GroupName = PropertyGroupName.Adornment}),
            new Tuple<string,CustomPropertyInfo>("BackgroundColor", new CustomPropertyInfo{ PropertyNameAs = "背景色",ControlType = "ColorSelectEdit", GroupName = PropertyGroupName.Adornment}),
            new Tuple<string,CustomPropertyInfo>("PenColor" ,new CustomPropertyInfo{ PropertyNameAs = "边框色",ControlType = "ColorSelectEdit", GroupName = PropertyGroupName.Adornment}),
            new Tuple<string,CustomPropertyInfo>("TextColor", new CustomPropertyInfo{ PropertyNameAs = "文本色",ControlType = "ColorSelectEdit", GroupName = PropertyGroupName.Adornment}),
            new Tuple<string,CustomPropertyInfo>("LineWidth", new CustomPropertyInfo{ PropertyNameAs = "线宽",ControlType = "IntegerEdit", GroupName = PropertyGroupName.Adornment}),
            new Tuple<string,CustomPropertyInfo>("LineStyleInfo", new CustomPropertyInfo{ PropertyNameAs = "线类型",ControlType = "LineStyleEdit", GroupName = PropertyGroupName.Adornment}),
            new Tuple<string,CustomPropertyInfo>("RepresentAs", new CustomPropertyInfo{ PropertyNameAs = "表示形式",ControlType = "ComboBoxEdit", GroupName = PropertyGroupName.Adornment,PropertyValue= "Square Shape"}),
        };
    }
    /// <summary>
    /// PropertyValue holds whatever an editor stored: a string, a Color or a LineStyleInfo in the
    /// code shown.
    /// </summary>
    [Serializable]
    public class CustomPropertyInfo
    {
        public string PropertyNameAs { get; set; }
        public string GroupName { get; set; }
        public string ControlType { get; set; }
        public object PropertyValue { get; set; }
    }
    public class PropertyGroupName
    {
        /// <summary>
        /// Public static and mutable; used as the GroupName of every default definition above.
        /// </summary>
        public static string Adornment = "图例样式";
    }
}
