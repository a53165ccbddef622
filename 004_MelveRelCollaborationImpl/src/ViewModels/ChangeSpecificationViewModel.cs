/*
 * Backs a dialog that edits a lock flag and a description, exposing IsLock, CanLock and
 * Description as change-notifying properties for binding. InitData seeds the two flags before the
 * window is shown. OK passes true to CloseWindow and Cancel passes false.
 */
using MelveRel.AppFrame.UI.ViewModels;
using ReactiveUI;
using System.Reactive;

namespace MelveRel.Collaboration.Impl.ViewModels
{
    public class ChangeSpecificationViewModel : SysWindow
    {
        private bool isLock;
        public bool IsLock
        {
            set => this.RaiseAndSetIfChanged(ref isLock, value, nameof(IsLock));
            get => isLock;
        }

        private bool canLock;
        public bool CanLock
        {
            set => this.RaiseAndSetIfChanged(ref canLock, value, nameof(CanLock));
            get => canLock;
        }

        private string description;
        public string Description
        {
            set => this.RaiseAndSetIfChanged(ref description, value, nameof(Description));
            get => description;
        }

        /// <summary>
        /// 确定命令
        /// </summary>
        public ReactiveCommand<Unit, Unit> OKCommand { get; }
        /// <summary>
        /// 取消命令
        /// </summary>
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        public ChangeSpecificationViewModel()
        {
            this.OKCommand = ReactiveCommand.Create(() =>
            {
                CloseWindow(true);
            });
            this.CancelCommand = ReactiveCommand.Create(() =>
            {
                CloseWindow(false);
            });
        }

        /// <summary>
        /// Call this before showing the window. Description is not touched here, so it keeps
        /// whatever value it already had.
        /// </summary>
        public void InitData(bool isLock, bool lockEnable)
        {
            IsLock = isLock;
            CanLock = lockEnable;
        }
    }
}
