/*
 * Exercises the custom diagram and table wizards and their property editors without showing a
 * window. The tests fill property pages from a diagram definition and drive editor controls by
 * setting values or raising focus loss, then read back the shared property dictionary. They also
 * step through a wizard by setting its step flags, check name rules on saving, and reorder
 * stereotype rows through their commands.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.UI.CustomDiagram.Editor;
using GARVELIO.MelveRel.UI.CustomDiagram.Models;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.UI.Tests;

public class CustomDiagramWizardTests
{
    [AvaloniaFact]
    public void The_table_property_page_lists_the_table_settings_with_their_editors()
    {
        var page = new UcCustomPropertyViewModel();

        page.InitData(CustomDiagramType.Table, new DiagramTable { RowElementType = new[] { "Class", "Block" }, ShowFilter = true });

        // An array setting is shown as one value joined by semicolons, while a boolean setting
        // stays a boolean.
        Assert.Equal("Class;Block", page.MainPropertyDic["RowElementType"].PropertyValue);
        Assert.Equal(true, page.MainPropertyDic["ShowFilter"].PropertyValue);
        var editors = page.DataGridPropertyDataSource.Cast<PropertyEditor>().ToList();
        var showFilter = Assert.Single(editors, e => e.Name == "ShowFilter");
        Assert.IsType<CheckBoxEditor>(showFilter);
        Assert.Equal(PropertyGroupName.GenericTable, showFilter.Group);
    }

    [AvaloniaFact]
    public void In_A_to_Z_mode_the_properties_form_one_group_sorted_by_display_name()
    {
        // The sort flag is set before InitData, so the page is built in A-to-Z mode from the
        // start.
        var page = new UcCustomPropertyViewModel { IsCheckedSort = true };

        page.InitData(CustomDiagramType.Table, new DiagramTable());

        var editors = page.DataGridPropertyDataSource.Cast<PropertyEditor>().ToList();
        Assert.NotEmpty(editors);
        Assert.All(editors, e => Assert.Equal("属性自定义", e.Group));
        // The expected order uses the current-culture comparer; another comparer could order these
        // display names differently.
        Assert.Equal(editors.Select(e => e.NameAs).OrderBy(n => n, System.StringComparer.CurrentCulture), editors.Select(e => e.NameAs));
    }

    [AvaloniaFact]
    public void A_check_box_cell_writes_its_state_into_the_property_set()
    {
        var properties = new Dictionary<string, CustomProperty>
        {
            { "ShowScope", new CustomProperty { PropertyNameAs = "显示范围", ControlType = "BooleanCheckEdit", PropertyValue = false } }
        };
        // Each editor is set up in this order: created by control type, bound to its dictionary
        // entry, given its default value, then filled with that value.
        var editor = PropertyEditorManager.Instance().GetEditorInstance("ShowScope", "BooleanCheckEdit", "");
        editor.Init(properties, "ShowScope", "BooleanCheckEdit");
        editor.InitDefaultValue();
        editor.FillEditorContent(editor.Value);

        ((CheckBox)editor.EditControl).IsChecked = true;

        // A check box writes through as soon as it is checked, with no focus change, and its
        // display value becomes one entry with the asserted text.
        Assert.Equal(true, properties["ShowScope"].PropertyValue);
        Assert.Equal("是", Assert.Single(editor.DisplayValue).Text);
    }

    [AvaloniaFact]
    public void A_real_value_typed_into_its_cell_is_written_into_the_property_set_when_the_cell_is_left()
    {
        var properties = new Dictionary<string, CustomProperty>
        {
            { "Ratio", new CustomProperty { PropertyNameAs = "比例", ControlType = "RealEdit", PropertyValue = "1.5" } }
        };
        var editor = PropertyEditorManager.Instance().GetEditorInstance("Ratio", "RealEdit", "");
        editor.Init(properties, "Ratio", "RealEdit");
        editor.InitDefaultValue();
        editor.FillEditorContent(editor.Value);
        var box = (TextBox)editor.EditControl;

        box.Text = "2.75";
        // Headless tests have no real focus moves, so LostFocus is raised by hand. Only then is
        // the typed text written, and it is stored as the string 2.75, not as a number.
        box.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Avalonia.Input.InputElement.LostFocusEvent));

        Assert.Equal("2.75", properties["Ratio"].PropertyValue);
    }

    [AvaloniaFact]
    public void An_integer_typed_into_its_cell_is_written_into_the_property_set_when_the_cell_is_left()
    {
        var properties = new Dictionary<string, CustomProperty>
        {
            { "Count", new CustomProperty { PropertyNameAs = "数量", ControlType = "IntegerEdit", PropertyValue = "1" } }
        };
        var editor = PropertyEditorManager.Instance().GetEditorInstance("Count", "IntegerEdit", "");
        editor.Init(properties, "Count", "IntegerEdit");
        editor.InitDefaultValue();
        editor.FillEditorContent(editor.Value);
        var box = (TextBox)editor.EditControl;

        box.Text = "42";
        box.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Avalonia.Input.InputElement.LostFocusEvent));

        // As with the real-number editor, the integer is written on focus loss and kept as text.
        Assert.Equal("42", properties["Count"].PropertyValue);
    }

    [AvaloniaFact]
    public void The_table_wizard_opens_on_name_and_icon_with_the_tables_caption()
    {
        var wizard = new CustomTableWizardViewModel();
        wizard.InitData(new DiagramTable { Name = "ReqTable", Caption = "需求表" });
        var steps = new List<DiagramWizardStep>();
        // The handler is attached after InitData, so only the step change caused by the next line
        // is recorded.
        wizard.DiagramWizardStepChanged = steps.Add;

        wizard.NameIconIsChecked = true;

        Assert.Equal(new[] { DiagramWizardStep.NameIcon }, steps);
        Assert.False(wizard.BtnBackIsEnabled);
        Assert.True(wizard.BtnNextIsEnabled);
        var nameIcon = Assert.IsType<UcNameIconViewModel>(wizard.UcNameIconView.DataContext);
        // The name page shows the table's caption, not its Name, together with the generic table
        // icon.
        Assert.Equal("需求表", nameIcon.CustomName);
        Assert.Equal("GenericTable.png", nameIcon.LowerPicURL);
    }

    [AvaloniaFact]
    public void The_property_step_is_the_last_one_and_loads_the_tables_properties()
    {
        var wizard = new CustomTableWizardViewModel();
        wizard.InitData(new DiagramTable { Name = "ReqTable", Caption = "需求表", ShowScope = true });
        wizard.NameIconIsChecked = true;
        var steps = new List<DiagramWizardStep>();
        wizard.DiagramWizardStepChanged = steps.Add;

        // Choosing the property step clears the name step's flag; being the last step, it enables
        // Back and disables Next.
        wizard.CustomPropertyIsChecked = true;

        Assert.Equal(new[] { DiagramWizardStep.PropertyData }, steps);
        Assert.False(wizard.NameIconIsChecked);
        Assert.True(wizard.BtnBackIsEnabled);
        Assert.False(wizard.BtnNextIsEnabled);
        var page = Assert.IsType<UcCustomPropertyViewModel>(wizard.UcPropertyView.DataContext);
        Assert.Equal(true, page.MainPropertyDic["ShowScope"].PropertyValue);
    }

    [AvaloniaFact]
    public void A_new_table_may_not_take_the_shown_name_of_a_renamed_table()
    {
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        // The current diagram mode holds a table whose Name is ReqTable and whose caption is the
        // name typed below.
        work.ChangeDiagram(new DiagramMode { DiagramItems = { new DiagramTable { Name = "ReqTable", Caption = "需求表" } } });
        var wizard = new CustomTableWizardViewModel();
        wizard.InitData(new DiagramTable());
        var nameIcon = Assert.IsType<UcNameIconViewModel>(wizard.UcNameIconView.DataContext);
        nameIcon.CustomName = "需求表";

        // Finishing is refused because the new name clashes with that caption, even though the
        // existing table's Name differs.
        Assert.False(wizard.BtnFinishSaveData());
    }

    [AvaloniaFact]
    public void A_renamed_custom_diagram_may_take_back_its_first_name()
    {
        var diagram = new DiagramObject { Name = "定制图甲", Caption = "定制图乙" };
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        // The edited diagram is itself in the diagram mode, so the name check must not count it
        // against itself for the rename to pass.
        work.ChangeDiagram(new DiagramMode { DiagramItems = { diagram } });
        var wizard = new CustomDiagramWizardViewModel();
        wizard.InitData(diagram);
        var nameIcon = Assert.IsType<UcNameIconViewModel>(wizard.UcNameIconView.DataContext);
        nameIcon.CustomName = "定制图甲";

        try
        {
            // Saving succeeds and copies the chosen name into Caption. It also writes a .cdf file
            // named after that name, which the finally block deletes.
            Assert.True(wizard.BtnFinishSaveData());
            Assert.Equal("定制图甲", diagram.Caption);
        }
        finally
        {
            File.Delete(Path.Combine(SydevikEnvironment.BaseDirectory, SydevikEnvironment.DiagramDirectory, "定制图甲.cdf"));
        }
    }

    [AvaloniaFact]
    public void Stereotype_rows_keep_their_buttons_and_order_in_step_with_the_list()
    {
        var page = new UcButtonStereotypesViewModel();
        // The private candidate list is set by reflection; the selected ids below are matched
        // against it to build the rows.
        typeof(UcButtonStereotypesViewModel).GetField("AllDataItem", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(page, new[] { "A", "B", "C" }.Select(id => new DataItem { Id = id, Value = id }).ToList());
        page.SelectedStereotypesID = new[] { "A", "B", "C" };
        Assert.True(page.IsRemoveAllEnable);

        page.SelectedStereotypeData = page.SelectedStereotypeDataSource[2];
        // A ReactiveCommand's Execute only runs once subscribed. With rows A,B,C and C selected,
        // the first move gives A,C,B and Up stays enabled; the second gives C,A,B and Up is
        // disabled at the top.
        page.UpMoveCommand.Execute().Subscribe();
        Assert.True(page.IsUpEnable);
        page.UpMoveCommand.Execute().Subscribe();
        Assert.False(page.IsUpEnable);
        page.SelectedStereotypeData = page.SelectedStereotypeDataSource[2];
        // Row 2 is now B, so removing it leaves C,A, and the selected id list follows the rows.
        page.RemoveStereotypeCommand.Execute().Subscribe();

        Assert.Equal(new[] { "C", "A" }, page.SelectedStereotypesID);
    }
}
