/*
 * Contract for showing a data item's differing properties in a comparison view, optionally
 * read-only.
 */
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Interface.Compare
{
    public interface ICompareProperty
    {
        void ShowProperty(DataItem dataItem, List<DifferenceProperty> properties, bool readOnly);
    }
}
