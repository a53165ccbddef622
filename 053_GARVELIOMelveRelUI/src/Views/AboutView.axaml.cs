/*
 * Window that shows product information, filling its title, version, description and logo once
 * when constructed.
 */
using Avalonia.Controls;
using MelveRel.AppFrame.Core;

namespace GARVELIO.MelveRel.UI.Views;

public partial class AboutView : Window
{
    public AboutView()
    {
        InitializeComponent();
        // Must follow InitializeComponent, which creates the named controls this method writes to.
        InitText();
    }

    private void InitText()
    {
        this.Title = "关于 GARVELIO MelveRel";
        txtTitle.Text = "GARVELIO MelveRel";
        // Version comes from the "Version" app setting.
        txtVersion.Text = Configuration.AppSettings["Version"];
        txtProductName.Text = "启明系统需求分析和架构设计平台";
        txtDescription.Text = "启明系统需求分析和架构设计平台是在基于模型系统工程（MBSE）理论、方法和实践成果的背景下开发的系统级建模仿真软件产品。支持用户开展基于标准系统建模语言的需求分析、功能分析、架构设计和逻辑验证等系统设计活动，改变原有基于文档的设计范式，实现系统正向设计，助力系统研发提质增效。";
        // Relative file path, resolved against the current working directory.
        picLogo.Source = new Avalonia.Media.Imaging.Bitmap("Images/Assets/GARVELIOMelverel.png");
    }
}
