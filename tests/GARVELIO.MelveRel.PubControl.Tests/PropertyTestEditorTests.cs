/*
 * Exercises the property test editors. An editor first gets its control from InstantiatedEditor.
 * Init then binds it to a dictionary keyed by property name: setting Value writes a
 * PropertyTestInfo into that dictionary, and InitDefaultValue reads one back. The boolean and real
 * editors are checked for their display text and for pasting into the box.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.PubControl.Legend;
using GARVELIO.MelveRel.PubControl.Legend.PropertyTestEditors;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.PubControl.Tests;

public class PropertyTestEditorTests
{
    /// <summary>
    /// Builds an integer editor in the required order, control first and Init second. It returns
    /// the dictionary the editor writes to, so tests can read it or seed it.
    /// </summary>
    private static (PropertyTestIntegerEditor Editor, Dictionary<string, PropertyTestInfo> Dic) IntegerEditor()
    {
        var dic = new Dictionary<string, PropertyTestInfo>();
        var editor = new PropertyTestIntegerEditor();
        editor.InstantiatedEditor();
        editor.Init(dic, new SchemaPropertyItem { Name = "Multiplicity", NameAs = "多重性", Control = new SchemaControl { ControlType = "IntegerEdit" } }, new List<string>());
        return (editor, dic);
    }

    [AvaloniaFact]
    public void AValueAppliesThePropertyTestAndClearingItUnappliesIt()
    {
        var (editor, dic) = IntegerEditor();
        editor.Value = "5";
        var info = dic["Multiplicity"];
        Assert.True(info.IsApply);
        Assert.Equal("5", info.PropertyValue);
        Assert.Equal(ElementClassType.integer_real, info.ElementClass);
        Assert.Equal("多重性", info.PropertyNameAs);

        // An empty value clears the applied flag on both the editor and the stored entry, while
        // the entry itself stays in the dictionary.
        editor.Value = "";
        Assert.False(editor.IsApply);
        Assert.False(dic["Multiplicity"].IsApply);
    }

    [AvaloniaFact]
    public void AStoredTestRestoresValueAndAppliedFlag()
    {
        var (editor, dic) = IntegerEditor();
        // Seeding the dictionary before InitDefaultValue is how a saved test reaches the editor,
        // which then shows it as a single display item.
        dic["Multiplicity"] = new PropertyTestInfo { PropertyName = "Multiplicity", PropertyValue = "3", IsApply = true };
        editor.InitDefaultValue();
        Assert.Equal("3", editor.Value);
        Assert.True(editor.IsApply);
        Assert.Equal("3", Assert.Single(editor.DisplayValue).Text);
    }

    [AvaloniaFact]
    public void BooleanTestShowsYesOrNo()
    {
        var editor = new PropertyTestBooleanEditor();
        Assert.Equal("是", editor.GetDisplayValue("True")[0].Text);
        // Text that is not a boolean also shows 否 rather than raising an error.
        Assert.Equal("否", editor.GetDisplayValue("not a bool")[0].Text);
    }

    [AvaloniaFact]
    public void PastingANumberIntoTheRealBoxInsertsIt()
    {
        var editor = new PropertyTestRealEditor();
        editor.InstantiatedEditor();
        var box = (TextBox)editor.EditControl;
        // The box must sit in a shown window so that TopLevel.GetTopLevel finds a clipboard for
        // it.
        new Window { Content = box }.Show();
        TopLevel.GetTopLevel(box)!.Clipboard!.SetTextAsync("2.5").Wait();
        editor.FillEditorContent("1");
        box.SelectAll();
        // Paste replaces the selected "1", so the box ends up holding exactly the clipboard text.
        box.Paste();
        Assert.Equal("2.5", box.Text);
    }
}
