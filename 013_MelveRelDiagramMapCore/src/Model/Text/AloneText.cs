/*
 * Free-standing text element whose border box follows its measured text when AutoResize is on. The
 * constructor sets default size, alignment and border drawing; CreatedElement then stores the text
 * with HTML tags removed through the diagram's UpdateValue call and turns on AutoResize with
 * wrapping off. ResetFormBorderPoints asks ReGetBorderPoints for a box fitted to the text, hands
 * it to the diagram and rebuilds the formatted text for the new width and height.
 * BorderPointChanged and LoadCompleted rebuild the formatted text for the current box.
 * GetOptimalSize picks the measuring width from AutoResize, AutoWrap and the drag type.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using Newtonsoft.Json.Linq;
using System.Security.AccessControl;

namespace MelveRel.DiagramMap.Core.Model.Text
{
    /// <summary>
    /// 单独文字
    /// </summary>
    public class AloneText : TextMeta
    {
        public override MapType MapType
        {
            get { return MapType.AloneText; }
        }

        public AloneText()
        {
            DefaultWidth = 100; DefaultHeight = 20;
            BorderPattern.IsDraw = true;
            VisibleSelectedMark = true;
            EditAlign = HorizontalAlignment.Left;
            HorAlign = StringAlignment.Near;
            VerAlign = StringAlignment.Near;
            SetText("", "Text");//设置Text显示格式
        }

        public override void ResetFormBorderPoints(bool cmdOper)
        {
            // Without AutoResize the border is left as it is and the formatted text is not rebuilt
            // here.
            if (AutoResize)
            {
                Point[] buf = ReGetBorderPoints();
                Diagram.UpdateBorderPoints(this, buf);

                // Width is pts[1].X - pts[0].X and height is pts[2].Y - pts[1].Y, so the points
                // run top-left, top-right, bottom-right, bottom-left.
                SetFormattedText(buf[1].X - buf[0].X, buf[2].Y - buf[1].Y, TextAlignment.Left);
            }
        }

        public override Point[] ReGetBorderPoints()
        {
            if (AutoResize)
            {
                Point[] pts = GetScenePos(false);//设置客户端区域
                if (pts.Length > 0)
                {
                    // Cleared before measuring, so the size comes from the current text rather
                    // than the last formatted layout.
                    FormattedText = null; //主要是把格式文本重置
                    // With AutoWrap the text wraps at the current box width; otherwise it is
                    // measured on infinite width, so only explicit line breaks add lines.
                    Size sz = GetTextMetaSize(Diagram, AutoWrap ? pts[1].X - pts[0].X : double.PositiveInfinity, true);//根据FormattedText计算文本大小  //pts[1].X - pts[0].X允许自由换行
                    //矩阵调整
                    if (pts[1].X - pts[0].X != sz.Width + 2)
                    {
                        // The box becomes the text width plus 2, for example pts[0].X = 10 and a
                        // measured width of 50 give pts[1].X = 62.
                        pts[1] = pts[1].WithX(pts[0].X + sz.Width + 2);
                        pts[2] = pts[1].WithX(pts[1].X);
                    }
                    if (pts[2].Y - pts[1].Y != sz.Height + 2)
                    {
                        // Height is handled the same way: pts[1].Y = 5 and a measured height of 16
                        // give pts[2].Y and pts[3].Y = 23.
                        pts[2] = pts[2].WithY(pts[1].Y + sz.Height + 2);
                        pts[3] = pts[3].WithY(pts[2].Y);
                    }
                    return pts;
                }
            }
            // Empty position arrays and non-auto-sized elements fall back to the unchanged scene
            // position.
            return GetScenePos(false);
        }

        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            string flatText = null;
            if (string.IsNullOrEmpty(Text))//默认值
                flatText = "text";
            else
                flatText = NoHTML(Text);//去除html标签

            // The value goes through the diagram rather than straight to Text, and an empty Text
            // is replaced by a default word.
            dgm.UpdateValue(this, "Text", flatText);//执行命令吧值弄上去
            AllowGotoMark = false;//允许跳转标识
            VisibleOptimalSize = true;//是否允许执行获取最佳尺寸命令
            AutoResize = true;
            AutoWrap = false;


        }

        protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
        {
            base.BorderPointChanged(oldPs, newPs);
            Point[] pts = GetScenePos(false);
            SetFormattedText(pts[1].X - pts[0].X, pts[2].Y - pts[1].Y, TextAlignment.Start);
        }

        /// <summary>
        /// 文件加载完后执行
        /// </summary>
        /// <param name="dgm"></param>
        public override void LoadCompleted(IDiagram dgm)
        {
            base.LoadCompleted(dgm);
            //文本是左边空余
            Point[] pts = GetScenePos(false);
            SetFormattedText(pts[1].X - pts[0].X, pts[2].Y - pts[1].Y, TextAlignment.Start);
        }

        #region 最佳大小

        public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.None, double cWidth = 0)
        {
            string text = FullText;
            // Measuring empty text fails, so a non-empty placeholder stands in.
            if (string.IsNullOrEmpty(text)) text = "杉石";//这一步本质是保证不为空，为空会挂
            Size ret;
            if (AutoResize)
            {
                if (AutoWrap)
                {
                    if (type == OptimalSizeType.DragPoint)
                    {
                        // A zero cWidth means the drag gave no width, so the minimum size is used
                        // instead of a measurement.
                        if (cWidth != 0)//DragPoint会更改宽度
                        {
                            ret = Diagram.MeasureString(this, text, cWidth);
                        }
                        else
                        {
                            ret = MinSize;
                        }
                    }
                    else
                    {
                        var pts = GetScenePos(false);
                        // The 2 taken off the box width matches the padding that ReGetBorderPoints
                        // adds to the measured width.
                        ret = Diagram.MeasureString(this, text, pts[1].X - pts[0].X - 2);
                    }
                }
                else
                {
                    ret = Diagram.MeasureString(this, text, double.PositiveInfinity);
                }
            }
            else
            {
                if (AutoWrap)
                {
                    if (type == OptimalSizeType.DragPoint)
                    {
                        if (cWidth == 0)//宽度
                        {
                            var buf = Diagram.MeasureString(this, text, double.PositiveInfinity);
                            // Keeps the minimum width but takes the height needed for the
                            // unwrapped text.
                            ret = new Size(MinSize.Width, buf.Height);
                        }
                        else
                        {
                            ret = MinSize;
                        }
                    }
                    else if (type == OptimalSizeType.DragUp)
                    {
                        var pts = GetScenePos(false);
                        ret = Diagram.MeasureString(this, text, pts[1].X - pts[0].X - 2);
                    }
                    else
                    {
                        var pts = GetScenePos(false);
                        ret = Diagram.MeasureString(this, text, pts[1].X - pts[0].X - 2);
                    }
                }
                else
                {
                    if (type == OptimalSizeType.DragPoint)
                        ret = MinSize;
                    else if (type == OptimalSizeType.DragUp)
                    {
                        ret = Diagram.MeasureString(this, text, double.PositiveInfinity);
                        // Keeps the element's current width less the padding and takes only the
                        // measured height.
                        ret = new Size(Size.Width - 2, ret.Height);
                    }
                    else
                        ret = Diagram.MeasureString(this, text, double.PositiveInfinity);
                }
            }
            return ret;
        }

        #endregion

    }
}
