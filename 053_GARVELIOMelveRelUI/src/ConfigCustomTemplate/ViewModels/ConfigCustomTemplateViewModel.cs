/*
 * Turns a Word document into a custom generation template by building a node tree from it and
 * keeping one rule per selected node. ReadTemplateInfo opens the chosen .docx with the Open XML
 * SDK and walks every body, header and footer paragraph. It gives each paragraph that lacks one a
 * custom id, saves that id back into the file, and collects headings, a table-of-contents marker,
 * content paragraphs and complete field blocks into shared lists. SetDGTreeListDataEx folds those
 * lists into the tree bound to the view: field labels, cover, contents, then numbered headings.
 * Selecting a node finds or creates a MarkRuleItem, matched by paragraph id, target type and name,
 * and passes it to the property and style panels. Reading ConfigRuleItems copies each field rule
 * to the other paragraphs that hold a field with the same text.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.Core;
using Avalonia.Media.Imaging;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Text;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.Word.DocGenerate;
using System.Collections.ObjectModel;
using GARVELIO.MelveRel.Word.DocTemplate;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Validation;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.DiagramMap.Core;
using MelveRel.Controls.TreeMap;
using System.IO;
using GARVELIO.MelveRel.Doors;
using GARVELIO.MelveRel.Extend;
using System.Security.Cryptography;
using ViewModelBase = MelveRel.AppFrame.UI.ViewModels.ViewModelBase;

namespace GARVELIO.MelveRel.UI.ConfigCustomTemplate.ViewModels
{
    /// <summary>
    /// View model behind the template configuration screen; all collected document data lives in
    /// instance fields, so one instance represents one template being edited.
    /// </summary>
    public class ConfigCustomTemplateViewModel : ViewModelBase
    {
        /// <summary>
        /// Set when a paragraph's whole text is exactly "目录"; it becomes the State 2 contents node
        /// in the tree, which the panels treat as read-only.
        /// </summary>
        private ParagraphModelEntity? TableContentEntity = null;//全局
        /// <summary>
        /// True only when the selected node is a real (non-virtual) heading node, i.e. State 1.
        /// </summary>
        private bool IsTitleParagraph = false;
        /// <summary>
        /// Rule shown in the panels for the current selection; reset to null on every selection
        /// change before it is looked up again.
        /// </summary>
        private MarkRuleItem? CurrentNodeRuleData = null;
        /// <summary>
        /// Has to be a field rather than a local, because GetParentEntityById searches it while
        /// SetDGTreeListDataEx is still adding heading nodes to it.
        /// </summary>
        private List<MTreeNodeEntity> DGTreeDataSource = new List<MTreeNodeEntity>();//全局目录树数据源
        /// <summary>
        /// Completed field blocks (begin to end) found by ReadFeildBlock, in document order; one
        /// field text can occur in several paragraphs.
        /// </summary>
        private List<FieldEntity> ListFieldEntitys = new List<FieldEntity>();//全局域标签数据组合
        /// <summary>
        /// Every paragraph read, including headers, footers and hyperlink paragraphs;
        /// UpdateConfigRuleItems uses it to look up a paragraph's text by its custom id.
        /// </summary>
        private List<ParagraphModelEntity> AllParaModelEntities = new List<ParagraphModelEntity>();//仅原始文档全部段落对象（含属性）
        /// <summary>
        /// Headings (Title) and body paragraphs attached to them (Content), in reading order;
        /// heading numbering and parent lookup depend on that order.
        /// </summary>
        private List<ParagraphModelEntity> ListParaModelEntities = new List<ParagraphModelEntity>();//仅原始文档段落对象集合（含属性）
        private TitleViewModel titleViewModel = new TitleViewModel();
        private List<MarkRuleItem> _ConfigRuleItems;//配置项数据集合
        private string _ConfigTemplateName;//配置项模板名称
        /// <summary>
        /// Set by the caller to say whether a template is being created or edited.
        /// </summary>
        public TemplateOperateType TemplateOperType;//模版操作类型 新建 修改
        //模板文档路径
        private string _TemplateDocPath;
        //目录树数据源
        private ObservableCollection<MTreeNodeEntity> _TreeTemplateDataSource;
        //选中的数据对象
        private MTreeNodeEntity _SelectTemplateData;
        //属性面板上下文对象
        private UcPropertyTabViewModel _PropertyTabViewModel;
        //样式面板上下文对象
        private UcStyleTabViewModel _StyleTabViewModel;
        /// <summary>
        /// Bound to the tab panels; false for virtual and contents nodes, true once a rule has been
        /// loaded for a heading or label.
        /// </summary>
        private bool _TabControlEnabled;

        /// <summary>
        /// Panels and the rule list are created before any selection can happen, because
        /// SelectedTemplateDataChanged calls into both panels and adds rules to the list.
        /// </summary>
        public ConfigCustomTemplateViewModel()
        {
            TreeTemplateDataSource = new ObservableCollection<MTreeNodeEntity>();
            PropertyTabViewModel = new UcPropertyTabViewModel();
            StyleTabViewModel = new UcStyleTabViewModel();
            _ConfigRuleItems = new List<MarkRuleItem>();
            InitTitleInfo();
            InitCommand();
        }
        #region 属性
        /// <summary>
        /// 当前配置模板配置规则
        /// </summary>
        public List<MarkRuleItem> ConfigRuleItems
        {
            get
            {
                // The getter has a side effect: every read first copies field rules to duplicate
                // fields, so callers always receive the expanded list.
                UpdateConfigRuleItems();
                return _ConfigRuleItems;
            }
            set
            {
                _ConfigRuleItems = value;
            }
        }
        /// <summary>
        /// 当前正在配置模板名称
        /// </summary>
        public string ConfigTemplateName
        {
            get
            {
                // Recomputed on each read from the current document path and project; if either
                // part is empty, the previously stored name is returned unchanged.
                SetConfigTemplateName();
                return _ConfigTemplateName;
            }
            set
            {
                _ConfigTemplateName = value;
            }
        }
        /// <summary>
        /// 浏览模板文档
        /// </summary>
        public ReactiveCommand<Unit, Unit> ReadTemplateCommand { get; set; }
        /// <summary>
        /// 预览模板文档
        /// </summary>
        public ReactiveCommand<Unit, Unit> PreviewTemplateCommand { get; set; }
        /// <summary>
        /// 右侧顶部Title栏
        /// </summary>
        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            // Raises a change notification only when a different instance is assigned; the
            // constructor fills the fields of the existing instance instead.
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }
        /// <summary>
        /// 模板文档路径
        /// </summary>
        public string TemplateDocPath
        {
            get { return _TemplateDocPath; }
            set
            {
                this.RaiseAndSetIfChanged(ref _TemplateDocPath, value);
            }
        }
        /// <summary>
        /// 模版文档目录树
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> TreeTemplateDataSource
        {
            get { return _TreeTemplateDataSource; }
            set
            {
                this.RaiseAndSetIfChanged(ref _TreeTemplateDataSource, value);
            }
        }
        /// <summary>
        /// 当前选中对象
        /// </summary>
        public MTreeNodeEntity SelectTemplateData
        {
            get { return _SelectTemplateData; }
            set
            {
                // Rules are looked up right after the notification; SelectedTemplateDataChanged
                // runs on every assignment, even when the same node is set again.
                this.RaiseAndSetIfChanged(ref _SelectTemplateData, value);
                // When the value is null, SelectedTemplateDataChanged does nothing, so the panels
                // keep the last rule they were given.
                SelectedTemplateDataChanged();
            }
        }
        /// <summary>
        /// 属性面板上下文
        /// </summary>
        public UcPropertyTabViewModel PropertyTabViewModel
        {
            get { return _PropertyTabViewModel; }
            set
            {
                this.RaiseAndSetIfChanged(ref _PropertyTabViewModel, value);
            }
        }
        /// <summary>
        /// 样式面板上下文
        /// </summary>
        public UcStyleTabViewModel StyleTabViewModel
        {
            get { return _StyleTabViewModel; }
            set
            {
                this.RaiseAndSetIfChanged(ref _StyleTabViewModel, value);
            }
        }
        /// <summary>
        /// TAB页面板是否可编辑
        /// </summary>
        public bool TabControlEnabled
        {
            get { return _TabControlEnabled; }
            set
            {
                this.RaiseAndSetIfChanged(ref _TabControlEnabled, value);
            }
        }
        #endregion
        #region 初始化信息
        /// <summary>
        /// 初始化界面头部信息
        /// </summary>
        private void InitTitleInfo()
        {
            try
            {
                // Text is set before the image load, so a missing image file still leaves the
                // title and description visible.
                titleViewModel.Title = "添加自定义文档生成模板";
                titleViewModel.Description = "选择自定义文档模板，通过对文档中标签插入或替换数据内容规则配置，保存为新的文档生成模板。";
                // The image path is relative and is resolved against the process working
                // directory; a load failure is caught below and only logged.
                titleViewModel.Image = new Bitmap("Images/Assets/文档生成94.png");
            }
            catch (Exception ex)
            {
                Console.WriteLine("InitTitleInfo()异常：" + ex.Message);
            }
        }
        /// <summary>
        /// 初始化命令
        /// </summary>
        private void InitCommand()
        {
            // Both commands run the handlers synchronously on the thread that executes the
            // command.
            ReadTemplateCommand = ReactiveCommand.Create(ReadTemplateInfo);
            PreviewTemplateCommand = ReactiveCommand.Create(PreviewTemplateInfo);
        }
        /// <summary>
        /// 生成配置模板项名称
        /// </summary>
        private void SetConfigTemplateName()
        {
            // The name is built only when a document path is known; otherwise the stored name is
            // left as it is.
            if (!string.IsNullOrEmpty(_TemplateDocPath))
            {
                string fileNameWitohoutExtension = System.IO.Path.GetFileNameWithoutExtension(_TemplateDocPath);
                string schemaName = string.Empty;
                // Looks up the project item selected in the current work session; its value
                // becomes the bracketed suffix.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(SingleApp.Instance().CurrentWork.ProjectMode.Key, out var dataItem))
                {
                    schemaName = dataItem.Value;//选中的项目名
                }
                if (!string.IsNullOrEmpty(fileNameWitohoutExtension) && !string.IsNullOrEmpty(schemaName))
                {
                    // Example: a path ending in "Report.docx" with project value "Alpha" gives
                    // "Report(Alpha)".
                    _ConfigTemplateName = fileNameWitohoutExtension + "(" + schemaName + ")";
                }
            }
        }
        /// <summary>
        /// 加载 编辑 修改文档模板信息
        /// </summary>
        public void InitTemplateData()
        {
            // Entry point when an existing template is opened for editing: it reloads the tree
            // from the stored document path.
            try
            {
                if (string.IsNullOrEmpty(_TemplateDocPath))
                {
                    return;
                }
                // A path that no longer exists on disk is skipped without a message, leaving the
                // tree as it was.
                if (File.Exists(_TemplateDocPath))
                {
                    ReadTemplateInfo();//加载处理原始数据显示目录树
                    PreviewTemplateInfo();//加载文档图片预览
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("InitTemplateData异常:" + ex.Message);
            }
        }
        #endregion
        #region 模版选择按钮相关逻辑
        /// <summary>
        /// 加载文档模版获取数据源
        /// </summary>
        private void ReadTemplateInfo()
        {
            // Clears earlier results so that reading the same or another file again does not
            // duplicate paragraphs or fields.
            AllParaModelEntities?.Clear();
            ListParaModelEntities?.Clear();
            ListFieldEntitys?.Clear();
            try
            {
                if (string.IsNullOrEmpty(_TemplateDocPath))
                {
                    SysMessageBox.Show("请选择模版文件！", "提示");
                    return;
                }
                // Opened writable because ReadAndSetParagraphData writes custom paragraph ids into
                // paragraphs that have none; the file on disk is changed by this read.
                using (WordprocessingDocument doc = WordprocessingDocument.Open(_TemplateDocPath, true))
                {
                    var mainPart = doc.MainDocumentPart;
                    if (mainPart != null)
                    {
                        #region 处理原文档Body正文部分段落
                        // Descendants also returns paragraphs nested inside tables and other
                        // containers, in document order, which the heading numbering relies on.
                        var paragraphs = mainPart.Document.Body.Descendants<Paragraph>().ToList();
                        // Body paragraphs are read before headers and footers, so headings and
                        // their content come only from the body order; header and footer
                        // paragraphs still receive ids and may contribute fields.
                        ReadAndSetParagraphData(paragraphs, doc);
                        #endregion
                        #region 处理原文档页眉信息
                        var headerParts = mainPart.HeaderParts?.ToList();
                        if (headerParts?.Count > 0)
                        {
                            foreach (HeaderPart headerPart in headerParts)
                            {
                                var paraAll = headerPart.Header.Descendants<Paragraph>().ToList();
                                ReadAndSetParagraphData(paraAll, doc);
                            }
                        }
                        #endregion
                        #region 处理原文档页脚信息
                        var footerParts = mainPart.FooterParts?.ToList();
                        if (footerParts?.Count > 0)
                        {
                            foreach (FooterPart footerPart in footerParts)
                            {
                                var footer = footerPart.Footer;
                                var paraAll = footer.Descendants<Paragraph>().ToList();
                                ReadAndSetParagraphData(paraAll, doc);
                            }
                        }
                        #endregion
                    }
                    // Persists the custom id attributes so that the same paragraph ids appear the
                    // next time this document is read and stored rules can match them.
                    doc.MainDocumentPart?.Document.Save();
                    doc.Dispose();
                }
                // The tree is rebuilt only after all three parts have been read, because field
                // labels from headers and footers join the same label package.
                SetDGTreeListDataEx(); //设置新数据
            }
            catch (Exception ex)
            {
                Console.WriteLine("ReadTemplateInfo()异常:" + ex.Message);
                SysMessageBox.Show("读取模版文件失败：" + ex.Message, "提示");
                // The tree is still rebuilt from whatever was collected before the failure, so the
                // view shows partial data instead of a stale tree.
                SetDGTreeListDataEx();
            }

        }
        /// <summary>
        /// *预览右侧文档图预览
        /// </summary>
        private void PreviewTemplateInfo()
        {
        }
        /// <summary>
        /// 设置目录树数据源
        /// </summary>
        private void SetDGTreeListDataEx()
        {
            // The shared list is rebuilt in place; GetParentEntityById below searches it while
            // nodes are being added.
            DGTreeDataSource?.Clear();
            try
            {
                // The label package node appears only when at least one field block was found; its
                // children use State 0, which selection treats as a field rule.
                if (ListFieldEntitys.Count > 0)
                {
                    MTreeNodeEntity fieldNode = CreateVirtualPackageNode("域标签", "");
                    fieldNode.KindID = "域标签";
                    DGTreeDataSource.Add(fieldNode);
                    //① 域标签数据集合节点
                    foreach (var item in ListFieldEntitys)
                    {
                        // Fields whose code contains "PAGE" are left out of the label list.
                        if (item.FCodeData.Find(o => o.Contains("PAGE")) == null){
                            if ((!string.IsNullOrWhiteSpace(item.FieldText)) && DGTreeDataSource.Find(o => o.KindID == "标签" && o.Name == item.FieldText) == null)
                            {
                                // Tag holds the id of the paragraph that contains the field, and
                                // Tag2 holds the field itself; selection uses both to key and fill
                                // a field rule.
                                MTreeNodeEntity lable = new MTreeNodeEntity()
                                {
                                    Id = Guid.NewGuid().ToString(),
                                    Pid = fieldNode.Id,
                                    Name = item.FieldText,
                                    KindID = "标签",
                                    Tag = item.ParagraphId,
                                    Tag2 = item,
                                    State = 0,
                                };
                                fieldNode.SubNodes.Add(lable);
                            }
                        }
                    }
                }
                //②创建“封面”占位符节点
                MTreeNodeEntity coverNode = CreateVirtualPackageNode("封面", "");
                coverNode.KindID = "封面";
                DGTreeDataSource.Add(coverNode);
                //③ “目录”占位符
                if (TableContentEntity != null)
                {
                    // The contents node reuses the paragraph's custom id as its node id and uses
                    // State 2, which selection treats as not editable.
                    MTreeNodeEntity contentNode = new MTreeNodeEntity()
                    {
                        Id = TableContentEntity.ParaID,
                        Pid = TableContentEntity.ParentEntityID,
                        Name = FormatParagraphText(TableContentEntity.ParaInnerText),
                        KindID = "标题",
                        State = 2,
                        Tag = TableContentEntity.ParaStyleVal,
                        Tag2 = TableContentEntity.RunTexts,
                    };
                    DGTreeDataSource.Add(contentNode);
                }
                //④ 添加Text文本标题行如 “1.1 具体应用规则”,1.1.1、1.1.2
                if (ListParaModelEntities.Count > 0)
                {
                    // Only Title entries become nodes; Text and Content entries are skipped, so
                    // body paragraphs never appear in the tree.
                    foreach (var item in ListParaModelEntities)
                    {
                        switch (item.ModelType)
                        {
                            case ParagrapModelType.Text:
                                break;
                            case ParagrapModelType.Title:
                                #region 段落段落
                                // State 1 marks a heading; Tag keeps the numeric level string and
                                // Tag2 the run texts.
                                MTreeNodeEntity pEntity = new MTreeNodeEntity()
                                {
                                    Id = item.ParaID,
                                    Pid = item.ParentEntityID,
                                    Name = FormatParagraphText(item.ParaInnerText),
                                    KindID = "标题",
                                    State = 1,
                                    Tag = item.ParaStyleVal,
                                    Tag2 = item.RunTexts,
                                };
                                // A heading with no parent goes to the root list after the fixed
                                // nodes, keeping document order.
                                if (string.IsNullOrEmpty(pEntity.Pid))
                                {
                                    DGTreeDataSource.Add(pEntity);
                                }
                                else
                                {
                                    // The parent must already be in the tree; this works because
                                    // the list is in reading order and a parent heading is always
                                    // added before its children. If no parent is found, the
                                    // heading is left out of the tree.
                                    MTreeNodeEntity parentEntity = GetParentEntityById(item.ParentEntityID);
                                    if (parentEntity != null)
                                    {
                                        //重点数据引用传递
                                        parentEntity.SubNodes.Add(pEntity);
                                    }
                                }
                                #endregion
                                break;
                            case ParagrapModelType.Content:
                                break;
                        }
                    }
                }
                // A new collection is assigned instead of changing the old one, so the view gets a
                // single property change for the whole rebuilt tree.
                TreeTemplateDataSource = new ObservableCollection<MTreeNodeEntity>(DGTreeDataSource);
            }
            catch (Exception ex)
            {
                Console.WriteLine("SetDGTreeListDataEx()异常：" + ex.Message);
            }
        }
        /// <summary>
        /// 创建虚拟节点封面、目录，域标签
        /// </summary>
        /// <param name="caption"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        private MTreeNodeEntity CreateVirtualPackageNode(string caption, string pid)
        {
            // Every call creates a node with a fresh GUID id, marked virtual and expanded; callers
            // replace KindID afterwards with their own kind text.
            return new MTreeNodeEntity
            {
                Id = Guid.NewGuid().ToString(),
                Pid = pid,
                Name = caption,
                VirtualNode = true,
                KindID = "Package".ToSchemaId(SchemaOrigin.Default),
                IsExpanded = true,
                Tag = "Package"
            };

        }
        /// <summary>
        /// 通过段落ID主键找到段落绑定的数据（DGTreeDataSource 不能是局部变量）
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns></returns>
        private MTreeNodeEntity GetParentEntityById(string parentId)
        {
            // Searches root nodes in order and returns the first match found depth-first; null
            // when no node has that id.
            foreach (var item in DGTreeDataSource)
            {
                MTreeNodeEntity result = FindNodeRecursively(item, parentId);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
        /// <summary>
        /// 递归查找指定ID的节点
        /// </summary>
        /// <param name="node"></param>
        /// <param name="dataID"></param>
        /// <returns></returns>
        private MTreeNodeEntity FindNodeRecursively(MTreeNodeEntity node, string dataID)
        {
            // Pre-order depth-first search: the node itself is checked before its children, and
            // the first match anywhere in a subtree ends the search.
            if (node == null)
                return null;

            if (node.Id == dataID)
                return node;

            foreach (var child in node.SubNodes)
            {
                MTreeNodeEntity result = FindNodeRecursively(child, dataID);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Cleans paragraph text for display: it cuts a TITLE field instruction and then removes
        /// all whitespace. Example: " TITLE  \* MERGEFORMAT Report Name" has "TITLE" at index 1 and
        /// "\*" at index 8, so "TITLE  " is cut, then "\* MERGEFORMAT" is removed, and "ReportName"
        /// is left.
        /// </summary>
        private string FormatParagraphText(string paragraphText)
        {
            string dataText = paragraphText;
            int prefix = paragraphText.IndexOf("TITLE");
            int suffix = paragraphText.IndexOf("\\*");
            if (prefix >= 0 && suffix <= dataText.Length && prefix < suffix)
            {
                string
                    removeText = dataText.Substring(prefix, suffix - prefix);
                dataText = dataText.Replace(removeText, string.Empty);
                dataText = dataText.Replace("\\* MERGEFORMAT", string.Empty);
            }
            // Every whitespace run is removed, not only leading or trailing ones, so "1.1 Scope"
            // is shown as "1.1Scope".
            string pattern = @"\s+";
            dataText = Regex.Replace(dataText, pattern, "");
            return dataText;
        }
        #endregion
        #region Xaml段落绑定数据相关逻辑
        /// <summary>
        /// 生成唯一标识符 形如 1a79a4d60de6718e8e5b326e338ae533
        /// </summary>
        /// <returns></returns>
        private string CreateHashStrID()
        {
            // Each call hashes a new GUID, so two calls never depend on any document content.
            string keyIdStr = string.Empty;
            string customIdStr = string.Empty;
            string testKey = Guid.NewGuid().ToString();
            customIdStr = "自定义段落标识_" + testKey;
            return CreateUniqId(customIdStr);
        }
        /// <summary>
        /// Returns the SHA-256 of the UTF-8 bytes of the input as 64 lowercase hex characters (32
        /// bytes, with the dashes from BitConverter removed).
        /// </summary>
        private string CreateUniqId(string customIdStr)
        {
            string UniqId = string.Empty;
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(customIdStr);
                byte[] hashBytes = sha256.ComputeHash(bytes);
                string hashString = BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
                UniqId = hashString;
                Console.WriteLine("Unique Identifier: " + hashString);
            }
            return UniqId;
        }
        /// <summary>
        /// 将所有段落加入对象数据集合中
        /// </summary>
        /// <param name="paraData"></param>
        /// <param name="customId"></param>
        private void AddParaDataToAllEntity(Paragraph paraData, string customId)
        {
            // Records every paragraph, whatever its kind, so that later lookups by custom id can
            // recover its full text.
            ParagraphModelEntity entity = new ParagraphModelEntity();
            string paraText = paraData.InnerText;
            string styleId = paraData.ParagraphProperties?.ParagraphStyleId?.Val?.Value;
            entity.ParaInnerText = paraText;
            entity.ParaID = customId;
            // Any style id other than "a8" counts as Title here; this classification is used only
            // inside AllParaModelEntities, not for building the tree.
            if (!string.IsNullOrEmpty(styleId) && styleId != "a8")//目录
            {
                entity.ModelType = ParagrapModelType.Title;
            }
            else
            {
                entity.ModelType = ParagrapModelType.Text;
            }
            AllParaModelEntities.Add(entity);
        }
        /// <summary>
        /// 为文档段落添加自定义ID属性
        /// </summary>
        /// <param name="paraData"></param>
        /// <param name="customParaId"></param>
        private void SetCustomParaIdToParagraph(Paragraph paraData, string customParaId)
        {
            // Writes an attribute named CustomParaId with prefix "custom" in the main
            // wordprocessingml namespace; it reaches the file only after the Save in
            // ReadTemplateInfo.
            OpenXmlAttribute customIdAttribute = new OpenXmlAttribute("custom", "CustomParaId", "http://schemas.openxmlformats.org/wordprocessingml/2006/main", customParaId);
            paraData.SetAttribute(customIdAttribute);

        }
        #endregion
        #region 修改配置相关逻辑
        /// <summary>
        /// 选中节点后对应获取右侧数据规则
        /// </summary>
        private void SelectedTemplateDataChanged()
        {
            // With a null selection nothing is changed, so the panels keep their previous rule.
            if (_SelectTemplateData != null)
            {
                IsTitleParagraph = !_SelectTemplateData.VirtualNode && _SelectTemplateData.State == 1;
                try
                {
                    CurrentNodeRuleData = null;
                    // Virtual nodes (label package, cover) and the contents node get a blank rule
                    // with the tabs disabled; no rule is stored for them.
                    if (_SelectTemplateData.VirtualNode || _SelectTemplateData.State == 2)
                    {
                        TabControlEnabled = false;
                        //如果节点为虚拟节点或目录节点禁用页面属性
                        MarkRuleItem Emptyrule = new MarkRuleItem();
                        PropertyTabViewModel.InitRuleData(Emptyrule);
                        StyleTabViewModel.InitRuleData(Emptyrule);
                        return;
                    }
                    // Combo lists are reloaded before a rule is loaded, so the panels can show the
                    // rule's values among the choices.
                    PropertyTabViewModel.InitComBoxListData();
                    StyleTabViewModel.InitComboxListData();
                    if (_ConfigRuleItems == null)
                    {
                        _ConfigRuleItems = new List<MarkRuleItem>();
                    }
                    TabControlEnabled = true;
                    //根据选中对象查询文档模板配置规则
                    RuleTargetType RuleDtataType = (_SelectTemplateData.State == 1 || _SelectTemplateData.State == 2) ? RuleTargetType.Paragraph : RuleTargetType.Field;
                    string parentParaId = string.Empty;
                    // A label node's own id is a random GUID, so the rule is keyed by the id of
                    // the paragraph holding the field (Tag); heading nodes use their own id, which
                    // is the paragraph's custom id.
                    if (_SelectTemplateData.State == 0)//标签
                    {
                        parentParaId = _SelectTemplateData.Tag;
                        // Example: label "ProjectName" in paragraph "abc" matches a rule with
                        // ParagrapCustomId "abc", target Field and ParagraphText "ProjectName".
                        CurrentNodeRuleData = _ConfigRuleItems.Find(o => o.ParagrapCustomId == _SelectTemplateData.Tag && o.TargetTypeOfRule == RuleDtataType && o.ParagraphText == _SelectTemplateData.Name);
                    }
                    else
                    {
                        parentParaId = _SelectTemplateData.Id;
                        CurrentNodeRuleData = _ConfigRuleItems.Find(o => o.ParagrapCustomId == _SelectTemplateData.Id && o.TargetTypeOfRule == RuleDtataType&&o.ParagraphText==_SelectTemplateData.Name);
                    }
                    // No match means a new rule is created and stored at once, so selecting a node
                    // is enough to add a rule to the configuration.
                    if (CurrentNodeRuleData == null)
                    {
                        CurrentNodeRuleData = new MarkRuleItem();
                        CurrentNodeRuleData.TargetTypeOfRule = RuleDtataType;
                        CurrentNodeRuleData.ParagrapCustomId = parentParaId;
                        CurrentNodeRuleData.ParagraphText = _SelectTemplateData.Name;
                        if (_SelectTemplateData.State == 0)
                        {
                            // Only field rules carry the field; UpdateConfigRuleItems needs it to
                            // copy the rule to other paragraphs with the same field text.
                            CurrentNodeRuleData.EntityOfField = _SelectTemplateData.Tag2 != null ? _SelectTemplateData.Tag2 as FieldEntity : null;
                        }
                        _ConfigRuleItems.Add(CurrentNodeRuleData);
                    }
                    //给右侧属性面板和样式面板赋值
                    PropertyTabViewModel.InitRuleData(CurrentNodeRuleData);
                    StyleTabViewModel.InitRuleData(CurrentNodeRuleData);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("SelectedTemplateDataChanged异常:" + ex.Message);
                }
            }
        }
        #endregion
        #region 数据拆解处理段落，域标签，正文内容等
        /// <summary>
        /// 读取文档数据目录集合主体
        /// </summary>
        /// <param name="ParagraphDatas"></param>
        /// <param name="wordDoc"></param>
        private void ReadAndSetParagraphData(List<Paragraph> ParagraphDatas, WordprocessingDocument wordDoc)
        {
            // Empty or null input returns at once, so parts with no paragraphs add nothing.
            if (ParagraphDatas == null || ParagraphDatas?.Count == 0)
            {
                return;
            }

            try
            {
                foreach (var para in ParagraphDatas)
                {
                    string text = para.InnerText;
                    var styleValue = para.ParagraphProperties?.ParagraphStyleId?.Val;
                    string styleId = para.ParagraphProperties?.ParagraphStyleId?.Val?.Value;
                    string paraCustomId = string.Empty;
                    // An existing custom id is kept, so ids stay the same across reads; only
                    // paragraphs without one get a fresh hash id that is written into the
                    // paragraph.
                    string customParaId = CustomWordHelper.GetParagraphCustomId(para);
                    if (string.IsNullOrEmpty(customParaId))
                    {
                        paraCustomId = CreateHashStrID();//生成唯一标识符号
                        SetCustomParaIdToParagraph(para, paraCustomId);
                    }
                    else
                    {
                        paraCustomId = customParaId;
                    }
                    // Recorded before any filtering, so even skipped hyperlink and contents
                    // paragraphs can be found by id later.
                    AddParaDataToAllEntity(para, paraCustomId);//将所有段落先添加到集合中原始数据，之后方便查询父数据对象
                    // Paragraphs whose text contains "HYPERLINK" get an id and a record but add no
                    // heading, content or field.
                    if (!text.Contains("HYPERLINK"))//过滤掉超链接多级目录段落带有HYPERLINK关键词 要过滤掉
                    {
                        // A styled paragraph whose style id is not one of the three excluded ids
                        // takes the heading path; only a style named "Heading…" becomes a Title
                        // entry, but field blocks are read for every paragraph on this path.
                        if (!string.IsNullOrEmpty(styleId) && styleId != "a8" && styleId != "a4" && styleId != "a5")
                        {
                            #region 标题Heading/标题Title段落
                            // 查找样式名称 
                            var styleElement = wordDoc.MainDocumentPart.StyleDefinitionsPart.Styles.Elements<Style>()
                            .FirstOrDefault(s => (string)s.StyleId == styleId);
                            if (styleElement != null)
                            {
                                string styleId2 = styleElement.StyleName?.Val?.Value;
                                if (styleId2.StartsWith("Heading", StringComparison.OrdinalIgnoreCase))//标题1 - 标题9
                                {
                                    ParagraphModelEntity entity = new ParagraphModelEntity() { ParaInnerText = text, ModelType = ParagrapModelType.Title };
                                    entity.ParaID = paraCustomId;
                                    // Normalises ids such as "p2" or "P3" to "2" or "3", so the
                                    // level can be parsed as an integer.
                                    if (styleId.Contains("P") || styleId.Contains("p"))
                                    {
                                        styleId = styleId.ToUpper().Replace("P", "");
                                    }
                                    int TitleMaxValue = 0;
                                    // When the id does not parse, ParaStyleVal stays empty and the
                                    // heading is still added below with its raw text; it gets no
                                    // parent and is ignored by GetPEntityByResult.
                                    if (int.TryParse(styleId, out TitleMaxValue))//1、p1 1.1、p2 1.1.1、p3以此类推最多9级
                                    {
                                        entity.ParaStyleVal = styleId;
                                        //匹配抽取前面全部数据与styleId相近的Title数据放在Title前面
                                        ParagraphModelEntity? pEntity = GetPEntityByResult(TitleMaxValue);
                                        if (pEntity != null)
                                        {
                                            entity.ParentEntityID = pEntity.ParaID;
                                            // Text that already starts with a digit is taken to
                                            // carry its own number and is kept unchanged.
                                            if (!string.IsNullOrEmpty(text) && char.IsDigit(text, 0))//第一个字符是数字
                                            {
                                                entity.ParaInnerText = text ?? "";
                                            }
                                            else
                                            {
                                                // Missing numbers are derived from the parent: the
                                                // sibling count under that parent plus one, added to
                                                // the first space-separated token of the parent's
                                                // text. Example: parent "2. Design" with no children
                                                // gives "2.1 …"; parent "2.1 Scope" with one child
                                                // already gives "2.1.2 …".
                                                int LastNumber = ListParaModelEntities.FindAll(o => o.ModelType == ParagrapModelType.Title && o.ParentEntityID == pEntity.ParaID)?.Count + 1 ?? 0;
                                                string FirstCode = pEntity.ParaInnerText.Split(' ').FirstOrDefault();
                                                string CodeStr = FirstCode.EndsWith(".") ? $"{FirstCode}{LastNumber}" : $"{FirstCode}.{LastNumber}";
                                                entity.ParaInnerText = $"{CodeStr}" + " " + $"{text}";//多级标题名称
                                            }
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(text) && char.IsDigit(text, 0))//第一个字符是数字
                                            {
                                                entity.ParaInnerText = text ?? "";
                                            }
                                            else
                                            {
                                                // Top-level number is the count of earlier
                                                // parentless headings plus one; example: two such
                                                // headings before gives "3. Text".
                                                int LastNumber = ListParaModelEntities.FindAll(o => o.ModelType == ParagrapModelType.Title && string.IsNullOrEmpty(o.ParentEntityID)).Count() + 1;
                                                entity.ParaInnerText = $"{LastNumber}" + "." + " " + $"{text}";//第一级名称
                                            }
                                        }
                                    }
                                    // Added in reading order, which the numbering above and parent
                                    // lookup in both GetPEntityByResult and the tree rely on.
                                    ListParaModelEntities.Add(entity);//全局数据对象信息
                                }
                            }
                            #endregion
                            //处理域标签FeildChar信息
                            ReadFeildBlock(para, styleValue?.Value, paraCustomId);
                        }
                        else if (text.StartsWith(@" TOC "))
                        {//目录域段落不处理
                            continue;
                        } //以上数据均与目录相关
                        else
                        {
                            // *注意：有可能文档正文很多内容是通过域标签展示的所有要放在最后否则会漏掉
                            // 其余styleId为空的都是正文段落
                            if (text == "目录")
                            {
                                #region 目录
                                // Only a paragraph whose whole text is exactly "目录" is taken; a
                                // later one replaces an earlier one.
                                TableContentEntity = new ParagraphModelEntity() { ParaInnerText = text, ModelType = ParagrapModelType.Dc };
                                TableContentEntity.ParaID = paraCustomId;
                                #endregion
                            }
                            else
                            {
                                #region 文档其他段落
                                // Content paragraphs are attached to the latest heading; field
                                // blocks are then read from the same paragraph.
                                ReadContentParagraph(para, styleValue?.Value, paraCustomId);
                                //最后正文段落可能是通过域标签展示的所有放在后再读取域标签信息
                                ReadFeildBlock(para, styleValue?.Value, paraCustomId);//读取文本信息中是否有打开域开始域标签方便之后替换  
                                #endregion
                            }
                        }

                    }                    
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("ReadAndSetParagraphData异常：" + ex.Message);
            }
        }
        /// <summary>
        /// 根据标题的Val值反向生成其对应的父级标题ParaCustom值对象
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private ParagraphModelEntity GetPEntityByResult(int result)
        {
            // Scans all headings collected so far and keeps those with a numeric level lower than
            // the given one; the last of them is returned, or null if none exist. Example: levels
            // 1 (A), 2 (B), 1 (C) so far, and a level 3 heading gets C.
            ParagraphModelEntity? pEntity = null;
            List<ParagraphModelEntity> resultList = new List<ParagraphModelEntity>();
            if (ListParaModelEntities?.Count > 0)
            {
                foreach (var item in ListParaModelEntities)
                {
                    int ListResult = 0;
                    if (!string.IsNullOrEmpty(item.ParaStyleVal) && int.TryParse(item.ParaStyleVal, out ListResult))
                    {
                        if (ListResult < result)//收集级别高于当前标题的段落，取最后一个
                        {
                            resultList.Add(item);
                        }
                    }
                }
                if (resultList.Count > 0)
                {
                    pEntity = resultList.Last();
                }
            }
            return pEntity;
        }
        /// <summary>
        /// 按段落顺序读取域标签信息(读取FieldChar开头--结尾完整标签)
        /// </summary>
        /// <param name="paraData"></param>
        /// <param name="StyleVal"></param>
        /// <param name="customParaId"></param>
        private void ReadFeildBlock(Paragraph paraData, string StyleVal, string customParaId)
        {
            try
            {
                // Runs are walked in order, so a field's begin, code, text and end must occur
                // inside this one paragraph to be recorded.
                var runs = paraData.Descendants<Run>().ToList();
                FieldEntity? entity = null;
                bool isContentRun = false;//域标签中间Text标签
                if (runs?.Count > 0)
                { 
                    foreach (var run in runs)
                    {
                        var fieldChar = run.Elements<FieldChar>().FirstOrDefault();
                        if (fieldChar != null) //存在域标签开始结尾标识符
                        {
                            // A new begin replaces any entity not yet closed, so only the
                            // innermost or latest begin before an end is recorded.
                            if (fieldChar.FieldCharType == FieldCharValues.Begin)//开始
                            {
                                entity = new FieldEntity();
                                isContentRun = true;//中间内容Text
                            }
                            else if (fieldChar.FieldCharType == FieldCharValues.End)//结尾
                            {
                                // Only a field that saw both begin and end is stored, tagged with
                                // the paragraph's style id and custom id so label nodes and rules
                                // can point back to the paragraph.
                                if (entity != null)
                                {
                                    // 添加标题段落样式属性配置
                                    if (StyleVal != null)
                                    {
                                        entity.ParagrapStyleId = StyleVal;
                                    }
                                    entity.ParagraphId = customParaId;
                                    ListFieldEntitys.Add(entity);
                                }
                                entity = null;
                                isContentRun = false;
                            }
                        }
                        // Instruction text between begin and end is collected separately from the
                        // displayed text; SetDGTreeListDataEx checks it for "PAGE".
                        var fieldCode = run.Elements<FieldCode>().FirstOrDefault();
                        if (fieldCode != null && entity != null)//开始结尾域标签中间内容
                        {
                            string text = fieldCode.InnerText;
                            entity.FCodeData.Add(text);//域标签集合FCode的数据
                        }
                        // Plain runs between begin and end make up the field's displayed text,
                        // which becomes the label name in the tree.
                        if (fieldChar == null && fieldCode == null && isContentRun)
                        {
                            if (entity != null)
                            {
                                entity.FieldText += run.InnerText;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ReadFeildBlock异常:" + ex.Message);
            }

        }
        /// <summary>
        /// 读取正文内容段落
        /// </summary>
        /// <param name="paraData"></param>
        /// <param name="StyleVal"></param>
        /// <param name="customParaId"></param>
        private void ReadContentParagraph(Paragraph paraData, string StyleVal, string customParaId)
        {
            // A body paragraph is recorded only when at least one heading came before it; earlier
            // paragraphs are not kept.
            List<ParagraphModelEntity> CommonParaList = ListParaModelEntities.FindAll(O => O.ModelType == ParagrapModelType.Title);
            if (CommonParaList?.Count > 0)
            {
                ParagraphModelEntity entity = new ParagraphModelEntity() { ParaID = customParaId, ModelType = ParagrapModelType.Content, ParaInnerText = paraData.InnerText, ParaStyleVal = StyleVal };
                // The latest heading found so far becomes the parent, so content belongs to the
                // heading it follows.
                ParagraphModelEntity pEntity = CommonParaList.Last();
                entity.ParentEntityID = pEntity.ParaID;
                ListParaModelEntities.Add(entity);
            }
        }
        #endregion
        #region 配置规则处理相关逻辑
        /// <summary>
        /// 更新域标签规则配置项
        /// </summary>
        private void UpdateConfigRuleItems()
        {
            // Runs on every read of ConfigRuleItems; the existence check below keeps repeated
            // reads from adding the same copy twice.
            if (_ConfigRuleItems?.Count > 0)
            {
                // FindAll returns a separate list, so adding copies to _ConfigRuleItems while
                // looping does not disturb this loop.
                List<MarkRuleItem> FieldRuleItems = _ConfigRuleItems.FindAll(o => o.TargetTypeOfRule == RuleTargetType.Field);
                if (FieldRuleItems?.Count > 0)
                {
                    foreach (var FieldRuleItem in FieldRuleItems)
                    {
                        if (FieldRuleItem.EntityOfField != null)
                        {
                            //重点请勿删除：出现多个相同域标签时，为其所在的每个段落都添加一份相同规则
                            List<FieldEntity> FieldEntity = ListFieldEntitys.FindAll(o => o.FieldText == FieldRuleItem.EntityOfField.FieldText);
                            // Copies are made only when the same field text occurs in more than
                            // one place. Example: "ProjectName" in body paragraph P1 and header
                            // paragraph P2, with a rule configured on P1, gives one copy keyed to
                            // P2.
                            if (FieldEntity?.Count > 1)
                            {
                                foreach (var Entity in FieldEntity)
                                {
                                    // The paragraph the rule was configured on is skipped, as is
                                    // any paragraph that already has a field rule for this text.
                                    if (Entity.ParagraphId == FieldRuleItem.ParagrapCustomId ) continue;
                                    if (_ConfigRuleItems.Exists(o => o.TargetTypeOfRule == RuleTargetType.Field && o.ParagrapCustomId == Entity.ParagraphId && o.EntityOfField?.FieldText == Entity.FieldText)) continue;
                                    MarkRuleItem item_1 = new MarkRuleItem();
                                    item_1.ParagrapCustomId = Entity.ParagraphId;
                                    item_1.ContentOperationType = FieldRuleItem.ContentOperationType;
                                    item_1.ContentDataType = FieldRuleItem.ContentDataType;
                                    item_1.ContentDataSchemaId = FieldRuleItem.ContentDataSchemaId;
                                    item_1.RuleType = FieldRuleItem.RuleType;
                                    item_1.TargetTypeOfRule = FieldRuleItem.TargetTypeOfRule;
                                    item_1.RangeDataIds = FieldRuleItem.RangeDataIds;
                                    item_1.PropertySchemaId = FieldRuleItem.PropertySchemaId;
                                    item_1.RunFont = FieldRuleItem.RunFont;
                                    item_1.FontSize = FieldRuleItem.FontSize;
                                    item_1.FontColor = FieldRuleItem.FontColor;
                                    // Each copy points to its own occurrence of the field and
                                    // takes every content and font setting from the source rule.
                                    item_1.EntityOfField = Entity;
                                    // The copy's ParagraphText is the full text of the paragraph
                                    // holding that field, looked up by id, and stays empty if the
                                    // paragraph was not recorded.
                                    ParagraphModelEntity? eachEntity = AllParaModelEntities.Find(o => o.ParaID == Entity.ParagraphId);
                                    if (eachEntity != null)
                                    {
                                        item_1.ParagraphText = eachEntity.ParaInnerText;
                                    }
                                    _ConfigRuleItems.Add(item_1);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
