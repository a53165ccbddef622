/*
 * Recalculates the measure values stored on the element of the selected table row, and chooses
 * which table view model backs a table. A recalculation walks the element's slots and resolves
 * each slot's defining feature to a measure and its type. It then writes a new literal value: the
 * current time for a measure named "date", a count for enumeration measures, or a coverage
 * percentage for primitive measures, built from the count helpers and CalculatePercentage. Each
 * changed slot is pushed to the product tree, and the table is reloaded once at the end.
 * GetBaseTable maps a key string to a table view model class. The instance-table helper adds
 * instance specifications to the table result when their classifiers match, directly or through
 * generalization chains.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.Command;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Property;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.TableViewModels;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Runtime.Intrinsics.X86;
using MelveRel.DiagramMap.Core;
using System.Text.Json;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataInteraction;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.Collaboration.Interface;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Doors;
using GARVELIO.MelveRel.Language;
using Avalonia.ReactiveUI;

namespace GARVELIO.MelveRel.UI.ViewModels;
//仿文档、仿报表的表格控件中无属性复用，所以在这边也放到一起
public partial class TableViewModel : BaseChildViewModel, ITableMatrixOperate
{
    /// <summary>
    /// 获取元素某性质下的满足需求个数
    /// 根据性质名称找到对应的Slot，将Slot的definingFeature所指数据项与该性质的所属进行比较，找到则读取其整数值
    /// </summary>
    /// <param name="SlotDatas">元素的Slot集合</param>
    /// <param name="PropertyData">目标性质</param>
    /// <returns></returns>
    private int GetAdaptReqDataCountBySlotsAndPropertyName(List<DataItem> SlotDatas, DataItem PropertyData)
    {
        // Stays 0 in three cases: the property name is not one of the six percentage names, no
        // slot matches, or any step throws.
        int AdaptReqCount = 0;
        try
        {
            //满足需求个数
            var  PropertyName = ((DataProperty)PropertyData).Value;
            switch (PropertyName)
            {
                case "coveredByDesignPercentage":
                    //已设计需求数量
                    var coveredByDesignSlots = SlotDatas.FindAll(o => ((DataProperty)o).Value == "coveredByDesign");
                    if (coveredByDesignSlots?.Count > 0)
                    {
                        var coveredByDesignSlot = GetAdaptSlotData(coveredByDesignSlots, PropertyData);
                        if (coveredByDesignSlot != null)
                        {
                            AdaptReqCount = GetSlotIntValue(coveredByDesignSlot);
                        }

                    }
                    break;
                case "coveredByTestCasesPercentage":
                    //已校核需求数量
                    var coveredByTestCasesSlots = SlotDatas.FindAll(o => ((DataProperty)o).Value == "coveredByTestCases");
                    if (coveredByTestCasesSlots?.Count > 0)
                    {
                        var coveredByTestCasesSlot = GetAdaptSlotData(coveredByTestCasesSlots, PropertyData);
                        if (coveredByTestCasesSlot != null)
                        {
                            AdaptReqCount = GetSlotIntValue(coveredByTestCasesSlot);
                        }
                    }
                    break;
                case "DerivedFromReqPercentage":
                    //已推演出需求数量
                    var derivedFromReqSlots = SlotDatas.FindAll(o => ((DataProperty)o).Value == "DerivedFromReq");
                    // FindAll returns an empty list rather than null when nothing matches. An
                    // empty list therefore passes this check, GetAdaptSlotData returns null, and
                    // the count stays 0.
                    if (derivedFromReqSlots != null)
                    {
                        var derivedFromReqSlot = GetAdaptSlotData(derivedFromReqSlots, PropertyData);
                        if (derivedFromReqSlot != null)
                        {
                            AdaptReqCount = GetSlotIntValue(derivedFromReqSlot);
                        }
                    }
                    break;
                case "RefinedRequirementsPercentage":
                    //已细化需求数量
                    var refinedRequirementsSlots = SlotDatas.FindAll(o => ((DataProperty)o).Value == "RefinedRequirements");
                    if (refinedRequirementsSlots != null)
                    {
                        var refinedRequirementsSlot = GetAdaptSlotData(refinedRequirementsSlots, PropertyData);
                        if (refinedRequirementsSlot != null)
                        {
                            AdaptReqCount = GetSlotIntValue(refinedRequirementsSlot);
                        }
                    }
                    break;
                case "SatisfiedRequirementsPercentage":
                    //已满足需求数量
                    var satisfiedRequirementsSlots = SlotDatas.FindAll(o => ((DataProperty)o).Value == "SatisfiedRequirements");
                    if (satisfiedRequirementsSlots != null)
                    {
                        var satisfiedRequirementsSlot = GetAdaptSlotData(satisfiedRequirementsSlots, PropertyData);
                        if (satisfiedRequirementsSlot != null)
                        {
                            AdaptReqCount = GetSlotIntValue(satisfiedRequirementsSlot);
                        }
                    }
                    break;
                case "VerifiedRequirementsPercentage":
                    //已验证需求数量
                    var verifiedRequirementsSlots = SlotDatas.FindAll(o => ((DataProperty)o).Value == "VerifiedRequirements");
                    if (verifiedRequirementsSlots != null)
                    {
                        var verifiedRequirementsSlot = GetAdaptSlotData(verifiedRequirementsSlots, PropertyData);
                        if (verifiedRequirementsSlot != null)
                        {
                            AdaptReqCount = GetSlotIntValue(verifiedRequirementsSlot);
                        }
                    }
                    break;
            }
        }
        catch(Exception ex)
        {
            // Errors such as a failed DataProperty cast are written to the console, and the method
            // returns 0.
            Console.WriteLine("GetAdaptReqDataCountBySlotsAndPropertyName异常:" + ex.Message);
        }
        return AdaptReqCount;
    }
    /// <summary>
    /// Returns the first slot, in list order, whose definingFeature id resolves in the current work
    /// to an item with the same owner as PropertyData. Slots without definingFeature, or whose id
    /// does not resolve, are skipped; null is returned when none match.
    /// </summary>
    private DataItem GetAdaptSlotData(List<DataItem> Slots, DataItem PropertyData)
    {
        DataItem ReturenSlot = null;
        foreach (DataItem o in Slots)
        {
            if (o.TryGetDataProperty("definingFeature", out DataProperty DefiningFeatureValue))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(DefiningFeatureValue.Value, out DataItem MeasureData))
                {
                    // Comparing OwnerId ties the slot to the owner of the property, so slots with
                    // the same name that belong to other owners are ignored.
                    if (((DataProperty)MeasureData).OwnerId == ((DataProperty)PropertyData).OwnerId)
                    {
                        ReturenSlot = o;
                        break;
                    }
                }
            }
        }
        return ReturenSlot;
    }
    /// <summary>
    /// 计算满足需求的百分比
    /// </summary>
    /// <param name="adaptReqCount">满足需求的个数</param>
    /// <param name="reqDataCount">分母</param>
    /// <returns></returns>
    private double CalculatePercentage(int adaptReqCount, int reqDataCount)
    {
        // Returns 0.0 unless both counts are positive. The ratio is rounded to four decimals
        // before scaling, so the percentage keeps at most two decimals: 1 of 4 gives 0.25 and then
        // 25, and 2 of 3 gives 0.6667 and then about 66.67. Nothing caps the result, so 3 of 2
        // yields 150.
        var result = 0.0;
        if (reqDataCount > 0 && adaptReqCount > 0)
        {
             result = Math.Round(((double)adaptReqCount / (double)reqDataCount), 4) * 100;
        }
        return result;
    }
    /// <summary>
    /// Reads the integer stored under a slot: the first LiteralInteger child of the slot's id,
    /// parsed from its "value" property. Returns 0 when the data access service is unavailable, the
    /// slot has no such child, the text is not an integer (int.TryParse sets 0 on failure), or an
    /// exception is caught.
    /// </summary>
    private int GetSlotIntValue(DataItem SlotData)
    {
        int Value = 0;
        try
        {
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess DataItemAccess))
            {
                var SlotValues = DataItemAccess.GetChildDataItemsByGeneralSchemaId(((DataProperty)SlotData).Id, "LiteralInteger".ToSchemaId(SchemaOrigin.ArtSmart), false, false);
                if (SlotValues?.Count > 0 && SlotValues.First().TryGetDataProperty("value", out DataProperty Valuemodel))
                {
                    int.TryParse(Valuemodel.Value, out Value);
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("GetSlotIntValue异常:" + ex.Message);
        }
        return Value;
    }
    //以表格为元素更新所有信息
    private void btnRecalculate_ItemClick()
    {
        // Recalculates every measure slot of the element behind the selected row in _BaseTable.
        // Nothing happens when there is no table or no selected row.
        try
        {
            //这东西是供需求表格内部使用
            if (_BaseTable != null && _BaseTable.CurrentSelectedRow != null)
            {
                var ElementId = _BaseTable.CurrentSelectedRow?.DataId;
                if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess DataItemAccess))
                {
                    // These Slot children are both the slots to update and the source for the
                    // percentage counts in the primitive branch.
                    var Slots = DataItemAccess.GetChildDataBySchemaId(ElementId, "Slot".ToSchemaId(SchemaOrigin.ArtSmart));
                    foreach (var SlotData in Slots)
                    {
                        // A slot is processed only when every link resolves: definingFeature to a
                        // measure item, and the measure's type property to a type item in the
                        // current work. Slots with any broken link are skipped without notice.
                        if (SlotData.TryGetDataProperty("definingFeature", out DataProperty DefiningFeatureValue) && SingleApp.Instance().CurrentWork.TryGetDataItem(DefiningFeatureValue.Value, out DataItem MeasureData) && MeasureData.TryGetDataProperty("type", out DataProperty TypeValue) && SingleApp.Instance().CurrentWork.TryGetDataItem(TypeValue.Value, out DataItem DataType))//找到度量元
                        {
                            // The metadata category of the type picks the branch. A slot whose
                            // measure is neither enumeration nor primitive, and is not named
                            // "date", is left unchanged and is not pushed to the tree.
                            var Type = SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, TypeValue.Value);//获取度量元类型
                            if (Type == MetaDataType.Enumeration || Type == MetaDataType.Primitive || ((DataProperty)MeasureData).Value == "date")
                            {
                                string ChildrenPropertyValue = string.Empty;
                                // The "date" name is tested before the type, so a date measure is
                                // stamped with the time even if its type is enumeration or
                                // primitive.
                                if (((DataProperty)MeasureData).Value == "date")//非关系类
                                {
                                    if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, ((DataProperty)SlotData).Id, out List<DataItem> DateItem))//根据Slot获取其创建的LiteratureString的最新值
                                    {
                                        var OutDateItem = DateItem.FirstOrDefault();
                                        // Local time is stored with dots as separators
                                        // (year.month.day hour.minute), independent of the culture
                                        // settings.
                                        string DateValue = DateTime.Now.ToString("yyyy.MM.dd HH.mm");
                                        ExtendMethodService.TrySetDataPropertyValue(OutDateItem, "value", DateValue);
                                    }
                                }
                                else
                                {
                                    // The owner id of the measure is passed, together with the
                                    // measure's name, to the relation counter in the enumeration
                                    // branch.
                                    var Id = ((DataProperty)MeasureData).OwnerId;
                                    switch (Type)
                                    {
                                        case MetaDataType.Enumeration:
                                            // ToLower makes the match on "requirements"
                                            // case-insensitive, so "Requirements" also takes this
                                            // branch.
                                            if (((DataProperty)MeasureData).Value.ToLower() == "requirements")
                                            {
                                                int tCount = 0;
                                                // With an empty RangeDic the count stays 0.
                                                // Otherwise Requirement items are counted across all
                                                // range keys via GetIDataItemCountByRanges.
                                                if (RangeDic.Count > 0)//只有方法才起作用
                                                {
                                                    tCount = GetIDataItemCountByRanges(RangeDic.Keys.ToList(), "Requirement".ToSchemaId(SchemaOrigin.ArtSmart)).Count;
                                                }
                                                ChildrenPropertyValue = tCount.ToString();
                                            }
                                            else
                                            {
                                                int EnumCount = 0;//关系类元素值需要在点击之前搞完

                                                // Other enumeration measures are counted by
                                                // GetReqRelationCountByCondition from the measure's
                                                // name and owner id.
                                                EnumCount = GetReqRelationCountByCondition(((DataProperty)MeasureData).Value, Id);
                                                ChildrenPropertyValue = EnumCount.ToString();
                                            }
                                            break;
                                        case MetaDataType.Primitive://大的不考虑Int和String
                                            {
                                                // The denominator comes from GetReqDataCountBySlots
                                                // and the numerator from the count slot matching
                                                // this measure. For example, 3 of 12 gives 25; a
                                                // zero on either side gives 0.
                                                int referCount = GetReqDataCountBySlots(Slots);
                                                int adaptReqCount = GetAdaptReqDataCountBySlotsAndPropertyName(Slots, MeasureData);
                                                // double.ToString uses the current culture, so the
                                                // decimal separator in the stored text follows the
                                                // machine settings.
                                                ChildrenPropertyValue = CalculatePercentage(adaptReqCount, referCount).ToString();
                                                break;
                                            }
                                    }
                                    // The computed text becomes the value of the first item owned
                                    // by the slot.
                                    if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, ((DataProperty)SlotData).Id, out List<DataItem> itemDatas))
                                    {
                                        ExtendMethodService.TrySetDataPropertyValue(itemDatas.FirstOrDefault(), "value", ChildrenPropertyValue);
                                    }
                                }
                                // Runs for both date slots and computed slots, so the product tree
                                // shows each new value.
                                ProductTreeServiceProxyer.Instance().ModifyTreeNode(SlotData);

                            }
                        }
                    }
                    // The table reloads once, after all slots are written, not once per slot.
                    LoadDataSource();
                }
            }
        }
        catch (Exception ep)
        {
            // Any exception stops the remaining slots and skips the reload. Values already written
            // to earlier slots stay in place.
            Console.WriteLine(ep);
        }
    }
    private BaseTableViewModel GetBaseTable(string key)
    {
        // Maps a table key to the view model class that renders it. Keys are compared as exact,
        // case-sensitive strings in branch order, and the first match wins.
        if (key == "1a75a726-0486-4a7d-a06e-1f44a820c928")
            return new StrategyActualStrategicPhaseTaxonomyTableViewModel();
        //需求分析类元
        else if (key == "3c9561cb-4639-4c70-8f9e-6f2a5851eea8"
        || key == "a4450175-b2d5-44b7-99a4-5c811342fe43"
        || key == "176acd3f-e6c8-4582-943c-8571e02afa6b"
        || key == "e76602ab-2b7b-f70f-ccb5-8d32ca5543ae"
        || key == "ff3026b9-6e2d-4dbf-b231-2bd888cc6bb1"
        || key == "360b7337-9f4b-4147-9add-b7ddd49e20d2"
        || key == "afb65964-aede-fe33-cd50-25e7b9303264"
        || key == "827c8784-5610-4004-a984-a08fe4708b25"
        || key == "bfa092f2-2f0d-48de-8a70-9ffb3815dd7f"
        || key == "3c219b4f-99cf-4486-b34d-23ee06ee7ae0"
        || key == "681cb4cb-cef6-4ea3-9ea4-4ea27ffc898e"
        || key == "92d5534b-e453-41f0-9d3d-4b1b661580bf"
        || key == "6ae447ad-00f9-4b14-8861-396ca97b9a1e"
        || key == "1ed87876-80a0-4231-ab98-ad91b214e81d")
        {
            return new TypicalMeasurementsViewModel();
        }//规格列表类元，型号规格列表，产品-需求族列表，产品-测试工况列表，科技报告-参考文献列表，
         //需求-需求列表，设计-规格列表，设计-模型列表

        //需求规范类元，接口需求规范列表，通用规范，输入接口需求规范，输入/输出接口需求规范，输出接口需求规范
        else if (key == "491fa08d-4f84-410c-a35e-b0c035b85f12"
        || key == "4d792ca9-2edb-437f-8cbf-baa687419346"
        || key == "e4d260f6-9066-4a1f-96fa-f2a57b2b39cf"
        || key == "eb1605be-eb8a-6cc7-e6f0-c2fedb2f1468"
        || key == "3a065137-e45f-4485-b4f9-5d2546b7edfe"
        || key == "87e45725-c918-421b-85f3-923c9ff00184"
        || key == "19df7057-b092-f0ca-1d7a-386248cfa993"
        || key == "3cd87663-214d-4c41-9b00-e38490705d96"
        || key == "c55ed66e-95b6-4acc-a0fd-eef85af1a4e4"
        || key == "39ecd321-2d0f-4179-b5fa-cb9bf6decc43"
        || key== "fb336b91-d52e-4cd1-b129-60713f0820d6"
        || key == "3965f553-c0e5-4bdc-a659-8cdb97a4f4b5"
        || key=="ab8d5314-488a-4f5e-8795-e19376ef0386"
        || key == "7c389a57-d3aa-4ff7-aedf-af3cb4a96a91"
        )
        {
            return new TypicalMeasurementsTableViewModel();
        }//分类学类元，规范分类，分类，究级分类的分类标准，型号规格列表-指标列表-规格，型号规格-指标列表-规格 
        else if (key == "6eca223d-1b6d-4227-aa84-233f3a55b176"
        || key == "6f37270a-b78f-49b4-8e75-ea32b48e80c0"
        || key == "aeb6faa2-55c0-4d22-b94b-a8fdcf8ddcd2"
        || key == "2586e85f-90d0-4cae-b5db-2abb800a8986"
        || key == "c9ae9e97-0ad5-4530-94ac-e82f0d3fbe3f"
        || key == "a495f371-e364-484a-99e8-0ef0c86bb085"
        || key == "a16d0804-4d8e-4fd9-9785-3a55112f4fc5"
        || key == "d15dddec-50ad-4b6a-bc9f-26782b545d10")//无事实值规划的表格
        {
            return new TaxonomyTableViewModel();
        }
        else if (key == "7055932d-77c7-416d-bde7-438a55fa9442"
        || key == "571c52d9-145f-49ea-8e15-c40a7340b737"
        || key == "1dcaa92d-9b76-f5ad-4b5f-48fd1d81a454"
        || key == "05f0aba0-7ae9-4691-a73d-6fd7c9e36e9d"
        || key == "d6a5269e-0110-476f-b316-fdfc41eb21bf"
        || key == "31fc541a-f0cf-dce5-912e-52bd584182de"
        || key == "4dfed578-46d8-48e0-89e7-5475c581bd74"
        || key == "6415822f-ab47-44b9-8823-0705b4197511"
        || key == "74c55a40-e117-3441-22c7-034432b3cab7"
        || key == "23b0b784-2883-429b-b0d2-31fdee3aceef"
        || key == "a9a11281-f7df-457e-8012-34f51cfa3f80"
        || key == "210338a5-18c1-4b23-b25a-6b69182ae3d2")//事实值规划的典型连通性矩阵
        {
            return new ConnectivityTableViewModel();
        }
        else if (key == "ad058222-ef1f-4377-9bd2-0324117fa3cd"
        || key == "6a355bfb-5c3b-416c-a0e9-04e4fa771802"
        || key == "bb472126-6148-ad5e-d545-19b5e5d77ab7"
        || key == "63acafd8-2202-4d2b-a628-69c715d324b2"
        || key == "50e42604-a73c-4e4d-a192-ee69452e42da"
        || key == "b7892a7d-a18c-35d8-6659-8af422c38585"
        || key == "46975c65-7f52-4efc-9ab9-99b065551240"
        || key == "5a897897-0691-4efc-bea7-92d9dde217db"
        || key == "4f2a7b91-8ca8-c46b-c24d-1b62aec6c237"
        || key == "ccdf1ec6-7561-46c9-ad9c-be0fca126e1d"
        || key == "289bd302-f71e-438e-bce3-992ed15aa937"
        || key == "4ab485eb-62b7-4132-afdb-e70d66660409")//事实值规划角色基矩阵
        {

            return new RolebaseConnectivityTableViewModel();
        }
        //include_topic_decomposition生命周期包含情况
        else if (key == "07c44393-e3e7-4495-8d0a-4b18f0cdd620"
        || key == "31d545ff-0d9c-4e97-8601-8a1dbc80d36c"
        || key == "5bf62acd-b475-42e6-a2ce-0b69438c8c68"
        || key == "7684a7ee-602d-d044-a220-1fdf11d91119"
        || key == "fc9430f7-b9d8-4ad0-be14-c41c1ab209a0"
        || key == "0ea6b673-02e9-4fe9-a9b5-7311db735ab1"
        || key == "31da6897-719b-c7c0-bcee-2be2871ccabb"
        || key == "9d99635d-65fb-4e7d-b2fc-4a3c50b6d35d"
        || key == "48a31def-43a0-43c6-a27b-00fbde6fb1a1"
        || key == "db20c80b-93aa-414f-bf41-d9db3a99a40d"
        || key == "e664f7b1-3e11-4ce6-9698-63d4205d910e"
        || key == "f7f17bd6-0a50-49a2-a956-554304eaae15"
        || key == "b4c2fbc4-a8f0-4c68-9091-295bbf524113"
        || key == "36ffc6d0-b969-4e4e-852f-e89805370cb3")//事实值规划的实际度量值
        {
            return new ActualMeasurementsViewModel();
        }

        else if (key == "1b545230-8529-4659-aaea-6adbf1fb196e"
        || key == "8234e98e-2c73-46a5-be1d-e5a61b062dd9"
        || key == "14c62b26-3553-4f07-87de-16137a9bbec5"
        || key == "9117d797-a88a-c3df-9a45-2940f6839260"
        || key == "33a09f2d-f7e8-48cf-af4a-ce7754c23857"
        || key == "e27cb57b-a227-4154-830a-93ed4f9faeb2"
        || key == "ca062278-43f3-244d-ff3f-e870f98bbc37"
        || key == "16edcd24-8cb9-4908-8e7b-d514b20a09be"
        || key == "f18b4491-4a1e-4c84-a0f0-a911499532d6"
        || key == "a6bea837-9925-4fd5-83ce-ba98e72c09ea"
        || key == "e352ef85-b6f6-4797-825e-eee1e26295d1"
        || key == "fbf63d79-db24-42cc-8666-40e683b13896"
        || key == "b5d11f62-25e7-444d-a1fa-ea157b073b3f"
        || key == "0e412347-8bb8-4b44-b80e-945facf61b8d")//典型度量值
        {

            return new ActualMeasurementsTableViewModel();
        }
        //事实值规划的里程碑进度百分比
        else if (key == "9190aa7c-9061-4c2a-90b1-3df2dcac4813")
        {
            return new ActualProjectMilestoneSummaryTableViewModel();
        }
        //事实值规划的日期与时间
        else if (key== "93dc2da0-de5d-4192-97b9-655b805db39d")
        {
            return new DateAndTimeSummaryTableViewModel();
        }
        //事实值规划的需求表格
        else if (key == "fbdd02bf-f672-4592-a8a5-d96039b04a29")
        {
            return new RequirementTableViewModel();
        }
        //实例表格
        else if (key == "08d914e5-1bd4-4fe7-8849-bbdd91c6b700")
        {
            // This branch and the two interface-control branches below also set the
            // ElementTypeName or RangeName prefix text. Other keys leave these fields as they
            // were.
            ElementTypeName = "分类器：";
            return new InstanceTableViewModel();
        }
        //规划的度量相关的度量表格
        else if (key == "41c28c41-a8df-4bc6-af9e-934ea82c5413")
        {
            ElementTypeName = "度量套件：";
            return new MetricTableViewModel();
        }
        //标准可追溯记录的表格，需求分析有一个ID，其他文档记录有3个Id
        else if (key == "646c0a52-43df-496a-bef0-ceee346d4fad"
        || key == "91af9612-f1af-58a9-77ed-4dd9bfc4a584"
        || key == "54d87ac9-e522-4a4f-8513-7bbad4e68b65"
        || key == "9570928a-69ca-4005-b507-f254a7835162")
        {

            return new StandardsTraceabilityTableViewModel();
        }
        //成熟度预测
        else if (key == "617ca899-59e3-4c6c-bc4e-380e6284f641"
        || key == "b777a2b8-2393-b2d9-bd56-5ea861d3c170"
        || key == "c5966b6b-4185-43a8-a219-15b76ae063ed"
        || key == "c5db6282-aab4-4ad8-90f0-6f2a8c06037b"
        || key == "980d9166-6b24-4f19-a513-a5914b80583f"
        || key == "418cd9e4-053c-4a06-a547-669c91e78e63"
        || key == "f68c8a1e-4449-48dc-b6f6-8b16779412f0"
        || key == "228ffd20-cd50-0666-126d-c79be65c21b6"
        || key=="d3964c03-f819-406a-ada3-1bff2661f530"
        || key=="79ca4514-0e0c-6c2e-9722-5cfe6712e081")
        {

            return new RoadmapForecastTableViewModel();
        }
        //战略部署项目
        else if (key == "445bb3cd-9363-4c71-b01c-fe7467baebb5"
        || key == "c39bd91e-e5af-48bf-808a-56ed528ede6e"
        || key == "9f368eb0-bd96-48a5-921f-5cf1f2f21360"
        || key == "96f0d07f-a97a-4921-8c72-2ab22415434a"
        || key == "dc196501-a0ed-453f-9774-dba31ec05106"
        || key == "8e55eedd-2221-4236-874c-1f156b41e448"
        || key == "7d0ed194-9f47-7aa3-b4e4-c656696de8be"
        || key == "c1f47d5d-dcc1-df38-e610-a93b9fecdb9e")
        { return new StrategicDeploymentTableViewModel(); }
        //事实值规划归属规划时间表
        else if (key == "bb6b7e42-8054-47bc-b5fe-2678a10619ab"
        || key == "484fa75c-2d6a-e33b-33e3-f77c5ab4bd4f"
        || key == "a1e5f305-5082-4df8-98ed-e7033b82fee8"
        || key == "7a220931-fcc4-480c-80e9-f941b3bf7931"
        || key == "944c261e-b817-47b8-b61e-07c94a46353c"
        || key == "9667e58c4-37bf-5bba-853c-12c2a29fcb4c"
        || key == "7129276d-2f5e-4c55-aece-af42cbd0d86b"
        || key == "825bce4f-c60a-491c-a620-42bd0bbbfbd7"
        || key == "cf5c2351-482a-488a-8e6d-fdb9a3dd26db"
        || key == "f2b236d6-bfd2-d8d8-4624-10237eef0dda"
        || key == "a514af47-5572-4296-b37d-e0e12f7cb8bf")
        { return new BaseTableViewModel(); }
        //词典
        else if (key == "49fc7e35-5c88-498e-9617-91e038c1e644" || key == "ffd70590-a0ec-4dc1-909c-5345ba72a9e8" || key == "6a287abd-89cb-0ff0-2900-d9482418ffdd")
        {
            return new DictionaryTableViewModel();
        }
        //黑盒接口控制文档
        else if (key == "9a77043a-1e14-4435-80c5-e829dfc4c136")
        {
            RangeName = "模块：";
            return new BlackboxICDTableViewModel();
        }
        //白盒接口控制文档
        else if (key == "33bdf8c5-fe12-4352-8082-0c1f7f6b719f")
        {
            RangeName = "模块：";
            return new WhiteboxICDTableViewModel();
        }
        //字典
        else if (key == "4863bb54-6701-4473-b7f6-62ff92d72a3a")
        {
            return new GlossaryTableViewModel();
        }

        // Any key not listed, including null, falls back to a plain BaseTableViewModel, the same
        // model one branch above returns explicitly.
        return new BaseTableViewModel();
    }
    /// <summary>
    /// 获取多个分类器范围内属于classifiers的实例
    /// </summary>
    /// <param name="rangeId"></param>
    /// <param name="classifiers"></param>
    private void GetInstanceTableChildDatasByClassifier(string rangeId, List<string> classifiers)
    {
        // Declared as null before it is assigned so that the lambda can call itself. Given a
        // source id and target ids, it follows each Generalization line leaving the source,
        // ignoring other line kinds. It returns true as soon as a line ends at a target, or at an
        // item that in turn generalizes from one.
        Func<string, List<string>, bool> IsGeneralizeFrom = null;
        IsGeneralizeFrom = (source, targets) =>
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(source, out var lines))
            {
                foreach (var line in lines)
                {
                    if (((DataProperty)line).SchemaId.IsGeneralizationFrom("Generalization".ToSchemaId(SchemaOrigin.ArtSmart), false, false))
                    {
                        if (targets.Exists(o => o == line.TargetId))
                        {
                            return true;
                        }
                        else if (IsGeneralizeFrom(line.TargetId, targets))
                        {
                            return true;
                        }
                    }

                }
            }
            return false;
        };
        // The range item and the items found under it are both tested against this
        // InstanceSpecification schema, or a schema derived from it.
        var schemaId = "InstanceSpecification".ToSchemaId(SchemaOrigin.ArtSmart);
        //判断自己的
        if (SingleApp.Instance().CurrentWork.TryGetDataItem(rangeId, out var dataItem) && ((DataProperty)dataItem).SchemaId.IsGeneralizationFrom(schemaId, false, false))
        {
            // The classifier property holds ids separated by ';'. The instance matches when any id
            // is in classifiers or reaches one through the generalization chain. For example, an
            // instance of B, where B generalizes from A, matches classifiers [A].
            if (dataItem.TryGetDataProperty("classifier", out var Dvalues))
            {
                var classifierIds = Dvalues.Value.ToListBySplit(';').ToList();
                bool flag = false;
                foreach (string i in classifierIds)
                {
                    if (classifiers.Contains(i))
                    {
                        flag = true;
                        break;
                    }
                    //目的是为了让classifier的范围能放在最下方，而有一些特例，下方因为有类继承会找不到信息，需要加缓存                   
                    if (IsGeneralizeFrom(i, classifiers)) { flag = true; break; }
                }
                if (flag)
                {
                    // A matching range item is added before any instances found under it.
                    TableDataResultAddRange(dataItem);
                }
            }
        }
        //本身，需要进行类继承查询
        //查找子级有类继承相关继承句柄的元素记录集
        if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var m_DataItemAccess))
        {
            // The query inside this loop does not depend on classifier, so the loop runs only for
            // the first entry in classifiers and each matching instance reaches
            // TableDataResultAddRange once.
            foreach (var classifier in classifiers.Take(1))
            {
                // With an empty classifiers list, Take(1) yields nothing, so nothing under the
                // range is queried or added.
                var itemdatas = m_DataItemAccess.GetAllDataItemsByGeneralSchemaId(rangeId, schemaId, false, false);
                foreach (var itemdata in itemdatas)
                {
                    if (itemdata.TryGetDataProperty("classifier", out var values))
                    {
                        var classifierIds = values.Value.ToListBySplit(';').ToList();
                        bool flag = false;
                        foreach (string i in classifierIds)
                        {
                            // The same test as for the range item: direct membership first, then
                            // the generalization walk.
                            if (classifiers.Contains(i) || IsGeneralizeFrom(i, classifiers))
                            {
                                flag = true;
                                break;
                            }
                        }
                        if (flag)
                        {
                            // Each matching instance is passed to TableDataResultAddRange.
                            TableDataResultAddRange(itemdata);
                        }
                    }
                }
            }

        }
    }
}
