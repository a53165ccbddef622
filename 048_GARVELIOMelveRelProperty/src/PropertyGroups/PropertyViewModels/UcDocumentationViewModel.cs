/*
 * Drives the documentation panel of a model element. It shows the element's "Documention" property
 * text in Document. It also lists the element's owned Comment children in a table whose column is
 * the Comment "body" property. The create command adds a new Comment under the element. The delete
 * command removes the selected row and then deletes its element. RefreshDocumentation writes text
 * back inside a transaction and refreshes the property view.
 */
using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels
{
    public class UcDocumentationViewModel : BasePropertyItemViewModel
    {
        #region 参数定义

        //当前编辑的元素数据
        DataItem MainData;
        /// <summary>
        /// This field backs Document, and the setter raises change notification only when the value
        /// really differs.
        /// </summary>
        string _document;

        #endregion

        public BaseTableViewModel BaseTable { get; set; }
        #region 按钮


        ReactiveCommand<Unit, Unit> CreateRowCommand { get; set; }
        ReactiveCommand<Unit, Unit> DeleteRowCommand { get; set; }
        public UcDocumentationViewModel()
        {
            BaseTable = new BaseTableViewModel();

            // Both commands are enabled only while IsReadOnly is false.
            CreateRowCommand = ReactiveCommand.Create(CreateData, this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
            DeleteRowCommand = ReactiveCommand.Create(DeleteData, this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
        }

        #endregion 

        public override string Key => "UcDocumentation";

        public string Document
        {
            get { return _document; }
            set { this.RaiseAndSetIfChanged(ref _document, value); }
        }

        public override void Show(DataItem dataItem, bool readOnly)
        {
            IsReadOnly = readOnly;
            BaseTable.IsReadOnly = readOnly;
            MainData = dataItem;
            ShowData(dataItem, readOnly);
        }
        public void RefreshDocumentation(string document)
        {
            WholeCommandService.Instance().BeginTransactionCommandSet("属性修改");
            // The write is grouped with the property-panel refresh in one transaction. MainData
            // must have been set by Show, or this line throws.
            MainData.TrySetDataPropertyValue("Documention", document);
            GlobalInterfaceController.Instance().PropertyOperate?.ShowProperty(MainData);
            WholeCommandService.Instance().EndTransactionCommandSet(string.Empty);

        }
        private void ShowData(DataItem dataItem, bool readOnly)
        {
            //获取文档说明
            string document = string.Empty;
            IDataPropertyAccess access = null;
            if (DataAccessService.GetProxy().GetService(out access))
            {
                var dp = access.GetDataPropertyBy(dataItem, "Documention");
                // If the service is available but the property is missing, Document becomes null,
                // not empty. It stays empty only when the service itself is unavailable.
                document = dp?.Value; 
            }
            Document = document;


            //表格显示注释
            List<string> en = new List<string> { "Comment".ToSchemaId() };
            // The single key column is the Comment "body" schema property. If that is not found,
            // the list holds one null entry.
            List<string> pkeys = new List<string>() { GetSchemaProperty(en, "body")?.Id };
            List<DataItem> coms = new List<DataItem>();
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(((DataProperty)dataItem).Id, out var items))
            {
                // Children whose schema generalizes from Comment, subtypes included, are shown.
                // Other owned children are left out.
                coms = items.Where(o => ((DataProperty)o).SchemaId.IsGeneralizationFrom("Comment".ToSchemaId())).ToList();
            }

            BaseTable.InitTable(dataItem, pkeys, null, coms);
        }

        private void CreateData()
        {
            WholeCommandService.Instance().BeginTransactionCommandSet("创建元素");
            string comSchema = "Comment".ToSchemaId();
            DataItem comData = DataCreationService.GetService<INonRelationalDataCreation>(comSchema).CreateNew(((DataProperty)MainData).Id);
            // The new Comment is created as a child of MainData, added as a row and recorded in
            // NewDataItem, all inside one transaction.
            BaseTable.AddRow(comData);
            NewDataItem = comData;
            WholeCommandService.Instance().EndTransactionCommandSet(string.Empty);
        }
        private void DeleteData()
        {
            // The row is taken out of the table before the lookup, so it stays out even when
            // sel.DataId no longer resolves to an element.
            SysRow sel = BaseTable.DeleteSelectRow();
            if (sel != null)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(sel.DataId, out DataItem dataItem))
                {
                    WholeCommandService.Instance().BeginTransactionCommandSet("删除模型：" + ((DataProperty)dataItem).Value);
                    //删除构造树节点
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataItem, TreeOperate.Delete);
                    WholeCommandService.Instance().EndTransactionCommandSet(string.Empty);
                }
            }
        }
    }
}
