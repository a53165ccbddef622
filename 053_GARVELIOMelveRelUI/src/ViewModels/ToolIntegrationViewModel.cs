/*
 * Backs the tool integration window with a fixed title block, a list of integration entries taken
 * from ToolIntegrationService's shared view, and the currently selected entry. InitDataSource must
 * run before the list shows the current state. It first downgrades a Matlab entry marked
 * integrated to not integrated when the service reports no configuration for it, then publishes
 * the corrected entries.
 */
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using System.Collections.ObjectModel;
using ReactiveUI;
using Avalonia.Media.Imaging;
using Avalonia.Input;
using System.Reactive;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public class ToolIntegrationViewModel : SysWindow
    {
        /// <summary>
        /// the title model
        /// </summary>
        public TitleViewModel TitleViewModel { get; set; } = new()
        {
            Title = "工具集成",

            Description = "下述显示可集成工具，单击“集成或重置”，选择在本机环境下相应工具路径，确认完成集成或者重置。",

            Image = new Bitmap("Images/Assets/L_工具集成.png")
        };

        /// <summary>
        /// Backing field for Integrations; it stays null until InitDataSource assigns it.
        /// </summary>
        private ObservableCollection<IntegrationEntity> integrations;

        /// <summary>
        /// Gets or sets the integrations.
        /// </summary>
        public ObservableCollection<IntegrationEntity> Integrations
        {
            get { return integrations; }
            set { this.RaiseAndSetIfChanged(ref integrations, value); }
        }

        /// <summary>
        /// Initializes the setting information.
        /// </summary>
        public void InitDataSource()
        {         
            foreach (IntegrationEntity IE in ToolIntegrationService.Instance().IntegrationView.IntegrationEntities)
            {
                // Only the Matlab entry is rechecked, and other tools keep whatever status the
                // service holds. The status is changed on the entity objects of the service's
                // view, so the change shows there as well.
                if (IE.IsIntegration == "已集成" 
                    && IE.ToolName == "Matlab" 
                    && !ToolIntegrationService.Instance().IsExistConfiguration(IE.ToolName))
                {
                    IE.IsIntegration = "未集成";
                }
            }
            // A new collection is built on each call, so RaiseAndSetIfChanged sees a different
            // reference and notifies the bound view.
            Integrations = new ObservableCollection<IntegrationEntity>(ToolIntegrationService.Instance().IntegrationView.IntegrationEntities);
        }

        private IntegrationEntity selectedItem;
        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        public IntegrationEntity SelectedItem
        {
            get { return selectedItem; }
            // Raises a change notification only when the newly selected entry differs from the
            // current one.
            set { this.RaiseAndSetIfChanged(ref selectedItem, value); }
        }
    }
}
