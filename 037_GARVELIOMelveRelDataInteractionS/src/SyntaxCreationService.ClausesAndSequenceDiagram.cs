/*
 * Converts stored element items, whose ElementInfo is XML carrying a "x,y,width,height" rect
 * attribute, into MD shape elements for loop-node clauses, conditional-node clauses and whole
 * sequence diagrams. Conditional nodes are laid out by stacking. Each clause sits below the last
 * shape of the previous clause with a 6-unit gap, and a Split shape 6 units high fills that gap.
 * Inside a clause, a test region, a split and a body region are stacked the same way. The helpers
 * look up region items in the shared AllMaps field, so it must hold the current map set first;
 * ConvertToSeqDiagram sets it.
 */
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GARVELIO.MelveRel.CommonClass;


namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    /// <summary>
    /// 句法生成
    /// </summary>
    public partial class SyntaxCreationService
    {

        /// <summary>
        /// 转换子句包
        /// </summary>
        /// <param name="prevEle"></param>
        /// <returns></returns>
        private UMLParser.MDElement.MDShapeElement GetClauseElement(ElementItem clause, bool isfirst,string clauseType, UMLParser.MDElement.MDElement? prevEle = null)
        {
            // Builds a loop-node clause shape. The clause type picks the element class, and an
            // unrecognised type leaves it as an empty string.
            UMLParser.MDElement.MDShapeElement mdClause = new UMLParser.MDElement.MDShapeElement();
            mdClause.id = clause.Id;
            mdClause.elementClass = GetClauseClassName(clauseType);
            // elementID is set only when a data item is found; otherwise it keeps its default.
            if (Extend.ExtendMethodService.TryGetDataItem(clause, out DataItem dataItem))
            {
                mdClause.elementID = dataItem.Id;
            }
            var xdoc = new XmlDocument();
            // ElementInfo must be well-formed XML, because LoadXml throws on bad input and nothing
            // here catches it.
            xdoc.LoadXml(clause.ElementInfo);
            XmlNode root = xdoc.DocumentElement;
            if (root != null)
            {
                string rect = root.Attributes["rect"]?.Value;
                // The first clause keeps its stored rect unchanged.
                if (isfirst)
                {
                    mdClause.geometry = rect;                   
                }
                else
                {
                    if (prevEle != null)
                    {
                        // A later clause is stacked under prevEle: it keeps prevEle's x, takes y
                        // as prevEle's y plus its height plus 6, and takes width and height from
                        // its own rect. Example: prev "10,20,100,40" and own rect "0,0,120,30"
                        // give "10,66,120,30". If prevEle is null, geometry is never set.
                        string[] groups = prevEle.geometry.Split(',');
                        int height = groups[1].StringToInt() + groups[3].StringToInt()+6;
                        mdClause.geometry = $"{groups[0]},{height},{rect.Split(',')[2]},{rect.Split(',')[3]}";
                    }
                }
            }
            return mdClause;
        }

        //获取区域类型
        private string GetRegionType(ElementItem element)
        {
            // Returns "" when there is no root element, and null when the root has no regionType
            // attribute.
            string res = "";
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(element.ElementInfo);
            XmlNode root = xdoc.DocumentElement;
            if (root != null)
            {
                res = root.Attributes["regionType"]?.Value;
            }
            return res;
        }

        /// <summary>
        /// 根据子句类型返回子句元素
        /// </summary>
        /// <param name="clauseType">子句类型</param>
        /// <returns></returns>
        private string GetClauseClassName(string clauseType)
        {
            string res = "";
            // Only "Body", "Test" and "Setup" are mapped; any other value, null included, yields
            // "".
            switch (clauseType)
            {
                case "Body":
                    res = "BodyRegionForLoopNode";
                    break;
                case "Test":
                    res = "TestRegionForLoopNode";
                    break;
                case "Setup":
                    res = "SetupRegionForLoopNode";
                    break;
            }
            return res;
        }

        /// <summary>
        /// 条件节点处理
        /// </summary>
        /// <param name="diagram"></param>
        /// <param name="conditionNode"></param>
        private void FillConditionNodeElement(UMLParser.MDElement.Diagram diagram, ElementItem conditionNode)
        {
            //插入mdshape
            var mdCondition = ConvertToShape(conditionNode);
            //获取分割线

            mdCondition.extProperties["verticalCenterline"] = Guid.NewGuid().ToString();
            // Fresh GUIDs are generated on each call, so the centerline ids differ every time the
            // same node is converted.
            mdCondition.extProperties["horizontalCenterline"] = Guid.NewGuid().ToString();

            // Clauses are added to the shape's clauseCompartment before the shape itself goes into
            // the diagram.
            FillConditionNodeClause(conditionNode,mdCondition);


            // Lines whose second end is this node are appended right after the node shape.
            diagram.mdOwnedViews.mdElement.Add(mdCondition);

            //插入对应的关联线
            diagram.mdOwnedViews.mdElement.AddRange(MDLineEles.FindAll(o=>o.linkSecondEndID==conditionNode.Id));
        }

        /// <summary>
        /// Fills mainEle.clauseCompartment in the order clause, split, clause, split, …, clause,
        /// with no split after the last clause.
        /// </summary>
        private void FillConditionNodeClause(ElementItem conditionNode,UMLParser.MDElement.MDElement mainEle )
        {
            //获取所有子句
            List<ConditionClauseRegion> ClauseRegions = GetClausesRegion(conditionNode);

            //转换第一个子句
            if (ClauseRegions?.Count > 0)
            {
                foreach (var clause in ClauseRegions)
                {
                    // ClauseIds are fresh GUIDs, so comparing ids identifies the first clause
                    // without ambiguity.
                    var isfirstClause = ClauseRegions.First().ClauseId == clause.ClauseId;
                    UMLParser.MDElement.MDElement? prevEle=null;
                    if (!isfirstClause)
                    {
                        // The previous clause is found by id among the compartment's children. If
                        // it is not found, prevEle stays null and GetNewClauseGeo positions this
                        // clause as if it were first.
                        prevEle = mainEle.clauseCompartment.mdElement.Find(o => o.id == ClauseRegions[ClauseRegions.IndexOf(clause) - 1].ClauseId);
                    }
                    var mdClause=GetConditionNodeClauseElementEx(clause,isfirstClause, prevEle);
                    mainEle.clauseCompartment.mdElement.Add(mdClause);


                    if (clause.ClauseId != ClauseRegions.Last().ClauseId)
                    {
                        // The split's secondShapeID is the next clause's pre-generated ClauseId,
                        // which matches the id that clause's shape gets when it is built in the
                        // next iteration.
                        UMLParser.MDElement.MDShapeElement split = GetConditionSplitElement(mdClause, ClauseRegions[ClauseRegions.IndexOf(clause) + 1].ClauseId);
                        mainEle.clauseCompartment.mdElement.Add(split);
                    }

                }
            }

        }

        /// <summary>
        /// 获取子句内容
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private List<ConditionClauseRegion> GetClausesRegion(ElementItem conditionNode)
        {
            // Each clause element in document order becomes one region entry. ClauseId is a new
            // GUID, not taken from the XML, and BusinessId is null when businessID is absent.
            List<ConditionClauseRegion> ClauseRegions = new List<ConditionClauseRegion>();
            //获取子句包内子句
            XmlDocument dom = new XmlDocument();
            dom.LoadXml(conditionNode.ElementInfo);
            XmlNodeList clauses = dom.SelectNodes(@"//clause");
            if (clauses != null && clauses.Count > 0)
            {
                foreach (var item in clauses)
                {
                    XmlNode acdul = item as XmlNode;
                    string businessID = acdul.Attributes["businessID"]?.Value;
                    //获取子句内所有部分
                    List<string> ids = GetClauseRegionIds(acdul.OuterXml);
                    ClauseRegions.Add(new ConditionClauseRegion
                    {
                        ClauseId = Guid.NewGuid().ToString(),
                        BusinessId = businessID,
                        Regions = ids
                    });
                }
            }
            return ClauseRegions;
        }

        /// <summary>
        /// 获取子句的ID集合
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private List<string> GetClauseRegionIds(string xml)
        {
            List<string> ids = new List<string>();
            XmlDocument childdom = new XmlDocument();
            childdom.LoadXml(xml);
            XmlNodeList regions = childdom.SelectNodes(@"//region");
            if (regions != null && regions.Count > 0)
            {
                foreach (var item2 in regions)
                {
                    XmlNode region = item2 as XmlNode;
                    // A region without regionId adds a null entry, which later lookups in AllMaps
                    // will not match.
                    ids.Add(region.Attributes["regionId"]?.Value);
                }
            }
            return ids;
        }

        /// <summary>
        /// 按最新格式取子句信息
        /// </summary>
        /// <param name="clause"></param>
        /// <param name="prevEle"></param>
        /// <returns></returns>
        private UMLParser.MDElement.MDShapeElement GetConditionNodeClauseElementEx(ConditionClauseRegion clause, bool isfirstClause, UMLParser.MDElement.MDElement? prevEle = null)
        {
            // Clause shapes always use class "Clause", with the clause's BusinessId as elementID.
            UMLParser.MDElement.MDShapeElement mdClause = new UMLParser.MDElement.MDShapeElement();

            mdClause.id = clause.ClauseId;
            mdClause.elementClass = "Clause";
            mdClause.elementID = clause.BusinessId;

            // Any failure in geometry or region filling is written to the console and swallowed,
            // so the returned shape may be missing its geometry or its test/body children.
            try
            {
                    mdClause.geometry = GetNewClauseGeo(clause, prevEle);
                    FillTestBodyToClauseEx(clause, mdClause);
              
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return mdClause;
        }

        /// <summary>
        /// With prevEle, positions the clause under the last shape in the previous clause's
        /// testBodyCompartment: y is that shape's y plus its height plus 6. Without prevEle, it
        /// uses the first region's rect with y moved up 3. Example: rect "50,100,200,30" gives x
        /// 50, y 97, width 200.
        /// </summary>
        private string GetNewClauseGeo(ConditionClauseRegion ClauRegion, UMLParser.MDElement.MDElement? prevEle = null)
        {
            XmlDocument chdom = new XmlDocument();

            string x = "", y = "", width = "";
            int height;

            if (prevEle != null)
            {
                var lastTestBody=prevEle.testBodyCompartment.mdElement.Last();
                x = lastTestBody.geometry.Split(',')[0];
                y = (lastTestBody.geometry.Split(',')[1].StringToInt()+lastTestBody.geometry.Split(',')[3].StringToInt()+6).ToString();
                width = lastTestBody.geometry.Split(',')[2];
            }
            else
            {
                // Regions must be non-empty and its first id must exist in AllMaps; otherwise an
                // exception is thrown and caught by the caller.
                var par = AllMaps.Find(o => o.Id == ClauRegion.Regions[0]);

                chdom.LoadXml(par.ElementInfo);
                XmlElement root = chdom.DocumentElement;
                if (root != null)
                {
                    string rect = root.Attributes["rect"]?.Value;
                    x = rect.Split(',')[0];
                    y = (rect.Split(',')[1].StringToInt()-3).ToString();
                    width = rect.Split(',')[2];
                }
            }

            // Height always comes from the clause's regions, in both branches.
            height = GetClauseHeight(ClauRegion);

            return $"{x},{y},{width},{height}";
        }
        /// <summary>
        /// Sums the last rect field (height) of each region, then adds 3 for a single region, or 3
        /// plus 6 for the split when there are more. Example: heights 30 and 40 give 79, and a lone
        /// 50 gives 53.
        /// </summary>
        private int GetClauseHeight(ConditionClauseRegion conditionClause)
        {
            int height = 0;
            foreach (var item in conditionClause.Regions)
            {
               // An id missing from AllMaps gives null here, and ElementInfo then throws.
               var res= AllMaps.Find(o => o.Id == item);
                var xdoc = new XmlDocument();
                xdoc.LoadXml(res.ElementInfo);
                XmlNode root = xdoc.DocumentElement;
                if (root != null)
                {
                    string rect = root.Attributes["rect"]?.Value;
                    if (rect != null)
                        height += rect.Split(',').Last().StringToInt();
                }

            }
            height = conditionClause.Regions.Count == 1 ? height+3 : height + 3+6;
            return height;
        }
        /// <summary>
        /// Exactly two regions are treated as test followed by body. Any other count is treated as
        /// an else clause that uses only Regions[0].
        /// </summary>
        private void FillTestBodyToClauseEx(ConditionClauseRegion clause, UMLParser.MDElement.MDShapeElement mdClause)
        {
            string[] kg = mdClause.geometry.Split(',');
            if (clause.Regions.Count == 2)
            {
                string testRegionId = clause.Regions[0];
                string bodyRegionId = clause.Regions[1];
                XmlDocument xdoc = new XmlDocument();

                UMLParser.MDElement.MDShapeElement testRegion = new UMLParser.MDElement.MDShapeElement();
                testRegion.id = testRegionId;
                testRegion.elementClass = "TestRegionForConditionalNode";
                // The 3-unit offset undoes the y-3 applied to the first clause, so the test region
                // sits at the region's stored y.
                int y = kg[1].StringToInt()+3;
                string height = "";
          
                var testEle = AllMaps.Find(o => o.Id == testRegionId);
                xdoc.LoadXml(testEle.ElementInfo);
                XmlElement root = xdoc.DocumentElement;
                if (root != null)
                {
                    string rect = root.Attributes["rect"]?.Value;
                    if (rect != null)
                    {
                        // height stays "" when the test region has no rect.
                        height = rect.Split(',')[3];
                    }

                }
                // The test region spans the clause's full x and width, with its own height.
                testRegion.geometry = $"{kg[0]},{y},{kg[2]},{height}";
                mdClause.testBodyCompartment.mdElement.Add(testRegion);


                FillMDOwnedView(testEle, testRegion, AllMaps, MDLineEles, "");

                var sp1 = new UMLParser.MDElement.MDShapeElement();
                sp1.id = Guid.NewGuid().ToString();
                sp1.elementClass = "Split";
                sp1.extProperties["type"] = "1";
                sp1.extProperties["lineStyle"] = "1";
                sp1.extProperties["firstShapeID"] = testRegion.id;
                sp1.extProperties["secondShapeID"] = bodyRegionId;
                // The split starts at the bottom of the test region and is 6 high. The body starts
                // at z+6. Example: clause "50,97,200,79" with test height 30 gives test at y 100,
                // split at 130, body at 136 with height 40, and 3+30+6+40 equals the clause height
                // of 79.
                int z = testRegion.geometry.Split(',')[1].StringToInt() + height.StringToInt();
                sp1.geometry = $"{kg[0]},{z},{kg[2]},6";

                mdClause.testBodyCompartment.mdElement.Add(sp1);
                var bodayRegion = new UMLParser.MDElement.MDShapeElement();
                bodayRegion.id = bodyRegionId;
                bodayRegion.elementClass = "BodyRegionForConditionalNode";
                string height2 = "";
                var bodyEle = AllMaps.Find(o => o.Id == bodyRegionId);
                xdoc.LoadXml(bodyEle.ElementInfo);
                XmlElement root2 = xdoc.DocumentElement;
                if (root2 != null)
                {
                    string rect = root2.Attributes["rect"]?.Value;
                    if (rect != null)
                    {
                        height2 = rect.Split(',')[3];
                    }

                }
                bodayRegion.geometry = $"{kg[0]},{z + 6},{kg[2]},{height2}";
                mdClause.testBodyCompartment.mdElement.Add(bodayRegion);
                FillMDOwnedView(bodyEle, bodayRegion, AllMaps, MDLineEles, "");
            }
            else
            {
                // The else region fills the clause below the 3-unit top offset. Example: clause
                // "50,97,200,53" gives "50,100,200,50".
                UMLParser.MDElement.MDShapeElement elseRegion = new UMLParser.MDElement.MDShapeElement();
                elseRegion.id = clause.Regions[0];
                var par = AllMaps.Find(o => o.Id == elseRegion.id);               
                elseRegion.elementClass = "ElseRegionForConditionalNode";
                elseRegion.geometry = $"{kg[0]},{kg[1].StringToInt()+3},{kg[2]},{kg[3].StringToInt()-3}";
                mdClause.testBodyCompartment.mdElement.Add(elseRegion);
                // If the region is not in AllMaps, the else shape is still added but its contents
                // are not filled.
                if (par != null)
                {
                    FillMDOwnedView(par, elseRegion, AllMaps, MDLineEles, "");
                }
            }

        }

        /// <summary>
        /// 获取子句分割线
        /// </summary>
        /// <param name="clause"></param>
        /// <returns></returns>
        private UMLParser.MDElement.MDShapeElement GetConditionSplitElement(UMLParser.MDElement.MDElement regionEle, string nextId)
        {
            // Places the split at the bottom of the last shape inside the given clause, 6 high.
            // That is exactly the gap GetNewClauseGeo leaves before the next clause.
            UMLParser.MDElement.MDShapeElement split = new UMLParser.MDElement.MDShapeElement();
            try
            {
                split.elementClass = "Split";
                split.id = Guid.NewGuid().ToString();
                split.extProperties["type"] = "1";
                split.extProperties["lineStyle"] = "1";
                split.extProperties["firstShapeID"] = regionEle.id;
                split.extProperties["secondShapeID"] = nextId;
                // An empty testBodyCompartment makes Last throw. The exception is logged, and the
                // split is returned without geometry.
                var lastClause = regionEle.testBodyCompartment.mdElement.Last();
                

                string[] groups = lastClause.geometry.Split(',');
                int y = groups[1].StringToInt() + groups[3].StringToInt();
                split.geometry = $"{groups[0]},{y},{groups[2]},6";

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return split;
        }

        /// <summary>
        /// 处理参数列表节点元素
        /// </summary>
        /// <param name="diagram"></param>
        /// <param name="firstLevelMaps"></param>
        private void FillSeqLifelineElement(UMLParser.MDElement.Diagram diagram, List<ElementItem> firstLevelMaps)
        {
            //处理生命线及其后代节点元素
            //递归函数，获取所有元素，并转成MD格式
            List<ElementItem> messages = AllMaps.FindAll(o => MsgBaseTypeIds.Contains(o.BaseType));
            // Message base types are collected before being added to RemoveSpeBaseType, so the
            // messages list is unaffected.
            RemoveSpeBaseType.AddRange(MsgBaseTypeIds);
            foreach (var map in firstLevelMaps)
            {
                GetElementTypeId(map, out string typeId, out string baseId);
                //判断第一层定框的元素，先只处理生命线这一种，暂不考虑消息转为生命线的情况
                if (baseId == "203")
                {
                    var lifeline = GetLifelineElement(map);
                    RecursionFillElementsByLifeline(map, lifeline, AllMaps, null);
                    diagram.mdOwnedViews.mdElement.Add(lifeline);
                }
            }
            //处理所有消息
            FillMessageToLifeline(messages);

            //处理非图元素，如：TimeConstraint,DurationConstraint,CombinedFragment
            var timeConstraints = AllMaps.FindAll(o => o.BaseType == "216");
            RemoveSpeBaseType.Add("216");
            foreach (var item in timeConstraints)
            {
                FillTimeConstraintElement(item);
            }
            var durationConstraints = AllMaps.FindAll(o => o.BaseType == "215");
            RemoveSpeBaseType.Add("215");
            foreach (var item in durationConstraints)
            {
                FillDurationConstraintElement(item,diagram);
            }

            // Only combined fragments with no AttachId are handled at this level.
            var combinedFragments = AllMaps.FindAll(o => o.BaseType == "202" && string.IsNullOrEmpty(o.AttachId));
            RemoveSpeBaseType.Add("202");
            foreach (var item in combinedFragments)
            {
                FillCombinedFragmentElement(item, diagram);
            }



        }

        /// <summary>
        /// 组合参数列表图到MD格式
        /// </summary>
        /// <param name="mapSet">参数列表图集</param>
        /// <returns>映射类</returns>
        public UMLParser.MDElement.Diagram ConvertToSeqDiagram(MapSetModel mapSet)
        {
            UMLParser.MDElement.Diagram diagram = new UMLParser.MDElement.Diagram();
            // Frame and diagram info are filled before AllMaps is replaced, so that step does not
            // see this map set through AllMaps.
            FillDiagramInfoAndFrameElement(mapSet, diagram);

            List<ElementItem> allMaps = mapSet.ElementModels.Values.ToList();
            // AllMaps is replaced and the export list cleared before any filling, because the
            // helpers read these shared fields.
            AllMaps = allMaps;
            MDExportElements.Clear();
            //处理关系
            List<UMLParser.MDElement.MDLineElement> mdLineElements = new List<UMLParser.MDElement.MDLineElement>();

            //处理生命线
            List<ElementItem> messages = allMaps.FindAll(o => MsgBaseTypeIds.Contains(o.BaseType));
            // First-level items are those with no AttachId that are not messages.
            List<ElementItem> firstLevelMaps = allMaps.FindAll(o => string.IsNullOrEmpty(o.AttachId) && !MsgBaseTypeIds.Contains(o.BaseType));
            foreach (var map in firstLevelMaps)
            {
                GetElementTypeId(map, out string typeId, out string baseId);
                //判断第一层定框的元素，先只处理生命线这一种，暂不考虑消息转为生命线的情况
                if (baseId == "203")
                {
                    var lifeline = GetLifelineElement(map);
                    RecursionFillElementsByLifeline(map, lifeline, allMaps, null);
                    diagram.mdOwnedViews.mdElement.Add(lifeline);
                }
            }
            //处理所有消息
            FillMessageToLifeline(messages);

            //再处理其它非图元素

            foreach(var item in firstLevelMaps)
            {
                // In the second pass, first-level items that are not lifelines are dispatched by
                // base id: 216, 215 and 202 go to their fillers, and anything else becomes a plain
                // shape added directly to the diagram.
                GetElementTypeId(item,out string typeId, out string baseId);
                //生命线已经处理过了
                if (baseId != "203")
                {
                    if (baseId == "216")
                    {
                        FillTimeConstraintElement(item);
                        // The base type is added once per matching item, not once per type.
                        RemoveSpeBaseType.Add("216");
                    }
                    else if (baseId == "215")
                    {
                        FillDurationConstraintElement(item,diagram);
                        RemoveSpeBaseType.Add("215");
                    }
                    else if (baseId == "202")
                    {
                        FillCombinedFragmentElement(item, diagram);
                        RemoveSpeBaseType.Add("202");
                    }
                    else
                    {
                        var en = ConvertToShape(item);
                        diagram.mdOwnedViews.mdElement.Add(en);
                    }
                }
            }

            return diagram;
        }

        /// <summary>
        /// Adds an element only if no element with the same id is already listed. The first one
        /// wins and its Tag is not overwritten later. Tag stores parentId, which is null by
        /// default.
        /// </summary>
        private void AddMDElementToList(UMLParser.MDElement.MDElement element, string parentId = null)
        {
            if (!MDExportElements.Exists(o => o.id == element.id))
            {              
                element.Tag = parentId;
                MDExportElements.Add(element);
            }
        }
    }
}
