/*
 * Maps an element type to its toolbar button and then to a customization item in the current work.
 * The button is looked up in the diagram's toolbar configuration or in tempButtons. It then sets
 * the canvas line-direction flag and resolves a customization from the button's stereotypes,
 * falling back to its MetaClass.
 */
using Avalonia.Controls;
using Avalonia.Media;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Model;
using MelveRel.Controls.DiagramComparer;
using MelveRel.Controls.GanttChart.ViewModels;
using MelveRel.Controls.Matrix.ViewModels;
using MelveRel.Controls.TreeMap.ViewModels;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.DiagramMap.Svg;
using ReactiveUI;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.UI.DiagramModeling;

public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
{
    /// <summary>
    /// Returns true only when a customization was resolved; toolBarButton and additionalSters may
    /// still be set when it returns false.
    /// </summary>
    private bool TryGetCustomizationByElement(string eleType, out CustomizationItem? customization, out string[]? additionalSters, out global::MelveRel.AppFrame.Interface.ToolBarButton? toolBarButton)
    {
        customization = null;
        additionalSters = null;
        toolBarButton = null;
        global::MelveRel.AppFrame.Interface.ToolBarButton? btn = null;
        // With no canvas Tag, any toolbar button with a matching MapType qualifies; with a Tag,
        // only a tempButtons entry whose Id equals the Tag string does.
        if (CurrentCanvas!.Tag == null)
        {
            foreach (global::MelveRel.AppFrame.Interface.ToolBarGroup toolBarGroup in DiagramObject.ToolBarConfiguration.ToolBarGroups)
            {
                foreach (global::MelveRel.AppFrame.Interface.ToolBarButton button in toolBarGroup.ToolBarButtons)
                {
                    if (button.MapType == eleType)
                    {
                        btn = button;
                        // The break leaves only the inner loop, so a match in a later group
                        // replaces one found in an earlier group.
                        break;
                    }
                }
            }

            if (btn == null)
                btn = tempButtons.Find(o => o.Btn.MapType == eleType)?.Btn;
        }
        else
            btn = tempButtons.Find(o => o.Btn.Id == CurrentCanvas.Tag.ToString() && o.Btn.MapType == eleType)?.Btn;

        if (btn != null)
        {
            isOpposite = btn.Opposite;
            // Resets the exchange first so a previous element's reversed direction does not carry
            // over.
            CurrentCanvas.SetLineStartEndExchange(false);
            // Direction is reversed only for interactive creation; command-driven creation and the
            // "ESC" type keep the default order.
            if (isOpposite && !isCreatingByCommand && eleType != "ESC")
            {
                CurrentCanvas.SetLineStartEndExchange(true);
            }

            if (btn.MapType != eleType)
                return false;

            toolBarButton = btn;
            if (!btn.IsStandard)
            {
                List<string> notLookedUp = new List<string>();
                bool allSet = false;
                // The first stereotype that resolves becomes the customization; unresolved ones
                // are returned as additionalSters.
                foreach (string sterName in btn.Stereotypes)
                {
                    if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, sterName,
                            out var customization0))
                    {
                        if (allSet == false)
                        {
                            customization = customization0;
                            allSet = true;
                        }

                        continue;
                    }

                    notLookedUp.Add(sterName);
                }

                additionalSters = notLookedUp.ToArray();
            }

            if (customization == null)
            {
                // The MetaClass fallback replaces additionalSters with every stereotype on the
                // button, including any unresolved ones.
                if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, btn.MetaClass, out customization))
                {
                    additionalSters = btn.Stereotypes;
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        // Reached when no button matched or neither stereotypes nor MetaClass resolved, though the
        // canvas exchange flag may already be set.
        return false;
    }
}
