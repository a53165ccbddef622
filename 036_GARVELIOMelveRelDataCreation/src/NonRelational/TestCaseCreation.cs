/*
 * Builds test cases as behaviour items with a TestCase stereotype. Each one gets a return
 * parameter and, depending on the behaviour kind, a matching parameter node or region. Both
 * creation paths instantiate from a behaviour schema and then overwrite SchemaId with this
 * creator's schema. The item keeps the behaviour's structure but is filed as a test case.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public  class TestCaseCreation : NonRelationalDataCreation
    {
        public override DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.Positive)
        {
            // Plain creation always uses the Activity schema, so the extras below are the Activity
            // ones: a return parameter plus an ActivityParameterNode.
            DataItem data = SingleApp.Instance().CurrentWork.CreateInstance(SchemaOrigin.Original.ToSchemaId("Activity"),ownerId);
            data.SchemaId = SchemaId;
            // The name is derived only after SchemaId is replaced, so numbering follows this
            // creator's schema.
            data.Value = this.GetIncrementName(data, name);
            this.AddNewData(data, ownerId);
            data.TrySetDataPropertyValue("Applied Stereotype", SchemaOrigin.Original.ToStereotypeId("TestCase"));
            ProductTreeServiceProxyer.Instance().AddTreeNode(data);
            CreateExtraDatasFor(SchemaOrigin.Original.ToSchemaId("Activity"),data);
            return data;
        }

        public override DataItem CreateNewByToolbutton(string ownerId, ToolBarButton toolBarButton, params string[] additionalSters)
        {
            var schemaId = this.SchemaId;
            // A customization mapped from the button's MetaClass replaces the instantiation
            // schema. Its id also selects which extras CreateExtraDatasFor adds.
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(toolBarButton.MetaClass, out var item))
            {
                schemaId = item.Id;
            }
            DataItem data = SingleApp.Instance().CurrentWork.CreateInstance(schemaId, ownerId);
            data.SchemaId = this.SchemaId;
            data.Value = this.GetIncrementName(data, "");
            this.AddNewData(data, ownerId);
            // The button's first stereotype is applied, so the button must carry at least one.
            data.TrySetDataPropertyValue("Applied Stereotype", toolBarButton.Stereotypes[0]);
            ProductTreeServiceProxyer.Instance().AddTreeNode(data);
            CreateExtraDatasFor(schemaId, data);
            return data;
        }
        /// <summary>
        /// Always tries to add a return parameter under the owner. An Activity behaviour also gets
        /// a parameter node bound to that parameter, and a StateMachine behaviour gets a region.
        /// Any other behaviour id gets only the parameter.
        /// </summary>
        private void CreateExtraDatasFor(string behaviorId,DataItem owner)
        {
            DataItem parameter = SingleApp.Instance().CurrentWork.CreateInstance(SchemaOrigin.Original.ToSchemaId("Parameter"), owner.Id);
            if (parameter != null)
            {
                parameter.Value = this.GetIncrementName(parameter, "");
                this.AddNewData(parameter, owner.Id);
                // The parameter and the parameter node below are given the same fixed type id.
                parameter.TrySetDataPropertyValue("type", "65107d95-ed63-8cb0-b0ac-6b28bbfd8efb");
                parameter.TrySetDataPropertyValue("direction", "return");
                ProductTreeServiceProxyer.Instance().AddTreeNode(parameter);
            }
            if (behaviorId == SchemaOrigin.Original.ToSchemaId("Activity"))
            {
                DataItem vsNode = SingleApp.Instance().CurrentWork.CreateInstance(SchemaOrigin.Original.ToSchemaId("ActivityParameterNode"),owner.Id);
                
                if (vsNode != null)
                {
                    vsNode.Value = this.GetIncrementName(vsNode, "");
                    this.AddNewData(vsNode, owner.Id);
                    vsNode.TrySetDataPropertyValue("type", "65107d95-ed63-8cb0-b0ac-6b28bbfd8efb");
                    // The node is linked to the return parameter by id, which ties the node to the
                    // parameter created above.
                    vsNode.TrySetDataPropertyValue("parameter", parameter.Id);
                    ProductTreeServiceProxyer.Instance().AddTreeNode(vsNode);
                }
            }
            else if (behaviorId == SchemaOrigin.Original.ToSchemaId("StateMachine"))
            {
                DataItem region = SingleApp.Instance().CurrentWork.CreateInstance(SchemaOrigin.Original.ToSchemaId("Region"), owner.Id);
                
                if (region != null)
                {
                    region.Value = this.GetIncrementName(region, "");
                    this.AddNewData(region, owner.Id);
                    ProductTreeServiceProxyer.Instance().AddTreeNode(region);
                }

            }
           
        }
    }
}
