/*
 * Groups project entries under a group name for display. The item list is created in the
 * constructor, so a new group never has a null list. Each ProjectModelItem raises change
 * notification only for IsSelected; its other properties are plain, so changing them after binding
 * does not refresh the view.
 */
using MelveRel.AppFrame.Interface;
using Avalonia.Media.Imaging;
using ReactiveUI;

namespace MelveRel.Collaboration.Impl.Model
{
    public class ProjectModelGroup
    {
        public ProjectModelGroup()
        {
            ProjectItems = new System.Collections.ObjectModel.ObservableCollection<ProjectModelItem>();
        }

        public string Group { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<ProjectModelItem> ProjectItems { get; set; }
    }
    public class ProjectModelItem: ReactiveObject
    {
        private bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set => this.RaiseAndSetIfChanged(ref isSelected, value);
        }
        public string DataId { get; set; }
        public string Name { get; set; }
        public Bitmap Image { get; set; }
        public string Group { get; set; }
        public ProjectPerspective Perspective { get; set; }
        /// <summary>
        /// 工程模板类型
        /// </summary>
        public int TemplateKind { get; set; }

        /// <summary>
        /// 工程绑定的文件类型
        /// </summary>
        public string BindingFile { get; set; }
    }
}
