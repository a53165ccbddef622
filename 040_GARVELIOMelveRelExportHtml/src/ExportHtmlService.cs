/*
 * Exports the open project as a static HTML site: a main page, an images folder and a properties
 * folder, all under the folder given to SaveHtml. SaveHtml sets up the folders, clears the caches
 * and then runs the steps in a fixed order: it gathers the project's data items, renders each
 * diagram model to a PNG or SVG file, writes one properties page per item, builds a tree of items,
 * and puts that tree into an embedded HTML template. The graphics step fills a node-id-to-image
 * map, which the tree step reads to tag nodes with their image paths. Icons are cached by schema
 * id so that each one is written once. The file also holds the property and system-item data
 * classes, and an extension that resolves a schema id to an icon name.
 */
using Avalonia.Media.Imaging;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.DiagramMap.Svg;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using Console = System.Console;
using CustomizationCache = MelveRel.DiagramMap.Core.Core.CustomizationCache;

namespace GARVELIO.MelveRel.ExportHtml
{
    public class ExportHtmlService : IDisposable
    {
        /// <summary>
        /// Root output folder. It is set by SaveHtml before any generate method runs, and the image
        /// and properties paths are built from it.
        /// </summary>
        private string _folderPath;
        private string _imageFolderPath;
        private string _propertyFolderPath;
        /// <summary>
        /// Maps a diagram model's Id to its image path relative to the output root, such as
        /// "images/X.png". The graphics step fills it and AppendTreeNodeHtml reads it.
        /// </summary>
        private Dictionary<string, string> _nodeIdToGraphicFileNameMap;
        /// <summary>
        /// Chooses both the extension of the rendered diagrams and whether tree nodes get a
        /// data-svg-path or a data-png-path attribute.
        /// </summary>
        private OutputImageType _outputImageType;
        /// <summary>
        /// Caches icon paths by schema id. An icon is saved again only when its schema id is
        /// missing here or its file is gone from disk.
        /// </summary>
        private Dictionary<string, string> _schemaIdToIconFileNameMap;
        /// <summary>
        /// Holds the project's data items for the current export. The graphics and properties steps
        /// iterate it, and SaveHtml clears it first.
        /// </summary>
        List<DataItem> allItems = new List<DataItem>();

        /// <summary>
        /// Defaults to PNG output until SaveHtml overrides it.
        /// </summary>
        public ExportHtmlService()
        {
            _nodeIdToGraphicFileNameMap = new Dictionary<string, string>();
            _schemaIdToIconFileNameMap = new Dictionary<string, string>();
            _outputImageType = OutputImageType.Png;
        }

        public void Dispose()
        {
            _nodeIdToGraphicFileNameMap = null;
            _schemaIdToIconFileNameMap = null;
        }

        /// <summary>
        /// Returns true after writing folderPath/fileName. Any exception, including a missing
        /// template, is written to the console and turns into false. Files already written to
        /// images or properties before the failure stay on disk.
        /// </summary>
        public bool SaveHtml(string folderPath, string fileName, OutputImageType outputType = OutputImageType.Png)
        {
            try
            {
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                // These fields must be set before the generate methods run, because they build
                // every output path from them.
                _folderPath = folderPath;
                _outputImageType = outputType;

                //***新增资源***
                _imageFolderPath = Path.Combine(_folderPath, "images");
                // Directory.CreateDirectory does nothing if the folder exists. The Exists checks
                // only skip that call.
                if (!Directory.Exists(_imageFolderPath))
                {
                    Directory.CreateDirectory(_imageFolderPath);
                }
                _propertyFolderPath = Path.Combine(_folderPath, "properties");
                if (!Directory.Exists(_propertyFolderPath))
                {
                    Directory.CreateDirectory(_propertyFolderPath);
                }

                // 清除之前的缓存
                _nodeIdToGraphicFileNameMap.Clear();
                // The caches are cleared so that each export writes fresh files, even when the
                // same service instance is reused for another folder.
                _schemaIdToIconFileNameMap.Clear();
                allItems.Clear();

                //创建并填充图元Map<NodeId,图片路径>
                GenerateAllGraphicsAndGetMap();

                //创建并缓存属性html文件
                GenerateAllPropertiesAndGetMap();

                // 加载并处理 HTML 模板
                string originalHtml = LoadHtmlFromEmbeddedResource();

                // 替换 "tree" 元素的内容为树结构
                string treeContent = GenerateTreeHtmlContent();
                // The graphics step must run before this line, because the tree HTML reads
                // _nodeIdToGraphicFileNameMap to add image-path attributes.
                string updatedHtml = ReplaceElementById(originalHtml, "tree", treeContent);

                // 替换 "graphic-content" 元素的内容
                string graphicContentReplacement = @"<iframe id=""graphic-viewer"" src="""" frameborder=""0"" sandbox=""allow-scripts allow-same-origin""></iframe><p id=""no-graphic-message"" style=""display: none;"">Select a node to view its graphics.</p>";
                // Replaces the template's graphic area with an empty iframe and a hidden message.
                // The src stays empty here and is filled when a node is selected.
                updatedHtml = ReplaceElementById(updatedHtml, "graphic-content", graphicContentReplacement);

                // 写入最终的 HTML 文件
                string outputFilePath = Path.Combine(folderPath, fileName);
                // The page is written straight into folderPath, which is why tree icons use
                // "images/..." paths with no "../" prefix.
                File.WriteAllText(outputFilePath, updatedHtml, Encoding.UTF8);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while saving HTML: " + ex.Message);
                Console.WriteLine(ex.ToString());
            }
            // Reached only when an exception was caught.
            return false;
        }

        /// <summary>
        /// Reads the HTML template embedded in this assembly under a fixed manifest name. If no
        /// such resource exists, it throws FileNotFoundException, which SaveHtml turns into a false
        /// result.
        /// </summary>
        public static string LoadHtmlFromEmbeddedResource()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = "GARVELIO.MelveRel.ExportHtml.resources.HtmlTemplate.html";

            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("未找到嵌入资源：" + resourceName);
                }

                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Collects every item owned by the project, plus the project root item itself, into
        /// allItems. It then renders each MapSetModel among them to images/&lt;sanitized Id&gt;.png
        /// or .svg and records that path by Id.
        /// </summary>
        private void GenerateAllGraphicsAndGetMap()
        {
            if (SingleApp.Instance().CurrentWork.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork.
                ProjectMode.ProjectService.Key, out var dataItems))
            {
                allItems.AddRange(dataItems);
            }

            // The root item is added only when the owner query did not already return it, so it
            // appears in allItems at most once.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(SingleApp.Instance().
                CurrentWork.ProjectMode.ProjectService.Key, out var projectRoot))
            {
                if (allItems.All(item => item.Id != projectRoot.Id))
                {
                    allItems.Add(projectRoot);
                }
            }

            // A single Diagram is reused for every model.
            Diagram diagram = new Diagram();
            foreach (var item in allItems)
            {
                if (item is MapSetModel mapSetModel)
                {
                    string sanitizedFileName = SanitizeFileName(mapSetModel.Id);
                    string graphicExtension = _outputImageType == OutputImageType.Svg ? ".svg" : ".png";
                    string imageFileName = sanitizedFileName + graphicExtension;
                    string relativePath = "images/" + imageFileName;
                    string imagePath = Path.Combine(_imageFolderPath, imageFileName);

                    // 使用 NodeId 作为键
                    if (!_nodeIdToGraphicFileNameMap.ContainsKey(mapSetModel.Id) || !File.Exists(imagePath))
                    {
                        // 转换为图片
                        diagram.ClearElement(false);
                        // The diagram is cleared before each Transform, so elements from the
                        // previous model do not appear in this image. Within one export, an item
                        // whose Id was already rendered and whose file exists is skipped.
                        Transform(diagram, mapSetModel, true);
                        // The PNG path rasterises the diagram. The SVG path writes text built from
                        // the diagram's configuration and element marks.
                        if (_outputImageType != OutputImageType.Svg)
                        {
                            diagram.CopyToImage(imagePath);
                        }
                        else
                        {
                            // 与导出为图片的 SavaSVG 一样用 SvgCreator 写出 SVG
                            File.WriteAllText(imagePath, new SvgCreator().CreateSvgFormatText("", diagram.ExportDiagramConfig(), diagram.GetAllElementMark(), true, false));
                        }
                        // The map stores the relative path, not the absolute imagePath, so the
                        // HTML links stay valid if the whole output folder is moved.
                        _nodeIdToGraphicFileNameMap[mapSetModel.Id] = relativePath;
                    }
                }
            }
        }

        /// <summary>
        /// Writes properties/&lt;sanitized Id&gt;.properties.html for every item in allItems,
        /// diagrams and plain items alike. Items whose Ids sanitize to the same name overwrite each
        /// other's page.
        /// </summary>
        private void GenerateAllPropertiesAndGetMap()
        {
            foreach (var item in allItems)
            {
                string propertiesHtml = GeneratePropertiesHtml(item);
                // 将特殊字符替换为"_"
                string fileName = SanitizeFileName(item.Id) + ".properties.html";
                // 将 HTML 内容写入文件
                File.WriteAllText(Path.Combine(_propertyFolderPath, fileName), propertiesHtml, Encoding.UTF8);
            }
        }

        /// <summary>
        /// Builds a standalone HTML page with a two-column table, one row per schema property plus
        /// a divider row after each. A null or empty property list gives a short placeholder
        /// paragraph instead of a full page.
        /// </summary>
        private string GeneratePropertiesHtml(DataItem dataItem)
        {
            var propertyList = PropertyService.Instance().GetDataItemSchemaProperty(dataItem);
            if (propertyList == null || !propertyList.Any())
            {
                return "<p>No properties available.</p>";
            }

            StringBuilder htmlBuilder = new StringBuilder();

            // 添加负责格式化参数列表HTML的部分
            htmlBuilder.AppendLine(@"
<!DOCTYPE html>
<html>
<head>
    <style>
        body {
            font-family: 'Segoe UI', 'Microsoft YaHei', sans-serif;
            margin: 0;
            padding:10px;
            background-color: #ffffff;
        }
        .properties-table {
            width: 100%;
            border-collapse: collapse;
            font-size: 13px;
        }
        .property-name {
            width: 45%;
            min-width: 45%;
            padding: 12px 10px;
            color: #03253b;
            font-weight: 600;
            vertical-align: top;
        }
        .property-value {
            padding: 12px 10px;
            color: #333;
            word-break: break-word;
        }
        .divider-row td {
            height: 1px;
            background-color: #dcdcdc;
            padding: 0;
        }
        /* 空值样式 */
        .empty-value:before {
            content: '-';
            color: #999;
            font-style: italic;
        }
        /* 列表项样式 */
        .list-item {
            display: block;
            margin-bottom: 4px;
        }
        /* 图标样式 */
        .node-icon {
            width: 16px;
            height: 16px;
            margin-right: 8px;
            vertical-align: middle;
        }
    </style>
</head>
<body>");

            // 构建表格
            htmlBuilder.AppendLine(@"<table class=""properties-table"">");
            htmlBuilder.AppendLine(@"<tbody>");

            // Properties keep the order in which PropertyService returns them; nothing here sorts
            // them.
            foreach (var property in propertyList)
            {
                htmlBuilder.AppendLine(@"<tr>");
                htmlBuilder.AppendLine($@"<td class=""property-name"">{System.Web.HttpUtility.HtmlEncode(property.Caption)}</td>");

                // Three value shapes are rendered: string, SysItem and List<SysItem>. Any other
                // type, including null, leaves formatValue empty, so the value cell is blank.
                string formatValue = string.Empty;
                if (property.Value is string strValue)
                {
                    formatValue = System.Web.HttpUtility.HtmlEncode(strValue.ToString());
                }
                else if (property.Value is SysItem sysItem)
                {
                    // The icon is added only when the referenced item exists in the current work.
                    // The caption is shown either way.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(sysItem.Id, out DataItem referencedItem))
                    {
                        var imageSource = ImageProvider.Instance().GetImageBySchemaId(referencedItem.SchemaId);
                        var iconPath = SaveImageToFile(imageSource, referencedItem.SchemaId);
                        if (!string.IsNullOrEmpty(iconPath))
                        {
                            // Property pages live one level down in properties/, so an icon path
                            // such as "images/X.png" becomes "../images/X.png".
                            formatValue += "<img class=\"node-icon\" src=\"../" + iconPath + "\" alt=\"icon\" />";
                        }
                    }
                    formatValue += System.Web.HttpUtility.HtmlEncode(sysItem.Caption);//此处必须编码
                }
                else if (property.Value is List<SysItem> sysItems)
                {
                    // Each list entry ends with <br>. For two entries A and B the loop builds
                    // "A<br>B<br>", and the trim below leaves "A<br>B".
                    foreach (var sysItem1 in sysItems)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(sysItem1.Id, out DataItem referencedItem))
                        {
                            var imageSource = ImageProvider.Instance().GetImageBySchemaId(referencedItem.SchemaId);
                            var iconPath = SaveImageToFile(imageSource, referencedItem.SchemaId);
                            if (!string.IsNullOrEmpty(iconPath))
                            {
                                formatValue += "<img class=\"node-icon\" src=\"../" + iconPath + "\" alt=\"icon\" />";
                            }
                        }
                        formatValue += System.Web.HttpUtility.HtmlEncode(sysItem1.Caption) + @"<br>";
                    }

                    // The EndsWith check keeps an empty list from being trimmed, since it yields
                    // an empty string.
                    if (formatValue.EndsWith("<br>"))
                    {
                        formatValue = formatValue.Substring(0, formatValue.Length - "<br>".Length);
                    }
                }

                htmlBuilder.AppendLine($@"<td class=""property-value"">{formatValue ?? ""}</td>");
                htmlBuilder.AppendLine(@"</tr>");
                // 添加一条灰色横线，作为行之间的分割线
                htmlBuilder.AppendLine(@"<tr class=""divider-row""><td colspan=""2""></td></tr>");
            }

            htmlBuilder.AppendLine(@"</tbody>");
            htmlBuilder.AppendLine(@"</table>");
            htmlBuilder.AppendLine(@"</body></html>");

            return htmlBuilder.ToString();
        }

        /// <summary>
        /// Gathers the project items again in the same way as the graphics step, into its own list,
        /// and emits a &lt;ul id="tree-root"&gt; holding each top-level node and its subtree.
        /// </summary>
        private string GenerateTreeHtmlContent()
        {
            // Step 1: Retrieve all items for tree generation
            var treeItems = new List<DataItem>();
            if (SingleApp.Instance().CurrentWork.TryGetAllDataItemsByOwner(SingleApp.Instance().
                CurrentWork.ProjectMode.ProjectService.Key, out var dataItems))
            {
                treeItems.AddRange(dataItems);
            }

            if (SingleApp.Instance().CurrentWork.TryGetDataItem(SingleApp.Instance().
                CurrentWork.ProjectMode.ProjectService.Key, out var projectRoot))
            {
                if (treeItems.All(item => item.Id != projectRoot.Id))
                {
                    treeItems.Add(projectRoot);
                }
            }

            // Step 2: Convert the items into TreeListNodeData structure
            var treeData = BuildTree(treeItems);

            // Step 3: Generate HTML tree structure
            StringBuilder htmlBuilder = new StringBuilder();
            htmlBuilder.AppendLine("<ul id=\"tree-root\">");

            foreach (var topLevelNode in treeData)
            {
                // Top-level nodes arrive already sorted by SortIndex from BuildTree, and
                // AppendTreeNodeHtml recurses from each of them.
                AppendTreeNodeHtml(topLevelNode, htmlBuilder, _nodeIdToGraphicFileNameMap);
            }

            htmlBuilder.AppendLine("</ul>");
            return htmlBuilder.ToString();
        }

        /// <summary>
        /// Links each item under its owner. Wire-line items and items whose schema derives from
        /// TaggedValue are grouped under a per-owner virtual node instead. Items whose owner is
        /// absent or empty become top-level. Duplicate Ids make ToDictionary throw, which SaveHtml
        /// reports as a failure.
        /// </summary>
        private List<TreeListNodeData> BuildTree(List<DataItem> allItems)
        {
            var nodeMap = allItems.ToDictionary(item => item.Id, item => new TreeListNodeData { DataItem = item });

            var topLevelNodes = new List<TreeListNodeData>();

            // Build the tree structure
            foreach (var nodeData in nodeMap.Values)
            {
                // Text starts as the item's Value. CreateVirtualNode may replace it with the
                // parsed node name when that Value is blank.
                nodeData.Text = nodeData.DataItem.Value;
                // This branch is tested before the owner link, so a wire line never goes directly
                // under its owner. Its place depends on CreateVirtualNode, which adds it nowhere
                // when the owner is missing from nodeMap.
                if (nodeData.DataItem.GetDataType() == EnumDataType.WireLine)
                {
                    CreateVirtualNode(nodeMap, nodeData, "关系");
                }
                else if (nodeData.DataItem.SchemaId.IsGeneralizationFrom("TaggedValue".ToSchemaId()))
                {
                    CreateVirtualNode(nodeMap, nodeData, "超链接");
                }
                else if (!string.IsNullOrEmpty(nodeData.DataItem.OwnerId) && nodeMap.TryGetValue(nodeData.DataItem.OwnerId, out var parentNode))
                {
                    parentNode.Children.Add(nodeData);
                }
                else
                {
                    // Top-level node
                    topLevelNodes.Add(nodeData);
                }
            }

            // Sort nodes by SortIndex
            foreach (var nodeData in nodeMap.Values)
            {
                // Only nodes in nodeMap are sorted. Virtual group nodes are not in it, so their
                // children keep the order in which they were added.
                nodeData.Children = nodeData.Children.OrderBy(n => n.DataItem.SortIndex).ToList();
            }

            //计算节点的正确层级
            SetNodeLevels(topLevelNodes, 0);
            // Levels are set before the final sort. Sorting does not change depth, so the order of
            // these two steps does not change the levels.
            return topLevelNodes.OrderBy(n => n.DataItem.SortIndex).ToList();
        }

        /// <summary>
        /// Puts nodeData under a child of its owner whose Text equals the given label. The first
        /// call for an owner creates that group node with a fresh GUID Id and the label as both
        /// Text and SchemaId. Later calls reuse it. Nothing happens when the owner is not in
        /// nodeMap.
        /// </summary>
        private static void CreateVirtualNode(Dictionary<string, TreeListNodeData> nodeMap,
            TreeListNodeData nodeData, string text)
        {
            if (nodeMap.TryGetValue(nodeData.DataItem.OwnerId, out var parentNode))
            {
                // A blank Value gives the node no visible text, so the name is taken from the
                // parsed node instead.
                if (String.IsNullOrWhiteSpace(nodeData.DataItem.Value))
                {
                    var node = nodeData.DataItem.ParseToNode(nodeData.DataItem.OwnerId);
                    nodeData.Text = node.Name;
                }
                var virtualNode = parentNode.Children.FirstOrDefault(c => c.Text == text);
                if (virtualNode == null)
                {
                    // Virtual nodes get a new GUID on every export, so their ids differ between
                    // exports and they never have an entry in the graphic map.
                    string uuidString = Guid.NewGuid().ToString();
                    var newNodeData = new TreeListNodeData
                    {
                        DataItem = new DataItem
                        {
                            Id = uuidString,
                            OwnerId = nodeData.DataItem.OwnerId,
                            SchemaId = text
                        },
                        Text = text
                    };
                    newNodeData.Children.Add(nodeData);
                    parentNode.Children.Add(newNodeData);
                }
                else
                {
                    virtualNode.Children.Add(nodeData);
                }
            }
        }

        /// <summary>
        /// Sets Level by depth-first recursion: top-level nodes get the passed level (0 from
        /// BuildTree), their children level+1, and so on.
        /// </summary>
        private void SetNodeLevels(List<TreeListNodeData> nodes, int level)
        {
            foreach (var node in nodes)
            {
                node.Level = level;
                if (node.Children.Any())
                {
                    SetNodeLevels(node.Children, level + 1);
                }
            }
        }

        /// <summary>
        /// Writes the icon once per schema id as images/&lt;sanitized schemaId&gt;.png and returns
        /// that relative path. A null image, or a save that throws, returns an empty string, so
        /// callers leave out the img tag.
        /// </summary>
        private string SaveImageToFile(Bitmap image, string schemaId)
        {
            if (image == null)
                return string.Empty;

            // 生成文件名并替换非法字符
            var sanitizedFileName = SanitizeFileName(schemaId);
            var fileName = sanitizedFileName + ".png"; // 假设图像为PNG格式
            var relativePath = "images/" + fileName;
            // A cache hit alone is not enough: if the file was deleted after it was cached, the
            // icon is saved again.
            var filePath = Path.Combine(_imageFolderPath, fileName);

            // 检查文件是否已经存在且已缓存
            if (_schemaIdToIconFileNameMap.ContainsKey(schemaId) && File.Exists(filePath))
            {
                return relativePath;
            }

            try
            {
                // 保存图像到本地文件
                image.Save(filePath);

                // 缓存文件名
                _schemaIdToIconFileNameMap[schemaId] = relativePath;

                return relativePath;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error saving icon image to file {filePath}: {ex.Message}");
                // The failure is not cached, so the next request for this schema id tries to save
                // again.
                return string.Empty;
            }
        }

        /// <summary>
        /// Emits one &lt;li&gt; for the node: a selectable div carrying its encoded Id, an optional
        /// image-path attribute, a "▶" arrow for nodes with children, an icon and the encoded text.
        /// Child nodes follow inside a nested &lt;ul&gt;, depth-first.
        /// </summary>
        private void AppendTreeNodeHtml(TreeListNodeData node, StringBuilder htmlBuilder, Dictionary<string, string> graphicFileNameMap)
        {
            var nodeId = System.Web.HttpUtility.HtmlAttributeEncode(node.DataItem.Id);
            var nodeText = System.Web.HttpUtility.HtmlEncode(node.Text);
            var svgPathAttr = "";

            // 获取节点的SVG路径
            if (graphicFileNameMap.TryGetValue(node.DataItem.Id, out var svgPath))
            {
                svgPath = System.Web.HttpUtility.HtmlAttributeEncode(svgPath);
                // Only diagram models have map entries, so only their divs carry a data-svg-path
                // or data-png-path attribute. The attribute name follows the chosen output type.
                svgPathAttr = _outputImageType == OutputImageType.Svg ? $@"data-svg-path=""{svgPath}""" :
                    $@"data-png-path=""{svgPath}""";
            }

            // 获取节点图标并转换为HTML
            var iconHtml = "";
            // Icon errors are caught for each node, so one bad icon does not stop the tree or the
            // export.
            try
            {
                var imageSource = ImageProvider.Instance().GetImageBySchemaId(node.DataItem.SchemaId);
                var iconPath = SaveImageToFile(imageSource, node.DataItem.SchemaId);
                if (!string.IsNullOrEmpty(iconPath))
                {
                    iconHtml = $"<img class=\"node-icon\" src=\"{iconPath}\" alt=\"icon\" />";
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error getting or saving icon for node {node.DataItem.Id}: {ex.Message}");
                iconHtml = ""; // 如果出错，不显示图标
            }

            // 获取箭头图标
            string arrowClass = node.Children.Any() ? "▶" : ""; // 如果有子节点，显示箭头图标；否则不显示

            // The li and div tags stay paired even when there is no icon or arrow, because those
            // parts then become empty strings.
            htmlBuilder.AppendLine($"<li>");
            htmlBuilder.AppendLine($"    <div class=\"node selectable\" data-node-id=\"{nodeId}\" {svgPathAttr}>");
            htmlBuilder.AppendLine($"        <span class=\"arrow\">{arrowClass}</span>");
            htmlBuilder.AppendLine($"        {iconHtml}{nodeText}");
            htmlBuilder.AppendLine($"    </div>");
            // A nested <ul> is written only when the node has children, which matches whether the
            // arrow is shown.
            if (node.Children.Any())
            {
                htmlBuilder.AppendLine("    <ul class=\"nested\">");
                foreach (var childNode in node.Children)
                {
                    AppendTreeNodeHtml(childNode, htmlBuilder, graphicFileNameMap);
                }
                htmlBuilder.AppendLine("    </ul>");
            }
            htmlBuilder.AppendLine($"</li>");
        }

        /// <summary>
        /// Replaces the inner content of every &lt;div&gt; whose id attribute comes right after
        /// "div" and is the tag's only attribute, in single or double quotes and in any case. The
        /// id is regex-escaped, and the rebuilt tag always uses double quotes. Because the match is
        /// lazy, it ends at the first &lt;/div&gt; after the opening tag, so any content after a
        /// nested div's closing tag stays in the page. If no div matches, the HTML is returned
        /// unchanged.
        /// </summary>
        public static string ReplaceElementById(string html, string elementId, string newInnerHtml)
        {
            // 匹配指定id的<div>元素，包括其内部的所有内容，忽略大小写和换行符
            string pattern = $@"<div\s+id\s*=\s*[""']" + Regex.Escape(elementId) + @"[""']\s*>(.*?)</div>";

            // 构建替换文本
            string replacement = $"<div id=\"{elementId}\">{newInnerHtml}</div>";

            // 使用Regex进行替换，启用 RegexOptions.Singleline，使 . 匹配换行符
            return Regex.Replace(html, pattern, replacement, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        /// <summary>
        /// Replaces each character that the platform does not allow in file names with "_". For
        /// example, "a/b" becomes "a_b". Regex.Escape keeps characters such as "\" from breaking
        /// the character class.
        /// </summary>
        private string SanitizeFileName(string input)
        {
            // 定义非法字符集合
            string invalidChars = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
            string regexPattern = $"[{invalidChars}]";

            // 使用正则表达式将非法字符替换为下划线
            return Regex.Replace(input, regexPattern, "_");
        }


        /// <summary>
        /// Turns each stored element model into a diagram element and adds all of them to the
        /// diagram in one call. Elements that fail to build, or that come back null, are left out,
        /// and the rest are still added.
        /// </summary>
        private void Transform(Diagram diagram, MapSetModel mapSetModel, bool isClone = false)
        {
            var elements = new List<IElement>();
            foreach (var item in mapSetModel.ElementModels.Values)
            {
                try
                {
                    // Untyped elements whose stored info has a Gray font colour are switched to
                    // DimGray. The change is written back to the model's ElementInfo, so it lasts
                    // beyond this call.
                    if (item.ElementType == null && item.ElementInfo.Contains("FontColor&quot;:&quot;Gray"))
                    {
                        item.ElementInfo = item.ElementInfo.Replace("FontColor&quot;:&quot;Gray", "FontColor&quot;:&quot;DimGray");
                    }
                    var element = CustomizationCache.CreateElement(item.ElementType, item.ElementInfo);
                    if (element != null)
                    {
                        // With isClone set, every element is stamped with the target diagram's id,
                        // so the elements belong to this diagram rather than to the one they were
                        // stored with.
                        if( isClone)
                        {
                            element.DiagramID = diagram.DiagramID;
                        }
                        elements.Add(element);
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged and the loop goes on, so one bad element does not
                    // lose the whole image.
                    Log.Error("图元转换异常", e);
                }
            }
            diagram.AddElements(elements.ToArray());
        } 
        /// <summary>
        /// A tree node that wraps a data item. Children starts as an empty list, so the tree code
        /// can add to it and call Any() without null checks.
        /// </summary>
        public class TreeListNodeData
        {
            public DataItem DataItem { get; set; }
            public int Level { get; set; }
            public string Text { get; set; }
            /// <summary>
            /// BuildTree replaces this list with a sorted copy for every node in its map.
            /// </summary>
            public List<TreeListNodeData> Children { get; set; } = new List<TreeListNodeData>();
        }
    }

    #region SysItem/DataItemProperty
    /// <summary>
    /// Describes one property of a data item as returned for display.
    /// </summary>
    [Serializable]
    public class DataItemProperty
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Caption { get; set; }

        /// <summary>
        /// GeneratePropertiesHtml renders string, SysItem and List&lt;SysItem&gt; values. Any other
        /// value shows as an empty cell.
        /// </summary>
        public Object Value { get; set; }

        public string Group { get; set; }

        public int GroupIndex { get; set; }

        public string ControlType { get; set; }

        /// <summary>
        /// 属性对应的模式标识
        /// </summary>
        public string SchemaId { get; set; }

        /// <summary>
        /// 标记是否为附加属性
        /// </summary>
        public bool IsAdditional { get; set; }

        /// <summary>
        /// 附加属性的目标对象类型，用于区分属性适用的对象类型
        /// </summary>
        public string AdditionalTarget { get; set; }
    }

    /// <summary>
    /// 数据项（系统）
    /// </summary>
    public class SysItem
    {
        /// <summary>
        /// 唯一标识
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 数值
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// 图标
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// 标记
        /// </summary>
        public object Tag { get; set; }

    }
    #endregion

    /// <summary>
    /// Extensions that resolve a schema id to an icon name through the current work's customization
    /// data.
    /// </summary>
    public static class ExtendMethodService
    {
        /// <summary>
        /// 获取模式对应的图片
        /// </summary>
        /// <param name="schemaId"></param>
        /// <returns></returns>
        public static string GetIcon(this string schemaId)
        {
            // Empty is returned whenever a lookup fails or finds no icon.
            string icon = string.Empty;
            // Customization schemas borrow the icon of their first target schema only. An empty
            // CustomizationTarget list throws here.
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out var item))//附加模式
            {
                if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(item.CustomizationTarget[0], out var schema) && schema != null)
                {
                    var schemaItem = schema;
                    if (!String.IsNullOrEmpty(schemaItem.Icon))
                    {
                        icon = schemaItem.Icon;
                    }
                }
            }
            else if (schemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Diagram")))
            {
                // Diagram schemas use the custom diagram's SVGIcon when it exists and is
                // non-empty.
                if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(schemaId, out var dataSchemaDiagram) &&
                    !String.IsNullOrEmpty(dataSchemaDiagram.SVGIcon))
                {
                    icon = dataSchemaDiagram.SVGIcon;
                }
            }
            else
            {
                // Any other schema id maps to "<schemaId>.svg" without checking that such a file
                // exists.
                icon = schemaId + ".svg";
            }

            return icon;
        }
    }
}
