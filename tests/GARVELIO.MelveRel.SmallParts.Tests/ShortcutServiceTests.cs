/*
 * Tests the key binding library, which is driven through static members of
 * KeyBindingLibraryInitializer. Initialize loads bindings from a JSON file. OnKeyDown publishes a
 * KeyPressedEvent naming the bound command when the binding's region is Global or the
 * RegionManager's current region. KeyBindingsViewModel filters the bindings by its search text.
 */
using Avalonia.Input;
using GARVELIO.MelveRel.ShortcutService;
using GARVELIO.MelveRel.ShortcutService.Models;
using GARVELIO.MelveRel.ShortcutService.ViewModels;
using Xunit;

namespace GARVELIO.MelveRel.SmallParts.Tests;

public class ShortcutServiceTests
{
    private static string WriteKeyJson()
    {
        // Each call writes a fresh file, so one test never reads bindings written by another.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        File.WriteAllText(path, """
            [
              { "Command": "保存工程", "Key": "Ctrl+S", "Region": "Global" },
              { "Command": "复制", "Key": "Ctrl+C", "Region": "HomePage" },
              { "Command": "全选", "Key": "Ctrl+A", "Region": "DiagramDesignView" }
            ]
            """);
        return path;
    }

    [Fact]
    public void KeyDown_PublishesBoundCommands_OfGlobalAndCurrentRegionOnly()
    {
        KeyBindingLibraryInitializer.Initialize(WriteKeyJson());
        var published = new List<string>();
        KeyBindingLibraryInitializer.EventAggregator.Subscribe<KeyPressedEvent>(e => published.Add(e.CommandName));

        KeyBindingLibraryInitializer.RegionManager.CurrentRegion = RegionType.HomePage;
        KeyBindingLibraryInitializer.OnKeyDown(new KeyEventArgs { Key = Key.S, KeyModifiers = KeyModifiers.Control });
        KeyBindingLibraryInitializer.OnKeyDown(new KeyEventArgs { Key = Key.C, KeyModifiers = KeyModifiers.Control });
        // Ctrl+A is bound only in DiagramDesignView, so it is ignored while HomePage is current.
        KeyBindingLibraryInitializer.OnKeyDown(new KeyEventArgs { Key = Key.A, KeyModifiers = KeyModifiers.Control });
        // Ctrl pressed alone matches no binding and publishes nothing.
        KeyBindingLibraryInitializer.OnKeyDown(new KeyEventArgs { Key = Key.LeftCtrl, KeyModifiers = KeyModifiers.Control });

        Assert.Equal(new[] { "保存工程", "复制" }, published);
    }

    [Fact]
    public void Search_QuotedTextMatchesKeyExactly_PlainTextMatchesCommand()
    {
        KeyBindingLibraryInitializer.Initialize(WriteKeyJson());
        var vm = new KeyBindingsViewModel();

        // Quotes make the search match the Key text exactly rather than the command name.
        vm.SearchText = "\"Ctrl+C\"";
        Assert.Equal(new[] { "复制" }, vm.KeyEntities.OfType<KeyEntity>().Select(k => k.Command));

        vm.SearchText = "工程";
        Assert.Equal(new[] { "保存工程" }, vm.KeyEntities.OfType<KeyEntity>().Select(k => k.Command));
    }
}
