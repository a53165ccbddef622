/*
 * Holds two lazily created, process-wide singletons. One is a controller whose interface
 * properties are assigned from outside with simulation implementations before other code reads
 * them. The other is an in-memory cache that gathers log tuples until it is cleared.
 */
using System.Collections.Generic;
using System.IO;
using GARVELIO.MelveRel.DataAccess;
using MelveRel.Sim.Interfaces;
using IoPath = System.IO.Path;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.Engine.SequenceEngine;
using Fuml;


namespace MelveRel.Sim.DataService
{
    /// <summary>
    /// simox入口是静态类，入口类需要从外部注入接口调用
    /// 
    /// 自建单例，用于从外部先配置接口依赖然后调用方法
    /// </summary>
    public class SimoxController
    {
        /// <summary>
        /// Created on the first call to Instance and reused after that.
        /// </summary>
        private static SimoxController _instance;

        /// <summary>
        /// Returns the same object on every call, so properties one caller assigns are seen by all
        /// later callers.
        /// </summary>
        public static SimoxController Instance()
        {
            if (_instance == null)
            {
                _instance = new SimoxController();
            }
            return _instance;
        }

        /// <summary>
        /// 这里通过依赖倒置的方式，先去Simox接口类，然后把外部实现的类注入
        /// 
        /// 具体的类需要实现特定的Simox的接口
        /// </summary>
        public ISimulationButton SimulationButton { set; get; }

        /// <summary>
        /// Stays null until a caller assigns an implementation, and likewise for the other injected
        /// properties.
        /// </summary>
        public IConsoleService ConsoleService { get; set; }

        public ISessionOperate SessionOperate { get; set; }

        public ISimulationContainer SimulationContainer { get; set; }

        public ISimulationBreakpoint SimulationBreakpoint {get;set;}
    }

    #region
    /// <summary>
    /// 日志缓存器
    /// </summary>
    public class SimulationLogCache
    {
        private static SimulationLogCache instance;
        /// <summary>
        /// Entries are stored in the order they are added, and sender and receiver may be null.
        /// </summary>
        private List<(string msg, MsgType type, string sender, string receiver)> logs = new List<(string, MsgType, string, string)>();
        
        /// <summary>
        /// Private, so Instance is the only way to reach the cache.
        /// </summary>
        private SimulationLogCache() { }

        public static SimulationLogCache Instance
        {
            get 
            {
                if (instance == null)
                {
                    instance = new SimulationLogCache();
                }
                return instance;
            }
        }
        
        /// <summary>
        /// 获取所有缓存的日志
        /// </summary>
        public List<(string msg, MsgType type, string sender, string receiver)> Logs => logs;
        
        /// <summary>
        /// 添加一条日志记录
        /// </summary>
        /// <param name="msg">消息内容</param>
        /// <param name="type">消息类型</param>
        /// <param name="sender">发送方名称</param>
        /// <param name="receiver">接收方名称</param>
        public void AddLog(string msg, MsgType type, string sender = null, string receiver = null)
        {
            // Appends in call order, and identical entries are each kept.
            logs.Add((msg, type, sender, receiver));
        }
        
        /// <summary>
        /// 清空日志缓存
        /// </summary>
        public void ClearLogs()
        {
            // Empties the same list that Logs returns, so any caller holding that reference also
            // sees it empty.
            logs.Clear();
        }
    }
    #endregion
}
