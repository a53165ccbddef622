/*
 * Holds one property that business code pushes to a diagram element, and turns it into a flat list
 * of named string entries and back. Each constructor fills a different subset of the fields, and
 * OperType stays Add whenever a constructor does not set it. WriteValueTo writes each field under
 * a fixed lowercase key. ReadValueFrom looks up the same keys through CommonFun.ReadValueFrom and
 * assigns the values back, so the two key lists must stay in step. ToString gives a display label
 * from the first non-null text field.
 */
using System.Collections.Generic;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 业务推送给图元的一项属性：业务对象ID、类型、名称和显示文本，以及要做的操作
    /// </summary>
    public class PropertyItem : IReadWriteEntity
    {
        /// <summary>
        /// 属性项集合
        /// </summary>
        public class Collection : List<PropertyItem>
        {
        }

        public PropertyItem()
        {
        }

        /// <summary>
        /// Sets only the ID and the operation, so TypeID, Name and Text stay null and WriteValueTo
        /// writes no entry for them.
        /// </summary>
        public PropertyItem(string businessID, OperType operType)
        {
            BusinessID = businessID;
            OperType = operType;
        }

        /// <summary>
        /// OperType is not set here, so it keeps its default of Add.
        /// </summary>
        public PropertyItem(string businessID, string name, string text)
        {
            BusinessID = businessID;
            Name = name;
            Text = text;
        }

        /// <summary>
        /// Chains to the three-string constructor first, then replaces the default Add with the
        /// given operation.
        /// </summary>
        public PropertyItem(string businessID, string name, string text, OperType operType)
            : this(businessID, name, text)
        {
            OperType = operType;
        }

        /// <summary>
        /// TypeID is set after the chained constructor has filled the ID, name and text, and
        /// OperType stays Add.
        /// </summary>
        public PropertyItem(string businessID, string typeID, string name, string text)
            : this(businessID, name, text)
        {
            TypeID = typeID;
        }

        /// <summary>
        /// Chains through two constructors: the ID, name and text are set first, then TypeID, then
        /// the operation.
        /// </summary>
        public PropertyItem(string businessID, string typeID, string name, string text, OperType operType)
            : this(businessID, typeID, name, text)
        {
            OperType = operType;
        }

        /// <summary>
        /// 业务对象ID
        /// </summary>
        public string BusinessID { get; set; }
        /// <summary>
        /// 图元类型ID
        /// </summary>
        public string TypeID { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 逻辑名称
        /// </summary>
        public string LogicalName { get; set; }
        /// <summary>
        /// 显示文本
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// 固定文本；端口布局时为边号"0"～"3"
        /// </summary>
        public string FixedText { get; set; }
        /// <summary>
        /// 图标类型ID；端口为"1"输入、"2"输出、"3"双向
        /// </summary>
        public string ImgageTypeID { get; set; }
        /// <summary>
        /// 文本前缀
        /// </summary>
        public string Prefix { get; set; }
        /// <summary>
        /// 文本后缀
        /// </summary>
        public string Suffix { get; set; }
        /// <summary>
        /// 文本按格式描述显示
        /// </summary>
        public bool IsFormatDescrible { get; set; }
        /// <summary>
        /// 关联文字状态处理的规则ID
        /// </summary>
        public int SelfUpdateTypeID { get; set; }
        /// <summary>
        /// 操作类型
        /// </summary>
        public OperType OperType { get; set; } = OperType.Add;

        /// <summary>
        /// isTemplate is not read. A null string field writes no entry, so on reading, a missing
        /// key stands for null.
        /// </summary>
        public void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            if (BusinessID != null) entities.Add(new EntityDefinition("businessID", BusinessID));
            if (TypeID != null) entities.Add(new EntityDefinition("typeID", TypeID));
            if (Name != null) entities.Add(new EntityDefinition("name", Name));
            if (LogicalName != null) entities.Add(new EntityDefinition("logicalName", LogicalName));
            if (Text != null) entities.Add(new EntityDefinition("text", Text));
            if (FixedText != null) entities.Add(new EntityDefinition("fixedText", FixedText));
            if (ImgageTypeID != null) entities.Add(new EntityDefinition("imageTypeID", ImgageTypeID));
            if (Prefix != null) entities.Add(new EntityDefinition("prefix", Prefix));
            if (Suffix != null) entities.Add(new EntityDefinition("suffix", Suffix));
            // The last three entries are always written. The bool becomes "True" or "False"
            // through ToString.
            entities.Add(new EntityDefinition("formatDesc", IsFormatDescrible.ToString()));
            entities.Add(new EntityDefinition("selfUpdateTypeID", SelfUpdateTypeID.ToString()));
            // The operation is written as its integer value, not its name, because ReadValueFrom
            // parses it with int.TryParse.
            entities.Add(new EntityDefinition("operType", ((int)OperType).ToString()));
        }

        public void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            CommonFun.ReadValueFrom(entities, "businessID", ed => BusinessID = ed.Value);
            CommonFun.ReadValueFrom(entities, "typeID", ed => TypeID = ed.Value);
            CommonFun.ReadValueFrom(entities, "name", ed => Name = ed.Value);
            CommonFun.ReadValueFrom(entities, "logicalName", ed => LogicalName = ed.Value);
            CommonFun.ReadValueFrom(entities, "text", ed => Text = ed.Value);
            CommonFun.ReadValueFrom(entities, "fixedText", ed => FixedText = ed.Value);
            CommonFun.ReadValueFrom(entities, "imageTypeID", ed => ImgageTypeID = ed.Value);
            CommonFun.ReadValueFrom(entities, "prefix", ed => Prefix = ed.Value);
            CommonFun.ReadValueFrom(entities, "suffix", ed => Suffix = ed.Value);
            // A value that fails to parse leaves the field as it was. For example, "yes" keeps
            // IsFormatDescrible unchanged, while "true" or "True" sets it.
            CommonFun.ReadValueFrom(entities, "formatDesc", ed => { if (bool.TryParse(ed.Value, out bool b)) IsFormatDescrible = b; });
            CommonFun.ReadValueFrom(entities, "selfUpdateTypeID", ed => { if (int.TryParse(ed.Value, out int n)) SelfUpdateTypeID = n; });
            // Any parsed integer is cast to OperType, including one that matches no named member.
            CommonFun.ReadValueFrom(entities, "operType", ed => { if (int.TryParse(ed.Value, out int n)) OperType = (OperType)n; });
        }

        public override string ToString()
        {
            // Falls back from Text to Name to BusinessID, and gives an empty string when all three
            // are null, so the result is never null.
            return Text ?? Name ?? BusinessID ?? string.Empty;
        }
    }
}
