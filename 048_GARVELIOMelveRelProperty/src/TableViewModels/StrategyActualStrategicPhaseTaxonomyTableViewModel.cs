/*
 * Sets up the column layout of a property table for strategic phase elements by overriding the
 * base table's data initialisation. InitData fetches the custom ids once and resolves each
 * column's schema property id from a schema key. It then fills two lists: fixedCols and the base
 * class's CustomHideColumns. Each call of InitData replaces both lists with new instances.
 */
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command;
using Avalonia.Controls;
using Avalonia.Data;
using MelveRel.Collaboration.Model;
using MelveRel.Collaboration;
using Grpc.Core;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using Newtonsoft.Json.Linq;
using GARVELIO.MelveRel.Modelib;

namespace GARVELIO.MelveRel.Property.TableViewModels
{
    public class StrategyActualStrategicPhaseTaxonomyTableViewModel : BaseTableViewModel
    {
        public StrategyActualStrategicPhaseTaxonomyTableViewModel() : base()
        {

        }
        protected override void InitData()
        {
            // Fetched once and passed to every lookup below, so all twenty column lookups resolve
            // against the same id set.
            List<string> customIds = GetCustomIds();
            // Fourteen columns in list order, each pairing a header label with the id found for a
            // schema key; when GetSchemaProperty returns null, the null-conditional leaves the id
            // null and the column is still added.
            fixedCols = new List<TableColumnEntity>() {
                    new TableColumnEntity("名称",GetSchemaProperty(customIds, "name")?.Id),
                    new TableColumnEntity("类型",GetSchemaProperty(customIds, "classifier")?.Id),
                    new TableColumnEntity("目标",GetSchemaProperty(customIds, "goal")?.Id),
                    new TableColumnEntity("起始日期",GetSchemaProperty(customIds, "startDate")?.Id),
                    new TableColumnEntity("结束日期",GetSchemaProperty(customIds, "endDate")?.Id),
                    new TableColumnEntity("战略阶段的运行结构",GetSchemaProperty(customIds, "operationalArchitectureOfStrategicPhase")?.Id),
                    new TableColumnEntity("战略阶段的资源结构",GetSchemaProperty(customIds, "resourceArchitectureOfStrategicPhase")?.Id),
                    new TableColumnEntity("阶段能力",GetSchemaProperty(customIds, "phasesCapability")?.Id),
                    new TableColumnEntity("愿景",GetSchemaProperty(customIds, "vision")?.Id),
                    new TableColumnEntity("所属元素",GetSchemaProperty(customIds, "owner")?.Id),
                    new TableColumnEntity("应用构造型",GetSchemaProperty(customIds, "Applied Stereotype")?.Id),
                    new TableColumnEntity("规约",GetSchemaProperty(customIds, "specification")?.Id),
                    new TableColumnEntity("描述",GetSchemaProperty(customIds, "To Do")?.Id),
                    new TableColumnEntity("文档",GetSchemaProperty(customIds, "Documention")?.Id),
                };
            // Five entries repeat the last five fixed columns with the same labels and keys, so
            // those columns are in both lists; the element id column appears only here.
            base.CustomHideColumns = new List<TableColumnEntity>() {
                    new TableColumnEntity("所属元素",GetSchemaProperty(customIds, "owner")?.Id),
                    new TableColumnEntity("应用构造型",GetSchemaProperty(customIds, "Applied Stereotype")?.Id),
                    new TableColumnEntity("规约",GetSchemaProperty(customIds, "specification")?.Id),
                    new TableColumnEntity("描述",GetSchemaProperty(customIds, "To Do")?.Id),
                    new TableColumnEntity("文档",GetSchemaProperty(customIds, "Documention")?.Id),
                    new TableColumnEntity("元素ID",GetSchemaProperty(customIds, "ElementID")?.Id),
                };
        }
    }
}
