/*
 * Backs the template style panel. InitRuleData loads a rule's font, size and color, and later
 * edits are written back to that rule. As in the property panel, the rule reference is cleared
 * while loading so that the setters only update the view, and it is then stored to turn on
 * write-back.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using ReactiveUI;
using GARVELIO.MelveRel.Word.DocTemplate;
using ViewModelBase = MelveRel.AppFrame.UI.ViewModels.ViewModelBase;

namespace GARVELIO.MelveRel.UI.ConfigCustomTemplate.ViewModels
{
    /// <summary>
    /// 模板配置的样式面板：段落字体、字号、颜色，修改直接写回当前规则对象
    /// </summary>
    public class UcStyleTabViewModel : ViewModelBase
    {
        private MarkRuleItem _rule;
        private string _selectedFont;
        private int _selectedFontSize;
        private int _selectedFontColor;

        public List<string> DataSourceOfFont { get; private set; } = new List<string>();
        public List<int> DataSourceOfFontSize { get; private set; } = new List<int>();

        public string SelectedFont
        {
            get => _selectedFont;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedFont, value);
                if (_rule != null) _rule.RunFont = value;
            }
        }

        /// <summary>
        /// 字号按磅显示，按半磅（生成文档时所读）存入规则
        /// </summary>
        public int SelectedFontSize
        {
            get => _selectedFontSize;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedFontSize, value);
                // The view works in points and the rule in half points: choosing 12 stores 24.
                if (_rule != null) _rule.FontSize = value * 2;
            }
        }

        /// <summary>
        /// 颜色按 0xAARRGGBB 存为整数
        /// </summary>
        public int SelectedFontColor
        {
            get => _selectedFontColor;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedFontColor, value);
                if (_rule != null) _rule.FontColor = value;
            }
        }

        /// <summary>
        /// 字体取本机已装字体，字号取常用磅值
        /// </summary>
        public void InitComboxListData()
        {
            // Lists the fonts that the platform font manager reports, sorted by name; the size
            // list is fixed.
            DataSourceOfFont = FontManager.Current.SystemFonts.Select(o => o.Name).OrderBy(o => o).ToList();
            DataSourceOfFontSize = new List<int> { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };
            this.RaisePropertyChanged(nameof(DataSourceOfFont));
            this.RaisePropertyChanged(nameof(DataSourceOfFontSize));
        }

        public void InitRuleData(MarkRuleItem rule)
        {
            _rule = null;
            SelectedFont = rule.RunFont;
            // Integer division drops an odd half point: a stored 25 shows as 12 and becomes 24
            // only if the size is set again.
            SelectedFontSize = rule.FontSize / 2;
            SelectedFontColor = rule.FontColor;
            _rule = rule;
        }
    }
}
