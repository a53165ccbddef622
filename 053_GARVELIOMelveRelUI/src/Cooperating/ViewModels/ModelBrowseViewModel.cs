/*
 * Window view model that supplies a header (title, description, icon) and the current project's
 * name for display.
 */
using Avalonia.Media;
using DynamicData;
using ReactiveUI;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.UI.Cooperating.ViewModels
{
    public class ModelBrowseViewModel : SysWindow
    {
        /// <summary>
        /// The icon bitmap loads from a relative file path each time an instance is created.
        /// </summary>
        public TitleViewModel TitleViewModel { get; set; } = new() { Title = "模型浏览", Description = "在web浏览器中打开复制的浏览链接",Image = new Avalonia.Media.Imaging.Bitmap("Images/Assets/L_导出Magicdraw.png")};
        
        /// <summary>
        /// Read once at construction, so a later project change does not update it.
        /// </summary>
        public string ProjectName { get; } = DataStorageService.Instance().ProjectInstance.ProjectService.ProjectName;

        public ModelBrowseViewModel()
        {

        }
    }
}
