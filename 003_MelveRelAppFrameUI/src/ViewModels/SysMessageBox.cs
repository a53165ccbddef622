/*
 * Shows modal message boxes built on the Ursa dialog API and returns the button the user picked as
 * a SysDialogResult. Every Show overload packs its parameters into a SysMessageBoxArgs, turning a
 * button-set enum into an ordered array of results and an icon enum into a bitmap, then hands it
 * to the args-based Show. That method wraps the args in a SysMessageBoxViewModel and opens
 * SysMessageBoxView with it as the modal's context. The view model makes one button per result,
 * each with a command that raises RequestClose carrying its own SysDialogResult, and that value is
 * what the awaited call returns.
 */
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using MelveRel.AppFrame.UI.Views;
using Irihi.Avalonia.Shared.Contracts;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ursa.Controls;

namespace MelveRel.AppFrame.UI.ViewModels
{
    public static class SysMessageBox
    {
        /// <summary>
        /// Central entry point that the other overloads all funnel into, so dialog options set here
        /// apply to every message box.
        /// </summary>
        public static async Task<SysDialogResult> Show(SysMessageBoxArgs args)
        {
            var id = new SysMessageBoxViewModel(args);

            // Mode is fixed at Warning for every box, whatever icon the caller chose. Resizing is
            // off and the window can be dragged.
            var options = new DialogOptions
            {
                Mode = DialogMode.Warning,
                ShowInTaskBar = false,
                IsCloseButtonVisible = true,
                StartupLocation = WindowStartupLocation.CenterOwner,
                CanDragMove = true,
                CanResize = false,
            };
            // The view type, view model type and result type are bound together here. The view
            // model supplies the buttons and raises the close request that ends the await.
            var result = await Dialog.ShowCustomModal<SysMessageBoxView, SysMessageBoxViewModel, SysDialogResult>(id, args.Owner, options);

            return result;
        }

        /// <summary>
        /// Only an OK button is shown. Caption and Image are left at whatever SysMessageBoxArgs
        /// defaults them to.
        /// </summary>
        public static async Task<SysDialogResult> Show(string text, Window owner = null)
        {
            return await Show(new SysMessageBoxArgs()
            {
                Text = text,
                Buttons = SysMessageBoxButtonsToDialogResults(SysMessageBoxButtons.OK),
                Owner = owner
            });

        }

        public static async Task<SysDialogResult> Show(string text, string caption, Window owner = null)
        {
            return await Show(new SysMessageBoxArgs()
            {
                Caption = caption,
                Text = text,
                Buttons = SysMessageBoxButtonsToDialogResults(SysMessageBoxButtons.OK),
                Owner = owner,
            });

        }

        public static async Task<SysDialogResult> Show(string text, string caption, SysMessageBoxButtons buttons, Window owner = null)
        {
            return await Show(new SysMessageBoxArgs()
            {
                Caption = caption,
                Text = text,
                Buttons = SysMessageBoxButtonsToDialogResults(buttons),
                Owner = owner,
            });
        }

        /// <summary>
        /// This is the only overload that sets an image. The others leave Image at the
        /// SysMessageBoxArgs default.
        /// </summary>
        public static async Task<SysDialogResult> Show(string text, string caption, SysMessageBoxButtons buttons, SysMessageBoxIcon icon, Window owner = null)
        {
            return await Show(new SysMessageBoxArgs()
            {
                Owner = owner,
                Caption = caption,
                Text = text,
                Buttons = SysMessageBoxButtonsToDialogResults(buttons),
                Image = SysMessageBoxIconToIcon(icon),
            });
        }

        /// <summary>
        /// Each call opens the embedded asset and builds a new Bitmap, so two boxes never share an
        /// image instance.
        /// </summary>
        private static Bitmap SysMessageBoxIconToIcon(SysMessageBoxIcon image)
        {
            switch (image) 
            {
                case SysMessageBoxIcon.Error:
                    return new Bitmap(AssetLoader.Open(new Uri("avares://MelveRel.AppFrame.UI/Assets/Error.png")));
                case SysMessageBoxIcon.Information:
                    return new Bitmap(AssetLoader.Open(new Uri("avares://MelveRel.AppFrame.UI/Assets/Information.png")));
                case SysMessageBoxIcon.Question:
                    return new Bitmap(AssetLoader.Open(new Uri("avares://MelveRel.AppFrame.UI/Assets/Question.png")));
                case SysMessageBoxIcon.Warning:
                    return new Bitmap(AssetLoader.Open(new Uri("avares://MelveRel.AppFrame.UI/Assets/Warning.png")));
                // Any value without a case yields null, so the box shows no image and no exception
                // is thrown.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Array order becomes button order in the view model's collection. For example,
        /// YesNoCancel gives Yes, No, Cancel, so three buttons appear in that sequence.
        /// </summary>
        private static SysDialogResult[] SysMessageBoxButtonsToDialogResults(SysMessageBoxButtons buttons)
        {
            // Guards against values cast from integers that name no member, such as
            // (SysMessageBoxButtons)999. These throw InvalidEnumArgumentException with the raw
            // number.
            if (!Enum.IsDefined(typeof(SysMessageBoxButtons), buttons)) 
            {
                throw new InvalidEnumArgumentException(nameof(buttons), (int)buttons,typeof(SysMessageBoxButtons));
            }

            switch (buttons) 
            {
                case SysMessageBoxButtons.OK:
                    return new[] { SysDialogResult.OK };
                case SysMessageBoxButtons.OkCancel:
                    return new[] { SysDialogResult.OK, SysDialogResult.Cancel };
                case SysMessageBoxButtons.AbortRetryIgnore:
                    return new[] { SysDialogResult.Abort, SysDialogResult.Rertry, SysDialogResult.Ignore };
                case SysMessageBoxButtons.YesNoCancel:
                    return new[] { SysDialogResult.Yes, SysDialogResult.No, SysDialogResult.Cancel };
                case SysMessageBoxButtons.YesNo:
                    return new[] { SysDialogResult.Yes, SysDialogResult.No };
                case SysMessageBoxButtons.RetryCancel:
                    return new[] { SysDialogResult.Rertry, SysDialogResult.Cancel };
                case SysMessageBoxButtons.CompareCoverCanel:
                    return new[] { SysDialogResult.Compare, SysDialogResult.Cover,SysDialogResult.Cancel };
                case SysMessageBoxButtons.GiveUpSaveCancel:
                    return new[] { SysDialogResult.GiveUp, SysDialogResult.Save, SysDialogResult.Cancel };
                case SysMessageBoxButtons.BeforAfterNot:
                    return new[] { SysDialogResult.Before, SysDialogResult.After, SysDialogResult.NotInsert };
                case SysMessageBoxButtons.ContinueCancel:
                    return new[] { SysDialogResult.Continue, SysDialogResult.Cancel };
                case SysMessageBoxButtons.YesYestoallNoNotoallCancel:
                    return new[] { SysDialogResult.Yes, SysDialogResult.YesToAll, SysDialogResult.No, SysDialogResult.NoToAll, SysDialogResult.Cancel };
                case SysMessageBoxButtons.YesNoCancelAllGiveUp:
                    return new[] { SysDialogResult.Yes, SysDialogResult.SaveAll, SysDialogResult.No, SysDialogResult.GiveUpAll, SysDialogResult.Cancel };
                case SysMessageBoxButtons.AtChildNode:
                    return new[] { SysDialogResult.AboveChildNode, SysDialogResult.BelowChildNode, SysDialogResult.AtChildNode };
                // Reached only by a defined member that has no case above, since undefined values
                // were already rejected by the IsDefined check.
                default: 
                    throw new ArgumentException(nameof(buttons));
            }
        }
    }

    /// <summary>
    /// Implements IDialogContext so the dialog host can listen to RequestClose. Title, Message and
    /// Image raise change notifications through ReactiveUI so the bound view updates.
    /// </summary>
    public class SysMessageBoxViewModel : ViewModelBase, IDialogContext
    {
        /// <summary>
        /// This default survives only with the parameterless constructor. The args constructor
        /// overwrites it with Caption even when no caption was given.
        /// </summary>
        private string title="标题";
        private string message;
        private Bitmap image;

        public string Title
        {
            get => this.title;
            set => this.RaiseAndSetIfChanged(ref this.title, value);
        }


        public string? Message
        {
            get => this.message;
            set => this.RaiseAndSetIfChanged(ref this.message, value);
        }


        public Bitmap Image
        {
            get => this.image;
            set => this.RaiseAndSetIfChanged(ref this.image, value);
        }

        /// <summary>
        /// A plain auto-property with no change notification, so replacing the collection after the
        /// view has bound would not refresh the buttons.
        /// </summary>
        public ObservableCollection<SysButtonModel> Buttons { get; set; }

        /// <summary>
        /// 必须有无参构造函数，否则会报错
        /// </summary>
        public SysMessageBoxViewModel()
        {

        }

        /// <summary>
        /// Properties are copied from args before SetButtons runs. A null args.Buttons would make
        /// the foreach in SetButtons throw.
        /// </summary>
        public SysMessageBoxViewModel(SysMessageBoxArgs args)
        {
            Title = args.Caption;
            Message = args.Text;
            Image = args.Image;
            SetButtons(args.Buttons);
        }

        public event EventHandler<object>? RequestClose;

        /// <summary>
        /// For each result in input order it builds a SysButtonModel with a display label, the
        /// result itself and a close command.
        /// </summary>
        private void SetButtons(SysDialogResult[] sysDialogResults)
        {
            var buttons = new List<SysButtonModel>();
            foreach (var item in sysDialogResults)
            {
                var model = new SysButtonModel();
                model.Name = GetBtnName(item);
                model.DialogResult = item;
                // The lambda captures the foreach variable, which C# scopes to each iteration, so
                // each button's command raises RequestClose with its own result.
                model.ClickCommand = ReactiveCommand.Create(() => { RequestClose?.Invoke(this, item); });
                buttons.Add(model);
            }

            // The list is copied into a new ObservableCollection once the loop ends, so the view
            // sees the finished set.
            Buttons = new ObservableCollection<SysButtonModel>(buttons);
        }


        /// <summary>
        /// Maps each result to its Chinese button label.
        /// </summary>
        private string GetBtnName(SysDialogResult result)
        {
            switch (result)
            {
                
                case SysDialogResult.OK:
                    return "确定";
                case SysDialogResult.Cancel:
                    return "取消";
                case SysDialogResult.Abort:
                    return "中断";
                case SysDialogResult.Rertry:
                    return "重试";
                case SysDialogResult.Ignore:
                    return "忽略";
                case SysDialogResult.Yes:
                    return "是";
                case SysDialogResult.No:
                    return "否";
                case SysDialogResult.Compare:
                    return "比较";
                case SysDialogResult.Cover:
                    return "覆盖";
                case SysDialogResult.Save:
                    return "保存";
                case SysDialogResult.GiveUp:
                    return "放弃";
                case SysDialogResult.Before:
                    return "之前";
                case SysDialogResult.After:
                    return "之后";
                case SysDialogResult.NotInsert:
                    return "不插入";
                case SysDialogResult.Continue:
                    return "继续";
                case SysDialogResult.YesToAll:
                    return "全部是";
                case SysDialogResult.NoToAll:
                    return "全部否";
                case SysDialogResult.SaveAll:
                    return "全部保存";
                case SysDialogResult.GiveUpAll:
                    return "全部放弃";
                case SysDialogResult.AboveChildNode:
                    return "上方";
                case SysDialogResult.BelowChildNode:
                    return "下方";
                case SysDialogResult.AtChildNode:
                    return "子节点";
                // Results without a case get an empty label, so the button still appears and still
                // returns its result.
                default:
                    return "";
            }
        }



        /// <summary>
        /// Raises RequestClose with a null payload, unlike the buttons, so no SysDialogResult value
        /// accompanies this close request.
        /// </summary>
        public void Close()
        {
            RequestClose?.Invoke(this, null);
        }
    }
}
