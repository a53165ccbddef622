/*
 * Gates connection to the collaboration server by checking the license, either through a remote
 * host from the configuration or by local validation. If the check fails, it shows a message and
 * stops; otherwise it logs in through the shared service and shows the user's name on the menu.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json.Linq;
using System;
using System.Data.Common;
using System.Threading.Tasks;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;

namespace GARVELIO.MelveRel.DataService
{
    public partial class CooperatingServiceProxyer
    {
    #region 服务端（授权）状态检测
    public async Task<bool> BeforOpenCooperate()
    {
        // An existing current user means a login already happened, so the method returns false
        // instead of logging in again.
        if (service?.CurrentUser != null) return false;
        Lisence? liscence = null;
        var flag = true;
        string strText = string.Empty;
        if (LocalConfiger.Instance().AuthorityConfig.IsRemoteLicense)
        {
            // int.Parse throws if the configured port is not numeric, and only a result flag of 成功
            // counts as authorized.
            var result = await SingleApp.Instance().CurrentLisence.TryApplyAuthLink(LocalConfiger.Instance().AuthorityConfig.RemoteHost,int.Parse(LocalConfiger.Instance().AuthorityConfig.RemotePort),
                    "Cooperat-D780-4020-BBC2-4D1CE58DB1EE");
            flag = (result.Flag == AuthResultFlag.成功);
            strText = "服务器授权错误，" + result.MsgValue + "，无法连接协同服务器";
        }
        else {
            
            // Only the boolean result decides here; the license object returned through the out
            // parameter is not used afterwards.
            flag = SingleApp.Instance().CurrentLisence.TryLocalValiding("Cooperat-D780-4020-BBC2-4D1CE58DB1EE", out liscence);
            strText = "当前授权不包含协同模块，无法连接协同服务器";
        }
        if (!flag)
        {
            SysMessageBox.Show(strText);
            return false;
        }
        bool ret = await service.Login(false);
        if (ret)
        {
            // Both menu entries are updated with the logged-in user's name.
            GlobalInterfaceController.Instance().MenuViewOperate.ResetButtonCaption("用户", CooperatingServiceProxyer.service.CurrentUser.Name, true);
            GlobalInterfaceController.Instance().MenuViewOperate.ResetButtonCaption("btnUser", CooperatingServiceProxyer.service.CurrentUser.Name, true);
            return true;
        }
        return ret;
    }
    #endregion
    }
}
