/*
 * Turns a list of toolbar default values into property rows for a DataGrid grouped by "Group",
 * with an optional A–Z sort. RefreshDataGridDatasBySortType calls GetListPropertyDataEntitys,
 * which resolves each property id against the current work's schema. It then sets the two sort
 * flags and replaces the grid source with a new grouped collection view. Assigning
 * SelectedPropertyDataEntity copies that row's schema description into PropertyDescription.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Collections;
using Avalonia.Media;
using ReactiveUI;
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.UI.ViewModels;

public class DefaultPropertyViewModel : ViewModelBase
{
    public DefaultPropertyViewModel()
    {
    }

    /// <summary>
    /// 默认值数据源
    /// </summary>
   
    List<ToolBarDefaultValue> defaultValues { get; set; } = null;

    public List<ToolBarDefaultValue> DefaultValues
    {
        get { return defaultValues; }
        set { defaultValues = value; }
    }

    public Action<string> SelectPropertyDataChanged;

    PropertyDataEntity _SelectedPropertyDataEntity = null;

    /// <summary>
    /// Has no change notification. Assigning null keeps the previous description.
    /// </summary>
    public PropertyDataEntity SelectedPropertyDataEntity
    {
        get { return _SelectedPropertyDataEntity; }
        set
        {
            _SelectedPropertyDataEntity = value;
            if (_SelectedPropertyDataEntity != null)
            {
               // 刷新属性描述文本框
                PropertyDescription = _SelectedPropertyDataEntity.PropertyDescription;
            }
        }
    }
    /// <summary>
    /// 结构化数据源
    /// </summary>
    DataGridCollectionView? _DataGridPropertyDataSource = null;

    public DataGridCollectionView? DataGridPropertyDataSource
    {
        get { return _DataGridPropertyDataSource; }
        set { this.RaiseAndSetIfChanged(ref _DataGridPropertyDataSource, value); }
    }

    bool _IsCheckedDefault = false;

    /// <summary>
    /// Set together with IsCheckedSort as an exclusive pair whenever a refresh produces rows.
    /// </summary>
    public bool IsCheckedDefault
    {
        get { return _IsCheckedDefault; } set { this.RaiseAndSetIfChanged(ref _IsCheckedDefault, value); }
    }

    bool _IsCheckedSort = false;

    public bool IsCheckedSort
    {
        get { return _IsCheckedSort; }
        set { this.RaiseAndSetIfChanged(ref _IsCheckedSort, value); }
    }

    string? _PropertyDescription = null;

    public string PropertyDescription
    {
        get { return _PropertyDescription; } set { this.RaiseAndSetIfChanged(ref _PropertyDescription, value); }
    }
    /// <summary>
    /// 将结构化数据集合通过特定排序方式显示在DataGrid上
    /// </summary>
    /// <param name="IsA_Z">是否按A-Z排序</param>
    public void RefreshDataGridDatasBySortType(bool IsA_Z = false)
    {
        try
        {
            if (defaultValues?.Count > 0)
            {
                List<PropertyDataEntity> entityValues = GetListPropertyDataEntitys(defaultValues);
                // If no id resolves to a schema property, the flags and the grid keep their
                // previous state.
                if (entityValues.Count > 0)
                {
                    IsCheckedSort = IsA_Z;
                    IsCheckedDefault = !IsA_Z;
                    if (IsA_Z)
                    {   //如果需要按照A-Z排序
                        // string.Compare with no options uses the current culture. Without this
                        // sort, rows keep the order of defaultValues.
                        entityValues.Sort((x,y)=>string.Compare(x.PropertyName ,y.PropertyName));
                    }
                    // A new view is built on each refresh, so the group description is added once
                    // per view rather than accumulating. Every row has Group "基础", so the grid
                    // shows a single group.
                    DataGridPropertyDataSource = new DataGridCollectionView(entityValues);
                    DataGridPropertyDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));// Group "基础"
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception is only written to the console, and properties already set before it
            // keep their new values.
            Console.WriteLine("RefreshDataGridDatasBySortType异常:" + ex.Message);
        }
    }
    List<PropertyDataEntity> GetListPropertyDataEntitys(List<ToolBarDefaultValue> _defaultValues)
    {
        List<PropertyDataEntity> entityValues = new List<PropertyDataEntity>();
        try
        {
            if (_defaultValues?.Count > 0)
            {
                foreach (var item in _defaultValues)
                {
                    // Ids that are not found in the schema are skipped silently.
                    if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(item.PropertyId, out SchemaPropertyItem PropertySchema))
                    {
                        PropertyDataEntity dataEntity = new PropertyDataEntity();
                        dataEntity.PropertyId = item.PropertyId;
                        dataEntity.PropertyName = PropertySchema.NameAs;
                        dataEntity.PropertyValue = item.DefaultValue;
                        dataEntity.PropertyDescription = PropertySchema.Description;
                        dataEntity.SchemaProperty = PropertySchema;
                        dataEntity.Group = "基础";
                        // The first entry for a PropertyId wins. For example, two P1 entries with
                        // defaults "a" then "b" yield one row whose value is "a".
                        if (!entityValues.Exists(o => o.PropertyId == dataEntity.PropertyId))
                        {
                            entityValues.Add(dataEntity);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // After an exception, the entries built so far are still returned.
            Console.WriteLine("GetListPropertyDataEntitys异常:" + ex.Message);
        }

        return entityValues;
    }

}
