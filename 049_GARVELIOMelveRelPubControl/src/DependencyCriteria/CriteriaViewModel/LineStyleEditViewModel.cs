/*
 * Holds the editable look of a line (color, width, dash pattern and style name) as ReactiveUI
 * properties that raise change notifications for binding. The constructor that takes a
 * DataStyleEntity fills DashStyleNames from a fixed name-to-pattern table and then copies the
 * entity's values in. Setting LineColor also rebuilds the preview brush and the color text.
 * SetLineDsahStyle maps a chosen name back through the same table to a dash pattern.
 */
using Avalonia.Media;
using Avalonia.Styling;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.Interface;
using System.Collections.Generic;
using System.Linq;

namespace GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel
{
    public class LineStyleEditViewModel : ViewModelBase
    {
        /// <summary>
        /// The entity whose values seeded this view model; no code in this class writes the edited
        /// values back to it.
        /// </summary>
        public DataStyleEntity RelationStyle;

        private Color _LineColor;
        private string _LineColorText;
        /// <summary>
        /// Maps each display name to its dash pattern; the first entry maps to null, so choosing it
        /// sets LineDashStyle to null. Its keys become DashStyleNames.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, IDashStyle
        > dashStyles = new Dictionary<string, IDashStyle
        >()
        {
            { "实线", null },

            { "虚线", DashStyle.Dash },
            { "点线", DashStyle.Dot },
            { "点划线", DashStyle.DashDot },
            { "点点划线", DashStyle.DashDotDot }
        };
        private int _CurrentLineWidth;
        private string _LineStyleName;
        private IDashStyle
         _LineDashStyle;
        private System.Collections.Generic.List<string> _DashStyleNames;
        /// <summary>
        /// Starts as black so the preview has a brush before any color is assigned.
        /// </summary>
        private SolidColorBrush _bgSolidColorBrush = new SolidColorBrush(Colors.Black, 1d);

        /// <summary>
        /// Sets nothing, leaving every property at its default.
        /// </summary>
        public LineStyleEditViewModel()
        {
        }
        public LineStyleEditViewModel(DataStyleEntity relationStyle)
        {
            RelationStyle = relationStyle;
            DashStyleNames = dashStyles.Keys.ToList();
            InitDefaultLineStyle(relationStyle);
        }

        public Color LineColor
        {
            get { return _LineColor; }
            set
            {
                this.RaiseAndSetIfChanged(ref _LineColor, value);
                // A new brush instance is built on every set, even when the color is unchanged, so
                // the differing reference makes bindings to BgSolidColorBrush update.
                BgSolidColorBrush = new SolidColorBrush(value, 1d);
                LineColorText = value.ToString();
            }
        }

        public string LineColorText
        {
            get { return _LineColorText; }
            set
            {
                this.RaiseAndSetIfChanged(ref _LineColorText, value);
            }
        }


        public SolidColorBrush BgSolidColorBrush
        {
            get { return _bgSolidColorBrush; }
            set { this.RaiseAndSetIfChanged(ref _bgSolidColorBrush, value); }
        }

        public int CurrentLineWidth
        {
            get { return _CurrentLineWidth; }
            set
            {
                this.RaiseAndSetIfChanged(ref _CurrentLineWidth, value);
            }
        }

        public string LineStyleName
        {
            get { return _LineStyleName; }
            set
            {
                this.RaiseAndSetIfChanged(ref _LineStyleName, value);
            }
        }
        public IDashStyle LineDashStyle
        {
            get { return _LineDashStyle; }
            set
            {
                this.RaiseAndSetIfChanged(ref _LineDashStyle, value);
            }
        }
        public System.Collections.Generic.List<string> DashStyleNames
        {
            get { return _DashStyleNames; }
            set { this.RaiseAndSetIfChanged(ref _DashStyleNames, value); }
        }

        /// <summary>
        /// Does nothing for a null entity, leaving the properties at their defaults.
        /// </summary>
        void InitDefaultLineStyle(DataStyleEntity relationStyle)
        {
            if (relationStyle != null)
            {
                var lineColor = relationStyle.LineColor;
                LineColor = relationStyle.LineColor;
                // A width of 0 is treated as unset and replaced by 1; for example, width 0 becomes
                // 1 and width 3 stays 3.
                CurrentLineWidth = relationStyle.LineWidth == 0 ? 1 : relationStyle.LineWidth;
                LineStyleName = relationStyle.LineStyleName;
                LineDashStyle = relationStyle.LineDashStyle;
            }
        }

        /// <summary>
        /// Names not in the table leave LineDashStyle unchanged; a null name makes TryGetValue
        /// throw ArgumentNullException.
        /// </summary>
        public void SetLineDsahStyle(string styleName)
        {
            IDashStyle
dStyle
;
            if (dashStyles.TryGetValue(styleName, out
 dStyle
))
            {
                LineDashStyle =
 dStyle
;
            }
        }
    }
}
