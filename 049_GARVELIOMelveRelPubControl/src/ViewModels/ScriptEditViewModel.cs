/*
 * Backs a script-editing dialog. The view binds Language and Script, and Result joins them as
 * "Language:Script", for example "A:print(1)". InitData fills the title, loads the available
 * languages from the fill data of one schema property's control for MainData, and selects one of
 * them. Set Language and MainData before InitData so the current language can be preselected.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.Media.Imaging;
using DynamicData;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.ComponentModel;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    public class ScriptEditViewModel : ViewModelBase
    {
        #region Fields
        private TitleViewModel titleViewModel;

        private string language;
        public string Language
        {
            get => language;
            set => this.RaiseAndSetIfChanged(ref language, value);
        }
        private string script;
        public string Script
        {
            get => script;
            set => this.RaiseAndSetIfChanged(ref script, value);
        }
        #endregion

        #region Props
        public DataItem MainData { get; set; }
        /// <summary>
        /// LanguageItems
        /// </summary>
        public ObservableCollection<string> LanguageItems { get; } = new ObservableCollection<string>();
        public string Result => Language + ":" + script;
        /// <summary>
        /// TitleViewModel
        /// </summary>
        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }
        #endregion

        #region Methods
        public ScriptEditViewModel()
        {
            titleViewModel = new TitleViewModel();
        }
        public void InitData()
        {
            InitTitleViewModel();
            // 取出表达式下的控件类别
            if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, "310cd2d8-c052-ae58-2ed1-81d678ce7bc6", out var propItem))
            {                
                // If the property lookup or the data-access service is not available,
                // LanguageItems is left as it was and Language is not changed.
                if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
                {
                    LanguageItems.Clear();
                    var types= dataPropertyAccess.GetFillDataOfPropertyControl(MainData, propItem.Control);
                    // Preselects the entry equal to the current language, otherwise the first; if
                    // the value appears twice, the later match wins. Example: language "B" with
                    // items [A, B, C] gives index 1 and Language B, while language null gives
                    // index 0 and Language A. With no items, Language stays unchanged.
                    int index = 0;
                    for (int i = 0; i < types.Count; i++)
                    {
                        LanguageItems.Add(types[i].Value);
                        if (types[i].Value == language)
                        {
                            index = i;
                        }
                    }
                    if (LanguageItems.Count > 0)
                    {
                        Language= LanguageItems[index];
                    }
                }
            }

        }
        private void InitTitleViewModel()
        {
            titleViewModel.Title = "编辑规约";
            titleViewModel.Description = "从语言列表中选择语言，并在文本编辑器中编写内容。";
        }
        #endregion


    }
}
