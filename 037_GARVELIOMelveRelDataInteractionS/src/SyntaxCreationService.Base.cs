using System.Collections.Generic;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.UMLSyntax.Additional;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLParser.MDElement;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    /// <summary>
    /// Shared state of the syntax creation service: the single instance, the ids built in simple
    /// (light) form and in full form during one export, and the base attributes every element gets.
    /// </summary>
    public partial class SyntaxCreationService
    {
        /// <summary>Ids recorded as built only in simple form, to be exported in full later.</summary>
        public HashSet<string> XmiExportSimpleDataIds { get; } = new();

        /// <summary>Ids whose full build has started; a repeat returns only base attributes.</summary>
        public HashSet<string> XmiExportFullDataIds { get; } = new();

        /// <summary>The map items of the diagram being converted; replaced at the start of each conversion.</summary>
        private List<ElementItem> AllMaps = new();

        /// <summary>The line elements generated for the diagram being converted.</summary>
        private List<MDLineElement> MDLineEles = new();

        /// <summary>The diagram elements already written in the current conversion (one per id).</summary>
        private List<MDElement> MDExportElements = new();

        /// <summary>The swimlane head items of the diagram being converted.</summary>
        private List<ElementItem> ElementsOfSwim = new();

        /// <summary>Map base types handled separately, so the general pass skips them.</summary>
        private List<string> RemoveSpeBaseType = new();

        /// <summary>Map element types handled separately, so the general pass skips them.</summary>
        private List<string> RemoveSpeElementType = new();

        private SyntaxCreationService()
        {
            stereotypeNodes = new List<AdditionalStereotypeNode>();
        }

        public static SyntaxCreationService Instance()
        {
            return instance ??= new SyntaxCreationService();
        }

        /// <summary>
        /// The stereotype nodes collected during the export. The same list object stays in use,
        /// so a view that took it sees nodes added later.
        /// </summary>
        public List<AdditionalStereotypeNode> StereotypeNodes => stereotypeNodes;

        /// <summary>
        /// Starts a new export: forgets the recorded simple/full ids and the collected stereotype nodes.
        /// </summary>
        public void ClearExportXmiArray()
        {
            XmiExportSimpleDataIds.Clear();
            XmiExportFullDataIds.Clear();
            stereotypeNodes.Clear();
        }

        /// <summary>
        /// Records the id as built in simple form only, unless it is already fully built.
        /// </summary>
        private void AddSimpleCreateData(string id)
        {
            if (string.IsNullOrEmpty(id) || XmiExportFullDataIds.Contains(id))
            {
                return;
            }

            XmiExportSimpleDataIds.Add(id);
        }

        /// <summary>
        /// True when the full build of this id has already been done (or is under way), so the
        /// caller must not fill it again; this also ends cycles. Otherwise the id is recorded as
        /// fully built from now on and false is returned.
        /// </summary>
        private bool DecideIsFullCreatedData(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            if (!XmiExportFullDataIds.Add(id))
            {
                return true;
            }

            XmiExportSimpleDataIds.Remove(id);
            return false;
        }

        /// <summary>
        /// Base attributes of every element: the XMI id from the item's id and its stereotype nodes;
        /// a named element also gets the name (the item's value) and its visibility.
        /// </summary>
        private void SetBaseAttribute(Element element, DataItem dataItem)
        {
            element.setXmiId(dataItem.Id);
            SetStereotypeNodes(dataItem);
            if (element is NamedElement namedElement)
            {
                namedElement.setName(dataItem.Value);
                namedElement.setVisibility(GetVisibilityKindBy(dataItem));
            }
        }
            /// <summary>
        /// Turns stored map geometry ("x,y,width,height", "x,y" or one length, written as
        /// doubles) into whole numbers joined by ',', as the XMI diagram geometry holds them.
        /// A missing value gives "0"; a part that is no number becomes 0.
        /// </summary>
        private string CovertGeoData(string geoData)
        {
            if (string.IsNullOrWhiteSpace(geoData))
            {
                return "0";
            }

            var parts = geoData.Split(',');
            var numbers = new List<string>(parts.Length);
            foreach (var part in parts)
            {
                var text = part.Trim();
                if (!double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out double value)
                    && !double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    value = 0;
                }

                numbers.Add(((int)System.Math.Round(value, System.MidpointRounding.AwayFromZero)).ToString());
            }

            return string.Join(",", numbers);
        }
    }
}
