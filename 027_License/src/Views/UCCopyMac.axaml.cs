/*
 * Code-behind for a user control whose button click puts the result of
 * StringUtils.GetLocalMachineMac into the view model's MacAddress.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using MelveRel.AppFrame.Core;
using License.ViewModels;

namespace License.Views;

public partial class UCCopyMac : UserControl
{
    public UCCopyMac()
    {
        InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        var macList = new List<string> { StringUtils.GetLocalMachineMac() };
        // The value is written only when the DataContext is a UCCopyMacModel; with no DataContext
        // or any other type, the click does nothing.
        if (macList.Count > 0 && DataContext is UCCopyMacModel model)
        {
            model.MacAddress = macList[0];
        }
    }
}
