/*
 * Edits one hyperlink on a model element through three tabs: a file path, a web address and a
 * model element. Each tab's drop-down history comes from an XML file next to the executable.
 * InitData must run first: it sets the title, picks the starting tab from the old link's prefix,
 * and creates or reads the history file. SaveRecord then records the active tab's text in the
 * history and sets HyperLinkStr. It searches the element's hyperlinks and owned diagrams for that
 * string and creates a new tagged value only when none matches. Callers then read IsExist and
 * HyperLinkData.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Xml;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.Property.ViewModels
{
    public class EditHyperLinkViewModel : ViewModelBase
    {
        /// <summary>
        /// History file with Urls, FileNames and Models sections; InitDataSource writes the empty
        /// skeleton when the file is absent, and the save and clear methods load it afterwards.
        /// </summary>
        private readonly string configPath = AppDomain.CurrentDomain.BaseDirectory+ "\\HyperLink.xml";
        private bool _isAdd;
        /// <summary>
        /// Element whose hyperlinks are searched and under which a new hyperlink item is created;
        /// SaveRecord reads its Id.
        /// </summary>
        private DataItem? MainData;
        /// <summary>
        /// Link passed to the constructor; InitText uses its prefix to choose the starting tab and
        /// text.
        /// </summary>
        private string? _oldHyperLinkStr;
        private string modelId = string.Empty;

        /// <summary>
        /// Link resolved by the last save; empty when nothing usable was entered, and for model
        /// links it holds the id form rather than the name.
        /// </summary>
        public string? HyperLinkStr { get; set; }
        /// <summary>
        /// Existing hyperlink or owned diagram that matched, or the newly created item; null when
        /// neither applies.
        /// </summary>
        public DataItem? HyperLinkData { get; set; }
        /// <summary>
        /// Set at the end of SaveRecord; true when a match was found or when HyperLinkStr is empty.
        /// </summary>
        public bool IsExist { get; set; }

        #region 绑定TitleViewModel属性
        private TitleViewModel? titleViewModel;
        public TitleViewModel? TitleViewModel
        {
            get
            {
                return titleViewModel;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref titleViewModel, value, nameof(TitleViewModel));
            }
        }
        #endregion

        #region 绑定超链接文件属性
        public ObservableCollection<MTreeNodeEntity> FileDataSource { get; set; }
        private MTreeNodeEntity? _selectedFile;
        /// <summary>
        /// Picking a history entry copies its Name into FileText; the setter raises no change
        /// notification itself, and a null selection leaves the text as it is.
        /// </summary>
        public MTreeNodeEntity SelectedFile
        {
            get
            {
                return _selectedFile;
            }
            set
            {
                _selectedFile = value; 
                if(value is not null)
                {
                    FileText = value.Name;
                }
            }
        }

        private string? _fileText;
        public string? FileText
        {
            get
            {
                return _fileText;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _fileText, value, nameof(FileText));
            }
        }
        public ReactiveCommand<Unit, Unit>? ClearFileCommand { get; set; }
        public ReactiveCommand<Unit, Task>? SelectFileCommand { get; set; }
        #endregion

        #region 绑定超链接网页属性
        public ObservableCollection<MTreeNodeEntity> AddressDataSource { get; set; }
        private MTreeNodeEntity? _selectedAddress;
        /// <summary>
        /// Same pattern as SelectedFile: a chosen URL entry's Name becomes AddressText.
        /// </summary>
        public MTreeNodeEntity SelectedAddress
        {
            get
            {
                return _selectedAddress;
            }
            set
            {
                _selectedAddress = value; 
                if(value is not null)
                {
                    AddressText = value.Name;
                }
            }
        }

        private string? _addressText;
        public string? AddressText
        {
            get
            {
                return _addressText;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _addressText, value, nameof(AddressText));
            }
        }
        public ReactiveCommand<Unit, Unit>? ClearAddressCommand { get; set; }
        public ReactiveCommand<Unit, Unit>? SelectAddressCommand { get; set; }
        #endregion

        #region 绑定超链接元素属性
        public ObservableCollection<MTreeNodeEntity> ModelDataSource { get; set; }
        private MTreeNodeEntity? _selectedModel;
        public MTreeNodeEntity SelectedModel
        {
            get
            {
                return _selectedModel;
            }
            set
            {
                _selectedModel = value;
                if (value is not null)
                {
                    modelId = value.DataId;
                    if (value.Name.StartsWith("model://"))
                    {
                        ModelText = value.Name;
                        return;
                    }
                    ModelText = "model://" + value.Name;
                }
            }
        }

        private string? _modelText;
        public string? ModelText
        {
            get
            {
                return _modelText;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _modelText, value, nameof(ModelText));
            }
        }
        public ReactiveCommand<Unit, Unit>? ClearModelCommand { get; set; }
        public ReactiveCommand<Unit, Task>? SelectModelCommand { get; set; }
        #endregion

        private int _tabIndex;
        /// <summary>
        /// Active tab: 0 is file, 1 is web address, and 2 or any other value is model; SaveRecord
        /// dispatches on it.
        /// </summary>
        public int TabIndex
        {
            get
            {
                return _tabIndex;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _tabIndex, value, nameof(TabIndex));
            }
        }

        /// <summary>
        /// Creates empty history lists and binds each command to its handler; the data is filled
        /// later by InitData.
        /// </summary>
        public EditHyperLinkViewModel()
        {
            titleViewModel = new TitleViewModel();
            FileDataSource = new ObservableCollection<MTreeNodeEntity>();
            AddressDataSource = new ObservableCollection<MTreeNodeEntity>();
            ModelDataSource = new ObservableCollection<MTreeNodeEntity>();

            ClearFileCommand = ReactiveCommand.Create(ClearFile);
            SelectFileCommand = ReactiveCommand.Create(SelectFile);
            ClearAddressCommand = ReactiveCommand.Create(ClearAddress);
            SelectAddressCommand = ReactiveCommand.Create(SelectAddress);
            ClearModelCommand = ReactiveCommand.Create(ClearModel);
            SelectModelCommand = ReactiveCommand.Create(SelectModel);
            TabIndex = 0;
        }

        /// <summary>
        /// str is the link being edited, dataItem the element owning it; the parameterless
        /// constructor runs first so collections and commands exist.
        /// </summary>
        public EditHyperLinkViewModel(string str ,DataItem? dataItem = null, bool isAdd = false):this()
        {
            MainData = dataItem;
            _isAdd = isAdd;
            _oldHyperLinkStr = str;
        }

        #region 初始化数据
        /// <summary>
        /// Must run before SaveRecord or any clear command, since InitDataSource is what creates
        /// the history file on first use.
        /// </summary>
        public void InitData()
        {
            InitTitleViewModel();
            InitText();
            InitDataSource();
        }
        #endregion

        /// <summary>
        /// Only the active tab's text is validated and saved; the other tabs' text is ignored.
        /// </summary>
        public void SaveRecord()
        {

            if(TabIndex == 1)
            {
                SaveHttpRecords();
            }
            else if(TabIndex == 0)
            {
                SaveFileRecords();
            }
            else
            {
                SaveModelRecords();
            }

            // HyperLinkData is reset so a result from an earlier save is not reported again.
            bool isExist = false;
            HyperLinkData = null;

            #region 检查是否存在
            // If the active tab's text was rejected, HyperLinkStr keeps whatever InitText set, so
            // an empty value there means nothing is checked or created.
            if (string.IsNullOrEmpty(HyperLinkStr))
            {
                isExist = true;
            }
            else
            {
                // If the access service cannot be obtained, isExist stays false and a new
                // hyperlink is attempted.
                if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemProxy))
                {
                    List<DataItem> hyperlList = dataItemProxy.GetHyperlinks(MainData.Id);
                    if (hyperlList.Count > 0)
                    {
                        foreach (DataItem data in hyperlList)
                        {
                            if (ExtendMethodService.TryGetDataProperty(data, "value", out DataProperty prop))
                            {
                                string str = prop.Value;
                                if (data.SchemaId.IsGeneralizationFrom("ElementTaggedValue".ToSchemaId()))
                                {
                                    str = "model://" + str;
                                }
                                if (HyperLinkStr == str)
                                {
                                    isExist = true;
                                    HyperLinkData = data;
                                    break;
                                }
                            }
                        }
                    }
                    if (!isExist)
                    {
                        List<DataItem>? dataItems = dataItemProxy.TryGetOwnedDiagrams(MainData);
                        if(dataItems is not null && dataItems.Count > 0)
                        {
                            foreach(DataItem data in dataItems)
                            {
                                string str = "model://" + data.Id;
                                if(HyperLinkStr == str)
                                {
                                    isExist = true;
                                    HyperLinkData = data;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            // A new hyperlink item is created only when no existing one matched.
            if (!isExist)
            {
                HyperLinkerEdit();
            }
            IsExist = isExist;
        }


        #region 初始化弹出框样式
        private void InitTitleViewModel()
        {
            titleViewModel.Title = "新增、编辑或者删除超链接";
            titleViewModel.Description = "添加、编辑或删除指向网页和其他外部资源的超链接";
            #region 　图片加载
            // A failure while reading the embedded resource is written to the console only, so the
            // dialog still opens.
            try
            {
                var currentPath = System.Reflection.Assembly.GetExecutingAssembly();
                var resourcePatch = "Assets.文档生成94.png";
                using (var stream = currentPath.GetManifestResourceStream(resourcePatch))
                {
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("加载弹窗图标异常:" + ex.Message);
            }
            #endregion
        }
        #endregion

        #region 初始化页面数据
        private void InitText()
        {
            string str = _oldHyperLinkStr;
            if (!string.IsNullOrEmpty(str) && str.StartsWith("file://"))
            {
                HyperLinkStr = str;
                FileText = str;
                AddressText = "http://";
                ModelText = "model://";
                TabIndex = 0;
            }
            else if (!string.IsNullOrEmpty(str) && (str.StartsWith("http://") || str.StartsWith("https://")))
            {
                HyperLinkStr = str;
                AddressText = str;
                FileText = "file://";
                ModelText = "model://";
                TabIndex = 1;

            }
            else if (!string.IsNullOrEmpty(str) && str.StartsWith("model://"))
            {
                string qualifiedName = SingleApp.Instance().CurrentWork.QualifiedName(str.Replace("model://", ""));
                if (!string.IsNullOrEmpty(qualifiedName))
                {
                    ModelText = "model://" + qualifiedName;
                }
                else
                {
                    ModelText = str;
                }
                HyperLinkStr = str;
                modelId = str;
                AddressText = "http://";
                FileText = "file://";
                TabIndex = 2;
            }
            else
            {
                HyperLinkStr = string.Empty;
                AddressText = "http://";
                FileText = "file://";
                ModelText = "model://";
                TabIndex = 0;
            }

            HyperLinkData = null;
        }
        #endregion

        #region 初始化数据源
        /// <summary>
        /// On first run it only writes the empty skeleton, so all three lists stay empty; otherwise
        /// each child's "value" attribute becomes one list entry.
        /// </summary>
        private void InitDataSource()
        {
            XmlDocument xmlDoc = new XmlDocument();
            if (!File.Exists(configPath))
            {
                XmlDeclaration xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "yes");
                xmlDoc.AppendChild(xmlDeclaration);
                XmlElement elem = xmlDoc.CreateElement("HyperLinks");
                xmlDoc.AppendChild(elem);
                elem.AppendChild(xmlDoc.CreateElement("Urls"));
                elem.AppendChild(xmlDoc.CreateElement("FileNames"));
                elem.AppendChild(xmlDoc.CreateElement("Models"));
                xmlDoc.Save(configPath);
            }
            else
            {
                xmlDoc.Load(configPath);

                var urlNodes = xmlDoc.SelectSingleNode("HyperLinks/Urls")?.ChildNodes;
                var fileNodes = xmlDoc.SelectSingleNode("HyperLinks/FileNames")?.ChildNodes;
                var modelNodes = xmlDoc.SelectSingleNode("HyperLinks/Models")?.ChildNodes;

                if(urlNodes is not null)
                {
                    foreach (XmlNode item in urlNodes)
                    {
                        // Every child node is cast to XmlElement to read its attribute.
                        AddressDataSource.Add(new MTreeNodeEntity() { Name = ((XmlElement)item).GetAttribute("value") });
                    }
                }

                if (fileNodes is not null)
                {
                    foreach (XmlNode item in fileNodes)
                    {
                        FileDataSource.Add(new MTreeNodeEntity() { Name = ((XmlElement)item).GetAttribute("value") });
                    }
                }

                if (modelNodes is not null)
                {
                    foreach (XmlNode item in modelNodes)
                    {
                        string nodeValue = ((XmlElement)item).GetAttribute("value");
                        string id = nodeValue.Replace("model://", "");
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out DataItem element))
                        {
                            ModelDataSource.Add(new MTreeNodeEntity() { KindID = element.SchemaId, Name = ProductTreeServiceProxyer.Instance().GetTreeNodeName(element.Id), DataId = nodeValue });
                        }
                        else
                        {
                            ModelDataSource.Add(new MTreeNodeEntity() { Name = nodeValue, DataId = nodeValue });
                        }

                    }
                }
            }
        }
        #endregion

        #region 编辑超链接
        /// <summary>
        /// Creates a tagged-value hyperlink under MainData from HyperLinkStr. A model link whose
        /// target id no longer resolves is skipped, leaving HyperLinkData null.
        /// </summary>
        private void HyperLinkerEdit()
        {
            if (MainData is not null)
            {
                string text = HyperLinkStr;
                if (text.StartsWith("model://") && !DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, text.Replace("model://", ""), out DataItem _))
                {
                    return;
                }
                if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropDataItemProxy))
                {
                    // File and web links become StringTaggedValue items; model links become
                    // ElementTaggedValue items.
                    string schemaId = "StringTaggedValue".ToSchemaId();
                    string str = text;
                    if (text.StartsWith("model://"))
                    {
                        schemaId = "ElementTaggedValue".ToSchemaId();
                    }
                    DataItem dat = DataCreationService.GetService<INonRelationalDataCreation>(schemaId).CreateNew(MainData.Id, "");
                    if (dat is not null)
                    {
                        if (text.StartsWith("model://"))
                        {
                            string id = text.Replace("model://", "");
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out DataItem element))
                            {
                                // For a model link, the new item takes the target's Value. A
                                // HyperlinkRef relation from the new item to the target is stored
                                // in the package that owns MainData, when one is found.
                                dat.Value = element.Value;
                                if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, MainData.Id, out var result) && !string.IsNullOrEmpty(id))
                                {
                                    DataRelation dataRelation = new DataRelation()
                                    {
                                        SourceId = dat.Id,
                                        TargetId = id,
                                        RelationType = "HyperlinkRef"
                                    };
                                    DataStorageService.Instance().AddRelationData(dataRelation, result.Id);
                                }
                            }
                            // The "value" property gets the bare id for model links, matching how
                            // SaveRecord adds the prefix back when comparing, and the full text
                            // otherwise.
                            str = id;
                        }
                        else
                        {
                            dat.Value = text;
                        }
                        dat.TrySetDataPropertyValue("value", str);
                        // Refreshes the tree so the new item's node shows its name.
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName([dat]);
                        HyperLinkData = dat;
                    }

                }
            }
        }
        #endregion

        #region INT
        /// <summary>
        /// Empties the file history list and the FileNames section only; the other sections of the
        /// file are kept.
        /// </summary>
        private void ClearFile()
        {
            FileDataSource.Clear();
            if (!File.Exists(configPath))
            {
                File.Create(configPath);
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(configPath);
            XmlNode? node = xmlDoc.SelectSingleNode("HyperLinks/FileNames");

            if (node != null)
            {
                node.RemoveAll();
            }
            xmlDoc.Save(configPath);
        }

        private async Task SelectFile()
        {
            string result = await OpenFileAsync("请选择文件", "文件|*.*");
            if (!string.IsNullOrEmpty(result))
            {
                FileText = "file://" + result;
            }
        }

        private void SaveFileRecords()
        {
            object text = FileText;
            if (text.ToString().StartsWith("file://") && text.ToString().Length > "file://".Length)
            {
                HyperLinkStr = text.ToString();
                if (!FileDataSource.ToList().Exists(o => o.Name == text.ToString()))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(configPath);
                    XmlNode node = xmlDoc.SelectSingleNode("HyperLinks/FileNames");

                    if (node != null)
                    {
                        XmlElement elem = xmlDoc.CreateElement("FileName");
                        elem.SetAttribute("value", HyperLinkStr);
                        node.AppendChild(elem);
                    }
                    xmlDoc.Save(configPath);
                }
            }
        }

        /// <summary>
        /// Empties the address list and the Urls section of the history file.
        /// </summary>
        private void ClearAddress()
        {
            AddressDataSource.Clear();
            if (!File.Exists(configPath))
            {
                File.Create(configPath);
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(configPath);
            XmlNode? node = xmlDoc.SelectSingleNode("HyperLinks/Urls");

            if (node != null)
            {
                node.RemoveAll();
            }
            xmlDoc.Save(configPath);
        }

        private void SelectAddress()
        {

        }

        private void SaveHttpRecords()
        {
            object text = AddressText;
            if ((text.ToString().StartsWith("http://") && text.ToString().Length > "http://".Length) ||
                (text.ToString().StartsWith("https://") && text.ToString().Length > "https://".Length))
            {
                HyperLinkStr = text.ToString();
                if (!AddressDataSource.ToList().Exists(o => o.Name == text.ToString()))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(configPath);
                    XmlNode node = xmlDoc.SelectSingleNode("HyperLinks/Urls");

                    if (node != null)
                    {
                        XmlElement elem = xmlDoc.CreateElement("Url");
                        elem.SetAttribute("value", HyperLinkStr);
                        node.AppendChild(elem);
                    }
                    xmlDoc.Save(configPath);
                }
            }
            
        }

        /// <summary>
        /// Empties the model list and the Models section of the history file.
        /// </summary>
        private void ClearModel()
        {
            ModelDataSource.Clear();
            if (!File.Exists(configPath))
            {
                File.Create(configPath);
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(configPath);
            XmlNode node = xmlDoc.SelectSingleNode("HyperLinks/Models");

            if (node != null)
            {
                node.RemoveAll();
            }
            xmlDoc.Save(configPath);
        }

        private async Task SelectModel()
        {
            ProjectTreeSingleSelectionView projectTreeSelectionView = new ProjectTreeSingleSelectionView(new SingleSelectionViewModel()
            {
                FilterSchemaIds = new List<string>() { "Element".ToSchemaId() },
                MainData = MainData
            });
            projectTreeSelectionView.Title = "选择元素";
            projectTreeSelectionView.Topmost = true;
            Window? owner = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            string result = await projectTreeSelectionView.ShowDialog<string>(owner);
            if (result != null)
            {
                modelId = "model://" + result;
                string qulifiedNmae = SingleApp.Instance().CurrentWork.QualifiedName(result);
                ModelText = "model://" + qulifiedNmae;
            }
        }

        /// <summary>
        /// Checks the displayed ModelText but saves modelId, deduplicating by DataId. The Models
        /// section is created first if the file lacks it.
        /// </summary>
        private void SaveModelRecords()
        {
            object text = ModelText;
            if (text.ToString().StartsWith("model://") &&
                text.ToString().Length > "model://".Length)
            {
                HyperLinkStr = modelId;
                if (!ModelDataSource.ToList().Exists(o => o.DataId == modelId))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(configPath);
                    XmlNode node = xmlDoc.SelectSingleNode("HyperLinks/Models");

                    if (node == null)
                    {
                        XmlNode selectedNode = xmlDoc.SelectSingleNode("HyperLinks");
                        XmlElement modelsElem = xmlDoc.CreateElement("Models");
                        selectedNode.AppendChild(modelsElem);
                        node = xmlDoc.SelectSingleNode("HyperLinks/Models");
                    }

                    if (node != null)
                    {
                        XmlElement elem = xmlDoc.CreateElement("Model");
                        elem.SetAttribute("value", HyperLinkStr);
                        node.AppendChild(elem);
                    }
                    xmlDoc.Save(configPath);
                }
            }
        }
        #endregion


        /// <summary>
        /// The filter is a list of "name|pattern" pairs joined by ';'; for example
        /// "Text|*.txt;All|*.*" gives two file types, and pieces without exactly one '|' are
        /// dropped. Returns the first chosen file's local path, or null when nothing is picked.
        /// </summary>
        private async Task<String?> OpenFileAsync(string title, string filter)
        {
            var mainWindow = ((IClassicDesktopStyleApplicationLifetime)Avalonia.Application.Current.ApplicationLifetime).MainWindow;
            var fileTypes = new List<FilePickerFileType>();
            var filters = filter.Split(';');
            foreach (var typeString in filters)
            {
                var parts = typeString.Split('|');
                if (parts.Length == 2)
                {
                    fileTypes.Add(new FilePickerFileType(parts[0]) { Patterns = new[] { parts[1] } });
                }
            }
            var files = await mainWindow.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = title,
                AllowMultiple = false,
                FileTypeFilter = fileTypes
            });
            return files.FirstOrDefault()?.Path.LocalPath;
        }

    }
}
