/*
 * Plain data holders: a Manipulator pairs a data id with PathData entries, each linking one button
 * id to several target ids.
 */
using Avalonia.Controls;
using Avalonia.Controls.Selection;
using ReactiveUI;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    class Manipulator
    {
        public string DataId { get; set; }
        /// <summary>
        /// Not initialized here, so stays null until assigned.
        /// </summary>
        public List<PathData> PathDatas { get; set; }
    }

    class PathData
    {
        public string ButtonId { get; set; }
        public List<string> TargetIds { get; set; }
    }
}
