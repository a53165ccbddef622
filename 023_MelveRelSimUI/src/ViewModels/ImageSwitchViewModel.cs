/*
 * Shows one picture and swaps it as the scheduling engine reports that execution has entered a
 * model element. InitData reads the ActiveImage children of a data item into a list of entries.
 * Each entry holds an element id, its classifier, a bitmap built from the project's stored image
 * bytes and an optional click signal. It also loads the item's own initial picture. Entry
 * notifications for this InstanceId pick an entry and show its picture, and ResetUI restores the
 * starting picture.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.MQ;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using ReactiveUI;
using System.Collections.Generic;
using System.Reactive.Disposables;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;

namespace MelveRel.Sim.UI.ViewModels
{
    public class ImageSwitchViewModel : ReactiveObject, IActivatableViewModel
    {
        private IImage _imageSource;
        private double? _width;
        private double? _height;
        private Stretch _stretchModel;
        /// <summary>
        /// Picture from the data item's own "Image" property; InitData never clears it, so a value
        /// from an earlier call stays when the new item has none.
        /// </summary>
        private Bitmap _initialImage;

        public ActiveModel CurrentActive { get; set; }

        public string InstanceId { get; set; }

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public IImage ImageSource
        {
            get => _imageSource;
            set => this.RaiseAndSetIfChanged(ref _imageSource, value);
        }

        /// <summary>
        /// Kept in child order; that order matters because the entry handler takes the first match
        /// and the fallback picture is entry 0.
        /// </summary>
        private readonly List<ActiveModel> _activeModels = [];

        public ImageSwitchViewModel()
        {
            // Removing before adding leaves exactly one subscription per handler, so entry events
            // arrive even before the view is activated.
            NotificationEventHub.ExecuteEntry -= NotificationEventHub_ExecuteEntry;
            NotificationEventHub.ExecuteExit -= NotificationEventHub_ExecuteExit;
            NotificationEventHub.ExecuteEntry += NotificationEventHub_ExecuteEntry;
            NotificationEventHub.ExecuteExit += NotificationEventHub_ExecuteExit;

            this.WhenActivated((CompositeDisposable disposables) =>
            {
                NotificationEventHub.ExecuteEntry -= NotificationEventHub_ExecuteEntry;
                NotificationEventHub.ExecuteExit -= NotificationEventHub_ExecuteExit;
                NotificationEventHub.ExecuteEntry += NotificationEventHub_ExecuteEntry;
                NotificationEventHub.ExecuteExit += NotificationEventHub_ExecuteExit;
                // On deactivation both handlers are removed, including the constructor's, so an
                // inactive view ignores events until it is activated again.
                disposables.Add(Disposable.Create(() =>
                {
                    NotificationEventHub.ExecuteEntry -= NotificationEventHub_ExecuteEntry;
                    NotificationEventHub.ExecuteExit -= NotificationEventHub_ExecuteExit;
                }));
            });
        }

        public void InitData(DataItem dataItem)
        {
            // Clearing first makes a repeated call replace the entries rather than append to them.
            _activeModels.Clear();

            //挂载数据
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out var list))
            {
                foreach (var child in list)
                {
                    // Children of other schemas are skipped, and children without an
                    // "activeElement" property add no entry.
                    if (!child.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActiveImage")))
                    {
                        continue;
                    }

                    if (child.TryGetDataProperty("activeElement", out var command))
                    {
                        var item = new ActiveModel()
                        {
                            Element = command.Value,
                            Classifier = GetClassifierBy(command.Value)
                        };

                        if (child.TryGetDataProperty("Image", out var image))
                        {
                            if (dataItem != null && SingleApp.Instance().CurrentWork.ProjectMode != null)
                            {
                                // The picture is found by the property's Id among the project's
                                // image bytes; with no match, Img stays null.
                                if (SingleApp.Instance().CurrentWork.ProjectMode.ProjectImages.TryGetValue(image.Id,
                                        out var imageByte))
                                {
                                    item.Img = ImageExtends.ToImage(imageByte);
                                }
                            }
                        }

                        //如果是onClick 就是有点击事件

                        if (child.TryGetDataProperty("onClick", out var signal))
                        {
                            // The onClick value is an item id, and the signal is recorded only
                            // when that item exists in the current work.
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, signal.Value,
                                    out var signalDataItem))
                            {
                                item.Signal = signalDataItem.Id;
                                item.SignalName = signalDataItem.Value;
                            }
                        }

                        _activeModels.Add(item);
                    }
                }
            }

            //初始图片

            if (dataItem.TryGetDataProperty("Image", out var initialImage))
            {
                if (SingleApp.Instance().CurrentWork.ProjectMode != null)
                {
                    if (SingleApp.Instance().CurrentWork.ProjectMode.ProjectImages.TryGetValue(initialImage.Id,
                            out var imageBytes))
                    {
                        _initialImage = ImageExtends.ToImage(imageBytes);
                    }
                }
            }

            //这里存储的是该应用的图片
            if (_initialImage != null)
            {
                // Writes the backing field without RaiseAndSetIfChanged, so this call sends no
                // change notification; the first entry's picture is used only when nothing is
                // shown yet.
                _imageSource = _initialImage;
            }
            else
            {
                if (_imageSource == null && _activeModels.Count > 0)
                {
                    _imageSource = _activeModels[0].Img;
                }
            }
        }

        public void ResetUI()
        {
            //这里存储的是该应用的图片
            if (_initialImage != null)
            {
                // Unlike InitData, this raises change notification and replaces whatever is shown,
                // down to null when there are no linked pictures.
                ImageSource = _initialImage;
            }
            else if (_activeModels.Count > 0)
            {
                ImageSource = _activeModels[0].Img;
            }
            else
            {
                ImageSource = null;
            }
        }

        private void NotificationEventHub_ExecuteEntry(string instanceId, ExecuteMessageEventArg obj)
        {
            // Notifications for other instances are ignored.
            if (instanceId != InstanceId)
            {
                return;
            };
            // Prefix match: Element "A1" matches message id "A1.3". The earliest entry wins, so an
            // earlier, shorter element can hide a later one; with no match, picture and
            // CurrentActive are unchanged.
            var active = _activeModels.Find(o => obj.Message.Id.StartsWith(o.Element));
            if (active != null)
            {

                CurrentActive = active;
                ImageSource = active.Img;
            }
        }

        /// <summary>
        /// Leaving an element changes nothing, so the last entered picture stays shown.
        /// </summary>
        private void NotificationEventHub_ExecuteExit(string instanceId, ExecuteMessageEventArg obj)
        {
        }

        /// <summary>
        /// Climbs the owner chain until an item whose schema generalizes from Classifier is found.
        /// For element E owned by classifier C, E fails the check, the call recurses on C and
        /// returns C's Id. If an id does not resolve to an item, that id itself is returned.
        /// </summary>
        private string GetClassifierBy(string id)
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out var item))
            {
                if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Classifier")))
                {
                    return item.Id;
                }
                else
                {
                    return GetClassifierBy(item.OwnerId);
                }
            }

            return id;
        }

        /// <summary>
        /// One switchable picture: the triggering element, its classifier, the bitmap and the
        /// optional signal id and name.
        /// </summary>
        public class ActiveModel
        {
            public string Element { get; set; }

            public string Classifier { get; set; }

            public Bitmap Img { get; set; }

            public string Signal { get; set; }

            public string SignalName { get; set; }
        }
    }
}
