/*
 * Defines the configuration models for custom diagram kinds (Gantt, matrix and general object
 * diagrams). MessagePack writes them with integer keys, and each class also carries a JSON
 * attribute. MetaDiagram holds the shared header fields at keys 0–11, and every derived diagram
 * numbers its own fields from key 12 upward. The constructors preset an id, a base type, a
 * category and stereotype ids. DiagramObject also nests toolbar, map-template and sidebar
 * configurations, and each of those starts with an empty list. ToolBarConfiguration searches the
 * buttons of all its groups, either by button Id or by MapType.
 */
using System;
using MessagePack;
using System.Text.Json.Serialization;
using System.Collections.Generic;

namespace MelveRel.AppFrame.Interface
{
    #region Diagram


    /// <summary>
    /// Common header for every diagram kind. Because MessagePackObject(false) serializes by key
    /// number rather than by property name, keys 0–11 fix the stored position of each field, and
    /// renumbering one would make existing data load into the wrong property.
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(MetaDiagram))]
    public abstract class MetaDiagram
    {
        [Key(0)]
        public string Id { get; set; }
        [Key(1)]
        public string Name { get; set; }
        [Key(2)]
        public string Caption { get; set; }
        [Key(3)]
        public string Icon { get; set; }
        [Key(4)]
        public string SVGIcon { get; set; }
        [Key(5)]
        public UMLDiagramType BaseType { get; set; }
        [Key(6)]
        public string Abbreviation { get; set; }
        [Key(7)]
        public string Category { get; set; }
        [Key(8)]
        public string MetaType { get; set; }
        [Key(9)]
        public string Version { get; set; }
        [Key(10)]
        public string[] Stereotypes { get; set; }
        [Key(11)]
        public string[] RequiredResources { get; set; }
    }


    /// <summary>
    /// Gantt diagram settings; its own fields start at key 12 so they never collide with the base
    /// header keys 0–11.
    /// </summary>
    [MessagePackObject(false)]
    [JsonSerializable(typeof(DiagramGantt))]
    public class DiagramGantt : MetaDiagram
    {
        public DiagramGantt()
        {
            // Each new instance gets a distinct GUID string, so two diagrams constructed in the
            // same run never share an Id.
            Id = Guid.NewGuid().ToString();
            BaseType = UMLDiagramType.ClassDiagram;
            // MetaType names the concrete kind; DiagramObject's constructor leaves it unset, so it
            // is null there.
            MetaType = "DiagramGantt";
            Category = "定制甘特图";
            // The first stereotype id is also set by the matrix and object constructors; the ids
            // are opaque strings used as given.
            Stereotypes = ["588a8c23-b572-b5bc-6133-e8f8e2faf29d",
                                "8f3110a3-e353-f224-9ca0-8eb40feccafc"];
        }

        [Key(12)]
        public string FixedBelong { get; set; }
        [Key(13)]
        public string EntryElementType { get; set; }
        [Key(14)]
        public string ExhibitElementType { get; set; }
        [Key(15)]
        public string[] ColumnIds { get; set; }
        [Key(16)]
        public bool ShowOptionsArea { get; set; }
        [Key(17)]
        public string MarkingMode { get; set; }
        /// <summary>
        /// Flags and colour or label settings below are plain values; nothing in this class reads
        /// or validates them.
        /// </summary>
        [Key(18)]
        public bool IsMarkToday { get; set; }
        [Key(19)]
        public string ProvisionBarColor { get; set; }
        [Key(20)]
        public string CompletionStatusColor { get; set; }
        [Key(21)]
        public string ProvisionBarLabeling { get; set; }
        [Key(22)]
        public bool ShowElementIcons { get; set; }
        [Key(23)]
        public bool ShowHorizontalGridLines { get; set; }
        [Key(24)]
        public string MilestoneIconSize { get; set; }
    }


    [MessagePackObject(false)]
    [JsonSerializable(typeof(DiagramMatrix))]
    public sealed class DiagramMatrix : MetaDiagram
    {
        /// <summary>
        /// Besides the shared header defaults, the matrix presets Direction to "Both", both header
        /// sizes to 150 and Version to "3.0"; the Gantt constructor sets no Version, so it stays
        /// null.
        /// </summary>
        public DiagramMatrix()
        {
            Id = Guid.NewGuid().ToString();
            BaseType = UMLDiagramType.ClassDiagram;
            MetaType = "DiagramMatrix";
            Category = "定制矩阵";
            Stereotypes = ["588a8c23-b572-b5bc-6133-e8f8e2faf29d",
                                "7b846345-10aa-fd83-f532-b9c0916517e8",
                                "64443b2c-8740-25eb-9754-6418e21454bd"];
            Direction = "Both";
            ColumnHeaderHeight = 150;
            RowHeaderWidth = 150;
            Version = "3.0";
        }
        [Key(12)]
        public string LegendLocation { get; set; }
        [Key(13)]
        public bool TakeWholeModelAsScope { get; set; }
        [Key(14)]
        public string[] DependencyCriteria { get; set; }
        [Key(15)]
        public string Direction { get; set; }
        [Key(16)]
        public string ShowElement { get; set; }
        [Key(17)]
        public bool ShowInnerDependencies { get; set; }
        [Key(18)]
        public bool SuppressCriteriaArea { get; set; }
        [Key(19)]
        public bool IsReadOnly { get; set; }
        [Key(20)]
        public string DescriptionArea { get; set; }
        [Key(21)]
        public bool HideTypes { get; set; }
        [Key(22)]
        public bool HideScope { get; set; }
        [Key(23)]
        public bool HideDependencyCriteria { get; set; }
        [Key(24)]
        public bool ColumnScopeDefined { get; set; }
        [Key(25)]
        public bool ColumnTypesIncludeSubtypes { get; set; }
        [Key(26)]
        public string ColumnOwnerDisplayMode { get; set; }
        [Key(27)]
        public string ColumnTextDirection { get; set; }
        [Key(28)]
        public string[] ColumnElementType { get; set; }
        [Key(29)]
        public string ColumnQuery { get; set; }
        [Key(30)]
        public string ColumnPropertyFilter { get; set; }
        [Key(31)]
        public string ColumnSortingMode { get; set; }
        /// <summary>
        /// Header height and row header width are integers; they start at 150 and nothing here
        /// restricts their range.
        /// </summary>
        [Key(32)]
        public int ColumnHeaderHeight { get; set; }
        [Key(33)]
        public bool RowScopeDefined { get; set; }
        [Key(34)]
        public bool RowTypesIncludeSubtypes { get; set; }
        [Key(35)]
        public string RowOwnerDisplayMode { get; set; }
        [Key(36)]
        public string[] RowElementType { get; set; }
        [Key(37)]
        public string RowQuery { get; set; }
        [Key(38)]
        public string RowPropertyFilter { get; set; }
        [Key(39)]
        public string RowSortingMode { get; set; }
        [Key(40)]
        public int RowHeaderWidth { get; set; }

    }

    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(DiagramObject))]
    public sealed class DiagramObject : MetaDiagram
    {
        /// <summary>
        /// The three nested configurations are created up front, so a new diagram can have groups,
        /// templates or sidebar entries added without null checks.
        /// </summary>
        public DiagramObject()
        {
            Id = Guid.NewGuid().ToString();
            BaseType = UMLDiagramType.ClassDiagram;
            Category = "定制图";
            Stereotypes = ["588a8c23-b572-b5bc-6133-e8f8e2faf29d"];
            Version = "3.0";
            ToolBarConfiguration = new ToolBarConfiguration();
            MapTemplateConfiguration = new MapTemplateConfiguration();
            SidebarConfiguration = new SidebarConfiguration();
        }

        /// <summary>
        /// Nested configuration objects are serialized as their own keyed arrays inside this
        /// object.
        /// </summary>
        [Key(12)]
        public ToolBarConfiguration ToolBarConfiguration { get; set; }
        [Key(13)]
        public MapTemplateConfiguration MapTemplateConfiguration { get; set; }
        [Key(14)]
        public SidebarConfiguration SidebarConfiguration { get; set; }

        /// <summary>
        /// FixedBelong sits at key 15 here but at key 12 in DiagramGantt, so the two classes do not
        /// share a layout for this field.
        /// </summary>
        [Key(15)]
        public string FixedBelong { get; set; }
    }

    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(ToolBarConfiguration))]
    public sealed class ToolBarConfiguration
    {
        public ToolBarConfiguration()
        {
            ToolBarGroups = [];
        }
        /// <summary>
        /// Looks up a button by Id across every group in list order and returns the first match.
        /// Exists and Find each walk the matching group's list. Null is returned when no group
        /// holds the key, and a group whose ToolBarButtons is null makes the lookup throw.
        /// </summary>
        public ToolBarButton this[string key]
        {
            get
            {
                foreach (var i in ToolBarGroups)
                {
                    if (i.ToolBarButtons.Exists(o => o.Id == key))
                        return i.ToolBarButtons.Find(o => o.Id == key);
                }

                return null;
            }
        }
        /// <summary>
        /// Matches on MapType rather than Id and stops at the first hit. For example, with groups A
        /// holding MapType "x" and B holding "y", a query for "y" fails on A and returns true on B.
        /// </summary>
        public bool IsExist(string mapType)
        {
            foreach (var i in ToolBarGroups)
            {
                if (i.ToolBarButtons.Exists(o => o.MapType == mapType))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Order of groups decides which button the indexer returns when the same Id appears in
        /// more than one group.
        /// </summary>
        [Key(0)]
        public List<ToolBarGroup> ToolBarGroups { get; set; }
    }

    /// <summary>
    /// 工具盒子分组
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(ToolBarGroup))]
    public sealed class ToolBarGroup
    {
        /// <summary>
        /// A group starts with a fresh GUID Id and an empty button list.
        /// </summary>
        public ToolBarGroup()
        {
            Id = Guid.NewGuid().ToString();
            ToolBarButtons = [];
        }

        [Key(0)]
        public string Id { get; set; }
        [Key(1)]
        public string Name { get; set; }
        [Key(2)]
        public bool IsExpanded { get; set; }
        [Key(3)]
        public string Icon { get; set; }
        [Key(4)]
        public string SVGIcon { get; set; }
        [Key(5)]
        public string FromDiagram { get; set; }
        /// <summary>
        /// Buttons live only inside groups; the configuration keeps no separate flat list of them.
        /// </summary>
        [Key(6)]
        public List<ToolBarButton> ToolBarButtons { get; set; }
    }

    /// <summary>
    /// 工具盒子按钮
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(ToolBarButton))]
    public sealed class ToolBarButton
    {
        /// <summary>
        /// A button starts with a fresh GUID Id and an empty default-value list; its other strings
        /// and arrays stay null.
        /// </summary>
        public ToolBarButton()
        {
            Id = Guid.NewGuid().ToString();
            ToolBarDefaultValues = [];
        }

        [Key(0)]
        public string Id { get; set; }
        [Key(1)]
        public string Name { get; set; }
        [Key(2)]
        public string MapType { get; set; }
        [Key(3)]
        public string Icon { get; set; }
        [Key(4)]
        public string SVGIcon { get; set; }
        [Key(5)]
        public string MetaClass { get; set; }
        [Key(6)]
        public string[] Stereotypes { get; set; }
        [Key(7)]
        public bool IsStandard { get; set; }
        [Key(8)]
        public bool UseDefaultMapStyle { get; set; }
        [Key(9)]
        public bool UseDefaultPropertyValue { get; set; }
        [Key(10)]
        public bool ListAsElement { get; set; }
        [Key(11)]
        public bool Opposite { get; set; }
        [Key(12)]
        public string CascadeCreateRule { get; set; }
        [Key(13)]
        public string MarkId { get; set; }
        /// <summary>
        /// Property defaults attached to this button, one entry per property.
        /// </summary>
        [Key(14)]
        public List<ToolBarDefaultValue> ToolBarDefaultValues { get; set; }
    }

    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(ToolBarDefaultValue))]
    public sealed class ToolBarDefaultValue
    {
        /// <summary>
        /// Group, property id and value are all stored as strings, so any typing of the value is
        /// left to the reader.
        /// </summary>
        [Key(0)]
        public string PropertyGroup { get; set; }
        [Key(1)]
        public string PropertyId { get; set; }
        [Key(2)]
        public string DefaultValue { get; set; }
    }

    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(SidebarConfiguration))]
    public sealed class SidebarConfiguration
    {
        /// <summary>
        /// Starts with an empty template list so entries can be appended at once.
        /// </summary>
        public SidebarConfiguration()
        {
            SidebarTemplates = [];
        }

        [Key(0)]
        public List<SidebarTemplate> SidebarTemplates { get; set; }
    }

    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(SidebarTemplate))]
    public sealed class SidebarTemplate
    {
        public SidebarTemplate()
        {
            SidebarPathTargets = [];
        }

        /// <summary>
        /// Each template pairs one MapType string with its path targets; duplicates of the same
        /// MapType are not prevented.
        /// </summary>
        [Key(0)]
        public string MapType { get; set; }
        [Key(1)]
        public List<SidebarPathTarget> SidebarPathTargets { get; set; }
    }

    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(SidebarPathTarget))]
    public sealed class SidebarPathTarget
    {
        /// <summary>
        /// No constructor here, so Targets stays null on a new instance until it is assigned.
        /// </summary>
        [Key(0)]
        public string PathType { get; set; }
        [Key(1)]
        public List<string> Targets { get; set; }
    }

    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(MapTemplateConfiguration))]
    public sealed class MapTemplateConfiguration
    {
        /// <summary>
        /// Starts with an empty template list, in the same way as the toolbar and sidebar
        /// configurations.
        /// </summary>
        public MapTemplateConfiguration()
        {
            MapTemplates = [];
        }

        [Key(0)]
        public List<MapTemplate> MapTemplates { get; set; }
    }

    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(MapTemplate))]
    public sealed class MapTemplate
    {
        /// <summary>
        /// No constructor here either; MapType and Template are both null until set.
        /// </summary>
        [Key(0)]
        public string MapType { get; set; }
        [Key(1)]
        public string Template { get; set; }
    }

    #endregion

}
