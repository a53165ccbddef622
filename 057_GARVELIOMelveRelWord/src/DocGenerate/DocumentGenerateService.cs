/*
 * Fills a copy of a Word template with project data. GenerateWordByTemplate copies the template to
 * the save path and reads the template's rule configuration. It then opens the copy with the Open
 * XML SDK and walks every body paragraph, then the header and footer paragraphs. A paragraph
 * carrying a CustomParaId attribute is matched to rule items with the same id. Each match either
 * inserts text, a table, diagram images or project element blocks after the paragraph, or rewrites
 * a complex field inside it. Rule data comes from the FillDataRuleService singleton, whose source
 * is set through GenerateDataSource. The first level-1 heading, the Project flag and the removal
 * queue are reset at the start of each generation.
 */
using Ursa.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using System.Data;
using DocumentFormat.OpenXml.Wordprocessing;
using GARVELIO.MelveRel.Word.DocTemplate;
using Avalonia.Media;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.DataService;
using DocumentFormat.OpenXml.Packaging;
using MelveRel.AppFrame.Interface;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Color = DocumentFormat.OpenXml.Wordprocessing.Color;
using Path = System.IO.Path;
using Image = Avalonia.Media.Imaging.Bitmap;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;

namespace GARVELIO.MelveRel.Word.DocGenerate
{
    /// <summary>
    /// Instance fields carry state between the steps of one GenerateWordByTemplate call, and that
    /// call resets them before it walks the paragraphs.
    /// </summary>
    public class DocumentGenerateService
    {
        private int num;

        /// <summary>
        /// 构造函数
        /// </summary>
        public DocumentGenerateService()
        {
            //输出内容数据源
            GenerateDataSource = new List<MTreeNodeEntity>();
            //输出项目数据
            GenerateOutputNumEntitys = new List<MTreeNodeEntity>();
            //默认模板数据
            DefaultTemplatFlagParaDatas = new List<OpenXmlElement>();
        }
        /// <summary>
        /// 输出内容数据源(带类型数据，项目、元素等)
        /// </summary>
        public List<MTreeNodeEntity> GenerateDataSource
        {
            // The property is write-only. The list is not kept on this object but handed to the
            // FillDataRuleService singleton, so the constructor and every later assignment replace
            // the rule data source that all instances share.
            set
            {
                FillDataRuleService.Instance().FillRuleDataSource = value;
            }
        }
        
        /// <summary>
        /// 输出项目数据
        /// </summary>
        public List<MTreeNodeEntity> GenerateOutputNumEntitys { get; set; }

        /// <summary>
        /// 是否默认模板生成
        /// </summary>
        public bool IsDefaultTemplate = false;

        /// <summary>
        /// 是否要生成目录
        /// </summary>
        public bool IsBuildTableOfContent = false;

        /// <summary>
        /// Turns true once a Project rule has run during the current walk. From then on, when
        /// IsDefaultTemplate is set, heading-styled paragraphs met later in the walk are queued for
        /// removal.
        /// </summary>
        private bool IsAddFlagParaData = false;

        /// <summary>
        /// Paragraphs removed from the document at the end of a generation: each paragraph that
        /// carried a Project rule plus, for default templates, heading paragraphs met after it.
        /// </summary>
        private List<OpenXmlElement> DefaultTemplatFlagParaDatas;

        /// <summary>
        /// 通过模板导出Word文档
        /// </summary>
        public void GenerateWordByTemplate(string templatePath, string savePath)
        {
            // Both paths are required; a null or empty value for either ends the call without
            // producing any file.
            if (string.IsNullOrEmpty(templatePath) || string.IsNullOrEmpty(savePath)) return;
            // Any exception inside is written to the console and swallowed, so the caller gets no
            // failure signal beyond the state of the file at savePath.
            try
            {
                //步骤1：复制模板文件到生成地址下
                CopyTemplateDocToNewDir(templatePath, savePath);

                // CopyTemplateDocToNewDir only logs a failed copy, so this check is what ends the
                // run when no file exists at the target.
                if (!File.Exists(savePath)) return;

                // 步骤2：将docpath和注入规则进行注入
                DocumentTemplateViewService.Instance().GenerateDocPath = savePath;
                // The rule configuration is read from the template path rather than the copy. The
                // copy's path was stored on the view service singleton just before this call.
                TemplateDocConfig templateDocConfig = DocumentTemplateViewService.Instance().ReadTemplateConfigByDocPath(templatePath, out string errMsg);
                if (!string.IsNullOrEmpty(errMsg))
                {
                    // The message box is started without being awaited, so the method returns
                    // straight after showing it.
                    MessageBox.ShowAsync(errMsg, "提示", icon: MessageBoxIcon.None);
                    return;
                }
                if (templateDocConfig != null)
                {
                    // With no rule items the file at savePath stays exactly as it was copied from
                    // the template.
                    if (templateDocConfig.RuleItems?.Count > 0)
                    {
                        // Per-run state is reset here so a second call on the same instance does
                        // not reuse the heading anchor, the Project flag or paragraphs queued from
                        // an earlier document.
                        FirstLevelParagraph = null;
                        IsAddFlagParaData = false;
                        DefaultTemplatFlagParaDatas.Clear();
                        List<MarkRuleItem> Items = templateDocConfig.RuleItems;
                        // The copy is opened for editing. Changes reach the file through the Save
                        // call near the end of this block.
                        using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(savePath, true))
                        {
                            MainDocumentPart mainPart = wordDoc.MainDocumentPart;

                            if (mainPart != null)
                            {
                                //增加样式库部件，防止不存在报错
                                if (mainPart.StyleDefinitionsPart == null)
                                {
                                    // An empty Styles root keeps the later lookups through
                                    // StyleDefinitionsPart.Styles from hitting a null part.
                                    mainPart.AddNewPart<StyleDefinitionsPart>().Styles = new Styles();
                                }
                                //将doc文档的段落转为列表，循环读取段落的含有固定标识的数据来修改，处理内容数据
                                List<Paragraph> paraDatas = mainPart?.Document.Body?.Descendants<Paragraph>().ToList();
                                // The paragraph list is a snapshot taken before any edits.
                                // Paragraphs inserted by rules during this loop are therefore not
                                // visited by it.
                                foreach (var para in paraDatas)
                                {
                                    //查找文档第一级标题位置
                                    if (FirstLevelParagraph == null)
                                    {
                                        // Only the first paragraph that qualifies as a level-1
                                        // heading is kept. Once it is set, the check is skipped
                                        // for the rest of the walk.
                                        FindFirstLevelParagraph(para, wordDoc);
                                    }

                                    //给后续的预览视图生成时专门为默认模板生成预览，增加默认模板中的相关标识子级段落数据
                                    if (IsDefaultTemplate && IsAddFlagParaData)
                                    {
                                        // This branch runs only after a Project rule has fired
                                        // earlier in the walk. A paragraph whose style name starts
                                        // with heading, compared in lower case so that Heading 1
                                        // also matches, is queued for removal at the end.
                                        var styleId = para.ParagraphProperties?.ParagraphStyleId;
                                        if (styleId != null && styleId.Val != null)
                                        {
                                            StringValue styleId1 = styleId.Val;
                                            var style = wordDoc.MainDocumentPart.StyleDefinitionsPart.Styles.Elements<Style>()
                                                .FirstOrDefault(s => s.StyleId == styleId1);

                                            if (style != null)
                                            {
                                                if (style.StyleName?.Val != null)
                                                {
                                                    string val = style.StyleName.Val;
                                                    if (val.ToString().ToLower().StartsWith("heading"))
                                                    {
                                                        DefaultTemplatFlagParaDatas.Add(para);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    //根据规则项替换段落数据
                                    UpdateParagraphDataByRules(para, Items, wordDoc);
                                }

                                //在第一级标题段落上方插入目录数据
                                if (IsBuildTableOfContent && FirstLevelParagraph != null)
                                {
                                    // No table of contents is added when no level-1 heading was
                                    // found, even if one was requested.
                                    InsertTableOfContent(FirstLevelParagraph);
                                }

                                //获取页眉集合中的段落,并根据规则项修改
                                IEnumerable<HeaderPart> headerParts = mainPart.HeaderParts;
                                List<HeaderPart>? headerPartsV = headerParts?.ToList();
                                if (headerPartsV?.Count > 0)
                                {
                                    // Each header part gets the same rule items as the body, so a
                                    // CustomParaId placed in a header picks up its rules there
                                    // too.
                                    foreach (HeaderPart headerPart in headerPartsV)
                                    {
                                        //将页眉中的段落全部获取为段落数据集合
                                        List<Paragraph> headerParaDatas = headerPart.Header.Descendants<Paragraph>().ToList();
                                        //修改页眉集合中固定标识段落的数据
                                        UpdateHeaderFooterDataByRuleItems(headerParaDatas, Items, wordDoc);
                                    }
                                }

                                //获取页脚集合段落,并根据规则项修改
                                IEnumerable<FooterPart> footerParts = mainPart.FooterParts;
                                List<FooterPart>? footerPartsV = footerParts?.ToList();
                                if (footerPartsV?.Count > 0)
                                {
                                    // Footers are treated like headers, one footer part at a time,
                                    // with the full rule list.
                                    foreach (FooterPart footerPart in footerPartsV)
                                    {
                                        //将页脚中的段落全部获取为段落数据集合
                                        List<Paragraph> footerParaDatas = footerPart.Footer.Descendants<Paragraph>().ToList();
                                        //修改页脚集合中固定标识段落的数据
                                        UpdateHeaderFooterDataByRuleItems(footerParaDatas, Items, wordDoc);
                                    }
                                }

                                // Queued paragraphs are removed only now, after the body, headers
                                // and footers have been processed. Content already inserted after
                                // them stays in place.
                                if (DefaultTemplatFlagParaDatas?.Count > 0)
                                {
                                    foreach (var flag in DefaultTemplatFlagParaDatas)
                                    {
                                        flag.Remove();
                                    }
                                }
                            }
                            // Save writes the edited main document part back to the file at
                            // savePath.
                            wordDoc.MainDocumentPart?.Document.Save();
                            wordDoc.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error in any step ends generation, and its message is only logged.
                Console.WriteLine($"GenerateWordByTemplate异常:{ex.Message}");
            }
        }

        /// <summary>
        /// Runs the body rule pass over each paragraph of one header or footer. An empty paragraph
        /// list or an empty rule list returns at once.
        /// </summary>
        private void UpdateHeaderFooterDataByRuleItems(List<Paragraph> ParaDatas, List<MarkRuleItem> MarkRuleItems
            , WordprocessingDocument wordDoc)
        {
            if (ParaDatas?.Count == 0 || MarkRuleItems?.Count == 0)
            {
                return;
            }

            try
            {
                foreach (Paragraph paraData in ParaDatas)
                {
                    //根据规则修改页眉页脚集合中固定标识段落的数据
                    UpdateParagraphDataByRules(paraData, MarkRuleItems, wordDoc);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("UpdateHeaderFooterDataByRuleItems异常:" + ex.Message);
            }
        }

        /// <summary>
        /// A paragraph takes part only if it carries a CustomParaId. Every rule item whose
        /// ParagrapCustomId equals that id is applied, in list order. For example, if two text
        /// rules share id X, both insert directly after the marker paragraph, so the second rule's
        /// output ends up above the first's.
        /// </summary>
        private void UpdateParagraphDataByRules(Paragraph paraData, List<MarkRuleItem> MarkRuleItems
            , WordprocessingDocument wordDoc)
        {
            if (MarkRuleItems?.Count == 0)
            {
                return;
            }
            try
            {
                //步骤1、先查询此段落中的自定义属性，如果存在自定义属性则获取规则项集合
                string paraCustomId = GetParagraphCustomId(paraData);
                if (string.IsNullOrEmpty(paraCustomId))
                {
                    return;
                }
                // Matching is exact string equality between the rule's id and the paragraph's
                // attribute value.
                List<MarkRuleItem> ruleItems = MarkRuleItems?.FindAll(o => o.ParagrapCustomId == paraCustomId);
                if (ruleItems?.Count == 0)
                {
                    return;
                }
                foreach (var ruleItem in ruleItems)
                {
                    //步骤2、修改对应段落数据
                    ModifyParagraphByRuleItem(paraData, ruleItem, wordDoc);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("UpdateParagraphDataByRules异常:" + ex.Message);
            }
        }

        /// <summary>
        /// Dispatches on the rule's target type. Paragraph rules add new content after the marker
        /// paragraph according to ContentDataType. Field rules rewrite complex fields inside the
        /// paragraph. Content types not listed in the inner switch do nothing.
        /// </summary>
        private void ModifyParagraphByRuleItem(Paragraph ParaData, MarkRuleItem RuleItem, WordprocessingDocument wordDoc)
        {
            try
            {
                switch (RuleItem.TargetTypeOfRule)
                {
                    case RuleTargetType.Paragraph:
                        switch (RuleItem.ContentDataType)
                        {
                            case WordDataType.ContentText:
                            case WordDataType.Element: //注入的内容显示为文本
                                {
                                    // The async data query is blocked on synchronously. True is
                                    // passed here, as on the table and field paths, while the
                                    // diagram path passes false.
                                    var (contentData, dataItems) = FillDataRuleService.Instance().GetDataContentByMarkRuleItemAsync(RuleItem, true).GetAwaiter().GetResult();
                                    if (contentData != null)
                                    {
                                        // The content is used through ToString, so a non-string
                                        // result is inserted in its string form. An empty string
                                        // inserts nothing.
                                        if (!string.IsNullOrEmpty(contentData.ToString()))
                                        {
                                            ModifyParagraphOfContentText(ParaData, contentData.ToString(), RuleItem);
                                        }
                                    }
                                }
                                break;
                            case WordDataType.Table:
                                ModifyParagraphOfTable(ParaData, RuleItem, wordDoc);
                                break;
                            case WordDataType.Diagram:
                                // The diagram method is async but waited on here, so all of its
                                // inserts finish before the next rule runs.
                                ModifyParagraphOfDiagram(ParaData, RuleItem, wordDoc).GetAwaiter().GetResult();
                                break;
                            case WordDataType.Project:
                                // The marker paragraph is queued for removal and the flag is set
                                // before inserting. This order is what makes heading paragraphs
                                // later in the walk get collected for default templates.
                                DefaultTemplatFlagParaDatas.Add(ParaData);
                                IsAddFlagParaData = true;
                                InsertProjectDatasByRule(ParaData, RuleItem, wordDoc);
                                break;
                        }
                        break;
                    case RuleTargetType.Field:
                        UpdateParaFieldDataByRuleItem(ParaData, RuleItem);
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ModifyParagraphByRuleItem异常:" + ex.Message);
            }
        }

        private void ModifyParagraphOfContentText(Paragraph ParaData, string txt, MarkRuleItem RuleItem)
        {
            try
            {
                Paragraph resultPara = new Paragraph();

                // Text is split on the platform newline and empty lines are dropped. Each
                // remaining line becomes its own run inside one new paragraph, after a break
                // from the line before.
                List<string>? txts = txt.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();

                foreach (var item in txts)
                {
                    var runProperties = new RunProperties();

                    // Fallbacks apply when the rule gives no style: font 宋体 and size 20. FontSize
                    // is in half-points, so the default of 20 gives 10-point text.
                    string fontName = !string.IsNullOrEmpty(RuleItem.RunFont) ? RuleItem.RunFont : "宋体";

                    int fontSize = RuleItem.FontSize > 0 ? RuleItem.FontSize : 20;

                    // FontColor is treated as a packed ARGB int. Masking with 0x00FFFFFF drops the
                    // alpha byte, and X6 formats the rest as RRGGBB. For example, 0xFF336699
                    // becomes 336699. Zero falls back to black, whose masked value formats as
                    // 000000.
                    string fontColor = RuleItem.FontColor == 0 ? (System.Drawing.Color.Black.ToArgb() & 0x00FFFFFF).ToString("X6") : (RuleItem.FontColor & 0x00FFFFFF).ToString("X6");

                    runProperties.RunFonts = new RunFonts()
                    {
                        Ascii = fontName,
                        HighAnsi = fontName,
                        EastAsia = fontName
                    };
                    runProperties.FontSize = new FontSize()
                    {
                        Val = fontSize.ToString()
                    };
                    runProperties.Color = new DocumentFormat.OpenXml.Wordprocessing.Color()
                    {
                        Val = fontColor.ToString()
                    };

                    var run = new Run();
                    run.PrependChild(runProperties);
                    // The first run gets no break. Each later run starts with a Break, so the
                    // lines stack one below another inside the single new paragraph.
                    if (resultPara.HasChildren) run.AppendChild(new Break());
                    var Text = new Text(item);
                    run.AppendChild(Text);
                    resultPara.AppendChild(run);
                }

                // The marker paragraph stays in place and the new paragraph follows it. If every
                // line was empty, the inserted paragraph has no runs.
                ParaData.InsertAfterSelf(resultPara);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ModifyParagraphOfContentText异常:" + ex.Message);
            }
        }

        /// <summary>
        /// Only a DataTable result produces output; a result of any other type is ignored.
        /// </summary>
        private void ModifyParagraphOfTable(Paragraph ParaData, MarkRuleItem RuleItem, WordprocessingDocument wordDoc)
        {
            try
            {
                // 1. 查询表格数据（带数据源）
                var (contentData, dataItems) = FillDataRuleService.Instance().GetDataContentByMarkRuleItemAsync(RuleItem, true).GetAwaiter().GetResult();

                if (contentData is DataTable dt)
                {
                    // 2. 创建表格
                    Table table = CustomWordHelper.CreateTableOfWord(dt);
                    // The caption number is the count of tables that are direct children of the
                    // body, plus one, taken before this table is inserted. With two such tables
                    // present, the new caption gets number 3. Tables nested inside other elements
                    // are not counted.
                    int tableCount = wordDoc.MainDocumentPart.Document.Body!.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>().ToList().Count;

                    string title = "";
                    if (dataItems?.Count > 0)
                    {
                        // The caption title is the Value of the first returned data item. It stays
                        // empty when no data items came back.
                        title = dataItems.FirstOrDefault()?.Value;
                    }
                    
                    var para = CustomWordHelper.AddCaption("表", tableCount + 1, title);
                    // After the marker the order is caption, then table. The table is inserted
                    // after the caption.
                    ParaData.InsertAfterSelf(para);
                    para.InsertAfterSelf(table);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ModifyParagraphOfTable异常:" + ex.Message);
            }
        }

        /// <summary>
        /// Images are chained: each inserted caption becomes the anchor for the next image, so
        /// diagrams appear below the marker in dataItems order. The returned image list is only
        /// checked for being non-empty. Each picture is read from a PNG file named by the item's
        /// Id.
        /// </summary>
        private async Task ModifyParagraphOfDiagram(Paragraph ParaData, MarkRuleItem RuleItem, WordprocessingDocument wordDoc)
        {
            try
            {
                var (contentData, dataItems) = await FillDataRuleService.Instance().GetDataContentByMarkRuleItemAsync(RuleItem, false);
                if (dataItems?.Count > 0)
                {
                    var contentImgDatas = contentData as List<Image>;
                    if (contentImgDatas != null && contentImgDatas?.Count > 0)
                    {
                        OpenXmlElement DependParagraph = ParaData;
                        foreach (var item in dataItems)
                        {
                            var result = InsertImgDataToParagrahp(DependParagraph, item, wordDoc);
                            // When no element comes back, the previous anchor is kept so later
                            // images still follow in order.
                            if (result != null)
                            {
                                DependParagraph = result;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ModifyParagraphOfDiagram异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Walks the paragraph's runs and tracks complex fields from Begin to End. It gathers each
        /// field's code text and result text on the way. At each End whose result text contains the
        /// rule's FieldText, the field is rebuilt with the rule's value and the old runs are
        /// replaced.
        /// </summary>
        private void UpdateParaFieldDataByRuleItem(Paragraph ParaData, MarkRuleItem RuleItem)
        {
            try
            {
                if (RuleItem.EntityOfField != null)
                {
                    //要替换的文本内容
                    string LabelText = RuleItem.EntityOfField.FieldText;

                    FieldEntity fieldEntity = null;
                    bool isInFieldRange = false;

                    // Collects every run from the field's Begin run through its End run. These are
                    // the runs replaced when the field is rewritten.
                    List<Run> runsToUpdate = new List<Run>();

                    List<Run> runs = ParaData.Descendants<Run>().ToList();
                    foreach (var run in runs)
                    {
                        // A run reached while inside a field is added before its FieldChar is
                        // examined. This is how the End run itself ends up in the list.
                        if (!runsToUpdate.Contains(run))
                        {
                            if (isInFieldRange)
                            {
                                runsToUpdate.Add(run);
                            }
                        }
                        var FChar = run.Elements<FieldChar>().FirstOrDefault();
                        if (FChar != null)
                        {
                            if (FChar.FieldCharType == DocumentFormat.OpenXml.Wordprocessing.FieldCharValues.Begin)
                            {
                                // Each Begin starts a fresh FieldEntity that gathers this field's
                                // code and result text.
                                fieldEntity = new FieldEntity();
                                isInFieldRange = true;
                                if (!runsToUpdate.Contains(run))
                                {
                                    runsToUpdate.Add(run);
                                }
                            }
                            else if (FChar.FieldCharType == DocumentFormat.OpenXml.Wordprocessing.FieldCharValues.End)
                            {
                                if (fieldEntity != null)
                                {
                                    // FieldText holds the text of the plain runs between Begin and
                                    // End, which is the field's displayed result. The rule applies
                                    // when that text contains the label.
                                    if (fieldEntity.FieldText.Contains(LabelText))
                                    {
                                        //根据规则进行的数据处理
                                        var (contentData, dataItems) = FillDataRuleService.Instance().GetDataContentByMarkRuleItemAsync(RuleItem, true).GetAwaiter().GetResult();
                                        if (contentData != null)
                                        {
                                            if (!string.IsNullOrEmpty(contentData?.ToString()))
                                            {
                                                // When the fetched value already equals the current
                                                // result text, the field is left untouched.
                                                if (contentData?.ToString() != fieldEntity.FieldText)
                                                {
                                                    var newRuns = CreateRunsOfField(fieldEntity, contentData?.ToString());
                                                    if (newRuns?.Count > 0)
                                                    {
                                                        foreach (var item in newRuns)
                                                        {
                                                            // Formatting source for each new run: when there are
                                                            // at least as many old runs as new ones, which is
                                                            // five, new run i copies from old run i. Otherwise
                                                            // every new run copies from the first old run, the
                                                            // Begin run. For example, a field stored as Begin,
                                                            // code, Separate, one text run and End has five old
                                                            // runs, so the old text run's fonts go to the new
                                                            // text run.
                                                            var copyrun = runsToUpdate.First();
                                                            if (runsToUpdate.Count() >= newRuns.Count())
                                                            {
                                                                var index = newRuns.IndexOf(item);
                                                                copyrun = runsToUpdate[index];
                                                            }
                                                            var sourceSize = copyrun.RunProperties?.FontSize;
                                                            var sourceRuneFonts = copyrun.RunProperties?.RunFonts;

                                                            RunProperties? newRunProperties = new RunProperties();

                                                            // Only size and fonts are copied. They are cloned
                                                            // because an element can have only one parent.
                                                            // SetRunStyleByRuleItem then overrides them with any
                                                            // font, size or color the rule sets.
                                                            if (sourceSize != null)
                                                            {
                                                                newRunProperties.FontSize = (FontSize)sourceSize.Clone();
                                                            }

                                                            if (sourceRuneFonts != null)
                                                            {
                                                                newRunProperties.RunFonts = (RunFonts)sourceRuneFonts.Clone();
                                                            }
                                                            //根据规则项设置运行属性
                                                            SetRunStyleByRuleItem(newRunProperties, RuleItem);

                                                            item.PrependChild(newRunProperties);

                                                            // Each new run goes before the first old run, so the
                                                            // new runs keep their order. Afterwards all
                                                            // collected old runs, End included, are removed.
                                                            ParaData.InsertBefore(item, runsToUpdate.First());
                                                        }

                                                        foreach (var item in runsToUpdate)
                                                        {
                                                            item.Remove();
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // State resets at every End, whether or not the field was
                                // rewritten, so the next Begin starts clean.
                                fieldEntity = null;
                                isInFieldRange = false;
                                runsToUpdate.Clear();
                            }
                        }

                        var FCode = run.Elements<FieldCode>().FirstOrDefault();
                        if (FCode != null)
                        {
                            if (fieldEntity != null)
                            {
                                string codeText = FCode.InnerText;
                                // Code text from every FieldCode run of the field is kept in
                                // order. CreateRunsOfField joins it into one instruction.
                                fieldEntity.FCodeData.Add(codeText);
                            }
                        }

                        // Only runs with neither a FieldChar nor a FieldCode count toward the
                        // field's result text.
                        if (FChar == null && FCode == null)
                        {
                            if (isInFieldRange)
                            {
                                if (fieldEntity != null)
                                {
                                    var texts = run.Descendants<Text>().ToList();
                                    fieldEntity.FieldText += run.InnerText;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("UpdateParaDataByRuleItem异常:" + ex.Message);
            }
        }

        //插入目录
        private void InsertTableOfContent(Paragraph ParaData)
        {
            try
            {
                // The table of contents goes before the heading and the page break after the table
                // of contents. The resulting order is contents, break, heading, so the contents
                // sit ahead of the main body.
                var toc = CustomWordHelper.CreateToc();
                var breakPage = CustomWordHelper.CreateBreakPage();

                ParaData.InsertBeforeSelf(toc);
                toc.InsertAfterSelf(breakPage);
            }
            catch (Exception ex)
            {
                Console.WriteLine("InsertTableOfContent异常:" + ex.Message);
            }
        }

        //插入默认数据
        private void InsertProjectDatasByRule(Paragraph ParaData, MarkRuleItem RuleItem, WordprocessingDocument wordDoc)
        {
            try
            {
                // An empty output list inserts nothing, and only the queued marker paragraph is
                // affected at the end.
                if (this.GenerateOutputNumEntitys?.Count == 0)
                {
                    return;
                }
                // Every block is chained after the marker. Each insert returns the element the
                // next block goes after, so the output follows the order of
                // GenerateOutputNumEntitys.
                OpenXmlElement DependParagraph = ParaData;
                foreach (MTreeNodeEntity NodeEntity in GenerateOutputNumEntitys)
                {
                    // Entries whose DataId does not resolve in the current work are skipped.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, NodeEntity.DataId, out var dataItem))
                    {
                        if (dataItem != null)
                        {
                            EnumDataType chackDataType = dataItem.GetDataType();
                            if (chackDataType == EnumDataType.Diagram)
                            {
                                // A diagram is included only when ProductImageService reports an
                                // image for it. The embedded picture is read from the PNG file
                                // named by the item's Id.
                                bool isGetImg = ProductImageService.Instance().TryGetImageOfDiagram(dataItem.Id, out Avalonia.Media.IImage imgDiagram);
                                if (!isGetImg)
                                    continue;
                                var result = InsertImgDataToParagrahp(DependParagraph, dataItem, wordDoc);
                                DependParagraph = result;
                                continue;
                            }
                            // Sub-projects and the table kinds are embedded as images in the same
                            // way, gated on TryGetImageOfTableMatrix.
                            if (chackDataType == EnumDataType.SubProject || chackDataType == EnumDataType.Table
                                || chackDataType == EnumDataType.SubTable || chackDataType == EnumDataType.TableMatrix)
                            {
                                bool isGetImg = ProductImageService.Instance().TryGetImageOfTableMatrix(dataItem, out Avalonia.Media.IImage image);
                                if (!isGetImg)
                                    continue;
                                var result = InsertImgDataToParagrahp(DependParagraph, dataItem, wordDoc);
                                DependParagraph = result;
                                continue;
                            }
                            // Work and Matrix items produce nothing.
                            switch (chackDataType)
                            {
                                case EnumDataType.Work: continue;
                                case EnumDataType.Matrix: continue;
                            }
                            // Project, MSGraph, Attachment and Folder items are skipped as well.
                            // Every other type gets a heading line and a property table through
                            // InsertElementInfoToDoc.
                            if (!(chackDataType == EnumDataType.Project || chackDataType == EnumDataType.MSGraph || chackDataType == EnumDataType.Attachment || chackDataType == EnumDataType.Folder))
                                DependParagraph = InsertElementInfoToDoc(NodeEntity, DependParagraph, RuleItem, wordDoc);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"InsertProjectDatasByRule异常:{ex.Message}");
            }
        }

        //插入内容
        private OpenXmlElement InsertElementInfoToDoc(MTreeNodeEntity nodeEntity, OpenXmlElement ParentOpenXmlElement, MarkRuleItem RuleItem, WordprocessingDocument wordDoc)
        {
            // Returns the last element inserted so callers can chain. When the data is unresolved
            // or an error occurs, it returns the element passed in, so the next block still goes
            // after that element.
            var DependParagraph = ParentOpenXmlElement;
            try
            {
                if (nodeEntity != null && ParentOpenXmlElement != null)
                {
                    var title = nodeEntity.Tag;
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, nodeEntity.DataId, out DataItem dataItem))
                    {
                        // The heading text is the node's Tag, a space, then the item's Value.
                        var NewParagraph = CustomWordHelper.CreateParagraphOfText($"{title} {dataItem.Value}");
                        //设置段落属性,段落样式名称
                        var StyleId = GetParaDataStyleIdVal(title);
                        // The style id comes from the dot count in the tag, so deeper tags map to
                        // higher numeric style ids.
                        NewParagraph.ParagraphProperties = new ParagraphProperties(new OpenXmlElement[] { new ParagraphStyleId() { Val = StyleId } });
                        ParentOpenXmlElement.InsertAfterSelf(NewParagraph);
                        DependParagraph = NewParagraph;
                        var Table = GenerateElementDataTableBy(dataItem);
                        if (Table != null)
                        {
                            var wordtable = CustomWordHelper.CreateTableOfWord(Table);
                            if (wordtable != null)
                            {
                                // Caption numbering counts body-level tables before this one is
                                // inserted, in the same way as ModifyParagraphOfTable.
                                var tableCount = wordDoc.MainDocumentPart.Document.Body!.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>().ToList().Count;
                                var title1 = dataItem.Value;
                                var para = CustomWordHelper.AddCaption("表", tableCount + 1, title1);
                                // After the heading the order is caption, then table, and the
                                // table becomes the returned anchor.
                                DependParagraph.InsertAfterSelf(para);
                                DependParagraph = para;
                                DependParagraph.InsertAfterSelf(wordtable);
                                DependParagraph = wordtable;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"InsertElementInfoToDoc异常:{ex.Message}");
            }
            return DependParagraph;
        }

        //设置段落样式名
        private string GetParaDataStyleIdVal(string nodeTag)
        {
            // Normal is kept only for a null or empty tag; any other tag yields a numeric id.
            string styleId = "Normal";//默认值
            string new_styleId = string.Empty;
            if (!string.IsNullOrEmpty(nodeTag))
            {
                int level = 0;
                // The style id is the number of dots plus one. Tag 2.3.1 has two dots and gives
                // style id 3, and tag 4 gives 1.
                level = nodeTag.Count(c => c == '.');
                int valLevel;
                if (int.TryParse(level.ToString(), out valLevel))
                {
                    new_styleId = (valLevel + 1).ToString();
                }
                if (!string.IsNullOrEmpty(new_styleId)) styleId = new_styleId ?? "";
            }
            return styleId;
        }

        /// <summary>
        /// Removes the styles with ids 2 and 3 from the style part when they are present, then
        /// saves the style part.
        /// </summary>
        private void DeleteTitleSomeStyle(WordprocessingDocument wordDoc)
        {
            try
            {
                MainDocumentPart mainPart = wordDoc.MainDocumentPart;

                if (mainPart != null)
                {
                    StyleDefinitionsPart? styleDefinitionsPart = mainPart.StyleDefinitionsPart;

                    if (styleDefinitionsPart?.Styles?.Count() > 0)
                    {
                        //获取Doc文档样式表中所有的样式集合
                        var styles = styleDefinitionsPart.Styles.Elements<Style>().ToList();
                        //查询要删除的目标样式
                        var targetStyle = styles.Find(s => s.StyleId == "2");
                        if (targetStyle != null)
                        {
                            targetStyle.Remove();
                        }

                        // 查询要删除的目标样式
                        var targetStyle1 = styles.Find(s => s.StyleId == "3");
                        if (targetStyle1 != null)
                        {
                            targetStyle1.Remove();
                        }

                        styleDefinitionsPart.Styles.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"DeleteTitleSomeStyle异常:{ex.Message}");
            }
        }

        //添加样式
        private void AddStylesIfMissing(WordprocessingDocument wordDoc, string titleStyleVal)
        {
            try
            {
                // Ensures a paragraph style with the given id exists. The style part and an empty
                // Styles root are created when needed, and a generated heading style is appended
                // when the id is absent.
                MainDocumentPart mainPart = wordDoc.MainDocumentPart;

                if (mainPart != null)
                {
                    StyleDefinitionsPart? styleDefinitionsPart = mainPart.StyleDefinitionsPart;
                    if (styleDefinitionsPart == null)
                    {
                        styleDefinitionsPart = mainPart.AddNewPart<StyleDefinitionsPart>();
                        styleDefinitionsPart.Styles = new Styles();
                    }
                    if (styleDefinitionsPart != null)
                    {
                        // A Styles root without any children is replaced by a fresh one.
                        if (styleDefinitionsPart.Styles?.Count() == 0)
                        {
                            styleDefinitionsPart.Styles = new Styles();
                        }
                    }
                    //根据样式ID查找指定的样式
                    var targetStyle = styleDefinitionsPart.Styles.Elements<Style>().ToList().Find(s => s.StyleId == titleStyleVal);
                    //如果模板样式库中没有此名称的样式
                    if(targetStyle == null)
                    {
                        // A new style is created only for a missing id; an existing style with
                        // that id is left as it is.
                        Style? resultStyle = CreateStyle(titleStyleVal);
                        if (resultStyle != null)
                        {
                            styleDefinitionsPart.Styles.Append(resultStyle);
                            styleDefinitionsPart.Styles.Save();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"AddStylesIfMissing异常:{ex.Message}");
            }
        }

        /// <summary>
        /// Builds a custom paragraph style based on Normal and named heading plus the id. A numeric
        /// id also sets OutlineLevel to the same number. For example, id 2 gives the name heading 2
        /// and an OutlineLevel value of 2.
        /// </summary>
        private Style? CreateStyle(string titleStyleVal)
        {
            string styleName = "heading " + titleStyleVal;
            Style resultStyle = new Style()
            {
                Type = StyleValues.Paragraph,
                StyleId = titleStyleVal,
                CustomStyle = true,
                StyleName = new StyleName() { Val = styleName },
                BasedOn = new BasedOn() { Val = "Normal" },
                StyleParagraphProperties = new StyleParagraphProperties()
            };
            if(int.TryParse(titleStyleVal, out var level))
            {
                var outlineLevel = new OutlineLevel() { Val = level };
                resultStyle.StyleParagraphProperties.OutlineLevel = outlineLevel;
            }
            return resultStyle;
        }

        //根据DataItem生成元素表
        private DataTable? GenerateElementDataTableBy(DataItem dataItem)
        {
            // Builds a two-column key and value table. It has fixed rows for the name, the owning
            // element and the qualified name, then one row for each visible schema property.
            DataTable? table = new DataTable();
            table.Columns.Add("key");
            table.Columns.Add("value");
            try
            {
                var row1 = table.NewRow();
                row1["key"] = "名称";
                row1["value"] = dataItem.Value;
                table.Rows.Add(row1);

                var row2 = table.NewRow();
                row2["key"] = "所属元素";
                // When the owner does not resolve, the 所属元素 row is still added, with no value set.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.OwnerId, out DataItem owner))
                {
                    row2["value"] = owner.Value;
                }
                table.Rows.Add(row2);

                var row3 = table.NewRow();
                row3["key"] = "全称";
                row3["value"] = SingleApp.Instance().CurrentWork.QualifiedName(dataItem.Id);
                table.Rows.Add(row3);

                string value = string.Empty;
                foreach (var propertyItem in dataItem.DataProperties)
                {
                    if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, propertyItem.SchemaId, out var SchemaProperty))
                    {
                        // Properties whose schema control is set to Hide are left out of the
                        // table.
                        if (SchemaProperty.Control.Visblity == (int)ControlVisibility.Hide)
                            continue;
                        value = string.Empty;
                        var newrow = table.NewRow();
                        newrow["key"] = SchemaProperty.NameAs;
                        // If IDataPropertyAccess is not available, the row is still added with
                        // only its key.
                        if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
                        {
                            // A property whose Value names a data item with a default value type
                            // shows that item's default value. Otherwise the display value comes
                            // from IDataPropertyAccess.
                            newrow["value"] = SingleApp.Instance().CurrentWork.TryGetDataItem(propertyItem.Value, out DataItem valueItem) && valueItem.GetDefaultValueType().Length > 0 ? valueItem.GetValueOfDefaultValue() : dataPropertyAccess.GetSimpleDisplayValueOfProperty(dataItem, propertyItem.SchemaId);
                        }
                        table.Rows.Add(newrow);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"GenerateElementDataTableBy异常:{ex.Message}");
                // Any exception discards the partly built table and returns null, which
                // InsertElementInfoToDoc treats as no table.
                return null;
            }
            return table;
        }

        //复制模板文件到生成位置
        private void CopyTemplateDocToNewDir(string docPath, string targetPath)
        {
            try
            {
                if (string.IsNullOrEmpty(docPath) || string.IsNullOrEmpty(targetPath)) return;
                // An existing file at the target is overwritten. Errors are only logged, which is
                // why the caller checks File.Exists afterwards.
                File.Copy(docPath, targetPath, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("CopyTemplateDocToNewDir异常:" + ex.Message);
            }
        }

        #region 公共辅助方法

        /// <summary>
        /// The first level-1 heading found in the current walk, used as the anchor for the table of
        /// contents. It is reset to null at the start of each generation.
        /// </summary>
        private Paragraph FirstLevelParagraph;
        private void FindFirstLevelParagraph(Paragraph paraData, WordprocessingDocument wordDoc)
        {
            try
            {
                if (FirstLevelParagraph == null)
                {
                    var styleId = paraData.ParagraphProperties?.ParagraphStyleId?.Val?.Value;
                    if (!string.IsNullOrEmpty(styleId))
                    {
                        // Paragraphs with style id a8 are never taken as the first heading.
                        if (styleId == "a8")
                        {
                            return;
                        }
                        var style = wordDoc.MainDocumentPart.StyleDefinitionsPart.Styles
                .Elements<Style>().FirstOrDefault(s => s.StyleId == styleId);
                        if (style != null)
                        {
                            var name = style.StyleName?.Val?.Value;
                            // A paragraph counts as level 1 when its style name starts with
                            // Heading, ignoring case, and its style id parses as 1 after any P or
                            // p is removed. For example, ids 1, P1 and p1 qualify, while 2 and
                            // Heading1 do not.
                            if (name.StartsWith("Heading", StringComparison.OrdinalIgnoreCase))
                            {
                                if (styleId.Contains("P") || styleId.Contains("p"))
                                {
                                    styleId = styleId.ToUpper().Replace("P", "");
                                }
                                if (int.TryParse(styleId, out var level))
                                {
                                    if (level == 1)
                                    {
                                        FirstLevelParagraph = paraData;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"FindFirstLevelParagraph异常：{ex.Message}");
            }
        }

        /// <summary>
        /// Reads the CustomParaId attribute in the WordprocessingML main namespace, while the
        /// presence check matches on the local name only. It returns an empty string when the
        /// attribute is absent, which leaves the paragraph untouched by rules.
        /// </summary>
        private string GetParagraphCustomId(Paragraph paraData)
        {
            string result = string.Empty;
            var customAttrs = paraData.GetAttributes().ToList();
            bool isHasCustomId = customAttrs.Exists(o => o.LocalName == "CustomParaId");
            if (isHasCustomId)
            {
                result = paraData.GetAttribute("CustomParaId", "http://schemas.openxmlformats.org/wordprocessingml/2006/main").Value;
            }
            return result;
        }

        //根据读取的规则 以及 获取的替换文本重新生成Run
        private List<DocumentFormat.OpenXml.Wordprocessing.Run> CreateRunsOfField(FieldEntity readEntity, string ReplaceFieldText)
        {
            // Builds a complete five-run complex field: Begin, instruction code, Separate, result
            // text and End. The old result text is also replaced inside the joined code text. For
            // example, code MERGEFIELD Old with result Old and new value New gives code MERGEFIELD
            // New and result New.
            var newRuns = new List<DocumentFormat.OpenXml.Wordprocessing.Run>();

            string FirstCodeText = string.Join("", readEntity.FCodeData);

            var fieldStartRun = new DocumentFormat.OpenXml.Wordprocessing.Run();
            var fieldStart = new DocumentFormat.OpenXml.Wordprocessing.FieldChar()
            {
                FieldCharType = DocumentFormat.OpenXml.Wordprocessing.FieldCharValues.Begin
            };
            fieldStartRun.Append(fieldStart);
            newRuns.Add(fieldStartRun);

            var fieldCodeRun = new DocumentFormat.OpenXml.Wordprocessing.Run();

            FirstCodeText = FirstCodeText.Replace(readEntity.FieldText, ReplaceFieldText);
            var fieldCode = new DocumentFormat.OpenXml.Wordprocessing.FieldCode
            {
                Text = FirstCodeText,

                Space = SpaceProcessingModeValues.Preserve
            };
            fieldCodeRun.Append(fieldCode);
            newRuns.Add(fieldCodeRun);

            var fieldSeparate = new DocumentFormat.OpenXml.Wordprocessing.Run();
            var fieldSeparateChar = new DocumentFormat.OpenXml.Wordprocessing.FieldChar()
            {
                FieldCharType = DocumentFormat.OpenXml.Wordprocessing.FieldCharValues.Separate
            };
            fieldSeparate.Append(fieldSeparateChar);
            newRuns.Add(fieldSeparate);

            var textRun = new DocumentFormat.OpenXml.Wordprocessing.Run();
            var text = new DocumentFormat.OpenXml.Wordprocessing.Text(ReplaceFieldText);
            textRun.Append(text);
            newRuns.Add(textRun);

            var fieldEndRun = new DocumentFormat.OpenXml.Wordprocessing.Run();
            var fieldEnd = new DocumentFormat.OpenXml.Wordprocessing.FieldChar()
            {
                FieldCharType = DocumentFormat.OpenXml.Wordprocessing.FieldCharValues.End
            };
            fieldEndRun.Append(fieldEnd);
            newRuns.Add(fieldEndRun);

            return newRuns;
        }

        /// <summary>
        /// Overrides only what the rule sets. A non-empty font fills the ASCII, East Asian and
        /// high-ANSI slots, and a positive size is applied. A non-zero color becomes RRGGBB through
        /// the same mask as in ModifyParagraphOfContentText. Zero or empty values keep the
        /// properties already present.
        /// </summary>
        private void SetRunStyleByRuleItem(RunProperties properties, MarkRuleItem RuleItem)
        {
            try
            {
                if (RuleItem == null)
                {
                    return;
                }
                string runFont = RuleItem.RunFont;
                int runFontSize = RuleItem.FontSize;
                int color = RuleItem.FontColor;

                //运行属性字体
                if (!string.IsNullOrEmpty(runFont))
                {
                    var fontSet = new RunFonts()
                    {
                        Ascii = runFont,
                        EastAsia = runFont, //中文字体
                        HighAnsi = runFont
                    };
                    properties.RunFonts = fontSet;
                }

                //运行属性字体大小
                if (runFontSize > 0)
                {
                    properties.FontSize = new FontSize
                    {
                        Val = runFontSize.ToString()
                    };
                }

                //运行属性字体颜色
                if (color != 0)
                {
                    string valString = (color & 0x00FFFFFF).ToString("X6");
                    if (!string.IsNullOrEmpty(valString))
                    {
                        properties.Color = new Color()
                        {
                            Val = valString
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SetRunStyleByRuleItem异常:" + ex.Message);
            }
        }

        //插入图像到段落
        private OpenXmlElement InsertImgDataToParagrahp(OpenXmlElement ParaData, DataItem DiagramData, WordprocessingDocument wordDoc)
        {
            // Embeds the PNG found at LocalConfigPath plus Id.png as a new paragraph after the
            // given element, followed by a figure caption. It returns the caption as the next
            // anchor. When the file is missing, nothing is inserted and the given element is
            // returned.
            OpenXmlElement DependParagraph = ParaData;
            try
            {
                ImagePart imagePart = wordDoc.MainDocumentPart.AddImagePart(ImagePartType.Png);

                string imgPath = Path.Combine(Global.LocalConfigPath, DiagramData.Id + ".png");

                if (!File.Exists(imgPath))
                {
                    return DependParagraph;
                }

                // The file stream is closed as soon as FeedData has copied it into the image part.
                using (FileStream stream = new FileStream(imgPath, FileMode.Open))
                {
                    imagePart.FeedData(stream);
                }
                var drawingReference = CustomWordHelper.DrawIamge(
                    wordDoc.MainDocumentPart.GetIdOfPart(imagePart),
                    false,
                    5274310L,
                    2966720L,
                    "3CB371"
                    );
                var Paragraph = new Paragraph(new Run(drawingReference));
                ParaData.InsertAfterSelf(Paragraph);
                DependParagraph = Paragraph;   

                // The caption number counts every image part in the main document part after this
                // one was added, template images included. With no earlier images, the first
                // embedded picture is numbered 1.
                int imgCount = wordDoc.MainDocumentPart.ImageParts.ToList().Count;
                var para1 = CustomWordHelper.AddCaption("图", imgCount, DiagramData.Value ?? "");
                Paragraph.InsertAfterSelf(para1);
                DependParagraph = para1; 
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return DependParagraph;
        }

        #endregion
    }
}
