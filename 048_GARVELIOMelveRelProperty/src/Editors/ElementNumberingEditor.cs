/*
 * Shows a numbering value as read-only text beside a "..." button that opens a modal
 * ElementNumberingEditView. The view model's filter is set to FMEAItem, SafetyAnalysisItem or
 * AbstractRequirement, depending on which of these MainData derives from. On OK, the editor reads
 * the property back from MainData, refreshes its row and copies the value into Value. The dialog
 * runs inside a command transaction that is closed in finally.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Ursa.Controls;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Modelib;
using GARVELIO.MelveRel.PubControl.ReqIdEdit.ReqIdView;
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.PubControl.ReqIdEdit.ReqIdViewModel;
using MelveRel.AppFrame.Core.Extends;

namespace GARVELIO.MelveRel.Property.Editors
{
    /// <summary>
    /// 自定义编号类型的属性编辑器
    /// </summary>
    public class ElementNumberingEditor : GridEditor
    {
        private Grid grid;
        private TextBlock textBlock;
        private Button button;

        public override void InstantiatedEditor()
        {
            grid = new Grid();
            // The text takes the remaining width and the button gets a fixed 40-pixel column.
            grid.ColumnDefinitions.Add(new ColumnDefinition(20, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(40, GridUnitType.Pixel));

            textBlock = new TextBlock() { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(textBlock, 0);
            grid.Children.Add(textBlock);

            button = new Button() { Content = "...", Width = 40d };
            Grid.SetColumn(button, 1);
            grid.Children.Add(button);

            button.Click += Button_Click;

            this.editCtl = grid;
        }
        /// <summary>
        /// 填充编辑器内容
        /// </summary>
        /// <param name="val"></param>
        public override void FillEditorContent(object val)
        {
            // A null val leaves whatever text is already shown.
            if (val != null)
            {
                this.textBlock.Text = val.ToString();
            }
        }
        /// <summary>
        /// 获取展示值
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public override List<DisplayModel> GetDisplayValue(object val)
        {
            return new List<DisplayModel>
            {
                new DisplayModel()
                {
                    Text = val?.ToString()
                }
            };

        }
        private async void Button_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            try
            {
                var vm = new ElementNumberingEditViewModel();
                vm.SchemaProperty = this.SchemaProperty;
                // The checks run in order, so data deriving from FMEAItem gets that filter even if
                // it also derives from SafetyAnalysisItem.
                if (CustomizationExtend.IsGeneralizationFrom(this.MainData.SchemaId, CustomizationExtend.ToSchemaId("FMEAItem"), false, false))
                {
                    vm.FilterSchemaId = CustomizationExtend.ToSchemaId("FMEAItem");//只创建失效类型的目标
                }
                else if (CustomizationExtend.IsGeneralizationFrom(this.MainData.SchemaId, CustomizationExtend.ToSchemaId("SafetyAnalysisItem"), false, false))
                {
                    vm.FilterSchemaId = CustomizationExtend.ToSchemaId("SafetyAnalysisItem");//只创建安全类型的目标
                }
                else
                {
                    vm.FilterSchemaId = CustomizationExtend.ToSchemaId("AbstractRequirement");
                }
                vm.InitData(this.MainData.Id);
                var view = new ElementNumberingEditView(vm);
                // This is null when the application does not use a classic desktop lifetime.
                var window = (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                WholeCommandService.Instance().BeginTransactionCommandSet("需求ID设置");
                try
                {
                    var result = await view.ShowDialog<DialogResult>(window);
                    if (result == DialogResult.OK)
                    {
                        // The value is read back from MainData, not from the view model, because
                        // the dialog works on the data item by its id.
                        this.MainData.TryGetDataProperty(this.SchemaProperty.Name, out var dp);
                        GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(dp.SchemaId, this.MainData);
                        this.Value = dp.Value;
                    }
                }
                finally
                {
                    // Closed on OK, cancel and error.
                    WholeCommandService.Instance().EndTransactionCommandSet("");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the dialog, is only written to the console,
                // and Value keeps its previous content.
                Console.WriteLine("自定义编号编辑器设置异常:" + ex.Message);
            }

        }
    }
}
