/*
 * Loads and saves shared configuration caches. InitCacheData fills the resource view cache first,
 * then reads the remaining caches concurrently, and UpdateCacheData writes two of them back.
 */
using System.Threading.Tasks;

namespace GARVELIO.MelveRel.ConfigurationCache
{
    /// <summary>
    /// ConfigurationCacheService用于信息访问接口服务中对需要统一管理的配置信息的缓存。
    /// 它还包含初始化配置信息接口
    /// </summary>
    public class ConfigurationCacheService
    {
        public static void InitCacheData()
        {
            // This runs on its own and completes before Parallel.Invoke starts, so none of the
            // concurrent readers begin until the resource view data is loaded.
            ResourceViewCacheService.Instance().InitData();
            // Parallel.Invoke returns only after every action has finished; if any action throws,
            // the exceptions are collected and rethrown as an AggregateException once all have
            // ended.
            Parallel.Invoke(
                () => LocalConfiger.Instance().ReadConfig(),
                () => ToolIntegrationService.Instance().InitIntegrationData(),
                () => PropertyVisibilityConfigerView.Instance().ReadConfig(),
                () =>
                {
                    // These two share one action, so the project options are read before the map
                    // template mapping is initialised, while the other actions run alongside.
                    ProjectOptionsCacheService.Instance().ReadConfig();
                    MapTemplateMappingCacheService.Instance().InitData();
                },
                () => ProjectToolbarCacheService.Instance().ReadConfig(),
                () => ElementStyleConfigCacheService.Instance().ReadConfig(),
                () => ProcessGuiderTemPlateView.Instance().ReadConfig(),
                () => MapSideBarConfigCacheService.Instance().FillItemToConfig());
        }

        /// <summary>
        /// Only these two caches are written back; the other caches loaded in InitCacheData are not
        /// saved here.
        /// </summary>
        public static void UpdateCacheData()
        {
            LocalConfiger.Instance().WriteConfig();
            PropertyVisibilityConfigerView.Instance().WriteConfig();
        }
    }
}
