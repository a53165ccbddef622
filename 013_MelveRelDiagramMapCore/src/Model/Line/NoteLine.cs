/*
 * Defines TextParamCache, which holds a text type, a standard point type and a property item and
 * reads and writes them as named entity entries. Also defines NoteLine, a straight line element
 * with a hidden stereotype that ignores two update types.
 */
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia.Controls;

namespace MelveRel.DiagramMap.Core.Model.Line
{
    public class TextParamCache : IReadWriteEntity
    {
        public TextMetaType TextType { get; set; }
        public StandardPointType PointType { get; set; }
        public PropertyItem Item { get; set; }

        /// <summary>
        /// The enums are written as integer values. The item entry is always added, but its
        /// children are written only when Item is not null.
        /// </summary>
        public void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            entities.Add(new EntityDefinition("textStyle", ((int)this.TextType).ToString()));
            entities.Add(new EntityDefinition("standardPointType", ((int)this.PointType).ToString()));
            var item = new EntityDefinition("item", "item");
            entities.Add(item);
            Item?.WriteValueTo(item.Entities, isTemplate);
        }

        public void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            // An unparseable value leaves type at 0, so the enum falls back to its zero value.
            entities.ReadValueFrom("textStyle", ed => { int.TryParse(ed.Value, out int type); this.TextType = (TextMetaType)type; }, isTemplate);
            entities.ReadValueFrom("standardPointType", ed => { int.TryParse(ed.Value, out int type); this.PointType = (StandardPointType)type; }, isTemplate);
            // Each item entry that is read creates a new PropertyItem with the Add operation,
            // replacing any earlier Item.
            entities.ReadValueFrom("item", s =>
            {
                Item = new PropertyItem(null, OperType.Add);
                Item.ReadValueFrom(s.Entities, isTemplate);
            }, isTemplate);
        }

        public class Collection : System.Collections.ObjectModel.Collection<TextParamCache> { }
    }


    /// <summary>
    /// 注记线
    /// </summary>
    public class NoteLine : LineMeta
    {

        public NoteLine()
        {
            this.LineType = MelveRel.DiagramMap.Core.Common.LineType.Straight;
            this.Stereotype.SetStereotypeVisibleStyle(StereotypeVisibleStyle.DoNotDisplay);
        }

        protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Update types 10 and 11 are ignored entirely; all other types go through the base
            // update.
            if (content.UpdateType == 11 || content.UpdateType == 10)
            {
                return;
            }
            base.UpdatePropertyValue(dgm, textMetas, content);

        }
    }
}
