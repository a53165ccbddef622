/*
 * Models a transition without event or condition, holding its targets, its type and a lazily
 * computed transition domain. On first read, TransitionDomain works out the domain from the
 * parent's ancestry, the targets and whether the transition is internal, then caches it. A null
 * result is remembered by a flag so the search is not repeated. IsTypeInternal and the
 * compound-state check feed that computation.
 */
using System.Collections.Generic;

namespace MelveRel.Engine.Scxml2.Model
{
    /// <summary>
    ///     创建一个没有关联事件或条件的SimpleTransition。
    ///     但是SimpleTransition都是target=“foo” for the initial="foo"
    ///     属性需要映射，并且在<see cref="State.GetInitial() "/>
    ///     调用顶级SCXML元素，<scxml>。
    /// </summary>
    [System.Serializable]
    public class SimpleTransition : Executable, IObservable
    {
        /// <summary>
        ///     当作用域被确定为调用的scxml文档
        /// </summary>
        private bool ScxmlTransitionDomain;

        /// <summary>
        ///     沿着此转换范围的最核心状态.
        /// </summary>
        private TransitionalState transitionDomain;

        public int ObservableId { get; set; }


        /// <summary>
        ///     无事件或条件转移id。
        /// </summary>
        public string Id { get; set; }
        public bool IsDerive { get; set; }

        /// <summary>
        ///     一个转换类型可以设置为"internal"外部"
        ///     默认为external
        /// </summary>
        public TransitionType Type { get; set; }


        /// <summary>
        ///     See the W3C Spec section:
        ///     <see
        ///         cref="http://www.w3.org/TR/2012/WD-scxml-20120112/#Conformance-DataModel-Algorithm" />
        /// </summary>
        public TransitionalState TransitionDomain
        {
            get
            {
                TransitionalState target = transitionDomain;
                // A targetless transition returns null without setting the flag. A set flag means
                // an earlier search found no state, so null is returned straight away.
                if (target == null && (Targets.Count > 0) && !ScxmlTransitionDomain)
                {
                    if (Parent != null)
                    {
                        if (IsTypeInternal())
                        {
                            // The domain of an internal transition is its parent state.
                            transitionDomain = Parent as TransitionalState;
                        }
                        else
                        {
                            // Walks the parent's ancestor indexes downward, considering only
                            // compound State ancestors. It picks the first index where every
                            // target has an ancestor at that index identical to the parent's.
                            for (int i = Parent.NumberOfAncestors - 1; i > -1; i--)
                            {
                                if (IsCompoundStateParent(Parent.AncestorOf(i) as TransitionalState))
                                {
                                    bool domainFound = true;
                                    foreach (TransitionTarget tt in Targets)
                                    {
                                        if (!(i < tt.NumberOfAncestors))
                                        {
                                            // A target with too few ancestors moves i to that
                                            // target's count. The loop's decrement then resumes at
                                            // the highest index that target has.
                                            i = tt.NumberOfAncestors;
                                            domainFound = false;
                                            break;
                                        }
                                        if (tt.AncestorOf(i) != Parent.AncestorOf(i))
                                        {
                                            domainFound = false;
                                            break;
                                        }
                                    }
                                    if (domainFound)
                                    {
                                        transitionDomain = Parent.AncestorOf(i) as TransitionalState;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    target = transitionDomain;
                    if (target == null)
                    {
                        // With no parent or no shared compound ancestor, the flag records the null
                        // result for later reads.
                        ScxmlTransitionDomain = true;
                    }
                }
                return target;
            }
        }

        /// <summary>
        ///     瞬移目的地
        /// </summary>
        public List<TransitionTarget> Targets { get; private set; }

        /// <summary>
        ///     下一个属性
        /// </summary>
        public string Next { get; set; }

        public SimpleTransition()
        {
            Targets = new List<TransitionTarget>();
        }


        /// <summary>
        ///     如果瞬移是内部的就返回true。
        /// </summary>
        public bool IsTypeInternal()
        {
            bool result = (Type == TransitionType.Internal)
                          && IsCompoundStateParent(Parent as TransitionalState);
            // Internal needs Type Internal, a compound State parent, and every target a descendant
            // of that parent. A targetless internal transition passes on the first two alone.
            if (result && Targets.Count > 0)
            {
                foreach (TransitionTarget t in Targets)
                {
                    if (!t.IsDescendantOf(Parent))
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }

        private bool IsCompoundStateParent(TransitionalState ts)
        {
            // Null, a transitional state that is not a State, and an atomic State all give false.
            return (ts != null) && ts is State && (ts as State).IsComposite;
        }
    }
}
