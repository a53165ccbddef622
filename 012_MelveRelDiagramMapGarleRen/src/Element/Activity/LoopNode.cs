/*
 * Builds a loop node as a rectangle split into clause regions. When it is created on a diagram
 * that has no "DynCreateNode" value, it adds setup, test and body regions in that order through
 * CreateClauseRegion. That method names each region from the matching configurable name property.
 * The plain CreateRegion override returns null, so regions come only through the clause path. The
 * three names are read and written along with the element.
 */
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity
{
    public class LoopNode : RegionizedRectangle
    {
        public string BodyRegionName { get; set; } = "body";

        public string SetupRegionName { get; set; } = "setup";

        public string TestRegionName { get; set; } = "test";

        protected override string RegionTypeId => "2300";

        protected override bool ShowBorderOfFirstRegion { get; } = false;

        public override void CreatedElement(IDiagram diagram)
        {
            base.CreatedElement(diagram);
            // A non-null "DynCreateNode" value on the diagram skips creating the three default
            // regions.
            if (diagram.GetValue("DynCreateNode") == null)
            {
                CreateClauseRegion(ClauseRegionType.Setup);
                CreateClauseRegion(ClauseRegionType.Test);
                CreateClauseRegion(ClauseRegionType.Body);
            }
        }

        public override Region CreateRegion(string businessId = null, string id = null, string name = null, string text = null)
        {
            return null;
        }

        public virtual ClauseRegion CreateClauseRegion(ClauseRegionType regionType, string businessID = null, string id = null, string name = null,
            string text = null)
        {
            // If the created region is not a ClauseRegion, nothing is added and null is returned.
            // Type and name are set together in one UpdateValue call. A type with no mapped name
            // leaves both unset, but the region is still added.
            var regionElement = CreatePureRegion(businessID, true, id, name, text);
            if (regionElement is ClauseRegion region)
            {
                var regionName = GetRegionName(regionType);
                if (regionName != null)
                    Diagram.UpdateValue(region, new[] { "RegionType", "RegionName" }, new object[] { regionType, regionName });
                AddRegion(region);
                return region;
            }
            return null;
        }

        /// <summary>
        /// Maps Setup, Test and Body to their name properties and returns null for any other value.
        /// </summary>
        private string GetRegionName(ClauseRegionType type)
        {
            switch (type)
            {
                case ClauseRegionType.Setup:
                    return SetupRegionName;
                case ClauseRegionType.Test:
                    return TestRegionName;
                case ClauseRegionType.Body:
                    return BodyRegionName;
            }
            return null;
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            entities.ReadValueFrom("setupRegionName", ed => { SetupRegionName = ed.Value; }, !isTemplate);
            entities.ReadValueFrom("testRegionName", ed => { TestRegionName = ed.Value; }, !isTemplate);
            entities.ReadValueFrom("bodyRegionName", ed => { BodyRegionName = ed.Value; }, !isTemplate);
        }

        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            entities.Write("setupRegionName", SetupRegionName, false);
            entities.Write("testRegionName", TestRegionName, false);
            entities.Write("bodyRegionName", BodyRegionName, false);
        }
    }
}
