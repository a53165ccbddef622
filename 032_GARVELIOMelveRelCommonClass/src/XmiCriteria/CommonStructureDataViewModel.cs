using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel
{
    /// <summary>
    /// Data structures shared by the criteria and legend dialogs. A legend's property test keeps
    /// its applied properties as the JSON text of a PropertyVisitorAcceptor in its Variable_
    /// argument (Argument.Values); the dialog writes it and the legend service reads it back.
    /// </summary>
    public class CommonStructureDataViewModel
    {
        /// <summary>Root of a property test: one element whose MdElements are the tested properties.</summary>
        public class PropertyVisitorAcceptor
        {
            public MdElement mdElement { get; set; }
        }

        /// <summary>
        /// One tested property ("QPROP:Element:" + property name), the kind of value it holds,
        /// and the values to test for.
        /// </summary>
        public class MdElement
        {
            public string PropertyID { get; set; }

            public ElementClassType ElementClass { get; set; }

            public List<ValueContainer> ValueData { get; set; }

            public List<MdElement> MdElements { get; set; }
        }

        /// <summary>One value of a tested property, as text.</summary>
        public class ValueContainer
        {
            public string TextValue { get; set; }
        }
    }
}
