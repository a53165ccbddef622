/*
 * Dialog view model for editing one line style. It lists a fixed set of named dash patterns and
 * loads the current name and dash style from the LineStyleInfo it is handed. OK writes both values
 * back into that object and closes the window with OK, while Cancel closes it without writing
 * anything. Callers must assign LineStyleInfo before calling InitData, so that the dialog opens
 * showing the existing values and OK has an object to write into.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.PubControl.ViewModels;
using ReactiveUI;
using Avalonia.Media;
using Color = Avalonia.Media.Color;
using GARVELIO.MelveRel.CommonClass;
using Ursa.Controls;

namespace GARVELIO.MelveRel.PubControl.Legend.ViewModels
{
    public class LineStyleViewModel : SysWindow
    {
        /// <summary>
        /// The object being edited. It is read by InitData and written by Sure, so it must be set
        /// before either of them runs.
        /// </summary>
        public LineStyleInfo LineStyleInfo
        {
            get; set;
        }


        private string _LineStyleName;
        public string LineStyleName
        {
            get { return _LineStyleName; }
            set { this.RaiseAndSetIfChanged(ref _LineStyleName, value); }
        }

        private IDashStyle _LineDashStyle;
        public IDashStyle LineDashStyle
        {
            get { return _LineDashStyle; }
            set { this.RaiseAndSetIfChanged(ref _LineDashStyle, value); }
        }

        /// <summary>
        /// Maps each display name to an Avalonia dash style. The first entry's null value means no
        /// dash pattern, which Avalonia draws as a solid stroke.
        /// </summary>
        private Dictionary<string, IDashStyle> dashStyles = new Dictionary<string, IDashStyle>
        {
            {   "实线",             null    },
            {   "虚线",             DashStyle.Dash  },
            {   "点线",             DashStyle.Dot   },
            {   "点划线",           DashStyle.DashDot   },
            {   "点点划线",         DashStyle.DashDotDot    }
        };

        private List<string> _DashStyleNames;
        public List<string> DashStyleNames
        {
            get { return _DashStyleNames; }
            set { this.RaiseAndSetIfChanged(ref _DashStyleNames, value); }
        }

        public LineStyleViewModel()
        {
            // Built from the dictionary keys, so every name offered to the user is one that
            // SetLineDsahStyle can resolve.
            DashStyleNames = dashStyles.Keys.ToList();
            OKCommand = ReactiveCommand.Create(Sure);
            CancelCommand = ReactiveCommand.Create(()=>
            {
                CloseWindow(DialogResult.Cancel);
            });
        }

        public void InitData()
        {
            InitDefaultLineStyle();
        }

        private void InitDefaultLineStyle()
        {
            // With no LineStyleInfo, both properties keep whatever values they already hold.
            if(LineStyleInfo != null)
            {
                LineStyleName = LineStyleInfo.LineStyleName;
                LineDashStyle = LineStyleInfo.LineDashStyle;
            }
        }

        public void SetLineDsahStyle(string styleName)
        {
            // A name that is not in the table leaves LineDashStyle unchanged. The first name sets
            // it to null.
            if(dashStyles.TryGetValue(styleName,out IDashStyle StyleInfo))
            {
                LineDashStyle = StyleInfo;
            }
        }

        public ReactiveCommand<Unit, Unit> OKCommand { get; set; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; set; }

        private void Sure()
        {
            // Edits reach LineStyleInfo only here, so Cancel leaves the edited object as it was.
            LineStyleInfo.LineDashStyle = LineDashStyle;
            LineStyleInfo.LineStyleName = LineStyleName;
            CloseWindow(DialogResult.OK);
        }
    }
}
