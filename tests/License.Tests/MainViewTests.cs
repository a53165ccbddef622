/*
 * Drives the licence wizard's MainView in a headless window. The Wizard helper shows the view and
 * records every window that opens, so message boxes can be read. It also finds pages by name and
 * picks an operation by checking a radio button, then clicking Next. Tests cover page switching,
 * the machine code page and clipboard, and part-by-part server address entry. They also cover the
 * refusal of an unreachable server and of an invalid licence file, and check that nothing is saved
 * or copied.
 */
using System.Net;
using System.Net.Sockets;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using License.ViewModels;
using License.Views;
using Xunit;

namespace License.Tests;

public class MainViewTests
{
    private sealed class Wizard
    {
        /// <summary>
        /// Filled by a class-wide handler, so it holds the main window as well as every message box
        /// the view opens.
        /// </summary>
        public readonly List<Window> Opened = new();
        public readonly Window Window;
        public readonly MainView View;

        public Wizard()
        {
            // Reading Home runs Sandbox's setup, pointing HOME at a temporary folder before the
            // view reads any settings.
            _ = Sandbox.Home;
            // Registered before Show so the main window's opening is recorded too; MessageAsync
            // tells boxes apart by comparing with Window.
            Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => Opened.Add(w));
            View = new MainView();
            Window = new Window { Content = View };
            Window.Show();
            // Processes queued UI work so the first page exists and is laid out before the tests
            // look up controls.
            Dispatcher.UIThread.RunJobs();
        }

        public T Page<T>(string name) where T : Control => View.FindControl<T>(name)!;

        public Button Next => Page<Button>("btnNext");

        public void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        public void Choose(OperateType type)
        {
            var select = Page<UCSelectOpt>("ucSelectOpt");
            var radios = select.GetVisualDescendants().OfType<RadioButton>().ToList();
            // The OperateType value cast to int is used as the index, so this relies on the radio
            // buttons appearing in enum order; the assertion checks that the model followed.
            radios[(int)type].IsChecked = true;
            Assert.Equal(type, ((UCSelectOptModel)select.DataContext!).OptType);
            Click(Next);
        }

        /// <summary>Runs the UI until a message box opens; returns its text and closes it.</summary>
        public async Task<string> MessageAsync()
        {
            // Up to 200 rounds with 50 ms pauses, about ten seconds in all, give asynchronous work
            // such as a connection attempt time to finish.
            for (int i = 0; i < 200; i++)
            {
                Dispatcher.UIThread.RunJobs();
                var box = Opened.FirstOrDefault(w => w != Window);
                if (box != null)
                {
                    Opened.Remove(box);
                    // Text from every SelectableTextBlock is joined with newlines, so a one-line
                    // message compares equal to a plain string.
                    var text = string.Join("\n", box.GetVisualDescendants().OfType<SelectableTextBlock>().Select(t => t.Text));
                    box.Close();
                    // Runs the queued work again so the closing is processed before the caller
                    // continues.
                    Dispatcher.UIThread.RunJobs();
                    return text;
                }
                await Task.Delay(50);
            }
            throw new TimeoutException("no message box");
        }
    }

    [AvaloniaFact]
    public void Each_choice_opens_its_page_and_back_returns_to_the_choice()
    {
        var w = new Wizard();
        w.Choose(OperateType.ImportLic);
        Assert.True(w.Page<UCImportLic>("ucImportLic").IsVisible);
        Assert.False(w.Page<UCSelectOpt>("ucSelectOpt").IsVisible);
        // Next's caption changes to the action of the page now shown.
        Assert.Equal("导  入", w.Next.Content);

        // btnPreview acts as the back button, returning to the choice page.
        w.Click(w.Page<Button>("btnPreview"));
        Assert.True(w.Page<UCSelectOpt>("ucSelectOpt").IsVisible);
        Assert.False(w.Page<UCImportLic>("ucImportLic").IsVisible);

        w.Choose(OperateType.ConfigServer);
        Assert.True(w.Page<UCConfigServer>("ucConfigServer").IsVisible);
        Assert.Equal("确  定", w.Next.Content);
    }

    [AvaloniaFact]
    public void The_machine_code_page_shows_this_machine_s_mac_address()
    {
        var w = new Wizard();
        w.Choose(OperateType.GetMac);
        var page = w.Page<UCCopyMac>("ucCopyMac");
        Assert.True(page.IsVisible);
        Assert.Equal("拷  贝", w.Next.Content);

        // Single also checks that the page has exactly one button; it is clicked before MacAddress
        // is read.
        w.Click(page.GetLogicalDescendants().OfType<Button>().Single());
        var mac = ((UCCopyMacModel)page.DataContext!).MacAddress;
        // The machine code is a real card's address, not the loopback's zeros; cards that are up come first.
        var card = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
            .OrderByDescending(n => n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
            .Select(n => BitConverter.ToString(n.GetPhysicalAddress().GetAddressBytes()))
            .FirstOrDefault(a => a.Length > 0) ?? string.Empty;
        // BitConverter.ToString writes bytes as hyphen-separated hex, e.g. bytes 0, 26, 43 give
        // 00-1A-2B. A card without an address gives an empty string, which FirstOrDefault skips,
        // and with no card both sides are empty.
        Assert.Equal(card, mac);

        w.Click(w.Next);
        Dispatcher.UIThread.RunJobs();
        // Clicking Next on this page is expected to put the shown address on the window's
        // clipboard.
        Assert.Equal(mac, TopLevel.GetTopLevel(w.View)!.Clipboard!.GetTextAsync().Result);
    }

    [AvaloniaFact]
    public void The_server_address_typed_part_by_part_is_kept_and_set_when_whole()
    {
        var w = new Wizard();
        w.Choose(OperateType.ConfigServer);
        var page = w.Page<UCConfigServer>("ucConfigServer");
        // The IPv4Box is made of TextBoxes, taken in logical order as the four octets.
        var parts = page.FindControl<Ursa.Controls.IPv4Box>("txtIP")!.GetLogicalDescendants().OfType<TextBox>().ToList();
        var port = page.FindControl<TextBox>("txtPort")!;
        string[] typed = { "127", "0", "0", "1" };
        for (int i = 0; i < 4; i++)
        {
            parts[i].Focus();
            parts[i].Text = typed[i];
            // Focus moves to the port after each part, and the assertion checks that earlier parts
            // keep their text once later ones are typed.
            port.Focus();
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(typed[..(i + 1)], parts.Take(i + 1).Select(p => p.Text));
        }
        Assert.Equal(IPAddress.Loopback, ((UCConfigServerModel)page.DataContext!).IpAddress);
    }

    [AvaloniaFact]
    public async Task A_licence_server_that_does_not_answer_is_refused_and_nothing_is_saved()
    {
        var w = new Wizard();
        w.Choose(OperateType.ConfigServer);
        var model = (UCConfigServerModel)w.Page<UCConfigServer>("ucConfigServer").DataContext!;

        // With no address set, Next only shows a message.
        w.Click(w.Next);
        Assert.Equal("请输入IP地址", await w.MessageAsync());

        model.IpAddress = IPAddress.Loopback;
        // Text that is not a number is refused as a port.
        model.Port = "port";
        w.Click(w.Next);
        Assert.Equal("请输入正确的端口", await w.MessageAsync());

        // A port that was free a moment ago: no licence server listens there.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        model.Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
        // Stopped at once, so the port is closed and the connection attempt fails.
        listener.Stop();
        w.Click(w.Next);
        Assert.StartsWith("配置license服务器失败", await w.MessageAsync());

        // The failure must leave no settings file in the sandbox and keep the wizard open.
        Assert.False(File.Exists(Sandbox.ConfigFile));
        Assert.True(w.Window.IsVisible);
    }

    [AvaloniaFact]
    public async Task A_licence_file_that_does_not_check_out_is_refused_and_not_copied()
    {
        var w = new Wizard();
        w.Choose(OperateType.ImportLic);
        var lic = Path.Combine(Sandbox.Home, "bad.lic");
        // Written inside the sandbox so the wizard reads a licence file the test controls, whose
        // code is not expected to check out.
        File.WriteAllLines(lic, new[]
        {
            "AuthFileID: test",
            "AuthMac: 00-00-00-00-00-00",
            "AuthProduct: Product",
            "AuthStart: 2000-01-01",
            "AuthStop: 2000-01-02",
            "AuthNum: 1",
            "AuthCode: none",
        });
        ((UCImportLicModel)w.Page<UCImportLic>("ucImportLic").DataContext!).Path = lic;

        w.Click(w.Next);
        Assert.StartsWith("导入license文件无效", await w.MessageAsync());
        // A refused licence must not appear as license.lic in the application folder.
        Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.lic")));
    }
}
