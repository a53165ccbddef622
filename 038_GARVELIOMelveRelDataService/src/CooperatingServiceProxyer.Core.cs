/*
 * Keeps one shared collaboration proxy, created on first call to Instance, plus the client that
 * InitService stores in a static field. CurrentUser and CollaborativeSpace read through that
 * client and give null until InitService runs. Transform wraps a project instance in a fresh
 * current service so data can be looked up inside that instance.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using System.Collections.Generic;
using System.Linq;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 协同服务代理：持有协同服务客户端（程序启动时由 InitService 传入）、待提交数据与锁定信息
    /// </summary>
    public partial class CooperatingServiceProxyer
    {
        private static CooperatingServiceProxyer _instance;

        /// <summary>
        /// 协同服务客户端
        /// </summary>
        private static ICooperationService service;

        /// <summary>
        /// 待提交（尚未同步到服务器）的数据
        /// </summary>
        private PendingDataView dataView = new PendingDataView();

        /// <summary>
        /// 记录数据变化是否继续（合并期间暂停）
        /// </summary>
        private bool isContinue = true;

        /// <summary>
        /// 产品编辑范围内的类型
        /// </summary>
        private List<string> productEditRange = new List<string>();

        /// <summary>
        /// 当前项目的全部锁定信息
        /// </summary>
        public List<LockingInfo> AllLockingInfo { get; private set; } = new List<LockingInfo>();

        /// <summary>
        /// 当前登录用户的账号
        /// </summary>
        public string CurrentUser => service?.CurrentUser?.Account;

        /// <summary>
        /// 当前协同空间
        /// </summary>
        public CollaborativeSpace CollaborativeSpace
        {
            // Gives null before InitService has supplied a client.
            get => service?.CollaborativeSpace;
            // With no client set, the assigned value is dropped.
            set { if (service != null) service.CollaborativeSpace = value; }
        }

        public static CooperatingServiceProxyer Instance()
        {
            // The first call creates the proxy; later calls return that same object.
            return _instance ??= new CooperatingServiceProxyer();
        }

        public void InitService(ICooperationService cooperationService)
        {
            // The field is static, so every instance of the class sees this client.
            service = cooperationService;
        }
    }

    internal static class ProjectInstanceExtends
    {
        /// <summary>
        /// 以项目实例建一个当前服务，用于在该实例内查找数据
        /// </summary>
        internal static ICurrentService Transform(this ProjectInstance instance)
        {
            var current = new CurrentService();
            // The service is pointed at the given instance before it is returned, so lookups
            // through it, as in GetCurrentOwner, search that instance and not the current work.
            current.ChangeProject(instance);
            return current;
        }
    }
}
