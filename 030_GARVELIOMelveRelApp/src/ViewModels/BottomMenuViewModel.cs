/*
 * Backs the bottom menu: the zoom percentage, the error count text and the enable state of the
 * canvas and presentation buttons. The constructor registers the instance as
 * GlobalInterfaceController's BottomMenuOperate, so other code pushes scale, error count and
 * button state into it through the explicit IBottomMenuOperate methods. Setting Scale sends the
 * zoom factor to the diagram and table/matrix views when they are registered and refreshes the
 * percentage text. Commands forward grid, expand, presentation and result-area requests to views
 * registered on the same controller.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using ReactiveUI;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.Presentation.ViewModels;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.App.ViewModels
{
    public class BottomMenuViewModel : ViewModelBase, IBottomMenuOperate
    {
        /// <summary>
        /// Zoom in percent; 100 stands for a factor of 1.0.
        /// </summary>
        private int scale = 100;
        private string currScale = "100%";
        private string error = "";
        private bool isEnable = false;
        private bool isPresentation = false;

        public int Scale
        {
            get { return scale; }
            set
            {
                // The forwarding and text update below run even when the value is unchanged,
                // because they follow RaiseAndSetIfChanged unconditionally.
                this.RaiseAndSetIfChanged(ref scale, value);

                // Dividing by 100.0 gives the factor, so a Scale of 150 sends 1.5 to each view.
                GlobalInterfaceController.Instance().DiagramOperate?.OnScale(scale / 100.0);
                GlobalInterfaceController.Instance().TableMatrixOperate?.OnScale(scale / 100.0);

                // Keeps the display text in step; for example, 150 becomes "150%".
                CurrentScale = $"{scale}%";
            }
        }

        public string CurrentScale
        {
            get
            {
                return currScale;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref currScale, value);
                
            }
        }

        /// <summary>
        /// Holds the error count as the text passed to RefreshError and starts out empty.
        /// </summary>
        public string ErrorNum
        {
            get
            {
                return error;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref error, value);
                
            }
        }

        public bool CanvasBtnEnable
        {
            get
            {
                return isEnable;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref isEnable, value);
            }
        }

        public bool CanPresentation 
        {
            get => isPresentation;

            set => this.RaiseAndSetIfChanged(ref isPresentation, value);

        }

        #region command
        public ReactiveCommand<Unit, Unit> ShowGridCommand { get; set; }

        public ReactiveCommand<Unit, Unit> OverspreadCommand { get; set; }

        public ReactiveCommand<Unit, Unit> PresentationModeCommand { get; set; }

        public ReactiveCommand<Unit, Unit> ShowOperateAreaCommand { get; set; }


        #endregion
        public BottomMenuViewModel() : base()
        {
            // Because registration happens in the constructor, the most recently created instance
            // is the one other code reaches.
            GlobalInterfaceController.Instance().BottomMenuOperate = this;

            ShowGridCommand = ReactiveCommand.Create(() =>
            {
                GlobalInterfaceController.Instance().DiagramOperate?.OnGrid();
                GlobalInterfaceController.Instance().TableMatrixOperate?.OnGrid();
            });
            OverspreadCommand = ReactiveCommand.Create(() =>
            {
                GlobalInterfaceController.Instance().DiagramOperate?.OnExpand();
                GlobalInterfaceController.Instance().TableMatrixOperate?.OnExpand();
            });

            ShowOperateAreaCommand = ReactiveCommand.Create(ShowOperateArea);
            PresentationModeCommand = ReactiveCommand.Create(OnPresentationMode);
        }
        private void ShowOperateArea()
        {
            // Unlike the other forwards, this call has no null-conditional, so a main view must
            // already be registered.
            GlobalInterfaceController.Instance().MainViewOperate.ShowOperateArea(OperateAreaType.AppResult);
        }

        private void OnPresentationMode()
        {
            // Diagram presentation is triggered on every call. The dialog path below runs only
            // while no presentation is registered.
            GlobalInterfaceController.Instance().DiagramOperate?.OnPresentation();
            if (GlobalInterfaceController.Instance().PresentationOperate == null)
            {
                // With no table/matrix view, or no current item, data is null and no dialog opens.
                var data = GlobalInterfaceController.Instance().TableMatrixOperate?.getCurrentDataItem();
                if (data != null)
                {

                    var viewModel = new PresentationViewModel();
                    var view = new UI.PresentationView(viewModel);
                    // Attached before InitData so that any button-state change raised during
                    // InitData reaches the view.
                    viewModel.SetButtonIsEnableChanged += view.SetButtonState;
                    viewModel.InitData(data);
                    // Registering before ShowDialog means later presses skip creating a second
                    // dialog for as long as PresentationOperate stays non-null.
                    GlobalInterfaceController.Instance().PresentationOperate = viewModel;
                    // Without a classic desktop lifetime, the owner passed to ShowDialog is null.
                    view.ShowDialog((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
                }
            }
        }

        void IBottomMenuOperate.ResetBtnEnable(ButtonType type, bool enable, bool isCanPresentation)
        {
            // Other button types are ignored.
            if (type == ButtonType.CanvasButton)
            {
                CanvasBtnEnable = enable;
                CanPresentation = isCanPresentation;
            }
        }

        void IBottomMenuOperate.ResetScaling(double value)
        {
            // The cast truncates toward zero, so 1.256 gives 125. Setting Scale then pushes the
            // factor 1.25 back to the views.
            Scale = (int)(value * 100);
        }
        void IBottomMenuOperate.RefreshError(string num)
        {
            ErrorNum = num;
        }
    }
}
