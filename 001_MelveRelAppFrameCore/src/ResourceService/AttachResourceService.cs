/*
 * Holds a file resource service rooted at a given directory, together with a string-to-string map
 * of resource relations that starts empty and can be replaced through its setter.
 */
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;


namespace MelveRel.AppFrame.Core.ResourceService
{
    /// <summary>
    /// 全局文件资源服务,用于工程文件中资源的管理。提供这些资源文件的持久化存储能力。
    /// </summary>
    public sealed class AttachResourceService : FileResourceService, _IAttachResourceService
    {
        public AttachResourceService(string resourceDir) : base(resourceDir)
        {
            Resources = new Dictionary<string, string>();
        }
        /// <summary>
        /// 资源关系映射字典
        /// </summary>
        public Dictionary<string, string> Resources { get; set; }
    }
}
