/*
 * Holds one entry for the wizard's drop-down lists. Text is what the user sees, and ToString
 * returns it. Value is the key the view model matches on. Both setters raise a change notification
 * only when the value actually differs.
 */
using ReactiveUI;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel
{
    public class CustomItem: ViewModelBase
    {
        /// <summary>
        /// 文本数据
        /// </summary>
        private string _Text = null!;
        /// <summary>
        /// 值数据
        /// </summary>
        private string _Value = null!;

        /// <summary>
        /// 文本数据
        /// </summary>
        public string Text
        {
            get => _Text;
            set
            {
                this.RaiseAndSetIfChanged(ref _Text, value);
            }
        }

        /// <summary>
        /// 值数据
        /// </summary>
        public string Value
        {
            get => _Value;
            set
            {
                this.RaiseAndSetIfChanged(ref _Value, value);
            }
        }

        /// <summary>
        /// 文本数据
        /// </summary>
        public override string ToString()
        {
            // Returning Text lets a list that binds this item without a template show its display
            // string.
            return this.Text;
        }
    }
}
