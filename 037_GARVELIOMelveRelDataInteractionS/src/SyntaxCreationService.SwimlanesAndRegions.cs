/*
 * Converts diagram map items (ElementItem entries whose ElementInfo holds XML with a "rect"
 * attribute) into MD shape elements for swimlanes, state regions and loop clauses. For swimlanes,
 * GetMainSwimHeight walks the "next" chain to total the width and fill ElementsOfSwim, which
 * GetMainHorSwim later reads. The Add*ActivityPartition methods then recurse over nested
 * partitions, putting headers under their parent and cells on the main element. States and loop
 * nodes are split into regions or clauses stacked by Y, with a Split element between each
 * neighbouring pair, and child shapes and lines are attached through the Fill* helpers.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLParser.MDElement;

#endregion

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation;

/// <summary>
/// 语法生成服务
/// </summary>
public partial class SyntaxCreationService
{
  #region 垂直泳道模型统一格式创建

  /// <summary>
  /// 获取垂直泳道类成员Element
  /// </summary>
  /// <param name="element">泳道图元</param>
  /// <param name="mainWidth">垂直区域的总宽度</param>
  /// <returns></returns>
  private MDShapeElement GetMainVerSwim(ElementItem element, int mainWidth)
  {
    // Gets a fresh Guid as its id rather than reusing the map item's Id.
    var newEle = new MDShapeElement();
    newEle.id = Guid.NewGuid().ToString();
    newEle.elementClass = "Swimlane";

    try
    {
      var xmlDocument = new XmlDocument();
      xmlDocument.LoadXml(element.ElementInfo);
      var rectStr = xmlDocument.DocumentElement.Attributes["rect"]?.Value;
      if (rectStr != null)
      {
        var rectAttr = rectStr.Split(',');
        // Keeps the first, second and fourth rect values and replaces the third with the total
        // width, so the lane spans every lane in the chain.
        newEle.geometry = $"{rectAttr[0]},{rectAttr[1]},{mainWidth},{rectAttr[3]}";
      }
    }
    catch (Exception e)
    {
      // Any XML or rect parse failure is only printed, and the element is returned without
      // geometry.
      Console.WriteLine(e);
    }
      

    return newEle;
  }

  /// <summary>
  /// 填充垂直泳道中每一个泳道分区数据，包括：泳道头分区，单元格分区，以及其子泳道信息
  /// </summary>
  /// <param name="parition">泳道分区，可能是垂直/水平泳道头，也可能是垂直/水平泳道</param>
  /// <param name="parentEle">泳道分区的父prtition</param>
  /// <param name="mainEle">该泳道类</param>
  private void AddVerActivityPartition(ElementItem parition, MDElement parentEle, MDElement mainEle)
  {
    var xmlDocument = new XmlDocument();
    xmlDocument.LoadXml(parition.ElementInfo);
    var xmlNode = xmlDocument.DocumentElement;
    if (xmlNode != null)
    {
      // The rect string is split by comma below, so a partition without a rect attribute throws on
      // Split.
      var rectAttr = xmlNode.Attributes["rect"]?.Value; //Rect中有4个值，前两个Rect[0]为泳道头X和Y值，后两个Rect[3]是高度和宽度，与上一把泳道对应，在标准泳道头中，Rect[3]为宽度 ，实例值为（24.388698557344508，10.0，-10，1140.283822592654）
      var headHeight = xmlNode.Attributes["headHeight"]?.Value; //泳道头的高度

      // 填充泳道头
      var swimlaneHeader = new MDShapeElement();
      swimlaneHeader.id = Guid.NewGuid().ToString();
      swimlaneHeader.elementClass = "SwimlaneHeader";
      swimlaneHeader.extProperties["rotated"] = "false"; //false为水平泳道头
      if (parition.TryGetDataItem(out var dataItem))
      {
        swimlaneHeader.elementID = dataItem.Id;
      }

      var headRect = rectAttr.Split(',');
      // SwimNestNum is shared state and is reset here, because GetSwimHeaderHeight only adds to
      // it.
      SwimNestNum = 0;
      GetSwimHeaderHeight(parition, false, SwimNestNum);
      // The header spans its own header height plus one more header height per nested level. For
      // example, headHeight 30 with SwimNestNum 2 gives 30 + 60 = 90.
      var Width=headHeight.StringToInt();
      if (SwimNestNum > 0)
      {
        Width =Width+headHeight.StringToInt()* SwimNestNum;
      }
      swimlaneHeader.geometry = $"{headRect[0]},{headRect[1]},{headRect[2]},{Width}";
      // The header goes under the parent header element, so nested headers form a tree, while
      // cells are added flat to mainEle.
      parentEle.mdOwnedViews.mdElement.Add(swimlaneHeader);

      // Sub-partitions of a vertical swimlane are the items attached to this partition with base
      // type "112". They are visited in AllMaps order, without sorting.
      var subPartitionEles = AllMaps.FindAll(o => o.AttachId == parition.Id && o.BaseType == "112");
      if (subPartitionEles?.Count == 0)
      {
        //无子泳道
        var centerLineId = Guid.NewGuid().ToString();
        // The same id is given to the cell content filled below, so the header and its cell share
        // one centre line.
        swimlaneHeader.extProperties["verticalCenterline"] = centerLineId;

        var cellFillArea = new MDShapeElement();
        cellFillArea.id = Guid.NewGuid().ToString();
        cellFillArea.elementClass = "SwimlaneCell";
        // The cell starts below the header. For rect "10,20,-10,300" and headHeight 30, the value
        // stored in x is 20 + 30 = 50 and the height is 300 - 30 = 270, giving "10,50,-10,270".
        var height = headRect[3].ToString().StringToInt() - headHeight.StringToInt();
        var x = headRect[1].ToString().StringToInt() + headHeight.StringToInt();
        cellFillArea.geometry = $"{headRect[0]},{x},{headRect[2]},{height}";
        mainEle.mdOwnedViews.mdElement.Add(cellFillArea);

        // Only a leaf partition gets a cell and owned content; partitions with sub-partitions pass
        // on to their children.
        FillMDOwnedView(parition, cellFillArea, AllMaps, MDLineEles, centerLineId);
      }
      else
      {
        foreach (var ele in subPartitionEles)
        {
          AddVerActivityPartition(ele, swimlaneHeader, mainEle);
        }
      }
    }
  }

  /// <summary>
  /// 递归获取所有垂直泳道宽度
  /// </summary>
  /// <param name="firstEle">泳道头所在的图元</param>
  private void GetMainSwimHeight(ElementItem firstEle)
  {
    var xmlDocument = new XmlDocument();
    xmlDocument.LoadXml(firstEle.ElementInfo);
    var xmlNode = xmlDocument.DocumentElement;
    if (xmlNode != null)
    {
      // Records every lane of the chain in visiting order. GetMainHorSwim reads the last one.
      ElementsOfSwim.Add(firstEle);

      var rectAttr = xmlNode.Attributes["rect"]?.Value; //Rect中有4个值，前两个Rect[0]为泳道头X和Y值，后两个Rect[3]是高度和宽度，与上一把泳道对应，在标准泳道中，Rect[3]为宽度 ，实例值为（24.388698557344508，10.0，-10，1140.283822592654）
      // Adds the fourth rect value to whatever MainSwimWidth already holds; the method never
      // resets it.
      MainSwimWidth += rectAttr.Split(',')[3].StringToInt();

      // Lanes are linked by the "next" attribute. Recursion stops when it is missing or the id is
      // not found in AllMaps.
      var nextSwimId = xmlNode.Attributes["next"]?.Value;
      if (nextSwimId!=null)
      {
        var nextSwimEle = AllMaps.Find(o => o.Id == nextSwimId);
        if (nextSwimEle!=null)
        {
          GetMainSwimHeight(nextSwimEle);
        }
      }
    }
  }

  #endregion

  #region 水平泳道模型统一格式创建

  /// <summary>
  /// 获取水平泳道类成员Element
  /// </summary>
  /// <param name="element">泳道图元</param>
  /// <param name="mainHeight">水平区域的总高度</param>
  /// <returns></returns>
  private MDShapeElement GetMainHorSwim(ElementItem element, int mainHeight)
  {
    var newEle = new MDShapeElement();
    newEle.id = Guid.NewGuid().ToString();
    newEle.elementClass = "Swimlane";

    try
    {
      // Reads the last lane gathered by GetMainSwimHeight. If ElementsOfSwim is empty, Last
      // throws, and the exception is caught and printed below.
      var onlyOneSwim = ElementsOfSwim.Last();
      var xmlDocument = new XmlDocument();
      xmlDocument.LoadXml(onlyOneSwim.ElementInfo);
      var xmlNode = xmlDocument.DocumentElement;
      if (xmlNode != null)
      {
        var rectAttr = xmlNode.Attributes["rect"]?.Value;
        if (rectAttr != null)
        {
          var rect = rectAttr.Split(',');
          // Keeps the first three rect values and replaces the fourth with the total height passed
          // in.
          newEle.geometry = $"{rect[0]},{rect[1]},{rect[2]},{mainHeight}";
        }
      }
      
    }
    catch (Exception e)
    {
      Console.WriteLine(e);
    }

    return newEle;
  }

  /// <summary>
  /// 填充水平泳道中每一个泳道分区数据，包括：泳道头分区，单元格分区，以及其子泳道信息
  /// </summary>
  /// <param name="parition">泳道分区，可能是垂直/水平泳道头，也可能是垂直/水平泳道</param>
  /// <param name="parentEle">泳道分区的父prtition</param>
  /// <param name="mainEle">该泳道类</param>
  private void AddHorActivityPartition(ElementItem parition, MDElement parentEle, MDElement mainEle)
  {
    var xmlDocument = new XmlDocument();
    xmlDocument.LoadXml(parition.ElementInfo);
    var xmlNode = xmlDocument.DocumentElement;
    if (xmlNode != null)
    {
      var rectAttr = xmlNode.Attributes["rect"]?.Value;
      var headHeight = xmlNode.Attributes["headHeight"]?.Value; //泳道头的高度

      // 填充泳道头
      var swimlaneHeader = new MDShapeElement();
      swimlaneHeader.id = Guid.NewGuid().ToString();
      swimlaneHeader.elementClass = "SwimlaneHeader";
      // The header flag is "true" here, against "false" in the vertical builder.
      swimlaneHeader.extProperties["rotated"] = "true"; //true为垂直泳道头
      if (parition.TryGetDataItem(out var dataItem))
      {
        swimlaneHeader.elementID = dataItem.Id;
      }

      var headRect = rectAttr.Split(',');
      SwimNestNum = 0;
      // The count of nested "114" partitions is taken first and then widens the header by one
      // headHeight per level.
      GetSwimHeaderHeight(parition, true, SwimNestNum);
      var Width = headHeight.StringToInt();
      if (SwimNestNum > 0)
      {
        Width = Width + headHeight.StringToInt() * SwimNestNum;
      }
      // For horizontal lanes the computed size replaces the third rect value, while the vertical
      // builder replaces the fourth.
      swimlaneHeader.geometry = $"{headRect[0]},{headRect[1]},{Width},{headRect[3]}";
      parentEle.mdOwnedViews.mdElement.Add(swimlaneHeader);

      var subPartitionEles = AllMaps.FindAll(o => o.AttachId == parition.Id && o.BaseType == "114");
      if (subPartitionEles?.Count == 0)
      {
        //无子泳道
        var centerLineId = Guid.NewGuid().ToString();
        swimlaneHeader.extProperties["horizontalCenterline"] = centerLineId;

        var cellFillArea = new MDShapeElement();
        cellFillArea.id = Guid.NewGuid().ToString();
        cellFillArea.elementClass = "SwimlaneCell";
        // The cell sits to the right of the header. For rect "0,40,500,120" and headHeight 30 this
        // gives "30,40,470,120", and the fourth value is copied unchanged as a string.
        var x = headRect[0].ToString().StringToInt() + headHeight.StringToInt();
        var width = headRect[2].ToString().StringToInt() - headHeight.StringToInt();
        var height = headRect[3];
        cellFillArea.geometry = $"{x},{headRect[1]},{width},{height}";
        mainEle.mdOwnedViews.mdElement.Add(cellFillArea);

        FillMDOwnedView(parition, cellFillArea, AllMaps, MDLineEles, centerLineId);
      }
      else
      {
        // Horizontal sub-partitions are visited top to bottom by their Y value before recursion.
        var dicPartitions = SortPartitionByY(subPartitionEles);
        foreach (var item in dicPartitions.Values)
        {
          if (item.BaseType != null)
          {
            AddHorActivityPartition(item, swimlaneHeader, mainEle);
          }
        }
      }
    }
  }

  /// <summary>
  /// 获取当前泳道头高度
  /// </summary>
  /// <param name="parition">泳道图元</param>
  /// <param name="isHorSwim">是否为水平泳道</param>
  /// <param name="childerLevel">子泳道嵌套数</param>
  private void GetSwimHeaderHeight(ElementItem parition, bool isHorSwim, int childerLevel=0)
  {
    // "114" marks horizontal partitions and "112" vertical ones, matching the filters in the two
    // Add*ActivityPartition methods.
    var conditionBaseType = isHorSwim ? "114" : "112";
    var subPartitionEles = AllMaps.FindAll(o => o.AttachId == parition.Id && o.BaseType == conditionBaseType);
    if (subPartitionEles?.Count > 0)
    {
      // Increments once for each partition in the subtree, this one included, that has
      // sub-partitions, before descending into them. The childerLevel argument is not read.
      SwimNestNum += 1;
      foreach (var ele in subPartitionEles)
      {
        GetSwimHeaderHeight(ele, isHorSwim, SwimNestNum);
      }
    }
    
  }

  #endregion
   
  /// <summary>
  /// 分区图元节点进行排序
  /// </summary>
  /// <param name="elements">排序数据</param>
  /// <returns>有序辞典存储</returns>
  private Dictionary<int, ElementItem> SortPartitionByY(List<ElementItem> elements)
  {
    var dicPartition = new Dictionary<int, ElementItem>();
    foreach (var element in elements)
    {
      var xmlDocument = new XmlDocument();
      xmlDocument.LoadXml(element.ElementInfo);
      var xmlNode = xmlDocument.DocumentElement;
      if (xmlNode != null)
      {
        var rectAttr = xmlNode.Attributes["rect"]?.Value; //Rect中有4个值，前两个Rect[0]为泳道头X和Y值，后两个Rect[3]是高度和宽度，实例值为（24.388698557344508，10.0，-10，1140.283822592654）
        if (rectAttr != null)
        {
          var rectStr = rectAttr.Split(',');
          // Y is the key because partitions share one X range. Two partitions whose Y converts to
          // the same integer make Add throw ArgumentException, which is not caught here. Items
          // without a rect are left out of the result.
          dicPartition.Add(rectStr[1].StringToInt(), element); //泳道分区都在同一个X值域内，所以使用分区的Y值作为Key，进行排序
        }
      }
    }

    // Rebuilds the dictionary from entries in ascending key order, so callers reading Values get
    // the partitions from top to bottom.
    var sortedMap = dicPartition.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value); //根据Key值进行升序

    return sortedMap;
  }
  
  private void FillStateElement(Diagram diagram, List<ElementItem> states)
  {
    foreach (var item in states)
    {
      var stateEle = new MDShapeElement();
      stateEle.elementClass = "State";
      // A state keeps its map item Id, and its rect string is copied unchanged as geometry.
      stateEle.id = item.Id;

      if (item.TryGetDataItem(out var dataItem))
      {
        stateEle.elementID = dataItem.Id;
      }

      var xmlDocument = new XmlDocument();
      xmlDocument.LoadXml(item.ElementInfo);
      var xmlNode = xmlDocument.DocumentElement;
      if (xmlNode != null)
      {
        var rectAttr = xmlNode.Attributes["rect"]?.Value;
        
        stateEle.geometry = rectAttr;
      }
      
      diagram.mdOwnedViews.mdElement.Add(stateEle);

      // Adds only lines whose second end is this state, that is, lines ending at it.
      var lines = MDLineEles.FindAll(o => o.linkSecondEndID == item.Id); //连线数据
      diagram.mdOwnedViews.mdElement.AddRange(lines);

      FillRegionSplitElement(item, stateEle);
    }
  }

  #region Region & Split元素
  /// <summary>
  /// 填充从Map获取到的状态图元数据
  /// </summary>
  /// <param name="parentEle">父图元</param>
  /// <param name="dElement">存储转换后数据的父数据结构</param>
  private void FillRegionSplitElement(ElementItem parentEle, MDElement dElement)
  {
    // Every attached item with a non-null base type is treated as a region.
    var regions = AllMaps.FindAll(o => o.AttachId == parentEle.Id && o.BaseType != null);
    // With a single region there is no Split, and its rect is used unchanged. When there are no
    // regions the loop below simply does nothing.
    if (regions?.Count == 1)
    {
      if (regions[0].TryGetDataItem(out var dataItem))
      {
        var regionEle = GetRegionElement(regions[0], true);
        dElement.regions.mdElement.Add(regionEle);

        FillRegionChildEleOwnedView(regions[0], regionEle, AllMaps, MDLineEles);
      }
    }
    else
    {
      foreach (var item in regions)
      {
        if (item.TryGetDataItem(out var dataItem))
        {
          var isFirst = regions.First().Id == item.Id;
          MDElement prevEle = null;
          if (!isFirst)
          {
            // Region ids equal their map item Ids, so the previous region can be found by the
            // previous item's Id among those already added.
            prevEle = dElement.regions.mdElement.Find(o => o.id == regions[regions.IndexOf(item) - 1].Id);
          }

          var regionEle = GetRegionElement(item, isFirst, prevEle);
          dElement.regions.mdElement.Add(regionEle);

          // A Split is placed after each region except the last, so n regions give n-1 Splits.
          if (regions.Last().Id != item.Id)
          {
            var splitEle = GetRegionSplitElement(regionEle, regions[regions.IndexOf(item) + 1]);
            dElement.regions.mdElement.Add(splitEle);
          }

          FillRegionChildEleOwnedView(item, regionEle, AllMaps, MDLineEles);
        }
      }
    }
  }

  /// <summary>
  /// 填充Region元素的子元素，可根据类型和嵌套规则继续解析
  /// </summary>
  /// <param name="map">Map中图元对象</param>
  /// <param name="element">Region元素</param>
  /// <param name="allMaps">所有Map数据图元</param>
  /// <param name="lines">所有连线对象</param>
  private void FillRegionChildEleOwnedView(ElementItem map, MDElement element, List<ElementItem> allMaps,
    List<MDLineElement> lines)
  {
    // Takes every item attached to the region, whatever its type; items with an empty base type
    // are treated as text.
    var childEles = allMaps.FindAll(o => o.AttachId == map.Id);
    if (childEles.Count > 0)
    {
      foreach (var item in childEles)
      {
        if (string.IsNullOrEmpty(item.BaseType))
        {
          //处理文本描述
          // 存在自动构件文本图元，在贴图节点上新增属性，存在图元attachID相同
          if (!item.ElementInfo.Contains("allowMove=\"False\""))
          {
            var textDiagram = ConvertToText(item, element);
            if (!string.IsNullOrEmpty(textDiagram.text))
            {
              element.mdOwnedViews.mdElement.Add(textDiagram);
            }
          }
        }
        else
        {
          var mdShapeElement = ConvertToShape(item);
          element.mdOwnedViews.mdElement.Add(mdShapeElement);

          var child = allMaps.FindAll(o => o.AttachId == item.Id);
          if (child?.Count > 0)
          {
            // A child of base type "200" marks the shape as a composite state. It is filled with
            // regions instead of plain children, and the continue skips adding its lines here.
            if (child.FindAll(o => o.BaseType == "200")?.Count > 0)
            {
              //状态图
              FillRegionSplitElement(item, mdShapeElement);
              continue;
            }
          }

          //状态机图
          FillRegionChildEleOwnedView(item, mdShapeElement, allMaps, lines);
          // Lines ending at the child are added to the containing element, not to the child's
          // shape.
          element.mdOwnedViews.mdElement.AddRange(
            lines.FindAll(o => o.linkSecondEndID == item.Id)); //该元素的所有子元素连线
        }
      }
    }
  }

  /// <summary>
  /// 将Map图元对象数据转换为标准格式
  /// </summary>
  /// <param name="element">图元对象</param>
  /// <param name="isfirst">是否为第一个Region元素</param>
  /// <param name="prevEle">前一个Region元素</param>
  /// <returns>Region对象</returns>
  private MDShapeElement GetRegionElement(ElementItem element, bool isfirst, MDElement prevEle = null)
  {
    var regionEle = new MDShapeElement();
    regionEle.id = element.Id;
    regionEle.elementClass = "Region";

    if (element.TryGetDataItem(out var dataItem))
    {
      regionEle.elementID = dataItem.Id;
    }

    var xmlDocument = new XmlDocument();
    xmlDocument.LoadXml(element.ElementInfo);
    var xmlNode = xmlDocument.DocumentElement;
    if (xmlNode != null)
    {
      try
      {
        var rectAttr = xmlNode.Attributes["rect"]?.Value;

        if (isfirst)
        {
          regionEle.geometry = rectAttr;
        }
        else
        {
          // A later region takes the previous region's X and sits 6 below its own rect Y, making
          // room for the Split, which is 6 high. Width and height come from its own rect.
          var prevStr = prevEle?.geometry.Split(',');
          var height = rectAttr.Split(',')[1].StringToInt() + 6;
          regionEle.geometry = $"{prevStr[0]},{height},{rectAttr.Split(',')[2]},{rectAttr.Split(',')[3]}";
        }
      }
      catch (Exception e)
      {
        // On failure, for example a missing previous region, the error is printed and the region
        // keeps no geometry.
        Console.WriteLine(e);
      }
    }

    return regionEle;
  }

  /// <summary>
  /// 创建Split元素
  /// </summary>
  /// <param name="regionEle">前一个Region数据</param>
  /// <param name="next">图元数据</param>
  /// <returns>Split元素</returns>
  private MDShapeElement GetRegionSplitElement(MDElement regionEle, ElementItem next)
  {
    var splitEle = new MDShapeElement();
    try
    {
      splitEle.elementClass = "Split";
      splitEle.id = Guid.NewGuid().ToString();
      // The type and lineStyle values are set to "1" for every Split.
      splitEle.extProperties["type"] = "1"; //固定值
      splitEle.extProperties["lineStyle"] = "1"; //固定值
      splitEle.extProperties["firstShapeID"] = regionEle.id;
      splitEle.extProperties["secondShapeID"] = next.Id;

      var prevStr = regionEle.geometry.Split(',');
      // The Split lies along the lower edge of the previous region. For region "10,20,200,100" it
      // becomes "10,120,200,6".
      splitEle.geometry = $"{prevStr[0]},{prevStr[1].StringToInt() + prevStr[3].StringToInt()},{prevStr[2]},6";
    }
    catch (Exception e)
    {
      Console.WriteLine(e);
    }

    return splitEle;
  }

  #endregion

  #region Node图元和条件结构图元
  /// <summary>
  /// 填充从Map获取到的Node数据
  /// </summary>
  /// <param name="nodes">Node图元列表</param>
  private void FillNodeElement(Diagram diagram, List<ElementItem> nodes)
  {
    foreach (var item in nodes)
    {
      // Only base types "110" (loop) and "111" (condition) are handled; other nodes are ignored.
      if (item.BaseType=="110") //循环结构图元
      {
        FillLoopNodeElement(diagram, item);
      }

      if (item.BaseType=="111") //条件结构图元
      {
        FillConditionNodeElement(diagram,item);
      }
    }
  }

  /// <summary>
  /// 填充从Map获取到的循环图元数据
  /// </summary>
  /// <param name="diagram">数据节点</param>
  /// <param name="loopNode">循环图元对象</param>
  private void FillLoopNodeElement(Diagram diagram, ElementItem loopNode)
  {
    var mainEle = ConvertToShape(loopNode);
    // The loop node gets two fresh centre line ids each time it is converted.
    mainEle.extProperties["verticalCenterline"] = Guid.NewGuid().ToString();
    mainEle.extProperties["horizontalCenterline"] = Guid.NewGuid().ToString();

    // Clauses are filled before the node is added to the diagram. Its incoming lines are added
    // right after it.
    FillLoopNodeClause(loopNode, mainEle);
    diagram.mdOwnedViews.mdElement.Add(mainEle);

    var lines = MDLineEles.FindAll(o => o.linkSecondEndID == loopNode.Id); //该元素的所有连线
    diagram.mdOwnedViews.mdElement.AddRange(lines);
  }
 
  /// <summary>
  /// 将循环体中的子循环体数据添加到数据结构中
  /// </summary>
  /// <param name="loopNode">循环要素图元</param>
  /// <param name="mainEle">循环要素图元模型结构中的MDShape列表</param>
  private void FillLoopNodeClause(ElementItem loopNode, MDElement mainEle)
  {
    var clause = AllMaps.FindAll(o => o.AttachId == loopNode.Id && o.BaseType != null);
    // Clauses are ordered by Y so that each Split sits between two vertically neighbouring
    // clauses.
    var dicClause = SortPartitionByY(clause);
    var DicClause = dicClause.Values.ToList();
    foreach (var item in DicClause)
    {
      var isFirst = DicClause.First().Id == item.Id;
      MDElement prevEle = null;
      if (!isFirst)
      {
        // Finds the previously added clause by the previous item's Id, for use in
        // GetClauseElement.
        prevEle = mainEle.setupTestBodyCompartment.mdElement.Find(o => o.id == DicClause[DicClause.IndexOf(item) - 1].Id);
      }

      var regionType=GetRegionType(item);
      var clauseEle = GetClauseElement(item, isFirst, regionType, prevEle);
      mainEle.setupTestBodyCompartment.mdElement.Add(clauseEle);

      if (DicClause.Last().Id != item.Id)
      {
        var splitEle = GetRegionSplitElement(clauseEle, DicClause[DicClause.IndexOf(item) + 1]);
        mainEle.setupTestBodyCompartment.mdElement.Add(splitEle);
      }

      // Clause content is filled with an empty centre line id.
      FillMDOwnedView(item, clauseEle, AllMaps, MDLineEles, "");
    }
  }
  #endregion

}
