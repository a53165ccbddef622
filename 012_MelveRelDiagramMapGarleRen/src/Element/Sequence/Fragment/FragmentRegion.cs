/*
 * Describes a region that can be flagged as an else branch: its main text is shown in brackets at
 * the top-left corner, no connecting line may attach to it, and the flag is stored under the
 * "else" key when the element is saved and read back when it is loaded. SetIsElse keeps the flag
 * and the text in step through the diagram's UpdateValue calls.
 */
using Avalonia;
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment;
public class FragmentRegion: Region
{
  protected bool m_isElse;

  public virtual bool IsElse {
    get => m_isElse;
    set => m_isElse = value;   
  }
  
  /// <summary>
  /// Gives the main text the bracket pair "[" and "]" as its prefix and suffix.
  /// </summary>
  public override void CreatedMainTextMeta(ITextMeta mainTextMeta)
  {
    base.CreatedMainTextMeta(mainTextMeta);
    mainTextMeta.SetTextFix("[", "]");
  }

  /// <summary>
  /// Refuses every line, whether it would start or end here.
  /// </summary>
  public override bool AllowConnLine(ILine line, bool asStart)
  {
    return false;
  }
  
  public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
  {
    // The main text gets its unwrapped size (infinite width) and sits 1 unit inside the top-left
    // corner.
    if (txtElem.IsMainText)
    {
      var size = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
      return new Rect(Left + 1,	Top + 1,size.Width,size.Height);
    }
    else
      return base.GetTextMetaRectangle(dgm, txtElem);
  }
  
  #region 交互操作

  public override HitTest OnHitTest(IDiagram dgm, Point scenePoint, MouseState mouseState)
  {
    // Points outside the text meta's scene rectangle, or any point when there is no text meta, go
    // to the base hit test.
    if (TextMeta == null||!((IShape)TextMeta).GetSceneRectangle().Contains(scenePoint))
    {
      return base.OnHitTest(dgm, scenePoint, mouseState);
    }
    return new HitTest(scenePoint, TextMeta, HitTestCode.BottomRight, null,
				Cursors.Default, Cursors.Default);
  }
  
  /// <summary>
  /// The flag and the text both go through Diagram.UpdateValue, so Diagram must be set before this
  /// is called.
  /// </summary>
  public void SetIsElse(bool isElse)
  {
    if (m_isElse != isElse)
      Diagram!.UpdateValue(this, "IsElse", isElse);
    if (TextMeta != null)
    {
      if (m_isElse)
        Diagram!.UpdateValue(TextMeta, "Text", "else");
      else
      {
        // Only text that reads exactly "else" is cleared, so text the user typed is kept when the
        // flag is turned off.
        if (TextMeta.Text == "else")
          Diagram!.UpdateValue(TextMeta, "Text", null); //如果没有else，清空它即可
      }
    }
  }

  #endregion

  public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
  {
    base.WriteValueTo(entities, isTemplate);
    entities.Add(new EntityDefinition("else", m_isElse.ToString()));
  }

  public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
  {
    base.ReadValueFrom(entities, isTemplate);
    entities.ReadValueFrom("else", ed =>
    {
      // A value that does not parse as a bool leaves the current flag as it is.
      if (bool.TryParse(ed.Value, out var isElse))
        m_isElse = isElse;
    }, !isTemplate);
  }

  public virtual List<Fragment> GetFragments() {
    // Keeps only the attached elements that are Fragment instances.
    return GetAttachElement(false).Where(s => s is Fragment).Cast<Fragment>().ToList();
  }
  
  /// <summary>
  /// The empty body means a move does nothing to the attached elements here.
  /// </summary>
  public override void MoveAttachedElements(MovedElement movElem, bool horizontal, double distance, bool singlePointMove)
  {

  }
}
