/*
 * Code-behind for a document generation dialog. It fills the image format list, lets the user pick
 * an output folder, and checks the name, path, checked model nodes and selected template before
 * asking the view model to generate. The window closes only when generation returns true. Checkbox
 * changes on the model tree and double taps on the template tree go to the view model. A
 * right-click on a border builds a context menu for the selected template node.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.Views;

public partial class GenerateDocumentView : ReactiveWindow<GenerateDocumentViewModel>
{
	/// <summary>
	/// Holds the last context menu opened, so a later right-click can close it before replacing it.
	/// </summary>
	private ContextMenu contextMenu;
	public GenerateDocumentView()
	{
		InitializeComponent();
		InitImageTypeList();
	}

	/// <summary>
	/// Only this constructor attaches the template tree double-tap handler.
	/// </summary>
	public GenerateDocumentView(GenerateDocumentViewModel vm)
	{
		InitializeComponent();
		ViewModel = vm;
		InitImageTypeList();
		AddTreeViewEvent();
	}

	/// <summary>
	/// 初始化图片格式
	/// </summary>
   private void InitImageTypeList()
   {
		string[] imgList = new string[] { "png", "jpg", "bmp"};
		Combox_Img.ItemsSource = imgList;
		// Index 0 makes "png" the default format.
		Combox_Img.SelectedIndex = 0;
   }

	private void AddTreeViewEvent()
	{
		// The handler is attached to the tree itself for both tunnel and bubble routing, so double
		// taps raised by items inside the tree reach OnTreeViewItemDoubleClick.
		Tree_Template.AddHandler(TreeViewItem.DoubleTappedEvent, OnTreeViewItemDoubleClick, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);
	}

	/// <summary>
	/// UI事件：生成目录
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private async void Button_Click(object sender, RoutedEventArgs e)
	{
		var dialog = new OpenFolderDialog
		{
			Title = "选择文件夹",
			
		};

		// 显示文件选择器
		var result = await dialog.ShowAsync(this);

		// 处理返回结果
		if (result != null)
		{
			await Dispatcher.UIThread.InvokeAsync(() => {
				this.txt_DocPath.Text = result;
			});
		}
	}

	/// <summary>
	/// UI事件：生成文档
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private async void Button_Click_OK(object sender, RoutedEventArgs e)
	{
		var buttonForm = sender as Button;
		if (buttonForm != null)
		{
			# region 验证文档名称
			if (string.IsNullOrEmpty(this.txt_DocName.Text))
			{
				await Dispatcher.UIThread.InvokeAsync(async () => {
					await SysMessageBox.Show("文档名称不能为空！", "提示");
				});
				return;
			}
			# endregion

			# region 验证文档路径
			if (string.IsNullOrEmpty(this.txt_DocPath.Text))
			{
				await Dispatcher.UIThread.InvokeAsync(async () => {
					await SysMessageBox.Show("文档路径不能为空！", "提示");
				});
				return;
			}
			# endregion

			# region 检验模型树中的节点

			if(this.ViewModel != null)
			{
				# region 勾选的模型对象数据为空
				// Because of the null-conditional, a null list makes this comparison false and
				// validation goes on; only an empty list stops here.
				if (this.ViewModel.SelectModelDataIds?.Count == 0)
				{
					await Dispatcher.UIThread.InvokeAsync(async () => {
						await SysMessageBox.Show("请选择要导出的模型数据！", "提示");
					});
					return;
				}
				# endregion

				# region 勾选的模板对象为空
				if (this.ViewModel.SelectTemplateData == null)
				{
					await Dispatcher.UIThread.InvokeAsync(async () => {
						await SysMessageBox.Show("请选择导出数据模版！", "提示");
					});
					return;
				}
				# endregion

				if( this.ViewModel.SelectTemplateData != null)
				{
					# region 选择了节点
					// Only a node whose KindID is "模板" counts as a template; any other kind gets
					// the same prompt.
					if (this.ViewModel.SelectTemplateData.KindID != "模板")
					{
						await Dispatcher.UIThread.InvokeAsync(async () => {
							await SysMessageBox.Show("请选择导出数据模板！", "提示");
						});
						return;
					}
					# endregion
				}

				# region 生成文档
				// Any result other than true keeps the window open, so the user can change the
				// inputs and try again.
				var generated = await this.ViewModel.GenerateDocumentAsync();
				if (generated == true)
				{
					this.Close();
				}
				# endregion
			}
			# endregion

		}
	}

	/// <summary>
	/// UI事件；取消
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void Button_Click_Canel(object sender, RoutedEventArgs e)
	{
		this.Close();
	}

	/// <summary>
	/// 多选框点击事件（需要先执行）
	/// </summary>
   private void CheckBox_CheckedChanged(object? sender, RoutedEventArgs e)
	{
		var check = sender as CheckBox;

		if (check != null )
		{
			# region 选中的状态
			// IsChecked is a nullable bool, so null can reach the view model for an indeterminate
			// box.
			var checkStatus = check.IsChecked;
			# endregion

			if(this.ViewModel != null)
			{
				# region 得到选中的树结点

				# region 获得模型树节点
				// The checkbox's DataContext is the tree node it is bound to; checkboxes bound to
				// other types are ignored.
				var dataEntity = check.DataContext as MTreeNodeEntity;
				# endregion

				if(dataEntity != null )
				{
					# region 调用ViewModel中代码进行节点选中处理
					this.ViewModel.ModeTreeNodeCheckedChanged(checkStatus, dataEntity);
					# endregion
				}
				# endregion
			}
		}
	}

	/// <summary>
	/// UI事件：点击模板树
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void OnTreeViewItemDoubleClick(object? sender, RoutedEventArgs e)
	{
		if (ViewModel != null)
		{
			// The tapped item is not passed on; the view model acts on its own state.
			ViewModel.MouseDoubleClickTreeNode();
		}
	}

	private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
	{
		if (sender is Border border && this.ViewModel != null && this.ViewModel.SelectTemplateData != null)
		{
			var templateEntity = this.ViewModel.SelectTemplateData;

			// Virtual nodes and the node named "基础模板" (after trimming) get no context menu.
			if (templateEntity.VirtualNode)
				return;

			if (templateEntity.Name.Trim().Equals("基础模板"))
				return;

			if (templateEntity.Name.Trim() != "基础模板")
			{ 
				// Only a right-button press opens the menu; other pointer presses do nothing here.
				if(e.GetCurrentPoint(null).Properties.PointerUpdateKind == PointerUpdateKind.RightButtonPressed)
				{
					// An open menu is closed first, so only one is shown at a time.
					if (contextMenu != null && contextMenu.IsOpen == true)
					{
						contextMenu.Close();
					}

					// A new menu is built on each right-click and opened at the pointer over the
					// border.
					contextMenu = this.ViewModel.CreateMenuForSingleNode();
					contextMenu.PlacementTarget = border;
					contextMenu.Placement = PlacementMode.Pointer;
					contextMenu.Open(border);
				}
			}
		}
	}
}
