using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// 关联的成员端（简单创建）：只填 memberEnd，端点以简单方式创建。
        /// memberEnd holds ';'-separated property ids; ids that do not resolve are skipped, and an
        /// end already in the list (by XMI id) is not added twice, since Extension fills its ends
        /// before it calls the full fill.
        /// </summary>
        private void SimpleFillChildItemsForAssociation(Association association, DataItem dataItem)
        {
            if (TryGetPropertyDataByDataSpecification(dataItem, "memberEnd", out string memberEnds))
            {
                foreach (string memberEndId in memberEnds.ToListBySplit(';'))
                {
                    if (association.memberEnd.Exists(o => o.getXmiId() == memberEndId))
                    {
                        continue;
                    }
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, memberEndId, out DataItem endItem))
                    {
                        Property memberEnd = CreateProperty(endItem, true);
                        if (IsNotNullNodeElement(memberEnd))
                        {
                            association.addMemberEnd(memberEnd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 关联的子数据项：分类器数据、isDerived、memberEnd、ownedEnd 与 navigableOwnedEnd。
        /// Owned ends belong to the association, so they are built in full; the member ends that
        /// other classifiers own are built in simple form. isDerived changes only for text that
        /// bool.TryParse accepts.
        /// </summary>
        private void FillChildItemsForAssociation(Association association, DataItem dataItem)
        {
            FillChildItemsForClassifier(association, dataItem);

            if (ExtendMethodService.TryGetDataProperty(dataItem, "isDerived", out DataProperty isDerivedProperty)
                && bool.TryParse(isDerivedProperty.Value, out bool isDerived))
            {
                association.setIsDerived(isDerived);
            }

            SimpleFillChildItemsForAssociation(association, dataItem);

            if (TryGetPropertyDataByDataSpecification(dataItem, "ownedEnd", out string ownedEnds))
            {
                foreach (string ownedEndId in ownedEnds.ToListBySplit(';'))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownedEndId, out DataItem endItem))
                    {
                        Property ownedEnd = CreateProperty(endItem);
                        if (IsNotNullNodeElement(ownedEnd))
                        {
                            association.addOwnedEnd(ownedEnd);
                        }
                    }
                }
            }

            if (TryGetPropertyDataByDataSpecification(dataItem, "navigableOwnedEnd", out string navigableEnds))
            {
                foreach (string navigableEndId in navigableEnds.ToListBySplit(';'))
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, navigableEndId, out DataItem endItem))
                    {
                        Property navigableEnd = CreateProperty(endItem, true);
                        if (IsNotNullNodeElement(navigableEnd))
                        {
                            association.addNavigableOwnedEnd(navigableEnd);
                        }
                    }
                }
            }
        }
    }
}
