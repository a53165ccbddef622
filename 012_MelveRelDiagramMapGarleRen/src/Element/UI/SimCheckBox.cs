/*
 * Draws a diagram element made of a small square box at the left edge with a label to its right,
 * keeps a checked flag, toggles it on click and saves it with the element's data. DrawShape lets
 * the base draw the fill and text, then DrawButtonState draws the box and, when checked, a tick
 * inside it. GetCheckBoxRectangle and GetMaxTextRectangle split the element's scene rectangle at
 * _length, so the box and the text sit side by side. Setting Checked to a new value calls
 * OnCheckedChanged and then raises CheckedChanged, while SetChecked and ReadValueFrom change the
 * field without either.
 */
using System;
using Avalonia;
using Avalonia.Layout;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Element.UI;

/// <summary>Simulation checkbox类.</summary>
public class SimCheckBox : BaseUI
{
    #region 字段和属性

    private const int CheckBoxLength = 16;
    /// <summary>
    /// Starts checked, so a new element is drawn with the tick until it is cleared or data is read
    /// in.
    /// </summary>
    private bool _checked = true;
    /// <summary>
    /// Side of the square box in scene units; it also offsets the text area and widens the optimal
    /// size.
    /// </summary>
    private int _length = 16;

    /// <summary>默认宽</summary>
    public override int DefaultWidth => 80;

    /// <summary>默认高度</summary>
    public override int DefaultHeight => 20;

    /// <summary>是否选中</summary>
    public bool Checked
    {
        get => _checked;
        set
        {
            // Assigning the current value returns here, so subclasses and event handlers only see
            // real changes.
            if (_checked == value) return;
            _checked = value;
            // OnCheckedChanged runs before the CheckedChanged event, so a subclass override reacts
            // to the new value before outside handlers do.
            OnCheckedChanged();
            UpdateChecked();
        }
    }

    #endregion 字段和属性

    #region 构造函数和析构函数

    /// <summary>构造函数</summary>
    public SimCheckBox()
    {
        DefaultWidth = 80;
        DefaultHeight = 20;

        Text = "checkBox";

        //设置默认填充模式
        MinSize = new Size(20, 20);
        FillPattern.FillColor1 = Colors.Transparent;
        FillPattern.FillColor2 = Colors.Transparent;

        //设置默认线条模式
        BorderPattern.IsDraw = false;
    }

    #endregion 构造函数和析构函数

    #region 公共方法

    /// <summary>绘制图形</summary>
    /// <param name="context">指定画布</param>
    /// <param name="dgm">绘制控件</param>
    /// <param name="screenPs">屏幕区域点坐标数组</param>
    protected override void DrawShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
    {
        base.DrawShape(context, dgm, screenPs);

        DrawButtonState(context, dgm);
    }

    /// <summary>绘制按钮状态</summary>
    /// <param name="graphics">抽象画布</param>
    /// <param name="dgm">绘制控件</param>
    protected virtual void DrawButtonState(DrawingContext graphics, IDiagram dgm)
    {
        // The box is worked out in scene coordinates and converted to screen coordinates for
        // drawing, then shrunk by 3 on each side; a 16x16 cell becomes 10x10.
        Rect rc = dgm.GetDiagramRectangle(GetCheckBoxRectangle());
        rc = rc.Inflate(-3); //缩小一下

        //画一个框
        graphics.DrawRectangle(BorderPattern.Pen, rc);

        //如果选中
        if (Checked)
        {
            // The tick is a two-segment line: from 2 in at mid-height, down to just left of the
            // center at the bottom, then up to the right edge 2 above mid-height. For a 10x10 box
            // at (0,0) that is (2,5), (4,9), (9,3).
            Point p1 = new(rc.X + 2, rc.Center.Y),
                p2 = new Point(rc.X + rc.Width / 2 - 1, rc.Bottom - 1),
                p3 = new Point(rc.Right - 1, rc.Center.Y - 2);
            graphics.DrawLines(BorderPattern.Pen, new[] { p1, p2, p3 });
        }
    }

    /// <summary>获取Checkbox所占的矩形区域</summary>
    /// <returns>checkbox所占的矩形区域</returns>
    protected Rect GetCheckBoxRectangle()
    {
        // The corner array is used with index 0 as top-left, 1 as top-right and 3 as bottom-left,
        // as the arithmetic below relies on.
        var ptArr = GetScenePos(false);
        // The box sits at the left edge and is centered vertically: for a 20-high element and
        // _length 16, Y = top + (20 - 16) / 2 = top + 2.
        return new Rect(ptArr[0].X, ptArr[0].Y + (ptArr[3].Y - ptArr[0].Y - _length) / 2,
            _length,
            _length);
    }

    /// <summary>获取文本区域</summary>
    /// <returns>返回文本区域</returns>
    protected Rect GetMaxTextRectangle()
    {
        var ptArr = GetScenePos(false);

        var sry = ptArr[3].Y - ptArr[0].Y;
        var ry = ptArr[0].Y;
        var ftxt = TextMeta.FormattedText;
        var h = sry;
        // Without formatted text the area spans the full element height; with it, the area is only
        // as tall as the text and centered, e.g. height 20 and text 14 gives Y = top + 3.
        if (ftxt != null)
        {
            ry = ptArr[0].Y + (sry - ftxt.Height) / 2;
            h = ftxt.Height;
        }

        // Text starts right after the box and takes the rest of the width, so an 80-wide element
        // leaves 64 for the label.
        return new Rect(ptArr[0].X + _length, ry, ptArr[1].X - ptArr[0].X - _length, h);
    }

    /// <summary>获取文本元数据区域</summary>
    /// <param name="dgm">绘制控件</param>
    /// <param name="txtElem">标记文本界面元素对象</param>
    /// <returns>返回文本元数据区域</returns>
    public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
    {
        // Only the main text gets a position; any other text meta gets the empty rectangle.
        if (txtElem.IsMainText)
        {
            var maxTextRc = GetMaxTextRectangle();
            var text = txtElem.Text;

            if (string.IsNullOrEmpty(text)) return maxTextRc;
            var sz = txtElem.GetTextMetaSize(dgm);
            // Non-empty text is left-aligned in the text area and centered vertically by its
            // measured size, one unit wider than measured.
            var rc = new Rect(maxTextRc.X, maxTextRc.Y + (maxTextRc.Height - sz.Height) / 2,
                sz.Width + 1, sz.Height);

            return rc;
        }

        return ExtendClass.EmptyRect;
    }

    /// <summary>创建</summary>
    /// <param name="dgm">绘制界面</param>
    public override void CreatedElement(IDiagram dgm)
    {
        base.CreatedElement(dgm);

        if (TextMeta != null)
        {
            TextMeta.HorAlign = StringAlignment.Near;
            TextMeta.VerAlign = StringAlignment.Center;
            TextMeta.EditAlign = HorizontalAlignment.Left;
        }
    }

    /// <summary>命中测试</summary>
    /// <param name="dgm">绘制界面</param>
    /// <param name="scenePt">场景坐标系下传入的点位</param>
    /// <param name="state">鼠标状态</param>
    /// <returns>返回命中测试</returns>
    public override HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
    {
        var test = base.OnHitTest(dgm, scenePt, state);
        // Only hits on the element's area react. In design mode the click must land on the box
        // itself, which also shows a hand cursor, so clicks on the label leave the value alone;
        // outside design mode a click anywhere on the area toggles it.
        if (test is { Code: HitTestCode.Area })
            if (dgm.DesignMode)
            {
                if (GetCheckBoxRectangle().Contains(scenePt))
                {
                    test.HoverCursor = Cursors.Hand;
                    if (state == MouseState.Click) Checked = !Checked;
                }
            }
            else
            {
                if (state == MouseState.Click) Checked = !Checked;
            }

        return test;
    }

    /// <summary>当选中的时候触发</summary>
    protected virtual void OnCheckedChanged() { }

    /// <summary>设置选择的状态</summary>
    /// <param name="check">指定是否选中</param>
    protected void SetChecked(bool check)
    {
        // Sets the field without calling OnCheckedChanged or raising CheckedChanged.
        _checked = check;
    }

    /// <summary>刷新Check状态</summary>
    protected void UpdateChecked()
    {
        if (CheckedChanged != null)
            CheckedChanged(this);
    }

    /// <summary>将对象数据写入到实体对象中</summary>
    /// <param name="entities">实体对象集合</param>
    /// <param name="isTemplate">是否进行模板匹配</param>
    public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
    {
        base.WriteValueTo(entities, isTemplate);
        // Stored with bool.ToString(), giving "True" or "False", which bool.TryParse in
        // ReadValueFrom accepts.
        entities.Add(new EntityDefinition("checked", _checked.ToString()));
    }

    /// <summary>将数据从实体数据集合读取到界面元素对象属性数据中</summary>
    /// <param name="entities">实体对象集合</param>
    /// <param name="isTemplate">是否进行模板匹配</param>
    public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
    {
        base.ReadValueFrom(entities, isTemplate);
        CommonFun.ReadValueFrom(entities, "checked", ed =>
            {
                // A missing or unparsable value leaves the current state; the field is set
                // directly, so loading raises no change notifications.
                if (bool.TryParse(ed.Value, out var value)) _checked = value;
            },
            !isTemplate);
    }

    /// <summary>属性面板属性修改事件</summary>
    /// <param name="dgm">绘制界面</param>
    /// <param name="textMetas">标记文本界面元素集合</param>
    /// <param name="content">属性面板容器操作对象</param>
    protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas,
        BusinessUpdateContent content)
    {
        switch (content.UpdateType)
        {
            case 393234: // 选择属性改变的value
                bool check;
                // The first item's text decides: anything other than "0" checks the box, and an
                // empty item list unchecks it.
                check = content.Items.Count > 0 && content.Items[0].Text != "0";
                // With a diagram the change goes through dgm.UpdateValue by the property name
                // "Checked"; without one the property is set directly, which still raises the
                // change notifications.
                if (dgm != null)
                    dgm.UpdateValue(this, "Checked", check);
                else Checked = check;
                break;
            default:
                base.UpdatePropertyValue(dgm, textMetas, content);
                break;
        }
    }

    /// <summary>获取界面元素优化的大小</summary>
    /// <param name="type">优化的大小类型</param>
    /// <param name="cwidth">(预留) 固定的宽度的区域计算(0表示无效)</param>
    /// <returns>返回优化的大小(可能和原来一样大)</returns>
    public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.None,
        double cwidth = 0)
    {
        var size = base.GetOptimalSize(type);
        // Adds the box width to the base size, since the text area starts _length after the left
        // edge; e.g. base width 60 becomes 76.
        size = size.WithWidth(size.Width + _length); //增加的宽度
        return size;
    }

    /// <summary>选择状态发生了改变</summary>
    public event Action<SimCheckBox> CheckedChanged;

    #endregion 公共方法
}
