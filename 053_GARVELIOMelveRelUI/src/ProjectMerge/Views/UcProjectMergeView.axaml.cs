/*
 * Initializes the attached UcProjectMergeViewModel and copies its two visibility flags onto the
 * summary controls when InitUI runs.
 */
using MelveRel.AppFrame.UI.Views;
using Avalonia.Controls;
using Avalonia.Threading;
using GARVELIO.MelveRel.UI.ProjectMerge.ViewModels;

namespace GARVELIO.MelveRel.UI.ProjectMerge.Views;

public partial class UcProjectMergeView : BaseChildView
{
  public UcProjectMergeView()
  {
    InitializeComponent();
  }

  public override void InitUI()
  {
    // Any other or null DataContext leaves everything untouched.
    if (DataContext is UcProjectMergeViewModel viewModel)
    {
      // 界面加载前的初始化
      viewModel.InitUI();

      ucSummaryView.IsVisible = viewModel.IsVisible;
      ucSummaryTwoView.IsVisible = viewModel.IsVisibleTwo;
    }
  }
}
