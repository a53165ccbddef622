/*
 * Holds one license record: product, start and stop dates, a run count, mac and code strings, and
 * ApplyValue. The constructor sets only the product label and the run count, which describes a
 * state readers see until the fields are overwritten.
 */
using System;

namespace MelveRel.AppFrame.Interface
{
    [Serializable]
    public sealed class Lisence
    {
        /// <summary>
        /// 未注册
        /// </summary>
        public Lisence()
        {
            // The product label is a hard-coded demo value, while AuthStart, AuthStop, AuthMac,
            // AuthCode and ApplyValue stay null.
            AuthProduct = "Qualera2.0-Demo";
            // Per AuthNum's own doc, -1 appears here and also for unlimited registered runs, so
            // this value alone does not tell the two states apart.
            AuthNum = -1;
        }

        /// <summary>
        /// 授权产品【注册装状态下获取,格式：【产品名称】{授权类型}[授权版本号]】
        /// </summary>
        public string AuthProduct { get; set; }
        /// <summary>
        /// 授权开始日期【未注册状态下获取automm/dd/yyyy】【注册状态下获取automm/dd/yyyy】
        /// </summary>
        public string AuthStart { get; set; }
        /// <summary>
        /// 授权截止日期【未注册状态下获取automm/dd/yyyy】【注册状态下获取automm/dd/yyyy】
        /// </summary>
        public string AuthStop { get; set; }
        /// <summary>
        /// 授权允许运行次数【未注册下获取-1】【注册状态下获取-1无限制运行】
        /// </summary>
        public int AuthNum { get; set; }
        /// <summary>
        /// 授权物理序列【注册状态下获取】
        /// </summary>
        public string AuthMac { get; set; }
        /// <summary>
        /// 授权码【注册状态下获取】
        /// </summary>
        public string AuthCode { get; set; }

        public string ApplyValue { get; set; }
    }
}
