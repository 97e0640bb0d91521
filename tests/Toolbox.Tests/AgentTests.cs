using System.Windows.Input;
using Agent;
using Xunit;

namespace Toolbox.Tests
{
    // Most agent rules sit in classes that hold WPF images (ToolInfo) or reach App, a WPF Application,
    // which Mono cannot load; these are the ones that run here.
    public class AgentTests
    {
        [Fact]
        public void ShortcutsStoreReadsAndWritesTheJsonForm()
        {
            var list = Shortcuts.load("[{\"K\":44,\"M\":6,\"T\":\"CaptureArea\"},{\"K\":45,\"T\":\"TelneMex\"},{\"M\":2,\"T\":\"NoKey\"},{\"K\":46}]");
            Assert.Equal(2, list.Count);
            Assert.Equal("CaptureArea", list[0].toolID);
            Assert.Equal(Key.A, list[0].key);
            Assert.Equal(ModifierKeys.Control | ModifierKeys.Shift, list[0].modifier);
            Assert.Equal(ModifierKeys.None, list[1].modifier);
            Assert.Equal(-1, list[0].id);

            var again = Shortcuts.load(Shortcuts.serialize(list));
            Assert.Equal(list[0].key, again[0].key);
            Assert.Equal(list[0].modifier, again[0].modifier);
            Assert.Equal(list[1].toolID, again[1].toolID);

            Assert.Empty(Shortcuts.load("not json"));
            Assert.Empty(Shortcuts.load(null));
        }

        [Fact]
        public void HotKeyTextListsModifiersThenKey()
        {
            Assert.Equal("Ctrl + Alt + Shift + F5", Shortcut.getHotKeyString(ModifierKeys.Control | ModifierKeys.Alt | ModifierKeys.Shift, Key.F5));
            Assert.Equal("Ctrl + Win", Shortcut.getHotKeyString(ModifierKeys.Control | ModifierKeys.Windows, Key.None));
        }
    }
}
