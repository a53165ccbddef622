/*
 * Base class for dialog view models that carry a header model. CloseWindow raises RequestClose
 * with a result object for whichever view subscribed, and does nothing when there are no
 * subscribers.
 */
using global::MelveRel.AppFrame.Core;
using global::MelveRel.AppFrame.Core.Extends;
using System;
using global::MelveRel.AppFrame.Interface;
using Ursa.Controls;
using GARVELIO.MelveRel.Interface;
using ReactiveUI;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    /// <summary>
    /// 带界面标题信息的弹窗基类
    /// </summary>
    public abstract class SysWindow : ViewModelBase
    {
        public event Action<object?>? RequestClose;

        public TitleViewModel TitleViewModel { get; protected set; }

        public void CloseWindow(object obj)
        {
            this.RequestClose?.Invoke(obj);
        }

    }
}
