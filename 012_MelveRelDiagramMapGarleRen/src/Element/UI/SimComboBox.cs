/*
 * Draws a diagram element that looks like a drop-down: a gradient box with the current text and a
 * down arrow, plus a list of Items while VisibleListBox is true, placed below the element or above
 * it when it would pass the display bottom. OnHitTest drives it: a click on the element opens or
 * closes the list, the pointer over the open list sets the highlighted row, and a click there sets
 * SelectedIndex, which writes the chosen item into the element text through the diagram and closes
 * the list. Items are kept as a string array and saved as one comma-joined string.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Element.UI;

/// <summary>Simulation combobox类.</summary>
public class SimComboBox : BaseUI
{
    #region 属性

    /// <summary>
    /// The Items getter turns null back into an empty array, so readers through Items never see
    /// null.
    /// </summary>
    private string[] m_items = Array.Empty<string>(); //绘制的条目集合
    private string m_selectedItem; //选择的条目的值
    /// <summary>
    /// While true, DrawShape also draws the list, and hit tests that miss the element are checked
    /// against the list rectangle.
    /// </summary>
    private bool m_visibleListBox; //是否可以显示Lisbox

    #endregion 属性

    #region 私有字段

    private readonly int _arrowWidth = 8;
    private readonly int _arrowHeight = 4;
    /// <summary>
    /// Row height and the most rows shown; together they give the list height, e.g. 5 items give 5
    /// * 18 = 90 and 20 items give 8 * 18 = 144.
    /// </summary>
    private int m_itemHeight = 18;
    private int m_visItemCount = 8;
    /// <summary>
    /// Both start at -1, meaning no highlighted row and no selection.
    /// </summary>
    private int m_mouseHoverIndex = -1;
    private int m_selectedIndex = -1;

    //悬停颜色
    private Color m_hoverColor = Color.FromRgb(0, 120, 215);

    #endregion 私有字段

    #region 构造函数和析构函数

    /// <summary>构造函数</summary>
    public SimComboBox()
    {
        DefaultWidth = 100;
        DefaultHeight = 22;
        FillPattern.FillColor1 = Color.FromRgb(255, 255, 255);
        FillPattern.FillColor2 = Color.FromRgb(213, 218, 222);
        FillPattern.FillMode = FillPattern.RegionFillMode.Vertical;

        BorderPattern.LineColor = Color.FromRgb(85, 85, 85);

        //最小尺寸
        MinSize = new Size(50, 20);
    }

    #endregion 构造函数和析构函数

    #region 公共属性

    /// <summary>条目集合</summary>
    public string[] Items
    {
        get
        {
            m_items ??= Array.Empty<string>();
            return m_items;
        }
        set => m_items = value;
    }

    /// <summary>选择条目的值</summary>
    public string SelectedItem
    {
        get => m_selectedItem;
        set
        {
            // Only stores the value; it raises no event and does not change the text.
            if (m_selectedItem != value) m_selectedItem = value;
        }
    }

    /// <summary>是否可以显示Lisbox</summary>
    public bool VisibleListBox
    {
        get => m_visibleListBox;
        set
        {
            if (m_visibleListBox != value)
            {
                m_visibleListBox = value;
                // Opening the list highlights the row whose item equals the current text (the last
                // match if repeated) and asks the diagram to repaint; closing only clears the
                // flag.
                if (m_visibleListBox)
                {
                    for (var i = 0; i < Items.Length; i++)
                        if (Items[i] == Text)
                            m_mouseHoverIndex = i;
                    Diagram.Invalidate();
                }
            }
        }
    }

    /// <summary>
    /// Set by hit testing over the open list; the row with this index is drawn highlighted.
    /// </summary>
    private int MouseHoverIndex
    {
        get => m_mouseHoverIndex;
        set
        {
            if (m_mouseHoverIndex != value)
            {
                m_mouseHoverIndex = value;
            }
        }
    }

    /// <summary>选中项的索引</summary>
    public int SelectedIndex
    {
        get => m_selectedIndex;
        set
        {
            if (m_selectedIndex != value)
            {
                m_selectedIndex = value;
                // An out-of-range index is still stored but changes no text and raises no event.
                if (0 <= m_selectedIndex && m_selectedIndex < Items.Length)
                {
                    if (TextMeta != null)
                    {
                        // Permission is set to Full only around the SetElementText call and then
                        // restored, so the chosen item is written whatever the current permission
                        // is.
                        var permissionType = Diagram.PermissionType;
                        Diagram.PermissionType = PermissionType.Full;
                        Diagram.SetElementText(this, Name, Items[m_selectedIndex]);
                        Diagram.PermissionType = permissionType;
                    }

                    // Raised only after the text has been set.
                    SelectedIndexChanged?.Invoke(this);
                }
            }

            // Runs on every assignment, even of the same index, so any selection closes the list.
            VisibleListBox = false;
        }
    }

    /// <summary>选择状态发生了改变</summary>
    public event Action<SimComboBox> SelectedIndexChanged;

    #endregion 公共属性

    #region 公共方法

    /// <summary>绘制图形</summary>
    /// <param name="context">指定画布</param>
    /// <param name="dgm">绘制控件</param>
    /// <param name="screenPs">屏幕区域点坐标数组</param>
    protected override void DrawShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
    {
        base.DrawShape(context, dgm, screenPs);

        DrawComboBox(context, dgm);
        if (VisibleListBox) DrawListBox(context, dgm);
    }

    /// <summary>绘制ComboBox的界面</summary>
    /// <param name="context">抽象画布</param>
    /// <param name="dgm">绘制控件</param>
    private void DrawComboBox(DrawingContext context, IDiagram dgm)
    {
        //绘制ComboBox的箭头
        var arrowPt = GetArrowPoint();
        // The arrow points are in scene coordinates and converted for drawing; the triangle is
        // filled black with no outline.
        var drawArrowPt = dgm.GetDiagramPtsByScenePts(arrowPt);
        context.DrawPolygon(Brushes.Black, null, drawArrowPt);

        if (TextMeta != null)
        {
            var rcArr = dgm.GetDiagramRectangle(GetSceneRectangle());
            if (rcArr != ExtendClass.EmptyRect)
            {
                rcArr = rcArr.WithWidth(rcArr.Width - 15);
                if (!string.IsNullOrEmpty(Text))
                {
                    //绘制文本(出现偏差)
                    var ftxt = GetFormattedText(Text);
                    if (ftxt != null)
                    {
                        // Text is drawn from the left edge of the element's screen rectangle and
                        // centered vertically by its measured height.
                        var point
                            = new Point(rcArr.Left, rcArr.Y + (rcArr.Height - ftxt.Height) / 2);
                        context.DrawText(ftxt, point);
                    }
                }
            }
        }
    }

    /// <summary>绘制ListBox控件</summary>
    /// <param name="context">抽象画布</param>
    /// <param name="dgm">绘制控件</param>
    private void DrawListBox(DrawingContext context, IDiagram dgm)
    {
        //为空不绘制界面
        if (Items.Length == 0) return;

        var ptArr = GetScenePos(false);
        // The list has the element's width and one row per item, up to m_visItemCount rows.
        var width = Convert.ToInt32(ptArr[1].X - ptArr[0].X); //条目的宽度
        var height = Math.Min(m_visItemCount, Items.Length) * m_itemHeight;

        //获取当前的屏幕界面坐标点
        var rc = dgm.GetDiagramRectangle(
            new Rect(ptArr[3].X, ptArr[3].Y, width, height));
        // The list is placed under the bottom-left corner; if its bottom would pass the display
        // height, it is moved so its bottom meets the element's top.
        if (rc.Bottom > dgm.DisplayHeight)
            rc = dgm.GetDiagramRectangle(new Rect(ptArr[0].X, ptArr[0].Y - height, width, height));

        var rco = rc;

        //填充境界
        context.FillRectangle(Brushes.White, rco);
        //绘制边框
        context.DrawRectangle(BorderPattern.Pen, rco);

        if (Items.Length != 0)
        {
            // Up to 8 items every row is drawn; above that only the first m_visItemCount rows are
            // drawn, which fill the list height.
            if (Items.Length <= 8)
                //为了消除在边界上面显示的问题
                DrawMinListBox(context, dgm, rco);
            else DawMaxListBox(context, dgm, rco);
        }
    }

    /// <summary>绘制小于8个的Listbox控件</summary>
    /// <param name="context">抽象画布</param>
    /// <param name="dgm">绘制控件</param>
    /// <param name="rc">绘制listbox区域</param>
    private void DrawMinListBox(DrawingContext context, IDiagram dgm, Rect rc)
    {
        for (var i = 0; i < Items.Length; ++i)
        {
            //绘制区间填充
            var y = rc.Y + m_itemHeight * i;
            // Row i starts 18 * i below the list top, e.g. row 2 at 36; the hovered row gets a
            // light blue fill before its text is drawn.
            var recLst = new Rect(rc.X, y, rc.Width,m_itemHeight);
            if (i==m_mouseHoverIndex)
                context.FillRectangle(Brushes.LightBlue,
                    recLst);

            var item = Items[i];
            if (item != null)
            {
                //文字内容
                var ftxt = GetFormattedText(item);
                //绘制文本
                if (ftxt != null)
                    context.DrawText(ftxt,
                        new Point(rc.X, y));
            }
        }
    }

    /// <summary>绘制大于8个的Listbox控件</summary>
    /// <param name="context">抽象画布</param>
    /// <param name="dgm">绘制控件</param>
    /// <param name="rc">绘制listbox区域</param>
    private void DawMaxListBox(DrawingContext context, IDiagram dgm, Rect rc)
    {
        SetVscrollLocation(rc);
        for (var i = 0; i < Math.Min(Items.Length, m_visItemCount); ++i)
        {
            //绘制区间填充
            var y = rc.Y + m_itemHeight * i;
            var recLst = new Rect(rc.X, y, rc.Width, m_itemHeight);
            if (i==m_mouseHoverIndex)
                context.FillRectangle(Brushes.LightBlue, recLst);

            var item = Items[i];
            //文字内容
            var ftxt = GetFormattedText(item);
            //绘制文本
            if (ftxt != null)
                context.DrawText(ftxt, new Point(rc.X, y));
        }
    }

    /// <summary>获取格式化文本</summary>
    private FormattedText GetFormattedText(string text)
    {
        if (!string.IsNullOrEmpty(text) && TextMeta != null)
        {
            #region Create the initial formatted text string.

            // Font name, style, weight, size and brush come from the main text's font pattern, so
            // list and box text match; empty text or no TextMeta gives null, and callers then skip
            // drawing.
            FontWeight fcolor = TextMeta.FontPattern.IsBold ? FontWeight.Bold : FontWeight.Normal;
            FontStyle style = TextMeta.FontPattern.FontStyle;
            Typeface typeface
                = new(TextMeta.FontPattern.FontName, style, fcolor, FontStretch.Normal);
            FormattedText ftxt = new(text, System.Globalization.CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight, typeface, TextMeta.FontPattern.FontSize,
                TextMeta.FontPattern.FontBrush);

            #endregion Create the initial formatted text string.

            #region 文字排版

            // Alignment is left, and the text is positioned at the row's left X.
            ftxt.TextAlignment = TextAlignment.Left;

            #endregion 文字排版

            return ftxt;
        }

        return null;
    }

    /// <summary>设置垂直滚动条的位置</summary>
    /// <param name="rc">绘制ListBox的位置</param>
    private void SetVscrollLocation(Rect rc)
    {
    }

    /// <summary>返回箭头坐标</summary>
    /// <returns>返回箭头坐标</returns>
    private Point[] GetArrowPoint()
    {
        var ptArr = GetScenePos(false);

        //中间坐标
        var my = ptArr[1].Y + (ptArr[2].Y - ptArr[1].Y - _arrowHeight) / 2;
        var mp = new Point(ptArr[1].X - 5 - _arrowWidth, my);

        //上面坐标
        var top = new Point(mp.X + _arrowWidth, mp.Y);

        //下面坐标
        var bottom = new Point(mp.X + _arrowWidth / 2, mp.Y + _arrowHeight);

        return new[] { mp, top, bottom };
    }

    /// <summary>返回Listbox的界面矩形区域</summary>
    /// <param name="dgm">绘制控件</param>
    /// <returns>返回Listbox的界面矩形区域</returns>
    private Rect GetListBoxRectangle(IDiagram dgm)
    {
        var ptArr = GetScenePos(false);
        var width = Convert.ToInt32(ptArr[1].X - ptArr[0].X); //条目的宽度
        // Same geometry as DrawListBox, but in scene coordinates, so hit tests use the position
        // where the list is drawn.
        var height = Math.Min(m_visItemCount, Items.Length) * m_itemHeight;

        //获取当前的屏幕界面坐标点
        var rc = new Rect(ptArr[3].X, ptArr[3].Y, width, height);
        // Only the flip test uses screen coordinates; the returned rectangle stays in scene
        // coordinates so it can be compared with scenePt.
        if (dgm.GetDiagramRectangle(rc).Bottom > dgm.DisplayHeight)
            rc = rc.WithY(ptArr[0].Y - height);
        return rc;
    }

    /// <summary>获取文本元数据区域</summary>
    /// <param name="dgm">绘制控件</param>
    /// <param name="txtElem">标记文本界面元素对象</param>
    /// <returns>返回文本元数据区域</returns>
    public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
    {
        // Always returns the empty rectangle; this class draws its text itself in DrawComboBox.
        return ExtendClass.EmptyRect;
    }

    /// <summary>命中测试</summary>
    /// <param name="dgm">绘制界面</param>
    /// <param name="scenePt">场景坐标系下传入的点位</param>
    /// <param name="state">鼠标状态</param>
    /// <returns>返回命中测试</returns>
    public override HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
    {
        // A base hit means the pointer is on the element: both cursors stay default and a click
        // opens or closes the list.
        var test = base.OnHitTest(dgm, scenePt, state);

        //命中在自身
        if (test != null)
        {
            test.HoverCursor = Cursors.Default;
            test.DragCursor = Cursors.Default;
            if (state == MouseState.Click) VisibleListBox = !VisibleListBox;
        }
        else
        {
            //是否绘制ListBox
            if (!VisibleListBox) return test;

            //点击到了Listbox的才界面中
            var rect = GetListBoxRectangle(dgm);
            // Outside the element, points are only checked against the open list; the row is the
            // offset from the list top divided by the row height, e.g. 40 below the top gives row
            // 2.
            if (rect.Contains(scenePt))
            {
                //设置当前的鼠标悬停索引
                MouseHoverIndex = (int)(scenePt.Y - rect.Y) / m_itemHeight;

                if (state == MouseState.Click)
                {
                    SelectedIndex = MouseHoverIndex;
                    // A click on a row selects it, which also closes the list, and returns a new
                    // area hit on this element because the base found none.
                    return new HitTest(scenePt, this, HitTestCode.Area);
                }
            }
        }

        return test;
    }

    /// <summary>创建</summary>
    /// <param name="dgm">绘制界面</param>
    public override void CreatedElement(IDiagram dgm)
    {
        base.CreatedElement(dgm);

        if (TextMeta != null)
        {
            TextMeta.AllowToEdit = false; //不允许文本编辑
            TextMeta.AllowDrawFocusBorder = false; //不允许绘制 FocusBorder

            //水平(区域)居左对齐
            TextMeta.HorAlign = StringAlignment.Near;
            //垂直(区域)居中对齐
            TextMeta.VerAlign = StringAlignment.Center;
        }
    }

    /// <summary>刷新垂直滚动条的状态</summary>
    private void RefreshVScrollBar()
    {
    }

    /// <summary>属性面板属性修改事件</summary>
    /// <param name="dgm">绘制界面</param>
    /// <param name="textMetas">标记文本界面元素集合</param>
    /// <param name="content">属性面板容器操作对象</param>
    protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas,
        BusinessUpdateContent content)
    {
        //选择属性改变的value
        switch (content.UpdateType)
        {
            // Items are taken from the text of each panel row. With a diagram they go through
            // dgm.UpdateValue, the list is closed, and the text is cleared when it is no longer
            // one of the items; without one only the array is replaced.
            case 393225:
                List<string> lstItems = new();
                foreach (var pi in content.Items) lstItems.Add(pi.Text);

                if (dgm != null)
                {
                    dgm.UpdateValue(this, "Items", lstItems.ToArray());
                    RefreshVScrollBar();
                    VisibleListBox = false;

                    if (!lstItems.Contains(Text)) dgm.UpdateValue(this, "Text", "");
                }
                else Items = lstItems.ToArray();

                break;
            default:
                base.UpdatePropertyValue(dgm, textMetas, content);
                break;
        }
    }

    /// <summary>将对象数据写入到实体对象中</summary>
    /// <param name="entities">实体对象集合</param>
    /// <param name="isTemplate">是否进行模板匹配</param>
    public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
    {
        base.WriteValueTo(entities, isTemplate);

        if (Items.Length != 0)
        {
            string str = null;
            // Items are joined with commas: ["a","b"] builds "a,b," and the last comma is cut to
            // give "a,b". With no items nothing is written.
            foreach (var s in Items) str += s + ",";
            str = str[..^1]; //删除最后一个字符;
            entities.Add(new EntityDefinition("items", str));
        }
    }

    /// <summary>将数据从实体数据集合读取到界面元素对象属性数据中</summary>
    /// <param name="entities">实体对象集合</param>
    /// <param name="isTemplate">是否进行模板匹配</param>
    public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
    {
        // Reading splits on commas, the same separator WriteValueTo joins with, so "a,b" becomes
        // ["a","b"]; the field is set directly, without closing the list or changing the text.
        base.ReadValueFrom(entities, isTemplate);
        //获取关键状态值
        CommonFun.ReadValueFrom(entities, "items",
            ed => { m_items = ed.Value.Split(','); },
            !isTemplate);
    }

    /// <summary>获取界面元素优化的大小</summary>
    /// <param name="type">优化的大小类型</param>
    /// <param name="cwidth">(预留) 固定的宽度的区域计算(0表示无效)</param>
    /// <returns>返回优化的大小(可能和原来一样大)</returns>
    public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.None,
        double cwidth = 0)
    {
        var size = base.GetOptimalSize(type);

        // Height is capped at the MinSize height of 20 and the width grows by twice the arrow
        // width; e.g. base 70x30 becomes 86x20.
        if (size.Height > MinSize.Height) size = size.WithHeight(MinSize.Height);

        size = size.WithWidth(size.Width + _arrowWidth * 2);

        return size;
    }

    /// <summary>返回界面元素的可见矩形区域</summary>
    /// <returns>返回界面元素的可见矩形区域</returns>
    public override Size GetAreaSize()
    {
        // While the list is open the area size is a fixed 50x20 instead of the base size.
        if (VisibleListBox) return new Size(50, 20);

        return base.GetAreaSize();
    }

    #endregion 公共方法
}
