using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using System;
using System.Collections.Generic;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 创建参数事件
    /// </summary>
    public class CreateParamArg : EventArgs
    {
        /// <summary>
        /// 获取或设置取消标志
        /// </summary>
        public bool IsCancel { get; set; }

        /// <summary>
        /// 图形参数
        /// </summary>
        public BaseCreatingParam Param { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="Param"></param>
        public CreateParamArg(BaseCreatingParam Param)
        {
            // IsCancel starts false.
            this.Param = Param;
        }
    }

    /// <summary>
    /// 图形参数集
    /// </summary>
    public class ElementArgs:EventArgs
    {
        /// <summary>
        /// 获取或设置取消标志
        /// </summary>
        public bool IsCancel { get; set; }

        /// <summary>
        /// 图形集
        /// </summary>
        public IElement[] Elements { get; private set; }

        /// <summary>
        /// 是否复制粘贴
        /// </summary>
        public bool IsCopyPaste { get; set; }

        /// <summary>
        /// 键值对集合
        /// </summary>
        private Dictionary<string, string> m_dicts= null;
        /// <summary>
        /// 键值对集合
        /// </summary>
        public Dictionary<string, string> Dicts {
            get 
            {
                if (m_dicts == null)
                {
                    // Created lazily. Setting null makes the next read return a new, empty
                    // dictionary.
                    m_dicts = new Dictionary<string, string>();
                }
                return m_dicts; 
            }
            set { m_dicts = value; } 
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="eles"></param>
        public ElementArgs(IElement[] eles)
        {
            // The array is stored as given, without copying or checking for null.
            this.Elements = eles;
        }

    }

    /// <summary>
    /// 目标附着图形信息
    /// </summary>
    public class TrgAttachShapeInfo
    {
        /// <summary>
        /// 源附着图形
        /// </summary>
        public IShape SrcShape { get;private set; }

        /// <summary>
        /// 目标附着图形
        /// </summary>
        public IShape TrgShape { get; private set; }

        /// <summary>
        /// 附着类型
        /// </summary>
        public AttachType AttachType { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="currShape"></param>
        /// <param name="trgShape"></param>
        /// <param name="type"></param>
        public TrgAttachShapeInfo(IShape currShape, IShape trgShape,AttachType type)
        {
            this.SrcShape = currShape;
            this.TrgShape = trgShape;
            this.AttachType = type;
        }
    }

    /// <summary>
    /// 连线信息
    /// </summary>
    public class ConnLineInfo
    {
        /// <summary>
        /// 源图形元素
        /// </summary>
        public IElement SrcElem { get; private set; }

        /// <summary>
        /// 目标图形元素
        /// </summary>
        public IElement TrgElem
        {
            get;
            private set;
        }
        /// <summary>
        /// 连线对象
        /// </summary>
        public ILine Line { get; private set; }

        /// <summary>
        /// 允许连线结果
        /// </summary>
        private int m_allowConn = -1;
        /// <summary>
        /// 允许连线结果
        /// </summary>
        public int AllowConn {
            // Starts at -1 until a result is assigned.
            get { return m_allowConn; }
            set { m_allowConn = value; }
        }


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="src"></param>
        /// <param name="trg"></param>
        /// <param name="line"></param>
        public ConnLineInfo(IElement src, IElement trg, ILine line)
        {
            // Source, line and target are stored exactly as passed. None of them is checked for
            // null.
            this.SrcElem = src;
            this.Line = line;
            this.TrgElem = trg;
        }
    }

    /// <summary>
    /// 连接线事件
    /// </summary>
    public class ConnectingLineEventArgs : EventArgs
    {
        /// <summary>
        /// 源图形元素
        /// </summary>
        public IElement SrcElem { get; private set; }

        /// <summary>
        /// 目标图形元素
        /// </summary>
        public IElement TrgElem
        {
            get;
            private set;
        }
        /// <summary>
        /// 连线对象
        /// </summary>
        public ILine Line { get; private set; }
        /// <summary>
        /// 是否是起点
        /// </summary>
        public bool iStart { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="srcElem"></param>
        /// <param name="trgElem"></param>
        /// <param name="line"></param>
        /// <param name="iStart"></param>
        public ConnectingLineEventArgs(IElement srcElem, IElement trgElem, ILine line, bool iStart)
        {
            this.SrcElem = srcElem;
            this.TrgElem = trgElem;
            this.Line = line;
            // iStart is settable, so handlers can change it after construction.
            this.iStart = iStart;
        }
    }
}
