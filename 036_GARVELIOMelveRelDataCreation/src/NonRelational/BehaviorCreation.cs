/*
 * Adds follow-up work to behavior creation, shared by plain and toolbar creation through
 * SpecialProcess. A state machine gets a Region child with an incremented name. Then the owner is
 * checked: a behaviored classifier takes the new behavior as its classifierBehavior, and an
 * interface that owns a new protocol state machine replaces its protocol with it.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

public class BehaviorCreation:NonRelationalDataCreation
{
	public override DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.Normal)
	{
		var behavior = base.CreateNew(ownerId, name, logicType);
		SpecialProcess(behavior);
		return behavior;
	}
	

	public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
	{
		SpecialProcess(data);
		ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Edited);
	}
	private void SpecialProcess(DataItem data)
	{
		if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId("StateMachine")))
		{
			var item = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork,
				CustomizationExtend.ToSchemaId("Region"),
				data.Id);
			if (item != null)
			{
				item.Value = GetIncrementName(item);
				AddNewData(item, data.Id);
				ProductTreeServiceProxyer.Instance().AddTreeNode(item, TreeOperate.RecoveryAttachPosition);
			}
		}

		if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.OwnerId, out var owner))
		{
			if (CustomizationExtend.IsGeneralizationFrom(owner.SchemaId,
				    CustomizationExtend.ToSchemaId("BehavioredClassifier")))
			{
				var children = new List<DataItem>();
				if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataAccess))
				{
					children = dataAccess.GetChildDataItemsByGeneralSchemaId(owner.Id,
						CustomizationExtend.ToSchemaId("Behavior"), false,false);
				}

				// Set only while the owner has at most one Behavior child: a count of 1 sets it
				// and 2 leaves it alone. If data access is unavailable the list stays empty and 0
				// passes, while a null result fails the comparison.
				if (children?.Count <= 1)
				{
					owner.TrySetDataPropertyValue("classifierBehavior", data.Id);
					owner.RefreshMapElement(MapRefreshFirstType.Multiplicity, MapRefreshSecondType.Normal,
						new PropertyItem("", "1", "1"));
				}
			}
			else if(CustomizationExtend.IsGeneralizationFrom(owner.SchemaId,CustomizationExtend.ToSchemaId("Interface"))
			        && CustomizationExtend.IsGeneralizationFrom(data.SchemaId,CustomizationExtend.ToSchemaId("ProtocolStateMachine")))
			{
				// A protocol that points at an existing item has that item's tree node deleted and
				// the property cleared before the new Id is written.
				if(owner.TryGetDataProperty("protocol",out var pro)&&  DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,pro.Value, out var old))
				{
					ProductTreeServiceProxyer.Instance().DeleteTreeNode(old);
					owner.TrySetDataPropertyValue("protocol","");
				}
				owner.TrySetDataPropertyValue("protocol", data.Id);
			}
		}
	}
}
