/*
 * Designer partial of the difference data view; its only content is a static view model instance
 * that is built once and shared by all instances.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using System.Reflection.Emit;
using System.Security.Cryptography;
using GARVELIO.MelveRel.UI.ProjectMerge.ViewModels;

namespace GARVELIO.MelveRel.UI.ProjectMerge.Views.Designers
{
    /// <summary>
    /// 合并差异数据视图
    /// </summary>
    public partial class UcMergeDifferenceDataView_Designer
    {
        /// <summary>
        /// Built once per type load, so every instance of this designer refers to the same view
        /// model.
        /// </summary>
        private static readonly UcMergeDifferenceDataViewModel mainViewModel = new UcMergeDifferenceDataViewModel();
        public UcMergeDifferenceDataView_Designer()
        {

        }
    }
}
