/*
 * Builds and filters the rows of a grid where the user picks relation schemas and schema
 * properties to apply, and keeps the picked rows across rebuilds. InitTableDatas stores the type
 * ids and builds rows through GetAllDisplayDataItems. It hands those rows to
 * OrganizationDataSource, which marks duplicate captions, restores apply state and style from the
 * selection list, and publishes a grouped view. Each SearchText change builds fresh rows from the
 * stored ids and filters them, so the selection list, matched by Id, is the only row state that
 * carries over. RelationItemValueChanged reads SelectedRelationDataEntity, so the grid must set
 * that row before reporting a cell edit.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Threading;
using ReactiveUI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.DiagramMap.Core;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.DataAccess;
using System.Text.RegularExpressions;
using System.IO;

namespace GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;

public class UcSimpleNavigationEditViewModel : ViewModelBase
{
    private Dictionary<IDashStyle, string> dashStyles;
    private List<CustomizationItem> customizations;
    /// <summary>
    /// Type ids from the last InitTableDatas call; FilterTableDataByText reuses them to rebuild the
    /// rows on every search.
    /// </summary>
    private List<string> ElementTypeIds;

    /// <summary>
    /// Rows the user has applied, matched to grid rows by Id; it is not rebuilt with the grid, so
    /// apply state, direction and line style survive filtering.
    /// </summary>
    private List<RelationLineItem> _SelectRelationItem;

    private DataGridCollectionView? _DataGridRelationDataSource;

    private RelationLineItem? _SelectedRelationDataEntity;

    private string? _SearchText;

    public UcSimpleNavigationEditViewModel()
    {
        this.customizations = new List<CustomizationItem>();
        this.dashStyles = new Dictionary<IDashStyle, string>();
        this._SelectRelationItem = new List<RelationLineItem>();
        this.ElementTypeIds = new List<string>();
        // The clear command empties the selection and unticks the rows currently shown.
        this.ClearSelectedData = ReactiveCommand.Create(ClearAllSelectedRelationLineItem);
    }

    public List<RelationLineItem> SelectRelationItem
    {
        get { return _SelectRelationItem; }
        set
        {
            _SelectRelationItem = value;
        }
    }

    public DataGridCollectionView? DataGridRelationDataSource
    {
        get => _DataGridRelationDataSource;
        set => this.RaiseAndSetIfChanged(ref _DataGridRelationDataSource, value);
    }

    public RelationLineItem? SelectedRelationDataEntity
    {
        get => _SelectedRelationDataEntity;
        set
        {
            this.RaiseAndSetIfChanged(ref _SelectedRelationDataEntity, value);
        }
    }

    public string? SearchText
    {
        get => _SearchText;
        set
        {
            _SearchText = value;
            // Every assignment, even of the same text, rebuilds the rows from scratch and filters
            // them; an empty or null text shows all rows.
            FilterTableDataByText(value);
        }
    }

    public ReactiveCommand<Unit, Unit> ClearSelectedData { get; set; }

    /// <summary>
    /// 初步填充界面
    /// </summary>
    /// <param name="customIds"></param>
    public void InitTableDatas(List<string> customIds)
    {
        try
        {
            // Stored before building so later searches use the same ids.
            ElementTypeIds = customIds;

            this.customizations = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations;

            if (_SelectRelationItem == null)
            {
                _SelectRelationItem = new List<RelationLineItem>();
            }

            List<RelationLineItem> result = GetAllDisplayDataItems(customIds);

            // With no rows the grid source is not replaced, so it keeps its previous value, which
            // is null on first use.
            if (result != null && result.Count() > 0)
            {
                OrganizationDataSource(result);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("依赖准则编辑InitTableDatas()异常:" + ex.Message);
        }
    }

    /// <summary>
    /// 表格行数据值更改后的方法
    /// </summary>
    /// <param name="colHeader"></param>
    /// <param name="newValue"></param>
    public void RelationItemValueChanged(string colHeader, string newValue)
    {
        try
        {
            if (SelectedRelationDataEntity != null)
            {
                // Cases match the grid column header text; edits in any other column are ignored.
                switch (colHeader)
                {
                    case "应用":
                        if (bool.TryParse(newValue, out var result))
                        {
                            SelectedRelationDataEntity.IsApply = result;
                        }

                        if (result)
                        {
                            // The selection keeps one entry per Id; the break leaves the switch
                            // without adding a duplicate.
                            if (_SelectRelationItem.Exists(a => a.Id== SelectedRelationDataEntity.Id))
                            {
                                break;
                            }
                            _SelectRelationItem.Add(SelectedRelationDataEntity);
                        }
                        else
                        {
                            _SelectRelationItem.Remove(_SelectRelationItem.Find(m => m.Id == SelectedRelationDataEntity.Id));
                        }
                        break;
                    case "方向":
                        SelectedRelationDataEntity.Direction = newValue;
                        // After a search rebuild the selection holds older row objects than the
                        // grid, so the stored entry with the same Id is updated too and the
                        // direction is kept on the next rebuild.
                        RelationLineItem? vSelect = _SelectRelationItem.Find(o => o.Id == SelectedRelationDataEntity.Id);
                        if (vSelect != null)
                        {
                            vSelect.Direction = newValue;
                        }
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("RelationItemValueChanged异常:" + ex.Message);
        }
        return;
    }

    /// <summary>
    /// 初始化内置的线型组
    /// </summary>
    private void InitDashStyles()
    {
    }

    /// <summary>
    /// 根据类型Id获取对应的展示的数据集合
    /// </summary>
    /// <param name="customIds"></param>
    private List<RelationLineItem> GetAllDisplayDataItems(List<string> customIds)
    {
        var result = new List<RelationLineItem>();

        ///首去找到对应数据类型的schemaId
        var schemaCustomIds = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Where(o => DataExtends.GetDataItemCategory(SingleApp.Instance().CurrentWork, o.Id) == DataCategory.SchemaData).ToList();

        // Only customizations whose data category is schema data count as relations; the first
        // customization target is taken as the schema id, so each such customization needs at
        // least one target.
        var schemaIds = schemaCustomIds.Select(o => o.CustomizationTarget[0]).ToList();

        List<SchemaDataItem> schemaDatas = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Where(o => schemaIds.Contains(o.Id)).ToList();

        //以中文的首字母排序
        schemaDatas.Sort((a, b) => { return a.Name.CompareTo(b.Name); });

        List<SchemaPropertyItem> pData = default;

        // Rows are built when at least one relation schema exists or customIds has entries, so
        // properties are listed even with no schemas.
        if (schemaDatas?.Count > 0 || customIds?.Count > 0)
        {
            // Relation rows come first, in name order, each with default black, solid, width-one,
            // source-to-target styling.
            foreach (var item in schemaDatas)
            {
                var vItem = new RelationLineItem()
                {
                    CriterItemExpType = CriteriaItemType.Relation,
                    LineColor = Color.Parse("#000000"),
                    LineWidth = 1,
                    LineStyleName = "实线",
                    Direction = "源到目标"
                };

                // When a customization targets the schema, its caption and id replace the schema's
                // display name and id; Id itself stays the schema id.
                var vCustomItem = schemaCustomIds.Find(o => o.CustomizationTarget[0] == item.Id);
                vItem.Id = item.Id;
                vItem.Caption = vCustomItem != null ? vCustomItem.Caption : item.NameAs;
                vItem.SchemaId = vCustomItem != null ? vCustomItem.Id : item.Id;

                result.Add(vItem);
            }

            ///获取自定义对象属性
            if (customIds?.Count > 0)
            {
                List<SchemaPropertyItem> schemaPropertyList = new List<SchemaPropertyItem>();

                // Each id is tried as an inherent schema property first and by stereotype only
                // when that fails; properties already gathered are skipped by Id, so two ids
                // sharing a property give one row.
                foreach (var propertyId in customIds)
                {
                    if (SchemaExtends.TryGetInherentSchemaProperty(SingleApp.Instance().CurrentWork, propertyId, out List<SchemaPropertyItem> data))
                    {
                        var vDataList = data.Where(c => !schemaPropertyList.Exists(o => o.Id == c.Id)).ToList();

                        schemaPropertyList.AddRange(vDataList);
                    }
                    else if (SchemaExtends.TryGetSchemaPropertyByStereotype(SingleApp.Instance().CurrentWork, propertyId, out pData))
                    {
                        var vDataList = pData.Where(c => !schemaPropertyList.Exists(o => o.Id == c.Id)).ToList();
                        schemaPropertyList.AddRange(vDataList);
                    }
                }

                foreach (var item in schemaPropertyList)
                {
                    // Property rows use the property id for both Id and SchemaId, which lets
                    // OrganizationDataSource look up the property's mark id.
                    var vItem = new RelationLineItem()
                    {
                        Id = item.Id,
                        SchemaId = item.Id,
                        Caption = item.NameAs,
                        CriterItemExpType = CriteriaItemType.Property,
                        LineColor = Color.Parse("#000000"),
                        LineWidth = 1,
                        LineStyleName = "实线",
                        Direction = "源到目标"
                    };
                    result.Add(vItem);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// 数据过滤
    /// </summary>
    /// <param name="result"></param>
    /// <param name="filterTxt"></param>
    private void OrganizationDataSource(List<RelationLineItem> result, string filterTxt = "")
    {
        List<RelationLineItem> vDataSource = new List<RelationLineItem>();
        if (result.Count > 0)
        {
            foreach (var item in result)
            {
                string vCaption = item.Caption;

                ///如果名称重复添加上识别码
                if (result.Count(o => (o.ClassicName == "属性" || o.CriterItemExpType == CriteriaItemType.Property) && o.Caption == item.Caption) > 1
                   && SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, item.SchemaId, out var vSchemaItem))
                {
                    // Any row whose caption is shared by more than one property row gets its mark
                    // id appended when the lookup by SchemaId succeeds; two property rows named
                    // Name with mark ids A and B become Name(A) and Name(B).
                    vCaption += "(" + vSchemaItem.MarkId + ")";
                }

                //名称包含在查找名称
                if (string.IsNullOrEmpty(filterTxt) || vCaption.Contains(filterTxt))
                {
                    // Matching is case-sensitive and runs on the suffixed caption. The caption is
                    // written back to the row, and since each search builds new rows, suffixes
                    // never pile up.
                    item.Caption = vCaption;
                    //当前数据是否应用
                    item.IsApply = _SelectRelationItem.Exists(o => o.Id == item.Id);
                    // A row the user applied takes back the direction and line style stored in the
                    // selection.
                    var vSelect = _SelectRelationItem.Find(o => o.Id == item.Id);
                    if (vSelect != null)
                    {
                        item.Direction = vSelect.Direction;
                        item.LineStyleName= vSelect.LineStyleName;
                        item.LineColor= vSelect.LineColor;
                        item.LineWidth= vSelect.LineWidth;
                        item.LineDashStyle= vSelect.LineDashStyle;
                    }

                    // Rows split into property and relation groups through the Group path added
                    // below.
                    item.Group = (item.ClassicName == "属性" || item.CriterItemExpType == CriteriaItemType.Property) ? "属性" : "关系";
                    vDataSource.Add(item);
                }
            }
        }

        // A new view is published on every call, which raises the change notification and replaces
        // the grid's rows.
        DataGridRelationDataSource = new DataGridCollectionView(vDataSource);
        DataGridRelationDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
    }

    /// <summary>
    /// 根据输入的文本过滤数据表格的数据源
    /// </summary>
    /// <param name="txt"></param>
    private void FilterTableDataByText(string txt)
    {
        try
        {
            //获取所有的数据
            var result = GetAllDisplayDataItems(ElementTypeIds);

            OrganizationDataSource(result, txt);
        }
        catch (Exception ex)
        {
            Console.WriteLine("简单导航FilterTableDataByText异常:" + ex.Message);
        }
    }

    /// <summary>
    /// 清除所有应用的数据
    /// </summary>
    private void ClearAllSelectedRelationLineItem()
    {
        _SelectRelationItem?.Clear();
        if (DataGridRelationDataSource == null)
        {
            return;
        }
        // Only rows in the current view are unticked; rows hidden by the search are rebuilt later
        // from the now empty selection, so they come back unticked too.
        var result = DataGridRelationDataSource.Cast<RelationLineItem>().ToList();
        if (result?.Count > 0)
        {
            result.ForEach(o =>
            {
                o.IsApply = false;
            });
        }
    }
}
