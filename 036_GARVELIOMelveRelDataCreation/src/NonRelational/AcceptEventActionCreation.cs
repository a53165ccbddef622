/*
 * Extends toolbar creation of an accept-event action: after the base creation, one button map type
 * also builds a Trigger owned by the action, a TimeEvent owned by the action's owner, and a
 * TimeExpression owned by that event, and links them through properties. Each new item gets an
 * incremented name, is added under its owner and gets a tree node, and the action's node is marked
 * edited for every map type.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
	public class AcceptEventActionCreation:NonRelationalDataCreation
	{
		public override DataItem CreateNewByToolbutton(string ownerId, ToolBarButton toolBarButton, params string[] additionalSters)
		{
			var action = base.CreateNewByToolbutton(ownerId, toolBarButton, additionalSters);
			// Only this map type gets the time-event structure; any other button returns the plain
			// action.
			if (toolBarButton.MapType == "10506")
			{
				//创建Trigger
				var trigger = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork,
					CustomizationExtend.ToSchemaId("Trigger"),
					action.Id);
				if (trigger != null)
				{
					trigger.Value = GetIncrementName(trigger);
					AddNewData(trigger, action.Id);
					ProductTreeServiceProxyer.Instance().AddTreeNode(trigger, TreeOperate.RecoveryAttachPosition);
				}
				//创建TimeEvent
				var timeEvent = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork,
					CustomizationExtend.ToSchemaId("TimeEvent"),
					action.OwnerId);
				if (timeEvent != null)
				{
					timeEvent.Value = GetIncrementName(timeEvent);
					
					// Both the trigger's event property and the action's trigger property hold the
					// TimeEvent Id, not the Trigger Id.
					trigger.TrySetDataPropertyValue("event", timeEvent.Id);
				
					action.TrySetDataPropertyValue("trigger", timeEvent.Id);
					AddNewData(timeEvent, action.OwnerId);
					ProductTreeServiceProxyer.Instance().AddTreeNode(timeEvent,TreeOperate.RecoveryAttachPosition);
					var expression = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork,
						CustomizationExtend.ToSchemaId("TimeExpression"),
						timeEvent.Id);
					timeEvent.TrySetDataPropertyValue("when", expression.Id);
					AddNewData(expression, timeEvent.Id);
					ProductTreeServiceProxyer.Instance().AddTreeNode(expression,TreeOperate.RecoveryAttachPosition);
				}

			}

			ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(action,TreeNodeStatus.Edited);
			
			return action;
		}
	}
}
