namespace MelveRel.DiagramMap.Core.Interface
{
    /// <summary>
    /// 附属关系接口
    /// </summary>
    public interface IAttach
    {
        /// <summary>
        /// 附属图形ID
        /// </summary>
        string AttachID { get; set; }
        /// <summary>
        /// 第二附属图形ID
        /// </summary>
        string AttachIDSec { get; set; }
        /// <summary>
        /// 附属图形
        /// </summary>
        IElement AttachElem { get; }
        /// <summary>
        /// 第二附属图形
        /// </summary>
        IElement AttachSecElem { get; }
    }
}
