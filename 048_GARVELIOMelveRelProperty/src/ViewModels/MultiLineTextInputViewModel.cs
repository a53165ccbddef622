/*
 * Holds the text of a multi-line input editor and raises change notification whenever InputText is
 * set to a different value, so bound views see updates.
 */
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using System.Reactive.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.Property.ViewModels
{
    public class MultiLineTextInputViewModel : ViewModelBase
    {
        private string _InputText;
        public string InputText
        {
            get => _InputText;
            set => this.RaiseAndSetIfChanged(ref _InputText, value);
        }

        public MultiLineTextInputViewModel() : base()
        {
        }

    }
}
