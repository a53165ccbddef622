/*
 * Turns a line drawn between two diagram shapes into the connector lines that the data model
 * records for it, and builds diagram content from model-library files. DisplayUnderlyingConnectors
 * reads the connector ids stored against the drawn line and asks DisplayPorts to show the ports
 * those connectors use on both end shapes; IsCreatePort picks those ports by searching recursively
 * through types. It then uses GetLineOfEnd to find each connector's drawn ends, creates the lines
 * that are missing and removes the drawn line. The shared fields isCreatingByCommand and
 * tempDragSchemaId are set just around each line creation. For the model library,
 * DownloadModelibFile fetches a file through the communication client, ReadModelibDatas
 * deserializes a SerializableModelibView from XML, and CreateMapByDragModelib copies its items and
 * relations under the current package within one command set.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.GarleRen;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.Modelib.Common;
using Avalonia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Modelib;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    /// <summary>
    /// 视图-建模设计
    /// </summary>
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        #region 辅助

        /// <summary>
        /// 显示连接对象两端可挂载对象(及对应端口)
        /// </summary>
        /// <param name="ele"></param>
        private void DisplayUnderlyingConnectors(IElement ele)
        {
            //如果新增元素是连接线
            if (ele is ILine line)
            {
                //连接线的箭头端
                IElement sourceArrowElement = line.GetSourceElement();
                // The border numbers of both line ends go into each displayed port's FixedText, so
                // ports on an end shape are tagged with the border the line touches.
                int sBorderNo = line.Start.BorderNo;

                //线的另一端
                IElement endArrowElement = line.GetTargetElement();
                int eBorderNo = line.End.BorderNo;

                // A line with a dangling end is not expanded, and returning here also leaves the
                // drawn line on the canvas, because the removal at the end of the method is not
                // reached.
                if (sourceArrowElement == null || endArrowElement == null)
                {
                    return;
                }

                // Both end shapes must carry a data item, because DisplayPorts reads its type
                // property to find the candidate ports.
                if (!sourceArrowElement.TryGetDataItem(out DataItem sourceItem) 
                    || !endArrowElement.TryGetDataItem(out DataItem endItem))
                {
                    return;
                }

                //缓存所有的当前连接对象及其连接对象的模型数据
                List<DataItem> connectorList = new List<DataItem>();

                //两端可挂载对象的数据缓存
                List<DataItem> itemList = new List<DataItem>();

                //从数据层授权连接获得当前连接中使用到的所有授权连接
                if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, ele.ID, out List<DataRelation> maps))
                {
                    //大点中组成的授权id列表
                    string[] ids = maps[0].SourceId.ToListBySplit(";");

                    // Only the first relation that targets the drawn line is read; its SourceId is
                    // a ';'-separated id list, so "c1;c2" yields two connector ids.
                    if (ids.Length > 0)
                    {
                        foreach (string id in ids)
                        {
                            // An id with no data item is skipped and stays out of connectorList;
                            // the cleanup loop below then keeps the other lines on the source
                            // shape.
                            if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out DataItem item))
                            {
                                continue;
                            }

                            connectorList.Add(item);

                            //从授权连接取源模型数据
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.SourceId, out DataItem sourceItemTemp)
                                && !itemList.Exists(o => o.Id == sourceItemTemp.Id))
                            {
                                // itemList collects the model ends of every connector, unique by
                                // Id, and is the ends list that DisplayPorts and IsCreatePort
                                // match against; connectors A1→B1 and A1→B2 give {A1, B1, B2}.
                                itemList.Add(sourceItemTemp);
                            }

                            //从授权连接取目标模型数据
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.TargetId, out DataItem targetItem)
                                && !itemList.Exists(o => o.Id == targetItem.Id))
                            {
                                itemList.Add(targetItem);
                            }
                        }
                    }
                }

                //显示两端元素可挂载的端口
                DisplayPorts(sourceArrowElement,sourceItem,itemList, sBorderNo);
                // Ports are requested on both ends before the shape search below, which looks for
                // connector ends among each end shape and its attached elements.
                DisplayPorts(endArrowElement, endItem,itemList, eBorderNo);

              
                List<IShape> sourceList = new List<IShape>();
                List<IShape> targetList = new List<IShape>();

                // allList merges both sides, so GetLineOfEnd can match either end of a connector
                // on either shape or its attachments, whichever way the line was drawn.
                List<IShape> allList = new List<IShape>();

                if (sourceArrowElement is Shape sourceShape)
                {
                    sourceList.Add(sourceShape);
                    sourceList.AddRange(sourceShape.GetAttachAllElement().ToList());
                }

                if (endArrowElement is Shape endShape)
                {
                    targetList.Add(endShape);
                    targetList.AddRange(endShape.GetAttachAllElement().ToList());
                }

                allList.AddRange(sourceList);
                allList.AddRange(targetList);

                //以下创建连接对象
                foreach (DataItem item in connectorList)
                {
                    // elementType is both the type of the line to create and the TypeID used to
                    // spot an existing line of the same kind.
                    string elementType = GetMapTypeBySchemaId(item.SchemaId);

                    //连接之间的连接
                    DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, item.Id, out List<DataRelation> relationMaps);

                    IShape? sourceEnd = null;
                    //查找在模形中源端所属的连接
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.SourceId, out DataItem sourceEp))
                    {
                        // sourceEnd is the first shape in allList that the connector's source
                        // model item maps to through a relation; it is null if no such shape is
                        // drawn.
                        sourceEnd = GetLineOfEnd(sourceEp, allList);
                    }

                    IShape? targetEnd = null;
                    //查找在模形中目标端所属的连接
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.TargetId, out DataItem endItemTemp))
                    {
                        targetEnd = GetLineOfEnd(endItemTemp, allList);
                    }

                    // A connector is created only when both of its ends resolve to drawn shapes;
                    // otherwise it is skipped without notice.
                    if (sourceEnd != null && targetEnd != null)
                    {
                        // The candidates run from sourceEnd to targetEnd with the same type; lines
                        // in the opposite direction are not counted.
                        var connectors = sourceEnd.GetLines().FindAll(o =>
                            o.GetSourceElement()?.ID == sourceEnd.ID
                            && o.GetTargetElement()?.ID == targetEnd.ID
                            && o.TypeID == elementType);

                        // A new line is drawn unless one of the candidates is already the target
                        // of a relation from this connector item, which is the link added below
                        // when a line is created. A candidate without such a relation still leads
                        // to creation.
                        if ((connectors.Count <= 0
                            || relationMaps == null
                            || !connectors.Exists(o => relationMaps.Exists(a => a.TargetId == o.ID))) )
                        {
                            //通过关系数据进行展示
                            //创建连接对象，增加对象事件后，拓扑图上也将显示所述连接

                            //不满足连接器规则的连接不创建
                            if (item.SchemaId.IsGeneralizationFrom("Connector".ToSchemaId())
                                && !IsMeetConnectorRule(item, sourceEnd, targetEnd))
                            {
                                // Connector-derived items must also pass IsMeetConnectorRule
                                // against the two resolved ends; the skip comes before the flag is
                                // set, so no reset is needed.
                                continue;
                            }

                            // isCreatingByCommand and tempDragSchemaId are shared fields of this
                            // class, set just before the canvas creates the line and cleared after
                            // this connector is handled.
                            isCreatingByCommand = true;

                            tempDragSchemaId = item.SchemaId;

                            // The line gets a fresh GUID, the connector's Value for both text
                            // arguments, and the IDs of the two resolved shapes as its ends.
                            IElement[] eles = CurrentCanvas.CreateLineElement(
                                new LineCreatingParam(Guid.NewGuid().ToString(), item.Value, item.Value, elementType, sourceEnd.ID, targetEnd.ID));

                            if (eles.Length > 0)
                            {
                                foreach (IElement addedl in eles)
                                {
                                    // Only returned elements that have a TypeID are linked to the
                                    // connector item in the data layer and passed to
                                    // SpecialProcessByDisplayRelation.
                                    if (!string.IsNullOrEmpty(addedl.TypeID))
                                    {
                                        //数据层中建立连接
                                        if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, CurrentMapsetModel.Id, out BusinessModel vm))
                                        {
                                            // This item-to-element relation is what the existence
                                            // check above finds on a later run; it is stored only
                                            // when the current mapset has a package owner.
                                            DataRelation relation = new DataRelation
                                            {
                                                SourceId = item.Id,
                                                TargetId = addedl.ID
                                            };

                                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, vm.Id, relation);
                                        }

                                        SpecialProcessByDisplayRelation(addedl, item);
                                    }
                                }

                                //将连接对象数据修改为正确
                                ExtendMethodService.ModifyElementItem(item);

                                //图元验证结果不通过的需要重新刷新图元显示
                                if (GlobalInterfaceController.Instance().ValidationResultOperate.IsExistValidationResult(item.Id, out SeverityKind result))
                                {
                                    // The severity is passed as text shifted by one, so a
                                    // SeverityKind with value 0 becomes "1"; only the first
                                    // created element is refreshed.
                                    ExtendMethodService.RefreshMapElement(eles[0], MapRefreshFirstType.TopColorLabel, MapRefreshSecondType.ValidationResult,
                                    new PropertyItem("", "", ((int)result + 1).ToString()));
                                }

                            }

                            isCreatingByCommand = false;
                        }
                    }
                }

                //删除一端连接两个端口的情况
                //先获取连接线的端点对象列表
                var list = sourceArrowElement.GetLines();
                // The drawn line is taken out of the list, so the cleanup below removes only the
                // other lines on the source shape; the drawn line is removed last on its own.
                list.Remove(line);

                foreach (var oldLine in list)
                {
                    bool isRemove = true;
                    // The decision reads the drawn line's relation, not oldLine, so it is the same
                    // for every line in the list. All are removed when no relation exists or every
                    // listed id was loaded into connectorList, and all are kept when any id was
                    // skipped.
                    if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, ele.ID, out List<DataRelation> oldMaps))
                    {
                        //大点中组成的授权id列表
                        string[] ids = oldMaps[0].SourceId.ToListBySplit(";");
                        if (ids.Length > 0)
                        {
                            foreach (string id in ids)
                            {
                                if (!connectorList.Exists(o => o.Id == id))
                                {
                                    isRemove = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (isRemove)
                    {
                        CurrentCanvas.RemoveElement(new IElement[] { oldLine });
                    }
                }

                // The drawn line is removed, leaving the connector lines created above in its
                // place.
                CurrentCanvas.RemoveElement(new IElement[] { ele });
            }
        }

        /// <summary>
        /// 逐级检索可显示的端口
        /// </summary>
        /// <param name="element"></param>
        /// <param name="item"></param>
        /// <param name="ends"></param>
        /// <param name="borderNo">边号</param>
        private void DisplayPorts(IElement element, DataItem item, List<DataItem> ends, int borderNo)
        {
            // Elements that are not shapes are ignored.
            if (element is IShape shapeElement)
            {
                //取附加的图元(这些图元会发生移动，而非依附)
                List<IShape> attachMaps = shapeElement.GetAttachElement(false);

                // The candidate ports are the child items of the model named by the element's type
                // property; without that property, only the recursion into attached ports below
                // runs.
                if (item.TryGetDataProperty("type", out DataProperty type)
                    && DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, type.Value, out List<DataItem> items))
                {
                    List<PropertyItem> ports = new List<PropertyItem>();

                    List<DataItem> conjugations = new List<DataItem>();//带对衬的端口

                    foreach (DataItem dataItem in items)
                    {
                        //端口搜索会影响到授权连接产生错误，如两部件A、B之间存在端口A1和端口A2，则A1和A2均会显示

                        //在模型中检查是否已有端口
                        if (attachMaps.Count > 0
                            && DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataRelation> maps))
                        {
                            // A candidate is skipped when it already maps to one of the attached
                            // shapes, so existing ports are not added again.
                            if (maps.Exists(o => attachMaps.Exists(a => a.ID == o.TargetId)))
                            {
                                continue;
                            }
                        }

                        // A candidate is shown only if it, or something reachable through its own
                        // type, is one of the connector ends gathered by the caller.
                        if (IsCreatePort(dataItem, ends))
                        {
                            //只有端口类型创建时带有类型ID这一属性
                            string mapType = GetMapTypeBySchemaId(dataItem.SchemaId);
                            // The PropertyItem carries the item's id, value and caption, with the
                            // map type in TypeID and the border number as text in FixedText, so
                            // border 2 gives "2".
                            ports.Add(new PropertyItem(dataItem.Id, dataItem.Value,
                                dataItem.GetCaptionOfMapElement(), OperType.SetEveMapElement)
                            {
                                TypeID = mapType,
                                FixedText = borderNo.ToString()//边号
                            });

                            // Only Port-derived candidates have their arrow direction set below;
                            // other shown items are not touched there.
                            if (dataItem.SchemaId.IsGeneralizationFrom("Port".ToSchemaId()))
                            {
                                conjugations.Add(dataItem);
                            }
                        }
                    }

                    //创建端口
                    if (ports.Count > 0)
                    {
                        // All collected ports are added to the shape in one Anchor/Add refresh.
                        ExtendMethodService.RefreshMapElement(shapeElement, MapRefreshFirstType.Anchor, MapRefreshSecondType.Add, ports.ToArray());
                    }

                    //处理带对衬的端口
                    if (conjugations.Count > 0)
                    {
                        foreach (DataItem conjugation in conjugations)
                        {
                            //获取自身端口的方向
                            if (!DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess ioda))
                            {
                                // Without the property access service, this port's direction is
                                // left unset and the loop moves to the next port.
                                continue;
                            }

                            // The port's own direction property takes precedence over the
                            // direction taken from its type block in the else branch.
                            var direction = ioda.GetDataPropertyBy(conjugation, "direction");
                            if (direction != null)
                            {
                                // A direction property that exists but is empty skips the port
                                // entirely; it does not fall back to the type block.
                                if (string.IsNullOrEmpty(direction.Value)) continue;

                                var dir = direction.Value;
                                //判断是否带对衬
                                var temp = conjugation.TryGetDataProperty("isConjugated", out DataProperty val);
                                if (temp && bool.TryParse(val.Value, out bool result))
                                {
                                    if (result)
                                    {
                                        // A conjugated port shows the reverse direction: "in"
                                        // becomes "out" and "out" becomes "in", while other values
                                        // such as "inout" pass through unchanged. An isConjugated
                                        // value that does not parse as a bool counts as not
                                        // conjugated.
                                        if (dir == "in") dir = "out";
                                        else if (dir == "out") dir = "in";
                                    }
                                }
                                ExtendMethodService.RefreshMapElement(conjugation, MapRefreshFirstType.ArrowDirection, MapRefreshSecondType.ArrowDirection,
                                    new PropertyItem("", "", ConvertToByDirection(dir).ToString()));
                            }

                            //直接在表中获取对应的端口的方向
                            else
                            {
                                // When the port has no direction property, the direction comes
                                // from its type item, and only if that item derives from Block.
                                if (conjugation.TryGetDataProperty("type", out DataProperty type1) &&
                                    DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, type1.Value, out DataItem block) &&
                                    block.SchemaId.IsGeneralizationFrom("Block".ToSchemaId()))
                                {
                                    string direc = ioda.GetPortDirectionByType(block.Id);
                                    string dir = direc;
                                    //判断是否带对衬
                                    var temp = conjugation.TryGetDataProperty("isConjugated", out DataProperty val);
                                    if (temp && bool.TryParse(val.Value, out bool result))
                                    {
                                        if (result)
                                        {
                                            if (direc == "in") dir = "out";
                                            else if (direc == "out") dir = "in";
                                        }
                                    }

                                    // An empty direction from the block lookup sets nothing.
                                    if (!string.IsNullOrEmpty(dir))
                                        ExtendMethodService.RefreshMapElement(conjugation, MapRefreshFirstType.ArrowDirection,
                                            MapRefreshSecondType.ArrowDirection,
                                            new PropertyItem("", "", ConvertToByDirection(dir).ToString()));
                                }
                            }
                        }
                    }
                }

                //递归检索子端口                
                foreach (IPort port in shapeElement.GetAttachElement<IPort>())
                {
                    if (port.TryGetDataItem(out DataItem portItem))
                    {
                        // Attached ports are searched the same way, with the same ends and border
                        // number, so ports nested inside ports are reached too.
                        DisplayPorts(port, portItem, ends, borderNo);
                    }
                }
            }
        }

        /// <summary>
        /// 查找是否创建元素的前提是
        /// 已创建连接线按照指定端口
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="ends"></param>
        /// <returns></returns>
        private bool IsCreatePort(DataItem dataItem, List<DataItem> ends)
        {
            // A direct hit is when the item is itself a connector end: port P1 listed in ends
            // returns true at once.
            if (ends.Exists(o => o.Id == dataItem.Id))
            {
                return true;
            }
            // Otherwise the search descends into the children of the item's type, so a part whose
            // type owns a listed port also qualifies. An item without a type, or whose type has no
            // children, returns false.
            if (dataItem.TryGetDataProperty("type", out DataProperty type)
                    && DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, type.Value, out List<DataItem> items))
            {
                foreach (DataItem subItem in items)
                {
                    if (IsCreatePort(subItem, ends))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first shape in maps whose ID is the target of a relation from dataItem and
        /// whose TypeID is not empty. Relations are tried in their stored order, and null means the
        /// item is not drawn among those shapes.
        /// </summary>
        private IShape? GetLineOfEnd(DataItem dataItem, List<IShape> maps)
        {
            if (DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataRelation> relations))
            {
                foreach (DataRelation relation in relations)
                {
                    var select = maps.Find(o => o.ID == relation.TargetId && !string.IsNullOrEmpty(o.TypeID));

                    if (select != null)
                    {
                        return select;
                    }
                }
            }

            return null;
        }

        #endregion

        /// <summary>
        /// 判断是否允许通过模型库创建元素
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private bool IsAllowCreateByModelib(ModelibEntity entity)
        {
            // Only Value and SchemaId are filled, so the drag-or-copy check sees the library
            // entry's name and type and nothing else.
            DataItem dataItem = new DataItem
            {
                Value = entity.Name,
                SchemaId = entity.LibType
            };

            return IsAllowCreateByDragOrCopy(dataItem);
        }
        #region 模型库
        /// <summary>
        /// 从服务端下载模型文件
        /// </summary>
        private async Task<bool> DownloadModelibFile(string id, string fileFullName)
        {
            try
            {
                ICommunicationService client = CommonCommunicationService.GetClient();
                // Without a client, false is returned and no message is shown.
                if (client == null)
                {
                    return false;
                }

                //从服务器下载文件
                CooperationResult<ModelibFileInfo> messageResult = await client.TryDownloadFile(id + ".zip");

                // The server file is named by the id plus ".zip", so id "m1" asks for "m1.zip";
                // data is written only when the flag is Successful.
                if (messageResult.Flag == ResultFlag.Successful)
                {
                    //将文件数据写端文件
                    BinaryWriter bw = new BinaryWriter(new FileStream(fileFullName, FileMode.Create, FileAccess.Write));
                    // FileMode.Create replaces any existing file at fileFullName with the
                    // downloaded bytes.
                    bw.Write(messageResult.Target.FileData);
                    bw.Flush();
                    bw.Close();

                    //完成之后判断文件是否存在
                    if (File.Exists(fileFullName))
                    {
                        // Success is judged by the file existing after the write; otherwise
                        // execution falls through to return false.
                        return true;
                    }
                }
                else
                {
                    SysMessageBox.Show("从服务器下载文件失败。");
                }
            }
            catch (Exception)
            {
                // Any exception in the try block, including a failed file write, reports a server
                // connection failure with the configured address and returns false.
                SysMessageBox.Show("连接服务器失败。"
                    + "\r\n服务器地址：" + LocalConfiger.Instance().ModelibServerConfig.IPAddress);
            }

            return false;
        }

        /// <summary>
        /// 从模型库文件读取视图数据
        /// </summary>
        /// <param name="fileFullName"></param>
        /// <returns></returns>
        private SerializableModelibView ReadModelibDatas(string fileFullName)
        {
            try
            {
                SerializableModelibView read = new SerializableModelibView();
                using (FileStream fileStream = new FileStream(fileFullName, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(SerializableModelibView));
                    // The file must hold XML for SerializableModelibView; any other content makes
                    // the deserializer throw, which lands in the catch.
                    read = (SerializableModelibView)serializer.Deserialize(fileStream);
                    fileStream.Close();
                }

                // A null result and any exception both return an empty view, so callers never
                // receive null but cannot tell a failed read from an empty library.
                if (read == null)
                {
                    return new SerializableModelibView();
                }

                return read;
            }
            catch
            {
                return new SerializableModelibView();
            }
        }
        /// <summary>
        /// 通过从模型库拖出模型模块创建对象
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="modelibView"></param>
        private void CreateMapByDragModelib(ModelibEntity entity, SerializableModelibView modelibView, Point point)
        {
            try
            {
                // Every step runs inside one named command set that is closed in finally, so early
                // returns and exceptions still end the set.
                WholeCommandService.Instance().BeginTransactionCommandSet(@$"模型库[{entity.Name}]");

                //从文件剥取出当前模型
                SerializableDataItem dItem = modelibView.DataItems.Find(o => o.OwnerId == entity.Id);

                // The root is the serialized item owned by the entity id; without it nothing is
                // created, though the empty command set is still closed.
                if (dItem == null)
                {
                    return;
                }

                #region 将该模型挂载在当前图集模型下

                Dictionary<string, string> tempDictionary = new Dictionary<string, string>();
                // If the current mapset has no package owner, nothing is copied.
                if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, CurrentMapsetModel.Id, out BusinessModel vm))
                {
                    //缓存当前节点下的所有子节点
                    List<DataItem> eles = new List<DataItem>();

                    // The root is copied under the package, and its old id is mapped to the copy's
                    // id in tempDictionary so that properties and relations can be remapped.
                    DataItem copyItem = dItem.Transform().CopyNew(vm.Id);

                    eles.Add(copyItem);
                    tempDictionary[dItem.Id] = copyItem.Id;
                    // CreateSubDataItem is handed the view, the old and new root ids, the package
                    // id, eles and tempDictionary before the remapping loop reads them.
                    CreateSubDataItem(modelibView, dItem.Id, copyItem.Id, vm.Id, eles, tempDictionary);

                    // A copy's property naming a copied item (默认值, Active Hyperlink) names its copy;
                    // only then is each copy stored, parent first, so the undo step it records holds it so.
                    foreach (DataItem copy in eles)
                    {
                        copy.DataProperties?.ForEach(p => { if (p.Value != null && tempDictionary.TryGetValue(p.Value, out string newId)) p.Value = newId; });
                        // MapSetModel copies go through the work's AddNew; every other item is
                        // stored through the data storage service.
                        if (copy is MapSetModel mapSet) SingleApp.Instance().CurrentWork.AddNew(vm.Id, mapSet);
                        else DataStorageService.Instance().AddNewData(copy, vm.Id);
                    }

                    foreach (SerializableDataItem relationMap in modelibView.DataRelations)
                    {
                        // Both ends must be among the copied items. A relation naming any other id
                        // makes the dictionary indexer throw KeyNotFoundException, and the method
                        // exits after finally closes the command set.
                        string sourceId = tempDictionary[relationMap.SourceId];
                        string targetId = tempDictionary[relationMap.TargetId];

                        DataRelation relation = new DataRelation()
                        {
                            SourceId = sourceId,
                            TargetId = targetId,
                            RelationType = relationMap.RelationType
                        };

                        DataExtends.AddNew(SingleApp.Instance().CurrentWork, vm.Id, relation);
                    }

                    // Only the root copy gets a shape, placed at the drop point; the
                    // hierarchically sorted list of all copies is then added to the product tree.
                    CreateShapeElementByDragNode(copyItem, point);

                    List<DataItem> lists = TreeOperateService.GetDatasetByHierarchicalSort(eles);
                    ProductTreeServiceProxyer.Instance().AddTreeNodes(lists);
                }

                #endregion
            }
            finally
            {
                WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }
        #endregion

    }
}
