/*
 * Reads the relation map's settings from properties of MainData and turns them into display text,
 * lookup dictionaries, visibility flags, menu check states and element lists held on the view
 * model. ITableMatrixOperate.RefreshCondition maps a changed property name to the loader for that
 * one setting, so each setting can be re-read alone. The Select methods go the other way: each
 * opens a selection dialog, updates the same fields and writes the choice back through
 * RefreshProperty, and SelectContext and RefreshDatas reload the map through LoadDataSource. The
 * remaining interface members pass work to the relationDiagram canvas, _relationBusiness or global
 * services, and several of them are empty or return constant results.
 */
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;
using Avalonia;
using Avalonia.Collections;
using GARVELIO.MelveRel.Command.WholeCommand;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.Media;
using Avalonia.Controls;
using System;
using System.Text;
using Newtonsoft.Json;
using MelveRel.DiagramMap.Core.Common;
using Avalonia.Controls.ApplicationLifetimes;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.DiagramMap.Core.Interface;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public partial class RelationMapViewModel : BaseChildViewModel, ITableMatrixOperate
    {
        /// <summary>
        /// 为tagbutton关系赋值
        /// </summary>
        void SetBtnRelationData()
        {
            // A missing relationCriterion property resets both the display text and the stored
            // value. A property that exists but is empty changes nothing, so the previous values
            // stay.
            if (ExtendMethodService.TryGetDataProperty(MainData, "relationCriterion", out DataProperty relationValueProperty))
            {
                if (!string.IsNullOrEmpty(relationValueProperty.Value))
                {
                    // The stored text is first read as a list of relation lines. That path is used
                    // only when at least one line has an id. Otherwise the same text is parsed
                    // again as call expression specifications further down. A failure of this
                    // first parse falls through to that second parse.
                    List<RelationLineItem>? relationLines = null;
                    try
                    {
                        relationLines = JsonConvert.DeserializeObject<List<RelationLineItem>>(relationValueProperty.Value);
                    }
                    catch (Exception)
                    {
                    }
                    // The null-conditional test means a null result, for example from the JSON
                    // text "null", also counts as no lines and leads to the second parse.
                    if (relationLines?.Count > 0)
                    {
                        // Only whether any line has an id matters here. Once one line has an id,
                        // every line goes through the caption lookup below, including lines
                        // without one.
                        var existIds = relationLines.FindAll((p) => !string.IsNullOrEmpty(p.Id));
                        if (existIds.Count > 0)
                        {
                            // 如果参数列里面没有关系名称，根据关系id去找关系的名称
                            foreach (var item in relationLines)
                            {
                                string caption = item.Caption;
                                // On a hit, the customization item's caption replaces the line's
                                // caption, and a missing SchemaId is filled with that item's id.
                                // On a miss, the line keeps its own caption, because caption
                                // starts as item.Caption.
                                if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, item.Id, out CustomizationItem relationItem))
                                {
                                    caption = relationItem.Caption;
                                    if (string.IsNullOrEmpty(item.SchemaId))
                                        item.SchemaId = relationItem.Id;
                                }
                                item.Caption = caption;
                            }
                            // For example, lines captioned "A" and "B" give the display text
                            // "A;B", and the list itself becomes the stored value. The return then
                            // skips the second parse.
                            RelationData = string.Join(";", relationLines.Select(o => o.Caption));
                            _relationDataValue = relationLines;
                            return;
                        }
                    }

                    try
                    {
                        // Any exception from here to the end of the block is caught below and only
                        // written to the console, so RelationData and _relationDataValue keep
                        // their previous values.
                        var relationDatas = JsonConvert.DeserializeObject(relationValueProperty.Value, typeof(List<callExpressionSpecification>)) as List<callExpressionSpecification>;
                        List<string> relationNames = new List<string>();
                        if (relationDatas?.Count > 0)
                        {
                            // The service turns the specifications into a list of ids. Its second,
                            // out result is discarded.
                            List<string> callIds = CallExpressionSpecDataService.Instance().GetCallExpressionDataName(relationDatas, out _);
                            if (callIds?.Count > 0)
                            {
                                foreach (var idItem in callIds)
                                {
                                    string name = idItem;
                                    // Each id is shown by the NameAs of a matching schema data
                                    // item, otherwise by that of a matching schema property,
                                    // otherwise as the raw id itself.
                                    if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, idItem, out SchemaDataItem schemaData))
                                        name = schemaData.NameAs;
                                    else
                                    {
                                        if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, idItem, out SchemaPropertyItem schemaProperty))
                                            name = schemaProperty.NameAs;
                                    }
                                    relationNames.Add(name);
                                }
                            }
                        }
                        // A null or empty deserialization result gives an empty display text and
                        // an empty list, never a null stored value.
                        RelationData = string.Join(";", relationNames);
                        _relationDataValue = relationDatas ?? new List<callExpressionSpecification>();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("反序列化callExpressionSpecification异常:" + e.Message);
                    }
                }
            }
            else
            {
                RelationData = "";
                _relationDataValue = new List<callExpressionSpecification>();
            }
        }

        /// <summary>
        /// 为tagbutton元素类型赋值
        /// </summary>
        void SetBtnElementTypeData()
        {
            // elementTypes holds schema ids separated by ';'. ElementTypeDic is rebuilt only for a
            // non-empty value. A missing property clears it, and an empty value leaves both the
            // dictionary and ElementType unchanged.
            if (ExtendMethodService.TryGetDataProperty(MainData, "elementTypes", out DataProperty elementTypesProperty))
            {
                if (!string.IsNullOrEmpty(elementTypesProperty.Value))
                {
                    string[] retListIds = elementTypesProperty.Value.ToListBySplit(';');
                    StringBuilder elementNames = new StringBuilder();
                    ElementTypeDic = new Dictionary<string, string>();
                    foreach (var item in retListIds)
                    {
                        // Repeated ids are skipped so that Add never meets a duplicate key. Ids
                        // with no matching schema data in the current work are left out of both
                        // the dictionary and the text.
                        if (ElementTypeDic.ContainsKey(item))
                            continue;

                        var schemaItem = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find((o) => o.Id == item);
                        if (schemaItem == null)
                            continue;

                        // The dictionary stores Name while the display text uses NameAs.
                        // SelectElementType later preselects the dialog from this dictionary's
                        // keys.
                        ElementTypeDic.Add(item, schemaItem.Name);

                        elementNames.Append(schemaItem.NameAs);

                        // Every name gets a trailing separator, so two types give text such as
                        // "X;Y;".
                        elementNames.Append(";");
                    }
                    ElementType = elementNames.ToString();
                }
            }
            else
            {
                ElementTypeDic.Clear();
                ElementType = "";
            }
        }

        /// <summary>
        /// 设置关系条件和元素类型是否显示
        /// </summary>
        void SetCriteriaAndElementTypeDisplay()
        {
            // Each flag changes only when its property exists and parses as a bool; bool.TryParse
            // ignores case. Otherwise the current flag stays as it is.
            if (ExtendMethodService.TryGetDataProperty(MainData, "showRelationCriterion", out DataProperty criteriaProperty)
                && bool.TryParse(criteriaProperty.Value, out bool isCriteriaVisible))
            {
                IsCriteriaVisible = isCriteriaVisible;
            }
            if (ExtendMethodService.TryGetDataProperty(MainData, "showElementType", out DataProperty elementTypeProperty)
                && bool.TryParse(elementTypeProperty.Value, out bool isElementTypeVisible))
            {
                IsElementTypeVisible = isElementTypeVisible;
            }
        }


        /// <summary>
        /// 为tagbutton范围赋值
        /// </summary>
        void SetBtnRangeData()
        {
            // Empty entries are removed from the ';'-separated ids. Unlike SetBtnRangeDataEx, this
            // variant neither stores _rangeValue nor hides children whose parent is also in scope.
            if (ExtendMethodService.TryGetDataProperty(MainData, "scope", out DataProperty scopeProperty))
            {
                if (!string.IsNullOrEmpty(scopeProperty.Value))
                {
                    string[] retListIds = scopeProperty.Value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    StringBuilder elementNames = new StringBuilder();
                    RangeDic = new Dictionary<string, string>();
                    foreach (var item in retListIds)
                    {
                        // Ids that don't resolve to a data item are dropped, and a data item
                        // already in RangeDic is skipped.
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem dataItem))
                        {
                            if (RangeDic.ContainsKey(dataItem.Id))
                                continue;
                            // Items with this schema id are shown by the current project name
                            // instead of their node caption.
                            if (dataItem.SchemaId == "SYDEVIK-20150326-QUALERA30-PROJECT")
                            {
                                RangeDic.Add(dataItem.Id, SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectName);
                                elementNames.Append(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectName);
                                elementNames.Append(";");
                            }
                            else
                            {
                                string dataItemName = dataItem.GetCaptionOfNode();
                                // Relation items are named by their relation node caption rather
                                // than by the plain node caption.
                                if (dataItem.GetDataType() == EnumDataType.Relation)
                                {
                                    dataItemName = dataItem.GetRelationNodeCaption();
                                }

                                RangeDic.Add(dataItem.Id, dataItemName);

                                elementNames.Append(dataItemName);

                                elementNames.Append(";");
                            }

                        }
                    }
                    // The return skips the reset below. Execution reaches the reset only for a
                    // missing property, where RangeDic has been cleared, or an empty value, where
                    // RangeDic keeps its content. In both cases Range becomes empty.
                    Range = elementNames.ToString();
                    return;
                }
            }
            else
            {
                RangeDic.Clear();
            }
            Range = "";
        }

        /// <summary>
        /// 为tagbutton范围赋值EX（允许存储选择的父亲）
        /// </summary>
        void SetBtnRangeDataEx()
        {
            // This variant also records the accepted ids in _rangeValue, which SelectRange uses to
            // preselect its dialog.
            if (ExtendMethodService.TryGetDataProperty(MainData, "scope", out DataProperty scopeProperty))
            {
                if (!string.IsNullOrEmpty(scopeProperty.Value))
                {
                    string[] retListIds = scopeProperty.Value.ToListBySplit(';');
                    StringBuilder elementNames = new StringBuilder();
                    string scopeValue = "";
                    RangeDic = new Dictionary<string, string>();
                    foreach (var item in retListIds)
                    {
                        // Repeats are found by a substring search over the ids accepted so far.
                        // For example, once "ab;" has been accepted, a later "a" is skipped as
                        // well as a later "ab".
                        if (scopeValue.Contains(item))
                        {
                            continue;
                        }
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem? dataItem))
                        {
                            if (dataItem == null)
                                continue;
                            if (RangeDic.ContainsKey(dataItem.Id))
                                continue;

                            // Project-schema items are shown by the project name, as in
                            // SetBtnRangeData.
                            if (dataItem.SchemaId == "SYDEVIK-20150326-QUALERA30-PROJECT")
                            {
                                RangeDic.Add(dataItem.Id, SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectName);
                                string projectName = SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectName;
                                elementNames.Append(projectName);
                                elementNames.Append(";");
                            }
                            else
                            {
                                string dataItemName = dataItem.GetCaptionOfNode();
                                if (dataItem.GetDataType() == EnumDataType.Relation)
                                {
                                    dataItemName = dataItem.GetRelationNodeCaption();
                                }

                                RangeDic.Add(dataItem.Id, dataItemName);
                                // A child whose owner id is also in the scope list stays in
                                // RangeDic but is left out of the text. For example, the scope
                                // "P;C" with C owned by P gives a Range naming only P, while
                                // RangeDic holds both.
                                if (!retListIds.Contains(dataItem.OwnerId))
                                {
                                    elementNames.Append(dataItemName);
                                    elementNames.Append(";");
                                }
                            }
                            // Only ids that resolved to a data item and passed the duplicate
                            // checks reach scopeValue, so dropped ids also disappear from
                            // _rangeValue.
                            scopeValue += item + ";";
                        }
                    }
                    Range = elementNames.ToString();
                    _rangeValue = scopeValue;
                }
            }
            else
            {
                // A missing property resets all three values. An existing but empty value leaves
                // them untouched.
                RangeDic.Clear();
                Range = "";
                _rangeValue = "";
            }
        }

        /// <summary>
        /// 为是否收缩筛选区赋值
        /// </summary>
        void SetBtnHideSetAreaData()
        {
            // The value "true" means the filter area is expanded: the header is shown and the
            // settings are hidden. "false" does the reverse. Because the value is lower-cased,
            // "True" also matches, and any other value changes nothing.
            if (ExtendMethodService.TryGetDataProperty(MainData, "filterAreaExpanded", out DataProperty hideSetAreaProperty)
                && !string.IsNullOrEmpty(hideSetAreaProperty.Value))
            {
                if (hideSetAreaProperty.Value.ToString().ToLower() == "true")
                {
                    IsVisibleHead = true;
                    IsShowSet = false;
                }
                else if (hideSetAreaProperty.Value.ToString().ToLower() == "false")
                {
                    IsVisibleHead = false;
                    IsShowSet = true;
                }
            }
        }

        /// <summary>
        /// 为是否收缩筛选区赋值
        /// </summary>
        void SetShowCondition()
        {
            #region    收缩筛选区
            // An explicit false for filterAreaExpanded leaves every flag as it is. A missing or
            // unparseable value lets the method continue.
            if (DataPropertyAccess != null)
            {
                var expandedProperty = DataPropertyAccess.GetDataPropertyBy(MainData, "filterAreaExpanded");
                if (bool.TryParse(expandedProperty?.Value, out var expanded) && !expanded)
                {
                    return;
                }
            }
            #endregion

            // 展示属性
            bool isShowElementType = SetShow("showElementType", (int)KeyValueEnum.ElementType);
            // Each condition counts as shown only when its property parses to true. A missing
            // property, an unparseable value or a null DataPropertyAccess all give false.
            bool isShowScop = SetShow("showScope", (int)KeyValueEnum.Scop);
            bool isShowContext = SetShow("showContext", (int)KeyValueEnum.Context);
            bool isShowRelationCriterion = SetShow("showRelationCriterion", (int)KeyValueEnum.RelationParameters);

            // 根据配置隐藏页面筛选区域(只有一个的情况下显示)
            if (!isShowElementType && !isShowScop && !isShowContext && !isShowRelationCriterion)
            {
                // With no condition shown, the header is hidden and the settings area is shown.
                // With at least one shown, it is the other way round.
                IsVisibleHead = false;
                IsShowSet = true;
            }
            else
            {
                IsVisibleHead = true;
                IsShowSet = false;
            }
            //统一设置样式
            List<Tuple<int, bool>> shows = new List<Tuple<int, bool>>()
            {
                new  ( (int)KeyValueEnum.Context ,isShowContext),
                new  ((int)KeyValueEnum.RelationParameters,isShowRelationCriterion),
                new  ((int)KeyValueEnum.ElementType,isShowElementType),
                new  ( (int)KeyValueEnum.Scop,isShowScop)
            };
            // Each tuple pairs a KeyValueEnum index with whether that condition is shown, and
            // ConditionChanged tallies the shown entries.
            ConditionChanged(shows);
            // IsVisibleHead is overwritten here by IsPresentationVisibleHead. IsShowSet keeps the
            // value chosen above.
            IsVisibleHead = IsPresentationVisibleHead;
        }

        /// <summary>
        /// Returns the named property parsed as a bool, and false when DataPropertyAccess is null
        /// or the value is missing or not a bool.
        /// </summary>
        bool SetShow(string proName, int index)
        {
            bool isShow = false;
            if (DataPropertyAccess != null)
            {
                var extendProperty = DataPropertyAccess.GetDataPropertyBy(MainData, proName);
                if (bool.TryParse(extendProperty?.Value, out var extend))
                {
                    isShow = extend;
                }
            }
            return isShow;
        }

        /// <summary>
        /// 设置是否显示图例
        /// </summary>
        void SetShowLegend()
        {
            // IsShowLegend changes only for a parseable value. The legend state is passed to
            // _relationBusiness on every call, so the current flag is applied again even when the
            // property is missing.
            if (ExtendMethodService.TryGetDataProperty(MainData, "showLegend", out DataProperty showLegendProperty)
                && bool.TryParse(showLegendProperty.Value, out bool showLegend))
            {
                IsShowLegend = showLegend;
            }
            _relationBusiness.SetLegendVisible(IsShowLegend);
        }

        /// <summary>
        /// 设置关系深度
        /// </summary>
        void SetDepth()
        {
            // Depth is parsed as a decimal. On success, Depth is set and DepthChanged subscribers
            // receive the same value. An unparseable value changes nothing and raises no event.
            if (ExtendMethodService.TryGetDataProperty(MainData, "depth", out DataProperty depthProperty)
                && decimal.TryParse(depthProperty.Value, out decimal depth))
            {
                Depth = depth;
                DepthChanged?.Invoke(depth);
            }
        }

        /// <summary>
        /// 设置显示样式功能
        /// </summary>
        /// <returns></returns>
        bool SetShowToolStrip(string propertyName, MenuItem toolStrip)
        {
            // isChecked is also the TryParse output, and a failed parse sets it to false. The
            // method then returns false and leaves the menu item as it was. RefreshCondition
            // stores the returned value in the matching field.
            bool isChecked = false;
            if (ExtendMethodService.TryGetDataProperty(MainData, propertyName, out DataProperty showAppliedStereotypes)
                && bool.TryParse(showAppliedStereotypes.Value, out isChecked))
            {
                toolStrip.IsChecked = isChecked;
            }
            return isChecked;
        }

        void SetLayout()
        {
            // _layout and both menu items are reset first, so a missing property leaves nothing
            // checked. Any value other than "Tree" or "Radial" is still kept in _layout, but
            // neither item is checked.
            _layout = string.Empty;
            menuTree.IsChecked = false;
            menuRadial.IsChecked = false;
            if (ExtendMethodService.TryGetDataProperty(MainData, "layout", out DataProperty property))
            {
                _layout = property.Value;
                if (property.Value == "Tree")
                {
                    menuTree.IsChecked = true;
                }
                else if (property.Value == "Radial")
                {
                    menuRadial.IsChecked = true;
                }
            }
        }




        /// <summary>
        /// 下拉条件展示条件修改时刷新条件容器
        /// </summary>
        /// <param name="shows"></param>
        void ConditionChanged(List<Tuple<int, bool>> shows)
        {
            // For example, with Context and Scope shown, the tally reaches 2.
            int iCount = 0;
            shows.ForEach(o =>
            {
                if (o.Item2)
                    iCount++;
            });
        }

        /// <summary>
        /// 设置诊断分析--关系分析--是否显示子类型
        /// </summary>
        void SetIncludeSubtypes()
        {
            // The flag starts as false, and bool.TryParse also writes false on failure, so a
            // missing or invalid value gives false.
            _isIncludeSubtypes = false;
            if (ExtendMethodService.TryGetDataProperty(MainData, "includeSubtypes", out DataProperty includeSubtypesProperty))
            {
                bool.TryParse(includeSubtypesProperty?.Value, out _isIncludeSubtypes);
            }
        }

        /// <summary>
        /// 设置展开元素
        /// </summary>
        private void SetExpandedElements()
        {
            if (ExtendMethodService.TryGetDataProperty(MainData, "expandedElements", out DataProperty expandedElementsProperty))
            {
                // expandedElements is a JSON array of ids. A null result, for example from the
                // JSON text "null", becomes an empty list. Text that is not valid JSON makes
                // DeserializeObject throw, and this method does not catch it.
                _expandedElements = JsonConvert.DeserializeObject(expandedElementsProperty.Value, typeof(List<string>)) as List<string> ?? new List<string>();
            }
            else
            {
                _expandedElements = new List<string>();
            }
        }

        /// <summary>
        /// 设置抑制节点
        /// </summary>
        private void SetSuppressedElements()
        {
            if (ExtendMethodService.TryGetDataProperty(MainData, "suppressedElements", out DataProperty suppressedElementsProperty))
            {
                // Follows the same rules as SetExpandedElements, for the suppressed element ids.
                _suppressedElements = JsonConvert.DeserializeObject(suppressedElementsProperty.Value, typeof(List<string>)) as List<string> ?? new List<string>();
            }
            else
            {
                _suppressedElements = new List<string>();
            }
        }

        /// <summary>
        /// 获取移除的节点
        /// </summary>
        private void SetRemovedElements()
        {
            if (ExtendMethodService.TryGetDataProperty(MainData, "removedElements", out DataProperty removedElementsProperty))
            {
                // Follows the same rules again, for removed element ids, which RemoveFormView
                // re-reads before it acts.
                _removedElements = JsonConvert.DeserializeObject(removedElementsProperty.Value, typeof(List<string>)) as List<string> ?? new List<string>();
            }
            else
            {
                _removedElements = new List<string>();
            }
        }

        /// <summary>
        /// Routes a changed property name to the loader for that setting, and ignores unknown
        /// names. Scope goes to the Ex variant. Each of the four show names reruns
        /// SetShowCondition, which reads all four properties.
        /// </summary>
        void ITableMatrixOperate.RefreshCondition(string propertyName)
        {
            switch (propertyName)
            {
                case "contextElement":
                    SetContextElement();
                    break;
                case "relationCriterion":
                    SetBtnRelationData();
                    break;
                case "elementTypes":
                    SetBtnElementTypeData();
                    break;
                case "scope":
                    SetBtnRangeDataEx();
                    break;
                case "filterAreaExpanded":
                    SetBtnHideSetAreaData();
                    break;
                case "showElementType":
                case "showScope":
                case "showContext":
                case "showRelationCriterion":
                    SetShowCondition();
                    break;
                case "showLegend":
                    SetShowLegend();
                    break;
                case "depth":
                    SetDepth();
                    break;
                case "layout":
                    SetLayout();
                    break;
                case "cutElementNames":
                    // Each display toggle both sets its menu check and stores the parsed value in
                    // its own field.
                    _isCutElementNames = SetShowToolStrip("cutElementNames", menuCutElementNames);
                    break;
                case "showAppliedStereotypes":
                    _isShowAppliedStereotypes = SetShowToolStrip("showAppliedStereotypes", menuShowAppliedStereotypes);
                    break;
                case "showElementNumbers":
                    _isShowElementNumbers = SetShowToolStrip("showElementNumbers", menuShowElementNumbers);
                    break;
                case "showParameters":
                    _isShowParameters = SetShowToolStrip("showParameters", menuShowParameters);
                    break;
                case "includeSubtypes":
                    SetIncludeSubtypes();
                    break;
                case "expandedElements":
                    SetExpandedElements();
                    break;
                case "suppressedElements":
                    SetSuppressedElements();
                    break;
                case "removedElements":
                    SetRemovedElements();
                    break;
            }
        }

        /// <summary>
        /// 刷新数据加载
        /// </summary>
        void ITableMatrixOperate.RefreshDatas()
        {
            // Reloads the map data through LoadDataSource.
            LoadDataSource();
        }

        /// <summary>
        /// This matrix operation does nothing for the relation map, and neither do the empty
        /// members that follow.
        /// </summary>
        void ITableMatrixOperate.RefreshDataByDisplayModel(TableDisplayMode mode)
        {
        }

        void ITableMatrixOperate.RemoveFormView(List<DataItem> dataItems, bool isRow)
        {
        }

        void ITableMatrixOperate.AddExisting(List<DataItem> dataItems, bool isRow)
        {
        }

        void ITableMatrixOperate.MoveData(string id, bool isUp, bool isRow)
        {
        }

        void ITableMatrixOperate.ChangeAxes()
        {
        }

        /// <summary>
        /// 展开或收缩节点
        /// </summary>
        void ITableMatrixOperate.NodeCollegeOrExpand(string id, bool isExpand, bool isRow)
        {
            // The id is a path of node ids joined by "->", for example "A->B->C". After the node
            // is shown or hidden, the suppressed and expanded lists are re-read from MainData so
            // the fields match the stored properties.
            string[] nodePath = id.ToListBySplit("->").ToArray();
            _relationBusiness.SetVisibleNode(nodePath, isExpand);
            SetSuppressedElements();
            SetExpandedElements();
        }

        void ITableMatrixOperate.SetColumns()
        {
        }

        void ITableMatrixOperate.RemoveFormView(List<string> ids, bool isRemove)
        {
            // The removed list is re-read first. A false isRemove reloads all data instead of
            // deleting anything. Otherwise each "->" path is deleted from the map, with false
            // passed as the second argument.
            SetRemovedElements();
            if (!isRemove)
            {
                LoadDataSource();
                return;
            }
            foreach (var item in ids)
            {
                string[] nodePath = item.ToListBySplit("->").ToArray();
                _relationBusiness.DeleteNode(nodePath, false);
            }
        }

        DataItem ITableMatrixOperate.getCurrentDataItem()
        {
            return MainData;
        }

        private void btnDoBack_ItemClick()
        {
            // Back and forward navigation are keyed by MainData's id.
            GlobalInterfaceController.Instance().MainViewOperate.DoBackward(MainData.Id);
        }

        private void btnDoForward_ItemClick()
        {
            GlobalInterfaceController.Instance().MainViewOperate.DoForward(MainData.Id);
        }
        private void LocateInView()
        {
            // With nothing selected, MainData is located in the tree. Otherwise the first selected
            // shape's BusinessID is used, falling back to MainData when that id doesn't resolve to
            // a data item.
            if (relationDiagram.Selections.Length == 0)
            {
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(MainData.Id, "Central");
            }
            else
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, relationDiagram.Selections[0].BusinessID, out var item))
                {
                    ProductTreeServiceProxyer.Instance().FixPositionTreeNode(item.Id, "Central");
                }
                else
                {
                    ProductTreeServiceProxyer.Instance().FixPositionTreeNode(MainData.Id, "Central");
                }

            }
        }
        bool ITableMatrixOperate.ExportExcel(string path)
        {
            // Excel export always reports false here.
            return false;
        }
        async void SelectContext()
        {
            var viewModel = new SingleSelectionViewModel();
            // For these two schema ids, the chooser is limited to the Activity or Block schema.
            // For any other schema it opens unfiltered.
            if (MainData.SchemaId == "b3a1488d-297b-4994-84e9-2b717709a136")
            {
                viewModel.FilterSchemaIds = new List<string>() { "Activity".ToSchemaId(SchemaOrigin.CreationToolset) };
            }
            else if (MainData.SchemaId == "c9bca98c-af13-437c-bebb-c83cecc3047c")
            {
                viewModel.FilterSchemaIds = new List<string>() { "Block".ToSchemaId(SchemaOrigin.CreationToolset) };
            }
            var dlg = new ProjectTreeSingleSelectionView(viewModel);
            dlg.Title = "选择元素";
            // The dialog is modal to the desktop main window. A null result leaves every value
            // unchanged.
            string? user = await dlg.ShowDialog<string>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow!);
            if (user != null)
            {
                // The chosen id is always kept, but ContextData is set only when that id resolves.
                // The property is written back only while MainData still resolves in the current
                // work, and the data is reloaded in every case.
                _contextValue = user;
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, user, out DataItem? data))
                {
                    ContextData = data.Value;
                }
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, MainData.Id, out var relationItem))
                    RefreshProperty("contextElement", user);

                LoadDataSource();
            }
        }

        async void SelectElementType()
        {
            var viewModel = new ElementTypeMultiSelectionViewModel();
            // The dialog returns a dictionary from id to name. For example,
            // {"id1":"Block","id2":"Port"} shows "Block;Port" and stores "id1;id2". Unlike
            // SetBtnElementTypeData, this text has no trailing separator.
            viewModel.SelectedDataIds = ElementTypeDic.Keys.ToList();
            var dlg = new ElementTypeMultiSelectionView(viewModel);
            dlg.Title = "选择元素类型";
            Dictionary<string, string>? user = await dlg.ShowDialog<Dictionary<string, string>>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow!);
            if (user != null)
            {
                ElementType = string.Join(";", user.Values);
                ElementTypeDic = user;
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, MainData.Id, out var relationItem))
                    RefreshProperty("elementTypes", string.Join(";", ElementTypeDic.Keys));
            }
        }

        async void SelectRange()
        {
            var viewModel = new MultiSelectionViewModel();
            // _rangeValue, if set, preselects the ids that are already in scope.
            if (_rangeValue != null)
                viewModel.SelectedDataIds = _rangeValue.ToListBySplit(';').ToList();
            var dlg = new ProjectTreeMultiSelectionView(viewModel);
            dlg.Title = "选择范围";
            List<string>? user = await dlg.ShowDialog<List<string>>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow!);
            if (user != null)
            {
                var str = string.Join(";", user);
                _rangeValue = str;
                // After GetRangeDicData runs, Range shows RangeDic's values joined by ';', while
                // the scope property stores the raw id list.
                GetRangeDicData(str);
                Range = string.Join(";", RangeDic.Values);
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, MainData.Id, out var relationItem))
                    RefreshProperty("scope", str);
            }
        }

        bool ITableMatrixOperate.IsPresentation { get; set; }
        void ITableMatrixOperate.OnGrid()
        {
            // The grid toggle sits between BeginTransactionCommandSet and
            // EndTransactionCommandSet, so the two calls must stay paired around it.
            WholeCommandService.Instance().BeginTransactionCommandSet("显示网格");

            relationDiagram.ShowGrid = !relationDiagram.ShowGrid;

            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        void ITableMatrixOperate.OnExpand()
        {
            // Fits the diagram to the current scroll viewport size with FullFill.
            double iWidth = ScrollViewWidth;
            double iHeight = ScrollViewHeight;
            Size panelSize = new Size(iWidth, iHeight);
            relationDiagram.FillDiagram(panelSize, FillFullType.FullFill);
        }
        void ITableMatrixOperate.OnScale(double value)
        {
            relationDiagram.SetZoom(value);
        }
        bool ITableMatrixOperate.IsShowProgress { get; set; }
        object? ITableMatrixOperate.GetAllData()
        {
            // Returns null for every call.
            return default;//获得当前模式下的全部数据
        }

        Diagram? ITableMatrixOperate.GetCurrentDiagram()
        {
            return relationDiagram;//获得当前的画布
        }

        IImage? ITableMatrixOperate.SavePicture(string imgName)
        {
            //获得图像用于绘制报告（失去焦点的重绘方式）
            return relationDiagram?.CopyToImage(imgName);
        }
        void ITableMatrixOperate.HistoryOperUndo(ICommand command)
        {
            // Invalidate follows the undo so the canvas redraws with the restored state. Redo
            // below works the same way.
            relationDiagram.UndoCommand(command);
            relationDiagram.Invalidate();
        }

        void ITableMatrixOperate.HistoryOperRedo(ICommand command)
        {
            relationDiagram.RedoCommand(command);
            relationDiagram.Invalidate();
        }

        void ITableMatrixOperate.ResetBackForwardEnable()//设置浏览历史是否可用
        {
            // Recomputes the back and forward availability through InitBackForwardEnable.
            InitBackForwardEnable();
        }
    }
}
