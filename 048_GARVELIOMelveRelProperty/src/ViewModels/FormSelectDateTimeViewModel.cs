/*
 * Holds a SelectDateTimeViewModel for a date-time selection form and passes initialization through
 * to it. SelectDataId is a settable property not read in this class.
 */
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel;

namespace GARVELIO.MelveRel.Property.ViewModels
{
    public class FormSelectDateTimeViewModel : ViewModelBase  
    {
        public string SelectDataId { get; set; } = null!;
        public FormSelectDateTimeViewModel()
        {
            _DateTimeViewModel = new SelectDateTimeViewModel();
        }

        #region 绑定日期和时间属性
        private SelectDateTimeViewModel _DateTimeViewModel;

        public SelectDateTimeViewModel DateTimeViewModel
        {
            get
            {
                return _DateTimeViewModel;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _DateTimeViewModel, value, nameof(DateTimeViewModel));
            }
        }
        #endregion

        /// <summary>
        /// Recreates the inner view model if it was set to null, then forwards the element and
        /// date-time id to it.
        /// </summary>
        public void InitControlData(DataItem mainData, string dateTimeId)
        {
            if (DateTimeViewModel == null)
            {
                DateTimeViewModel = new SelectDateTimeViewModel();
            }
            DateTimeViewModel.InitControlData(mainData, dateTimeId);
        }
    }
}
