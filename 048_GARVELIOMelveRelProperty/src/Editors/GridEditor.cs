/*
 * Backs a single property row in an editable property grid by holding one property's value for a
 * model item, producing its display text and saving edits back into the model. Subclasses build
 * the edit control in InstantiatedEditor, and that must run before Init or ReadOnly, because both
 * set the control's IsEnabled. Init then supplies the item, property and schema. InitDefaultValue
 * or SetDefaultValue loads the starting value. Assigning Value validates and saves the new value
 * inside one command transaction. After a successful save it refreshes tagged-value displays and
 * notifies listeners.
 */
using Ursa.Controls;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.Language;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Layout;
using Avalonia.Controls.Primitives;
using System.Runtime.CompilerServices;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Modelib;
using GARVELIO.MelveRel.Property.PropertyValueTrigger;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.Editors;

public abstract class GridEditor : ReactiveObject
{
    public Models.SysCell TableColumnCell { get; set; }

    public Action<Models.SysCell, Object> TableEditorValueChanged;

    /// <summary>
    /// Raised after every successful save, with the edited item and its schema property.
    /// </summary>
    public Action<DataItem,SchemaPropertyItem> PropertyChanged;

    /// <summary>
    /// Recomputed on each read from DisplayValue, so it always reflects the current value.
    /// </summary>
    public string TipContent
    {
        get
        {
            return GetTipContent(DisplayValue);
        }
    }
    /// <summary>
    /// String form of the value before the last save; it is passed to the refresh service as the
    /// previous value.
    /// </summary>
    protected string oldValue;

    protected string group;

    protected string name;

    /// <summary>
    /// 模型数据
    /// </summary>
    public DataItem MainData = null;

    /// <summary>
    /// The getter rebuilds the list from newValue on every read, so a list assigned through the
    /// setter is replaced on the next get.
    /// </summary>
    public List<DisplayModel> DisplayValue //显示文本
    {
        get
        {
            displayValue = GetDisplayValue(newValue);
            return displayValue;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref displayValue, value);
        }
    }
    protected object newValue;//真实值

    protected List<DisplayModel> displayValue;

    public string Group { get => group; set => group = value; }

    public int GroupIndex
    {
        get;
        set;
    }

    protected Control editCtl;

    /// <summary>
    /// 是否只读
    /// </summary>
    private bool readOnly;
    /// <summary>
    /// Needs the edit control to exist, so it must not be set before InstantiatedEditor has run.
    /// </summary>
    public bool ReadOnly
    {
        get => readOnly;
        set
        {
            readOnly = value;
            editCtl.IsEnabled = !readOnly;
        }
    }

    protected SchemaPropertyItem _schemaProperty;
    protected DataProperty dataProperty;
    public DataItem PropertyGroupData = null; //设置总list

    public bool IsShowFullPath;

    /// <summary>
    /// Shows the schema's display name when a schema is set; Key keeps returning the raw schema
    /// name.
    /// </summary>
    public string Name //值名称
    {
        get
        {
            if (_schemaProperty != null)
                return _schemaProperty.NameAs;
            return name;
        }
    }
    public string Key
    {
        get
        {
            return name;
        }
    }

    /// <summary>
    /// Assigning a value runs validation, then the model write inside a transaction, then the
    /// display refresh and notifications.
    /// </summary>
    public object Value
    {
        get
        {
            return newValue;
        }
        set
        {
            if (value != null && oldValue != null && oldValue.Equals(value) && BooleanEquals(oldValue, value))
                return;
            // Assigning null to an editor that already holds null does nothing: no transaction and
            // no events.
            if (newValue == null && value == null)
                return;//都为null也不进行值修改
            // A value rejected by Validate leaves both stored values unchanged and opens no
            // transaction.
            if (!Validate(value))
                return;

            // The previous value must be captured before newValue is overwritten, because it is
            // reported to the refresh service below.
            oldValue = newValue?.ToString();
            newValue = value;
            // Groups the model write and the refreshes it triggers into one command set, labelled
            // with the property's display name.
            WholeCommandService.Instance().BeginTransactionCommandSet("属性:" + this.SchemaProperty?.NameAs + "修改");
            if (TrySetValue()) //修改的属性值保存成功，才触发更新事件
            {
                    // Tagged-value displays are refreshed only for properties not used purely as
                    // display controls and in the first property state.
                    if (SchemaProperty.Control.SpecPurpose != SpecPurpose.ShowControlSpecPurpose && SchemaProperty.State == PropertyState.PropertyState_0)
                    {
                        if (ExtendMethodService.GetTaggedValueStyle(MainData) == TaggedValueStyle.ProductTaggedValue)
                        {
                            // The item's stored property is matched by schema id; if none matches,
                            // no map refresh happens.
                            DataProperty curPro = MainData.DataProperties.Find(o => o.SchemaId == SchemaProperty.Id);
                            if (curPro != null)
                            {
                                // A non-null value with a resolvable tagged value updates the map
                                // entry; otherwise, including when the value was cleared to null,
                                // the entry is deleted.
                                if (newValue != null && ExtendMethodService.TryGetTaggedValue(newValue.ToString(), this.SchemaProperty, out string taggedValue))
                                    ExtendMethodService.RefreshMapElement(MainData, MapRefreshFirstType.ProductTaggedValue, MapRefreshSecondType.ChangeProductTaggedValue, new global::MelveRel.DiagramMap.Core.Common.PropertyItem(curPro.Id, newValue?.ToString(), taggedValue));
                                else
                                    ExtendMethodService.RefreshMapElement(MainData, MapRefreshFirstType.ProductTaggedValue, MapRefreshSecondType.ChangeProductTaggedValue, new global::MelveRel.DiagramMap.Core.Common.PropertyItem(curPro.Id, "", "", global::MelveRel.DiagramMap.Core.Common.OperType.Delete));
                            }
                        }
                        else if (ExtendMethodService.GetTaggedValueStyle(MainData) == TaggedValueStyle.ElementTaggedValue)
                        {
                            if (MainData.SchemaId.IsGeneralizationFrom("Property".ToSchemaId()))
                                ProductTreeServiceProxyer.Instance().ModifyTreeNode(MainData);
                            // Header tagged values are refreshed for every element type except
                            // those generalised from LegendItem, Frame or Allocate.
                            if (!MainData.SchemaId.IsGeneralizationFrom("LegendItem".ToSchemaId())
                                && !MainData.SchemaId.IsGeneralizationFrom("Frame".ToSchemaId())
                                && !MainData.SchemaId.IsGeneralizationFrom("Allocate".ToSchemaId()))
                                ExtendMethodService.RefreshTaggedValueInHeader(MainData, dataProperty, global::MelveRel.DiagramMap.Core.Common.OperType.Update);
                        }
                        else
                        {
                            ExtendMethodService.RefreshTaggedValueInHeader(MainData,null, global::MelveRel.DiagramMap.Core.Common.OperType.Delete);
                        }
                    }
                    PropertyChanged?.Invoke(MainData, SchemaProperty);
                    PropertyRefreshService.Instance().PropertyValueChanged(MainData, dataProperty, newValue?.ToString(), oldValue);
            }
            // Runs whenever a transaction was begun, whether or not TrySetValue reported success.
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }
    }

    public SchemaPropertyItem SchemaProperty { get => _schemaProperty; private set => _schemaProperty = value; }
    public Control EditControl
    {
        get { return editCtl; }
    }

    public string ControlType { get; internal set; }

    public object TagData { get => tagData; set => tagData = value; }

    protected object tagData;

    public abstract void InstantiatedEditor();

    public abstract List<DisplayModel> GetDisplayValue(object val);

    public abstract void FillEditorContent(object val);

    public virtual void CreateNewInstance()
    { }

    /// <summary>
    /// When the key is "owner" and the owner id equals one fixed id, the value starts as an empty
    /// string and is not read from the model. Otherwise the real value is read through the
    /// data-property service.
    /// </summary>
    public virtual void InitDefaultValue()
    {
        if (name == "owner" && ((DataProperty)MainData).OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")
        {
            newValue = "";
            return;
        }
        // If the service cannot be obtained, newValue keeps whatever it held before.
        if(DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess dataPropertyHandler))
        {
            newValue = dataPropertyHandler.GetRealValueOfProperty(MainData, SchemaProperty);
        }
    }

    public virtual bool Validate(object val)
    {
        return true;
    }

    /// <summary>
    /// Every path returns true. Writes are skipped for "Applied Stereotype" and for display-only
    /// controls. All other values are stored as strings, with null stored as an empty string.
    /// </summary>
    public virtual bool TrySetValue()
    {
        if (_schemaProperty.Name == "Applied Stereotype")
            return true;
        if(SchemaProperty.Control.SpecPurpose != SpecPurpose.ShowControlSpecPurpose)
        {
            global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork.TrySetDataProperty(MainData, SchemaProperty.Id, newValue?.ToString() ?? string.Empty);
            return true;
        }

        return true;
    }

    /// <summary>
    /// Sets the value directly, with no validation, transaction or notification.
    /// </summary>
    public virtual void SetDefaultValue(object cellValue) 
    {
        newValue = cellValue;
    }

    /// <summary>
    /// Joins the non-empty texts with line breaks. For example, texts "A", "", "B" give "A", then a
    /// newline, then "B". A null or empty list, or one with only empty texts, gives an empty
    /// string.
    /// </summary>
    private string GetTipContent(List<DisplayModel> models)
    {
        if (models == null || models.Count == 0)
        {
            return string.Empty;
        }
        string tipContent = string.Join(Environment.NewLine, models.Where(item => !string.IsNullOrEmpty(item.Text)).Select(item => item.Text));
        if (string.IsNullOrEmpty(tipContent))
            return string.Empty;
        return tipContent;
    }

    /// <summary>
    /// 初始化编辑组件
    /// </summary>
    /// <param name="dataItem"></param>
    public void Init(DataItem dataItem, DataProperty property, SchemaPropertyItem schemaProperty, DataItem propertyGroupData = null)
    {
        MainData = dataItem;
        dataProperty = property;
        _schemaProperty = schemaProperty;
        name = schemaProperty.Name;
        // A schema marked read-only disables the control from the start.
        editCtl.IsEnabled = !schemaProperty.Control.IsReadOnly;
        PropertyGroupData = propertyGroupData;
    }

    /// <summary>
    /// Returns true only when the schema's data source type is an empty string and both arguments
    /// are equal booleans.
    /// </summary>
    private bool BooleanEquals(object obj1, object obj2)
    {
        if (SchemaProperty.Control.DataSourceType != "")
            return false;

        // 判断类型是否为布尔类型
        if (obj1 is bool bool1 && obj2 is bool bool2)
        {
            // 如果转换后的布尔类型值相等，返回true
            return bool1 == bool2;
        }
        else
        {
            return false;
        }
    }
}

/// <summary>
/// One entry of an editor's display: text, an optional icon identifier and the id of the model item
/// it refers to.
/// </summary>
public class DisplayModel : ReactiveObject
{
    public string Icon { get; set; }

    private string text;
    public string Text 
    {
        get { return text; }
        set { this.RaiseAndSetIfChanged(ref text, value); }
    }
    public string DataId { get; set; }
}
