using System.Collections.Generic;

namespace MelveRel.Engine.Scxml2.Model
{
    /// <summary>
    ///     包含转移<transition/>元素的事件和条件<transition cond="condition">EventName</transition>
    /// </summary>
    [System.Serializable]
    public class Transition : SimpleTransition, IDocumentOrder
    {
        /// <summary>
        ///     转换事件
        /// </summary>
        private string strEvent;

        public int Order { get; set; }

        /// <summary>
        ///     转换状态判断条件
        /// </summary>
        public string Cond { get; set; }

        /// <summary>
        ///     端口属性，只有当调用模块/subscxml时才会被忽略。
        /// </summary>
        public string Port { get; set; }


        /// <summary>
        ///     基于空格的<see cref="strEvent" />转移器列表。
        /// </summary>
        public List<string> Events { get; private set; }


        /// <summary>
        ///     如果不向此转换提供任何事件，则保存true。
        /// </summary>
        public bool IsNoEventsTransition { get; private set; }


        /// <summary>
        ///     The is all events transition
        /// </summary>
        public bool IsAllEventsTransition { get; private set; }

        /// <summary>
        ///     The trigger event
        /// </summary>
        public TriggerEvent TriggerEvent { get; set; }

        /// <summary>
        ///     <para>
        ///         Spec describes the event attribute value as 'Event descriptor(s)'.
        ///         在运行时，当状态机需要选择哪个事件能够移动时使用该值作为匹配的事件。
        ///     </para>
        ///     <para>
        ///         BNF:: = WS* (' * ' | Name ('。'名称* ('.)?)?) WS* ('WS*'名称* ('.')?)* Name
        ///         policy:name = Nmtoken # http://www.w3.org/TR/2004/REC-xml-20040204/#NT-Nmtoken
        ///     </para>
        ///     <para>
        ///         似乎这不是BNF的验证，但就是这样描述的:
        ///         http://www.w3.org/TR/2012/WD-scxml-20120112/#TransitionInformation
        ///     </para>
        /// </summary>
        public string Event
        {
            get { return strEvent; }

            set
            {
                // Whitespace is trimmed. The rest is kept as one entry, not split on spaces, so "a
                // b" gives ["a b"].
                strEvent = value?.Trim();

                if (!string.IsNullOrEmpty(strEvent))
                {
                    Events = new List<string>();
                    // "*" and ".*" both mean any event.
                    if (strEvent.Equals("*") || strEvent.Equals(".*"))
                    {
                        Events.Clear();
                        Events.Add("*");
                    }
                    else
                    {
                        string evt = strEvent;
                        // 我们把字符串拆开是因为它是以"."或 ".*"结尾，
                        // 但是如果这是唯一的字符或者evt只剩下空字符串，那么我们就按原样工作。
                        if (evt.EndsWith("*") || evt.EndsWith("."))
                        {
                            // Only one trailing character is removed, so "error.*" becomes
                            // "error." and "error." becomes "error".
                            evt = evt.Substring(0, evt.Length - 1);
                        }
                        // A lone "." leaves nothing, which makes this a no-events transition.
                        if (evt.Length > 0)
                        {
                            Events.Add(evt);
                        }
                    }
                }
                else
                {
                    // Null or blank clears the existing list, so the transition becomes a
                    // no-events transition.
                    Events.Clear();
                }
                IsNoEventsTransition = Events.Count == 0;
                // True only when the sole entry is "*".
                IsAllEventsTransition = !IsNoEventsTransition && Events[0].Equals("*");
            }
        }

        public Transition()
        {
            Events = new List<string>();
        }
    }
}
