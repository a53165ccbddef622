/*
 * Orders solution models so that each model that writes a value comes before every model that
 * reads it, and returns null when the dependencies form a cycle. Each model becomes a node keyed
 * Pid@Key. Its inputs and outputs are widened by walking its connection lines recursively, so
 * parameters reached through internal connections also take part in matching. Nodes are linked
 * when an input Key of one equals an output Key of another, and Kahn's algorithm then runs over
 * those links.
 */
using MelveRel.Engine.SchedulingEngine.Models;

namespace MelveRel.Engine.CalculateEngine
{
    /// <summary>
    /// 表达式排序器-辅助类
    /// </summary>
    internal class ExpressionSorter
    {
        /// <summary>
        /// 拓扑排序
        /// </summary>
        internal static List<SolutionModel>?  TopologicalSort(List<SolutionModel> models)
        {
            var nodes= new List<ExpressionNode>();
            foreach (var item in models)
            {
                nodes.Add(ConvertToExpressionNode(item));
            }

            // Node i depends on node j when any input of i has the same scope@id Key as an output
            // of j. Pairs with equal node Keys are skipped, so a model never depends on itself.
            for (int i = 0; i < nodes.Count; i++)
            {
                for (int j = 0; j < nodes.Count; j++)
                {
                    if (nodes[i].Key==nodes[j].Key) continue;
                    var innerExist = nodes[i].Inputs.Exists(o =>
                    {
                        return nodes[j].Outputs.Exists(a=>a.Key==o.Key);
                    });
                    if (innerExist)
                        nodes[i].Dependcies.Add(nodes[j]);
                }
            }

            var sortedList = new List<ExpressionNode>();

            // 初始化入度字典
            var inDegree = nodes.ToDictionary(node => node, node => 0);

            // In-degree here counts how many nodes read from a node. The queue therefore starts
            // with nodes nobody reads from, and sortedList comes out with readers ahead of the
            // writers they read.
            foreach (var node in nodes)
            {
                foreach (var dependency in node.Dependcies)
                {
                    inDegree[dependency]++;
                }
            }

            // 将入度为0的节点添加到队列中
            var queue = new Queue<ExpressionNode>(inDegree.Where(kvp => kvp.Value == 0).Select(kvp => kvp.Key));

            // 执行拓扑排序
            while (queue.Any())
            {
                var node = queue.Dequeue();
                sortedList.Add(node);

                foreach (var dependency in node.Dependcies)
                {
                    inDegree[dependency]--;
                    if (inDegree[dependency] == 0)
                    {
                        queue.Enqueue(dependency);
                    }
                }
            }

            // 检查是否存在环
            if (sortedList.Count != nodes.Count)
            {
                // Fewer sorted nodes than nodes means a cycle kept some in-degrees above zero, so
                // those nodes were never enqueued.
                return null;
            }
            else
            {
                // Ordering by position in sortedList and then reversing puts writers first.
                // Example: A outputs x and B reads x, so B depends on A. sortedList is [B, A],
                // ordering gives B, A, and Reverse returns A, B.
                return models.OrderBy(p => sortedList.FindIndex(a => a.Key == (p.Pid + "@" + p.Key))).Reverse().ToList();
            }
        }

        private static ExpressionNode ConvertToExpressionNode(SolutionModel model)
        {
            var node = new ExpressionNode(model.Pid + "@" + model.Key, model.Name + "::" + model.ScriptExpress);
            //第一步和第二步入参和出参要拼接内部参与运算的出参和入参
            foreach (var item in model.Parameters)
            {
                if (item.Direction == DirectionEnum.IN)
                {
                    var inParam = new ParameterChain(item.ActionScope, item.DataId, item.Name, 0);
                    node.Inputs.Add(inParam);
                    // The parameter's own chain has priority 0. FillParameterChain then follows
                    // connection lines backward and adds their source parameters as further
                    // inputs.
                    FillParameterChain(node, model, inParam, true);
                }
                else if (item.Direction == DirectionEnum.OUT)
                {
                    var outParam = new ParameterChain(item.ActionScope, item.DataId, item.Name, 0);
                    node.Outputs.Add(outParam);
                    // For outputs the walk goes forward, adding connection targets instead of
                    // sources.
                    FillParameterChain(node, model, outParam, false);
                }
            }
            return node;
        }
        private static void FillParameterChain(ExpressionNode node, SolutionModel model, ParameterChain previousPar,bool isInput)
        {
            if (isInput)
            {
                var targetList = model.ConnectionLines.FindAll(o => o.TargetParameter.DataId == previousPar.Id && o.TargetParameter.ActionScope==previousPar.Scope);
                if (targetList.Any())
                {
                    foreach (var conn in targetList)
                    {
                        // A source already recorded under the same parent Key is skipped, which
                        // also keeps the walk from repeating that branch.
                        var exist= node.Inputs.Exists(o => o.Scope == conn.SourceParameter.ActionScope && o.Id == conn.SourceParameter.DataId && o.DependencyKey == previousPar.Key);
                        if (exist) continue;
                        // Post-increment gives the new chain the parent's current priority and
                        // then raises the parent's. A parent at 0 therefore hands 0, 1 and 2 to
                        // its first, second and third children.
                        var currPar = new ParameterChain(conn.SourceParameter.ActionScope, conn.SourceParameter.DataId, conn.SourceParameter.Name, previousPar.Priority++, previousPar.Key);
                        node.Inputs.Add(currPar);
                        // Parameters of kind 1 are added to the list but not followed any further.
                        if (conn.SourceParameter.ParameterKind == 1) continue;
                        FillParameterChain(node,model,currPar,isInput);
                    }
                }
            }
            else
            {
                var sourceList = model.ConnectionLines.FindAll(o => o.SourceParameter.DataId == previousPar.Id && o.SourceParameter.ActionScope == previousPar.Scope);
                if (sourceList.Any())
                {
                    foreach (var conn in sourceList)
                    {
                        var exist=node.Outputs.Exists(o => o.Scope == conn.TargetParameter.ActionScope && o.Id == conn.TargetParameter.DataId && o.DependencyKey == previousPar.Key);
                        if (exist) continue;
                        var currPar= new ParameterChain(conn.TargetParameter.ActionScope, conn.TargetParameter.DataId, conn.TargetParameter.Name, previousPar.Priority++, previousPar.Key);
                        node.Outputs.Add(currPar);
                        if (conn.TargetParameter.ParameterKind == 1) continue;
                        FillParameterChain(node,model,currPar,isInput);
                    }
                }
            }
        }
        private class ExpressionNode
        {
            public string Key { get; set; }
            public string Express { get; set; }
            /// <summary>
            /// Nodes that this node reads from, filled in by the pairwise check in TopologicalSort.
            /// </summary>
            public List<ExpressionNode> Dependcies { get; set; }
            public List<ParameterChain> Inputs { get; set; }
            public List<ParameterChain> Outputs { get; set; }
            public ExpressionNode(string key, string expr)
            {
                Key = key;
                Express = expr;
                Dependcies = new List<ExpressionNode>();
                Inputs= new List<ParameterChain>();
                Outputs= new List<ParameterChain>();
            }
        }

        private class ParameterChain
        {
            public ParameterChain(string scope,string id,string name,int priority,string dependencyKey = "")
            {
                Scope = scope;
                Id=id;
                Name=name;
                // Key is scope@id, and it is what dependency matching in TopologicalSort compares.
                // Name and Priority take no part in that matching.
                Key = scope + "@" + id;
                Priority = priority;
                DependencyKey = dependencyKey;
            }
            /// <summary>
            /// 作用域-Pid@Key
            /// </summary>
            public string Key { get;private set; }
            /// <summary>
            /// 作用域
            /// </summary>
            public string Scope { get; set; }
            /// <summary>
            /// 数据Key
            /// </summary>
            public string Id { get; set; }
            /// <summary>
            /// 变量名
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// 优先级
            /// </summary>
            public int Priority { get; set; }
            /// <summary>
            /// 依赖的父变量Key
            /// </summary>
            public string DependencyKey { get; set; } = "";
        }
    }
}
