/*
 * Attaches a default metaclass extension to every stereotype. This happens both when one is
 * created through CreateNew and after one is placed from the toolbar.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public class StereotypeCreation : NonRelationalDataCreation
    {
        public override DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.Positive)
        {
            var data = base.CreateNew(ownerId, name, logicType);
            SpecialProcess(data);
            return data;
        }

        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {
            SpecialProcess(data);
        }

        /// <summary>
        /// Looks up the first schema named "Element" and creates an Extension relation under the
        /// stereotype's owner. The relation's source is the stereotype and its target is that
        /// schema. If no such schema exists or the relation cannot be created, the stereotype is
        /// left untouched.
        /// </summary>
        private void SpecialProcess(DataItem data)
        {
            if (data == null)
            {
                return;
            }
            var schema = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.FirstOrDefault(o => o.Name == "Element");
            if (schema != null)
            {
                if (DataCreationService.GetService<IRelationalDataCreation>(SchemaOrigin.Original.ToSchemaId("Extension")).CreateNew(data.OwnerId, data.Id, schema.Id) == null)
                {
                    return;
                }
                // The diagram label shows the extended metaclass in brackets, for example
                // "[Element]".
                data.RefreshMapElement(MapRefreshFirstType.Name | MapRefreshFirstType.Color, default, new PropertyItem("", "", "[" + schema.Name + "]"));
                ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Same);
            }
        }
    }
}
