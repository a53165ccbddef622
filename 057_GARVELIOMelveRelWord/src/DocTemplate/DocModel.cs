using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml.Wordprocessing;

namespace GARVELIO.MelveRel.Word.DocTemplate
{

    /// <summary>
    /// 模板中段落实体
    /// </summary>
    public class ParagraphModelEntity
    {
        #region property

        /// <summary>
        /// 段落ID
        /// </summary>
        public string ParaID { get; set; }


        /// <summary>
        /// 段落区域文本
        /// </summary>
        public string ParaInnerText { get; set; }

        /// <summary>
        /// 段落Xml
        /// </summary>
        public string ParaOuterXml { get; set; }


        /// <summary>
        /// 段落内Run文本
        /// </summary>
        public List<string> RunTexts { get; set; }


        /// <summary>
        /// 段落样式
        /// </summary>
        public string ParaStyleVal { get; set; }


        /// <summary>
        /// 标记模型类型
        /// </summary>
        public ParagrapModelType ModelType { get; set; }

        /// <summary>
        /// 父内容ID
        /// </summary>
        public string ParentEntityID { get; set; }


        /// <summary>
        /// 附加信息
        /// </summary>
        public object Tag { get; set; }
        #endregion

        #region construction function
        /// <summary>
        /// RunTexts starts as an empty list so run texts can be appended while a paragraph is read;
        /// the string properties and Tag stay null until set.
        /// </summary>
        public ParagraphModelEntity() { RunTexts = new List<string>(); }
        #endregion
    }


    /// <summary>
    /// 字段实体类
    /// </summary>
    public class FieldEntity
    {
        /// <summary>
        /// 字段标记数据（关键字串）
        /// </summary>
        public List<string> FCodeData { get; set; }

        /// <summary>
        /// 段落ID
        /// </summary>
        public string ParagraphId { get; set; }

        /// <summary>
        /// 字段文本（替换时使用）
        /// </summary>
        public string FieldText { get; set; }

        /// <summary>
        /// 段落样式ID
        /// </summary>
        public string ParagrapStyleId { get; set; }

        #region construction function
        public FieldEntity()
        {
            // FCodeData starts empty rather than null, so a field with no marker strings is an
            // empty list and can be iterated without a null check.
            FCodeData = new List<string>();

        }
        #endregion
    }


    /// <summary>
    /// 模板文档配置实体
    /// </summary>
    public class TemplateDocConfig
    {
        #region property

        /// <summary>
        /// 模板ID
        /// </summary>
        public string TemplateId { get; set; }


        /// <summary>
        /// 模板名称
        /// </summary>
        public string TemplateName { get; set; }


        /// <summary>
        /// 文档文件路径
        /// </summary>
        public string DocumentFilePath { get; set; }


        /// <summary>
        /// 规则集合
        /// </summary>
        public List<MarkRuleItem> RuleItems { get; set; }


        /// <summary>
        /// 附加信息
        /// </summary>
        public object Tag { get; set; }
        #endregion

        #region construction function
        public TemplateDocConfig()
        {
            // Each new config gets an id of the form "Template_" plus a fresh Guid, so two configs
            // built without setting TemplateId never share an id; code that loads a stored config
            // must overwrite it, or the saved id is lost.
            TemplateId = "Template_" + Guid.NewGuid().ToString();
            // The rule list starts empty rather than null, so callers can add rules or loop over
            // them without a null check; an empty list means the template has no fill rules.
            RuleItems = new List<MarkRuleItem>();
        }
        #endregion
    }


    /// <summary>
    /// 标记规则项
    /// </summary>
    public class MarkRuleItem
    {
        #region construction function
        public MarkRuleItem()
        {
            // RangeDataIds starts as an empty list so rules can collect range ids at once.
            // EntityOfField is not created here and stays null until assigned, so code reading a
            // rule's field data must check it first.
            RangeDataIds = new List<string>();
        }
        #endregion

        #region property

        /// <summary>
        /// 段落自定义编号
        /// </summary>
        public string ParagrapCustomId { get; set; }


        /// <summary>
        /// 段落文本
        /// </summary>
        public string ParagraphText { get; set; }


        /// <summary>
        /// 内容区域操作类型
        /// </summary>
        public WordOperationType ContentOperationType { get; set; }


        /// <summary>
        /// 要填充内容数据类型
        /// </summary>
        public WordDataType ContentDataType { get; set; }


        /// <summary>
        /// 填充内容规则
        /// </summary>
        public FillContentRule RuleType { get; set; }


        /// <summary>
        /// 规则目标类型
        /// </summary>
        public RuleTargetType TargetTypeOfRule { get; set; }


        /// <summary>
        /// 范围数据ID
        /// </summary>
        public List<string> RangeDataIds { get; set; }


        /// <summary>
        /// 要填入内容数据集模式ID
        /// </summary>
        public string ContentDataSchemaId { get; set; }


        /// <summary>
        /// 属性模式ID
        /// </summary>
        public string PropertySchemaId { get; set; }

        /// <summary>
        /// 字段实体
        /// </summary>
        public FieldEntity EntityOfField { get; set; }


        /// <summary>
        /// 区域文本片段字体
        /// </summary>
        public string RunFont { get; set; }


        /// <summary>
        /// 区域文本片段字号
        /// </summary>
        public int FontSize { get; set; }


        /// <summary>
        /// 区域文本片段颜色
        /// </summary>
        public int FontColor { get; set; }

        #endregion
    }

}
