/*
 * Holds the settings of a custom relation-map diagram as a MetaDiagram subclass. The constructor
 * fills in identity and defaults, and the flags, strings and string arrays below are plain
 * settings serialized by MessagePack under integer keys 12 to 34. No logic here reads or enforces
 * any of them, so any rule about their values lives in the code that consumes them.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using MessagePack;


namespace MelveRel.AppFrame.Interface
{
    [MessagePackObject(false)]
    [JsonSerializable(typeof(DiagramRelationMap))]
    public class DiagramRelationMap : MetaDiagram
    {
        public DiagramRelationMap()
        {

            // Each construction draws a fresh GUID, so two new maps never share an Id unless one
            // is assigned afterwards.
            Id = Guid.NewGuid().ToString();
            BaseType = UMLDiagramType.ClassDiagram;
            MetaType = "DiagramRelationMap";
            Category = "定制关系图";
            // The first of these two fixed stereotype identifiers is the same one DiagramTable
            // uses; replacing the array drops both.
            Stereotypes = new string[] { "588a8c23-b572-b5bc-6133-e8f8e2faf29d", "3c4669ce-b217-ad8e-44d8-0d6dbed4ce52" };
            Depth = 2;
            Layout = "tree";


        }

        #region 属性

        /// <summary>
        /// The key numbers fix each member's position in the serialized array. Changing or reusing
        /// a number breaks data already stored, so a new member takes the next free number after
        /// 34. RelationCriterion, Scope, GroupingCriterion and ElementTypes stay null after
        /// construction.
        /// </summary>
        [Key(12)]
        public string RelationCriterion { get; set; }
        [Key(13)]
        public int Depth { get; set; }
        [Key(14)]
        public string[] Scope { get; set; }
        [Key(15)]
        public bool ShowRelationStyle { get; set; }
        [Key(16)]
        public bool FilterAreaExpanded { get; set; }
        [Key(17)]
        public string Layout { get; set; }
        [Key(18)]
        public bool MakeSelectAsContext { get; set; }
        [Key(19)]
        public string[] GroupingCriterion { get; set; }
        [Key(20)]
        public bool ShowGrouping { get; set; }
        [Key(21)]
        public bool ShowFullTypes { get; set; }
        [Key(22)]
        public bool ShowAppliedStereotype { get; set; }
        [Key(23)]
        public bool ShowSingleNodePerElement { get; set; }
        [Key(24)]
        public bool CutElementNames { get; set; }
        [Key(25)]
        public bool ShowLegend { get; set; }
        [Key(26)]
        public bool ShowElementNumbers { get; set; }
        [Key(27)]
        public bool IncludeSubtypes { get; set; }
        [Key(28)]
        public bool ShowParameters { get; set; }
        [Key(29)]
        public string[] ElementTypes { get; set; }
        [Key(30)]
        public string DescriptionArea { get; set; }
        [Key(31)]
        public bool ShowContext { get; set; }

        [Key(32)]
        public bool ShowRelationCriterion { get; set; }
        [Key(33)]
        public bool ShowElementType { get; set; }
        [Key(34)]
        public bool ShowScope { get; set; }




        #endregion



    }
}
