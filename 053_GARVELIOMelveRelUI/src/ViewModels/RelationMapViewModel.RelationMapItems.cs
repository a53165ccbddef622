/*
 * Gathers the data items of a relation map and lets the user edit the relation criteria behind it.
 * GetChainDataItems reads one property of a product data item, splits it into ids and resolves
 * each id in the current work. CollectRelationMapItems follows a relation line's property from
 * source items to target items and adds RelationMapItem entries to a shared list. A
 * RelationMapContext passed by ref carries the property-access service and that growing list
 * between calls, and its list must already exist before collecting. SelectRelation seeds the
 * criteria dialog from stored data, shows it, and writes the chosen text and serialized criteria
 * back to MainData.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Threading;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Views;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using GARVELIO.MelveRel.UI.Models;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViews;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.DataAccess;
using MDM = GARVELIO.MelveRel.CommonClass.RelationLineItem;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.ORM;

namespace GARVELIO.MelveRel.UI.ViewModels;

public partial class RelationMapViewModel : BaseChildViewModel, ITableMatrixOperate {
    /// <summary>
    /// 定位到建模空间
    /// </summary>
    private void LocateInModelSpace()
    {
        // Passes the main data's id with the fixed tag "Diagram" to the product tree proxy so it
        // can position that tree node.
        ProductTreeServiceProxyer.Instance().FixPositionTreeNode(MainData.Id, "Diagram");
    }

    /// <summary>
    /// 获取关系集合
    /// </summary>
    /// <param name="chainItem">chainItem</param>
    /// <param name="ProData">productData</param>
    private static List<DataItem> GetChainDataItems(MetaChainItem chainItem, DataItem ProData, ref RelationMapContext a)
    {
        var result = new List<DataItem>();
        // Both the meta-class or stereotype name and the property name must be set; if either is
        // empty the result is an empty list.
        if (!string.IsNullOrEmpty(chainItem.MetaClassOrStereotypeName) && !string.IsNullOrEmpty(chainItem.PropertyName))
        {
            var metaClassorStereotypeName = chainItem.MetaClassOrStereotypeName;
            var attributeName = chainItem.PropertyName;
            // Returns empty when the product's schema does not generalize from the named
            // meta-class or the service lookup fails; on success the service is written into the
            // caller's context through the ref struct.
            if (!ProData.SchemaId.IsGeneralizationFrom(metaClassorStereotypeName.ToSchemaId()) || !DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out a.MetaDataPropertyAccess))
            {
                return result;
            }
            // The property value is a delimited list of ids; an empty value yields no items.
            var value = a.MetaDataPropertyAccess.GetRealValueOfProperty(ProData, attributeName);
            if (string.IsNullOrEmpty(value))
            {
                return result;
            }

            // Ids not found in the current work are skipped, and an id repeated in the string adds
            // its item again.
            var Copyitems = value.ToListBySplit().ToList();
            foreach(var id in Copyitems)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem item) == true)
                {
                    result.Add(item);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// For each source item, finds the schema property whose Id equals the relation line's Id and
    /// reads its value as ids. For example, if source S lists T1 and T3 and the targets are T1 and
    /// T2, the forward direction adds T1 and the reverse direction adds S.
    /// </summary>
    private static void CollectRelationMapItems(List<DataItem> sourceItems, List<DataItem> targetItems, RelationLineItem property, [Optional, DefaultParameterValue(true)] bool isSourceToTarget, ref RelationMapContext a)
    {
        foreach (DataItem data in sourceItems)
        {
            if (SingleApp.Instance().CurrentWork.TryGetActualSchemaProperty(data.Id, out List<SchemaPropertyItem> schemaProperties))
            {
                SchemaPropertyItem sp = schemaProperties.Find(o => o.Id == property.Id);
                if (sp != null && DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
                {
                    var value = dataPropertyAccess.GetRealValueOfProperty(data, sp);
                    if (string.IsNullOrEmpty(value))
                    {
                        continue;
                    }
                    var ids = value.ToListBySplit();
                    List<DataItem> copyList = new List<DataItem>();
                    if (isSourceToTarget == true)
                    {
                        //指向目标数据项
                        copyList = targetItems.Where(o => ids.Contains(o.Id)).ToList();
                    }

                    else
                    {
                        //指向源数据项
                        if (targetItems.Exists(o => ids.Contains(o.Id)))
                        {
                            copyList.Add(data);
                        }
                    }

                    if (copyList.Count > 0)
                    {
                        foreach (DataItem item in copyList)
                        {
                            // A data item is added at most once per relation line, so calls
                            // repeated on the same context do not duplicate entries.
                            if (!a.relationMapItems.Exists(o => o.DataItem.Id == item.Id && o.RelationLineItem.Id == property.Id))
                            {
                                // The line item is left null here; only the data item and relation
                                // line are recorded.
                                a.relationMapItems.Add(new RelationMapItem(item, null, property));
                            }
                        }
                    }
                }
            }
        }
    }



    /// <summary>
    /// Any exception, including one from the dialog, is caught below and only written to the
    /// console.
    /// </summary>
    public async void SelectRelation()
    {
        try
        {
            var criteriaViewModel = new DependencyCriteriaManagerViewModel();
            criteriaViewModel.EleTypes = GetCustomIdsByElement();
            List<callExpressionSpecification> selectedData = null;
            // 打开选择关系条件的窗口
            if (_relationDataValue == null)
            {
                selectedData = new List<callExpressionSpecification>();
            }
            
            //如果已存数据为RelationLine集合，则转化为callExpressionSpecification
            else if (_relationDataValue is List<RelationLineItem> relLineIds)
            {
                // An empty stored list leaves selectedData null, and a null value also skips the
                // JSON fallback, because null?.Count == 0 is false.
                if(relLineIds?.Count > 0)
                    selectedData = CallExpressionSpecDataService.Instance().RelationLineItem2CallExpressionDatas(relLineIds, GetCustomIdsByElement());
            }
            else
            {
                //否则直接赋值
                selectedData = _relationDataValue as List<callExpressionSpecification>;
            }
            
            // The saved criterion is read only when selectedData is an empty list, which happens
            // when no relation value is stored.
            if (selectedData?.Count == 0 && MainData.TryGetDataProperty("relationCriterion", out DataProperty _criterion))
            {
                try
                {
                    // Malformed JSON is logged and the empty list is kept.
                    var deserialise = JsonConvert.DeserializeObject(_criterion.Value, typeof(List<callExpressionSpecification>)) as List<callExpressionSpecification>;
                    if (deserialise?.Count > 0)
                    {
                        selectedData = deserialise;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }



            var dlgDependencyView = new DependencyCriteriaManagerView(criteriaViewModel);

            criteriaViewModel.SetDefaultSelectNodeEntityHandle += dlgDependencyView.SetTreeModelSelectedNode;
            criteriaViewModel.CallExpressionDatas = selectedData;
            criteriaViewModel.InitData(selectedData);
            // Without a classic desktop lifetime, the owner window passed is null.
            var result = await dlgDependencyView.ShowDialog<Dictionary<string, object>>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
            if (result != null)
            {
                if (result.ContainsKey("text"))
                {
                    // The "text" entry is expected to be a List<string>. Any other type makes the
                    // join throw, and the outer catch logs it.
                    RelationData = string.Join(";", result["text"] as List<string>);
                }

                if (result.ContainsKey("data"))
                {
                    // If "data" is not a criteria list, an empty string is serialized and stored
                    // instead.
                    var value = result["data"] as List<callExpressionSpecification> ?? (object)string.Empty;
                    MainData.TrySetDataPropertyValue("relationCriterion", JsonConvert.SerializeObject(value));
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"关系图SelectRelation() 异常:{ex.Message}");
        }
    }

    /// <summary>
    /// A struct passed by ref, so the service and list assigned during one call are visible to the
    /// caller and to later calls.
    /// </summary>
    private struct RelationMapContext
    {
        public IDataPropertyAccess MetaDataPropertyAccess;
        public List<RelationMapItem> relationMapItems;
    }
}

/// <summary>
/// Pairs a related data item with an optional line item and the relation line that links it.
/// </summary>
public class RelationMapItem
{

    /// <summary>
    /// 数据
    /// </summary>
    public DataItem DataItem { get; set; }

    /// <summary>
    /// Nullable; the collector above always passes null.
    /// </summary>
    public DataItem? LineItem { get; set; }

    /// <summary>
    /// 是否有 关系线
    /// </summary>
    public RelationLineItem RelationLineItem { get; set; }
    public RelationMapItem(DataItem dataItem, DataItem lineItem, RelationLineItem relationLineItem)
    {
        DataItem = dataItem;
        LineItem = lineItem;
        RelationLineItem = relationLineItem;
    }
}
