/*
 * Keeps a relation map's filter conditions (context element, relation criteria, element types,
 * scope, removed elements) in step with the stored properties of MainData, and connects the
 * diagram canvas to the property panel, context menus and the undo command service. The
 * node-driven setters resolve tree nodes to DataItems in the current work and update the display
 * text and the backing values. They then write the matching MainData property through
 * RefreshProperty, which wraps the write in one transaction and issues a matrix refresh command.
 * Canvas handlers send selection to the property panel, right clicks to menus built on demand, and
 * renames to the product tree, and they bracket each diagram operation in a named transaction.
 * FillConditionData restores every condition from stored properties and then reloads the map.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.VisualTree;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.GarleRen.Business;
using MelveRel.DiagramMap.GarleRen.Element.Relation;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.DiagramMap.Svg;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using System.Text.Json;
using System.Xml.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Doors;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Property;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.Word;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public partial class RelationMapViewModel : BaseChildViewModel, ITableMatrixOperate
    {
        private void RefreshDataSource()
        {
            // IsPreserveElement runs before the reload so that LoadDataSource sees whatever state
            // it sets.
            IsPreserveElement();
            LoadDataSource();
        }

        public void SetRelationMapContextByNodeData(MTreeNodeEntity nodeEntity)
        {
            // Nothing happens when the node does not resolve to a data item or when it is already
            // the current context, so re-selecting the same node does not reload the map.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, nodeEntity.DataId, out DataItem dataItem) && this._contextValue != dataItem.Id)
            {
                this._contextValue = dataItem.Id;
                this.ContextData = dataItem.Value;
                // The looked-up main item itself is not used here; the check only decides whether
                // the property is written. The reload below runs either way.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, this.MainData.Id, out DataItem mainDataItem))
                {
                    RefreshProperty("contextElement", dataItem.Id);
                }
                this.LoadDataSource();
            }
        }

        /// <summary>
        /// 修改相关判据按钮显示内容
        /// </summary>
        /// <param name="mTreeNodes">包含的treeNode节点</param>
        public void SetRelationByNodeData(List<MTreeNodeEntity> mTreeNodes)
        {
            // A null or empty list leaves the relation criteria untouched. Otherwise the criteria
            // are replaced, not merged, by the relation types found in the nodes.
            if (mTreeNodes != null && mTreeNodes.Count > 0)
            {
                List<RelationLineItem> relationLineItems = new List<RelationLineItem>();
                foreach (var mTreeNode in mTreeNodes)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, mTreeNode.DataId, out DataItem dataItem))
                    {
                        // Only nodes whose data is a relation count. Each one is mapped through
                        // its customization to the first schema in CustomizationTarget.
                        if (ExtendMethodService.GetDataType(dataItem) == EnumDataType.Relation)
                        {
                            if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out CustomizationItem customItem))
                            {
                                string schemaId = customItem.CustomizationTarget[0];
                                // The list is deduplicated by schema id. For example, three nodes
                                // where two share one relation customization give two line items,
                                // and RelationData becomes "CapA;CapB".
                                if (!relationLineItems.Select(o => o.Id).Contains(schemaId))
                                {
                                    SchemaDataItem? schemaDataItem = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == schemaId);
                                    if (schemaDataItem != null)
                                    {
                                        // Every generated line uses fixed defaults:
                                        // source-to-target direction, black, width 1, a default
                                        // dash style, and applied.
                                        RelationLineItem relationLineItem = new RelationLineItem()
                                        {
                                            Id = schemaDataItem.Id,
                                            SchemaId = customItem.Id,
                                            Caption = customItem.Caption,
                                            IsApply = true,
                                            Direction = "源到目标",
                                            LineColor = Colors.Black,
                                            LineWidth = 1,
                                            LineDashStyle = new DashStyle(),
                                            ClassicName = "关系"
                                        };
                                        relationLineItems.Add(relationLineItem);
                                    }
                                }
                            }
                        }
                    }
                }
                // The display text, the cached specification list and the stored JSON property are
                // updated together, and only when at least one relation type was found.
                if (relationLineItems.Count > 0)
                {
                    List<callExpressionSpecification> callExpressionSpecifications = GARVELIO.MelveRel.DataService.CallExpressionSpecDataService.Instance().RelationLineItem2CallExpressionDatas(relationLineItems);
                    this.RelationData = string.Join(";", relationLineItems.Select(o => o.Caption));
                    _relationDataValue = callExpressionSpecifications;
                    RefreshProperty("relationCriterion", JsonConvert.SerializeObject(callExpressionSpecifications));
                }
            }
        }

        /// <summary>
        /// 修改元素类型按钮显示内容
        /// </summary>
        public void SetElementTypeByNodeData(List<MTreeNodeEntity> nodes)
        {
            // Element types are merged into ElementTypeDic, keyed by schema id, so keys already
            // present are skipped and existing entries are kept.
            if (nodes != null && nodes.Count > 0)
            {
                foreach (MTreeNodeEntity nodeEntity in nodes)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, nodeEntity.DataId, out DataItem dataItem))
                    {
                        if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, dataItem.SchemaId, out CustomizationItem customItem))
                        {
                            string schemaId = customItem.CustomizationTarget[0];
                            if (!ElementTypeDic.ContainsKey(schemaId))
                            {
                                SchemaDataItem? schemaDataItem = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == schemaId);
                                if (schemaDataItem != null)
                                {
                                    ElementTypeDic[schemaDataItem.Id] = schemaDataItem.Name;
                                    // ElementType gets caption plus ";" for each new type, so it
                                    // ends with a separator. For example, "" followed by Block and
                                    // Port becomes "Block;Port;".
                                    this.ElementType += customItem.Caption + ";";
                                }
                            }
                        }
                    }
                }
                // The stored property holds the schema ids, not the captions. It is written even
                // when no new type was added, as long as the list was non-empty and MainData
                // resolves.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, this.MainData.Id, out DataItem mainDataItem))
                {
                    RefreshProperty("elementTypes", string.Join(";", ElementTypeDic.Keys));
                }
            }
        }

        public void SetRangeByNodeData(List<MTreeNodeEntity> nodes)
        {
            if (nodes != null && nodes.Count > 0)
            {
                // oldIds and oldValues are expected to stay index-aligned, one display value per
                // stored id, because both are rebuilt and joined in the same order.
                List<string> oldIds = new List<string>();
                List<string> oldValues = new List<string>();
                if (!string.IsNullOrEmpty(this._rangeValue))
                {
                    oldIds = this._rangeValue.ToListBySplit(';').ToList();
                }
                if (!string.IsNullOrEmpty(this._range))
                {
                    oldValues = this._range.ToListBySplit(';').ToList();
                }
                foreach (MTreeNodeEntity nodeEntity in nodes)
                {
                    // Nodes whose id is already in the scope are skipped. For example, a scope of
                    // "a;b" plus nodes b and c becomes "a;b;c", with one new display value
                    // appended.
                    if (!oldIds.Contains(nodeEntity.DataId) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, nodeEntity.DataId, out DataItem dataItem))
                    {
                        oldIds.Add(dataItem.Id);
                        // RangeDic holds the node caption, while Range holds the raw Value (a relation its
                        // relation caption, as SetBtnRangeData shows it).
                        RangeDic[dataItem.Id] = dataItem.GetCaptionOfNode();
                        oldValues.Add(dataItem.GetDataType() == EnumDataType.Relation ? dataItem.GetRelationNodeCaption() : dataItem.Value);
                    }
                }
                // _rangeValue keeps the ids that are persisted as "scope". Range keeps the
                // matching display text.
                this._rangeValue = string.Join(";", oldIds);
                this.Range = string.Join(";", oldValues);
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, this.MainData.Id, out DataItem mainDataItem))
                {
                    RefreshProperty("scope", this._rangeValue);
                }
            }
        }

        private void btnSure_Click(object sender, EventArgs e)
        {
            // Both the in-memory removal list and the stored property are cleared before
            // reloading, so the reload starts with no removed elements. The property is written
            // directly, not through RefreshProperty, so no transaction or editability check
            // applies.
            _removeItems.Clear();
            ExtendMethodService.TrySetDataPropertyValue(this.MainData, "removedElements", "");
            LoadDataSource();
        }

        /// <summary>
        /// Does nothing when the map is not editable. Otherwise the property write, the
        /// property-grid refresh and the matrix refresh command are grouped into one "属性修改"
        /// transaction.
        /// </summary>
        public void RefreshProperty(string propertyName, string newValue)
        {
            if (!isEditable)
            {
                return;
            }
            // The lookup is only needed for the property's SchemaId. When the property does not
            // exist, the value is still set, but the grid row is not refreshed and the refresh
            // command gets a null schema id.
            DataProperty? property = null;
            if (ExtendMethodService.TryGetDataProperty(this.MainData, propertyName, out property))
            {
                var oldValue = property.Value;
            }
            WholeCommandService.Instance().BeginTransactionCommandSet("属性修改");
            ExtendMethodService.TrySetDataPropertyValue(this.MainData, propertyName, newValue);
            if (property != null)
            {
                GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(property.SchemaId);
            }
            BusinessCommandService.Instance().ExecuteCommand(new MatrixRefreshConditionCommand(this.MainData, property?.SchemaId));
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        /// <summary>
        /// Sets a property and returns a PropertyInfo with its old and new values, without opening
        /// a transaction of its own. It returns null when the map is read-only, when the property
        /// does not exist, or when the value is unchanged.
        /// </summary>
        private GARVELIO.MelveRel.Command.PropertyInfo GetPropertyInfo(string propertyName, string newValue)
        {
            if (!isEditable)
            {
                return null;
            }
            string oldValue = null;
            DataProperty? property;
            if (ExtendMethodService.TryGetDataProperty(this.MainData, propertyName, out property))
            {
                oldValue = property.Value;
            }
            if (property == null || oldValue == newValue)
            {
                return null;
            }
            // The value is written by schema id, because the property was already resolved above.
            ExtendMethodService.TrySetDataPropertyValueBy(this.MainData, property.SchemaId, newValue);
            GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(property.SchemaId);
            return new GARVELIO.MelveRel.Command.PropertyInfo(property, oldValue, newValue);
        }

        /// <summary>
        /// Each call adds another subscription for every handler, so calling it more than once
        /// would make each event run its handler several times.
        /// </summary>
        private void InitCanvasEvent()
        {
            relationDiagram.DiagramID = this.MainData.Id;
            relationDiagram.ShowGrid = false;
            relationDiagram.ShowBorder = false;
            this.relationDiagram.SelectedElement += RelationDiagram_SelectedElement;
            this.relationDiagram.GetEditType += RelationDiagram_GetEditType;
            this.relationDiagram.NameChanged += RelationDiagram_NameChanged;
            this.relationDiagram.DeletingElement += RelationDiagram_DeletingElement;
            this.relationDiagram.DisplayHeight = 800;
            this.relationDiagram.DisplayWidth = 1000;
            this.relationDiagram.ZoomChanged += RelationDiagram_ZoomChanged;
            this.relationDiagram.CommandTrigger += RelationDiagram_CommandTrigger;
            this.relationDiagram.OperStartNotfiy += RelationDiagram_OperStartNotfiy;
            this.relationDiagram.OperEndNotfiy += RelationDiagram_OperEndNotfiy;
        }

        private void RelationDiagram_SelectedElement(IElement[] eles, bool? isLeft)
        {
            // A null isLeft counts as not left, so it takes the right-click path and opens a menu.
            var isLeftBtnDown = isLeft == true;
            if (eles != null && eles.Any())
            {
                // Only the first selected element drives the property panel and the menu. An
                // element without a business id, or whose id does not resolve, shows no property
                // change.
                var ele = eles[0];
                if (!string.IsNullOrEmpty(ele.BusinessID) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ele.BusinessID, out DataItem dataItem))
                {
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataItem);
                }
                if (!isLeftBtnDown)//右键单击
                {
                    this.RelationDiagram_GetMenu(eles);
                }
            }
            else
            {
                // An empty selection means the bare canvas was clicked, so the map's own MainData
                // is shown and the right-click menu is the canvas menu.
                GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(this.MainData);
                if (!isLeftBtnDown)
                {
                    this.RelationDiagram_GetMenu(Array.Empty<IElement>());
                }
            }
        }


        private void RelationDiagram_GetMenu(IElement[] mapElems)
        {
            //移除当前菜单
            if (CurrentContextMenu != null && CurrentContextMenu.IsOpen)
            {
                CurrentContextMenu.Close();
            }

            if (mapElems != null && mapElems.Length > 0)
            {
                var element = mapElems[0];
                MapElementMenu(element);
            }
            else
            {
                CanvasMenu();
            }
        }

        /// <summary>
        /// A new menu is built on every right click, so the enabled state of the locate items is
        /// worked out fresh from the current tree.
        /// </summary>
        private void CanvasMenu()
        {
            CurrentContextMenu = new ContextMenu();

            MenuItem menuproperty = new MenuItem
            {
                Header = "属性",
                Icon = new Image { Source = new Bitmap("Images/Assets/属性.png") },
                Command = ReactiveCommand.Create(() =>
                {
                    GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(MainData, PropertyTabType.BasicProperty);
                })
            };
            CurrentContextMenu.Items.Add(menuproperty);
            CurrentContextMenu.Items.Add(new Separator());

            MenuItem menuProductFind = new MenuItem();
            menuProductFind.Header = "在工程模型中定位";
            menuProductFind.Icon = new Image { Source = new Bitmap("Images/Assets/工程模型.png") };
            menuProductFind.Command = ReactiveCommand.Create(() =>
            {
                var service = ProductTreeServiceProxyer.Instance();
                // "Central" and "Diagram" select which tree FixPositionTreeNode locates MainData
                // in.
                service.FixPositionTreeNode(MainData.Id, "Central");
            });
            CurrentContextMenu.Items.Add(menuProductFind);
            var moveItem = new MenuItem();
            moveItem.Header = "在图表模型中定位";
            moveItem.Icon = new Image { Source = new Bitmap("Images/Assets/图表模型.png") };
            moveItem.Command = ReactiveCommand.Create(() =>
            {
                var service = ProductTreeServiceProxyer.Instance();
                service.FixPositionTreeNode(MainData.Id, "Diagram");
            });
            // Locating in the diagram tree is only enabled when MainData has a node there.
            moveItem.IsEnabled = ProductTreeServiceProxyer.Instance().IsExistTreeNode(MainData?.Id, "Diagram");
            CurrentContextMenu.Items.Add(moveItem);

            CurrentContextMenu.PlacementTarget = this.relationDiagram;
            CurrentContextMenu.Placement = PlacementMode.Pointer;
            CurrentContextMenu.Open(this.relationDiagram);
        }

        private void MapElementMenu(IElement mapElement)
        {
            // When the element's business id does not resolve, no menu is shown. Because the
            // earlier menu was already closed, the right click then shows nothing.
            if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, mapElement.BusinessID, out var dataItem))
            {
                return;
            }
            CurrentContextMenu = new ContextMenu();

            MenuItem menuproperty = new MenuItem
            {
                Header = "属性",
                Icon = new Image { Source = new Bitmap("Images/Assets/属性.png") },
                Command = ReactiveCommand.Create(() =>
                {
                    GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(dataItem, PropertyTabType.BasicProperty);
                })
            };
            MenuItem menuProductFind = new MenuItem
            {
                Header = "在工程模型中定位",
                Icon = new Image { Source = new Bitmap("Images/Assets/工程模型.png") },
                Command = ReactiveCommand.Create(() =>
                {
                    var service = ProductTreeServiceProxyer.Instance();
                    service.FixPositionTreeNode(dataItem.Id, "Central");
                })
            };
            var moveItem = new MenuItem
            {
                Header = "在图表模型中定位",
                Icon = new Image { Source = new Bitmap("Images/Assets/图表模型.png") },
                IsEnabled = ProductTreeServiceProxyer.Instance().IsExistTreeNode(dataItem?.Id, "Diagram"),
                Command = ReactiveCommand.Create(() =>
                {
                    var service = ProductTreeServiceProxyer.Instance();
                    service.FixPositionTreeNode(dataItem.Id, "Diagram");
                })
            };
            MenuItem menuDelFromView = new MenuItem();
            menuDelFromView.Header = "从视图移除";
            menuDelFromView.Icon = new Image { Source = new Bitmap("Images/Assets/op_从视图删除.png") };
            // Removing from the view is disabled when the diagram is read-only. It runs inside one
            // "删除图元" transaction so it can be undone as a single step.
            menuDelFromView.IsEnabled = relationDiagram.PermissionType != PermissionType.ReadonlyShowAll;
            menuDelFromView.Command = ReactiveCommand.Create(() =>
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("删除图元");
                RemoveFromView();
                WholeCommandService.Instance().EndTransactionCommandSet("");
            });
            MenuItem menuDelFromModel = new MenuItem();
            menuDelFromModel.Header = "从模型删除";
            menuDelFromModel.Icon = new Image { Source = new Bitmap("Images/Assets/op_从模型删除.png") };
            menuDelFromModel.Command = ReactiveCommand.Create(() =>
            {
                DeleteFromModel();
            });
            CurrentContextMenu.Items.Add(menuproperty);
            CurrentContextMenu.Items.Add(new Separator());
            CurrentContextMenu.Items.Add(menuProductFind);
            CurrentContextMenu.Items.Add(moveItem);
            CurrentContextMenu.Items.Add(new Separator());
            CurrentContextMenu.Items.Add(menuDelFromView);
            CurrentContextMenu.Items.Add(menuDelFromModel);

            CurrentContextMenu.PlacementTarget = this.relationDiagram;
            CurrentContextMenu.Placement = PlacementMode.Pointer;
            CurrentContextMenu.Open(this.relationDiagram);
        }

        private void RelationDiagram_DeletingElement(ElementArgs obj)
        {
            // Only RelationNode elements are recorded. Each one is marked through
            // _relationBusiness before its removal is recorded.
            if (obj.Elements.Length == 0)
            {
                return;
            }
            List<string> titles = new List<string>();
            foreach (var element in obj.Elements)
            {
                if (element is RelationNode relationNode)
                {
                    this._relationBusiness.SetExistChildNodeMarkWhenDeletingNode(element);
                    string text = UpdateRemovedElements(relationNode);
                    if (!string.IsNullOrEmpty(text))
                    {
                        titles.Add(text);
                    }
                }
            }
            // The removed-elements JSON is persisted only when at least one node produced a title.
            // GetPropertyInfo skips the write if the map is read-only or the JSON is unchanged.
            if (titles.Count > 0)
            {
                GetPropertyInfo("removedElements", JsonConvert.SerializeObject(_removedElements));
            }
        }

        private void RelationDiagram_NameChanged(IElement element)
        {
            // Elements without a business id, such as ones not bound to model data, are ignored.
            if (string.IsNullOrEmpty(element.BusinessID))
            {
                return;
            }
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, element.BusinessID, out DataItem dataItem))
            {
                // Only a real change is applied. The new name is written to the data item and the
                // product tree, and then pushed as a caption to every diagram element bound to the
                // same item, so duplicates on the map stay consistent.
                if (dataItem.Value != element.Name)
                {
                    dataItem.Value = element.Name;
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                    List<IElement> relationNodes = relationDiagram.GetAllElement(false).FindAll(o => o.BusinessID == dataItem.Id);
                    foreach (var relationNode in relationNodes)
                    {
                        relationDiagram.TriggerTextChanged(relationNode, dataItem.GetCaptionOfNode());
                    }
                }
            }
        }

        private bool RelationDiagram_GetEditType(IElement element)
        {
            // Every element is reported as editable. Read-only behaviour comes from
            // PermissionType, set in SetButtonEnable.
            return true;
        }

        private void RelationDiagram_CommandTrigger(ICommand obj)
        {
            // Diagram commands are only collected while the command service is not IsDoing and no
            // load is in progress, so changes made by loading are not recorded.
            if (WholeCommandService.Instance().IsDoing == false && !isLoading)
            {
                WholeCommandService.Instance().MapCommands.Add(obj);
            }
        }

        private void RelationDiagram_ZoomChanged(double obj)
        {
            GlobalInterfaceController.Instance().BottomMenuOperate.ResetScaling(obj);
        }

        private void RelationDiagram_OperStartNotfiy()
        {
            // Together with OperEndNotfiy, this brackets one diagram operation in a transaction,
            // so every begin here needs a matching end. Resetting first discards leftover command
            // state.
            WholeCommandService.Instance().CommandResetting();
            WholeCommandService.Instance().BeginTransactionCommandSet("");
        }

        private void RelationDiagram_OperEndNotfiy(TriggerBusinessOperType operType)
        {
            string txt = "";
            // The transaction is named after the operation type, and any unlisted type falls back
            // to "修改图元".
            switch (operType)
            {
                case TriggerBusinessOperType.Draw: txt = "插入图元"; break;
                case TriggerBusinessOperType.Delete: txt = "删除图元"; break;
                case TriggerBusinessOperType.PointMove: txt = "线端改变"; break;
                case TriggerBusinessOperType.ElementMove: txt = "图元移动"; break;
                case TriggerBusinessOperType.NameChanged: txt = "名称修改"; break;
                case TriggerBusinessOperType.TxtElementModify: txt = "文本修改"; break;
                case TriggerBusinessOperType.ElementPaste: txt = "图元复制"; break;
                default: txt = "修改图元"; break;
            }
            WholeCommandService.Instance().EndTransactionCommandSet(txt);
        }

        private void SetButtonEnable()
        {
            // The diagram's permission follows isEditable: read/write when editable, otherwise
            // read-only with everything still displayed.
            relationDiagram.PermissionType = this.isEditable  
                ? PermissionType.ReadWrite 
                : PermissionType.ReadonlyShowAll;
        }

        private void FillConditionData()
        {
            // Each condition is restored from MainData's stored properties into the UI state
            // before the single LoadDataSource call at the end, so the load sees every condition.
            this.SetContextElement();
            this.SetBtnRelationData();
            this.SetBtnElementTypeData();
            this.SetBtnRangeDataEx();
            this.SetCriteriaAndElementTypeDisplay();
            this.SetBtnHideSetAreaData();
            this.SetShowCondition();
            this.SetShowLegend();
            this.SetDepth();
            // Each toolbar toggle is read from its stored property, and the result is kept in the
            // matching flag field.
            this._isCutElementNames = this.SetShowToolStrip("cutElementNames", menuCutElementNames);
            this._isShowAppliedStereotypes = this.SetShowToolStrip("showAppliedStereotypes", menuShowAppliedStereotypes);
            this._isShowElementNumbers = this.SetShowToolStrip("showElementNumbers", menuShowElementNumbers);
            this._isShowParameters = this.SetShowToolStrip("showParameters", menuShowParameters);
            this.SetLayout();
            this.SetIncludeSubtypes();
            this.SetExpandedElements();
            this.SetSuppressedElements();
            this.SetRemovedElements();
            this.LoadDataSource();
        }
    }
}
