/*
 * Backs the dialog for choosing ReqManager requirement documents. InitData fills a flat list of
 * virtual Package nodes from the server's document list, and the user checks some of them. Sure
 * copies the checked nodes into ReqNodes and raises RequestClose with true; Cancel raises it with
 * false. ReqNodes stays empty unless Sure has run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using ReactiveUI;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.ORM
{
    /// <summary>
    /// 选择ReqManager需求文档：列出服务器上的需求文档，确定时勾选的文档作为ReqNodes（DataId为文档ID）返回
    /// </summary>
    public class ImportRequirementViewModel : ViewModelBase
    {
        public ImportRequirementViewModel()
        {
            SureCommand = ReactiveCommand.Create(Sure);
            CancelCommand = ReactiveCommand.Create(() => RequestClose?.Invoke(false));
        }

        public TitleViewModel TitleViewModel { get; set; } = new TitleViewModel() { Title = "导入ReqManager需求", Description = "选择要从ReqManager导入的需求文档。" };

        public ObservableCollection<MTreeNodeEntity> TreeDataSource { get; } = new ObservableCollection<MTreeNodeEntity>();

        /// <summary>
        /// 确定时勾选的文档
        /// </summary>
        public List<MTreeNodeEntity> ReqNodes { get; private set; } = new List<MTreeNodeEntity>();

        /// <summary>
        /// 关闭窗口，参数为对话框结果
        /// </summary>
        public event Action<object> RequestClose;

        public ReactiveCommand<Unit, Unit> SureCommand { get; }

        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        /// <summary>
        /// 从服务器读取需求文档列表；读取失败时列表为空（原因已提示）
        /// </summary>
        public void InitData()
        {
            // Cleared first so that calling InitData again does not duplicate documents. When the
            // read fails, the list is left empty.
            TreeDataSource.Clear();
            var documents = ORMService.GetDocuments();
            if (documents?.data == null)
            {
                return;
            }
            foreach (var document in documents.data)
            {
                // Id and DataId both take the document id, so a checked node hands the document id
                // on to whoever reads ReqNodes.
                TreeDataSource.Add(new MTreeNodeEntity
                {
                    Id = document.id,
                    DataId = document.id,
                    Name = document.name,
                    KindID = "Package".ToSchemaId(),
                    VirtualNode = true
                });
            }
        }

        private void Sure()
        {
            // Takes a new snapshot of the checked nodes. When none are checked, ReqNodes is empty
            // and the dialog still closes with true.
            ReqNodes = TreeDataSource.Where(o => o.IsChecked).ToList();
            RequestClose?.Invoke(true);
        }
    }
}
