using System;
using System.Collections.Generic;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.MQ;
using MelveRel.Engine.Scxml2.Env;

namespace MelveRel.Engine.Scxml2.Model
{
    /// <summary>
    ///     <p>
    ///     将SCXML状态映射为对象。
    /// </summary>
    [Serializable]
    public class SCXML : IObservable
    {
        /// <summary>
        ///     解析的scxml文件中生成的transitiontarget的id前缀。
        /// </summary>
        public const string GENERATED_TT_ID_PREFIX = "_generated_tt_id_";

        /// <summary>
        ///     SC_OBSERVABLE_ID的Observable_ID。
        /// </summary>
        private const int SCXML_OBSERVABLE_ID = 0;

        /// <summary>
        /// Every document reports the same observable id, 0, whatever its Id or Name.
        /// </summary>
        public int ObservableId => SCXML_OBSERVABLE_ID;

        /// <summary>
        ///     The children.
        /// </summary>
        private List<EnterableState> Children { get; set; }


        /// <summary>
        ///     The targets.
        /// </summary>
        private Dictionary<string, TransitionTarget> Targets { get; set; }

        /// <summary>
        ///     <para>
        ///         将要生成的下一个transitiontarget的ID。 id为前缀+下一个Id。
        ///     </para>
        ///     <para>
        ///         generateTransitionTargetId()方法返回下一个id的实际字符串
        ///     </para>
        /// </summary>
        private long ttNextId;

        public SCXML()
        {
            Children = new List<EnterableState>();
            Targets = new Dictionary<string, TransitionTarget>();
        }


        /// <summary>
        ///     <p>
        ///         生成要添加到转换目标树但没有id的转换目标的下一个id。
        ///     </p>
        ///     <p>
        ///         每个生成的transitiontarget id都是固定前缀，后跟从零开始计数的transitiontarget。。
        ///     </p>
        /// </summary>
        public string GenerateTransitionTargetId => GENERATED_TT_ID_PREFIX + ttNextId++;

        /// <summary>
        ///     <p>
        ///         SCXML Script的全局使用上下文，如javascript、rhino
        ///         or beanshell context。如果脚本全局使用上下文被配置，则将会由执行引擎创建
        ///         当SCXML文档开始执行时。需要注意的是，在本规范中没有指定使用全局脚本上下文，
        ///         但是对于没有外部实现的scxml来说，这是一个很好的特性设置。
        ///     </p>
        /// </summary>
        public Script GlobalScript { get; set; }

        /// <summary>
        ///     <p>
        ///         The URI Source Resolver used by this SCXML.
        ///         This can be used by the actions to retrieve documents specified by content Urls
        ///         defined in the SCXML document.
        ///     </p>
        /// </summary>
        public IPathResolver PathResolver { get; set; }

#pragma warning disable CA1819
        public SimpleTransition InitialTransition { get; set; }

#pragma warning disable CA1819
        public DataModel DataModel { get; set; }

        public bool IsLateBinding { get; set; }

        /// <summary>
        /// Returns the live list, so adding to it changes what GetFirstChild returns.
        /// </summary>
        public List<EnterableState> GetChildren()
        {
            return Children;
        }

        /// <summary>
        /// Returns null instead of throwing when the document has no child states.
        /// </summary>
        public EnterableState GetFirstChild()
        {
            if (Children.Count > 0) return Children[0];
            return null;
        }

        public void AddChild(EnterableState state)
        {
            Children.Add(state);
        }

        public Dictionary<string, TransitionTarget> GetTargets()
        {
            return Targets;
        }

        /// <summary>
        /// Keyed by Id. A second target with the same Id replaces the first, and a null Id throws
        /// from the dictionary.
        /// </summary>
        public void AddTarget(TransitionTarget target)
        {
            Targets[target.Id] = target;
        }

        /// <summary>
        ///     SCXML文档版本
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        ///     xml命名空间
        /// </summary>
        public Dictionary<string, string> Namespaces { get; set; }

        /// <summary>
        ///     初始化模式
        /// </summary>
        public string Initial { get; set; }

        /// <summary>
        ///     状态机实例名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     事件ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        ///     配置文件
        /// </summary>
        public string Profile { get; set; }

        /// <summary>
        /// 执行模式为sync或async
        /// </summary>
        public string ExMode { get; set; }

        /// <summary>
        /// 数据模型名称为xpath或etc
        /// </summary>
        public string DataModeName { get; set; }

        /// <summary>
        /// 调度引擎上下文
        /// </summary>
        public JobContext SCXMLContext { get; set; }
    }
}
