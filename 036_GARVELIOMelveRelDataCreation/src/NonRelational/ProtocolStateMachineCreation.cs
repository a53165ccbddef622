/*
 * Creates protocol state machines through the base creation and, when the owner is an Interface,
 * records the new machine as that interface's protocol. An interface whose protocol already points
 * to an existing item keeps it, so a second machine added to the same interface is not set as its
 * protocol.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.DataAccess;
using Serilog;
using GARVELIO.MelveRel.DataCreation;

/// <summary>
/// 此实现类用于协议状态机数据对象创建之用，文件创建时间为: 202504151711, 文件最后更新时间为: 2025年4月15日17时11分
/// <about>
/// 此实现类用于协议状态机数据对象创建之用，文件创建时间为: 202504151711, 文件最后更新时间为: 2025年4月15日17时11分
/// </about>
/// </summary>
namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    /// <summary>
    /// 协议状态机
    /// </summary>
    public partial class ProtocolStateMachineCreation : NonRelationalDataCreation
    {
        /// <summary>
        /// 取得数据产生时后置的逻辑处理，由实现类实现；在此方法中会自动添加至当前工作中，并产生Undo/Redo
        /// 1) 创建未连线的节点；
        /// 2) 创建连线；源于工具按钮；
        /// 3) 创建连线；源于空白处；
        /// 4) 历史数据的转换，如为了图库笔刷更新。
        /// </summary>
        /// <param name="ownerId">新数据的拥有者ID，可以是一个数据对象，也可是一个SchemaId</param>
        /// <param name="logicType">数据创建的情况：具体参见<see cref="LogicalMark"/>枚举，默认为创建未连线的节点</param>
        /// <param name="name">数据名称</param>
        /// <returns>实例化的数据，如果存在多个数据时，返回的是主数据，如连线；如果创建管脚，则不会自动在图面上创建对应的图形元素，需要外部调用相应的方法</returns>
        public override DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.Normal)
        {
            // Naming, defaults and adding to the work all come from the base creation before the
            // owner is inspected.
            DataItem data = base.CreateNew(ownerId, name);

            // Owners that do not resolve or are not Interface kinds are left untouched, and the
            // machine is still returned.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerId, out DataItem parent))
            if(CustomizationExtend.IsGeneralizationFrom(parent.SchemaId, CustomizationExtend.ToSchemaId("Interface")) == true)
            {
                bool isAllowSetProtocol = true;
                // The protocol is kept only when its value resolves to an item. A missing property
                // or a dangling reference lets the new machine replace it.
                if(ExtendMethodService.TryGetDataProperty(parent, "protocol", out DataProperty protocol) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, protocol.Value , out DataItem _))
                {
                    isAllowSetProtocol = false;
                }

                // For example, a first machine on an interface with no protocol becomes its
                // protocol, while a second one does not.
                if(isAllowSetProtocol == true)
                {
                    ExtendMethodService.TrySetDataPropertyValue(parent, "protocol", data.Id);
                }
            }

            // The new machine is returned whether or not it was set as the protocol.
            return data;
        }
    }
}
