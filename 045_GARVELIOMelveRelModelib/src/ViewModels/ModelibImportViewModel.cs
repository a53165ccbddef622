/*
 * Lets the user pick elements of the current work and packages each one as a model-library entry
 * for import. InitData limits the picker to a fixed set of schema ids and loads it. OkCommand then
 * builds ModelibDic, which maps a new ModelibEntity under ParentEntity to a
 * SerializableModelibView. That view holds serializable copies of the chosen item, its qualifying
 * owned data, its diagrams' elements and their data relations, and the window then closes with
 * true, after which the caller can read ModelibDic.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Modelib.Common;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.Modelib.ViewModels
{
    public class ModelibImportViewModel : SysWindow
    {
        /// <summary>
        /// Rebuilt on every Import with one key per selected id that the current work resolves; ids
        /// it cannot find are skipped.
        /// </summary>
        public Dictionary<ModelibEntity, SerializableModelibView> ModelibDic { get; private set; }
        /// <summary>
        /// Must be set before Import, since every new entity takes its OwnerId from it.
        /// </summary>
        public ModelibEntity ParentEntity { get; set; }

        public MultiSelectionViewModel MultiSelection { get; set; }
        public ReactiveCommand<Unit, Unit> OkCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        public TitleViewModel TitleViewModel { get; set; } = new TitleViewModel()
        {
            Title = "模型导入",
            Description = "访问管理可以配置管理员密码、设置登录白名单；内容管理可以导入模型并分组存储。",
            Image = new Bitmap(AssetLoader.Open(new Uri("avares://GARVELIO.MelveRel.Modelib/Assets/Modelib管理.png")))
        };

        public ModelibImportViewModel()
        {
            MultiSelection = new MultiSelectionViewModel();

            // There is no can-execute condition, so importing with nothing selected yields an
            // empty dictionary and still closes with true.
            OkCommand = ReactiveCommand.Create(Import);

            CancelCommand = ReactiveCommand.Create(() =>
            {
                this.CloseWindow(false);
            });
        }

        public void InitData()
        {
            // Eleven schema names are converted to schema ids and assigned before LoadData is
            // called.
            MultiSelection.FilterSchemaIds = new List<string>()
            {
                "Block".ToSchemaId(),
                "ConstraintBlock".ToSchemaId(),
                "InstanceSpecification".ToSchemaId(),
                "Stereotype".ToSchemaId(),
                "Interface".ToSchemaId(),
                "Signal".ToSchemaId(),
                "UseCase".ToSchemaId(),
                "Requirement".ToSchemaId(),
                "StateMachine".ToSchemaId(),
                "Interaction".ToSchemaId(),
                "Activity".ToSchemaId()
            };

            MultiSelection.LoadData();
        }

        public void Import()
        {
            GetModelibKeyValues();

            CloseWindow(true);
        }

        private void GetModelibKeyValues()
        {
            ModelibDic = new Dictionary<ModelibEntity, SerializableModelibView>();
            foreach (string selectedId in MultiSelection.SelectedDataIds)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(selectedId, out DataItem importItem))
                {
                    // Each import gets a fresh GUID as its library id, and the item's schema id
                    // serves as both LibType and ImageKey.
                    ModelibEntity importLibEntity = new ModelibEntity()
                    {
                        Id = Guid.NewGuid().ToString(),
                        Name = importItem.Value,
                        OwnerId = ParentEntity.Id,
                        LibType = importItem.SchemaId,
                        LibKind = ModelibKind.Model,
                        ImageKey = importItem.SchemaId
                    };

                    // The description is copied only when the item has a property with exactly
                    // this name.
                    if (importItem.TryGetDataProperty("To Do", out var desPro))
                    {
                        importLibEntity.Description = desPro.Value;
                    }

                    SerializableModelibView modelibItem = new SerializableModelibView();
                    ModelibDic.Add(importLibEntity, modelibItem);

                    //剥离自身
                    var currentItem = ExtendMethodService.TransformSerializable(importItem);
                    // The copied root is re-parented onto the new library entity, so it sits under
                    // that entry instead of its old owner.
                    currentItem.OwnerId = importLibEntity.Id;
                    modelibItem.DataItems.Add(currentItem);

                    if (SingleApp.Instance().CurrentWork.TryGetAllDataItemsByOwner(selectedId, out var allChildData))
                    {
                        // childIds holds the selected id plus every id returned for its owner, and
                        // a relationship's two ends must both fall in this set.
                        var mapSetIds = new List<string>();
                        var childIds = new List<string>();
                        childIds.Add(selectedId);
                        childIds.AddRange(allChildData.Select(o => o.Id));
                        foreach (var childData in allChildData)
                        {
                            // Diagrams are set aside for a second pass, so their elements are
                            // handled after all data items have been collected.
                            if (childData is MapSetModel)
                            {
                                mapSetIds.Add(childData.Id);
                            }
                            else
                            {
                                if (SchemaExtends.IsRelationShip(SingleApp.Instance().CurrentWork, childData.SchemaId))
                                {
                                    string sourceId = childData.SourceId;
                                    string targetId = childData.TargetId;

                                    // A relationship reaching anything outside that set, such as
                                    // an element elsewhere in the model, is left out.
                                    if (childIds.Contains(sourceId) && childIds.Contains(targetId))
                                    {
                                        modelibItem.DataItems.Add(ExtendMethodService.TransformSerializable(childData));
                                    }
                                }
                                else if (modelibItem.DataItems.Exists(o => o.Id == childData.OwnerId))
                                {
                                    // A plain child is copied only if its owner is already in
                                    // DataItems, so the result depends on the order of
                                    // allChildData; a grandchild listed before its parent is
                                    // skipped.
                                    modelibItem.DataItems.Add(ExtendMethodService.TransformSerializable(childData));
                                }
                            }
                        }

                        //图
                        foreach (string mapSetId in mapSetIds)
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetMapSet(mapSetId, out var mapSet))
                            {
                                // The diagram itself is stored as a data item, and each of its
                                // elements is copied into ElementItems.
                                var mapData = ExtendMethodService.TransformSerializable((DataItem)mapSet);
                                modelibItem.DataItems.Add(mapData);
                                foreach (var item in mapSet.ElementModels.Values.ToList())
                                {
                                    modelibItem.ElementItems.Add(ExtendMethodService.TransformSerializable(item));
                                    // Only the first relation found for an element is considered,
                                    // and it is kept only when its source was copied into
                                    // DataItems; otherwise the element is imported without that
                                    // link.
                                    if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(item.Id, out var dataRelation))
                                    {
                                        if (modelibItem.DataItems.Exists(o => o.Id == dataRelation[0].SourceId))
                                        {
                                            modelibItem.DataRelations.Add(ExtendMethodService.TransformSerializable(dataRelation[0]));
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }


    }
}
