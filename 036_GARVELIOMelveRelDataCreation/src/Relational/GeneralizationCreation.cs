/*
 * When a generalization's source derives from Stereotype, this code refreshes that stereotype's
 * node icon text to list the names of its metaclasses. Both creation hooks run the same routine.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.DataCreation.Relational
{
    public class GeneralizationCreation : RelationalDataCreation
    {
        public override void SpecialProcessingAfterCreation(DataItem data)
        {
          RefreshMetaClass(data);
        }

        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement line, IElement source, IElement target)
        {
            RefreshMetaClass(data);
        }
        
        void RefreshMetaClass(DataItem dataItem)
        {
            if (dataItem == null)
            {
                return;
            }
            // A source that is missing or isn't a Stereotype leaves the diagram untouched.
            if(SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.SourceId,out var sourceData) && sourceData.SchemaId.IsGeneralizationFrom("Stereotype".ToSchemaId()))
            {
                //获取元类
                if(Extend.ExtendMethodService.TryGetPropertyDataByDataSpecification(sourceData, "Metaclass", out var metaclass))
                {
                    //获取多元组
                    var metaClassIds = metaclass.ToListBySplit(";");
                    // The Metaclass property holds ids separated by ";"; an empty result skips the
                    // refresh.
                    if (metaClassIds is not null && metaClassIds.Length > 0)
                    {
                        var listMeta = new List<string>();
                        foreach (var metaClassId in metaClassIds)
                        {
                            // Ids that don't resolve in the current work are skipped without
                            // notice.
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(metaClassId, out var metaClassData))
                            {
                                listMeta.Add(metaClassData.Value);
                            }
                        }
                        // Ids resolving to "Class" and "Port" give "[Class,Port]"; if none resolve
                        // the text is "[]".
                        ExtendMethodService.RefreshMapElement(sourceData, MapRefreshFirstType.NODE_ICON_TEXT, MapRefreshSecondType.None, new PropertyItem("", "", "[" + string.Join(",",listMeta)+"]"));
                    }
                }
            }
          
        }
    }
}
