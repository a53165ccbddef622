namespace GARVELIO.MelveRel.Word.DocTemplate
{
    /// <summary>
    /// Word数据类型
    /// </summary>
    public enum WordDataType
    {
        /// <summary>
        /// As 0, this is the default of an unset WordDataType field.
        /// </summary>
        None,
        /// <summary>
        /// 正文
        /// </summary>
        ContentText,
        /// <summary>
        /// 构件
        /// </summary>
        Element,
        /// <summary>
        /// 表格
        /// </summary>
        Table,
        /// <summary>
        /// 图划档
        /// </summary>
        Diagram,
        /// <summary>
        /// 工程
        /// </summary>
        Project,

    }



    /// <summary>
    /// 模板业务类型
    /// </summary>
    public enum TemplateOperateType
    {
        /// <summary>
        /// Add is 0 and so is the default, which means an unset operation type reads as Add.
        /// </summary>
        Add,
        Edit,
        Delete,
    }


    /// <summary>
    /// Word操作类型
    /// </summary>
    public enum WordOperationType
    {
        /// <summary>
        /// As 0, a new or unset operation reads as None rather than Insert.
        /// </summary>
        None,

        Insert,
        Replace,
    }


    /// <summary>
    /// 规则作用目标
    /// </summary>
    public enum RuleTargetType
    {
        /// <summary>
        /// 段落
        /// </summary>
        Paragraph,
        /// <summary>
        /// 字段/域
        /// </summary>
        Field
    }

    /// <summary>
    /// 段落模板类型
    /// </summary>
    public enum ParagrapModelType
    {
        /// <summary>
        /// 文本
        /// </summary>
        Text,
        /// <summary>
        /// 标题
        /// </summary>
        Title,
        /// <summary>
        /// 目录
        /// </summary>
        TableOfContent,
        /// <summary>
        /// 内容段落
        /// </summary>
        ContentParagraph,

        // Named by the parts that use them.
        Content = 4,
        Dc = 5
    }

    /// <summary>
    /// Members take implicit values from 0 upward, so adding one anywhere but the end renumbers
    /// every member after it, and any value kept as a number would then read back as a different
    /// rule.
    /// </summary>
    public enum FillContentRule
        {
        /// <summary>
        /// As 0, this is what an unassigned field or default(FillContentRule) holds, so it marks
        /// that no fill rule was chosen.
        /// </summary>
        None,
        /// <summary>
        /// 查找模板名称
        /// </summary>
        FindTemplateName,
        /// <summary>
        /// 查找生成文档名称
        /// </summary>
        FindGenerateDocName,
        /// <summary>
        /// 查找工程名称
        /// </summary>
        FindProjectName,
        /// <summary>
        /// 查找当前日期和时间
        /// </summary>
        FindCurrentDateTime,

        /// <summary>
        /// 查找数据属性值
        /// </summary>
        FindDataPropertyValue,
        /// <summary>
        /// 查找表格
        /// </summary>
        FindTable,
        /// <summary>
        /// 查找图划档
        /// </summary>
        FindDiagram,
        /// <summary>
        /// 查找工程所有数据
        /// </summary>
        FindProjectAllDatas
    }
}
