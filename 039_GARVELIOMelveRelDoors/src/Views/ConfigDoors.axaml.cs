/*
 * Window for picking an executable and entering an account and password, stored on the "DOORS"
 * entry of the shared tool-integration list. The constructor prefills the fields from that entry
 * through LoadData. Confirming validates the input, writes it back to the entry, saves the whole
 * list and closes the window with the result true. Cancelling closes without a result.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using MelveRel.AppFrame.UI.Extensions;
using MelveRel.AppFrame.UI.UserControls;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.UI.Views;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using System;
using MelveRel.AppFrame.UI;
using System.IO;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.Doors.Views
{
	public partial class ConfigDoors : Window
	{
		public ConfigDoors()
		{
			InitializeComponent();
			// Runs after InitializeComponent because it writes into text boxes created there.
			this.LoadData();
		}
		private async void Button_Click(object? sender, RoutedEventArgs e)
		{
			this.txt_DocPath.Text = await CommonServiceProvider.GetService<IFileOperateService>().OpenFileAsync("请选择DOORS应用程序", "可执行程序(*.exe)|*.exe");
			this.txt_DocPath.Width = 505;
		}
		/// <summary>
		/// 确定
		/// </summary>
		private void ButtonSure_Click(object? sender, RoutedEventArgs e)
		{
			// Checks run in this order: path, account, password. The first empty field gets focus
			// and nothing is saved. Whitespace-only text passes these checks.
			if (string.IsNullOrEmpty(this.txt_DocPath.Text))
			{
				this.txt_DocPath.Focus();
				return;
			}
			if (string.IsNullOrEmpty(this.txt_DocName.Text))
			{
				this.txt_DocName.Focus();
				return;
			}
			if (string.IsNullOrEmpty(this.txt_Pwd.Text))
			{
				this.txt_Pwd.Focus();
				return;
			}
			if (!File.Exists(this.txt_DocPath.Text))
			{
				SysMessageBox.Show("DOORS可执行程序不存在，请重新选择", "提示信息");
				this.txt_DocPath.Focus();
				return;
			}

			// Find returns the first matching entry. If there is none, nothing is updated, yet the
			// list is still saved and the dialog still closes with true.
			var item = ToolIntegrationService.Instance().IntegrationView.IntegrationEntities.Find(o => o.ToolName == "DOORS");
			if (item != null)
			{
				item.IsIntegration = "已集成";
				item.Path = this.txt_DocPath.Text;
				// Account and password are trimmed; the path is stored as entered.
				item.Account = this.txt_DocName.Text.Trim();
				item.Pwd = this.txt_Pwd.Text.Trim();
			}
			ToolIntegrationService.Instance().SaveIntergrationData();
			this.Close(true);
		}
		/// <summary>
		/// 取消
		/// </summary>
		private void ButtonCancel_Click(object? sender, RoutedEventArgs e)
		{
			this.Close();
		}
		private void LoadData()
		{
			var item = ToolIntegrationService.Instance().IntegrationView.IntegrationEntities.Find(o => o.ToolName == "DOORS");
			if (item != null)
			{
				string path = item.Path;
				// Only non-empty stored values overwrite the fields, so missing values leave the
				// fields as they were.
				if (!string.IsNullOrEmpty(path))
				{
					txt_DocPath.Text = path;
				}
				if (!string.IsNullOrEmpty(item.Account))
				{
					txt_DocName.Text = item.Account;
				}
				if (!string.IsNullOrEmpty(item.Pwd))
				{
					txt_Pwd.Text = item.Pwd;
				}
			}
		}
	}
}
