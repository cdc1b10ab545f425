/*
 * Checks the state right after start: the tool window is the first tool tab, Default is the chosen
 * style, the x.doc pane is empty, and four IDE events are hooked in a fixed order.
 */
using Xunit;

namespace x.doc.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartCommandHostsTheToolWindowAndHooksItsEvents()
        {
            using (Studio studio = new Studio())
            {
                Assert.Equal("x.doc", studio.Ide.Tools.TabPages[0].Text);
                Assert.Equal("Default", ((System.Windows.Forms.ToolStripComboBox)studio.Button("tscmbStyle")).SelectedItem);
                Assert.Equal("", studio.Output("x.doc"));
                Assert.Equal(new[] { "WindowActivated", "DocumentClosing", "DocumentSaved", "AfterKeyPress" }, studio.Ide.Events.Handlers.Keys);
            }
        }
    }
}
