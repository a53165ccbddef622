/*
 * Holds the text of a multi-line input dialog in one property that raises a change notification
 * when given a different value; nothing is initialized, so InputText starts as null.
 */
using ReactiveUI;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    /// <summary>
    /// 多行文本输入窗口VM
    /// </summary>
    public class MultiLineTextInputViewModel : ViewModelBase
    {
        #region Attribute Fields
        /// <summary>
        /// 输入文本内容
        /// </summary>
        private string _InputText;
        #endregion


        #region Life Cycle
        public MultiLineTextInputViewModel()
        {
        }
        #endregion


        #region Auxiliary Properties
        /// <summary>
        /// 输入框的文本内容
        /// </summary>
        public string InputText
        {
            get => _InputText;
            // Setting the same value again raises no notification.
            set => this.RaiseAndSetIfChanged(ref _InputText, value);
        }
        #endregion
    }
}
