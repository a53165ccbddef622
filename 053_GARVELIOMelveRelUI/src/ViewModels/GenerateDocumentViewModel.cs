/*
 * Backs the document generation dialog: a check-box tree built from the open project, a tree of
 * the templates found in the template directory, and the output settings. Checking a node checks
 * its whole subtree and recomputes SelectModelDataIds. Generation hands the checked nodes, in tree
 * order, and the selected template to DocumentGenerateService. Each template is kept as a .docx
 * with a same-named .xml configuration beside it. The template tree is rebuilt after a save from
 * the configuration window and after a delete. Adding and editing go through the ConfigTemplate
 * partial method, which is implemented in the Template part.
 */
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.Word.DocGenerate;
using GARVELIO.MelveRel.Word.DocTemplate;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Xml.Serialization;
using ViewModelBase = GARVELIO.MelveRel.Interface.ViewModelBase;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    /// <summary>
    /// 生成文档的设置：文档名称、生成路径、图片格式
    /// </summary>
    public class GeneralDocInfo
    {
        /// <summary>
        /// Together with DocPath it forms the output file DocPath/DocName.docx, and generation
        /// refuses to run when either one is empty.
        /// </summary>
        public string DocName { get; set; }

        public string DocPath { get; set; }

        /// <summary>
        /// 所选图片格式；DocumentGenerateService 插入的图均为PNG，未读取此项
        /// </summary>
        public string ImgType { get; set; }
    }

    /// <summary>
    /// 生成文档：左侧勾选要输出的模型数据，右侧选择文档模板，按模板生成Word文档（DocumentGenerateService）。
    /// 模板为模板目录下的.docx文档，其填充规则配置（TemplateDocConfig）以同名.xml保存在旁边。
    /// (The first commit holds only the view of this dialog; this view model is written from the
    /// view's bindings and calls.)
    /// </summary>
    public partial class GenerateDocumentViewModel : ViewModelBase
    {
        /// <summary>
        /// 模板节点的类型标识（视图据此判断选中的是否为模板）
        /// </summary>
        public const string TemplateKind = "模板";

        /// <summary>
        /// 文档模板目录
        /// </summary>
        public static string TemplateDirectory => Path.Combine(SydevikEnvironment.BaseDirectory, "Data", "Defaults", "DocTemplates");

        private TitleViewModel titleViewModel = new TitleViewModel();
        private ObservableCollection<MTreeNodeEntity> _TreeModelDataSource = new ObservableCollection<MTreeNodeEntity>();
        private ObservableCollection<MTreeNodeEntity> _TreeTemplateDataSource = new ObservableCollection<MTreeNodeEntity>();
        private MTreeNodeEntity _SelectedModelData;
        private MTreeNodeEntity _SelectTemplateData;

        public GenerateDocumentViewModel()
        {
            // The task starts completed, so the command finishes at once if the partial
            // ConfigTemplate has no implementation, because the call is then removed.
            AddCustomTemplateCommand = ReactiveCommand.CreateFromTask(() =>
            {
                Task task = Task.CompletedTask;
                ConfigTemplate(null, ref task);
                return task;
            });
        }

        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }

        /// <summary>
        /// 模型树数据源
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> TreeModelDataSource
        {
            get => _TreeModelDataSource;
            set => this.RaiseAndSetIfChanged(ref _TreeModelDataSource, value);
        }

        public MTreeNodeEntity SelectedModelData
        {
            get => _SelectedModelData;
            set => this.RaiseAndSetIfChanged(ref _SelectedModelData, value);
        }

        /// <summary>
        /// 模板树数据源
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> TreeTemplateDataSource
        {
            get => _TreeTemplateDataSource;
            set => this.RaiseAndSetIfChanged(ref _TreeTemplateDataSource, value);
        }

        /// <summary>
        /// 选中的模板节点（DataId为模板文档路径）
        /// </summary>
        public MTreeNodeEntity SelectTemplateData
        {
            get => _SelectTemplateData;
            set => this.RaiseAndSetIfChanged(ref _SelectTemplateData, value);
        }

        /// <summary>
        /// 生成设置
        /// </summary>
        public GeneralDocInfo GeneralDocInfoData { get; } = new GeneralDocInfo();

        /// <summary>
        /// 勾选的模型数据Id
        /// </summary>
        public List<string> SelectModelDataIds { get; private set; } = new List<string>();

        public ReactiveCommand<Unit, Unit> AddCustomTemplateCommand { get; }

        public void InitData()
        {
            InitTitleData();
            InitModelTreeData();
            InitTemplateTreeData();
        }

        private void InitTitleData()
        {
            try
            {
                // Title and description are set before the bitmap, so they are kept when the image
                // file cannot be loaded.
                titleViewModel.Title = "文档生成";
                titleViewModel.Description = "勾选要输出的模型数据，选择文档模板，生成Word文档。";
                titleViewModel.Image = new Bitmap("Images/Assets/L_文档生成.png");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"InitTitleData()异常:{ex.Message}");
            }
        }

        /// <summary>
        /// 当前工程的模型树（单独生成，勾选不影响主模型树）
        /// </summary>
        private void InitModelTreeData()
        {
            var roots = TreeListDataCacheService.Instance().GenerateTreeDataSourceBy(SingleApp.Instance().CurrentWork?.ProjectMode);
            foreach (var root in roots)
            {
                // Every root starts expanded, and the reset of SelectModelDataIds forgets checks
                // made on any earlier tree.
                root.IsExpanded = true;
            }
            TreeModelDataSource = new ObservableCollection<MTreeNodeEntity>(roots);
            SelectModelDataIds = new List<string>();
        }

        /// <summary>
        /// 模板树：虚拟根节点下为模板目录中有配置的模板
        /// </summary>
        public void InitTemplateTreeData()
        {
            // A fresh virtual root is built each time. It has no DataId or KindID, so it can
            // neither be edited as a template nor used to generate from.
            MTreeNodeEntity root = new MTreeNodeEntity()
            {
                Id = Guid.NewGuid().ToString(),
                Name = "文档模板",
                VirtualNode = true,
                IsExpanded = true
            };
            if (Directory.Exists(TemplateDirectory))
            {
                // Templates are listed in path order, and a .docx whose configuration cannot be
                // read is left out.
                foreach (var docPath in Directory.GetFiles(TemplateDirectory, "*.docx").OrderBy(o => o))
                {
                    var config = DocumentTemplateViewService.Instance().ReadTemplateConfigByDocPath(docPath, out string errMsg);
                    if (config == null)
                    {
                        continue;
                    }
                    // The display name is the configured template name, or the file name without
                    // extension when that name is empty.
                    root.SubNodes.Add(new MTreeNodeEntity()
                    {
                        Id = Guid.NewGuid().ToString(),
                        Pid = root.Id,
                        DataId = docPath,
                        KindID = TemplateKind,
                        Name = string.IsNullOrEmpty(config.TemplateName) ? Path.GetFileNameWithoutExtension(docPath) : config.TemplateName
                    });
                }
            }
            // The old selection points at a node of the replaced tree, so it is cleared.
            SelectTemplateData = null;
            TreeTemplateDataSource = new ObservableCollection<MTreeNodeEntity>(new[] { root });
        }

        /// <summary>
        /// 勾选/取消勾选模型节点：子节点随之勾选，并刷新勾选的模型数据
        /// </summary>
        public void ModeTreeNodeCheckedChanged(bool? isChecked, MTreeNodeEntity node)
        {
            // A null (indeterminate) state counts as unchecked. Only the node and its subtree
            // change; ancestors keep their state.
            SetChecked(node, isChecked == true);
            // The ids are recomputed from the whole tree instead of patched, so unchecking a
            // parent also drops its children's ids.
            SelectModelDataIds = GetCheckedNodes().Select(o => o.DataId).ToList();
        }

        private static void SetChecked(MTreeNodeEntity node, bool isChecked)
        {
            node.IsChecked = isChecked;
            foreach (var sub in node.SubNodes)
            {
                SetChecked(sub, isChecked);
            }
        }

        /// <summary>
        /// 勾选的模型节点（按模型树顺序）
        /// </summary>
        private List<MTreeNodeEntity> GetCheckedNodes()
        {
            List<MTreeNodeEntity> nodes = new List<MTreeNodeEntity>();
            void Collect(MTreeNodeEntity node)
            {
                // Nodes without a DataId are skipped but their children are still searched, so a
                // checked virtual root yields its checked descendants. The order is depth-first,
                // parent before children.
                if (node.IsChecked && !string.IsNullOrEmpty(node.DataId))
                {
                    nodes.Add(node);
                }
                foreach (var sub in node.SubNodes)
                {
                    Collect(sub);
                }
            }
            foreach (var root in TreeModelDataSource)
            {
                Collect(root);
            }
            return nodes;
        }

        /// <summary>
        /// 按选中的模板生成文档：生成路径\文档名称.docx；生成出文档时返回true
        /// </summary>
        public Task<bool> GenerateDocumentAsync()
        {
            string templatePath = SelectTemplateData?.DataId;
            // A missing template, folder or name returns false without generating anything.
            if (string.IsNullOrEmpty(templatePath) || string.IsNullOrEmpty(GeneralDocInfoData.DocPath) || string.IsNullOrEmpty(GeneralDocInfoData.DocName))
            {
                return Task.FromResult(false);
            }
            string savePath = Path.Combine(GeneralDocInfoData.DocPath, GeneralDocInfoData.DocName + ".docx");
            var checkedNodes = GetCheckedNodes();
            DocumentGenerateService service = new DocumentGenerateService();
            // The same checked nodes are passed both as GenerateDataSource and as
            // GenerateOutputNumEntitys.
            service.GenerateDataSource = checkedNodes;
            service.GenerateOutputNumEntitys = checkedNodes;
            service.GenerateWordByTemplate(templatePath, savePath);
            // Generation runs synchronously, and success is judged by the file existing at
            // savePath afterwards.
            return Task.FromResult(File.Exists(savePath));
        }

        /// <summary>
        /// 打开模板配置窗口：node为null时添加模板，否则编辑该模板（实现在GenerateDocumentViewModel.Template.cs）
        /// </summary>
        partial void ConfigTemplate(MTreeNodeEntity node, ref Task task);

        /// <summary>
        /// 双击模板节点：编辑模板
        /// </summary>
        public void MouseDoubleClickTreeNode()
        {
            // Only nodes tagged TemplateKind open the editor, so double-clicking the virtual root
            // does nothing.
            if (SelectTemplateData != null && SelectTemplateData.KindID == TemplateKind)
            {
                Task task = Task.CompletedTask;
                ConfigTemplate(SelectTemplateData, ref task);
            }
        }

        /// <summary>
        /// 模板节点的右键菜单：编辑、删除
        /// </summary>
        public ContextMenu CreateMenuForSingleNode()
        {
            // The node is captured now, so the menu acts on the node it was opened for even if the
            // selection changes later.
            var node = SelectTemplateData;
            MenuItem edit = new MenuItem() { Header = "编辑模板" };
            edit.Click += (s, e) =>
            {
                Task task = Task.CompletedTask;
                ConfigTemplate(node, ref task);
            };
            MenuItem delete = new MenuItem() { Header = "删除模板" };
            delete.Click += async (s, e) =>
            {
                // Deletion happens only after a Yes in the confirmation box.
                if (await SysMessageBox.Show("确定删除模板[" + node.Name + "]？", "提示", SysMessageBoxButtons.YesNo) == SysDialogResult.Yes)
                {
                    DeleteTemplate(node);
                }
            };
            return new ContextMenu() { ItemsSource = new[] { edit, delete } };
        }

        /// <summary>
        /// 保存模板：模板目录外的模板文档复制到模板目录（保留原文件名），配置以同名.xml保存在文档旁
        /// </summary>
        public static string SaveTemplate(TemplateDocConfig config)
        {
            Directory.CreateDirectory(TemplateDirectory);
            string docPath = config.DocumentFilePath;
            // Paths are compared fully resolved and ignoring case, and a document already in the
            // template directory stays where it is.
            if (!string.Equals(Path.GetDirectoryName(Path.GetFullPath(docPath)), Path.GetFullPath(TemplateDirectory), StringComparison.OrdinalIgnoreCase))
            {
                string name = Path.GetFileNameWithoutExtension(docPath);
                // Invalid file name characters become '_', so on Windows a|b gives a_b.docx; the
                // extension is always .docx, and an existing template of that name is overwritten.
                docPath = Path.Combine(TemplateDirectory, string.Join("_", name.Split(Path.GetInvalidFileNameChars())) + ".docx");
                File.Copy(config.DocumentFilePath, docPath, true);
            }
            // The config is pointed at the copy inside the directory before it is serialised, so
            // the .xml refers to the document beside it.
            config.DocumentFilePath = docPath;
            // FileMode.Create replaces any earlier configuration of the same template.
            using (FileStream stream = new FileStream(Path.ChangeExtension(docPath, ".xml"), FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(typeof(TemplateDocConfig)).Serialize(stream, config);
            }
            return docPath;
        }

        private void DeleteTemplate(MTreeNodeEntity node)
        {
            try
            {
                // File.Delete ignores a missing file. If deleting the .docx throws, the .xml is
                // left in place and the tree is still rebuilt.
                File.Delete(node.DataId);
                File.Delete(Path.ChangeExtension(node.DataId, ".xml"));
            }
            catch (Exception ex)
            {
                Console.WriteLine("DeleteTemplate异常:" + ex.Message);
            }
            InitTemplateTreeData();
        }
    }
}
