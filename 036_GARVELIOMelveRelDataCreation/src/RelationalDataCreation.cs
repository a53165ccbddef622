/*
 * Creates relational model elements, which are links with a source and a target, from three entry
 * points: menu creation, XMI import and the toolbox. The menu and toolbox paths build an instance
 * through the current work and set its source and target. They then resolve its real owner with
 * GetMountedOwnerId, add it to the data layer and then to the product tree, and finally run the
 * subclass's SpecialProcessingAfterCreation with tree focusing switched off. The XMI path only
 * builds the instance, sets source, target and the given name, and adds it to the data layer.
 * SetPropertyByMultiplicity turns multiplicity text such as "0..*" into numeric lower/upper
 * properties plus child literal items, which it reuses, replaces or creates.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.DiagramMap.GarleRen;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Interface;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation
{
    /// <summary>
    /// 关系型数据的基类，如新建Association等
    /// </summary>
    public abstract class RelationalDataCreation : DataCreation, IRelationalDataCreation
    {
        /// <summary>
        /// 在刚创建完数据时，进行特殊处理
        /// </summary>
        /// <param name="data"></param>
        public abstract void SpecialProcessingAfterCreation(DataItem data);

        /// <summary>
        /// 建立一个新的元素 (菜单创建用)
        /// </summary>
        /// <param name="sourceId"></param>
        /// <param name="targetId"></param>
        /// <returns></returns>
        public virtual DataItem CreateNew(string ownerId, string sourceId, string targetId)
        {
            // The ownerId given here is only the starting owner; it is overwritten a few lines
            // below by the owner that GetMountedOwnerId resolves.
            DataItem data = SingleApp.Instance().CurrentWork.CreateInstance(SchemaId, ownerId);
            data.SourceId = sourceId;
            data.TargetId = targetId;
            // SourceId and TargetId must be assigned before this call, because every branch of
            // GetMountedOwnerId reads one or both of them.
            data.OwnerId = GetMountedOwnerId(data);
            // The name is computed after the owner has been resolved; the toolbox path computes it
            // before source, target and owner are set.
            data.Value = GetIncrementName(data);

            // The item is stored in the data layer under the resolved owner before its tree node
            // is added.
            AddNewData(data, data.OwnerId); //数据层-添加

            ProductTreeServiceProxyer.Instance().AddTreeNode(data, TreeOperate.ThisNodeLevel);//界面树层-添加

            // Tree focusing is off only while the subclass hook runs. There is no try/finally, so
            // an exception thrown by the hook leaves IsAllowFocused set to false.
            TreeViewState.IsAllowFocused = false;
            SpecialProcessingAfterCreation(data);
            TreeViewState.IsAllowFocused = true;
            return data;
        }

        /// <summary>
        /// 建立一个新的元素(xmi文件转换时使用)
        /// </summary>
        /// <param name="sourceId"></param>
        /// <param name="targetId"></param>
        /// <param name="dataId"></param>
        /// <returns></returns>
        public virtual DataItem CreateXmiNew(string ownerId, string sourceId, string targetId, string dataId = "", string name = "")
        {
            // dataId is passed through to CreateInstance so that an imported element can be
            // created with the identifier it has in the XMI file.
            DataItem data = SingleApp.Instance().CurrentWork.CreateInstance(SchemaId, ownerId, dataId);
            data.SourceId = sourceId;
            data.TargetId = targetId;

            // The name is taken as given, with no increment naming, and the owner is not remapped
            // through GetMountedOwnerId.
            data.Value = name;
            
            // This import path adds no tree node and does not call SpecialProcessingAfterCreation.
            AddNewData(data, data.OwnerId);//数据层-添加
           
            return data;
        }

        /// <summary>
        /// 使用工具箱建立一个新的元素 
        /// </summary>
        /// <param name="ownerId"></param>
        /// <param name="sourceId"></param>
        /// <param name="targetId"></param>
        /// <returns></returns>
        public virtual DataItem CreateNewByToolbutton(string ownerId, string sourceId, string targetId,ToolBarButton toolBarButton, params string[] additionalSters)
        {
            DataItem data = SingleApp.Instance().CurrentWork.CreateInstance(SchemaId, ownerId);
            data.Value = GetIncrementName(data);
            data.SourceId = sourceId;
            data.TargetId = targetId;
            data.OwnerId = GetMountedOwnerId(data);

            // A params array is null only when a caller passes null explicitly; an empty array
            // still reaches TryAttachExtraStereotypes.
            if (additionalSters != null)
            {
                SingleApp.Instance().CurrentWork.TryAttachExtraStereotypes(data, additionalSters);
            }

            // Defaults from the tool button are filled in before AddNewData, so the item already
            // carries them when it enters the data layer.
            FillDefaultPropertyBy(data,toolBarButton);

            AddNewData(data, data.OwnerId);     //数据层-添加

            ProductTreeServiceProxyer.Instance().AddTreeNode(data, TreeOperate.ThisNodeLevel);//界面树层-添加

            TreeViewState.IsAllowFocused = false;
            SpecialProcessingAfterCreation(data);
            TreeViewState.IsAllowFocused = true;
            return data;
        }



        /// <summary>
        /// 使用工具箱元素时的特殊方法
        /// </summary>

        public virtual void SpecialProcessingAfterToolbuttonCreation(DataItem data,IElement line, IElement source, IElement target)
        { 

        }

        /// <summary>
        /// 获取实际的所属数据ID(有些关系型数据是混乱的，会出现所属和实际数据(连线的源和目标不一致)
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string GetMountedOwnerId(DataItem data)
        {
            // The schema checks run in a fixed order and the first one that matches decides the
            // owner. A schema that matches none of them falls through to the source id at the end.
            if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.ComponentRealization), false))
            {
                // A ComponentRealization is hung under its target end.
                return data.TargetId;
            }
            if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.InterfaceRealization), false) ||
               data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.Deployment), false) ||
               data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.Substitution), false))
            {
                // InterfaceRealization, Deployment and Substitution are hung under their source
                // end.
                return data.SourceId;
            }
            if(data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.InformationFlow), false))
            {
                IDataItemAccess dataItemAccess;
                if (DataAccessService.GetProxy().GetService(out dataItemAccess))
                {
                     // For an InformationFlow, items that point at this flow through "internalRef"
                     // are looked up first. Only the first of them is used, and the package owning
                     // that item's source becomes the owner.
                     List<DataItem> indataRefList = dataItemAccess.GetAssociatedDataItemByTarget(data.Id, "internalRef");
                    if (indataRefList.Count > 0)
                    {
                        BusinessModel bm;
                        if(SingleApp.Instance().CurrentWork.TryGetPackageOwner(indataRefList[0].SourceId,out bm))
                        {
                            return bm.Id;
                        }
                    }

                }
               
                    // This is the fallback when no such reference exists, or when the data service
                    // or package lookup fails: the package owning the flow's source, or else the
                    // source id itself.
                    BusinessModel dm;
                    if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(data.SourceId, out dm))
                    {
                        return dm.Id;
                    }
                return data.SourceId;

            }
            if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.Dependency), false)||
                data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.InstanceSpecification), false))
            {
                // Dependency and InstanceSpecification go to the package owning the source; if
                // there is none, the OwnerId set when the instance was created is kept.
                BusinessModel dm;
                if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(data.SourceId, out dm))
                {
                    return dm.Id;
                }
                return data.OwnerId;

            }
            if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.AssociationClass), false)||
                data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.Association), false))
            {
                DataItem sourceData;
                // Associations and association classes are placed beside their source element,
                // under that element's owner.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.SourceId, out sourceData))
                {
                    return sourceData.OwnerId;
                }
                return data.OwnerId;

            }
            if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.Connector), false))
            {
                DataItem sourceData;
                DataItem targetData;
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.SourceId, out sourceData) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(data.TargetId, out targetData))
                {
                        // A Connector moves only when both ends exist and share one owner.
                        // Otherwise, for example when the ends sit under two different parts, the
                        // creation-time OwnerId is kept.
                        if(sourceData.OwnerId == targetData.OwnerId)
                        {
                            return sourceData.OwnerId;
                        }
                    
                }
                return data.OwnerId;

            }
            if(data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.ControlFlow), false)||
                data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.ObjectFlow), false))
            {
                // If the source cannot be found, the upward walk starts from the flow item itself
                // rather than from its source.
                DataItem realdata = data;
                DataItem sourceData;
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.SourceId, out sourceData))
                {
                    realdata = sourceData;
                }
                DataItem ownerData;
                // The walk climbs the owner chain until it reaches an Activity or ActivityGroup,
                // or until an owner lookup fails. For example, an action owned by an ActivityGroup
                // item, which is in turn owned by an Activity, yields the group's id, because the
                // walk stops at the first match.
                while (!realdata.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.Activity), false) &&
                    !realdata.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.ActivityGroup), false) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(realdata.OwnerId, out ownerData))
                {
                    realdata = ownerData;
                }
                return realdata.Id;

            }
            if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.ExceptionHandler), false))
            {
                DataItem sourceData;
                // An ExceptionHandler whose source is a Pin is moved up to the pin's owner; any
                // other source is used directly as the owner.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.SourceId, out sourceData)
                    && sourceData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.Pin), false))
                {
                    return sourceData.OwnerId;
                }
                return data.SourceId;

            }
            if(data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.Transition), false))
            {
                DataItem sourceData;
                DataItem sourceOrientationData;
                // For a Transition, a Region that directly owns the source state is preferred.
                // Failing that, a Region owning the target state is used, and otherwise the source
                // id.
                if(SingleApp.Instance().CurrentWork.TryGetDataItem(data.SourceId,out sourceData)
                    && SingleApp.Instance().CurrentWork.TryGetDataItem(sourceData.OwnerId,out sourceOrientationData))
                {
                    if(sourceOrientationData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.Region), false))
                    {
                        return sourceOrientationData.Id;
                    }
                }
                DataItem targetData;
                DataItem targetOrientationData;
                if(SingleApp.Instance().CurrentWork.TryGetDataItem(data.TargetId,out targetData)
                    && SingleApp.Instance().CurrentWork.TryGetDataItem(targetData.OwnerId,out targetOrientationData)
                    && targetOrientationData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(MetaClassConst.Region), false))
                {
                    return targetOrientationData.Id;
                }
                return data.SourceId;
            }

            return data.SourceId;

        }
        /// <summary>
        /// 根据多重性设置属性 upper lower值
        /// （新建关联元素最优解决方案，快速地将multiplicity字符串与DataItem数据联系在一起，在一定程度上降低了代码耦合度）
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="value"></param>
        public void SetPropertyByMultiplicity(DataItem dataItem, string value)
        {
            // An empty value or "Unspecified" resets the multiplicity: the existing lower/upper
            // literal items are removed and the numeric bounds go back to 1..1.
            if (string.IsNullOrEmpty(value) || value == "Unspecified")
            {
                // The ids are collected first so that each referenced literal item can be looked
                // up and deleted; ids that no longer resolve are skipped.
                List<string> dataIdList = new List<string>();

                DataProperty lv;
                if (dataItem.TryGetDataProperty("lowerValue", out lv))
                {
                    dataIdList.Add(lv.Value);
                }
                DataProperty uv;
                if (dataItem.TryGetDataProperty("upperValue", out uv))
                {
                    dataIdList.Add(uv.Value);
                }
                foreach (var i in dataIdList)
                {
                    DataItem data;
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(i, out data))
                    {
                        // Removal goes through the tree service's DeleteTreeNode rather than only
                        // the reference property.
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(data);
                    }
                }
                dataItem.TrySetDataPropertyValue("lower", "1");
                dataItem.TrySetDataPropertyValue("upper", "1");
                // The references to the deleted literal items are cleared so they do not point at
                // removed data.
                dataItem.TrySetDataPropertyValue("lowerValue", "");
                dataItem.TrySetDataPropertyValue("upperValue", "");
            }
            else
            {
                string lower = string.Empty;
                string upper = string.Empty; 
                // The text is split at the first "..": "0..*" gives lower "0" and upper "*", and
                // "1..2..3" gives lower "1" and upper "2..3". Text without "..", such as "3", sets
                // both bounds to the same value.
                if (value.Contains(".."))
                {
                    int sIndex = value.IndexOf("..");
                    lower = value.Substring(0, sIndex);
                    upper = value.Substring(sIndex + 2);
                }
                else
                {
                    lower = upper = value;
                }
                DataItem lowerDataItem = null;
                DataItem upperDataItem = null;

                // The literal kind follows the text: "*" becomes a LiteralUnlimitedNatural stored
                // as "0", an integer becomes a LiteralInteger, and anything else becomes a
                // LiteralString.
                string lowerSchemaId = CustomizationExtend.ToSchemaId(MetaClassConst.LiteralString);
                string lowerValue = lower;

                if (lower == "*")
                {
                    lowerSchemaId = CustomizationExtend.ToSchemaId(MetaClassConst.LiteralUnlimitedNatural);
                    lowerValue = "0";
                }
                else
                {
                    int i;
                    if(Int32.TryParse(lower,out i))
                    {
                          lowerSchemaId = CustomizationExtend.ToSchemaId(MetaClassConst.LiteralInteger);
                    }
                }


                DataProperty lowerValueProperty;
                // An existing lower literal item is reused only when its schema matches the kind
                // chosen above. Otherwise its tree node is deleted and a new item is created
                // below; for example, switching "1" to "n" replaces a LiteralInteger with a
                // LiteralString.
                if (dataItem.TryGetDataProperty("lowerValue", out lowerValueProperty) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(lowerValueProperty.Value, out lowerDataItem))
                {
                    if (lowerDataItem.SchemaId == lowerSchemaId)
                    {
                        lowerDataItem.TrySetDataPropertyValue("value", lowerValue);
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(lowerDataItem);
                    }
                    else
                    {
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(lowerDataItem);
                        lowerDataItem = null;
                    }
                }
                if (lowerDataItem == null)
                {
                    // The new literal item is created by the non-relational creation service for
                    // its schema, owned by dataItem, and then linked back through the "lowerValue"
                    // property.
                    lowerDataItem = DataCreationService.GetService<INonRelationalDataCreation>(lowerSchemaId).CreateNew(dataItem.Id, "");
                    lowerDataItem.TrySetDataPropertyValue("value", lowerValue);
                    dataItem.TrySetDataPropertyValue("lowerValue", lowerDataItem.Id);
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(lowerDataItem);
                }
                // The numeric lower bound is derived from lowerValue. Empty text, as in "..5",
                // gives 1, an integer gives itself clamped at a minimum of 0 (so "-3" gives 0),
                // and non-numeric text stays 0. "*" has already been turned into "0" and so gives
                // 0.
                int lValue = 0;
                if (string.IsNullOrEmpty(lowerValue))
                {
                    lValue = 1;
                }
                else
                {
                    int temp;
                    if(Int32.TryParse(lowerValue,out temp))
                    {
                        lValue = temp;
                        if (temp < 0)
                        {
                            lValue = 0;
                        }
                    }
                }
                dataItem.TrySetDataPropertyValue("lower", lValue.ToString());

                // The upper bound uses LiteralUnlimitedNatural for both "*", stored as "-1", and
                // plain integers, where the lower bound would use LiteralInteger for an integer.
                // Other text uses LiteralString.
                string upperSchemaId = CustomizationExtend.ToSchemaId(MetaClassConst.LiteralString);
                string upperValue = upper;
                if (upper == "*")
                {
                    upperSchemaId = CustomizationExtend.ToSchemaId(MetaClassConst.LiteralUnlimitedNatural);
                    upperValue = "-1";
                }
                else
                {
                    int i;
                    if(Int32.TryParse(upper,out i))
                    {
                        upperSchemaId= CustomizationExtend.ToSchemaId(MetaClassConst.LiteralUnlimitedNatural);
                    }
                }

                DataProperty upperValueProperty;
                // The same rule as for the lower bound applies: the existing item is reused only
                // when its schema matches, and otherwise it is deleted and recreated.
                if (dataItem.TryGetDataProperty("upperValue", out upperValueProperty) &&
                    SingleApp.Instance().CurrentWork.TryGetDataItem(upperValueProperty.Value, out upperDataItem))
                {
                    if (upperDataItem.SchemaId == upperSchemaId)
                    {
                        upperDataItem.TrySetDataPropertyValue("value", upperValue);
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(upperDataItem);
                    }
                    else
                    {
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(upperDataItem);
                        upperDataItem = null;
                    }
                }
                if (upperDataItem == null)
                {

                    upperDataItem = DataCreationService.GetService<INonRelationalDataCreation>(upperSchemaId).CreateNew(dataItem.Id,"");
                    upperDataItem.TrySetDataPropertyValue("value", upperValue);
                    dataItem.TrySetDataPropertyValue("upperValue", upperDataItem.Id);
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(upperDataItem);
                }
                // The numeric upper bound parses the raw upper text rather than upperValue. "*"
                // fails the parse and stays -1, empty text (as in "2..") gives 1, integers below
                // -1 are clamped to -1, and non-numeric text stays -1. For example, "0..*" ends as
                // lower 0 and upper -1.
                int uValue = -1;
                if (string.IsNullOrEmpty(upper))
                {
                    uValue = 1;
                }
                else
                {
                    int i;
                    if(Int32.TryParse(upper,out i))
                    {
                        uValue = i;
                        if (i < -1)
                        {
                            uValue = -1;
                        }
                    }
                }
         
                dataItem.TrySetDataPropertyValue("upper", uValue.ToString());
            }
        }


    }
}
