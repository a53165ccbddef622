/*
 * Builds the tab list for an element's specification window. Custom groups come first, each with a
 * UcPartialPropertyViewModel holding its PropertyGroup, followed by the built-in groups whose
 * meta-class filter the element's schema passes. Built-in view models are found by class name
 * through reflection, so a name with no matching type drops that tab. Nothing is cached, so each
 * call returns a new list with new view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Property.Models;

namespace GARVELIO.MelveRel.Property.PropertyGroups
{
    /// <summary>
    /// 规格窗口的属性分组：先是元素自定义项里标明在规格窗口显示的属性分组（UcPartialProperty），
    /// 再是按元素种类给出的内置分组。每次调用都新建各分组的视图模型。
    /// </summary>
    public class PropertyGroupManager
    {
        private static PropertyGroupManager _instance;

        public static PropertyGroupManager Instance()
        {
            if (_instance == null)
            {
                _instance = new PropertyGroupManager();
            }
            return _instance;
        }

        /// <summary>
        /// 内置分组：标题、视图模型类名（本程序集 PropertyGroups.PropertyViewModels 下）、适用的元类（空为所有元素）
        /// </summary>
        private static readonly List<(string Caption, string ViewModel, string[] MetaClasses)> BuiltInGroups = new()
        {
            (PropertyGroupConst.Documentation, "UcDocumentationViewModel", Array.Empty<string>()),
            (PropertyGroupConst.Hyperlink, "UcHyperlinkViewModel", Array.Empty<string>()),
            (PropertyGroupConst.Attributes, "UcAttributesViewModel", new[] { "Classifier" }),
            (PropertyGroupConst.Slot, "UcSlotTabViewModel", new[] { "InstanceSpecification" }),
            (PropertyGroupConst.InnerElements, "UcInnerElementsViewModel", new[] { "Namespace" }),
            (PropertyGroupConst.Connectors, "UcConnectorsViewModel", new[] { "ConnectableElement", "Lifeline" }),
            (PropertyGroupConst.InternalTransitions, "UcInternalTransitionsViewModel", new[] { "State" }),
            (PropertyGroupConst.DeployedArtifacts, "UcDeployedArtifactsViewModel", new[] { "DeploymentTarget" }),
            (PropertyGroupConst.ConveyedInformation, "UcConveyedInformationViewModel", new[] { "InformationFlow" }),
            (PropertyGroupConst.ItemFlow, "UcItemFlowViewModel", new[] { "Connector", "ActivityEdge", "Message" }),
            (PropertyGroupConst.TemplateParameter, "UcTemplateParameterViewModel", new[] { "Classifier", "Operation" }),
            (PropertyGroupConst.Instances, "UcInstancesViewModel", new[] { "Classifier" }),
            (PropertyGroupConst.Constraints, "UcConstraintsViewModel", Array.Empty<string>()),
            (PropertyGroupConst.Relation, "UcRelationViewModel", Array.Empty<string>()),
        };

        /// <summary>
        /// A null item gives an empty list. An element whose schema comes from none of the listed
        /// meta classes gets only Documentation, Hyperlink, Constraints and Relation, after any
        /// custom groups.
        /// </summary>
        public List<PropertyGroupItem> GetPropertyGroupItems(DataItem dataItem)
        {
            List<PropertyGroupItem> items = new List<PropertyGroupItem>();
            if (dataItem == null)
            {
                return items;
            }
            // Custom groups need an open work and a customization item for the element's schema;
            // without either, only built-in groups are returned.
            if (SingleApp.Instance().CurrentWork != null
                && SingleApp.Instance().CurrentWork.TryGetCustomizationItem(dataItem.SchemaId, out CustomizationItem customizationItem)
                && customizationItem?.PropertyGroups != null)
            {
                // Only groups flagged to show in the element specification become tabs, and they
                // keep the customization item's order.
                foreach (PropertyGroup group in customizationItem.PropertyGroups.Where(o => o.ShowGroupInElementSpecification))
                {
                    // Title falls back to the group id when no title bar name is set, while
                    // Caption always holds the id.
                    string title = string.IsNullOrEmpty(group.TitleBarName) ? group.Id : group.TitleBarName;
                    var viewModel = new PropertyViewModels.UcPartialPropertyViewModel { Title = title, Additional = group };
                    // The PropertyGroup goes into Additional on both the item and its view model.
                    items.Add(new PropertyGroupItem { Caption = group.Id, Title = title, Description = group.TitleBarDescription, Additional = group, BandingViewModel = viewModel });
                }
            }
            foreach (var group in BuiltInGroups)
            {
                // An empty meta-class list applies to every element. Otherwise the schema must
                // generalize from at least one listed meta class; for example, ItemFlow needs a
                // Connector, ActivityEdge or Message.
                if (group.MetaClasses.Length > 0 && !group.MetaClasses.Any(o => dataItem.SchemaId.IsGeneralizationFrom(o.ToSchemaId())))
                {
                    continue;
                }
                // 视图模型类按名称取自本程序集
                Type type = typeof(PropertyGroupManager).Assembly.GetType("GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels." + group.ViewModel);
                // An unresolved class name skips the group instead of throwing.
                if (type == null)
                {
                    continue;
                }
                // The cast needs each built-in view model class to be a BasePropertyItemViewModel
                // with a public parameterless constructor.
                var viewModel = (BasePropertyItemViewModel)Activator.CreateInstance(type);
                viewModel.Title = group.Caption;
                // Built-in groups use the caption as title, with an empty description and no
                // Additional value.
                items.Add(new PropertyGroupItem { Caption = group.Caption, Title = group.Caption, Description = string.Empty, BandingViewModel = viewModel });
            }
            return items;
        }
    }
}
