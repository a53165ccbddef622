/*
 * Holds the toolbar handlers for the diagram modelling view: layout, alignment, spacing and
 * sizing, fold and unfold, display style, line type, font, copy and paste, deletion, selection,
 * image export, locating elements in the structure tree, and auto-wiring of unconnected ports.
 * Each handler works on CurrentCanvas and its Selection or Selections. Handlers that edit the
 * diagram place their canvas calls between BeginTransactionCommandSet and
 * EndTransactionCommandSet, or between StartRegister and EndRegister, so the opening call must
 * come before the edit and the closing call after it. Several handlers also flip shared toolbar
 * flags such as PasteEnable, PicDisplayEnable and BlackBoxEnable. Auto-wiring runs in a fixed
 * order: GetProxyPortAndFullPortByCondition collects the ports, GetPortListByDirection groups them
 * using GetPortMapDirect, and ExecuteAutoWireOperateAsync creates lines on the UI thread.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia;
using Avalonia.Controls;
using System.Collections.Generic;
using System.Reactive;
using Ursa.Controls;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.PubControl;
using System;
using MelveRel.Modelib.Common;
using GARVELIO.MelveRel.Interface;
using System.Linq;
using MelveRel.Controls.DiagramComparer;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using MagicOnion;
using System.Threading.Tasks;
using Avalonia.Media;
using DynamicData;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    // 图管理菜单页面
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        /// <summary>
        /// 树形布局
        /// </summary>
        private void btnTreeLayout_ItemClick()
        {
            // The begin and end calls put the whole tree rearrangement into a single transaction
            // set labelled for layout. Unlike the alignment handlers, this one does not check
            // CurrentCanvas for null, so it needs an open canvas.
            WholeCommandService.Instance().BeginTransactionCommandSet("图元布局");//改变图元布局

            CurrentCanvas.OrganizationLayout(LayoutDirectionType.TREE);
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }
        /// <summary>
        /// 返回
        /// </summary>
        private void btnDoBack_ItemClick()
        {
            // Navigation goes to the main view and is keyed by the current diagram's ID. No
            // transaction is opened because no element is edited.
            GlobalInterfaceController.Instance().MainViewOperate.DoBackward(CurrentCanvas.DiagramID);
        }
        /// <summary>
        /// 前进
        /// </summary>
        private void btnDoForward_ItemClick()
        {
            GlobalInterfaceController.Instance().MainViewOperate.DoForward(CurrentCanvas.DiagramID);
        }
        /// <summary>
        /// 旋转
        /// </summary>
        private void btnRotate_ItemClick()
        {
            if (CurrentCanvas.Selection == null)
            {
                return;
            }
            // Only a single Selection that implements IRotate is rotated. Any other selection
            // returns without opening a transaction, so no empty command set is recorded.
            IRotate ir = CurrentCanvas.Selection as IRotate;
            if (ir != null)
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("图元旋转");//图元旋转
                ir.Rotate();
                WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }

        ///<summary>左对齐</summary>
        private void barAlignLeft_ItemClick()
        {
            // Every alignment and sizing handler below follows the same pattern: return when there
            // is no canvas, open a named transaction set, make one canvas call, then close the
            // set. The canvas method decides which of the selected elements move.
            if (CurrentCanvas == null) { return; }

            WholeCommandService.Instance().BeginTransactionCommandSet("左对齐");
            CurrentCanvas.ElementAlign(Alignment.LEFT);
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        ///<summary>垂直居中对齐</summary>
        private void btnAlignVerMid_ItemClick()
        {
            if (CurrentCanvas == null) { return; }

            WholeCommandService.Instance().BeginTransactionCommandSet("垂直居中");
            // The axis that moves is set by the enum value passed here and not by the label text.
            // This handler passes HORIZONTALCENTER, and the horizontal-alignment handler further
            // down passes VERTICALCENTER.
            CurrentCanvas.ElementAlign(Alignment.HORIZONTALCENTER);
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        ///<summary>右对齐</summary>
        private void btnAlignRight_ItemClick()
        {
            if (CurrentCanvas == null) { return; }

            WholeCommandService.Instance().BeginTransactionCommandSet("右对齐");
            CurrentCanvas.ElementAlign(Alignment.RIGHT);
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        ///<summary>上对齐</summary>
        private void btnAlignTop_ItemClick()
        {
            if (CurrentCanvas == null) { return; }

            WholeCommandService.Instance().BeginTransactionCommandSet("上对齐");
            CurrentCanvas.ElementAlign(Alignment.TOP);
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        ///<summary>水平对齐</summary>
        private void btnAlignHorMid_ItemClick()
        {
            if (CurrentCanvas == null) { return; }

            WholeCommandService.Instance().BeginTransactionCommandSet("水平对齐");
            CurrentCanvas.ElementAlign(Alignment.VERTICALCENTER);
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        ///<summary>下对齐</summary>
        private void btnAlignBottom_ItemClick()
        {
            if (CurrentCanvas == null) { return; }

            WholeCommandService.Instance().BeginTransactionCommandSet("下对齐");
            CurrentCanvas.ElementAlign(Alignment.BOTTOM);
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        ///<summary>横向等距</summary>
        private void btnHorEquidstance_ItemClick()
        {
            if (CurrentCanvas == null) { return; }

            WholeCommandService.Instance().BeginTransactionCommandSet("横向等距");
            // The spacing work is done entirely inside the canvas; this handler only supplies the
            // transaction boundary and the label.
            CurrentCanvas.MakeElementHorDistanceEqual();
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        ///<summary>纵向等距</summary>
        private void btnVerEquidstance_ItemClick()
        {
            if (CurrentCanvas == null) { return; }

            WholeCommandService.Instance().BeginTransactionCommandSet("纵向等距");
            CurrentCanvas.MakeElementVerDistanceEqual();
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        ///<summary>等宽尺寸</summary>
        private void btnEqualWidth_ItemClick()
        {
            if (CurrentCanvas == null) { return; }
            WholeCommandService.Instance().BeginTransactionCommandSet("等宽尺寸");
            // The equal-width and equal-height handlers both pass false, while the same-size
            // handler calls a method that takes no argument.
            CurrentCanvas.MakeElementWidthEqual(false);
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        ///<summary>等高尺寸</summary>
        private void btnEqualHeight_ItemClick()
        {
            if (CurrentCanvas == null) { return; }
            WholeCommandService.Instance().BeginTransactionCommandSet("等高尺寸");
            CurrentCanvas.MakeElementHeigthEqual(false);
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        ///<summary>同等尺寸</summary>
        private void btnEqualSize_ItemClick()
        {
            if (CurrentCanvas == null) { return; }
            WholeCommandService.Instance().BeginTransactionCommandSet("同等尺寸");
            CurrentCanvas.MakeElementSizeEqual();
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        /// <summary>图元折叠</summary>
        private void btnFold_ItemClick()
        {
            // There is no null check on CurrentCanvas, only an empty-selection check. Each
            // selected element that implements IShrinkage is collapsed with SetState(false), and
            // SetFoldEnabled(false) runs once for each such element. If no selected element
            // implements IShrinkage, the register is still opened and closed but no state changes.
            if (CurrentCanvas.Selections.Length == 0) return;
            StartRegister("折叠");
            foreach (var element in CurrentCanvas.Selections)
            {
                IShrinkage shrink = element as IShrinkage;
                if (shrink != null)
                {
                    shrink.SetState(false);
                    IShape shape = element as IShape;
                    if (shape != null)
                    {
                        // Only collapsed shapes that have no attached lines are resized with AUTO.
                        // Shapes that have connections keep their current size.
                        if (shape.GetLines().Count == 0)
                        {
                            shape.SetOptimalSize(SetSizeType.AUTO);
                        }
                    }
                    SetFoldEnabled(false);
                }
            }
            EndRegister();
        }

        /// <summary>图元展开</summary>
        private void btnUnfold_ItemClick()
        {
            // This mirrors folding, with SetState(true) and SetFoldEnabled(true), but it never
            // resizes the shape.
            if (CurrentCanvas.Selections.Length == 0) return;
            StartRegister("展开");
            foreach (var element in CurrentCanvas.Selections)
            {
                IShrinkage shrink = element as IShrinkage;
                if (shrink != null)
                {
                    shrink.SetState(true);
                    SetFoldEnabled(true);
                }
            }
            EndRegister();
        }

        /// <summary>黑盒展示</summary>
        private void btnBlackBox_ItemClick()
        {
            if (CurrentCanvas == null) { return; }

            // The black-box style applies only when the single Selection is an IShape. Afterwards
            // the picture button is enabled and the black-box button is disabled, which is the
            // opposite of what the picture handler does, so the two buttons act as a toggle.
            if (CurrentCanvas.Selection is IShape)
            {
                StartRegister("黑盒展示");
                CurrentCanvas.Selection.SetStereotypeVisibleStyle(StereotypeVisibleStyle.BLACKBOXDISPLAY, false);
                PicDisplayEnable = true;//由于之前图片显示状态，执行过黑盒显示之后，黑盒显示与显示图片都应该可用
                BlackBoxEnable = false;
                EndRegister();
            }
        }

        /// <summary>显示图片</summary>
        private void btnPicDisplay_ItemClick()
        {
            if (CurrentCanvas == null) { return; }

            if (CurrentCanvas.Selection != null)
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("显示图片");//显示图片
                // Both flags flip before the IShape check. A selection that is not a shape still
                // swaps the buttons even though its style is left unchanged.
                PicDisplayEnable = false;
                BlackBoxEnable = true;
                IShape shapeElement = CurrentCanvas.Selection as IShape;
                if (shapeElement != null)
                {
                    CurrentCanvas.Selection.SetStereotypeVisibleStyle(StereotypeVisibleStyle.PICTURE_AND_ELEMENT, false);
                    shapeElement.SetOptimalSize(SetSizeType.AUTO);
                }

                WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }

        /// <summary>设为默认尺寸</summary>
        private void btnDefaultSize_ItemClick()
        {
            if (CurrentCanvas == null) { return; }

            // DEFAULT size is used here, while the fold and picture handlers use AUTO.
            IShape isie1 = CurrentCanvas.Selection as IShape;
            if (isie1 != null)
            {
                StartRegister("优选尺寸");
                isie1.SetOptimalSize(SetSizeType.DEFAULT);
                EndRegister();
            }
        }

        /// <summary>直线</summary>
        private void btnStraightLine_ItemClick()
        {
            // The line-type handlers have no canvas null check. They act only when the single
            // Selection implements ILine and ignore shapes.
            ILine line = CurrentCanvas.Selection as ILine;
            if (line != null)
            {
                StartRegister("改为直线");
                line.SetLineType(LineType.STRAIGHT);
                EndRegister();
            }
        }

        /// <summary>直角线</summary>
        private void btnRightAngleLine_ItemClick()
        {
            ILine line = CurrentCanvas.Selection as ILine;
            if (line != null)
            {
                StartRegister("改为直角线");
                line.SetLineType(LineType.RIGHT);
                EndRegister();
            }
        }

        /// <summary>曲线</summary>
        private void btnCurveLine_ItemClick()
        {
            ILine line = CurrentCanvas.Selection as ILine;
            if (line != null)
            {
                StartRegister("改为曲线");
                line.SetLineType(LineType.CURVE);
                EndRegister();
            }
        }

        /// <summary>字体系列列表框事件</summary>
        private void cbxFontFamily_EditValueChanged(object sender, EventArgs e)
        {
            if (CurrentCanvas == null) { return; }
            if (CurrentCanvas.Selections.Length == 0) { return; }
        }

        public void cbxFontSize_EditValueChanged()
        {
            // Returns at once unless _isManualSelection is set. Changes to the size value made
            // while that flag is false never reach the canvas.
            if (!_isManualSelection) { return; }
            if (CurrentCanvas == null) { return; }
            if (CurrentCanvas.Selections.Length == 0) { return; }
            StartRegister("字体大小");
            if (CurrentCanvas.Selections.Length > 0)
            {
                // The value in fontSizeValue is narrowed to float and applied to the whole canvas
                // selection through SetFont.
                CurrentCanvas.SetFont((float)this.fontSizeValue);
            }
            EndRegister();
        }

        /// <summary>字体加粗</summary>
        private void btnFontBold_ItemClick()
        {
            if (CurrentCanvas == null) { return; }
            if (CurrentCanvas.Selections.Length == 0) { return; }
            StartRegister("字体加粗");//字体加粗
            if (CurrentCanvas.Selections.Length > 0)
            {
                // FontBoldChecked is read as the requested state and the same value is passed to
                // SetFontBold. true makes the selection bold and false removes bold.
                if (!FontBoldChecked)
                {
                    FontBoldChecked = false;
                    CurrentCanvas.SetFontBold(false);
                }
                else
                {
                    FontBoldChecked = true;
                    CurrentCanvas.SetFontBold(true);
                }
            }
            EndRegister();
        }

        /// <summary>字体倾斜</summary>
        private void btnFontItalics_ItemClick()
        {
            if (CurrentCanvas == null) { return; }
            if (CurrentCanvas.Selections.Length == 0) { return; }
            StartRegister("字体倾斜");
            if (CurrentCanvas.Selections.Length > 0)
            {
                // The requested state comes from FontItalicsChecked in the same way as bold, and
                // is passed directly to SetFontItalic.
                if (!FontItalicsChecked)
                {
                    FontItalicsChecked = false;
                    CurrentCanvas.SetFontItalic(false);
                }
                else
                {
                    FontItalicsChecked = true;
                    CurrentCanvas.SetFontItalic(true);
                }
            }
            EndRegister();
        }

        /// <summary>添加下划线</summary>
        private void btnFontUnderline_ItemClick()
        {
            if (CurrentCanvas == null) { return; }
            if (CurrentCanvas.Selections.Length == 0) { return; }
            StartRegister("下划线");
            if (CurrentCanvas.Selections.Length > 0)
            {
                // The requested state comes from FontUnderlineChecked and is passed straight to
                // SetFontUnderline.
                if (!FontUnderlineChecked)
                {
                    FontUnderlineChecked = false;
                    CurrentCanvas.SetFontUnderline(false);
                }
                else
                {
                    FontUnderlineChecked = true;
                    CurrentCanvas.SetFontUnderline(true);
                }
            }
            EndRegister();
        }

        /// <summary>图元复制</summary>
        private void btnCopy_ItemClick()
        {
            if (CurrentCanvas == null) { return; }

            // Copying does not change the diagram, so no transaction is opened. Enabling paste
            // afterwards is what makes the paste button usable.
            CurrentCanvas.Copy();
            PasteEnable = true;
        }

        /// <summary>图元粘贴</summary>
        private void btnPaste_ItemClick()
        {
            if (CurrentCanvas == null) { return; }

            // Any exception thrown by the begin call, Paste, or the end call disables the paste
            // button, and the exception is not rethrown.
            try
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("图元粘贴");
                CurrentCanvas.Paste();
                WholeCommandService.Instance().EndTransactionCommandSet("");
            }
            catch (Exception)
            {
                PasteEnable = false;
            }
        }

        ///<summary>删除模型</summary>
        private void btnDeleteModel_ItemClick()
        {
            if (CurrentCanvas == null) { return; }
            // A non-null Selection is required, but the loop runs over every element in
            // Selections. For each element, the first data relation that targets the element ID
            // gives a source data item. That item's product-tree node is then deleted with
            // ONLY_REMOVE_NODE. Elements that have no relation or no source item are skipped.
            if (CurrentCanvas.Selection == null) { return; }

            WholeCommandService.Instance().BeginTransactionCommandSet("删除模型");
            foreach (IElement element in CurrentCanvas.Selections)
            {
                List<DataRelation> dataRelations;
                DataItem dataitem;
                if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, element.ID, out dataRelations) &&
                    DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataRelations[0].SourceId, out dataitem))
                {
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataitem, TreeOperate.ONLY_REMOVE_NODE);
                }
            }
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        ///<summary>删除图元</summary>
        private void btnDeleteView_ItemClick()
        {
            if (CurrentCanvas == null) { return; }
            // Elements whose TypeID is "0" are deleted only if they have a non-empty BusinessID;
            // elements of any other type are always deleted. For example, selecting a "0" element
            // with an empty BusinessID together with one other element removes only the other one.
            // No transaction is opened when nothing qualifies.
            List<IElement> elements = new List<IElement>();
            foreach(var element in CurrentCanvas.Selections)
            {
                if(element.TypeID == "0")
                {
                    if (!string.IsNullOrEmpty(element.BusinessID))
                    {
                        elements.Add(element);
                    }
                }
                else
                {
                    elements.Add(element);
                }
            }
            if(elements.Count > 0)
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("删除图元");
                CurrentCanvas.RemoveElement(elements.ToArray());
                WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }

        /// <summary>选择相同模型</summary>
        private void btnSelectSame_ItemClick()
        {
            if (CurrentCanvas == null) { return; }
            // Selection helpers change only what is selected, so none of them open a transaction.
            CurrentCanvas.SelectSameTypeElement();
        }

        /// <summary>选择相同构造型</summary>
        private void btnSelectSameStereotype_ItemClick()
        {
            if (CurrentCanvas == null) { return; }

            IElement element = CurrentCanvas.Selection;
            if (element != null)
            {
                // The single Selection is the sample, and matching elements become selected. With
                // no selection, nothing happens.
                CurrentCanvas.SetSelectedElementBySampleSterotype(element);
            }
        }

        /// <summary>选择相同连接</summary>
        private void btnSelectConnected_ItemClick()
        {
            if (CurrentCanvas == null) { return; }

            IElement element = CurrentCanvas.Selection;
            if (element != null)
            {
                CurrentCanvas.SetSelectedElementByConnection(element);
            }
        }

        /// <summary>全选</summary>
        private void btnSelectAll_ItemClick()
        {
            if (CurrentCanvas == null) { return; }
            CurrentCanvas.SetSelectedAllElement();
        }

        ///<summary>存图片</summary>
        private async void btnSavePic_ItemClick()
        {
            if (CurrentCanvas != null)
            {
                try
                {
                    // The 17-digit timestamp runs from the year down to milliseconds. It is
                    // appended to CurrentMapsetModel.Value so that repeated exports get different
                    // default file names.
                    var time = DateTime.Now.ToString("yyyyMMddHHmmssfff");

                    var dialog = new SaveFileDialog();
                    dialog.Title = "请选择图片保存位置";
                    dialog.DefaultExtension = "bmp";
                    dialog.InitialFileName = CurrentMapsetModel.Value + time;
					dialog.Filters = new List<FileDialogFilter>
                    {
                        new FileDialogFilter
                        {
                            Name = "Bitmap 图片",
                            Extensions = new List<string> { "bmp" }
                        },
                        new FileDialogFilter
                        {
                            Name = "PNG 图片",
                            Extensions = new List<string> { "png" }
                        },
                        new FileDialogFilter
                        {
                            Name = "JPEG 图片",
                            Extensions = new List<string> { "jpg", "jpeg" }
                        }
                    };

                    // The main window owns the dialog only under a classic desktop lifetime;
                    // otherwise a null owner is passed. A null result means the dialog was
                    // cancelled, and then no image is written.
                    var res = await dialog.ShowAsync((Application.Current?.ApplicationLifetime
                        as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow);
                    if (res is not null)
                    {
                        CurrentCanvas?.CopyToImage(res);
                    }
                }
                catch (Exception ep)
                {
                    // Errors from the dialog or the image copy are only written to the console, so
                    // the user sees no message.
                    Console.WriteLine(ep);
                    return;
                }
            }
        }

        ///<summary>定位到结构树</summary>
        private void btnFind_ItemClick()
        {
            // With no selection, the tree node for the current mapset itself is located. There is
            // no null check on CurrentCanvas here.
            if (CurrentCanvas.Selection == null)
            {
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(CurrentMapsetModel.Id, "Central");
                return;
            }

            List<DataRelation> dataRelations;
            // The source ID of the first relation that targets the selected element picks the tree
            // node. If no relation exists, nothing is located.
            if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, CurrentCanvas.Selection.ID, out dataRelations))
            {
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(dataRelations[0].SourceId, "Central");
            }
        }

        /// <summary>自动布线</summary>
        private async void btnAutowiring_ItemClick()
        {
            if (CurrentCanvas != null)
            {
                try
                {
                    // The transaction set is opened before the scan, so an empty result still
                    // opens and closes one. The progress window appears only when ports were
                    // found, but the finally block always calls Close, including after an
                    // exception.
                    WholeCommandService.Instance().BeginTransactionCommandSet("自动布线");
                    //获取当前图中所有的代理端口和满端口，且两端没有被连接
                    var portMaps = GetProxyPortAndFullPortByCondition();
                    if (portMaps?.Count > 0)
                    {
                        ProgressService.Instance().Show("正在自动布线操作，请稍等...", "");
                        await ExecuteAutoWireOperateAsync(portMaps);
                    }
                    WholeCommandService.Instance().EndTransactionCommandSet("");
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
                finally
                {
                    ProgressService.Instance().Close();
                }
            }
        }

        /// <summary>
        /// 执行自动布线操作
        /// </summary>
        /// <param name="portMaps"></param>
        private async Task ExecuteAutoWireOperateAsync(List<IElement> portMaps)
        {
            // ConnectedInPortMaps is shared by both passes. A target is added only after a line to
            // it is created, and GetInportMapByOutPortMapAndConnectedPort receives this list when
            // choosing the next target.
            GetPortListByDirection(portMaps, out var outPortMaps, out var inPortMaps, out var inoutPortMaps);
            var ConnectedInPortMaps = new List<IElement>();

            if (outPortMaps?.Count > 0)
            {
                if (inPortMaps?.Count > 0)
                {
                    // Line creation changes the canvas, so each pass runs as one InvokeAsync call
                    // on the Avalonia UI thread. The outer method waits for the out-to-in pass to
                    // finish before starting the inout pass.
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        foreach (var outportmap in outPortMaps)
                        {
                            //找到out类型端口在未连接的in类型端口中，类型相同且绝对坐标的y值最小的端口
                            var inportmap = GetInportMapByOutPortMapAndConnectedPort(outportmap, inPortMaps, ConnectedInPortMaps);
                            if (inportmap != null)
                            {
                                // Every auto-created line gets a new GUID as its ID and the same
                                // type ID string. The out-side port is passed as the source and
                                // the chosen in-side port as the target.
                                string linetype = "10406";
                                LineCreatingParam param = new LineCreatingParam(Guid.NewGuid().ToString(), "", "", linetype, outportmap.ID, inportmap.ID, null);

                                var lines = CurrentCanvas.CreateLineElement(param);
                                // A target is recorded only when CreateLineElement returns at
                                // least one line. A failed creation leaves that in-port available
                                // for later out-ports.
                                if (lines != null && lines.Length > 0)
                                {
                                    ConnectedInPortMaps.Add(inportmap);
                                }
                            }
                        }
                    });
                }
            }

            if (inoutPortMaps?.Count > 0)
            {
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // In this pass both the sources and the candidate targets come from
                    // inoutPortMaps. Only ports used as targets are added to ConnectedInPortMaps;
                    // ports used as sources are not.
                    foreach (var inoutportmap in inoutPortMaps)
                    {
                        //找到inout出类型端口在未连接的inout类型端口中，类型相同的
                        var inportmap = GetInportMapByOutPortMapAndConnectedPort(inoutportmap, inoutPortMaps, ConnectedInPortMaps);
                        if (inportmap != null)
                        {
                            string linetype = "10406";
                            LineCreatingParam param = new LineCreatingParam(Guid.NewGuid().ToString(), "", "", linetype, inoutportmap.ID, inportmap.ID, null);

                            var lines = CurrentCanvas.CreateLineElement(param);
                            if (lines != null && lines.Length > 0)
                            {
                                ConnectedInPortMaps.Add(inportmap);
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 获取当前图中所有的代理端口和满端口，且未与端口连接
        /// </summary>
        private List<IElement> GetProxyPortAndFullPortByCondition()
        {
            // Returns an empty list, never null, when the canvas has no elements. An element is
            // kept when its TypeID is one of the two codes named below and none of its lines leads
            // back to a Connector.
            var elements = new List<IElement>();
            var allElements = CurrentCanvas.GetAllElement(false);
            if (allElements?.Count > 0)
            {
                foreach (var element in allElements)
                {
                    //Proxy等于10084,FullPort等于10074
                    if (element.TypeID == "10084" ||
                        element.TypeID == "10074")
                    {
                        //判断当前元素是否已连接线
                        var isLinked = IsElementLinesContainConnector(element);
                        if (!isLinked)
                        {
                            elements.Add(element);
                        }
                    }
                }
            }
            return elements;
        }

        /// <summary>
        /// 判断指定元素线集合中是否含有连接件
        /// </summary>
        /// <param name="element">要判断的元素</param>
        /// <returns>含有返回true，反之</returns>
        private bool IsElementLinesContainConnector(IElement element)
        {
            // Each line ID is looked up as a relation target. The result becomes true as soon as
            // any relation's source data item has a schema that generalizes from the Connector
            // schema, and both loops stop at that first match. Lines without relations do not
            // count.
            bool isContainConnector = false;
            var lines = element.GetLines();
            if (lines?.Count == 0)
                return isContainConnector;

            foreach (var line in lines)
            {
                List<DataRelation> dataRelations;
                if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, line.ID, out dataRelations))
                {
                    foreach (var dataRelation in dataRelations)
                    {
                        DataItem dataItem;
                        //当前线条源模型为连接件时，则当前元素已连接
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataRelation.SourceId, out dataItem) &&
                            dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Connector"), false))
                        {
                            isContainConnector = true;
                            break;
                        }
                    }
                    if (isContainConnector)
                        break;
                }
            }
            return isContainConnector;
        }

        /// <summary>根据端口方向属性获取特定的端口集合</summary>
        private void GetPortListByDirection(List<IElement> portMaps, out List<IElement> outPortMaps, out List<IElement> inPortMaps, out List<IElement> inoutPortMaps)
        {
            // All three lists are always new and non-null. A port that has no data item, or whose
            // direction is empty or not an exact match for "in", "out" or "inout", ends up in none
            // of them and is not wired.
            outPortMaps = new List<IElement>();
            inPortMaps = new List<IElement>();
            inoutPortMaps = new List<IElement>();
            //根据端口类型与方向判断端口的方向，根据方向对端口分组
            foreach (var portmap in portMaps)
            {
                //获取端口的数据模型
                DataItem portData;
                if (ExtendMethodService.TryGetDataItem(portmap,out portData))
                {
                    var portmapDirect = GetPortMapDirect(portData);
                    if (!string.IsNullOrEmpty(portmapDirect))
                    {
                        if (portmapDirect == "in")
                            inPortMaps.Add(portmap);

                        if (portmapDirect == "out")
                            outPortMaps.Add(portmap);

                        if (portmapDirect == "inout")
                            inoutPortMaps.Add(portmap);
                    }
                }
            }
        }

        /// <summary>根据端口类型与方向判断端口的方向</summary>
        private string GetPortMapDirect(DataItem portData)
        {
            // The port's "type" property is mapped to a base direction through
            // IDataPropertyAccess. If the base direction is not "inout" and "isConjugated" parses
            // as true, the direction is reversed. For example, "in" with "True" gives "out". An
            // isConjugated value that cannot be parsed keeps the base direction.
            string portmapDirection = string.Empty;
            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var portDataAccess))
            {
                if (ExtendMethodService.TryGetDataProperty(portData,"type",out var portTypeData))
                {
                    var portDir = portDataAccess.GetPortDirectionByType(portTypeData.Value);
                    if (!string.IsNullOrEmpty(portDir))
                    {
                        portmapDirection = portDir;
                        bool portIsConjugated = false;
                        if (portDir != "inout" && ExtendMethodService.TryGetDataProperty(portData,"isConjugated",out var isConjugatedData))
                        {
                            if (bool.TryParse(isConjugatedData.Value, out portIsConjugated))
                            {
                                if (portIsConjugated)
                                {
                                    if (portDir == "in")
                                        portmapDirection = "out";
                                    else
                                        portmapDirection = "in";
                                }
                            }
                        }
                    }
                }
            }
            // Returns an empty string when the access service, the "type" property or the mapped
            // direction is missing, and GetPortListByDirection then skips the port.
            return portmapDirection;
        }
    }
}
