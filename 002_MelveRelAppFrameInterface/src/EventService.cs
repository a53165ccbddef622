/*
 * Provides one process-wide change notifier. ElementItem and ProjectServiceNode call
 * OnObjectChanged through Single(), which forwards to a single handler delegate while triggering
 * is on. Every member is reachable only through IEventService, because each one is implemented
 * explicitly. TriggerPause and TriggerContinue switch a shared flag that gates every notification.
 */
using System;

namespace MelveRel.AppFrame.Interface
{
    [Serializable]
    public sealed class EventService : IEventService
    {
        #region  字段

        /// <summary>
        /// Created on the first Single() call and reused after that. The constructor is private, so
        /// this is the only instance.
        /// </summary>
        private static IEventService eventService;

        #endregion

        #region IEventService

        /// <summary>
        /// Holds one delegate. Assigning it replaces any earlier subscriber, while += through the
        /// interface combines them.
        /// </summary>
        Action<object, ObjectChangedEventArgs> IEventService.ObjectChangedHandler { get; set; }
       
        /// <summary>
        /// 2024
        /// </summary>
        bool IEventService.IsTrigger { get => isTriggerEvent; }
       
        /// <summary>
        /// 初始化事件服务
        /// </summary>
        private EventService()
        {
        }
        /// <summary>
        /// 2023
        /// </summary>
        /// <returns>事件服务</returns>
        public static IEventService Single()
        {
            if (eventService == null)
            {
                eventService = new EventService();
            }
            return eventService;
        }

        /// <summary>
        /// 触发对象改变事件2023
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="name">当前改变对象名称</param>
        /// <param name="oldValue">旧值</param>
        /// <param name="newValue">新值</param>
        /// <param name="tag">临时标记</param>
        void IEventService.OnObjectChanged(object sender, string name, object oldValue, object newValue, object tag)
        {
            // While paused, changes are dropped rather than queued, and nothing replays them on
            // TriggerContinue.
            if (isTriggerEvent)
            {
                ((IEventService)this).ObjectChangedHandler?.Invoke(sender, new ObjectChangedEventArgs(name, oldValue, newValue, tag));
            }
        }

        /// <summary>
        ///  2024 暂停触发事件
        /// </summary>
        void IEventService.TriggerPause()
        {
            // The pause is a plain flag, not a counter, so one TriggerContinue resumes events even
            // after two pauses.
            isTriggerEvent = false;
        }
        /// <summary>
        /// 2024
        /// </summary>
        void IEventService.TriggerContinue()
        {
            isTriggerEvent = true;
        }

        #endregion IEventService

        #region 私有
        private bool isTriggerEvent = true;
        #endregion 私有
    }
}
