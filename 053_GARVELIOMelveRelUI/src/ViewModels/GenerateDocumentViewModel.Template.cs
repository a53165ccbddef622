/*
 * Opens the template configuration window to add or edit a document template. On confirm it saves
 * the template and rebuilds the template tree. ConfigTemplate chooses between add and edit. Edit
 * first loads the stored configuration, and both paths end in ConfigTemplateAsync.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.ConfigCustomTemplate.ViewModels;
using GARVELIO.MelveRel.UI.ConfigCustomTemplate.Views;
using GARVELIO.MelveRel.Word.DocGenerate;
using GARVELIO.MelveRel.Word.DocTemplate;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    /// <summary>
    /// 模板的添加、编辑（配置窗口 ConfigCustomTemplateView）
    /// </summary>
    public partial class GenerateDocumentViewModel
    {
        private static Window OwnerWindow()
        {
            var desktop = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            // The active window is preferred as owner, with the main window as fallback; both are
            // null outside a desktop lifetime.
            return desktop?.Windows.FirstOrDefault(o => o.IsActive) ?? desktop?.MainWindow;
        }

        partial void ConfigTemplate(MTreeNodeEntity node, ref Task task)
        {
            task = node == null
                ? ConfigTemplateAsync(new ConfigCustomTemplateViewModel() { TemplateOperType = TemplateOperateType.Add })
                : EditTemplateAsync(node);
        }

        private Task EditTemplateAsync(MTreeNodeEntity node)
        {
            var config = DocumentTemplateViewService.Instance().ReadTemplateConfigByDocPath(node?.DataId, out string errMsg);
            // An unreadable configuration shows its error message instead of opening the editor.
            if (config == null)
            {
                return SysMessageBox.Show(errMsg, "提示");
            }
            ConfigCustomTemplateViewModel vm = new ConfigCustomTemplateViewModel()
            {
                TemplateOperType = TemplateOperateType.Edit,
                TemplateDocPath = node.DataId,
                ConfigRuleItems = config.RuleItems
            };
            vm.InitTemplateData();
            return ConfigTemplateAsync(vm);
        }

        private async Task ConfigTemplateAsync(ConfigCustomTemplateViewModel vm)
        {
            var config = await new ConfigCustomTemplateView(vm).ShowDialog<TemplateDocConfig>(OwnerWindow());
            // A cancelled window returns null, and a config without a document path is ignored, so
            // in both cases nothing is saved.
            if (config != null && !string.IsNullOrEmpty(config.DocumentFilePath))
            {
                SaveTemplate(config);
                InitTemplateTreeData();
            }
        }
    }
}
