/*
 * Code-behind for a presentation window and its diagram child view. The window gets its view model
 * through the constructor, gives it the dock container and calls Init. Exit and Escape close the
 * window, and the previous, home and next buttons pass on to the view model. SetButtonState sets
 * which buttons are enabled from the view model's state. The child view gives its canvas to its
 * view model before asking it to show the diagram.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.UniDock;
using MelveRel.AppFrame.UI.Views;
using GARVELIO.MelveRel.UI.Presentation.ViewModels;

namespace GARVELIO.MelveRel.UI
{
    public partial class PresentationView : Avalonia.ReactiveUI.ReactiveWindow<PresentationViewModel>
    {
        /// <summary>
        /// Without a view model, the click handlers below do nothing because of their null checks.
        /// </summary>
        public PresentationView()
        {
            InitializeComponent();
        }
        public PresentationView(PresentationViewModel vm)
        {
            InitializeComponent();
            this.ViewModel = vm;
            // Closing the window ends the presentation, so the next 演示模式 opens again.
            Closed += (_, _) => GARVELIO.MelveRel.DataService.GlobalInterfaceController.Instance().PresentationOperate = null;

            // The container is handed over before Init runs, and the as-cast gives null if the tab
            // container's DataContext is not an IDockContainer.
            this.ViewModel.TabContainer = this.tabContainer.DataContext as IDockContainer;
            this.ViewModel.Init();
        }

        private void ButtonExit_OnClick(object? sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Escape closes the window just as the exit button does; other keys are ignored.
        /// </summary>
        private void InputElement_OnKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
        private void Btn_Previous_OnClick(object? sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.btn_Previous_Click();
            }
        }
        private void Btn_Home_OnClick(object? sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.btn_Back_Click();
            }
        }
        private void Btn_Next_OnClick(object? sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.btn_Next_Click();
            }
        }

        /// <summary>
        /// With three elements: index 0 disables Previous, and index 2 disables Next. A null or
        /// empty list always disables Next. Nothing changes if there is no view model.
        /// </summary>
        public void SetButtonState()
        {
            if (this.ViewModel != null)
            {
                this.Btn_Previous.IsEnabled = true;
                this.Btn_Next.IsEnabled = true;
                if (this.ViewModel.index <= 0)
                {
                    this.Btn_Previous.IsEnabled = false;
                }

                if (this.ViewModel._elements == null || this.ViewModel._elements.Count == 0 || this.ViewModel.index >= this.ViewModel._elements.Count - 1)
                {
                    this.Btn_Next.IsEnabled = false;
                }
                this.Btn_Home.IsEnabled = this.ViewModel.isHyperlinkMap;
            }
        }
    }

    public partial class UcPresentationDiagramView : BaseChildView
    {
        public UcPresentationDiagramView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// This does nothing unless DataContext is a UcPresentationDiagramViewModel, and the canvas
        /// is assigned before ShowDiagram runs.
        /// </summary>
        public override void InitUI()
        {
            if (this.DataContext is UcPresentationDiagramViewModel viewModel)
            {
                viewModel.CurrentCanvas = this.DiagramCanvas;
                viewModel.ShowDiagram();
            }
        }
    }
}
