/*
 * Groups an auxiliary resource's name and status with its referenced files and business models. It
 * is the value type of ProjectInstance.AuxiliaryResources. Both lists start null, because nothing
 * here creates them.
 */
using MessagePack;
using System;
using System.Collections.Generic;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 资源对象
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    public sealed class ResourceObject
    {
		#region 属性
        [Key(0)]
		public string ResourceName { get; set; }
        [Key(1)]
        public ProjectStatus ResourceStatus { get; set; }
        [Key(2)]
        public List<ReferenceFile> ReferenceFiles { get; set; }

        /// <summary>
        /// 业务栈 ->从下往上
        /// </summary>
        [Key(3)]
		public List<BusinessModel> BusinessModels { get; set; }
		#endregion
	}
}
