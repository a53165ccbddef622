using System.Collections.Generic;

using MelveRel.DiagramMap.Core.Common;

using Avalonia;


namespace MelveRel.DiagramMap.Core.Interface
{
    /// <summary>
    /// Text operations on an element: reach its main text meta, list all text metas including child
    /// ones, get their rectangles, reset their border points and set their visibility.
    /// </summary>
    public interface ITextOper
    {
        #region 属性

        /// <summary>
        /// 文本type
        /// </summary>
        ITextMeta TextMeta { get; set; }
        /// <summary>
        /// 获取所有的文本元素（即，子文本也进行返回）
        /// </summary>
        /// <returns></returns>
        List<ITextMeta> GetAllTextMeta();
        /// <summary>
        /// 获取文本元素屏幕矩形框信息 
        /// </summary>
        Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem);

        /// <summary>
        /// 权限文本矩形框 
        /// </summary>
        Rect GetFixTextRectangle(IDiagram dgm, ITextMeta txtElem);

        /// <summary>
        /// 清除文本借点点(为了严格对齐文字图形切换的时候依旧保持位置不变) 
        /// </summary> 
        [System.Obsolete]
        void ClearTextPoints(bool containCascadeElem = true);

        /// <summary>
        /// 获取元素在编辑状态下的最大矩形边框
        /// </summary>
        /// <returns></returns> 
        Rect GetMaxRectWhenEditing(IDiagram dgm, ITextMeta txtElem);
        /// <summary>
        /// 重新获取文本类型的元素边框点
        /// </summary> 
        void ResetAllTextMetasBorderPoints(IDiagram dgm,  bool cmdOper = true);
        /// <summary>
        /// 设置显示文字图形显示状态
        /// </summary>
        void SetTextVisible(bool visible);
        #endregion
    }
}
