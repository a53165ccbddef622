/*
 * Shows and edits the template parameters of a model element in a three-column table.
 * UcTemplateParameterViewModel.Show stores the element and finds its first TemplateSignature
 * child. It then loads that signature's ClassifierTemplateParameter children into
 * UcTemplateParameterTableViewModel, which builds each cell in CreateSysCellBy from the column
 * caption. Adding a row asks the user to pick a Classifier and creates the signature (if missing),
 * a parameter and a named value item inside one transaction. Deleting removes the selected row's
 * item in its own transaction and pushes the remaining parameter captions to the diagram element.
 * Both commands are enabled only while IsReadOnly is false.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Model;
using MelveRel.DiagramMap.Core.Common;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.Extend;
using Avalonia.Media.Imaging;
using System.Linq;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels
{
    /// <summary>
    /// A reactive entity with id, name, display text and value; DisplayValue and Value raise change
    /// notifications when set to a different value.
    /// </summary>
    public class SlotValueEntity : ReactiveObject
    {


        
        private string _DisplayValue;
        public string ID { get; set; } = default!;
        public string Name { get; set; } = default!;
        public string DisplayValue { get =>
                _DisplayValue;
            set {
                // A notification fires only when the new text differs from the stored one.
                if (_DisplayValue!=value)
                {
                    this.RaiseAndSetIfChanged(ref _DisplayValue, value);
                }
            } }
        private string _value;

        public string Value
        {
            get => _value;
            set
            {
               
                this.RaiseAndSetIfChanged(ref _value, value);
              
            }
        }

    }

   
    /// <summary>
    /// The table of template parameters: cells of the three fixed columns get dedicated editors,
    /// and any other column falls back to the base factory.
    /// </summary>
    public class UcTemplateParameterTableViewModel : BaseTableViewModel
    {
        
        protected override void InitData()
        {
            // These captions (name, type, default value) are matched literally in CreateSysCellBy,
            // so a caption changed here sends that column to the base cell factory.
            fixedCols = new List<TableColumnEntity>
            {
                new ("名称", "",""),
                new ("类型", "",""),
                new ("默认值","",""),
                
            };
            
        }
        public override SysCell CreateSysCellBy(DataItem dataItem, SysColumn column)
        {
            
            // For the name column, a schema-driven editor is looked up for the item's "name" data
            // property; if the access service, the property or its schema is not found, a plain
            // string editor seeded with dataItem.Value is used instead.
            if (column.Caption == "名称")
            {
                var model = new SysCell();
                model.RowId = dataItem.Id;
                model.ColumnId = column.Key!;
                if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
                {
                    var dataProperty= dataPropertyAccess.GetDataPropertyBy(dataItem, "name");
                    if(dataProperty != null)
                    {
                        
                        if( SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, dataProperty!.SchemaId, out var schemaProperty))
                        {
                            dataItem.DataProperties.Find(o=>o.SchemaId== schemaProperty!.Id);
                            var editor = GridEditorManager.Instance().GetEditorInstance(schemaProperty!.Id ,schemaProperty.Control.ControlType);
                            // If the schema is found but no editor is registered for it, the cell
                            // is still returned, with no editor and without the string fallback.
                            if (editor != null)
                            {
                               
                                editor.Init(dataItem,dataProperty,schemaProperty,MainData);
                                editor.InitDefaultValue();
                                model.Editor = editor;
                                
                            }
                            // Returning here means the string editor below is used only when one
                            // of the lookups above failed.
                            return model;
                        }

                        
                    }
                   
                }
                var valueEditor=new TableStringEditor();
                valueEditor.InstantiatedEditor();
                valueEditor.SetDefaultValue(dataItem.Value);
                model.Editor = valueEditor;
                return model;

            }
            else if(column.Caption == "默认值")
            {
                var model = new SysCell();
                model.RowId = dataItem.Id;
                model.ColumnId = column.Key!;
                if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
                {
                    var dataProperty = dataPropertyAccess.GetDataPropertyBy(dataItem, "default");
                    if (dataProperty != null)
                    {
                        if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, dataProperty!.SchemaId, out var schemaProperty))
                        {
                            dataItem.DataProperties.Find(o => o.SchemaId == schemaProperty!.Id);
                            var editor = GridEditorManager.Instance().GetEditorInstance(schemaProperty!.Id, schemaProperty!.Control!.ControlType);
                            if (editor != null)
                            {
                                
                                editor.Init(dataItem, dataProperty, schemaProperty, MainData);
                                editor.InitDefaultValue();
                                model.Editor = editor;
                            }
                        }


                    }

                }
                
                return model;
            }
            else if (column.Caption == "类型")
            {
                // The type cell shows at most one classifier. constrainingClassifier holds ids
                // split by ";", and the first id that resolves wins. For example, with "a;b",
                // where a is missing and b exists, the list holds only b.
                List<DisplayModel> list=new List<DisplayModel>();
                if (ExtendMethodService.TryGetDataProperty(dataItem,"constrainingClassifier",out var constField))
                {
                    var ids=constField.Value.ToListBySplit(";");
                    if (ids is not null && ids.Length>0)
                    {
                        foreach (var id in ids)
                        {
                            if(DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out var item))
                            {
                                list.Add(new DisplayModel() { DataId = item.Id, Text = item.Value ,Icon=dataItem.SchemaId});
                                // Stopping here keeps later ids, even resolvable ones, out of the
                                // list.
                                break;
                            }
                        }
                    }
                }
                
                
                // This cell is read-only whatever the table's IsReadOnly flag says, because its
                // editor is a readonly multi-element editor.
                var model = new SysCell() { RowId = dataItem.Id, ColumnId = column.Key!};
                var editor = new TableMultiElementReadonlyEditor(true);
                editor.InstantiatedEditor();
                model.Editor = editor;
                editor.InitDefaultValue(list);
                return model;
            }
            

            // Columns other than the three captions above use the base class's cell creation.
            return base.CreateSysCellBy(dataItem, column);
        }
    }

    /// <summary>
    /// The property page that lists, adds and deletes template parameters of the element passed to
    /// Show.
    /// </summary>
    public class UcTemplateParameterViewModel : BasePropertyItemViewModel
    {
        /// <summary>
        /// It is set by Show and ShowTemplateParameter. CreateDataAsync and UpdateTemplateParamete
        /// read it, so neither command should run before Show.
        /// </summary>
        private DataItem MainData = default!;
        ReactiveCommand<Unit, Task> CreateRowCommand { get; set; }
        ReactiveCommand<Unit, Unit> DeleteRowCommand { get; set; }
        public UcTemplateParameterTableViewModel BaseTable { get; set; }
        public UcTemplateParameterViewModel()
        {
            BaseTable = new UcTemplateParameterTableViewModel();
            // The canExecute stream tracks IsReadOnly, so both commands toggle automatically when
            // Show changes the flag.
            CreateRowCommand = ReactiveCommand.Create(CreateDataAsync, this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
            DeleteRowCommand = ReactiveCommand.Create(DeleteData,this.WhenAnyValue(x=>x.IsReadOnly).Select(x=>!x));
           

        }
        /// <summary>
        /// The key under which this property page is identified.
        /// </summary>
        public override string Key => "UcTemplateParameter";
        public override void Show(DataItem dataItem, bool readOnly)
        {
            this.IsReadOnly = readOnly;
            // The flag is copied to the table as well, so that its cells follow the page's
            // read-only state.
            BaseTable.IsReadOnly = readOnly;
            MainData = dataItem;
            ShowTemplateParameter(dataItem, readOnly);
        }

        /// <summary>
        /// Only the first TemplateSignature child is read; when there is none, or the data access
        /// service is unavailable, the table is initialised with an empty list.
        /// </summary>
        public void ShowTemplateParameter(DataItem dataItem, bool readOnly)
        {
            MainData = dataItem;
            List<DataItem> relationItems = new List<DataItem>();
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
            {
                var templateSignatures = dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, CustomizationExtend.ToSchemaId("TemplateSignature"));
                if (templateSignatures?.Count>0)
                {
                    relationItems = dataItemAccess.GetChildDataItemsByGeneralSchemaId(templateSignatures[0].Id, CustomizationExtend.ToSchemaId("ClassifierTemplateParameter"));
                }
               
            }
            BaseTable.InitTable(dataItem, null,null, relationItems);
        }

        /// <summary>
        /// Asks the user for a Classifier and, if one is chosen, builds the parameter structure
        /// under MainData and appends it as a new table row.
        /// </summary>
        private async Task CreateDataAsync()
        {
            ProjectTreeSingleSelectionView view = new ProjectTreeSingleSelectionView( new SingleSelectionViewModel { FilterSchemaIds =
                    new List<string>() {CustomizationExtend.ToSchemaId("Classifier")} });
            view.Title = "选择元素";
            
            // The dialog's owner is the desktop main window; it is null when the application
            // lifetime is not a classic desktop one.
            var result = await view.ShowDialog<string?>((Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
            if (result != null)
            {
                // Begin and End bracket every change below into one command set titled "create
                // model parameter". End also runs when the item lookup fails, but is skipped if an
                // exception is thrown in between.
                WholeCommandService.Instance().BeginTransactionCommandSet("创建模型参数");
                CommonMethod.UseProfileOf(result);
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, result, out var dataItem) 
                    && DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
                {
                    DataItem? templateItem = null;
                    var templateSignature = dataItemAccess.GetChildDataItemsByGeneralSchemaId(MainData.Id, CustomizationExtend.ToSchemaId("TemplateSignature"));
                    // A signature is created on demand: RedefinableTemplateSignature by default,
                    // or a plain TemplateSignature when MainData's schema generalizes from
                    // Operation.
                    if (templateSignature == null||templateSignature.Count==0)
                    {
                        var signatureSchemaId = CustomizationExtend.ToSchemaId("RedefinableTemplateSignature");
                        if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Operation")))
                        {
                            signatureSchemaId = CustomizationExtend.ToSchemaId("TemplateSignature");
                        }
                        templateItem = DataCreationService.GetService<INonRelationalDataCreation>(signatureSchemaId).CreateNew(MainData.Id, "");


                    }
                    else
                    {
                        templateItem = templateSignature[0];
                    }

                    var dataProperty = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("ClassifierTemplateParameter")).CreateNew(templateItem.Id, "");
                    // Storing the chosen id in constrainingClassifier is what the type column
                    // later resolves and displays.
                    dataProperty.TrySetDataPropertyValue("constrainingClassifier", dataItem.Id);
                    // The value item takes the chosen item's schema and is named "T" plus its
                    // value; for example, choosing "Shape" gives "TShape".
                    var valueProperty= DataCreationService.GetService<INonRelationalDataCreation>(dataItem.SchemaId).CreateNew(dataProperty.Id, "");
                    valueProperty.Value = "T" + dataItem.Value;
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(valueProperty);
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataProperty);
                    // The new row is appended directly instead of reloading the whole table.
                    BaseTable.AddRow(dataProperty);




                }

                WholeCommandService.Instance().EndTransactionCommandSet(); 
            }

            
        }

        /// <summary>
        /// Removes the selected row from the table first, then deletes its item from the project
        /// tree and refreshes the diagram inside one transaction.
        /// </summary>
        private void DeleteData()
        {
           var data= BaseTable.DeleteSelectRow();
            if (data != null )
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.DataId, out var dataItem))
                {
                    // The cast requires the row's item to be a DataProperty, whose Value forms the
                    // "delete model" transaction title.
                    WholeCommandService.Instance().BeginTransactionCommandSet("删除模型：" + ((DataProperty)dataItem).Value);
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataItem);
                    // The refresh runs after the tree deletion, so the parameters it re-reads no
                    // longer include the deleted one.
                    UpdateTemplateParamete();
                    WholeCommandService.Instance().EndTransactionCommandSet();


                }
            }
        }

        /// <summary>
        /// Re-reads the parameters of MainData's first TemplateSignature and sends their captions
        /// to the diagram element as a total-parameter update.
        /// </summary>
        private void UpdateTemplateParamete()
        {
            List<DataItem> relationItems = new List<DataItem>();
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
            {
                var templateSignatures = dataItemAccess.GetChildDataItemsByGeneralSchemaId(MainData.Id, CustomizationExtend.ToSchemaId("TemplateSignature"));
                if (templateSignatures?.Count > 0)
                {
                    relationItems = dataItemAccess.GetChildDataItemsByGeneralSchemaId(templateSignatures[0].Id, CustomizationExtend.ToSchemaId("ClassifierTemplateParameter"));
                }

            }
            if(relationItems?.Count > 0)
            {
                List<PropertyItem> propertyItems = new List<PropertyItem>();
                relationItems.ForEach(o =>
                {
                    // Only the caption is filled in; the first two PropertyItem arguments are
                    // empty strings.
                    propertyItems.Add(new PropertyItem("", "", o.GetCaptionOfNode()));
                });
                MainData.RefreshMapElement(MapRefreshFirstType.总参数更新, MapRefreshSecondType.Default,propertyItems.ToArray());
            }
            else
            {
                // With no parameters left, a single empty PropertyItem marked OperType.Delete is
                // sent instead of a caption list.
                MainData.RefreshMapElement(MapRefreshFirstType.总参数更新, MapRefreshSecondType.Default, new PropertyItem[] { new PropertyItem("", "", "", OperType.Delete) });
            }
        }


        
       
    }

    
    
     
}
