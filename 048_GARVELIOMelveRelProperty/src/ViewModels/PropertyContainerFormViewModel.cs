/*
 * Combines a property tab and a tags tab under the key "PropertyContainerForm", and forwards each
 * Show to both tabs, the property tab first, with the same element and read-only flag.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Property.Models;

namespace GARVELIO.MelveRel.Property.ViewModels
{
    public class PropertyContainerFormViewModel : BasePropertyItemViewModel
    {
        /// <summary>
        /// 属性标签页
        /// </summary>
        public PropertyViewModel PropertyTab { get; set; }
        /// <summary>
        /// 标签页
        /// </summary>
        public TagsViewModel TagsTab { get; set; }

        /// <summary>
        /// Both tabs exist from construction, so Show can be called right away.
        /// </summary>
        public PropertyContainerFormViewModel()
        {
            PropertyTab = new PropertyViewModel();
            TagsTab = new TagsViewModel();
        }

        public override string Key => "PropertyContainerForm";

        /// <summary>
        /// 展现属性视图
        /// </summary>
        /// <param name="dataItem"></param>
        public override void Show(DataItem dataItem, bool readOnly)
        {
            PropertyTab.Show(dataItem, readOnly);
            TagsTab.Show(dataItem, readOnly);
        }
    }
}
