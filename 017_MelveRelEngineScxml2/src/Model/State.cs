namespace MelveRel.Engine.Scxml2.Model
{
    /// <summary>
    ///     <p>
    ///         SCXML状态是可能包含其他状态的状态，映射到<State>标记。
    ///     </p>
    ///     <p>
    ///         复合状态的状态是原子或复合的，
    ///         并且具有初始值。原子状态每句是原子的或合成的,
    ///         或者是一个平行状态.
    ///         含有exactlyone状态的状态可以在某些可结束状态下结束，每个    孩子在最后进入那个州
    ///         它的任何可以结束的父母的状态。
    ///         平行状态的每一个区域必须有exactlyone状态孩子。
    ///     </p>
    /// </summary>
    [System.Serializable]
    public class State : TransitionalState
    {
        /// <summary>
        ///     <p>
        ///         复合材料一开始。
        ///         默认为SCXML父母的第一个孩子。
        ///         如果没有初始元素，则使用firstChild。
        ///         传输<see cref="初始"/>
        ///     </p>
        ///     <p>
        ///         可以是状态或其他元素的名称。
        ///     </p>
        /// </summary>
        private string first;

        /// <summary>
        ///     复合材料一开始。
        ///     默认为SCXML父母的第一个孩子。
        ///     如果既不是初始元素也不是第一个属性，那么第一个子
        ///     使用过
        /// </summary>
        private Initial initial;

        /// <summary>
        ///     <p>
        ///         初始状态的id作为复合状态进入的目标。
        ///     </p>
        /// </summary>
        public string GetFirst()
        {
            return first;
        }

        public void SetFirst(string target)
        {
            first = target;
            // The generated initial holds only Next. Its Targets list stays empty here.
            SimpleTransition st = new SimpleTransition();
            st.Next = target;
            Initial i = new Initial
            {
                Generated = true,
                Transition = st,
                Parent = this
            };
            // Replaces any Initial set earlier.
            initial = i;
        }

        /// <summary>
        ///     <p>
        ///         初始映射的<Initial>元素
        ///         <state>，<parallel>或<scxml>元素。
        ///     </p>
        /// </summary>
        public Initial GetInitial()
        {
            return initial;
        }

        public void SetInitial(Initial target)
        {
            // Clears first, so GetFirst no longer reports an id once an explicit Initial is set. A
            // null target throws on the Parent assignment.
            first = null;
            initial = target;
            target.Parent = this;
        }


        public override bool IsAtomicState()
        {
            // Atomic means no child states. History states and transitions are not counted.
            return GetChildren().Count == 0;
        }


        public bool IsSimple => IsAtomicState();


        public bool IsComposite => !IsSimple;


        /// <summary>
        /// A state is a region only when its direct parent is a Parallel.
        /// </summary>
        public bool IsRegion => Parent is Parallel;
    }
}
