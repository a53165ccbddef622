/*
 * Builds a process-wide service container that holds one shared instance each of the
 * file-operation and window services, and resolves services from it by type. InitService must run
 * before any GetService call.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using GARVELIO.MelveRel.CommonService;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.DataService
{
    public class CommonServiceProvider
    {
        public static IServiceProvider ServiceProvider { get; private set; }

        public static void InitService()
        {
            ServiceCollection serviceCollection = new ServiceCollection();
            serviceCollection.AddSingleton<IFileOperateService, FileOperateService>();
            serviceCollection.AddSingleton<IWindowService, WindowService>();
            ServiceProvider = serviceCollection.BuildServiceProvider();
        }

        public static T GetService<T>()
        {
            // Throws if T was not registered.
            return ServiceProvider.GetRequiredService<T>();
        }
    }

}
