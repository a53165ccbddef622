/*
 * Login window that fills the address, account and password boxes from the stored tool-integration
 * entry, checks that each box is non-empty, then signs in through ORMService. On success it puts
 * the token and address on the shared ORMProxy, writes the typed values back into the entry, saves
 * the integration data and closes with a true result.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;

namespace GARVELIO.MelveRel.ORM;

public partial class LogInView : Window
{
    public LogInView()
    {
        InitializeComponent();
        // LoadData must run after InitializeComponent, because the text boxes exist only once the
        // layout is loaded.
        LoadData();
    }

    private void ButtonSure_Click(object sender, RoutedEventArgs e)
    {
        // The boxes are checked in order; the first empty one takes focus and no request is sent.
        if (string.IsNullOrEmpty(txt_Address.Text))
        {
            txt_Address.Focus();
            return;
        }

        if (string.IsNullOrEmpty(txt_Name.Text))
        {
            txt_Name.Focus();
            return;
        }

        if (string.IsNullOrEmpty(txt_Pwd.Text))
        {
            txt_Pwd.Focus();
            return;
        }

        try
        {
            // Any non-empty reply counts as signed in; a null or empty reply means the server
            // refused. The token is kept on the proxy, where every later request reads it.
            string token = ORMService.Login(txt_Address.Text, txt_Name.Text, txt_Pwd.Text);
            if (!string.IsNullOrEmpty(token))
            {
                ORMProxy.Instance().token = token;
                // This lookup needs the exact letter case, while LoadData ignores case.
                var config = ToolIntegrationService.Instance().IntegrationView.IntegrationEntities.Find(o => o.ToolName == "ReqManager");
                if (config != null)
                {
                    config.IsIntegration = "已集成";
                    config.Path = txt_Address.Text;
                    config.Account = txt_Name.Text;
                    config.Pwd = txt_Pwd.Text.Trim();
                }

                // When the entry exists, its Path was just set to the typed address, so both
                // branches give the same url.
                ORMProxy.Instance().url = config?.Path ?? txt_Address.Text;

                ToolIntegrationService.Instance().SaveIntergrationData();
                // The true becomes the dialog's result; cancel closes without one.
                Close(true);
            }
            else
            {
                SysMessageBox.Show("登录失败", "提示信息");
            }
        }
        catch (System.Exception ex)
        {
            SysMessageBox.Show(ex.Message, "提示信息");
        }
    }

    private void ButtonCancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }


    private void LoadData()
    {
        var config = ToolIntegrationService.Instance().IntegrationView.IntegrationEntities.Find(o => o.ToolName.ToUpper() == "REQMANAGER");

        if (config != null)
        {
            var filename = config.Path;
            // Empty saved values leave the box as it was.
            if (!string.IsNullOrEmpty(filename))
            {
                txt_Address.Text = filename;
            }

            if (!string.IsNullOrEmpty(config.Account))
            {
                txt_Name.Text = config.Account;
            }


            if (!string.IsNullOrEmpty(config.Pwd))
            {
                txt_Pwd.Text = config.Pwd;
            }
        }
    }
}
