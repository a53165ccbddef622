/*
 * Builds the rows of a tag property grid for one data item and shows them as a grouped or
 * name-sorted DataGridCollectionView. Show stores the item and the read-only flag.
 * GetDataItemSchemaProperty then matches the item's data properties against its schema properties
 * and creates one GridEditor for each visible, typed property. The editor list is kept in
 * tempDataSource so Sort can reorder it. The sort flag carries over between Show calls and decides
 * whether rows are grouped by each editor's Group text.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Threading;
using GARVELIOInterface = GARVELIO.MelveRel.Interface;
using GARVELIOInterfaceAccess = GARVELIO.MelveRel.Interface.DataAccess;
using MelveRel.DiagramMap.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive;
using GARVELIO.MelveRel.Property.Editors;
using Avalonia.Collections;
using ReactiveUI;

namespace GARVELIO.MelveRel.Property.ViewModels
{
    public class TagsViewModel : GARVELIOInterface.ViewModelBase
    {
        /// <summary>
        /// Item from the last Show call with a non-null value; a null call leaves it in place.
        /// </summary>
        DataItem MainData;
        GARVELIOInterfaceAccess.ICustomizationAccess customizationAccess;
        private List<GridEditor> tempDataSource;
        private DataGridCollectionView datasource;
        public DataGridCollectionView DataSource
        {
            get { return datasource; }
            set { this.RaiseAndSetIfChanged<TagsViewModel, DataGridCollectionView>(ref datasource, value, "DataSource"); }
        }
        private bool isVisible;
        public bool IsVisible
        {
            get { return isVisible; }
            set { this.RaiseAndSetIfChanged<TagsViewModel, bool>(ref isVisible, value, "IsVisible"); }
        }
        /// <summary>
        /// Plain property with no change notification. GetDataItemSchemaProperty reads it when
        /// setting each editor's ReadOnly, so it must be set before editors are built, as Show
        /// does.
        /// </summary>
        public bool IsReadOnly { get; set; }

        private bool isSortAZ;
        /// <summary>
        /// Backs isSortAZ, which Show also reads, so the sort choice carries over to the next item
        /// shown.
        /// </summary>
        public bool SortSelected
        {
            get { return isSortAZ; }
            set { this.RaiseAndSetIfChanged<TagsViewModel, bool>(ref isSortAZ, value, "SortSelected"); }
        }
        public ReactiveCommand<Unit, Unit> SortCommand { get; set; }

        public TagsViewModel()
        {
            // Sort reads SortSelected when it runs, so the command acts on the flag's current
            // value rather than toggling it.
            SortCommand = ReactiveCommand.Create(this.Sort);
        }
        public void Show(DataItem dataItem, bool readOnly)
        {
            this.IsReadOnly = readOnly;
            // A null item only hides the panel; DataSource, tempDataSource and MainData keep their
            // previous values.
            if (dataItem != null)
            {
                this.MainData = dataItem;
                IsVisible = true;
                tempDataSource = this.GetDataItemSchemaProperty();
                DataSource = new DataGridCollectionView(tempDataSource);

                // Unsorted mode groups rows by each editor's Group value, so all properties with
                // MarkId X fall under "Tags «X»".
                if (isSortAZ == false)
                {
                    DataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
                }
                else
                {
                    DataSource.GroupDescriptions.Clear();
                }

            }
            else
            {
                IsVisible = false;
            }
        }

        /// <summary>
        /// Returns an empty list when the item has no actual schema properties or when no candidate
        /// qualifies.
        /// </summary>
        private List<GridEditor> GetDataItemSchemaProperty()
        {
            List<GridEditor> gridEditors = new List<GridEditor>();
            // Candidates are the properties in Normal state. Only when there are none does the
            // fallback below look at the rest.
            List<DataProperty> DataPropertyArray = MainData.DataProperties.FindAll(o => o.State == DataPropertyState.Normal);
            if (DataPropertyArray.Count == 0)
            {
                // Fallback for items whose schema is outside the common domain: take the
                // properties whose schema property's owner, looked up in the common domain only,
                // has Project or Global origin.
                SchemaOrigin schemaOriginType = SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, MainData.SchemaId);
                if (schemaOriginType != SchemaOrigin.Common)
                {
                    foreach (var property in MainData.DataProperties)
                    {
                        SchemaPropertyItem schemaProperty;
                        if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, property.SchemaId, out schemaProperty) == true)
                        {
                            SchemaDataItem schemaDataItem;
                            if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, schemaProperty.OwnerId, out schemaDataItem, SchemaOrigin.Common) == true)//只判断公域
                            {
                                if (schemaDataItem != null)
                                {
                                    SchemaDataItem item = schemaDataItem;
                                    if (item.Origin == (int)SchemaOrigin.Project || item.Origin == (int)SchemaOrigin.Global)
                                    {
                                        DataPropertyArray.Add(property);
                                    }
                                }

                            }
                        }
                    }
                }
            }

            List<SchemaPropertyItem> schemaList;
            // Candidates are matched against the actual schema of this item's Id; a candidate
            // whose SchemaId is not in that list is dropped.
            if (SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, MainData.Id, out schemaList))
            {
                foreach (DataProperty dataProperty in DataPropertyArray)
                {
                    SchemaPropertyItem schemaProperty = schemaList.Find(o =>
                    {
                        return o.Id == dataProperty.SchemaId;
                    });
                    if (schemaProperty != null)
                    {
                        // Hidden properties (DockType.None) and properties with no control type
                        // get no editor but stay in the data.
                        if (schemaProperty.Control.Visblity != DockType.None && !string.IsNullOrEmpty(schemaProperty.Control.ControlType))
                        {
                            string data = dataProperty?.Value;

                            GridEditor gridEditor = GridEditorManager.Instance().GetEditorInstance(schemaProperty.Id, schemaProperty.Control.ControlType, "tag");
                            if (gridEditor != null)
                            {
                                gridEditor.Group = "Tags «" + schemaProperty.MarkId + "»";
                                gridEditor.Init(MainData, dataProperty, schemaProperty);
                                // A read-only Show overrides every editor; otherwise the schema
                                // control's own flag applies.
                                if (this.IsReadOnly == true)
                                {
                                    gridEditor.ReadOnly = true;
                                }
                                else
                                {
                                    gridEditor.ReadOnly = schemaProperty.Control.IsReadOnly;
                                }

                                gridEditor.InitDefaultValue();
                                gridEditors.Add(gridEditor);
                            }
                        }
                    }
                    else
                    {
                        // Removes the property from the item itself, not only from the grid. The
                        // loop walks DataPropertyArray rather than MainData.DataProperties, so
                        // this does not disturb the iteration.
                        MainData.DataProperties.Remove(dataProperty);
                    }
                }
            }
            return gridEditors;
        }

        /// <summary>
        /// Needs an earlier Show with a non-null item, since it uses tempDataSource and MainData.
        /// Sorted mode orders the current editors by Name with culture-sensitive CompareTo and
        /// shows them ungrouped. Turning sorting off rebuilds fresh editors from MainData, which
        /// brings back data order and grouping.
        /// </summary>
        private void Sort()
        {
            if (SortSelected==true)
            {
                tempDataSource.Sort(delegate (GridEditor a, GridEditor b) {
                    return a.Name.CompareTo(b.Name); ;
                });
                DataSource = new DataGridCollectionView(tempDataSource);
                DataSource.GroupDescriptions.Clear();
            }
            else
            {
                tempDataSource = this.GetDataItemSchemaProperty();
                DataSource = new DataGridCollectionView(tempDataSource);
                DataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
            }
        }
    }
}
