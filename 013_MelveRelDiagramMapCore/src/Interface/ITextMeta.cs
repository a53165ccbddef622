using MelveRel.DiagramMap.Core.Common;

using Avalonia;
using Avalonia.Layout;
using Avalonia.Media;

using TextType = MelveRel.DiagramMap.Core.Common.TextMetaType;

namespace MelveRel.DiagramMap.Core.Interface
{
    /// <summary> 
    /// 文本图形接口
    /// </summary>
    public interface ITextMeta : IShape
    {
        #region Props & Mthds: 2010-09-13

        #region 属性 

        /// <summary>
        /// 获取是否主文本
        /// </summary>
        bool IsMainText { get; }

        /// <summary>
        /// 获取/设置图形文本的延伸类型 
        /// </summary>
        TextType TextType { get; set; }

        /// <summary>
        /// 获取/设置图形文本在图形中的水平对齐方式 
        /// </summary>
        StringAlignment HorAlign { get; set; }

        /// <summary>
        /// 获取/设置图形文本在图形中的垂直对齐方式 
        /// </summary>
        StringAlignment VerAlign { get; set; }

        /// <summary>
        /// 获取/设置文本延伸方式 
        /// </summary>
        TextExtensionType ExtensionType { get; set; }

        /// <summary>
        /// 获取/设置图形编辑时的水平对齐方式 
        /// </summary>
        HorizontalAlignment EditAlign { get; set; }

        /// <summary>
        /// 获取/设置图形编辑时的垂直对齐方式 
        /// </summary>
        VerticalAlignment EditVerAlignment { get; set; }

        /// <summary>
        /// 获取/设置固定文本（多重复性） 
        /// </summary>
        string FixedText { get; set; }

        /// <summary>
        /// 获取/设置前缀 
        /// </summary>
        string Prefix { get; set; }

        /// <summary>
        /// 获取/设置后缀 
        /// </summary>
        string Suffix { get; set; }

        /// <summary>
        /// 获取包含前缀和后缀的完整文本 
        /// </summary>
        string FullText { get; }

        /// <summary>
        /// 获取图形文本的模式 
        /// </summary>
        FontPattern FontPattern { get; }

        /// <summary>
        /// 获取/设置图形是否出于编辑状态 
        /// </summary>
        bool EditingState { get; set; }

        /// <summary>
        /// 获取/设置图形是否接收回车键（用以换行） 
        /// </summary>
        bool ReceiveEnterKey { get; set; }

        /// <summary>
        /// 获取/设置图形是否允许编辑 
        /// </summary>
        bool AllowToEdit { get; set; }

        /// <summary>
        /// 获取/设置图形的基准点类型（一般文本图形使用string，特殊标记（箭头）图形使用facing类型） 
        /// </summary>
        StandardPointType StandardPointType { get; set; }

        /// <summary>
        /// 获取/设置图形影响的类型ID 
        /// </summary>
        int UpdateTypeID { get; set; }

        /// <summary>
        /// 获取/设置自身的类型ID 
        /// </summary>
        int SelfUpdateTypeID { get; set; }

        /// <summary>
        /// 获取/设置功能描述 
        /// </summary>
        string FormatDescribe { get; set; }

        /// <summary>
        /// 获取/设置是否允许被选中 
        /// </summary>
        bool AllowSelected { get; set; }

        /// <summary>
        /// 获取/设置是否允许绘制高亮边框 
        /// </summary>
        bool AllowDrawFocusBorder { get; set; }

        /// <summary>
        /// 获取/设置是否允许二级节点选中  指仅支持双击选中的文字 
        /// </summary>
        bool SecOneClickSelected { get; set; }

        /// <summary>
        /// Laid-out text kept on the element; SetFormattedText is the method that builds it from a
        /// width, height and alignment.
        /// </summary>
        FormattedText FormattedText { get; set; }

        /// <summary>
        /// 节点文字是否允许旋转 
        /// </summary>
        bool IsRotate { get; set; }

        /// <summary>
        /// 旋转中心点 
        /// </summary>
        Point RotatePoint { get; set; }

        /// <summary>
        /// 旋转的角度
        /// </summary>
        double RotateAngle { get; set; }

        #endregion

        #region 方法   

        /// <summary>
        /// 设置前缀后缀 
        /// </summary>
        void SetTextFix(string preFix, string suffix);

        /// <summary>
        /// 获取文本图形的精确尺寸（考虑宽度、换行影响） 
        /// </summary>
        Size GetTextMetaSize(IDiagram dgm, double width = double.PositiveInfinity, bool allowWrap = true);

        /// <summary>
        /// 获取完整的文本 
        /// </summary>
        string GetText();

        /// <summary>
        /// 复写文本 
        /// </summary>
        void SetText(string text);

        /// <summary>
        /// 设置文本 
        /// </summary>
        void SetText(string name, string text, bool operCmd = true);

        /// <summary>
        /// 获取文本图形的最大区域范围，主要用于适应 
        ///     同宽的文本图形结合  
        /// </summary>
        Rect GetTextMetaMaxRectangle();

        /// <summary>
        /// 根据方位点数重置边框点
        /// </summary>
        void ResetFormBorderPoints(bool cmdOper);

        /// <summary>
        /// 重新获得借点
        /// </summary>
        Point[] ReGetBorderPoints();

        /// <summary>
        /// 获取本元素在编辑状态下的最大矩形边框
        /// </summary>
        /// <returns></returns> 
        Rect GetMaxRectWhenEditing(IDiagram dgm);

        /// <summary>
        /// 设置格式化后的文本
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param> 
        /// <param name="align"></param>
        void SetFormattedText(double width = double.PositiveInfinity,
            double height = double.PositiveInfinity,
            TextAlignment align = TextAlignment.Center);

      
        #endregion

        #endregion
    }
}
