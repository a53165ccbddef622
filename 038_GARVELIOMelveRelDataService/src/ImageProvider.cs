/*
 * Builds and holds the icon caches for a model tree and its toolbars, and answers icon lookups for
 * tree nodes, schema ids and attached files. InitData must run first: it replaces the SVG path map
 * and the three bitmap maps from the current work's schema, diagram and toolbar settings. Until
 * then the maps and their properties are null. The lookup methods read the tree map, then fall
 * back through meta class, customization item and custom diagram ids. TryGetCombinedImageIndexBy
 * adds badge-overlaid bitmaps back into that same map as a cache keyed by image key plus a style
 * suffix.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.CommonService;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// One instance, reached through Instance(), serves every caller, so all callers see the same
    /// maps.
    /// </summary>
    public class ImageProvider
    {
        /// <summary>
        /// Created on the first call to Instance() and never replaced afterwards.
        /// </summary>
        private static ImageProvider _instance;

        /// <summary>
        /// Holds the tree icons keyed by customization item id, diagram id, schema id or fixed key.
        /// It also holds the combined badge images that are cached at run time.
        /// </summary>
        private Dictionary<string, Bitmap> treeImageList;

        /// <summary>
        /// Maps the same ids to SVG file paths, but only where the file existed while InitData ran.
        /// The combine methods use key presence here to decide whether an id needs mapping to a
        /// customization item.
        /// </summary>
        private Dictionary<string, string> svgDic;

        /// <summary>
        /// Holds the toolbar group and button icons of the diagram items, keyed by group or button
        /// id.
        /// </summary>
        private Dictionary<string, Bitmap> toolbarImageList;

        /// <summary>
        /// Holds the group icons of the project toolbar, plus the Package entry.
        /// </summary>
        private Dictionary<string, Bitmap> defaultToolbarList;

        private ImageProvider()
        {
        }

        /// <summary>
        /// 图标svg路径
        /// </summary>
        public Dictionary<string, string> SvgDic => svgDic;

        /// <summary>
        /// Creates the instance on first use. Later calls return the same object, and its maps stay
        /// null until InitData runs.
        /// </summary>
        public static ImageProvider Instance()
        {
            if (_instance == null)
            {
                _instance = new ImageProvider();
            }

            return _instance;
        }

        public Dictionary<string, Bitmap> TreeImageList => treeImageList;

        public Dictionary<string, Bitmap> ToolbarImageList => toolbarImageList;

        public Dictionary<string, Bitmap> DefaultToolbarImageList => defaultToolbarList;

        /// <summary>
        /// Rebuilds all maps with new dictionary instances, so a caller that kept an earlier
        /// dictionary reference still sees the old contents. The three steps read separate sources
        /// and do not depend on each other's results.
        /// </summary>
        public void InitData()
        {
            InitImageList();
            InitToolbarImageList();
            InitDefaultToolbarImageList();
        }

        private void InitImageList()
        {
            // Both maps are replaced before anything is loaded, so a failed fill leaves the new,
            // partly filled maps in place and not the previous ones.
            svgDic = new Dictionary<string, string>();
            treeImageList = new Dictionary<string, Bitmap>();

            // An exception outside the inner try blocks ends the whole fill. Entries added so far
            // stay, and the rest are skipped. Add throws on a duplicate key, so a repeated id has
            // the same effect.
            try
            {
                var svgPath = String.Empty;
                // Schema items are keyed by their customization item id, not by their own id. An
                // item with no customization item gets no icon here.
                foreach (var item in SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas)
                {
                    if (item is null)
                        continue;

                    // The `as` cast gives null for an item of another type. The next line then
                    // throws, which ends the fill through the outer catch.
                    var schemaItem = item as SchemaDataItem;

                    if (schemaItem.Icon != null)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(schemaItem.Id, out CustomizationItem customizationItem))
                        {
                            // The PNG is added only when the SVG file exists. The PNG name comes
                            // from the icon name by swapping ".svg" for ".png", e.g. "Block.svg"
                            // becomes "Block.png".
                            svgPath = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService.GetSvgPathBy(schemaItem.Icon);
                            if (System.IO.File.Exists(svgPath))
                            {
                                // The indexer overwrites a path already stored for this id, while
                                // the Add below throws on a repeated id.
                                svgDic[customizationItem.Id] = svgPath;
                                treeImageList.Add(customizationItem.Id, (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService[schemaItem.Icon.Replace(".svg", ".png")].ToImage());
                            }
                        }
                    }
                }

                // Diagram items are keyed by their own id. The SVG path comes from SVGIcon, but
                // the PNG comes from Icon.
                foreach (var item in SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems)
                {
                    if (item.Icon != null)
                    {
                        // Each diagram item has its own try, so a missing or duplicate icon is
                        // logged and the loop goes on with the next item.
                        try
                        {
                            svgPath = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService.GetSvgPathBy(item.SVGIcon);
                            if (System.IO.File.Exists(svgPath))
                            {
                                svgDic[item.Id] = svgPath;
                            }

                            // Unlike the schema loop, the PNG is added even when the SVG file is
                            // missing.
                            treeImageList.Add(item.Id, (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService[item.Icon.Replace(".svg", ".png")].ToImage());
                        }
                        catch (Exception ex)
                        {
                            Serilog.Log.Error("加载图片失败:" + item.Icon, ex);
                        }
                    }
                }

                // A failure on this fixed entry is logged and skipped. The fixed entries after it
                // have no try of their own, so a failure there ends the fill.
                try
                {
                    treeImageList.Add("VIRTUALK-IND7-49BD-BFCA-AFD8D8326D9C", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["Relation.png"].ToImage());
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error("加载图片失败:Relation.png", ex);
                }
                treeImageList.Add("Hyperlink-IND7-49BD-BFCA-AFD8D8326D9C", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["Hyperlink.png"].ToImage());
                treeImageList.Add("webUrl", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["webUrl.png"].ToImage());
                treeImageList.Add("unspecified", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["unspecified.png"].ToImage());

                //Grid
                treeImageList.Add("UAF_GRID-CF96-A0CB-9423-9E372B29C2C0", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["GRID.png"].ToImage());
                // Several fixed keys reuse one PNG name, e.g. two keys here both use GRID.png and
                // three "_DC" keys below use SimpleNavigation.png.
                treeImageList.Add("UAF_BHGUIDER-F39D-9805-623F-83ED7AB892CF", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["GRID.png"].ToImage());
                treeImageList.Add("0601da90-0bbc-4253-9092-f86ec7564bcf", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["ProcessGuidanceDiagram.png"].ToImage());

                //标题栏
                treeImageList.Add("UAFTitle", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["UAFTitle.png"].ToImage());
                treeImageList.Add("模板", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["模板.png"].ToImage());
                treeImageList.Add("封面", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["封面.png"].ToImage());
                treeImageList.Add("域标签", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["域标签.png"].ToImage());
                treeImageList.Add("标签", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["标签.png"].ToImage());
                treeImageList.Add("标题", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["标题.png"].ToImage());
                treeImageList.Add("Accepted", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["Accepted.png"].ToImage());
                treeImageList.Add("Rejected", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["Rejected.png"].ToImage());
                treeImageList.Add("DependencyCriteria_DC", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["DependencyCriteria.png"].ToImage());
                treeImageList.Add("SimpleNavigation_DC", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["SimpleNavigation.png"].ToImage());
                treeImageList.Add("None_DC", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["SimpleNavigation.png"].ToImage());
                treeImageList.Add("Context_DC", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["Context.png"].ToImage());
                treeImageList.Add("Element_DC", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["Context.png"].ToImage());
                treeImageList.Add("MetachainNavigation_DC", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["MetachainNavigation.png"].ToImage());
                treeImageList.Add("ImpliedRelation_DC", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["ImpliedRelation.png"].ToImage());
                treeImageList.Add("Criteria_DC", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["Criteria.png"].ToImage());
                treeImageList.Add("Body_DC", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["SimpleNavigation.png"].ToImage());
                treeImageList.Add("Source_DC", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["Criteria.png"].ToImage());
                treeImageList.Add("Target_DC", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["Criteria.png"].ToImage());
                treeImageList.Add("arg_DC", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["arg.png"].ToImage());
                treeImageList.Add("IncludeDirect_DC", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["IncludeDirect.png"].ToImage());
                treeImageList.Add("CreateOperation_DC", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["Createparameter.png"].ToImage());

                // The "_OP" keys load their own PNG files, separate from the "_DC" keys of the
                // same name stem.
                treeImageList.Add("PropertyTest_DC", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["PropertyTest.png"].ToImage());
                treeImageList.Add("TypeTest_DC", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["TypeTest.png"].ToImage());
                treeImageList.Add("Union_DC", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["Union.png"].ToImage());
                treeImageList.Add("SimpleNavigation_OP", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["SimpleNavigation_OP.png"].ToImage());
                treeImageList.Add("MetachainNavigation_OP", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["MetachainNavigation_OP.png"].ToImage());
                treeImageList.Add("ImpliedRelation_OP", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["ImpliedRelation_OP.png"].ToImage());
                treeImageList.Add("PropertyTest_OP", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["PropertyTest_OP.png"].ToImage());
                treeImageList.Add("TypeTest_OP", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["TypeTest_OP.png"].ToImage());
                treeImageList.Add("Union_OP", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["Union_OP.png"].ToImage());
                treeImageList.Add("MODProjectFile", (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["MODProjectFile.png"].ToImage());

                //工程浏览器图标
                foreach (var fieldInfo in typeof(SpecialModelConst).GetFields())
                {
                    // GetFields with no arguments returns only public fields, static and instance,
                    // so this test leaves out instance fields.
                    if (fieldInfo.IsStatic)  // 确保这是一个静态字段
                    {
                        // GetRawConstantValue works only on const fields. Any other public static
                        // field throws here, and the outer catch then ends the fill.
                        var fieldValue = fieldInfo.GetRawConstantValue();
                        var schemaId = fieldValue.ToString();

                        // The constant's text serves as both the key and the file stem: constant
                        // value X gives X.svg for the path map and X.png for the bitmap map.
                        svgPath = (SingleApp.Instance().ResourceManager as _IResourceManagerService)?.ImageService.GetSvgPathBy(schemaId + ".svg");
                        if (System.IO.File.Exists(svgPath))
                        {
                            svgDic[schemaId] = svgPath;
                        }

                        // The PNG is added whether or not the SVG exists, and Add throws if a
                        // constant repeats a key already loaded above.
                        treeImageList.Add(schemaId, (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService[schemaId + ".png"].ToImage());
                    }
                }
            }
            catch (Exception e)
            {
                // The exception goes to the log, and treeImageList keeps whatever entries were
                // added before it.
                Serilog.Log.Error("treeImageList填充异常", e);
            }
        }

        private void InitToolbarImageList()
        {
            // The toolbar map is refilled from every diagram item's toolbar configuration,
            // followed by three fixed schema-id entries.
            toolbarImageList = new Dictionary<string, Bitmap>();

            try
            {
                foreach (var item in SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems)
                {
                    // Items that are not DiagramObject have no toolbar configuration and are
                    // skipped.
                    if (item is DiagramObject diagramItem)
                    {
                        foreach (var toolBarGroup in diagramItem.ToolBarConfiguration.ToolBarGroups)
                        {
                            if (!String.IsNullOrEmpty(toolBarGroup.Icon))
                            {
                                var image = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService[toolBarGroup.Icon].ToImage();
                                // TryAdd keeps the first bitmap for an id. A group or button id
                                // seen again in a later diagram keeps its earlier icon and adds no
                                // error.
                                toolbarImageList.TryAdd(toolBarGroup.Id, (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService[toolBarGroup.Icon].ToImage());
                            }

                            // Buttons are read even when their group has no icon, and a button
                            // with an empty icon name is left out.
                            foreach (var btnItem in toolBarGroup.ToolBarButtons)
                            {
                                if (!String.IsNullOrEmpty(btnItem.Icon))
                                {
                                    toolbarImageList.TryAdd(btnItem.Id, (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService[btnItem.Icon].ToImage());
                                }
                            }
                        }
                    }
                }

                // TryAdd leaves an entry in place if a toolbar item above already used the same
                // id.
                toolbarImageList.TryAdd("Package".ToSchemaId(), (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["Package.png"].ToImage());
                toolbarImageList.TryAdd("Class".ToSchemaId(), (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["Class.png"].ToImage());
                toolbarImageList.TryAdd("Activity".ToSchemaId(), (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["Activity.png"].ToImage());
            }
            catch (Exception e)
            {
                // Any failure empties the whole map, so toolbars then find no icons at all, not a
                // partial set.
                Console.WriteLine("InitToolbarImageList()异常:" + e.Message);
                toolbarImageList.Clear();
            }
        }

        private void InitDefaultToolbarImageList()
        {
            // This map is built only from the project toolbar view in the cache service, not from
            // the diagram items.
            defaultToolbarList = new Dictionary<string, Bitmap>();

            try
            {
                // When no project toolbar view is cached, only the Package entry is added.
                if (ProjectToolbarCacheService.Instance().ProjectToolbarView != null)
                {
                    foreach (var toolBarGroup in ProjectToolbarCacheService.Instance().ProjectToolbarView?.ToolBarGroups)
                    {
                        // Only group icons are loaded here, and buttons inside the groups are not
                        // read.
                        if (!String.IsNullOrEmpty(toolBarGroup.Icon))
                        {
                            defaultToolbarList.TryAdd(toolBarGroup.Id, (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService[toolBarGroup.Icon].ToImage());
                        }
                    }
                }

                defaultToolbarList.TryAdd("Package".ToSchemaId(), (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["Package.png"].ToImage());
            }
            catch (Exception e)
            {
                // As with the toolbar map, an error empties the map completely.
                Console.WriteLine("InitDefaultToolbarImageList()异常:" + e.Message);
                defaultToolbarList.Clear();
            }
        }

        /// <summary>
        /// Looks up the id directly. On a miss, it maps the id to its inherent meta class, then to
        /// that class's customization item, and looks up that item's id. It returns null when both
        /// lookups fail. A null schemaId is not guarded here, and Dictionary.TryGetValue throws on
        /// a null key.
        /// </summary>
        public Bitmap GetImageBySchemaId(string schemaId)
        {
            TreeImageList.TryGetValue(schemaId, out Bitmap image);

            // `image == null` also covers a key that is present with a null value, so such an
            // entry still gets the fallback.
            if (image == null && SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(schemaId, out SchemaDataItem metaClass, out SchemaDataItem[] applicableStereotypes) && metaClass != null)
            {
                if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(metaClass.Id, out CustomizationItem customizationItem))
                {
                    TreeImageList.TryGetValue(customizationItem.Id, out image);
                }
            }

            return image;
        }

        /// <summary>
        /// Builds a new Avalonia Image control on each call, sharing the cached bitmap as its
        /// Source. It returns null when the id is not a direct key, and this method has no meta
        /// class fallback.
        /// </summary>
        public Image GetImageBy(string schemaId)
        {
            if (TreeImageList.TryGetValue(schemaId, out var bitmap))
            {
                return new Image() { Source = bitmap };
            }

            return null;
        }

        /// <summary>
        /// Unlike the one-argument overload, this returns null at once for a null or empty
        /// schemaId.
        /// </summary>
        public Bitmap GetImageBySchemaId(string schemaId, string dataId)
        {
            if (String.IsNullOrEmpty(schemaId))
            {
                return null;
            }
            // The direct lookup uses a key built from both ids, but the fallback below uses
            // schemaId alone. So a data-specific icon wins, and the schema's customization icon is
            // used otherwise.
            var key = ExtendMethodService.GetImageKey(schemaId, dataId);
            TreeImageList.TryGetValue(key, out Bitmap image);

            if (image == null && SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(schemaId, out SchemaDataItem metaClass, out SchemaDataItem[] applicableStereotypes) && metaClass != null)
            {
                if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(metaClass.Id, out CustomizationItem customizationItem))
                {
                    TreeImageList.TryGetValue(customizationItem.Id, out image);
                }
            }

            return image;
        }

        /// <summary>
        /// Resolves a node's icon in stages, with each later stage running only while the image is
        /// still null. The first stage is the first matching status badge or kind-specific rule.
        /// Then come the node's image key, the customization item of the node's actual meta class,
        /// and the custom diagram of its kind.
        /// </summary>
        public Bitmap GetTreeNodeImage(MTreeNodeEntity node)
        {
            Bitmap image = null;

            // Only the first matching style in this order counts: Error, Warning, Info, Debug,
            // Shared, Unloaded, Used, Accepted, Rejected, Contains. A node flagged both Warning
            // and Used gets only the warning badge. The kind-based branches below run only when
            // none of these flags is set.
            if (node.Style.HasFlag(TreeNodeStyle.Error))
            {
                // The bool result is ignored. That method also returns false after building a new
                // combined image, so only `image` carries the result.
                TryGetCombinedImageIndexBy(node, TreeNodeStyle.Error, out image);
            }
            else if (node.Style.HasFlag(TreeNodeStyle.Warning))
            {
                TryGetCombinedImageIndexBy(node, TreeNodeStyle.Warning, out image);
            }
            else if (node.Style.HasFlag(TreeNodeStyle.Info))
            {
                TryGetCombinedImageIndexBy(node, TreeNodeStyle.Info, out image);
            }
            else if (node.Style.HasFlag(TreeNodeStyle.Debug))
            {
                TryGetCombinedImageIndexBy(node, TreeNodeStyle.Debug, out image);
            }
            else if (node.Style.HasFlag(TreeNodeStyle.Shared))
            {
                TryGetCombinedImageIndexBy(node, TreeNodeStyle.Shared, out image);
            }
            else if (node.Style.HasFlag(TreeNodeStyle.Unloaded))
            {
                TryGetCombinedImageIndexBy(node, TreeNodeStyle.Unloaded, out image);
            }
            else if (node.Style.HasFlag(TreeNodeStyle.Used))
            {
                TryGetCombinedImageIndexBy(node, TreeNodeStyle.Used, out image);
            }
            else if (node.Style.HasFlag(TreeNodeStyle.Accepted))
            {
                TryGetCombinedImageIndexBy(node, TreeNodeStyle.Accepted, out image);
            }
            else if (node.Style.HasFlag(TreeNodeStyle.Rejected))
            {
                TryGetCombinedImageIndexBy(node, TreeNodeStyle.Rejected, out image);
            }
            else if (node.Style.HasFlag(TreeNodeStyle.Contains))
            {
                TryGetCombinedImageIndexBy(node, TreeNodeStyle.Contains, out image);
            }
            else if (node.KindID.IsGeneralizationFrom("StringTaggedValue".ToSchemaId()))
            {
                //是否为外部文件类型
                if (node.Name.StartsWith("file:"))
                {
                    // A string tagged value whose name does not start with "file:" gets no image
                    // here and falls through to the general lookups.
                    TryGetExternalFileImageBy(node, out image);
                }
            }
            else if (node.KindID.IsGeneralizationFrom("ElementTaggedValue".ToSchemaId()))
            {
                // The value property is taken as the id of another data item, whose schema icon
                // stands in for this node's icon.
                var dataItem = node.TransfromDataItem();
                if (dataItem is not null && dataItem.TryGetDataProperty("value", out var dataProperty))
                {
                    if (dataItem.SchemaId.IsGeneralizationFrom("ElementTaggedValue".ToSchemaId()) && SingleApp.Instance().CurrentWork.TryGetDataItem(dataProperty.Value, out var value))
                    {
                        // Looks up the referenced element's icon by schema id, then by its
                        // customization item; image stays null when neither is listed.
                        image = GetImageBySchemaId(value.SchemaId);
                    }
                }
            }
            else if (node.KindID.IsGeneralizationFrom("TestCase".ToSchemaId()))
            {
                if (SingleApp.Instance().CurrentWork.TryGetActualMetaClassAndStereotype(node.DataId, out var kind, out var metaClassID, out string appliedStereotypes)
                    && SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(metaClassID, out var customizationItem))
                {
                    // When the customization item id is not in the tree list, image stays null
                    // and the fallbacks below apply.
                    TreeImageList.TryGetValue(customizationItem.Id, out image);
                }
            }
            // 如果是附件
            else if (node.KindID.IsGeneralizationFrom("AttachedFile".ToSchemaId()))
            {
                // 是否为外部文件类型
                TryGetExternalFileImageBy(node, out image);
            }

            if (image == null)
            {
                // The key is built from the node itself and is the same key the combine method
                // uses before adding a style suffix.
                var key = ExtendMethodService.GetImageKey(node);
                TreeImageList.TryGetValue(key, out image);
            }

            // The actual meta class is resolved from the node's data id. This can differ from the
            // inherent one the schema-id lookups use.
            if (image == null && SingleApp.Instance().CurrentWork.TryGetActualMetaClassAndStereotype(node.DataId, out var actualKind, out var actualMetaClassID, out var actualtypenames) && SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(actualMetaClassID, out var actualCustomizationItem))
            {
                TreeImageList.TryGetValue(actualCustomizationItem.Id, out image);
            }

            // Last resort for diagram nodes: the custom diagram found for the node kind is looked
            // up by its id. When this also fails, null is returned.
            if (image == null && SingleApp.Instance().CurrentWork.TryGetCustomDiagram(node.KindID, out MetaDiagram del))
            {
                TreeImageList.TryGetValue(del.Id, out image);
            }

            return image;
        }

        /// <summary>
        /// 获取组合后的图片
        /// </summary>
        /// <param name="node">目录树节点数据</param>
        /// <param name="style">目录树节点样式</param>
        /// <param name="image">图片</param>
        public bool TryGetCombinedImageIndexBy(MTreeNodeEntity node, TreeNodeStyle style, out Bitmap image)
        {
            // Returns true only on a cache hit. After building a new combined bitmap it still
            // returns false, with `image` set, so callers must test `image`.
            image = null;
            //标记图片
            Bitmap markImage = null;
            var svgPath = string.Empty;

            var suffix = string.Empty;

            // Each style picks a key suffix and a small badge bitmap. Shared and Unloaded use
            // "_Share" and "_Unload" rather than the enum names. Any other style leaves the suffix
            // empty and the badge null, so only the plain image key is looked up.
            switch (style)
            {
                case TreeNodeStyle.Debug:
                    suffix = "_Debug";
                    markImage = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["SmallDebug.png"].ToImage();
                    break;
                case TreeNodeStyle.Info:
                    suffix = "_Info";
                    markImage = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["SmallInfo.png"].ToImage();
                    break;
                case TreeNodeStyle.Warning:
                    suffix = "_Warning";
                    markImage = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["SmallWarning.png"].ToImage();
                    break;
                case TreeNodeStyle.Error:
                    suffix = "_Error";
                    markImage = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["SmallError.png"].ToImage();
                    break;
                case TreeNodeStyle.Shared:
                    suffix = "_Share";
                    markImage = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["SmallShare.png"].ToImage();
                    break;
                case TreeNodeStyle.Used:
                    suffix = "_Used";
                    markImage = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["SmallUsed.png"].ToImage();
                    break;
                case TreeNodeStyle.Unloaded:
                    suffix = "_Unload";
                    markImage = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["SmallUnload.png"].ToImage();
                    break;
                case TreeNodeStyle.Accepted:
                    suffix = "_Accepted";
                    markImage = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["SmallAccepted.png"].ToImage();
                    break;
                case TreeNodeStyle.Rejected:
                    suffix = "_Rejected";
                    markImage = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["SmallRejected.png"].ToImage();
                    break;
                case TreeNodeStyle.Contains:
                    suffix = "_Contains";
                    markImage = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["SmallContains.png"].ToImage();
                    break;
                default:
                    break;
            }

            // Cache check: a node with image key K and style Warning looks up "K_Warning". A hit
            // returns true at once, though the badge bitmap above has already been loaded.
            if (this.treeImageList.TryGetValue(node.GetImageKey() + suffix, out image))
            {
                return true;
            }

            if (markImage != null)
            {
                // The base icon is found through the node's kind id, not through the node's image
                // key used for the cache.
                var schemaId = node.KindID;
                
                // A kind id with no SVG entry is mapped to its inherent meta class's customization
                // item id. When that mapping fails, the kind id is kept as it is.
                if(!this.svgDic.ContainsKey(schemaId) && SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(schemaId, out SchemaDataItem metaClass, out SchemaDataItem[] applicableStereotypes) && metaClass != null)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(metaClass.Id, out CustomizationItem customizationItem))
                    {
                        schemaId = customizationItem.Id;
                    }
                }

                // With no base bitmap for the id, nothing is merged, and image stays null.
                if (this.treeImageList.TryGetValue(schemaId, out Bitmap rawImage))
                {
                    // Draws the badge over the base bitmap at offset 0,0.
                    var combinedImage = ProductImageService.Instance().MergeBitmaps(rawImage, markImage, 0, 0);

                    if (combinedImage != null)
                    {
                        image = combinedImage;

                        // Stores the result under the suffixed key, so the next call for the same
                        // node key and style hits the cache. These entries stay until InitData
                        // rebuilds the map.
                        this.treeImageList[node.GetImageKey() + suffix] = combinedImage;
                    }
                }
            }


            return false;
        }

        /// <summary>
        /// 获取组合后的图片
        /// </summary>
        /// <param name="schemaId">模型类型Id</param>
        /// <param name="selectionState">变更选择状态</param>
        /// <param name="image">图片</param>
        public bool TryGetCombinedImageBy(string schemaId, ChangeSelectionState selectionState, out Bitmap image)
        {
            image = null;
            //标记图片
            Bitmap markImage = null;
            var svgPath = string.Empty;

            var suffix = string.Empty;

            switch (selectionState)
            {
                case ChangeSelectionState.Accepted:
                    suffix = "_Accepted";
                    markImage = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["SmallAccepted.png"].ToImage();
                    break;
                case ChangeSelectionState.Rejected:
                    suffix = "_Rejected";
                    markImage = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["SmallRejected.png"].ToImage();
                    break;
                default:
                    break;
            }

            // Keyed by schemaId plus suffix, e.g. "X_Rejected" for id X. This cache is filled by
            // no code in this class.
            if (this.treeImageList.TryGetValue(schemaId + suffix, out image))
            {
                return true;
            }

            // On a miss, image stays null and the result is false for every state.
            if (markImage != null)
            {
                // Uses the same id mapping rule as the node variant: ids without an SVG entry go
                // to their customization item id when one is found.
                if (!this.svgDic.ContainsKey(schemaId) && SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(schemaId, out SchemaDataItem metaClass, out SchemaDataItem[] applicableStereotypes) && metaClass != null)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(metaClass.Id, out CustomizationItem customizationItem))
                    {
                        schemaId = customizationItem.Id;
                    }
                }

                svgDic.TryGetValue(schemaId, out svgPath);
            }

            return false;
        }

        /// <summary>
        /// 获取节点为外部文件类型的图标
        /// </summary>
        /// <param name="node">目录树节点数据</param>
        /// <param name="image">图片</param>
        public bool TryGetExternalFileImageBy(MTreeNodeEntity node, out Bitmap image)
        {
            // A data item without a "file" property gets the generic attached-file icon.
            if (!node.TransfromDataItem().TryGetDataProperty("file", out var dataProperty))
            {
                image = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["AttachedFile.png"].ToImage();
                return true;
            }

            // Only the last dot counts: "report.tar.gz" gives ".gz". A value with no dot gets the
            // generic icon.
            var dotIndex = dataProperty.Value.LastIndexOf(".");
            if (dotIndex < 0)
            {
                image = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["AttachedFile.png"].ToImage();
                return true;
            }

            // The extension keeps its dot and its case, so "a.PDF" looks up ".PDF.png" and "a.pdf"
            // looks up ".pdf.png".
            var extension = dataProperty.Value.Substring(dotIndex);

            image = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService[extension + ".png"].ToImage();

            // When no bitmap comes back for the extension, the generic attached-file icon is used
            // instead.
            if (image == null)
            {
                image = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService["AttachedFile.png"].ToImage();
            }

            return true;
        }
    }
}
