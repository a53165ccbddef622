/*
 * Child view for the merge difference data; its constructor only builds the XAML-defined content
 * and adds no logic beyond that.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using MelveRel.AppFrame.UI.Views;
using System.Reflection.Emit;
using System.Security.Cryptography;
using GARVELIO.MelveRel.UI.ProjectMerge.ViewModels;

namespace GARVELIO.MelveRel.UI.ProjectMerge.Views
{
    /// <summary>
    /// 合并差异数据视图
    /// </summary>
    public partial class UcMergeDifferenceDataView : BaseChildView
    {
        public UcMergeDifferenceDataView()
        {
            // Calls the generated initializer with true; the view adds no work of its own after
            // it.
            InitializeComponent(true);
        }
    }
}
