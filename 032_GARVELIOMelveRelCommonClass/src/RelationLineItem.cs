/*
 * Bindable settings for one relation line: identifiers, caption, direction and how the line is
 * drawn. The setters for colour, width and style name normalise their input before raising change
 * notification. The parameterless constructor assigns through those setters, so every instance
 * starts in a normalised state. A second constructor copies another item's values, and LineColor
 * is written to JSON through ColorConverter.
 */
using Avalonia.Media;
using Newtonsoft.Json;
using ReactiveUI;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GARVELIO.MelveRel.CommonClass
{
 public partial class RelationLineItem : ReactiveObject
    {
        private string _Caption;
        private string _Direction;
        private bool _IsApply;
        private Color _LineColor = Colors.Black;
        private int _LineWidth = 1;
        private IDashStyle _LineDashStyle = null;
        private string _LineStyleName = "实线";

        [JsonProperty("Id")]
        public string Id { get; set; }
        [JsonProperty("SchemaId")]
        public string SchemaId { get; set; }
        [JsonProperty("SchemaKindId")]
        public string SchemaKindId { get; set; }
        [JsonProperty("Caption")]
        public string Caption { get => _Caption; set => this.RaiseAndSetIfChanged(ref _Caption, value); }
        [JsonProperty("Direction")]
        public string Direction { get => _Direction; set => this.RaiseAndSetIfChanged(ref _Direction, value); }
        [JsonProperty("IsApply")]
        public bool IsApply { get => _IsApply; set => this.RaiseAndSetIfChanged(ref _IsApply, value); }

        [JsonConverter(typeof(ColorConverter))]
        public Color LineColor { get => _LineColor; set {
                // A Color whose text is "#00000000", the all-zero default, is stored as black
                // instead.
                var temp = value.ToString() == "#00000000" ? Colors.Black : value;
                this.RaiseAndSetIfChanged(ref _LineColor, temp);
            } }
        public int LineWidth { get => _LineWidth; set {
                // Zero or negative widths become 1, so setting 0 or -3 stores 1.
                var tmp= value > 0 ? value : 1;
                this.RaiseAndSetIfChanged(ref _LineWidth, tmp);
            } }

        /// <summary>
        /// Unlike LineColor, this property has no converter attribute. Both the field initialiser
        /// and the constructor leave it null.
        /// </summary>
        public IDashStyle LineDashStyle { get =>_LineDashStyle;set { this.RaiseAndSetIfChanged(ref _LineDashStyle, value);  } }

        [JsonProperty("ClassicName")]
        public string ClassicName { get; set; }

        //schema名称
        public string SchemaName { get; set; }
        public CriteriaItemType CriterItemExpType { get; set; }        

        public List<MetaChainItem> MetaChainItems { get; set; }    

        [XmlAttribute("lineStyleName")]
        public string LineStyleName { get => _LineStyleName; set {
                // Null or empty input falls back to the same default text the field initialiser
                // uses.
                var temp = string.IsNullOrEmpty(value) ? "实线" : value;
                this.RaiseAndSetIfChanged(ref _LineStyleName, temp);
            } }

        public string Group { get; set; }
        public RelationLineItem()
        {
            Id = string.Empty;
            SchemaId = string.Empty;
            SchemaKindId = string.Empty;
            Caption =string.Empty;
            Direction =string.Empty;
            IsApply = false;
            LineColor = Colors.Black;
            LineWidth = 1;
            LineDashStyle = null;
            ClassicName =string.Empty;
            SchemaName =string.Empty;
            CriterItemExpType = CriteriaItemType.Relation;
            MetaChainItems =new List<MetaChainItem>();
            LineStyleName = "实线";
        }
        /// <summary>
        /// Values are copied one by one, so LineDashStyle and other reference values are shared
        /// with the source. MetaChainItems and Group are not assigned, so the copy's MetaChainItems
        /// is null. A null argument throws NullReferenceException.
        /// </summary>
        public RelationLineItem(RelationLineItem relationItem)
        {
            Id = relationItem.Id;
            SchemaId = relationItem.SchemaId;
            SchemaKindId = relationItem.SchemaKindId;
            Caption = relationItem.Caption;
            Direction = relationItem.Direction;
            IsApply = relationItem.IsApply;
            LineColor = relationItem.LineColor;
            LineWidth = relationItem.LineWidth;
            LineDashStyle = relationItem.LineDashStyle;
            ClassicName = relationItem.ClassicName;
            SchemaName = relationItem.SchemaName;
            CriterItemExpType = relationItem.CriterItemExpType;         
            LineStyleName = relationItem.LineStyleName;
        }
    }

    /// <summary>
    /// Pairs two names as plain strings; nothing in this class links them to other data.
    /// </summary>
    public class MetaChainItem
    {
        public string MetaClassOrStereotypeName { get; set; }
        public string PropertyName { get; set; }
    }
}
