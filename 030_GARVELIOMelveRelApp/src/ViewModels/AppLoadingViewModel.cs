/*
 * Drives application startup as a LoadingViewModel whose overrides set up services, cached
 * configuration, language, property and style triggers, diagram drawing caches and images. The
 * heavy loading steps run on a pool thread through Task.Run. The remaining steps in InitCache run
 * only after its awaited cache load completes, and they include wiring app-wide events. Through
 * those events, validation results reach the validation view, while diagram load and pre-removal
 * requests open a diagram through HideOpenDiagramService.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.Sim.UI.Animation;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Property.PropertyValueTrigger;
using GARVELIO.MelveRel.Property.StyleAreaTrigger;
using GARVELIO.MelveRel.UI.DiagramModeling;

namespace GARVELIO.MelveRel.App.ViewModels
{
    public class AppLoadingViewModel : LoadingViewModel
    {
        public AppLoadingViewModel() : base()
        {
        }

        /// <summary>
        /// Creates the common services and then ensures the Profiles folder exists;
        /// Directory.CreateDirectory does nothing when the folder is already there.
        /// </summary>
        public override async Task InitConfig()
        {
            await Task.Run(() =>
            {
                CommonServiceProvider.InitService();
                // Profiles beside the program: the auxiliary projects and the unpacked projects
                // (ZipOperationService); closing the main window empties it.
                Directory.CreateDirectory(Path.Combine(SydevikEnvironment.BaseDirectory, "Profiles"));
            });
        }

        public override async Task InitCache()
        {
            //初始化缓存数据
            await Task.Run(() =>
            {
                // Both cache loads are awaited before the steps below run, so language, trigger
                // and diagram setup start only after they complete.
                ConfigurationCacheService.InitCacheData();
                //建立元模型查找表并注册验证规则
                (SingleApp.Instance().CurrentWork as CurrentService).InitCache();
            });

            //初始化语言
            LanguageSwitchServiceProxyer.LoadLanguageFile(LocalConfiger.Instance().IsChinese ? Language.Language.Chinese : Language.Language.English);

            //加载辅助资源
            TreeListDataCacheService.Instance().PreloadAuxiliaryResource();

            //初始化属性修改响应服务
            InitPropertyUpdateService();

            //初始化图元绘制缓存
            InitDiagramCache();

            // Each run of InitCache adds another handler. The null-conditional drops results while
            // no validation view is registered.
            SingleApp.ValidationResultsAction += (failedResults, successResults) =>
            {
                GlobalInterfaceController.Instance().ValidationResultOperate?.UpdateValidationResults(failedResults, successResults);
            };

            //订阅打开图框事件
            DiagramManager.LoadDiagam += DiagramManager_LoadDiagam;

            // Subscribed with a method group, so it can later be removed with -=. The handler
            // opens the map set's diagram by its Id.
            SingleApp.BeforeRemoveElementAction += BeforeRemoveElementAction;

            //更新视图绑定信息
            BusinessCommandService.Instance().DataCollectorBinding();
        }

        /// <summary>
        /// Image data is loaded on a pool thread rather than on the caller's thread.
        /// </summary>
        public override async Task InitResources()
        {
            await Task.Run(() =>
            {
                ImageProvider.Instance().InitData();
            });
        }

        private async Task UpdateAsync()
        {

            Process.Start(Path.Combine(SydevikEnvironment.BaseDirectory, "AppUpdate.exe"));
            (Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime).Shutdown();
            return;
        }

        private void InitDiagramCache()
        {
            // Element types come from Configer/DiagramBase.xml under the application base
            // directory. They are imported before the templates and SVG images are handed to
            // CustomizationCache.
            CustomizationCache.ImportElementType(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configer", "DiagramBase.xml"));

            // Collects one map template string per symbol style item, in option order; with no
            // items, an empty list is imported.
            var templateList = new System.Collections.Generic.List<string>();
            foreach (var item in ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems)
            {
                templateList.Add(item.MapTemplate.Template);
            }
            CustomizationCache.ImportTemplate(templateList);
            CustomizationCache.SetSvgImageDics(GARVELIO.MelveRel.DataService.ImageProvider.Instance().SvgDic);

            // Hands the animation manager's create and remove methods to the simulation diagram
            // service as delegates, which that service then calls through its handler properties.
            SimulationDiagramService.Instance.CreateAnimationHandel = AnimationInstanceManager.Instance.CreateInstance;
            SimulationDiagramService.Instance.RemoveAnimationHandel = AnimationInstanceManager.Instance.RemoveInstance;
        }

        /// <summary>
        /// Registers four property triggers and four style triggers with their proxies, creating a
        /// fresh instance for each subscription.
        /// </summary>
        private void InitPropertyUpdateService()
        {
            PropertyTriggerServiceProxyer.AddSubscriber(new AToGStartPorpertyTrigger());
            PropertyTriggerServiceProxyer.AddSubscriber(new HToNStartPorpertyTrigger());
            PropertyTriggerServiceProxyer.AddSubscriber(new OToTStartPorpertyTrigger());
            PropertyTriggerServiceProxyer.AddSubscriber(new UToZStartPorpertyTrigger());
            StyleTriggerServiceProxyer.AddSubscriber(new DiagramStyleTrigger());
            StyleTriggerServiceProxyer.AddSubscriber(new ShapeStyleTrigger());
            StyleTriggerServiceProxyer.AddSubscriber(new LineStyleTrigger());
            StyleTriggerServiceProxyer.AddSubscriber(new AdditionalStyleTrigger());
        }

        private void BeforeRemoveElementAction(MapSetModel mapSet)
        {
            GARVELIO.MelveRel.Command.WholeCommand.HideOpenDiagramService.Instance().OpenDiagram(mapSet.Id);
        }

        /// <summary>
        /// Handler for DiagramManager.LoadDiagam: opens the diagram with the given id through the
        /// same service used before element removal.
        /// </summary>
        private void DiagramManager_LoadDiagam(string diagramId)
        {
            GARVELIO.MelveRel.Command.WholeCommand.HideOpenDiagramService.Instance().OpenDiagram(diagramId);
        }
    }
}
