/*
 * Redirects port creation from a toolbutton onto the type of the property or port it is dropped
 * on. When that owner has no resolvable type, a type element is created first and attached to the
 * owner. The binding element types registered for the owner's schema decide which kind of type to
 * create. After the toolbutton creation, flow ports get a style update on their diagram element,
 * and the tree node is marked as added.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.DataService;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.DataAccess;
using MelveRel.DiagramMap.Core.Common;
using GARVELIO.MelveRel.DataCreation;

/// <summary>
/// 此实现类用于端口数据对象创建之用，文件创建时间为: 202502110939, 文件最后更新时间为: 2025年2月11日9时39分
/// <about>
/// 此实现类用于端口数据对象创建之用，文件创建时间为: 202502110939, 文件最后更新时间为: 2025年2月11日9时39分
/// </about>
/// </summary>
namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    /// <summary>
    /// 端口创建
    /// </summary>
	public partial class PortCreation : NonRelationalDataCreation
	{
        /// <summary>
        /// 从工具按钮创建后置方法，此方法作用是在创建图元后时调用
        /// </summary>
        /// <param name="ownerId">所属的容器ID</param>
        /// <param name="toolBarButton">工具条信息</param>
        /// <param name="additionalSters">附加的参数信息，用于数据创建时的一部分属性值的设置</param>
        /// <returns>创建的数据对象</returns>
        public override DataItem CreateNewByToolbutton(string ownerId, ToolBarButton toolBarButton, params string[] additionalSters)
        {
            // Redirection applies only when the owner resolves, is a Property or Port, and a
            // property-access service is available. Otherwise the port is created under ownerId
            // unchanged.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerId, out DataItem ownerData))
            if (CustomizationExtend.IsGeneralizationFrom(ownerData.SchemaId, CustomizationExtend.ToSchemaId("Property")) || CustomizationExtend.IsGeneralizationFrom(ownerData.SchemaId, CustomizationExtend.ToSchemaId("Port")))
            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess dataPropertyAccess) == true)
            {
                string createNewDatId = string.Empty;

                DataProperty refTypeProperty = dataPropertyAccess.GetDataPropertyBy(ownerData, "type");
                // A null or dangling "type" value fails this lookup and sends control to the
                // branch that creates a new type.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, refTypeProperty?.Value, out DataItem refTypeData))
                {
                    createNewDatId = refTypeData.Id;
                }
                else
                {
                    // A new type can only be placed when the owner's own parent resolves, because
                    // the new type's owner is derived from it.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerData.OwnerId, out DataItem ownerParent) == true)
                    if(DataAccessService.GetProxy().GetService<ICustomizationAccess>(out ICustomizationAccess customizationAccess) == true)
                    {
                        string bindingSchemaId = string.Empty;
                        List<CustomizationItem> bindingTypes = customizationAccess.GetBindingElementType(ownerData.SchemaId);
                        // A single binding type is used directly. With several, the one whose Id
                        // equals the parent's SchemaId is preferred, then the first in the same
                        // domain model as the parent.
                        if (bindingTypes.Count == 1)
                        {
                            bindingSchemaId = bindingTypes[0].Id;
                        }
                        else
                        {
                            // With zero binding types, Find returns null and the loop adds
                            // nothing, so bindingSchemaId stays empty and no type is created.
                            bindingSchemaId = bindingTypes.Find(o => o.Id == ownerParent.SchemaId)?.Id;
                            if(string.IsNullOrEmpty(bindingSchemaId) == true)
                            foreach(var bindingType in bindingTypes)
                            {
                                if (SchemaExtends.IsSameDomainModel(SingleApp.Instance().CurrentWork, ownerParent.SchemaId, bindingType.Id))
                                {
                                    bindingSchemaId = bindingType.Id;
                                    break;
                                }
                            }
                        }

                        // No match means no new type, so createNewDatId stays empty and the port
                        // falls back to the original owner.
                        if(string.IsNullOrEmpty(bindingSchemaId) == false)
                        {
                            // The type is built through the creation service registered for its
                            // schema. It is placed under the parent itself when the parent's
                            // OwnerId equals this fixed string literal, and under the parent's
                            // owner otherwise.
                            var refTypeData2 = DataCreationService.GetService<INonRelationalDataCreation>(bindingSchemaId).CreateNew(ownerParent.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT" ? ownerParent.Id : ownerParent.OwnerId);
                            if (refTypeData2 != null)
                            {
                                // Setting the owner's "type" here means a later port dropped on
                                // the same owner resolves this type directly instead of creating
                                // another one.
                                ExtendMethodService.TrySetDataPropertyValue(ownerData, "type", refTypeData2.Id);
                                ProductTreeServiceProxyer.Instance().ModifyTreeNode(ownerData);
                                createNewDatId = refTypeData2.Id;
                            }
                        }
                    }
                }

                // The port is created under the resolved or new type element rather than under the
                // property or port that was clicked.
                if (string.IsNullOrEmpty(createNewDatId) == false)
                {
                    return base.CreateNewByToolbutton(createNewDatId, toolBarButton, additionalSters);
                }
            }

            // Reached when the owner is not a Property or Port, or no service is available, or no
            // type was found or created.
            return base.CreateNewByToolbutton(ownerId, toolBarButton, additionalSters);
        }

        /// <summary>
        /// 从工具按钮创建后置方法，此方法作用是在创建图元后时调用
        /// </summary>
        /// <param name="data">创建的数据对象</param>
        /// <param name="element">按工具条信息创建的图元对象</param>
        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {
            // “流端口”的样式特殊处理
            if(CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId("FlowPort")))
            {
                // Only FlowPort kinds get this property refresh on their diagram element. The
                // value passed is used as it stands.
                ExtendMethodService.RefreshMapElement(element, MapRefreshFirstType.SetElementItemProperty, MapRefreshSecondType.None, new PropertyItem[] { new PropertyItem("", "", "3") });
            }

            // Every created port, flow port or not, has its tree node reset to the Added status.
            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Added);
        }
	}
}
