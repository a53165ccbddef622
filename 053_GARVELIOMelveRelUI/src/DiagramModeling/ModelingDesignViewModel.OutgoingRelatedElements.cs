/*
 * Expands a diagram element onto the canvas with the elements it points to: either the targets of
 * its outgoing relation data, or the owner of its data item. Each step looks up business data in
 * the current work. It reuses a canvas element already linked to that data through a DataRelation,
 * or else creates a shape at a random point and stores a new DataRelation from the data id to the
 * element id. FindShapeMapByBusData and IsCreatedRelationDataMap later read those stored
 * DataRelations, so repeated expansions reuse shapes and skip relation lines already drawn. Errors
 * in the creating methods are caught and written to the console rather than thrown.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        #region 缓存的方法

        //根据依赖关系创建出向连接数据
        private Dictionary<IElement, DataItem> CreateOutgoingRelateElement(IElement element, DataItem eleData , List<string> selectedRelations, FindScope scope)
        {
            // Maps each target shape, whether found or created, to its target data item; this
            // dictionary is the method's result.
            Dictionary<IElement, DataItem> Alldatas = new Dictionary<IElement, DataItem>();
            try
            {
                //选择出向依赖列表
                if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, eleData.Id, out List<DataItem> OutgoingRelateDatas))
                {
                    // Passing false makes the Package scope test each relation's TargetId, so only
                    // outgoing relations whose target lies in the element's package are kept;
                    // WholeProject passes the list through unchanged.
                    var RelationDatas = FilterDataItemByScope(eleData, scope, OutgoingRelateDatas, false);
                    if (RelationDatas?.Count == 0)
                        return Alldatas;
                    // The element's lines are read once before the loop, so the duplicate check
                    // only sees lines that existed when the method was entered.
                    List<ILine> lines = element.GetLines();
                    foreach (var relationData in RelationDatas)
                    {
                        // A relation is drawn only when its schema is among the selected ones, no
                        // existing line of the element is already linked to this relation data,
                        // and its target data item can be found in the current work.
                        if (selectedRelations.Contains(relationData.SchemaId) && !IsCreatedRelationDataMap(lines, relationData) &&
                            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, relationData.TargetId, out DataItem targetData))
                        {
                            //数据创建元素
                            List<IElement> Allmaps = CurrentCanvas.GetAllElement();
                            // The canvas element list is fetched again for each relation, so a
                            // shape created for an earlier relation is found and reused when a
                            // later relation points at the same target.
                            FindShapeMapByBusData(Allmaps, targetData, out IElement targetMap);
                            if (targetMap == null)
                            {
                                // An empty type means the target's schema has no shape type, so
                                // this relation gets neither a shape nor a line.
                                string type = GetMapTypeBySchemaId(targetData.SchemaId);
                                if (!string.IsNullOrEmpty(type))
                                {
                                    Point point = GetRandomPoint();
                                    string content = targetData.GetCaptionOfNode();
                                    ShapeCreatingParam param = new ShapeCreatingParam(Guid.NewGuid().ToString(), targetData.Value, content, type, point);
                                    var maps = CurrentCanvas.CreateShapeElement(param);
                                    if (maps?.Length > 0)
                                    {
                                        targetMap = maps[0];
                                        // Linking the new shape to targetData lets later
                                        // FindShapeMapByBusData calls find and reuse it instead of
                                        // creating another.
                                        CreateRelationDataByBusDataAndElement(targetData, targetMap);
                                    }
                                }
                            }
                            // Reached for both a reused and a newly created shape; two relations
                            // to the same target overwrite the same dictionary key, leaving one
                            // entry.
                            if (targetMap != null)
                            {
                                //创建线元素
                                Alldatas[targetMap] = targetData;
                                string Type = GetMapTypeBySchemaId(relationData.SchemaId);
                                // The line runs from the expanded element as source to the target
                                // shape, with empty value and content; its type comes from the
                                // relation's own schema, not the target's.
                                LineCreatingParam linepara = new LineCreatingParam(Guid.NewGuid().ToString(), "", "", Type, element.ID, targetMap.ID);
                                var relatemaps = CurrentCanvas.CreateLineElement(linepara);
                                if (relatemaps?.Length > 0)
                                {
                                    //设置关系线的属性
                                    SetLineProperty(relatemaps[0]);
                                    // IsCreatedRelationDataMap looks for this DataRelation from
                                    // the relation data to the line, so the same relation is
                                    // skipped on a later call.
                                    CreateRelationDataByBusDataAndElement(relationData, relatemaps[0]);
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // A failure stops the loop early, but the dictionary built up to that point is
                // still returned.
                Console.WriteLine($"CreateOutgoingRelateElement异常:{ex.Message}");
            }
            return Alldatas;
        }

        //根据包的商业数据创建出向节点
        private IElement CreateOutgoingContainmentElement(IElement element)
        {
            IElement outGoingMap = null;
            try
            {
                // Both lookups must succeed: the element needs a bound data item, and that item's
                // OwnerId must resolve in the current work; otherwise null is returned and nothing
                // is created.
                if (element.TryGetDataItem(out DataItem eleData) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, eleData.OwnerId, out DataItem outGoingData))
                {
                    //数据创建元素
                    List<IElement> Allmaps = CurrentCanvas.GetAllElement();
                    FindShapeMapByBusData(Allmaps, outGoingData, out outGoingMap);
                    if (outGoingMap == null)
                    {
                        string type = GetMapTypeBySchemaId(outGoingData.SchemaId);
                        if (!string.IsNullOrEmpty(type))
                        {
                            Point point = GetRandomPoint();
                            string content = outGoingData.GetCaptionOfNode();
                            ShapeCreatingParam param = new ShapeCreatingParam(Guid.NewGuid().ToString(), outGoingData.Value, content, type, point);
                            var maps = CurrentCanvas.CreateShapeElement(param);
                            if (maps?.Length > 0)
                            {
                                // The new shape is linked back to its data. Unlike the relation
                                // path, no data link is stored here for its line.
                                outGoingMap = maps[0];
                                CreateRelationDataByBusDataAndElement(outGoingData, outGoingMap);
                            }
                        }
                    }
                    if (outGoingMap != null)
                    {
                        string Type = "10629";//Parent2Child
                        // The line goes from the child element to the owner shape; unlike the
                        // relation path, no existing line is checked for before it is created.
                        LineCreatingParam linepara = new LineCreatingParam(Guid.NewGuid().ToString(), "", "", Type, element.ID, outGoingMap.ID);
                        CurrentCanvas.CreateLineElement(linepara);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"CreateOutgoingContainmentElement异常:{ex.Message}");
            }
            // Returns the reused or created owner shape, or null when a lookup, the type
            // resolution or the shape creation did not succeed.
            return outGoingMap;
        }

        //判断是否已经有对应关系data的Line了（复合节点没有放入元素库，无法取得UID）
        private bool IsCreatedRelationDataMap(List<ILine> lines, DataItem data)
        {
            bool b = false;
            // A null or empty line list gives false at once, without reading any relations.
            if (lines?.Count > 0)
            {
                List<string> lineIds = lines.Select(o => o.ID).ToList();
                // True as soon as any DataRelation stored with this data item as its source
                // targets the ID of one of the element's lines.
                if (DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, data.Id, out List<DataRelation> datarels))
                {
                    foreach (var item in datarels)
                    {
                        if (lineIds.Contains(item.TargetId))
                        {
                            b = true;
                            break;
                        }
                    }
                }
            }
            return b;
        }

        //从元素集中根据关联关系获取元素
        void FindShapeMapByBusData(List<IElement> AllElements, DataItem BusData, out IElement FindElement)
        {
            FindElement = null;
            // Picks the first element, in relation order, whose ID is the target of a DataRelation
            // sourced at the business data; FindElement stays null when the list is empty or no
            // relation matches.
            if (AllElements?.Count > 0 && DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, BusData.Id, out List<DataRelation> Relations))
            {
                foreach (DataRelation rel in Relations)
                {
                    var matchedElement = AllElements.Find(o => o.ID == rel.TargetId);
                    if (matchedElement != null)
                    {
                        FindElement = matchedElement;
                        break;
                    }
                }
            }
        }

        //根据搜索范围过滤建模数据
        private List<DataItem> FilterDataItemByScope(DataItem currentData, FindScope scope, List<DataItem> RelationDatas, bool isSourceData)
        {
            List<DataItem> FilterDatas = new List<DataItem>();
            // A scope other than WholeProject and Package matches no case and yields an empty
            // list.
            switch (scope)
            {
                case FindScope.WholeProject:
                    // Assigns the caller's list itself, so the same list object is returned.
                    FilterDatas = RelationDatas;
                    break;
                case FindScope.Package:
                    // Keeps a relation only when its chosen end (SourceId if isSourceData, else
                    // TargetId) is among the items owned by the package that owns currentData;
                    // with no package owner or no owned items the result is empty.
                    if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, currentData.Id, out BusinessModel pack))
                    {
                        if (DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, pack.Id, out List<DataItem> packdatas))
                        {
                            foreach (var relationData in RelationDatas)
                            {
                                if (isSourceData)
                                {
                                    if (packdatas.Exists(o => o.Id == relationData.SourceId))
                                    {
                                        FilterDatas.Add(relationData);
                                    }
                                }
                                else
                                {
                                    if (packdatas.Exists(o => o.Id == relationData.TargetId))
                                    {
                                        FilterDatas.Add(relationData);
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
            return FilterDatas;
        }

        private Point GetRandomPoint()
        {
            int dis_h = CurrentCanvas.DisplayHeight;
            int dis_w = CurrentCanvas.DisplayWidth;
            Random rdm = new Random();
            // The upper bound of Next is exclusive, so on an 800 by 600 display x falls in 10..789
            // and y in 10..589, keeping a 10-unit margin from the left and top.
            int width = rdm.Next(10, dis_w - 10);
            int height = rdm.Next(10, dis_h - 10);
            return new Point(width, height);
        }

        //创建关系线时设置线线属性
        private void SetLineProperty(IElement lineMap)
        {
            try
            {
                if (lineMap is ILine map)
                {
                    // When the new line has any key points, they are replaced with an empty array.
                    if(map.GetKeyPoints().Length > 0)
                        CurrentCanvas.UpdateBorderPoints(map, Array.Empty<Point>());
                    // A ManyToMany line type is changed to OneToOne; other line types are left
                    // unchanged.
                    if (map.LineType == LineType.ManyToMany)
                    {
                        CurrentCanvas.UpdateValue(map, "LineType", LineType.OneToOne);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"SetLineProperty异常:{ex.Message}");
            }
        }

        /// <summary>
        /// 构造Relation创建Map对应关系，并保存到Work中
        /// </summary>
        /// <param name="dataItem">业务数据</param>
        /// <param name="element">Map元素</param>
        private void CreateRelationDataByBusDataAndElement(DataItem dataItem, IElement element)
        {
            // The DataRelation is stored under the package that owns the data item. Without a
            // package owner nothing is stored, and FindShapeMapByBusData and
            // IsCreatedRelationDataMap then cannot find this element.
            if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out BusinessModel pkgdata))
            {
                DataRelation rel = new DataRelation()
                {
                    SourceId = dataItem.Id,
                    TargetId = element.ID,
                };
                DataExtends.AddNew(SingleApp.Instance().CurrentWork, pkgdata.Id, rel);
            }
        }
        #endregion

        #region  绘图区域临时方法（主要用来测试功能）

        //显示元素
        private async void DisplayElements(IElement map)
        {
            // Without a bound data item the method returns and no window is shown.
            bool Founded = map.TryGetDataItem(out DataItem maindata);
            if (Founded)
            {
                IWindowService winservice = CommonServiceProvider.GetService<IWindowService>();
                DisplayMapElementViewModel ViewModel = new DisplayMapElementViewModel();
                // Only shapes pass their current nested structure to the dialog as existing data;
                // other elements open it with none.
                if (map is IShape maps)
                {
                    ViewModel.SetExistData(new NestedStructureEntity[1] { ConvertToMapStructBy(maps) });
                }
                ViewModel.InitData(maindata, true);
                List<NestedStructureEntity> entities = await winservice.ShowWindow<List<NestedStructureEntity>>(ViewModel);
                // A null or empty result from the window means the user chose nothing, so no
                // command set is opened.
                if (entities?.Count > 0)
                {
                    // The child additions are wrapped in one named transaction command set so they
                    // form a single command; EndTransactionCommandSet must follow
                    // BeginTransactionCommandSet.
                    WholeCommandService.Instance().BeginTransactionCommandSet("显示元素");
                    AddChildMapsForShape(map as IShape, entities);
                    WholeCommandService.Instance().EndTransactionCommandSet();
                }
            }
        }
        #endregion
    }
}
