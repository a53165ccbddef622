/*
 * Aggregates everything held for one project: its ProjectServiceNode, business models, cached
 * image bytes, auxiliary resources and referenced projects. These serialize under MessagePack keys
 * 3 to 7, after BaseNode's 0 to 2. The constructor creates every collection empty, and Dispose
 * empties them again.
 */
using MessagePack;
using System;
using System.Collections.Generic;

    namespace MelveRel.AppFrame.Interface
    {
    /// <summary>
    /// 项⽬实例
    /// </summary>


    [Serializable]
    [MessagePackObject(false)]
    public sealed class ProjectInstance : BaseNode, IDisposable
    {

        #region 属性
        /// <summary>
        /// 项⽬服务
        /// </summary>
        [Key(3)]
        public ProjectServiceNode ProjectService { get; set; }
        /// <summary>
        /// 项⽬业务对象
        /// </summary>
        [Key(4)]
        public Dictionary<string, BusinessModel> ProjectBusiness { get; set; }
        /// <summary>
        /// 项⽬图例缓存
        /// </summary>
        [Key(5)]
        public Dictionary<string, byte[]> ProjectImages { get; set; }
        /// <summary>
        /// 附属资源
        /// </summary>
        [Key(6)]
        public Dictionary<string, ResourceObject> AuxiliaryResources { get; private set; }
        /// <summary>
        /// 被引⽤项⽬列表
        /// </summary>
        [Key(7)]
        public List<ProjectInstance> ReferencedProject { get; set; }

        /// <summary>
        /// 压缩函数
        /// </summary>
        [IgnoreMember]
        public Action CompressAction { get; set; }
        #endregion
        /// <summary>
        /// Passes "ProjectInstance" as Kind. ProjectService stays null, and CompressAction, which
        /// IgnoreMember excludes from serialization, stays unset.
        /// </summary>
        public ProjectInstance()
            : base("ProjectInstance")
        {
            ProjectBusiness = new Dictionary<string, BusinessModel>();
            ProjectImages = new Dictionary<string, byte[]>();
            AuxiliaryResources = new Dictionary<string, ResourceObject>();
            ReferencedProject = new List<ProjectInstance>();

        }

        /// <summary>
        /// Dispose only clears the four collections. Items are not disposed, referenced
        /// ProjectInstance objects keep their own contents, and ProjectService is left as it is.
        /// The instance stays usable afterwards, with empty, non-null collections.
        /// </summary>
        public void Dispose()
        {
            ProjectBusiness.Clear();
            ProjectImages.Clear();
            AuxiliaryResources.Clear();
            ReferencedProject.Clear();
        }
    }
}
