/*
 * Builds a template binding from a toolbar without calling the base creation. The item gets an
 * incremented name, the given ends and a mounted owner, and its target moves to the first
 * TemplateSignature child of the chosen target when one exists. Extra stereotypes and button
 * defaults are applied before the item is added and given a tree node.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.DataCreation.Relational;

public class TemplateBindingCreation : RelationalDataCreation
{
	
	public override DataItem CreateNewByToolbutton(string ownerId, string sourceId, string targetId,
		ToolBarButton toolBarButton, params string[] additionalSters)
	{
		var item = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, base.SchemaId, ownerId);
		
		item.Value = GetIncrementName(item);
		item.SourceId = sourceId;
		item.TargetId = targetId;
		item.OwnerId = GetMountedOwnerId(item);
		if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataAccess))
		{
			var children = dataAccess.GetChildDataItemsByGeneralSchemaId(targetId,
				CustomizationExtend.ToSchemaId("TemplateSignature"), false,false);
			if (children?.Count>0)
			{
				item.TargetId = children[0].Id;
			}
		}
		if (additionalSters != null)
			SingleApp.Instance().CurrentWork.TryAttachExtraStereotypes(item, additionalSters);

		
		FillDefaultPropertyBy(item, toolBarButton);
		AddNewData(item, item.OwnerId);
		
		ProductTreeServiceProxyer.Instance().AddTreeNode(item, TreeOperate.RecoveryAttachPosition);
		// Tree focusing is turned off around SpecialProcessingAfterCreation, which is empty here,
		// and turned back on before returning.
		TreeViewState.IsAllowFocused = false;
		SpecialProcessingAfterCreation(item);
		TreeViewState.IsAllowFocused = true;
		return item;
	}

	public override void SpecialProcessingAfterCreation(DataItem data)
	{
		
	}
}
