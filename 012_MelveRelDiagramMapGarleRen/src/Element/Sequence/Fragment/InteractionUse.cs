/*
 * Draws and sizes a fragment frame that switches between two modes through its
 * interaction-overview flag. The flag comes from the saved entities or, if it is still false, from
 * the type's template. In the default mode, end points are placed by a cached FragmentInferer, and
 * moving down is limited by the delete activations on the frame's lifelines. In overview mode,
 * only a move past the left edge is stopped. A property update of one particular type toggles
 * ShowIcon, and that switches on the small fork drawn near the third corner point.
 */
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Infer;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment;
/// <summary>
/// 交互父框
/// </summary>
public class InteractionUse : Fragment
{
	/// <summary>
	/// Inset, in units, of the fork icon from the third corner point, on both axes.
	/// </summary>
	const float FORK_OFFSET = 7f;
	const float FORK_WIDTH = 10f;
	
	/// <summary>
	/// Key under which the overview flag is saved, loaded and looked up in the template.
	/// </summary>
	string IsOverview = "isInteractionOverview";
	
	//默认为非交互
	bool m_isInteractionOverview = false;

	IElementEndPointPositionInfer m_infer = null;

	/// <summary>
	/// 是否交互概览图
	/// </summary>
	public bool IsInteractionOverview {
		get => m_isInteractionOverview; 
		set => m_isInteractionOverview = value;
	}
	
	public override IElementEndPointPositionInfer EndPointPostionInfer {
		get
		{
			// A true flag is never read again from the template; a false one is looked up each
			// time this property is read.
			if (m_isInteractionOverview == false)
			{
				string s = CustomizationCache.GetTemplateFirstEntityDefinition(TypeID, IsOverview);
				if (!string.IsNullOrEmpty(s))
				{
					// TryParse writes false into the flag when the template text is not a valid
					// bool.
					bool.TryParse(s, out m_isInteractionOverview);
				}
			}
			if (m_isInteractionOverview == false)
			{
				// The inferer is made once and reused while the frame is not an overview.
				m_infer ??= new FragmentInferer(this);
				return m_infer;
			}
			return base.EndPointPostionInfer; 
		}
	}

	public bool ShowIcon { get; set; } // 用于控制是否显示draw

	
	public InteractionUse()
	{
		FragmentType = FragmentType.InteractionUse;
		HideMainText = false;
		MinSize = new Size(100, 30);
	}

	public override void CreatedElement(IDiagram dgm)
	{
		base.CreatedElement(dgm);
		if (TextMeta != null) TextMeta.Visible = true;
		SetOptimalSize(SetSizeType.Both);
	}
	
	protected override void DrawShape(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
	{
		base.DrawShape(graphics, dgm, screenPs);
		if (ShowIcon)
		{
			DrawFork(graphics, dgm);
		}
	}
	
	protected virtual void DrawFork(DrawingContext graphics, IDiagram dgm)
	{
		double w = FORK_WIDTH;
	    // The fork is placed from the third point in the returned array; an empty array means
	    // nothing is drawn.
	    var  points = GetDiagramPos();
	    if (points.Length == 0) return;
		
		// Example: with the third point at (200,100), the box runs from x 183 to 193 and from y 83
		// to 93.
		Rect rc = new Rect(
			points[2].X - w - FORK_OFFSET,
			points[2].Y - w - FORK_OFFSET,
			w, w);

		// 绘制燕尾形状
		ExtendClass.DrawLines(
			graphics, 
			BorderPattern.Pen,
			new Point[]
			{
				new Point(rc.Left, rc.Bottom),
				new Point(rc.Left, rc.Top + w/2),
				new Point(rc.Right, rc.Top + w/2),
				new Point(rc.Right, rc.Bottom)
			}
		);	
		// 燕尾下部的直线部分
		ExtendClass.DrawLine(
			graphics,
			BorderPattern.Pen,
			rc.Left + w / 2, rc.Top, 
			rc.Left + w / 2, rc.Bottom
		);
		
	}
	
	// 属性修改
	public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
	{
		base.ReadValueFrom(entities, isTemplate);  // 调用父类的ReadValueFrom方法
		m_isInteractionOverview = entities.ReadBool(IsOverview, isTemplate);
	}

	public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
	{
		base.WriteValueTo(entities, isTemplate);  // 调用父类的WriteValueTo方法
		entities.Add(new EntityDefinition(IsOverview, m_isInteractionOverview.ToString()));
	}
	
	#region 获取元素范围
	/// <summary>
	/// 重写父类方法
	/// 计算文本元素（ITextMeta）在图表（IDiagram）中的矩形区域（Rect）
	/// </summary>
	public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
	{
		// The visible main text starts 1 unit from the left and is widened to at least Width - 2.
		// For example, a 100-wide frame gives it at least 98 units.
		if (txtElem.IsMainText)
		{
			if (txtElem.Visible)
			{
				var top = GetMainTextTop();
				var size = GetOptimalMainTextSize(OptimalSizeType.OnlyDisplayElement, 0);
				if (size.Width < Width - 2) size = size.WithWidth(Width - 2);
				return new Rect(Left + 1, top, size.Width, size.Height);
			}
			else
				return ExtendClass.EmptyRect;
		}
		else
			return base.GetTextMetaRectangle(dgm, txtElem);
	}
	
	protected double GetMainTextTop()
	{
		// When only the name is shown, the text is placed under the "Ref" corner label and the
		// stereotype, plus 1 unit; in any other style it uses the main text rectangle's top.
		if (Stereotype.VisibleStyle == StereotypeVisibleStyle.OnlyDisplayNameWithIDIcon ||
		    Stereotype.VisibleStyle == StereotypeVisibleStyle.OnlyDisplayNameWithoutIDIcon)
			return Top + GetLeftTopTextSize(Diagram, "Ref").Height + Stereotype.GetSize().Height + 1;
		else
			return GetMainTextRectangle(Diagram, TextMeta).Top;
	}
	
	public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.OnlyDisplayElement, double cwidth = 0)
	{
		//获取名字占用空间
		var rc = base.GetOptimalSize(type, cwidth);
		
		if (Stereotype.VisibleStyle is StereotypeVisibleStyle.DisplayStereotypeNameWithIDIcon or StereotypeVisibleStyle.DisplayStereotypeNameWithoutIDIcon)
		{
			// This grows the height to make room for the stereotype name. With a current height of
			// 50 and a needed height of 40, the gap of 10 is under 16, so the result is 56. With a
			// current height of 70, the result stays 70.
			if (Size.Height - rc.Height < 16)
				rc = rc.WithHeight(rc.Height + 16);
			else
				rc = rc.WithHeight(Size.Height); //如果原值比要求的大，则使用原值
		}
		else if(Stereotype.VisibleStyle == StereotypeVisibleStyle.OnlyDisplayNameWithIDIcon) 
			rc = rc.WithHeight(rc.Height + 10);
		
		//要保证文本匡内能显示，将框撑开
        string fText = FragmentType.ToString();
        var sz = Diagram.MeasureString(fText, TextMeta.FontPattern);
		// The frame must be wide enough for the fragment type's name plus 2 units, and it is then
		// clamped to MinSize (100 by 30 unless changed).
		if (sz.Width + 2 > rc.Width)
		{
			rc = rc.WithWidth(sz.Width + 2);
		}
		if (rc.Width < MinSize.Width)
		{
			rc = rc.WithWidth(MinSize.Width);
		}
		if (rc.Height < MinSize.Height)
		{
			rc = rc.WithHeight(MinSize.Height);
		}
		return rc;
	}

	#endregion
	
	#region 拖动改变大小/移动外形

	public override Point CorrectMovedDeltaPoint(IDiagram dgm, MovedElement movElem, Point deltaPoint)
	{
		if (movElem.IsMoveShape())
		{
			return MovingShape(movElem, deltaPoint);
		}
		else
		{
			return MovingShapePoint(movElem, deltaPoint);
		}
	}
	
	public override Size GetAreaSize()
	{
		if(Diagram != null)
		{
			// The result is the frame's 1-based position among all InteractionUse elements, in the
			// order that ElementAreaComparer gives. With one frame or none, it is (1,1).
			List<InteractionUse> fs = Diagram.GetAllElement<InteractionUse>(false);
			if(fs.Count> 1)
			{
				fs.Sort(new ElementAreaComparer(false));
				int idx = fs.IndexOf(this);
				return new Size(idx+1,idx+1);
			}
		}
		return new Size(1,1);
	}
	protected override Point MovingShape(MovedElement movedElem, Point deltaPoint)
	{
		if (!m_isInteractionOverview)
		{
			//父框如果超出左侧移动，则不让移动
			double x = MovingShapeHorizontally(movedElem, deltaPoint.X);
			//如果存在删除消息，且引用底部超过了删除ActivationBar的top，则修正
			double y = Revise(deltaPoint.Y);
			// The lifeline check runs only on a downward move, and only for lifelines that have a
			// delete message.
			if (y > 0 && LifelineIds != null && LifelineIds.Count > 0)
			{
				List<IElement> dels = new List<IElement>();
                foreach (var  lifelineId in LifelineIds)
                {
                    Lifeline.Lifeline? lifeline = Diagram?.GetElement(lifelineId) as Lifeline.Lifeline;
                    //是否存在DeleteMessage
                    if (lifeline != null && lifeline.ExistsDeleteMessage)
                    {
                        Activation.DeleteActivation? deletedActi = lifeline.GetDeleteActivation();
                        if (deletedActi != null) dels.Add(deletedActi);
                    }
                }

                if (dels.Count > 0)
                {
                    Rect rect = CommonFun.GetRect(dels.ToArray());
                    //父框移动不得超过活动条件20高度
                    if (movedElem.OrignalPoints[2].Y + y > rect.Top - 20)
                    {
                        y = (rect.Top - 20) - movedElem.OrignalPoints[2].Y;
                    }
                }
            }
			return new Point(x, y);
		}
		else // 交互概览图移动事件
		{
			//父框如果超出左侧移动，则不让移动
			if (movedElem.OrignalPoints[0].X + deltaPoint.X < 0)
				deltaPoint = deltaPoint.WithX(-movedElem.OrignalPoints[0].X);
			return deltaPoint;
		}
	}

	protected virtual Point MovingShapePoint(MovedElement movedElem, Point deltaPoint)
	{
		return MovingBorderPoint(movedElem, deltaPoint);
	}
	#endregion
	
	#region 文本特殊处理
	protected override Rect GetConstraintTextMetaRectangle(IDiagram dgm, ITextMeta txtElem, Rect rc)
	{
		// Empty text takes no space at all.
		if (string.IsNullOrEmpty(txtElem.FullText))
			return ExtendClass.EmptyRect;
		
		Rect stereo = ((IShape)TextMeta).GetSceneRectangle();
		rc = base.GetTextMetaRectangle(dgm, txtElem, rc);
		// The text box is moved down so it starts at the bottom of the main text meta's scene
		// rectangle.
		rc = rc.WithY(stereo.Bottom);
		return rc;
	}
	#endregion
	
	protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas,
	    BusinessUpdateContent content)
	{
		if (content.UpdateType == 458766)
		{ 
			PropertyItem? item = content.Items?.FirstOrDefault();
			if (item != null)
			{
				// An Add operation on the first item turns the icon on, and any other operation
				// turns it off. If there are no items, ShowIcon is left as it is.
				bool flag = (item.OperType == OperType.Add);
				//改变绘制图标
				dgm.UpdateValue(this, "ShowIcon", flag);
			}

		}
		else
		{
			base.UpdatePropertyValue(dgm, textMetas, content);
		}
	}
}
