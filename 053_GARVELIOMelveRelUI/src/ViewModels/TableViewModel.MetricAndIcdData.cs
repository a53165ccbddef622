/*
 * Fills the table's result rows through TableDataResultAddRange from data items in the current
 * work. One path keeps metric-instance items whose classifier property, split on ';', holds every
 * requested classifier. The other keeps items under a range whose schema generalizes from any
 * allowed type, plus inherited members when the main data has one particular schema. Both read the
 * current work through SingleApp.Instance() and the shared MainData. The two button handlers run a
 * calculate or recalculate step and then clear the selected table row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.Interactivity;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public partial class TableViewModel : BaseChildViewModel, ITableMatrixOperate
    {
        #region 方法
        /// <summary>
        /// 根据分类器匹配度量实例
        /// </summary>
        private void GetMetricTableDatasByClassifier(string rangeId, List<string> classifiers)
        {
            // Schema id that every accepted metric item must generalize from; each candidate's
            // SchemaId is checked against it below.
            string id = ("MetricInstance").ToSchemaId();
            DataItem entity = null;
            // Looks among MainData's siblings (the children of its owner) for a Package-derived
            // item whose Value equals MainData.Value; the first match wins and later ones are
            // ignored.
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(MainData.OwnerId, out List<DataItem> dataItems))
            {
                foreach (var childDataItem in dataItems)
                {
                    if ((childDataItem.SchemaId).IsGeneralizationFrom(("Package").ToSchemaId()) && childDataItem.Value == MainData.Value)
                    {
                        entity = childDataItem;
                        break;
                    }
                }
            }
            // When such a package exists, metric instances are searched among the package's
            // children; otherwise they are searched among MainData's siblings directly.
            if (entity != null)
            {
                if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(entity.Id, out List<DataItem> childs))
                {
                    foreach (var childDataItem in childs)
                    {
                        if ((childDataItem.SchemaId).IsGeneralizationFrom(id) && ExtendMethodService.TryGetDataProperty(childDataItem, "classifier", out DataProperty property))
                        {
                            var ListPropertyValue = property.Value.ToListBySplit(";").ToList();
                            // All requires every requested classifier to appear in the item's
                            // list: with classifiers {A,B}, an item holding "A;B;C" is added but
                            // "A;C" is not. An empty classifiers list matches every item that has
                            // the property.
                            if (classifiers.All(x => ListPropertyValue.Contains(x)))
                            {
                                TableDataResultAddRange(childDataItem);
                            }
                        }
                    }
                }
            }
            else
            {
                if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(MainData.OwnerId, out List<DataItem> Children))
                {
                    foreach (var childDataItem in Children)
                    {
                        if ((childDataItem.SchemaId).IsGeneralizationFrom(id) && ExtendMethodService.TryGetDataProperty(childDataItem, "classifier", out DataProperty property))
                        {
                            var ListPropertyValue = property.Value.ToListBySplit(";").ToList();
                            if (classifiers.All(x => ListPropertyValue.Contains(x)))
                            {
                                TableDataResultAddRange(childDataItem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 根据限定类型匹配ICD
        /// </summary>
        private void GetICDTableDatas(string rangeId, List<string> typeIds)
        {
            // Each direct child of rangeId is added if its schema generalizes from any of typeIds;
            // the break stops checking further types after the first match.
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(rangeId, out List<DataItem> dataItems))
            {
                foreach (var childDataItem in dataItems)
                {
                    foreach (var typeId in typeIds)
                    {
                        if ((childDataItem.SchemaId).IsGeneralizationFrom(typeId))
                        {
                            TableDataResultAddRange(childDataItem);
                            break;
                        }
                    }
                }
            }
            // Only for this fixed MainData schema id are the range item's inheritedMember ids also
            // resolved and filtered by the same types.
            if (this.MainData.SchemaId == "9a77043a-1e14-4435-80c5-e829dfc4c136")
            {
                // All three conditions must hold: the range item exists, the property access
                // service is obtained, and inheritedMember's real value parses as a GUID list. If
                // any of them fails, no inherited items are added.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(rangeId, out DataItem? dataItem) && DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess dataPropertyAccess) && dataPropertyAccess.GetRealValueOfProperty(dataItem, "inheritedMember").IsGuids(out List<string> otherIds))
                {
                    foreach (var otherId in otherIds)
                    {
                        // Ids that do not resolve to a data item in the current work are skipped
                        // without notice.
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(otherId, out DataItem item))
                        {
                            foreach (var typeId in typeIds)
                            {
                                if ((item.SchemaId).IsGeneralizationFrom(typeId))
                                {
                                    TableDataResultAddRange(item);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region 表格按钮事件
        private void BtnCalculateNew_Click(object sender, RoutedEventArgs e)
        {
            btnCalculateNew_ItemClick();
            // After the calculation the table's selected row is reset to null, so no row stays
            // selected.
            _BaseTable.CurrentSelectedRow = null;
        }

        private void BtnRecalculate_Click(object sender, RoutedEventArgs e)
        {
            btnRecalculate_ItemClick();
            // The selection is cleared the same way as after a new calculation.
            _BaseTable.CurrentSelectedRow = null;
        }
        #endregion
    }
}
