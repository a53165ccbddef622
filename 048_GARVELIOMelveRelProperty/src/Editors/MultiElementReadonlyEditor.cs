/*
 * Shows a read-only list of referenced data items inside an ItemsControl, each as an optional icon
 * followed by its caption. GetDisplayValue splits a semicolon-separated id string, looks up each
 * id in the current work and stores display models in the shared result list. FillEditorContent
 * then builds one horizontal row per stored model, so it must run after GetDisplayValue. For ports
 * on transitions and accept-event actions, the ids come from an owned trigger instead of the
 * passed value.
 */
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.PubControl;
using Image = Avalonia.Controls.Image;

namespace GARVELIO.MelveRel.Property.Editors;

public class MultiElementReadonlyEditor : GridEditor
{
    private ItemsControl itemsControl;
    /// <summary>
    /// Filled by GetDisplayValue and read by FillEditorContent; it is cleared on each call, so
    /// every returned list is this same instance.
    /// </summary>
    private List<DisplayModel> result = [];
    
    public override void InstantiatedEditor()
    {
        // Reuses an existing control when instantiated again and exposes it as the base editor
        // control.
        itemsControl ??= new ItemsControl();
        editCtl = itemsControl;
    }
    
    public override List<DisplayModel> GetDisplayValue(object val)
    {
        result.Clear();
        var values = val?.ToString()?.ToListBySplit(';');

        // With feature 2, a Transition or AcceptEventAction whose data source type is Port
        // replaces the given ids with the "port" property of its first owned Trigger; with no
        // trigger or no such property, the given ids stay.
        if (SchemaProperty?.AdditionalFeature == 2)
        {
            if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Transition"))
                || MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AcceptEventAction")))
            {
                if (SchemaProperty.Control.DataSourceType.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                {
                    DataItem initTrigger = null;

                    if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(MainData.Id, out var result))
                    {
                        initTrigger = result.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Trigger")));
                    }

                    if (initTrigger != null && DataAccessService.GetProxy().GetService(out IDataPropertyAccess dataPropertyAccess))
                    {
                        var portProperty = dataPropertyAccess.GetDataPropertyBy(initTrigger, "port");
                        if (portProperty != null)
                        {
                            // A null property value makes values null, so nothing is displayed.
                            values = portProperty.Value?.ToListBySplit(";");
                        }
                    }
                }
            }
        }
        
        if (values != null && values.Length != 0)
        {
            // Entries of 16 characters or fewer are skipped without a lookup, and ids not found in
            // the current work are left out without error.
            foreach (var value in values)
            {
                //没有值判断
                if (value.Length <= 16)
                {
                    continue;
                }

                if (SingleApp.Instance().CurrentWork.TryGetDataItem(value, out var dataItem))
                {
                    // The caption includes the node path when IsShowFullPath is set.
                    string str = IsShowFullPath ? CommonMethod.GetNodeCaptionAndPath(dataItem.Id) : dataItem.GetCaptionOfNode();
                    result.Add(new DisplayModel
                    {
                        Icon = dataItem.SchemaId,
                        Text = str,
                        DataId = value
                    });
                }
            }
        }
        return result;
    }
    
    public override void FillEditorContent(object val)
    {
        // Ignores val and rebuilds the rows from the stored result; when the provider returns no
        // image, the row holds only the text.
        itemsControl.Items.Clear();
        foreach (var model in result)
        {
            var bmp = ImageProvider.Instance().GetImageBySchemaId(model.Icon, model.DataId);
            var stack = new StackPanel{Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center};
            if (bmp != null)
            {
                Image img = new Image{Source = bmp, Margin = new Thickness(4, 3, 0, 2)};
                stack.Children.Add(img);
            }

            TextBlock txt = new TextBlock{Text = model.Text, Margin = new Thickness(4, 2, 0, 2) };
            stack.Children.Add(txt);
            itemsControl.Items.Add(stack);
        }
    }
}
