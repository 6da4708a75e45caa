/*
 * Checks that each opened document gets its own task pane whose page loads the pane URL and
 * exposes the add-in helper as the host object addInHelper. Closing a document disposes its pane
 * and leaves the other document's pane active.
 */
using System.Linq;
using BrameTec.AddIn;
using Xunit;

namespace BrameTec.Tests
{
    public class LoadTests : Session
    {
        [Fact]
        public void OpeningADocumentGivesItAPaneWhosePageHoldsAnAddInHelperAndClosingRemovesIt()
        {
            Open("One.", "Two.", "Three.");
            var pane = AddIn.ActiveTaskPane;
            var page = PanePage;

            Assert.IsType<AddInHelper>(page.HostObjects["addInHelper"]);
            Assert.StartsWith("https://word-vsto.textcheck.example/index.html", page.Source);
            Assert.True(AddIn.IsBrowserEnviromentLoaded);
            Assert.Equal("1.2.31", AddIn.VSTOVersion);

            // Once the only document is closed, its pane loses its window, its control is
            // disposed, ActiveTaskPane becomes null, and the host prints no pane.
            var printed = Run("close");

            Assert.Null(pane.Window);
            Assert.True(pane.Control.IsDisposed);
            Assert.Null(AddIn.ActiveTaskPane);
            Assert.Contains("no pane", printed);
        }

        [Fact]
        public void EachDocumentHasItsOwnPaneAndClosingOneKeepsTheOther()
        {
            Open("First document.");
            var first = AddIn.ActiveTaskPane;
            Open("Second document.");
            var second = AddIn.ActiveTaskPane;

            Assert.NotSame(first, second);
            // Close acts on the active document, the second one, so the first pane comes back as
            // active.
            Run("close");

            Assert.Same(first, AddIn.ActiveTaskPane);
            Assert.NotNull(first.Window);
            Assert.True(second.Control.IsDisposed);
        }
    }
}
