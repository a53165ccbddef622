using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UMLParser;
using GARVELIO.MelveRel.UMLParser.MDElement;
using GARVELIO.MelveRel.UMLSyntax.Additional;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Packages;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.DataInteraction.ImportXmi
{
    /// <summary>
    /// MagicDraw XMI 导入：由 ParseService 解析为语法模型后，新建工程并按模型树建立数据项。
    /// 同时提供表格、矩阵、关系地图的属性名在本系统（look）与 MagicDraw（draw）之间的对照。
    /// Imported are the owned elements (packaged elements, attributes, operations with their parameters, nested
    /// classifiers, a property's default value, an instance's slots with their values, and comments, each under its owner,
    /// keeping its XMI id and name), then the
    /// dependencies (client → supplier) and generalizations (specific → general) whose two ends
    /// were imported. An element takes the schema of a stereotype applied to it in the file (a
    /// sysml:Block on a class gives a block) when the project has it as an element kind, else its metaclass's; an
    /// element with neither is skipped with its contents. Diagrams come as diagrams of the kind
    /// the file names, under their imported context or the root; their shapes are not read back.
    /// </summary>
    public class GenerateXmiService
    {
        private static GenerateXmiService instance;

        private GenerateXmiService()
        {
        }

        public static GenerateXmiService Instance()
        {
            return instance ??= new GenerateXmiService();
        }

        /// <summary>
        /// 关系地图属性：本系统名称 → MagicDraw 名称。A name without an entry is written as it is.
        /// </summary>
        public Dictionary<string, string> RelationMapPropertyNameLookDrawDic { get; } = new();

        /// <summary>
        /// 矩阵属性：本系统名称 → MagicDraw 名称。A name without an entry is written as it is.
        /// </summary>
        public Dictionary<string, string> MatrixPropertyNameLookDrawDic { get; } = new();

        /// <summary>
        /// 表格属性：本系统名称 → MagicDraw 名称。A name without an entry is written as it is.
        /// </summary>
        public Dictionary<string, string> TablePropertyNameLookDrawDic { get; } = new();

        /// <summary>
        /// The schema property (by id or name) of the first element type, in list order, that has
        /// it among its own and inherited properties; null when none has.
        /// </summary>
        public SchemaPropertyItem? GetSchemaProperty(List<string> elementTypeIds, string propertyIdOrName)
        {
            if (elementTypeIds == null || string.IsNullOrEmpty(propertyIdOrName))
            {
                return null;
            }
            foreach (string typeId in elementTypeIds)
            {
                if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, typeId, propertyIdOrName, out SchemaPropertyItem property))
                {
                    return property;
                }
            }
            return null;
        }

        /// <summary>
        /// 导入 MagicDraw XMI 文件。With xmlString the text is parsed instead of the file, and
        /// filePath only names the project and its folder. False when nothing could be parsed or
        /// the project could not be created.
        /// </summary>
        public async Task<bool> ImportMagicDrawXmiFile(string filePath, string xmlString = "")
        {
            Func<XmiDataView> parse = () => string.IsNullOrEmpty(xmlString)
                ? new ParseService().GetStructure(filePath, XMICategory.MagicDraw, XMIFileType.XmiFile)
                : new ParseService().GetStructureByxmiString(xmlString, XMICategory.MagicDraw, XMIFileType.XmiFile);
            XmiDataView view = await Task.Run(parse);
            return ImportXmiDataView(view, filePath, parse);
        }

        /// <summary>
        /// 导入已解压的 MagicDraw 工程（mdzip）。localPath is the unpacked folder; the project is
        /// named after the mdzip file and created beside it.
        /// </summary>
        public async Task<bool> ImportMagicDrawMdzip(string localPath, string mdzipFilePath)
        {
            Func<XmiDataView> parse = () => new ParseService().GetStructure(localPath, XMICategory.MagicDraw, XMIFileType.Mdzip);
            XmiDataView view = await Task.Run(parse);
            return ImportXmiDataView(view, mdzipFilePath, parse);
        }

        /// <summary>
        /// The view parsed before the new project names its kind; parse gives it again once the project holds the
        /// shipped profiles, through which the parser names the built-in types.
        /// </summary>
        private bool ImportXmiDataView(XmiDataView view, string sourcePath, Func<XmiDataView> parse)
        {
            if (view?.ModelView == null)
            {
                return false;
            }
            try
            {
                string name = Path.GetFileNameWithoutExtension(sourcePath);
                string folder = Path.GetDirectoryName(Path.GetFullPath(sourcePath));
                // A file that applies SysML stereotypes is a SysML model, whatever type the parser gave.
                bool sysml = view.AdditionalStereotypeNodes.Any(o => string.Equals(o.Prefix, "sysml", StringComparison.OrdinalIgnoreCase));
                if (!DataStorageService.Instance().CreateNewProject(name, folder, sysml ? ProjectPerspective.SysML : ToPerspective(view.ProjectType)))
                {
                    return false;
                }
                // The shipped profiles beside the program, as a template's project takes them, so the built-in types resolve.
                Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profiles"), "*" + Global.Suffix).ToList().ForEach(o => TreeListDataCacheService.Instance().UseLocalProject(o, true));
                view = parse();

                string rootId = SingleApp.Instance().CurrentWork.ProjectMode.Key;
                if (!CreateRootModel(view.ModelView, rootId))
                {
                    return false;
                }
                var importedIds = new HashSet<string>();
                var relations = new List<(Element Relation, string OwnerId)>();
                stereotypes = view.AdditionalStereotypeNodes.Where(o => !string.IsNullOrEmpty(o.base_Id))
                    .GroupBy(o => o.base_Id).ToDictionary(g => g.Key, g => g.ToList());
                ImportOwnedElements(view.ModelView, rootId, importedIds, relations);
                ImportRelations(relations, importedIds);
                ImportDiagrams(view.OwnedDiagrams, rootId, importedIds);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("导入XMI异常:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 工程根模型：XMI 的 Model 成为 id 为工程键的根包（所有者为 AppConsts.ProjectKind），
        /// 导入的顶层元素都挂在它下面。A project that already has its root package keeps it.
        /// False when the Model metaclass has no schema in the project.
        /// </summary>
        private static bool CreateRootModel(Model model, string rootId)
        {
            var work = SingleApp.Instance().CurrentWork;
            if (DataExtends.TryGetPackageOwner(work, rootId, out _))
            {
                return true;
            }
            DataItem root = work.CreateInstance(MetaClassName(model).ToSchemaId(), AppConsts.ProjectKind, rootId);
            if (root == null)
            {
                return false;
            }
            root.Value = model.name;
            DataExtends.AddNew(work, root.TransformBusinessModel());
            return true;
        }

        private static ProjectPerspective ToPerspective(ProjectType projectType)
        {
            switch (projectType)
            {
                case ProjectType.SysML:
                    return ProjectPerspective.SysML;
                case ProjectType.UAF:
                    return ProjectPerspective.UAF;
                case ProjectType.DoDAF:
                    return ProjectPerspective.DoDAF;
                default:
                    return ProjectPerspective.UML;
            }
        }

        /// <summary>
        /// The elements that the given element owns, in the order the model lists them.
        /// Relationships are collected with their owner and created once all elements exist.
        /// </summary>
        private void ImportOwnedElements(Element owner, string ownerId, HashSet<string> importedIds, List<(Element, string)> relations)
        {
            var children = new List<Element>();
            children.AddRange(owner.ownedComment);
            if (owner is Package package)
            {
                children.AddRange(package.packagedElement);
            }
            if (owner is Class_ cls)
            {
                children.AddRange(cls.ownedAttribute);
                children.AddRange(cls.ownedOperation);
                children.AddRange(cls.nestedClassifier);
            }
            if (owner is InstanceSpecification instance)
            {
                children.AddRange(instance.slot);
            }
            if (owner is Slot slot)
            {
                children.AddRange(slot.value);
            }
            if (owner is Property property && property.defaultValue != null)
            {
                children.Add(property.defaultValue);
            }
            if (owner is Operation operation)
            {
                children.AddRange(operation.ownedParameter);
            }
            if (owner is Classifier classifier)
            {
                relations.AddRange(classifier.generalization.Select(o => ((Element)o, ownerId)));
            }

            foreach (Element child in children)
            {
                if (child is Dependency)
                {
                    relations.Add((child, ownerId));
                    continue;
                }
                DataItem data = CreateData(child, ownerId);
                if (data != null)
                {
                    importedIds.Add(data.Id);
                    ImportOwnedElements(child, data.Id, importedIds, relations);
                }
            }
        }

        /// <summary>
        /// The stereotypes applied in the file, by the id of the element they apply to.
        /// </summary>
        private Dictionary<string, List<AdditionalStereotypeNode>> stereotypes = new();

        /// <summary>
        /// A comment takes its body lines as its value; any other element its name (an operation, no NamedElement, its own). The tagged values
        /// of its stereotypes (a requirement's id and text) become its properties of those names, a list
        /// of ids (written space-separated) as the ';'-separated ids the properties hold. A typed element
        /// keeps its type's id, a parameter its direction, an instance its classifiers' ids, a slot its feature's and its values' ids, a
        /// property its default value's id, a literal its value.
        /// </summary>
        private DataItem CreateData(Element element, string ownerId)
        {
            string schemaId = KindOf(element, out var applied);
            if (string.IsNullOrEmpty(schemaId))
            {
                return null;
            }
            string value = element is Comment comment ? string.Join(Environment.NewLine, comment.body) : (element as NamedElement)?.name ?? (element as Operation)?.name ?? string.Empty;
            DataItem data = AddData(schemaId, ownerId, element.getXmiId(), value, null, null);
            foreach (var tagged in data == null ? Enumerable.Empty<KeyValuePair<string, string>>() : applied.SelectMany(o => o.PropertyDic ?? new Dictionary<string, string>()))
            {
                string ids = tagged.Value.Replace(' ', ';');
                data.TrySetXmiDataPropertyValue(tagged.Key, ids.IsGuids(out _) ? ids : tagged.Value);
            }
            // A property is a structural feature, which holds its own type.
            var type = (element as StructuralFeature)?.type ?? (element as TypedElement)?.type;
            if (data != null && type != null)
            {
                data.TrySetXmiDataPropertyValue("type", type.getXmiId());
            }
            if (data != null && element is Parameter parameter)
            {
                data.TrySetXmiDataPropertyValue("direction", parameter.direction.ToString().TrimEnd('_'));
            }
            if (data != null && element is InstanceSpecification instance)
            {
                data.TrySetXmiDataPropertyValue("classifier", string.Join(";", instance.classifier.Select(o => o.getXmiId())));
            }
            if (data != null && element is Slot slot)
            {
                data.TrySetXmiDataPropertyValue("definingFeature", slot.definingFeature?.getXmiId() ?? string.Empty);
                data.TrySetXmiDataPropertyValue("value", string.Join(";", slot.value.Select(o => o.getXmiId())));
            }
            if (data != null && element is Property property && property.defaultValue != null)
            {
                data.TrySetXmiDataPropertyValue("defaultValue", property.defaultValue.getXmiId());
            }
            string literal = element switch
            {
                LiteralReal real => real.value.ToString(),
                LiteralInteger integer => integer.value.ToString(),
                LiteralBoolean boolean => boolean.value.ToString().ToLower(),
                LiteralString text => text.value,
                _ => null
            };
            if (data != null && literal != null)
            {
                data.TrySetXmiDataPropertyValue("value", literal);
            }
            return data;
        }

        /// <summary>The kind of its applied stereotype that the project has, else its metaclass.</summary>
        private string KindOf(Element element, out List<AdditionalStereotypeNode> applied)
        {
            applied = stereotypes.TryGetValue(element.getXmiId() ?? string.Empty, out var nodes) ? nodes : new List<AdditionalStereotypeNode>();
            return applied.Select(o => o.nodeType.ToSchemaId())
                .FirstOrDefault(o => SingleApp.Instance().CurrentWork.TryGetCustomizationItem(o, out _)) ?? MetaClassName(element).ToSchemaId();
        }

        /// <summary>
        /// 建立数据项（保留XMI中的id与名称）并存入其所有者所在的包；schema 无法实例化或
        /// 所有者不在工程中时返回 null。
        /// </summary>
        private static DataItem AddData(string schemaId, string ownerId, string dataId, string value, string sourceId, string targetId)
        {
            var work = SingleApp.Instance().CurrentWork;
            DataItem data = work.CreateInstance(schemaId, ownerId, dataId);
            if (data == null || !DataExtends.TryGetPackageOwner(work, ownerId, out var package))
            {
                return null;
            }
            data.Value = value;
            if (sourceId != null)
            {
                data.SourceId = sourceId;
                data.TargetId = targetId;
            }
            DataStorageService.Instance().AddNewData(data, package.Id);
            return data;
        }

        private void ImportRelations(List<(Element Relation, string OwnerId)> relations, HashSet<string> importedIds)
        {
            foreach (var (relation, ownerId) in relations)
            {
                string sourceId = null;
                string targetId = null;
                string name = string.Empty;
                if (relation is Dependency dependency)
                {
                    sourceId = dependency.client?.getXmiId();
                    targetId = dependency.supplier?.getXmiId();
                    name = dependency.name;
                }
                else if (relation is Generalization generalization)
                {
                    sourceId = generalization.specific?.getXmiId() ?? ownerId;
                    targetId = generalization.general?.getXmiId();
                }
                if (sourceId == null || targetId == null || !importedIds.Contains(sourceId) || !importedIds.Contains(targetId))
                {
                    continue;
                }
                string schemaId = KindOf(relation, out _);
                if (string.IsNullOrEmpty(schemaId))
                {
                    continue;
                }
                AddData(schemaId, ownerId, relation.getXmiId(), name, sourceId, targetId);
            }
        }

        /// <summary>
        /// Each diagram as an empty diagram of the project's diagram kind whose name the file gives
        /// as its type (MagicDraw writes SysML kinds with a "SysML " prefix), keeping its id and name.
        /// A diagram of a kind the project does not have is left out.
        /// </summary>
        private static void ImportDiagrams(List<Diagram> diagrams, string rootId, HashSet<string> importedIds)
        {
            foreach (Diagram diagram in diagrams)
            {
                var kind = SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems
                    .Find(o => !string.IsNullOrEmpty(o.Name) && (diagram.type == o.Name || diagram.type == "SysML " + o.Name));
                if (kind == null)
                {
                    continue;
                }
                string ownerId = diagram.context != null && importedIds.Contains(diagram.context) ? diagram.context : rootId;
                DataCreationService.GetService<IDiagramingDataCreation>(kind.Id)?.CreateXmiNew(ownerId, diagram.name, diagram.getXmiId());
            }
        }

        /// <summary>
        /// The UML metaclass name of a syntax element; a trailing '_' that keeps a C# keyword
        /// free is dropped, so Class_ gives "Class".
        /// </summary>
        private static string MetaClassName(Element element)
        {
            return element.GetType().Name.TrimEnd('_');
        }
    }
}
