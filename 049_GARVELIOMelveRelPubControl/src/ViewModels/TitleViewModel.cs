/*
 * Holds the header title, description and icon that a dialog binds to, and raises a change
 * notification on each set. The defaults are placeholder text plus a bitmap loaded from the
 * package assets.
 */
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using ReactiveUI;
using System;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    public class TitleViewModel : ViewModelBase
    {
        private string title = "标题名称";
        private string des = "内容描述";
        /// <summary>
        /// The asset is opened for every new instance. If the asset is missing, the constructor
        /// throws.
        /// </summary>
        private Bitmap img = new Bitmap(AssetLoader.Open(new Uri("avares://GARVELIO.MelveRel.PubControl/Assets/默认.png")));
        public TitleViewModel()
        {
        }

        public string Title
        {
            get => title;
            set => this.RaiseAndSetIfChanged(ref title, value);
        }
        public string Description
        {
            get => des;
            set => this.RaiseAndSetIfChanged(ref des, value);
        }
        public Bitmap Image
        {
            get => img;
            set => this.RaiseAndSetIfChanged(ref img, value);
        }

    }
}
