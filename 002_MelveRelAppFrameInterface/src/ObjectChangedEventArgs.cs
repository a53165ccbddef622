/*
 * Carries one change notification: the property name, the old and new values and an optional tag,
 * all fixed at construction through private setters. EventService builds one per OnObjectChanged
 * call. The senders pass the property name via nameof, such as "Caption" or "ProjectName".
 */
using System;

namespace MelveRel.AppFrame.Interface
{
    [Serializable]
    public sealed class ObjectChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 2023
        /// </summary>
        /// <param name="name">当前触发改变的属性名称</param>
        /// <param name="oldValue">旧值</param>
        /// <param name="newValue">新置</param>
        /// <param name="tag">临时标记</param>
        public ObjectChangedEventArgs(string name, object oldValue, object newValue, object tag = null)
        {
            ObjectName = name;
            OldValue = oldValue;
            NewValue = newValue;
            Tag = tag;
        }

        #region  属性

        public string ObjectName { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
        public object Tag { get; private set; }
        #endregion
    }
}
