/*
 * Sets up the glossary table's columns from the schema properties of the custom ids. "术语" is bound
 * to the name property and "描述" to the Documention property, both as fixed columns. "元素ID", bound
 * to id, is a hidden column. A property that is not found gives a column whose id is null.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.Property.Models;
using System.Collections.Generic;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.Property.TableViewModels
{
    public class GlossaryTableViewModel : BaseTableViewModel
    {
        public GlossaryTableViewModel() : base()
        {
        }

        protected override void InitData()
        {
            List<string> customIds = GetCustomIds();

            // Both lists are rebuilt on each call, replacing any earlier columns.
            fixedCols = new List<TableColumnEntity>
            {
                new TableColumnEntity("术语", GetSchemaProperty(customIds, "name")?.Id),
                new TableColumnEntity("描述", GetSchemaProperty(customIds, "Documention")?.Id)
            };

            CustomHideColumns = new List<TableColumnEntity>
            {
                new TableColumnEntity("元素ID", GetSchemaProperty(customIds, "id")?.Id)
            };
        }
    }
}
