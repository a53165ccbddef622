/*
 * Header data for dialogs: a title, a description and an image, each raising change notifications.
 * Every instance starts with placeholder text and loads a default image from an avares asset in
 * its field initializer, so a failed asset load throws out of the constructor.
 */
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using ReactiveUI;
using System;
using GARVELIO.MelveRel.Interface;
namespace MelveRel.Collaboration.Impl.ViewModels
{
    public class TitleViewModel : ViewModelBase
    {
        string title = "标题名称";
        string des = "内容描述";
        Bitmap img = new Bitmap(AssetLoader.Open(new Uri("avares://GARVELIO.MelveRel.PubControl/Assets/默认.png")));

        public TitleViewModel() { }
        public string Title
        {
            get => title;
            set
            {
                this.RaiseAndSetIfChanged(ref title, value);
            }
        }
        public string Description
        {
            get => des;
            set
            {
                this.RaiseAndSetIfChanged(ref des, value);
            }
        }
        public Bitmap Image
        {
            get { return img; }
            set
            {
                this.RaiseAndSetIfChanged(ref img, value);
            }
        }
    }
}
