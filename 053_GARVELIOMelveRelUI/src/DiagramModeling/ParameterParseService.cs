/*
 * Reads the specification expression of each constraint owned by a constraint block and creates
 * one constraint parameter under that block for every identifier found there. Each new parameter
 * is then added to the product tree. One HashSet, seeded with the names of the block's existing
 * parameters, is shared across all of the block's constraints, so each name leads to at most one
 * creation per call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    /// <summary>
    /// 约束块"解析并创建参数"：读出约束块中各约束的表达式，为其中的变量创建同名的约束参数
    /// (已有同名约束参数的变量不再创建；后跟"("的名字是函数，不算变量)。
    /// </summary>
    public class ParameterParseService
    {
        private static ParameterParseService _instance;

        public static ParameterParseService Instance() => _instance ??= new ParameterParseService();

        /// <summary>
        /// A candidate starts with a letter or underscore and continues with word characters. The
        /// lookbehind rejects a start preceded by a word character or a dot, so "a.b" yields only
        /// "a" and "1e5" yields nothing.
        /// </summary>
        private static readonly Regex VariableRegex = new Regex(@"(?<![\w\.])[A-Za-z_\p{L}][\w]*(?!\s*\()", RegexOptions.Compiled);

        public void ParseAndCreatePars(DataItem constraintBlock)
        {
            var work = SingleApp.Instance().CurrentWork;
            // Nothing is created when the block is null or when the current work reports no
            // children for it.
            if (constraintBlock == null || !work.TryGetChildDataItemsByOwner(constraintBlock.Id, out List<DataItem> children)) return;
            string parameterSchemaId = "ConstraintParameter".ToSchemaId();
            var names = new HashSet<string>(children.Where(o => o.SchemaId.IsGeneralizationFrom(parameterSchemaId)).Select(o => o.Value));
            foreach (var constraint in children.Where(o => o.SchemaId.IsGeneralizationFrom("Constraint".ToSchemaId())))
            {
                // Constraints without a readable specification, or with a blank expression, are
                // skipped.
                if (!constraint.TryGetDisplayValueOfValueSpecification("specification", out string expression, out _) || string.IsNullOrWhiteSpace(expression)) continue;
                foreach (Match match in VariableRegex.Matches(expression))
                {
                    // Add returns false both for existing parameter names and for names already
                    // seen in an earlier match or constraint. The name is recorded before
                    // creation, so a CreateNew that returns null is not retried for that name in
                    // the same call.
                    if (!names.Add(match.Value)) continue;
                    var parameter = DataCreationService.GetService<INonRelationalDataCreation>(parameterSchemaId).CreateNew(constraintBlock.Id, match.Value);
                    if (parameter != null) ProductTreeServiceProxyer.Instance().AddTreeNode(parameter, TreeOperate.CreateNew);
                }
            }
        }
    }
}
