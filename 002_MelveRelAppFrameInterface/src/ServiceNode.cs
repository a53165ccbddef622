/*
 * Wraps a service object with a kind, a key, an owner and four handler slots. InitalizeService
 * raises Initalizing and then Initalized, and ReleaseService raises Releasing and then Released;
 * any slot left null is skipped. The slots are plain delegate properties, not events, so assigning
 * one replaces earlier subscribers instead of adding to them.
 */
using System;

namespace MelveRel.AppFrame.Interface
{
    [Serializable]
    public class ServiceNode : _IService
    {
        public ServiceNode(string kind)
        {
            // Key starts as an empty string, not null, while OwnerService and Target stay null
            // until they are set.
            Key = string.Empty;
            OwnerService = null;
            Kind = kind;
            Target = null;
        }

        public string Key { get; set; }         //服务KEY
        public string Kind { get; set; }          //服务节点种类
        public IService OwnerService { get; set; }           //所属服务
        public EventHandler Initalizing { get; set; }     //执行前事件
        public EventHandler Initalized { get; set; }     //执行后事件
        public EventHandler Releasing { get; set; }      //删除前事件
        public EventHandler Released { get; set; }       //删除后事件
        public object Target { get; set; }                  //服务节点对象（数据）

        public void InitalizeService()
        {
            // If Initalizing throws, the exception leaves the method and Initalized is not raised.
            if (Initalizing != null)
            {
                Initalizing(this, EventArgs.Empty);
            }

            if (Initalized != null)
            {
                Initalized(this, EventArgs.Empty);
            }
        }

        public void ReleaseService()
        {
            if (Releasing != null)
            {
                Releasing(this, EventArgs.Empty);
            }

            if (Released != null)
            {
                Released(this, EventArgs.Empty);
            }
        }
    }
}
