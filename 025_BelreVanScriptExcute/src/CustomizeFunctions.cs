/*
 * Holds static delegate slots for host-supplied callbacks: typed input prompts, a running check, a
 * conditional choice, log output, signal sending and state queries. Each field is null until the
 * host assigns it.
 */
using System;

namespace BelreVan.ScriptExcute
{
    public class CustomizeFunctions
    {
        #region 输入控制结构的相关函数
        public static Func<bool> IsRunning4Return;
        #endregion

        #region 输入输出流程
        public static Func<string, int> Input_Int;
        public static Func<string, double> Input_Real;
        public static Func<string, bool> Input_Bool;
        public static Func<string, string> Input_String;
        #endregion
        /// <summary>
        /// 输入函数
        /// </summary>
        public static Func<string, bool> ConditionalSelection;

        /// <summary>
        /// 输出函数
        /// </summary>
        public static Action<Object> Logger_Output;
        /// <summary>
        /// 判断当前状态是否包括判断阶段代码中指定的状态串
        /// </summary>
        public static Func<string, bool> InStates;
        /// <summary>
        /// 给指定的逻辑模块发送信号
        /// </summary>
        public static Action<string> SendSignal;
        /// <summary>
        /// 创建一个关于当前状态的字符
        /// </summary>
        public static Func<string[]> CurrentStates;
    }
}
