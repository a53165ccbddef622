/*
 * Wraps a toolbar group and its buttons in view-side objects. The group constructor copies the
 * group's fields, drops buttons whose MapType is in a fixed list, and wraps each remaining button
 * in a ToolBarButtonExt. Visibility comes from MarkId: buttons sharing a mark collapse into one
 * visible entry with a drop button. Of the wrapper's properties, only IsSelected raises change
 * notifications.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Interface;
using MelveRel.Modelib.Common;
using ReactiveUI;

namespace GARVELIO.MelveRel.CommonClass;

public class ToolBarGroupExt
{
	public string Id { get; set; }

	public string Name { get; set; }

	public bool IsExpanded { get; set; }

	public string Icon { get; set; }

	public string SVGIcon { get; set; }

	public string FromDiagram { get; set; }

	public List<ToolBarButtonExt> ToolBarButtonExts { get; set; }

	public ToolBarGroupExt(ToolBarGroup group)
	{
		Id = group.Id;
		Name = group.Name;
		IsExpanded = group.IsExpanded;
		Icon = group.Icon;
		SVGIcon = group.SVGIcon;
		FromDiagram = group.FromDiagram;
		ToolBarButtonExts = new List<ToolBarButtonExt>();
		foreach (ToolBarButton btn in group.ToolBarButtons)
		{
			// Buttons with any of these MapType values get no wrapper and never appear in
			// ToolBarButtonExts.
			if ((btn.MapType == "2400" || btn.MapType == "2401" || btn.MapType == "2415" || btn.MapType == "2428" ||
			     btn.MapType == "2434" || btn.MapType == "10685" || btn.MapType == "10686" || btn.MapType == "2435" ||
			     btn.MapType == "10696"))
			{
				continue;
			}

			ToolBarButtonExt toolBarButton = new ToolBarButtonExt(btn);
			if (string.IsNullOrEmpty(btn.MarkId))
			{
				toolBarButton.IsVisible = true;
			}
			else if (group.ToolBarButtons.Find((ToolBarButton a) => a.MarkId == btn.MarkId) == btn)
			{
				// Find returns the first button in the group with this MarkId. For example, with
				// three buttons sharing a mark, the first is shown with a drop button and the
				// other two are hidden but still flagged for it.
				toolBarButton.IsVisible = true;
				toolBarButton.IsVisibleDropBtn = true;
			}
			else
			{
				toolBarButton.IsVisible = false;
				toolBarButton.IsVisibleDropBtn = true;
			}

			ToolBarButtonExts.Add(toolBarButton);
		}
	}
}

public class ToolBarButtonExt : ReactiveObject
{
	private bool isSelected;

	public bool IsSelected
	{
		get { return isSelected; }
		set
		{
			// This notifies listeners only when the value actually changes. The other properties
			// are plain and raise nothing.
			this.RaiseAndSetIfChanged(ref isSelected, value);
		}
	}

	public ToolBarButton Btn { get; set; }

	public bool IsVisible { get; set; }

	public bool IsVisibleDropBtn { get; set; }

	public ToolBarButtonExt(ToolBarButton btn)
	{
		Btn = btn;
	}
}
