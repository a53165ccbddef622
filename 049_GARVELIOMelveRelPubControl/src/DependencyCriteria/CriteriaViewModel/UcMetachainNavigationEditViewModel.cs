/*
 * Backs an editor for a metachain navigation: a grid where each row pairs a metaclass or
 * stereotype name with a property name, kept in step with the chain list inside a
 * callExpressionSpecification. InitData should run first. It stores the expression, rebuilds the
 * rows from any existing chain, fills in a default line style, sets the remove button state and
 * loads the schema list that later name lookups search. Grid edits arrive through
 * MetachainPropertyValueChanged, which writes the chosen values into the chain entry at the same
 * index as the edited row. The caption is stored as the expression's "name" tagged value and
 * reported through MetachainOperationNameChanged, while the line style dialog writes into the
 * expression's DataStyle.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using Avalonia;
using Avalonia.Media;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core.Extends;
using Avalonia.Controls;
using Ursa.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using System.Linq;

namespace GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel
{
    /// <summary>
    /// Metachain导航视图模型
    /// </summary>
    public class UcMetachainNavigationEditViewModel : ViewModelBase
    {
        #region 字段
        /// <summary>
        /// Called with the new caption after OperateCaption has been written into the expression's
        /// "name" tagged value; it may be left null, in which case nothing is raised.
        /// </summary>
        public Action<string> MetachainOperationNameChanged;
        public Action<RelationLineItem> MetachainStyleDataChanged;
        /// <summary>
        /// The expression being edited; set by InitData and changed in place by the handlers below
        /// rather than copied, so every edit lands on the object the caller passed in.
        /// </summary>
        callExpressionSpecification _MetachainCallExpression;
        string _OperateCaption;
        string _LineStyleName;
        bool _RemoveBtnIsEnable;
        ObservableCollection<MetachainTableEntity> _DataGridPropertyDataSource;
        MetachainTableEntity? _SelectedPropertyDataEntity;
        /// <summary>
        /// Schema items targeted by a schema-category customization, sorted by name; refilled by
        /// InitShapeSchemaDatas and GetMetaClassOrStereotypes, and searched by name to map a grid
        /// value back to its schema item.
        /// </summary>
        List<SchemaDataItem> ShapeSchemaDatas = new List<SchemaDataItem>();
        #endregion
        #region 属性
        /// <summary>
        /// Plain setter with no change notification and no grid rebuild; InitData is the path that
        /// also reloads rows and style.
        /// </summary>
        public callExpressionSpecification MetachainCallExpression
        {
            get { return _MetachainCallExpression; }
            set
            {
                _MetachainCallExpression = value;
            }
        }
        public string OperateCaption
        {
            get { return _OperateCaption; }
            set
            {
                this.RaiseAndSetIfChanged(ref _OperateCaption, value);
                // Runs after the notification on every assignment, including one with an unchanged
                // value, so the tagged value and callback are refreshed each time.
                OperateCaptionChanged(value);
            }
        }
        public string LineStyleName
        {
            get { return _LineStyleName; }
            set { this.RaiseAndSetIfChanged(ref _LineStyleName, value); }
        }
        public bool RemoveBtnIsEnable
        {
            get { return _RemoveBtnIsEnable; }
            set { this.RaiseAndSetIfChanged(ref _RemoveBtnIsEnable, value); }
        }
        public ObservableCollection<MetachainTableEntity> DataGridPropertyDataSource
        {
            get { return _DataGridPropertyDataSource; }
            set { this.RaiseAndSetIfChanged(ref _DataGridPropertyDataSource, value); }
        }
        public MetachainTableEntity? SelectedPropertyDataEntity
        {
            get { return _SelectedPropertyDataEntity; }
            set { this.RaiseAndSetIfChanged(ref _SelectedPropertyDataEntity, value); }
        }
        #endregion


        #region 命令绑定
        public ReactiveCommand<Unit, Unit> AddMetachainCommand { get; set; }
        public ReactiveCommand<Unit, Unit> RemoveMetachainCommand { get; set; }
        public ReactiveCommand<Unit, Unit> SetLineStyleCommand { get; set; }
        #endregion

        #region 构造函数

        public UcMetachainNavigationEditViewModel()
        {
            DataGridPropertyDataSource = new ObservableCollection<MetachainTableEntity>();
            AddMetachainCommand = ReactiveCommand.Create(AddMetachainEntity);
            RemoveMetachainCommand = ReactiveCommand.Create(RemoveMetachainEntity);
            SetLineStyleCommand = ReactiveCommand.Create(SetLineStyleData);

            // Default shown until SetStyleData or the line style dialog replaces it with the
            // expression's stored name; SetStyleData uses the same string as its default.
            this.LineStyleName = "实线";
        }
        #endregion

        #region 函数


        /// <summary>
        /// 初始数据
        /// </summary>
        /// <param name="callExpression"></param>
        public void InitData(callExpressionSpecification callExpression)
        {
            // Stored before anything else because the row rebuild, style, caption and edit
            // handlers all read this field.
            _MetachainCallExpression = callExpression;
            // With a null or empty chain the existing rows are left as they are rather than
            // cleared.
            if (callExpression.expression?.chain?.Count > 0)
            {
                InitPropertyTableDataByCallExpressionData(callExpression);//根据XML数据绑定数据表格
            }
            SetStyleData();//设置线条样式
            SetButtonEnable();//设置按钮使能
            // Must run before grid edits: GetCustomIdByMetaClassName and
            // AddOrModifyMetaStereotypeData search ShapeSchemaDatas by name and find nothing while
            // it is empty.
            InitShapeSchemaDatas();
        }
        //表格中下拉列表中的数据
        public List<string> GetMetaClassOrStereotypes()
        {
            List<string> resultList = new List<string>();
            // Keeps only customizations whose own id is classified as schema data, then takes the
            // first CustomizationTarget of each as a schema id.
            List<CustomizationItem> SchemaCustomization = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Where(o => SingleApp.Instance().CurrentWork.GetDataItemCategory(o.Id) == DataCategory.Schema).ToList();
            List<string> schemaIds = SchemaCustomization.Select(o => o.CustomizationTarget[0]).ToList();
            // Replaces ShapeSchemaDatas as a side effect, so filling the drop-down also refreshes
            // the list the edit handlers search.
            ShapeSchemaDatas = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Where(o => schemaIds.Contains(o.Id)).ToList();
            // Sorted in place with string.CompareTo, which compares using the current culture.
            ShapeSchemaDatas.Sort((a, b) => a.Name.CompareTo(b.Name));
            if (ShapeSchemaDatas.Count > 0)
            {
                resultList = ShapeSchemaDatas.Select(o => o.Name).ToList();
            }

            return resultList;
        }

        /// <summary>
        /// 表格中属性列下拉列表中的数据
        /// </summary>
        /// <returns></returns>
        public List<string> GetPropertyNames()
        {
            List<string> resultList = new List<string>();
            // The choices depend on the selected row, so the list stays empty until a row is
            // selected and its metaclass or stereotype cell is filled.
            if (SelectedPropertyDataEntity != null)
            {
                string? metaClassName = SelectedPropertyDataEntity.MetaClassCaption;
                // Maps the displayed name to a customization id through ShapeSchemaDatas; an empty
                // id means the name is not a known schema item and the empty list is returned.
                string customId = GetCustomIdByMetaClassName(metaClassName);
                if (!string.IsNullOrEmpty(customId))
                {
                    List<SchemaPropertyItem> SchemaProperty;
                    // When no inherent properties are found for the id, the empty list is returned
                    // unchanged.
                    if (SingleApp.Instance().CurrentWork.TryGetInherentSchemaProperty(customId, out SchemaProperty))
                    {
                        SchemaProperty.Sort((a, b) => a.Name.CompareTo(b.Name));
                        resultList = SchemaProperty.Select(o => o.Name).ToList();
                    }
                }
            }

            return resultList;
        }


        /// <summary>
        /// Entry point for grid cell edits. colName is the column header text, and only the
        /// metaclass-or-stereotype column and the property column are handled; a null name or any
        /// other column does nothing. Both handlers act on SelectedPropertyDataEntity, so the
        /// edited row must be the selected one when this is called.
        /// </summary>
        public void MetachainPropertyValueChanged(string? colName, string? newValue)
        {
            // Exceptions from either handler are written to the console and not rethrown to the
            // grid.
            try
            {
                if (colName == null) return;
                switch (colName)
                {
                    case "元类或构造型":
                        AddOrModifyMetaStereotypeData(newValue);
                        break;
                    case "属性":
                        SetOrModifyPropertyData(newValue);
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("MetachainPropertyValueChanged异常:" + ex.Message);
            }

        }
        #endregion

        #region 辅助函数
        /// <summary>
        /// 表格中添加一行数据
        /// </summary>
        void AddMetachainEntity()
        {
            // A new row starts with empty captions and a fresh id; it has no chain entry until a
            // metaclass or stereotype is chosen for it, which appends one.
            MetachainTableEntity entity = new MetachainTableEntity();
            entity.RowEntityId = Guid.NewGuid().ToString();
            DataGridPropertyDataSource.Add(entity);
            // The grid now has at least one row, so this enables the remove button.
            SetButtonEnable();
        }
        /// <summary>
        /// 表格中删除一行数据
        /// </summary>
        void RemoveMetachainEntity()
        {
            try
            {
                if (_SelectedPropertyDataEntity == null)
                {
                    SysMessageBox.Show("请选择表格行数据!", "提示", null);
                    return;
                }
                // The chain entry is removed first because it is found through the row's index,
                // which is lost once the row leaves the collection.
                DeleteChainDataByTableRow();
                DataGridPropertyDataSource.Remove(_SelectedPropertyDataEntity);
                SetButtonEnable();
            }
            catch (Exception ex)
            {
                Console.WriteLine("RemoveMetachainEntity()异常:" + ex.Message);
            }
        }
        /// <summary>
        /// 删除XML中对应的Chain数据
        /// </summary>
        void DeleteChainDataByTableRow()
        {
            try
            {
                if (_MetachainCallExpression?.expression?.chain?.Count > 0)
                {
                    // Row index and chain index are treated as the same position; a row at or past
                    // the end of the chain, such as a newly added row with no entry yet, removes
                    // nothing.
                    int rowIndex = DataGridPropertyDataSource.IndexOf(_SelectedPropertyDataEntity);
                    if (rowIndex >= _MetachainCallExpression?.expression?.chain?.Count) return;
                    var objChain = _MetachainCallExpression?.expression?.chain[rowIndex];
                    if (objChain != null)
                    {
                        // Removes the first chain item equal to the entry found at the row's
                        // index.
                        _MetachainCallExpression?.expression?.chain.Remove(objChain);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("DeleteChainDataByTableRow()异常:" + ex.Message);
            }
        }
        /// <summary>
        /// 设计线条样式
        /// </summary>
        async void SetLineStyleData()
        {
            // Without an expression the dialog edits a fresh style that is discarded afterwards;
            // only LineStyleName then reflects the choice.
            DataStyleEntity? lineStyle = new DataStyleEntity();
            if (_MetachainCallExpression != null)
            {
                // Hands the expression's own style object to the dialog view model.
                lineStyle = _MetachainCallExpression.DataStyle;
            }
            LineStyleEditViewModel lineModel = new LineStyleEditViewModel(lineStyle);
            LineStyleEditView view = new LineStyleEditView(lineModel);
            // Shows the dialog modally with the desktop main window as owner; the owner is null
            // when the application has no classic desktop lifetime.
            if (await view.ShowDialog<DialogResult>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow) == DialogResult.OK)
            {
                // Only an OK result changes anything; cancelling leaves both the displayed name
                // and the stored style as they were.
                this.LineStyleName = lineModel.LineStyleName;
                if (_MetachainCallExpression != null)
                {
                    if (_MetachainCallExpression.DataStyle == null)
                    {
                        this.MetachainCallExpression.DataStyle = new DataStyleEntity();
                    }
                    // Copies each chosen value onto the stored style, so the expression keeps the
                    // dialog's color, width, style name and dash style.
                    _MetachainCallExpression.DataStyle.LineColor = lineModel.LineColor;
                    _MetachainCallExpression.DataStyle.LineWidth = lineModel.CurrentLineWidth;
                    _MetachainCallExpression.DataStyle.LineStyleName = lineModel.LineStyleName;
                    _MetachainCallExpression.DataStyle.LineDashStyle = lineModel.LineDashStyle;
                }
            }
        }
        /// <summary>
        /// 初始化版型数据
        /// </summary>
        void InitShapeSchemaDatas()
        {
            // Same selection as GetMetaClassOrStereotypes: schema items targeted by a
            // schema-category customization, sorted by name.
            List<CustomizationItem> SchemaCustomization = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Where(o => SingleApp.Instance().CurrentWork.GetDataItemCategory(o.Id) == DataCategory.Schema).ToList();
            List<string> schemaIds = SchemaCustomization.Select(o => o.CustomizationTarget[0]).ToList();
            ShapeSchemaDatas = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Where(o => schemaIds.Contains(o.Id)).ToList();
            ShapeSchemaDatas.Sort((a, b) => a.Name.CompareTo(b.Name));
        }
        /// <summary>
        /// 根据XML中的数据初始化表格数据
        /// </summary>
        /// <param name="callExpression"></param>
        void InitPropertyTableDataByCallExpressionData(callExpressionSpecification callExpression)
        {
            try
            {
                // Cleared first so calling InitData again does not duplicate rows. One row is
                // added per chain entry in chain order, which sets up the row-index to chain-index
                // pairing that the delete and edit handlers rely on.
                DataGridPropertyDataSource.Clear();
                foreach (Property_ propery in callExpression.expression.chain)
                {
                    // Entries of any other type still get a row, with empty captions, so the row
                    // count keeps matching the chain count.
                    string? tempMeta = string.Empty;
                    string? tempProperty = string.Empty;
                    // A metaclass entry shows its metaclass and property; an any-owner entry shows
                    // its stereotype and tag instead.
                    if (propery.xsitype == PropertyType.UML_Property)
                    {
                        tempMeta = propery.metaclass;
                        tempProperty = propery.property;
                    }
                    if (propery.xsitype == PropertyType.UML_PropertyAnyOwner)
                    {
                        tempMeta = propery.stereotype;
                        tempProperty = propery.tag;
                    }
                    MetachainTableEntity entity = new MetachainTableEntity()
                    {
                        RowEntityId = Guid.NewGuid().ToString(),
                        MetaClassCaption = tempMeta,
                        PropertyCaption = tempProperty,
                    };
                    DataGridPropertyDataSource.Add(entity);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("InitPropertyTableDataByCallExpressionData异常:" + ex.Message);
            }

        }
        /// <summary>
        /// 设置线条样式
        /// </summary>
        void SetStyleData()
        {
            if (_MetachainCallExpression != null)
            {
                // A missing style is created with black color, width 1 and the default style name,
                // so the label and the dialog find a style object afterwards.
                if (_MetachainCallExpression.DataStyle == null)
                {
                    _MetachainCallExpression.DataStyle = new DataStyleEntity()
                    {
                        LineColor = Colors.Black,
                        LineWidth = 1,
                        LineStyleName = "实线",
                    };
                }
            }
            // The default name is shown when no expression was given; otherwise the stored name,
            // which may differ from the default when a style already existed.
            this.LineStyleName = _MetachainCallExpression == null ? "实线" : _MetachainCallExpression.DataStyle.LineStyleName;
        }
        /// <summary>
        /// 设置按钮使能
        /// </summary>
        void SetButtonEnable()
        {
            // Enabled exactly when the grid has at least one row; selection is not considered, so
            // RemoveMetachainEntity checks it itself.
            RemoveBtnIsEnable = DataGridPropertyDataSource.Count > 0 ? true : false;
        }

        /// <summary>
        /// 操作名称改变
        /// </summary>
        /// <param name="editValue"></param>
        void OperateCaptionChanged(string? editValue)
        {
            try
            {
                // Without an expression the caption is neither stored nor passed to the callback.
                if (_MetachainCallExpression == null) return;
                if (_MetachainCallExpression.taggedValues == null)
                {
                    // Creates the tagged values with an empty entry list so the lookup below has a
                    // list to search.
                    _MetachainCallExpression.taggedValues = new TaggedValues() { entry = new List<Entry>() };
                }
                // The first entry keyed "name" is overwritten if present; otherwise one is
                // appended, so repeated edits reuse the same entry.
                var nameEntry = _MetachainCallExpression.taggedValues.entry.Find(o => o.key == "name");
                if (nameEntry != null)
                {
                    nameEntry.value = editValue;
                }
                else
                {
                    _MetachainCallExpression.taggedValues.entry.Add(new Entry { key = "name", value = editValue });
                }
                if (MetachainOperationNameChanged != null)
                {
                    MetachainOperationNameChanged(editValue);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("OperateCaptionChanged异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 根据元类名称获取对应的图形版型ID
        /// </summary>
        /// <param name="metaClassName"></param>
        /// <returns></returns>
        string GetCustomIdByMetaClassName(string? metaClassName)
        {
            // Two-step lookup: display name to schema item in ShapeSchemaDatas, then to the
            // customization whose first target is that item's id. It returns that customization's
            // id, or an empty string when the name is empty or either step finds nothing.
            string customId = string.Empty;
            if (!string.IsNullOrEmpty(metaClassName))
            {
                SchemaDataItem schemaData = ShapeSchemaDatas.Find(o => o.Name == metaClassName);
                if (schemaData != null)
                {
                    CustomizationItem customizeItem = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Find(c => c.CustomizationTarget[0] == schemaData.Id);
                    if (customizeItem != null)
                    {
                        customId = customizeItem.Id;
                    }
                }
            }
            return customId;
        }

        /// <summary>
        /// 增加或修改元类或构造型数据
        /// </summary>
        /// <param name="newValue"></param>
        void AddOrModifyMetaStereotypeData(string? newValue)
        {
            try
            {
                // Does nothing without a selected row.
                if (_SelectedPropertyDataEntity != null)
                {
                    int replaceIndex = -1;
                    // A row that already has a caption is an edit. Choosing the same value returns
                    // early; otherwise the row's index is reused when that index exists in the
                    // chain. A row without a caption keeps replaceIndex at -1 and appends.
                    if (!string.IsNullOrEmpty(_SelectedPropertyDataEntity.MetaClassCaption))
                    {
                        if (newValue.Equals(_SelectedPropertyDataEntity.MetaClassCaption)) return;
                        int rowIndex = DataGridPropertyDataSource.IndexOf(_SelectedPropertyDataEntity);
                        var chainList = _MetachainCallExpression.expression?.chain;
                        if (chainList?.Count > 0 && rowIndex < chainList.Count)
                        {
                            // The old entry is replaced in place at rowIndex, so chain order keeps
                            // matching row order.
                            replaceIndex = rowIndex;
                        }
                    }

                    _SelectedPropertyDataEntity.MetaClassCaption = newValue;
                    // Each change replaces the argument list with a single lookup argument,
                    // discarding any arguments set before.
                    _MetachainCallExpression.argument = new List<Argument>() { CreateLookupArgumentData() };
                    // When the new name is not in ShapeSchemaDatas, the row caption and arguments
                    // still change but the chain is left as it is.
                    SchemaDataItem schemaData = ShapeSchemaDatas.Find(o => o.Name == newValue);
                    if (schemaData != null)
                    {
                        // The schema item's Origin decides the entry type. A metaclass origin
                        // gives a plain property entry keyed by metaclass name. Any other origin
                        // gives an any-owner entry for a stereotype that also records the
                        // stereotype id and a property value typed propertyName.
                        bool IsMetaClass = (schemaData?.Origin == (int)SchemaOrigin.Metaclass);
                        GARVELIO.MelveRel.CommonClass.Property_ Chain = new GARVELIO.MelveRel.CommonClass.Property_();
                        Chain.xsitype = (IsMetaClass ? PropertyType.UML_Property : PropertyType.UML_PropertyAnyOwner);
                        if (Chain.xsitype == PropertyType.UML_Property)//元类     
                        {
                            Chain.metaclass = schemaData.Name;
                        }
                        if (Chain.xsitype == PropertyType.UML_PropertyAnyOwner)//构造型      
                        {
                            Chain.stereotype = schemaData.Name;
                            Chain.derived = "true"; Chain.profile = string.Empty;
                            Chain.propertyItem = new PropertyItem_() { stereotypeId = schemaData.Id, propertyValue = new PropertyValue() { xsitype = "propertyName" } };
                        }
                        // Creates the expression and the chain on first use so the first row's
                        // entry can be appended.
                        if (_MetachainCallExpression.expression == null) _MetachainCallExpression.expression = new Expression_();
                        if (_MetachainCallExpression.expression.chain == null) _MetachainCallExpression.expression.chain = new List<GARVELIO.MelveRel.CommonClass.Property_>();
                        // Example with three chain entries: editing row 1 replaces chain[1], while
                        // a new fourth row with no caption appends as chain[3].
                        if (replaceIndex >= 0) _MetachainCallExpression.expression.chain[replaceIndex] = Chain;
                        else _MetachainCallExpression.expression.chain.Add(Chain);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("AddOrModifyMetaStereotypeData异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 增加或修改属性数据
        /// </summary>
        /// <param name="newValue"></param>
        void SetOrModifyPropertyData(string? newValue)
        {
            try
            {
                if (SelectedPropertyDataEntity != null)
                {
                    // The caption is updated even when the row has no chain entry yet, for example
                    // before a metaclass or stereotype was chosen.
                    SelectedPropertyDataEntity.PropertyCaption = newValue;

                    int rowIndex = DataGridPropertyDataSource.IndexOf(SelectedPropertyDataEntity);
                    var chainList = _MetachainCallExpression.expression.chain;
                    // Only the chain entry at the row's index receives the value; a row beyond the
                    // end of the chain changes only its caption.
                    if (chainList?.Count > 0 && rowIndex < chainList.Count)
                    {
                        GARVELIO.MelveRel.CommonClass.Property_ pro = chainList[rowIndex];
                        if (pro != null)
                        {
                            // A metaclass entry stores the value as its property. An any-owner
                            // entry stores it as the tag and also in the property item value that
                            // AddOrModifyMetaStereotypeData created for it.
                            if (pro.xsitype == PropertyType.UML_Property)
                            {
                                pro.property = newValue;
                            }

                            if (pro.xsitype == PropertyType.UML_PropertyAnyOwner)
                            {
                                pro.tag = newValue;
                                pro.propertyItem.propertyValue.value = newValue;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SetOrModifyPropertyData异常:" + ex.Message);
            }
        }
        /// <summary>
        /// Builds the single argument that AddOrModifyMetaStereotypeData installs: a UML_Lookup on
        /// the symbol THIS, carrying the standard XML Schema instance namespace URI.
        /// </summary>
        Argument CreateLookupArgumentData()
        {
            return new Argument()
            {
                xsitype = ArgumentType.UML_Lookup,
                xmlnsxsi = "http://www.w3.org/2001/XMLSchema-instance",
                symbol = "THIS"
            };
        }
        #endregion
    }
    //数据
    public class MetachainTableEntity : ViewModelBase
    {
        /// <summary>
        /// A fresh GUID string per row; chain entries are matched by row index, not by this id.
        /// </summary>
        public string? RowEntityId { get; set; }//表格行ID
        public string? MetaClassId { get; set; }//元类或构造型ID
        string? _MetaClassCaption;
        /// <summary>
        /// 元类或构造型Caption
        /// </summary>
        public string? MetaClassCaption
        {
            get { return _MetaClassCaption; }
            // Raises change notification so the grid cell refreshes when the view model writes a
            // new caption into the row.
            set { this.RaiseAndSetIfChanged(ref _MetaClassCaption, value); }
        }

        public string? PropertyId { get; set; }//属性ID
        string? _PropertyCaption;
        /// <summary>
        /// 属性Caption
        /// </summary>
        public string? PropertyCaption
        {
            get { return _PropertyCaption; }
            set { this.RaiseAndSetIfChanged(ref _PropertyCaption, value); }
        }

    }
}
