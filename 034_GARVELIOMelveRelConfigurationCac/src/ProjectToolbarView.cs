/*
 * ProjectToolbarView holds toolbar groups and buttons in two separate lists. Both lists start
 * empty, so callers can add to them at once, and the setters can replace either list.
 */
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using GARVELIO.MelveRel.ConfigurationCache;

namespace GARVELIO.MelveRel.ConfigurationCache
{
    public class ProjectToolbarView
    {
        public ProjectToolbarView()
        {
            ToolBarGroups = new List<ToolBarGroup>();
            ToolBarButtons = new List<ToolBarButton>();
        }

        public List<ToolBarGroup> ToolBarGroups { get; set; }

        public List<ToolBarButton> ToolBarButtons { get; set; }
    }
}
