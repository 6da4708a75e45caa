/*
 * Calls the host-object methods the page uses for the version, metrics, the log file, the error
 * dialog and the document cache. Each test opens a document first so that the pane and its page
 * exist.
 */
using System;
using System.IO;
using Xunit;

namespace BrameTec.Tests
{
    public class PageServiceTests : Session
    {
        [Fact]
        public void ThePageGetsTheVersionSendsMetricsAndWritesTheLog()
        {
            Open("Some text.");

            Assert.Equal("1.2.31", Page("GetVSTOVersion"));
            Assert.Contains("sendMetric(\"open_guide\", \"{\\\"from\\\": \\\"page\\\"}\", \"{}\");", Scripts(Run("page SendMetric \"open_guide\" \"{\\\"from\\\": \\\"page\\\"}\"")));
            // A fresh GUID makes the line unique, so finding it shows this run wrote it.
            var line = "log line " + Guid.NewGuid();
            Run("page LogFile \"" + line + "\"");

            var log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Soltarex", "Logs", "soltarex.log");
            // FileShare.ReadWrite lets the read succeed even if the log is open elsewhere for
            // writing.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.Contains(line, reader.ReadToEnd());
            }
        }

        [Fact]
        public void UnexpectedErrorShowsItsMessage()
        {
            Open("Some text.");

            Assert.Contains("An unexpected error has occurred. Please contact us at help@textcheck.example.", Run("page UnexpectedError"));
            Run("press OK");
        }

        [Fact]
        public void TheCacheStoresNothingAndReadingItRemovesAStoredPart()
        {
            var document = Open("Some text.");
            // One suggestions-cache part is stored before the calls. SetUserChoicesCache stores
            // nothing, and both getters answer {}.
            document.CustomXMLParts.Add("<cache xmlns=\"urn:soltarex-cache:Suggestions\">{\"a\": 1}</cache>");

            Run("page SetUserChoicesCache \"{\\\"b\\\": 2}\"");
            Assert.Equal("{}", Page("GetUserChoicesCache"));
            Assert.Equal("{}", Page("GetSuggestionsCache"));

            // Reading the suggestions cache removed the single stored part.
            Assert.Equal(0, document.CustomXMLParts.Count);
            // With two parts in that namespace, the read removes neither and still answers {}.
            document.CustomXMLParts.Add("<cache xmlns=\"urn:soltarex-cache:Suggestions\"/>");
            document.CustomXMLParts.Add("<cache xmlns=\"urn:soltarex-cache:Suggestions\"/>");
            Assert.Equal("{}", Page("GetSuggestionsCache"));
            Assert.Equal(2, document.CustomXMLParts.Count);
        }
    }
}
