/*
 * Builds a browsable tree of SVG images from an image-library folder under the application base
 * directory, previews the chosen image and filters the tree by name. The constructor fills the
 * title area, then walks the folder recursively. It creates a directory node per subfolder and a
 * picture node per .svg file, and also keeps every node in a flat list beside the tree. Selecting
 * a picture node renders it into DisplayImageSource and records its path in SelectImagePath.
 * Typing in the search box swaps TreeDataSource for a filtered copy, and clearing the box restores
 * the full tree.
 */
using Avalonia.Media.Imaging;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.DataService;
using MelveRel.AppFrame.Core.Extends;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    /// <summary>
    /// 从图片库中选择图片
    /// </summary>
    public class ImageLibraryViewModel : ViewModelBase
    {
        /// <summary>
        /// 所选择的图片
        /// </summary>
        public string SelectImagePath;

        /// <summary>
        /// Setting SearchText rebuilds the tree right after the change notification, so every edit
        /// of the filter box triggers a new filter pass.
        /// </summary>
        private string _SearchText;
        public string SearchText {
            get => _SearchText;
            set {
                this.RaiseAndSetIfChanged(ref _SearchText, value);
                SearchTextChanged();
            }
        }

        /// <summary>
        /// 左侧树数据源
        /// </summary>
        private ObservableCollection<MTreeNodeEntity> _TreeDataSource;
        /// <summary>
        /// Every assignment in this class gives the view a collection holding a single root node,
        /// either the full tree or a filtered copy.
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> TreeDataSource {
            get => _TreeDataSource;
            set => this.RaiseAndSetIfChanged(ref _TreeDataSource, value);
        }
        /// <summary>
        /// 树根节点
        /// </summary>
        private MTreeNodeEntity TreeRootNode = new MTreeNodeEntity();

        /// <summary>
        /// 树选择改变时触发
        /// </summary>
        private MTreeNodeEntity _SelectDataEntity;
        /// <summary>
        /// Setting the selection also refreshes the preview; selecting a directory node leaves the
        /// previous preview and SelectImagePath as they were.
        /// </summary>
        public MTreeNodeEntity SelectDataEntity {
            get => _SelectDataEntity;
            set {
                this.RaiseAndSetIfChanged(ref _SelectDataEntity, value);
                FocusedNodeChanged();
            }
        }
        /// <summary>
        /// 左侧树的节点数据信息
        /// </summary>
        List<MTreeNodeEntity> ListLibImgEntitys = new List<MTreeNodeEntity>();

        /// <summary>
        /// 小图标列表
        /// </summary>
        Dictionary<string, string> ImageListDic = new Dictionary<string, string>();

        /// <summary>
        /// Preview of the selected picture, rendered at 256 pixels by FocusedNodeChanged.
        /// </summary>
        private Bitmap _DisplayImageSource;
        public Bitmap DisplayImageSource {
            get => _DisplayImageSource;
            set => this.RaiseAndSetIfChanged(ref _DisplayImageSource, value);
        }

        TitleViewModel titleViewModel = new TitleViewModel();

        public TitleViewModel TitleViewModel {
            get => titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }

        /// <summary>
        /// The title area is filled first; the tree load then replaces TreeRootNode before
        /// TreeDataSource is built from it.
        /// </summary>
        public ImageLibraryViewModel()
        {
            InitTitleInfo();
            InitTreeData();
        }

        private void InitTitleInfo()
        {
            TitleViewModel.Title = "从图片库中选择图片";
            TitleViewModel.Description = "针对所选择的元素应用一张图片，从整个结构中选择所期望的图片，并可使用过滤进行快速查找。";
            try
            {
                // A missing or unreadable icon file is only written to the console, leaving the
                // title without an image.
                TitleViewModel.Image = new Avalonia.Media.Imaging.Bitmap("Images/Assets/L_选择图片.png");
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        private void InitTreeData()
        {
            // GetDatasource must run before the next line because it replaces TreeRootNode; if the
            // library folder does not exist, TreeRootNode stays the empty node created by its
            // field initializer.
            GetDatasource(AppDomain.CurrentDomain.BaseDirectory + @"Images\图片库");
            TreeDataSource = new ObservableCollection<MTreeNodeEntity>(new List<MTreeNodeEntity>() { TreeRootNode });
        }

        private void GetDatasource(string path)
        {
            // A missing folder returns without touching ListLibImgEntitys or ImageListDic.
            if (!Directory.Exists(path))
            {
                return;
            }
            ListLibImgEntitys = new List<MTreeNodeEntity>();
            DirectoryInfo pInfo = new DirectoryInfo(path);
            // The root has an empty Pid and the folder name with every ".png" removed, so a folder
            // named "a.png" shows as "a".
            var rootData = new MTreeNodeEntity() {
                Id = Guid.NewGuid().ToString(),
                DataId = path,
                Name = pInfo.Name.Replace(".png", ""),
                KindID = "Package".ToSchemaId(),
                IsExpanded = true,
                Pid = "",
                Tag = "Directory",
                Tag2 = GetImageSource("Package".ToSchemaId(), true)
            };
            ListLibImgEntitys.Add(rootData);
            TreeRootNode = rootData;
            // Thumbnails are keyed by file name without ".png", so "Gear.png" becomes key "Gear";
            // a later file producing the same key overwrites the earlier entry.
            if (Directory.Exists(path + "//小图标"))
            {
                ImageListDic.Clear();
                DirectoryInfo datapathInfo = new DirectoryInfo(path + "//小图标");
                FileInfo[] smallPicFileInfo = datapathInfo.GetFiles("*.png");
                if (smallPicFileInfo.Length > 0)
                {
                    foreach (var item in smallPicFileInfo)
                    {
                        ImageListDic[item.Name.Replace(".png", "")] = item.FullName;
                    }
                }
            }
            // The walk starts only after the thumbnail dictionary is filled, because
            // GetImageSource falls back to ImageListDic when an SVG cannot be rendered.
            GetNodes(rootData, path);
        }

        /// <summary>
        /// 树节点填充
        /// </summary>
        /// <param name="rootNode"></param>
        /// <param name="path"></param>
        private void GetNodes(MTreeNodeEntity rootNode, string path)
        {
            // Depth-first walk: each subfolder is added and fully walked before this level's .svg
            // files are appended, and the thumbnail folder is skipped at every depth.
            if (!Directory.Exists(path))
            {
                return;
            }
            DirectoryInfo pInfo = new DirectoryInfo(path);
            var dirInfos = pInfo.GetDirectories();
            var ndcount = dirInfos.Count();
            for (int i = 0; i < ndcount; i++)
            {
                if (dirInfos[i].Name == "小图标")
                {
                    continue;
                }
                // Each node gets a fresh GUID Id and its parent's Id as Pid; the search later uses
                // Pid to find a picture's folder.
                var ndata = new MTreeNodeEntity()
                {
                    Id = Guid.NewGuid().ToString(),
                    DataId = dirInfos[i].FullName,
                    Name = dirInfos[i].Name.Replace(".png", ""),
                    KindID = "Package".ToSchemaId(),
                    IsExpanded = true,
                    Pid = rootNode.Id,
                    Tag = "Directory",
                    Tag2 = GetImageSource("Package".ToSchemaId(), true)
                };
                rootNode.SubNodes.Add(ndata);
                ListLibImgEntitys.Add(ndata);
                GetNodes(ndata, dirInfos[i].FullName);
            }
            // Only .svg files become picture nodes; KindID holds the full path so GetImageSource
            // receives a file path rather than a schema id.
            FileInfo[] fileInfos = pInfo.GetFiles("*.svg");
            ndcount = fileInfos.Length;
            for (int j = 0; j < ndcount; j++)
            {
                var ndata = new MTreeNodeEntity()
                {
                    Id = Guid.NewGuid().ToString(),
                    DataId = fileInfos[j].FullName,
                    Name = fileInfos[j].Name.Replace(".svg", ""),
                    KindID = fileInfos[j].FullName,
                    Pid = rootNode.Id,
                    Tag = "Picture",
                    Tag2 = GetImageSource(fileInfos[j].FullName)
                };
                rootNode.SubNodes.Add(ndata);
                ListLibImgEntitys.Add(ndata);
            }
        }

        /// <summary>
        /// 树选择改变，选择图片时显示图片
        /// </summary>
        private void FocusedNodeChanged()
        {
            // Only picture nodes change the preview; null or directory selections are ignored.
            if (SelectDataEntity != null && SelectDataEntity.Tag == "Picture")
            {
                try
                {
                    Bitmap bitmap = null;
                    // When conversion fails, the preview and SelectImagePath keep their previous
                    // values; exceptions are only written to the console.
                    if (ProductImageService.Instance().TrySvgConvertToBitMap(SelectDataEntity.DataId, 256, out bitmap))
                    {
                        DisplayImageSource = bitmap;
                        SelectImagePath = SelectDataEntity.DataId;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// 根据节点类型加载父节点图片
        /// </summary>
        /// <param name="nodeType"></param>
        /// <param name="isPackage"></param>
        /// <returns></returns>
        private Bitmap GetImageSource(string nodeType, bool isPackage = false)
        {
            // Directory nodes share the tree icon from ImageProvider, and nodeType is ignored for
            // them. Pictures try a 16-pixel SVG render, then a thumbnail whose name matches the
            // SVG file name: ".../Gear.svg" looks up "Gear". The result is null when nothing is
            // found.
            Bitmap bitmap = null;
            try
            {
                if (isPackage)
                {
                    ImageProvider.Instance().TreeImageList.TryGetValue("Package".ToSchemaId(), out bitmap);
                }
                else
                {
                    Bitmap bt;
                    if (ProductImageService.Instance().TrySvgConvertToBitMap(nodeType, 16, out bt))
                    {
                        bitmap = bt;
                    }
                    else
                    {
                        string name = System.IO.Path.GetFileNameWithoutExtension(nodeType);
                        // Thumbnails are matched by name only, so SVGs with the same name in
                        // different subfolders share one thumbnail.
                        if (ImageListDic.TryGetValue(name, out string value))
                        {
                            using (FileStream fileStream = File.OpenRead(value))
                            {
                                bitmap = new Bitmap(fileStream);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return bitmap;
        }

        /// <summary>
        /// 树过滤框值变化
        /// </summary>
        private void SearchTextChanged()
        {
            // A null or empty filter restores the original tree object rather than a copy.
            if (string.IsNullOrEmpty(_SearchText))
            {
                TreeDataSource = new ObservableCollection<MTreeNodeEntity>(new List<MTreeNodeEntity>() { TreeRootNode });
                return;
            }
            // A fresh root is built so that filtering never adds to the SubNodes of the original
            // tree.
            var rootNode = new MTreeNodeEntity()
            {
                Id = Guid.NewGuid().ToString(),
                DataId = TreeRootNode.DataId,
                Name = TreeRootNode.Name,
                KindID = "Package".ToSchemaId(),
                IsExpanded = true,
                Pid = "",
                Tag = "Directory",
                Tag2 = GetImageSource("Package".ToSchemaId(), true)
            };

            // Find returns only the first match in walk order, using a case-sensitive substring
            // test: with "ar", "Gear" matches and any later match is not shown.
            var picNode = ListLibImgEntitys?.Find(o => o.Name.Contains(_SearchText) && o.Tag == "Picture");
            if (picNode != null)
            {
                // For a picture directly in the library folder, the parent is the root itself,
                // giving root copy, then a second root copy, then the picture.
                var pNode = ListLibImgEntitys?.Find(x =>x.Id==picNode.Pid);
                if (pNode != null)
                {
                    var ndata = new MTreeNodeEntity()
                    {
                        Id = Guid.NewGuid().ToString(),
                        DataId = pNode.DataId,
                        Name = pNode.Name,
                        KindID = "Package".ToSchemaId(),
                        IsExpanded = true,
                        Pid = rootNode.Id,
                        Tag = "Directory",
                        Tag2 = GetImageSource("Package".ToSchemaId(), true)
                    };
                    // The picture node itself, not a copy, is placed under the new folder node, so
                    // it now sits in both trees.
                    ndata.SubNodes.Add(picNode);
                    rootNode.SubNodes.Add(ndata);
                }
            }
            // When nothing matches, the view shows a root with no children.
            TreeDataSource = new ObservableCollection<MTreeNodeEntity>(new List<MTreeNodeEntity>() { rootNode });
        }
    }
}
