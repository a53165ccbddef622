/*
 * Exports a model DataItem as a Simulink MDL text file. CreateMdl turns the item into a Model
 * whose System holds one reference Block per child item that is not a connection and whose "type"
 * property resolves; each block's ports and position come from the item's type and its first main
 * element. SerializeObject then walks these objects by reflection into nested "name { ... }"
 * blocks, indented two spaces per level. The singleton shares one StringBuilder, cleared at the
 * start of each serialization, and one SID counter that is never reset, so block SIDs keep rising
 * across exports on the same instance.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using GARVELIO.MelveRel.Extend;
using DataItem = MelveRel.AppFrame.Interface.DataItem;
using DataProperty = MelveRel.AppFrame.Interface.DataProperty;
using ElementItem = MelveRel.AppFrame.Interface.ElementItem;
using ICurrentService = MelveRel.AppFrame.Interface.ICurrentService;

namespace GARVELIO.MelveRel.DataService;

public class SimulinkService
{
    /// <summary>
    /// The shared instance is created on first use of Instance, so CurrentService is captured from
    /// SingleApp.Instance().CurrentWork at that moment.
    /// </summary>
    private static readonly Lazy<SimulinkService> Lazy = new(() => new());
    private readonly StringBuilder _stringBuilder = new();
    private int _sid = new();

    public SimulinkService()
    {
        CurrentService = SingleApp.Instance().CurrentWork;
    }

    internal ICurrentService CurrentService { get; set; }
    public static SimulinkService Instance => Lazy.Value;

    /// <summary>
    /// The whole MDL text is built in memory first, then written in one call that creates or
    /// replaces the file at fullName.
    /// </summary>
    public void ExportSimulinkToMdl(DataItem dataItem, string fullName)
    {
        string content = CreateMdl(dataItem);
        // UTF-8 without a byte order mark keeps non-ASCII characters in names intact.
        File.WriteAllText(fullName, content, new UTF8Encoding(false));
    }
    
    private string CreateMdl(DataItem dataItem)
    {
        Model model = new()
        {
            Name = dataItem.Value,
            Version = 8.2f,
            MdlSubVersion = 0f,
        };

        model.ModelSystem = CreateSystem(dataItem);

        return SerializeObject(model, 0);
    }

    private ModelSystem CreateSystem(DataItem dataItem)
    {
        List<DataItem> lineDataItems;
        Block block;
        ModelSystem system = new();
        system.Name = dataItem.Value;
        CurrentService.TryGetChildDataItemsByOwner(dataItem.Id, out lineDataItems);

        foreach (var item in lineDataItems)
        {
            // An item with both SourceId and TargetId is a connection and is skipped; an item
            // missing either end is treated as a block. CreateBlock runs before the type check, so
            // an untyped item still uses up a SID: with children A (no type) then B (typed), only
            // B is added, and it gets SID "1".
            if(item.SourceId == null || item.TargetId == null)
            {
                block = CreateBlock(item);
                DataProperty attrProperty;
                DataItem attrDataItem;
                if (CurrentService.TryGetDataProperty(item, "type", out attrProperty)
                    && CurrentService.TryGetDataItem(attrProperty.Value, out attrDataItem))
                {
                    // For a system named "Car" and a type item valued "Engine", SourceBlock
                    // becomes "CarLibrary/Engine".
                    block.SourceBlock = $"{system.Name}Library/{attrDataItem.Value}";

                    system.Blocks.Add(block);
                }
            }
        }

        return system;
    }
    private Block CreateBlock(DataItem dataItem)
    {
        Block block = new() { BlockType = BlockType.Reference };
        block.Name = dataItem.Value;
        block.SId = GetSid();
        Tuple<int, int> itemPorts = GetItemPorts(dataItem);

        // Ports is written as [in,out], so two inputs and one output give [2,1].
        block.Ports = new[] { itemPorts.Item1, itemPorts.Item2 };
        block.SourceType = "SubSystem";
        dataItem.TryGetMainElementItems(out ElementItem[] elementItems);

        // Without a main element, Position stays null, and the serializer writes no position line
        // because the IEnumerable test fails on null.
        if (elementItems != null && elementItems.Length > 0)
        {
            Tuple<string, string,string,string> rectTuple = GetElementRectangle(elementItems[0]);
            block.Position = new string[] { rectTuple.Item1, rectTuple.Item2, rectTuple.Item3,rectTuple.Item4 };
        }

        return block;
    }

    /// <summary>
    /// Counts input and output ports on the children of the item named by the "type" property. If
    /// the property or the type item is missing, it returns (0,0). Only children generalizing from
    /// Port are examined.
    /// </summary>
    private Tuple<int,int> GetItemPorts(DataItem dataItem)
    {
        int portNumIn = 0;
        int portNumOut = 0;
        DataProperty attributeProperty;

        if (!dataItem.TryGetDataProperty("type", out attributeProperty)) return new Tuple<int, int>(portNumIn, portNumOut);

        DataItem attributeDataItem;
        if (!CurrentService.TryGetDataItem(attributeProperty.Value, out attributeDataItem)) return new Tuple<int, int>(portNumIn, portNumOut);

        List<DataItem> childDataItems;
        CurrentService.TryGetChildDataItemsByOwner(attributeDataItem.Id, out childDataItems);
        foreach (var childDataItem in childDataItems.Where(c => c.SchemaId.IsGeneralizationFrom("Port", false)).ToList())
        {
            // A FlowPort counts by its own direction, compared case-insensitively. Values other
            // than in or out count toward neither total.
            if (childDataItem.SchemaId.IsGeneralizationFrom("FlowPort".ToSchemaId(), false))
            {
                DataProperty portDirectionProperty;
                bool hasDirection = childDataItem.TryGetDataProperty("direction", out portDirectionProperty);
                if (hasDirection && portDirectionProperty.Value.ToLower() == "in")
                    portNumIn += 1;
                else if (hasDirection && portDirectionProperty.Value.ToLower() == "out")
                    portNumOut += 1;
            }

            DataProperty flowPropertyTypeDP;
            // Separately, a port whose own type has a FlowProperty child also counts by the first
            // such child's direction, so one FlowPort can add to both totals. For example, a port
            // with direction "in" whose type has a FlowProperty saying "out" yields (1,1).
            if (childDataItem.TryGetDataProperty("type", out flowPropertyTypeDP))
            {
                DataItem flowPropertyTypeDataItem;
                // The list starts empty so that FirstOrDefault finds nothing when the type cannot
                // be resolved.
                List<DataItem> flowPropertyTypeChildDataItems = new();
                // Children are looked up by the resolved type item.
                if (CurrentService.TryGetDataItem(flowPropertyTypeDP.Value, out flowPropertyTypeDataItem))
                    CurrentService.TryGetChildDataItemsByOwner(flowPropertyTypeDataItem.Id, out flowPropertyTypeChildDataItems);
                DataItem flowPropertyTypeChildDataItem = flowPropertyTypeChildDataItems.FirstOrDefault(c => c.SchemaId.IsGeneralizationFrom("FlowProperty".ToSchemaId(), false));
                if (flowPropertyTypeChildDataItem != null)
                {
                    DataProperty portDirectionProperty;
                    bool hasDirection = flowPropertyTypeChildDataItem.TryGetDataProperty("direction", out portDirectionProperty);
                    if (hasDirection && portDirectionProperty.Value.ToLower() == "in")
                        portNumIn += 1;
                    else if (hasDirection && portDirectionProperty.Value.ToLower() == "out")
                        portNumOut += 1;
                }
            }
        }

        return new Tuple<int, int>(portNumIn, portNumOut);
    }

    private Tuple<string, string,string,string> GetElementRectangle(ElementItem elementItem)
    {
        // ElementInfo must be XML whose root is <element> with a comma-separated rect attribute of
        // at least four parts. "10,20,110,60" yields ("10","20","110","60"), kept as strings and
        // later written as [10,20,110,60].
        XDocument xd = XDocument.Parse(elementItem.ElementInfo);
        string rect = xd.Element("element")?.Attribute("rect").Value;
        var rects = rect.Split(',');
        return new Tuple<string, string, string, string>(rects[0], rects[1], rects[2], rects[3]);
    }

    /// <summary>
    /// Post-increment returns the current value first, so SIDs run "0", "1", "2" across every block
    /// the instance creates.
    /// </summary>
    private string GetSid()
    {
        return (_sid++).ToString();
    }
    
    /// <summary>
    /// Writes the object's type name as the outer block, prints fundamental properties as "name
    /// value" one level deeper and hands every other property to GenerateSubData. Because the
    /// builder is cleared first, this must be the only top-level entry per document. Nested objects
    /// go through GenerateSubData instead, which appends to the same builder.
    /// </summary>
    private string SerializeObject(object obj, int indentLevel)
    {
        _stringBuilder.Clear();
        Type type = obj.GetType();
        BeginAppendBlock(type.Name,indentLevel);
        foreach (var property in type.GetProperties())
        {
            object value = property.GetValueByType(obj);
            if (property.PropertyType.IsFundamental())
                _stringBuilder.AppendLine($"{property.GetPropertyName()} {value}".Indent(indentLevel + 1));
            else
                GenerateSubData(property, indentLevel + 1,value);
        }

        EndAppendBlock(indentLevel);
        return _stringBuilder.ToString();
    }
    
    private void GenerateSubData(PropertyInfo propertyInfo,int indentLevel,object obj)
    {
        Type type = propertyInfo.PropertyType;
        // For a list such as ModelSystem.Blocks, each element becomes a block headed by its
        // runtime type name, such as "Block". Within an element, array properties are joined as
        // [a,b]. Every other property is printed inline through GetValueByType, so enums appear by
        // name and strings appear in quotes.
        if (type.IsArray || type.IsList())
        {
            foreach (var element in (obj as IEnumerable<object>))
            {
                Type elementType = element.GetType();
                BeginAppendBlock(elementType.Name, indentLevel);
                foreach (var elementProperty in elementType.GetProperties())
                {
                    if (elementProperty.PropertyType.IsArray)
                    {
                        if (elementProperty.GetValue(element) is System.Collections.IEnumerable array)
                        {
                            string arrayStr = string.Join(",", array.Cast<object>());
                            _stringBuilder.AppendLine(($"{elementProperty.GetPropertyName()}" + $" [{arrayStr}]").Indent(
                                indentLevel + 1));
                        }
                    }
                    else
                    {
                        object value = elementProperty.GetValueByType(element);
                        _stringBuilder.AppendLine($"{elementProperty.GetPropertyName()} {value}".Indent(indentLevel + 1));
                    }
                }

                EndAppendBlock(indentLevel);
            }
        }
        else
        {
            // A single nested object is headed by its property name, so the ModelSystem property
            // appears as "System" through its PropertyName attribute. Non-fundamental members
            // recurse one level deeper.
            BeginAppendBlock(propertyInfo.GetPropertyName(), indentLevel);
            foreach (var subProperty in type.GetProperties())
            {
                if (subProperty.PropertyType.IsFundamental())
                {
                    object value = subProperty.GetValueByType(obj);
                    _stringBuilder.AppendLine($"{subProperty.GetPropertyName()} {value}".Indent(indentLevel + 1));
                }
                else
                {
                    IEnumerable<object>? array = subProperty.GetValue(obj) as IEnumerable<object>;
                    GenerateSubData(subProperty, indentLevel + 1,array);
                }
            }

            EndAppendBlock(indentLevel);
        }
    }

    private void BeginAppendBlock(string blockName, int indentLevel)
    {
        // A null name gives an empty header line, and EndAppendBlock still closes the brace.
        _stringBuilder.AppendLine((blockName ?? "").Indent(indentLevel));
        _stringBuilder.AppendLine("{".Indent(indentLevel));
    }
    private void EndAppendBlock(int indentLevel)
    {
        _stringBuilder.AppendLine("}".Indent(indentLevel));
    }
    public void ExportSimulinkToXls(DataItem dataItem, string fullName)
    {
    }

    public class Model
    {
        public string Name { set; get; }

        public float Version { set; get; }

        public float MdlSubVersion { set; get; }

        [PropertyName("System")]
        public ModelSystem ModelSystem { set; get; }
    }

    public class ModelSystem
    {
        public string Name { set; get; }

        public List<Block> Blocks { set; get; } = new List<Block>();
    }

    public class Block
    {
        public BlockType BlockType { set; get; }
        public string Name { set; get; }
        [PropertyName("SID")]
        public string SId { set; get; }
        public int[] Ports { set; get; }
        public string SourceBlock { set; get; }
        public string SourceType { set; get; }

        [PropertyName("position")]
        public string[] Position { set; get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PropertyNameAttribute : Attribute
    {
        public string Name { get; set; }

        public PropertyNameAttribute(string name)
        {
            Name = name;
        }
    }

    public enum BlockType
    {
        Reference
    }
}

internal static class CustomerExtension
{
    /// <summary>
    /// Each indent level adds two spaces, so level 3 prefixes six spaces.
    /// </summary>
    private const byte IndentSize = 2;

    internal static string Indent(this string str, int indentLevel)
    {
        return "".PadLeft(indentLevel * IndentSize) + str;
    }

    /// <summary>
    /// Types accepted here are written inline as a single "name value" line instead of a nested
    /// block.
    /// </summary>
    internal static bool IsFundamental(this Type type)
    {
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime);
    }

    /// <summary>
    /// Strings also pass this test, which is why callers check IsFundamental first.
    /// </summary>
    internal static bool IsList(this Type type)
    {
        return !type.IsArray && typeof(System.Collections.IEnumerable).IsAssignableFrom(type);
    }

    internal static object GetValueByType(this PropertyInfo info, object obj)
    {
        // Strings are wrapped in double quotes, and a null string becomes "". Enum values are
        // returned boxed and print as their member name.
        if (info.PropertyType == typeof(string))
            return $"\"{info.GetValue(obj)}\"";

        if (info.PropertyType.IsEnum)
            return info.GetValue(obj);

        return info.GetValue(obj);
    }
    
    internal static string GetPropertyName(this PropertyInfo info)
    {
        // The attribute's Name takes precedence over the property's own name, so SId is written as
        // SID and Position as position.
        if(info.IsDefined(typeof(SimulinkService.PropertyNameAttribute)))
            return (info.GetCustomAttribute(typeof(SimulinkService.PropertyNameAttribute)) as SimulinkService.PropertyNameAttribute).Name;

        return info.Name;
    }
}
