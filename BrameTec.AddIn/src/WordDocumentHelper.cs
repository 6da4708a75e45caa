using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using Newtonsoft.Json;
namespace BrameTec.AddIn
{
    public class WordDocumentHelper
    {
        public Microsoft.Office.Interop.Word.Document Document { get; set; }
        private List<Paragraph> paragraphs;
        private List<SuggestionContext> suggestionContexts;
        private TrackChangesConfig originalTrackChangesConfig;
        private UserInfo originalUserInfo;
        private bool IsReadOnly;
        private struct UserInfo
        {
            public string Username { get; set; }
            public string UserInitials { get; set; }
            public bool UseLocalUser { get; set; }
        }
        private struct TrackChangesConfig
        {

            public bool TrackRevisions { get; set; }
            public bool ShowInsertionsAndDeletions { get; set; }
            public bool ShowRevisionsAndComments { get; set; }
            public bool RevisionsBalloonShowConnectingLines { get; set; }
            public Microsoft.Office.Interop.Word.WdRevisionsMode MarkupMode { get; set; }
            public Microsoft.Office.Interop.Word.WdRevisionsMode RevisionsMode { get; set; }
            public Microsoft.Office.Interop.Word.WdRevisionsView RevisionsView { get; set; }

        }
        public WordDocumentHelper(Microsoft.Office.Interop.Word.Document wordDocument)
        {
            this.Document = wordDocument;
            this.paragraphs = new List<Paragraph>();
            this.suggestionContexts = new List<SuggestionContext>();

            // Retrieve info about read only
            this.IsReadOnly = (wordDocument.ReadOnly || wordDocument.ProtectionType != Microsoft.Office.Interop.Word.WdProtectionType.wdNoProtection) ;

            // Save user info and trackchanges config only if document allows editing
            if (!IsReadOnly) {
                SaveUserInfo();
                SaveTrackChangesConfig();
            }
        }

        /// <summary>
        /// Removes char code 002 from paragraph text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private string NormalizeText(string text)
        {
            // Strips every U+0002 character, which Word places in range text for footnote
            // reference marks.
            return Regex.Replace(text, "\u0002", string.Empty);
        }
        /// <summary>
        /// Document position of an offset in the normalized text of a range: the footnote marks
        /// that NormalizeText strips before that offset are counted back in.
        /// </summary>
        private int DocumentPosition(Microsoft.Office.Interop.Word.Range range, int normalizedOffset)
        {
            string text = range.Text;
            int offset = 0;
            for (int kept = 0; kept < normalizedOffset; offset++)
            {
                if (text[offset] != '\u0002')
                {
                    kept++;
                }
            }
            return range.Start + offset;
        }
        #region Selection text handling
        public Microsoft.Office.Interop.Word.Paragraphs GetSelectedTextParagraphs()
        {
            Microsoft.Office.Interop.Word.Paragraphs selectedParagraphs = null;
            Microsoft.Office.Interop.Word.Selection selection = Globals.ThisAddIn.Application.Selection;

            // Returns null unless the selection exists, has a range and is active.
            if (selection != null && selection.Range != null && selection.Active)
            {
                selectedParagraphs = selection.Paragraphs;
            }
            return selectedParagraphs;

        }
        public Microsoft.Office.Interop.Word.Selection GetSelectedText()
        {
            Microsoft.Office.Interop.Word.Selection selectedText = null;
            Microsoft.Office.Interop.Word.Selection selection = Globals.ThisAddIn.Application.Selection;

            if (selection != null && selection.Range != null && selection.Active)
            {
                selectedText = selection;
            }
            return selectedText;
        }

        /// <summary>
        /// Gets all paragraph object
        /// </summary>
        /// <returns></returns>
        public Microsoft.Office.Interop.Word.Paragraphs GetWholeTextParagraphs()
        {
            Microsoft.Office.Interop.Word.Paragraphs allParagraphs = null;
            if (Document != null && Document.Paragraphs != null)
            {
                allParagraphs = Document.Paragraphs;
            }

            return allParagraphs;
        }
        public void InsertSentenceFromSentencePalette(string sentence)
        {
            Microsoft.Office.Interop.Word.Selection selection = Globals.ThisAddIn.Application.Selection;
            if (selection != null && selection.Range != null && selection.Active)
            {
                // Inserts at a collapsed range at the selection end, so the selected text is kept.
                // The new sentence is then selected.
                Microsoft.Office.Interop.Word.Range newSentence = Document.Range(selection.Range.End, selection.Range.End);
                newSentence.Text = sentence;
                newSentence.Select();
            }
        }
        #endregion Selection text handling

        #region Document handling

        /// <summary>
        /// Asks for one  paragraph
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string GetParagraph(int index)
        {
            string serializedParagraphs = "[]";
            // Refreshing paragraphs drops all earlier paragraph and context uuids, so callers must
            // search again afterwards.
            this.paragraphs.Clear();
            this.suggestionContexts.Clear();

            // Returns "[]" when the index is not that of a paragraph; Word counts them from 1.
            if(!(index >= 1 && index <= Document.Paragraphs.Count)){
                return serializedParagraphs;
            }

            Microsoft.Office.Interop.Word.Paragraph wordParagraph = this.Document.Paragraphs[index];
            if (wordParagraph != null)
            {
                var serializerOptions = new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii };

                string text = wordParagraph.Range.Text;
                // A paragraph holding only its paragraph mark has length 1 and is skipped, so
                // empty paragraphs never reach the JSON.
                if (text.Length > 1)
                {
                    string normalizedText = NormalizeText(text);
                    this.paragraphs.Add(new Paragraph(wordParagraph.Range, normalizedText));
                    serializedParagraphs = JsonConvert.SerializeObject(this.paragraphs, Formatting.None, serializerOptions);
                }
            }

            return serializedParagraphs;
        }
        /// <summary>
        /// Asks for all paragraphs
        /// </summary>
        /// <param name="selected">Determines is it should return all paragraphs, or only those selected</param>
        /// <returns></returns>
        public string GetParagraphs(bool selected)
        {
            string serializedParagraphs = "[]";
            this.paragraphs.Clear();
            this.suggestionContexts.Clear();

            // Hide all current revisions in document so that not to
            // come messed by them
            DisableShowRevisions();

            Microsoft.Office.Interop.Word.Paragraphs wordParagraphs;
            if (selected)
            {
                wordParagraphs = this.GetSelectedTextParagraphs();

            }
            else
            {
                wordParagraphs = this.GetWholeTextParagraphs();
            }
            if (wordParagraphs != null)
            {
                var serializerOptions = new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii };

                foreach (Microsoft.Office.Interop.Word.Paragraph wordParagraph in wordParagraphs)
                {
                    string text = wordParagraph.Range.Text;

                    if (text.Length > 1)
                    {
                        string normalizedText = NormalizeText(text);
                        this.paragraphs.Add(new Paragraph(wordParagraph.Range, normalizedText));
                    }
                }
                // With an active selection that yields no non-empty paragraphs this still
                // serializes an empty list as "[]".
                serializedParagraphs = JsonConvert.SerializeObject(this.paragraphs, Formatting.None, serializerOptions);
            }
            // Restore to the original state the current showing revisions.
            RestoreShowRevision();
            return serializedParagraphs;

        }

        public string SearchSuggestionContextInParagraph(string uuid, string sentence, string suggestionContext)
        {
            string response = "";

            Paragraph paragraph = paragraphs
                .Where((paragraph) => paragraph.uuid == uuid)
                .FirstOrDefault();

            if (paragraph == null)
            {
                return response;
            }

            // Creates a range just with the paragraph object
            Microsoft.Office.Interop.Word.Range paragraphRange;
            paragraphRange = this.Document.Range(paragraph.range.Start, paragraph.range.End);

            paragraphRange.Find.ClearFormatting();
            Object findText = suggestionContext;
            Object missing = Type.Missing;
            // The second positional argument of Find.Execute is MatchCase, so this search is
            // case-sensitive. All other options are left at Word's defaults.
            Object matchCase = true;

            // it should not use wdFindContinue cause it is trigged with too permissive attributes

            // IN - Search and select range of first occurrence of string within range of the paragraph
            if (paragraphRange.Find.Execute(ref findText, ref matchCase, ref missing, ref missing,
                ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                ref missing, ref missing, ref missing, ref missing, ref missing))
            {
                SuggestionContext newSuggestionContext = new SuggestionContext(paragraphRange);
                this.suggestionContexts.Add(newSuggestionContext);
                response = newSuggestionContext.uuid;
            }
            // OUT - Go to find footnotes that contains the suggestion
            else
            {
                bool found = false;
                int suggestionPosition = 0;

                // The footnote fallback runs only when the plain search fails and the paragraph
                // has footnotes. Otherwise an empty uuid is returned.
                if (paragraphRange.Footnotes.Count > 0)
                {
                    //Gets the footnotes inside the paragraph range
                    string normalizedText = NormalizeText(paragraphRange.Text);

                    var footnotesInParagraph = new List<Microsoft.Office.Interop.Word.Footnote>();
                    foreach (Microsoft.Office.Interop.Word.Footnote footnote in paragraphRange.Footnotes)
                    {
                        // Keeps only footnotes whose reference mark starts inside the paragraph's
                        // stored bounds, inclusive at both ends.
                        if (footnote.Reference.Start >= paragraph.range.Start && footnote.Reference.Start <= paragraph.range.End)
                        {
                            footnotesInParagraph.Add(footnote);
                        }
                    }

                    // use recursively the first occurence of the suggestion to see if it's located near the footnote position
                    if (footnotesInParagraph.Count > 0)
                    {
                        // Scans every occurrence of the context in the paragraph text, moving one
                        // character past a miss, until an occurrence has one of the paragraph's
                        // footnote references between its start and its end. Offsets in the
                        // normalized text are turned into document positions, counting the marks
                        // before them, to compare with footnote positions.
                        while ((suggestionPosition = normalizedText.IndexOf(suggestionContext, suggestionPosition)) != -1 && !found)
                        {
                            found = false;
                            foreach (Microsoft.Office.Interop.Word.Footnote footnote in footnotesInParagraph)
                            {
                                found = (footnote.Reference.Start >= DocumentPosition(paragraphRange, suggestionPosition)) &&
                                    (footnote.Reference.Start <= DocumentPosition(paragraphRange, suggestionPosition) + suggestionContext.Length);
                                // if it is found should not continue with next footnotes
                                if (found)
                                {
                                    break;
                                }
                            }
                            // If found should not continue with this search logic
                            if (!found)
                            {
                                suggestionPosition++;
                            }
                        }
                    }
                }
                if (found)
                {// If suggestion found near foonote should create suggestion context
                    // The range runs one character past the context length. For example, with
                    // paragraph start 100, position 10 and a context of 20 characters, the range
                    // is 110 to 131 when no footnote mark comes before it.
                    Microsoft.Office.Interop.Word.Range newSuggestionContextRange = Document.Range(DocumentPosition(paragraphRange, suggestionPosition), DocumentPosition(paragraphRange, suggestionPosition) + suggestionContext.Length + 1);
                    SuggestionContext newSuggestionContext = new SuggestionContext(newSuggestionContextRange);
                    this.suggestionContexts.Add(newSuggestionContext);
                    response = newSuggestionContext.uuid;
                }
            }
            return response;
        }

        /// <summary>
        /// This method tries to search sentence first in its paragraph range. If no results found, it searches in footnotes inside paragraph range.
        /// </summary>
        /// <param name="uuid">Stored uuid of paragraph range</param>
        /// <param name="sentence">Sentence to search in paragraph range</param>
        public void SearchSentenceInParagraph(string uuid, string sentence)
        {
            // The uuid must come from the latest GetParagraph or GetParagraphs call, because both
            // clear the stored list; an unknown or stale uuid makes this a no-op.
            Paragraph paragraph = this.paragraphs.Where(paragraph => paragraph.uuid == uuid).FirstOrDefault<Paragraph>();

            if (paragraph == null)
            {
                return;
            }

            // Creates a range just with the paragraph object
            Microsoft.Office.Interop.Word.Range paragraphRange;
            Microsoft.Office.Interop.Word.Find finder;
            paragraphRange = this.Document.Range(paragraph.range.Start, paragraph.range.End);
            finder = paragraphRange.Find;

            finder.ClearFormatting();
            // Word's Find text is limited to 255 characters, so longer sentences are cut to their
            // first 254 characters and only that prefix is searched.
            if (sentence.Length >= 255)
            {
                sentence = sentence.Substring(0, 254);
            }
            Object findText = sentence;
            Object missing = Type.Missing;
            Object matchWholeWord = true;
            Object matchCase = true;

            // By position these arguments set MatchCase and MatchWholeWord to true. On a hit the
            // range shrinks to the match, which is then selected.
            if (paragraphRange.Find.Execute(ref findText, ref matchCase, ref matchWholeWord, ref missing,
                ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                ref missing, ref missing, ref missing, ref missing, ref missing ))
            {
                paragraphRange.Select();
            }
            // OUT - Go to find footnotes that contains the suggestion
            else
            {
                bool found = false;
                int suggestionPosition = 0;
                if (paragraphRange.Footnotes.Count > 0)
                {

                    // Gets the footnotes inside the paragraph range
                    string normalizedText = NormalizeText(paragraphRange.Text);

                    var footnotesInParagraph = new List<Microsoft.Office.Interop.Word.Footnote>();
                    foreach (Microsoft.Office.Interop.Word.Footnote footnote in paragraphRange.Footnotes)
                    {
                        if (footnote.Reference.Start >= paragraph.range.Start && footnote.Reference.Start <= paragraph.range.End)
                        {
                            footnotesInParagraph.Add(footnote);
                        }
                    }

                    //use recursively the first occurence of the suggestion to see if it's located near the footnote position
                    if (footnotesInParagraph.Count > 0)
                    {
                        while ((suggestionPosition = normalizedText.IndexOf(sentence, suggestionPosition)) != -1 && !found)
                        {
                            found = false;
                            foreach (Microsoft.Office.Interop.Word.Footnote footnote in footnotesInParagraph)
                            {
                                found = (footnote.Reference.Start >= DocumentPosition(paragraphRange, suggestionPosition)) &&
                                    (footnote.Reference.Start <= DocumentPosition(paragraphRange, suggestionPosition) + sentence.Length);
                                // If found should not continue with next footnotes
                                if (found)
                                {
                                    break;
                                }
                            }
                            //If found should not continue with this search logic
                            if (!found)
                            {
                                suggestionPosition++;
                            }
                        }
                    }
                }
                //If suggestion found near foonote should select it inside footnote range
                if (found)
                {
                    // Selects the occurrence plus one extra character, mirroring the range used
                    // for suggestion contexts.
                    Microsoft.Office.Interop.Word.Range sentenceRange = Document.Range(DocumentPosition(paragraphRange, suggestionPosition), DocumentPosition(paragraphRange, suggestionPosition) + sentence.Length + 1);
                    sentenceRange.Select();
                }
            }
        }


        /// <summary>
        /// Searches and selects sugestion word in range context (under-over/full sentence sugestion)
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="word"></param>
        public void SearchSuggestionInContext(string uuid, string word)
        {
            // The uuid must come from SearchSuggestionContextInParagraph since the last paragraph
            // refresh, which clears stored contexts; an unknown or stale uuid makes this a no-op.
            SuggestionContext context = this.suggestionContexts.Where(context => context.uuid == uuid).FirstOrDefault<SuggestionContext>();

            if (context == null)
            {
                return;
            }
            // Creates a range just with the context object
            Microsoft.Office.Interop.Word.Range wordRange;
            Microsoft.Office.Interop.Word.Find finder;
            wordRange = this.Document.Range(context.range.Start, context.range.End);
            finder = wordRange.Find;

            finder.ClearFormatting();
            Object findText = word;
            Object missing = Type.Missing;
            Object matchWholeWord = true;
            Object matchCase = true;

            // Case-sensitive, whole-word search limited to the context range. When the word is
            // absent nothing is selected.
            if (wordRange.Find.Execute(ref findText, ref matchCase, ref matchWholeWord, ref missing,
                ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                ref missing, ref missing, ref missing, ref missing, ref missing))
            {
                wordRange.Select();
            }
        }


        /// <summary>
        /// Replaces one text by other one that comes from Soltarex suggestion
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="target"></param>
        /// <param name="word"></param>
        /// <param name="withTrackChanges"></param>
        public void ReplaceText(string uuid, string target, string word, bool withTrackChanges = false)
        {
            // An unknown or stale uuid makes this a no-op.
            SuggestionContext context = this.suggestionContexts.Where(context => context.uuid == uuid).FirstOrDefault<SuggestionContext>();

            if (context == null)
            {
                return;
            }
            // Creates a range just with the context object
            Microsoft.Office.Interop.Word.Range contextRange;
            contextRange = this.Document.Range(context.range.Start, context.range.End);
            contextRange.Find.ClearFormatting();
            contextRange.Find.Replacement.ClearFormatting();
            Object findText = target;
            Object missing = Type.Missing;
            Object matchWholeWord = true;
            Object matchCase = true;
            Object replaceText = word;
            // A value of 1 is wdReplaceOne; left out, Word replaces nothing.
            Object replaceOne = 1;

            // We prepare to replace the username in track changes sentences
            if (withTrackChanges)
            {
                // The author name is swapped just before the Find/Replace so that a tracked
                // revision is attributed to "Soltarex". It is put back right after the edit, even
                // when the edit throws.
                ReplaceUsernameBySoltarex();
            }

            // The tenth argument is ReplaceWith and the eleventh Replace. MatchCase and
            // MatchWholeWord are both true, and the search stays inside the context range.
            try
            {
                if (contextRange.Find.Execute(ref findText, ref matchCase, ref matchWholeWord, ref missing, ref missing, ref missing, ref missing, ref missing,
                     ref missing, ref replaceText, ref replaceOne, ref missing, ref missing, ref missing, ref missing))
                {
                    contextRange.Select();
                }
            }
            finally
            {
                // We restore the username in track changes sentences
                if (withTrackChanges)
                {
                    RestoreUsername();
                }
            }
        }

        /// <summary>
        /// Replacing text the previously selected text with the given match.
        /// OBS: If the selection is not in the same room as the data layer this may not work.
        /// </summary>
        /// <param name="originalText">Selected sentence that was pushed by the MainController.</param>
        /// <param name="newText">Sentence that has to replace the originalText.</param>
        public bool ReplaceSelectedText(string originalText, string newText)
        {
            bool response = false;
            Microsoft.Office.Interop.Word.Range wordRange = null;
            Microsoft.Office.Interop.Word.Selection selection = this.GetSelectedText();
            if (selection != null)
            {
                // We need to add 1 to the end, as the end seems not to be inclusive sometimes.
                wordRange = Document.Range(selection.Range.Start, selection.Range.End + 1);
            }

            if (wordRange != null)
            {
                wordRange.Find.ClearFormatting();
                wordRange.Find.Replacement.ClearFormatting();
                // Both texts are trimmed, so leading and trailing whitespace in the selection
                // never takes part in the match.
                Object findText = originalText.Trim();
                Object replaceText = newText.Trim();
                Object matchCase = true;
                // A value of 1 is wdReplaceOne, so only the first occurrence in the range is
                // replaced.
                Object replaceOne = 1;
                var missing = Type.Missing;
                // The specified property 'Find' cannot be set at the end of a range. - https://stackoverflow.com/a/1817628
                if (wordRange.Find.Execute(ref findText, ref matchCase, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref replaceText, ref replaceOne, ref missing, ref missing, ref missing, ref missing))
                {
                    if (wordRange.Find.Found)
                    {
                        wordRange.Select();
                        response = true;
                    }
                } else
                {
                    response = false;
                }
            }
            return response;
        }
        #endregion Document handling

        #region User handling
        private void SaveUserInfo()
        {
            // Saves original user's info
            this.originalUserInfo.Username = Globals.ThisAddIn.Application.UserName;
            this.originalUserInfo.UserInitials = Globals.ThisAddIn.Application.UserInitials;
            this.originalUserInfo.UseLocalUser = Globals.ThisAddIn.Application.Options.UseLocalUserInfo;
        }
        public void ReplaceUsernameBySoltarex()
        {
            // Sets both name and initials to the tool's name. UseLocalUserInfo set to true makes
            // Word use these values instead of the signed-in account's.
            Globals.ThisAddIn.Application.UserName = "Soltarex";
            Globals.ThisAddIn.Application.UserInitials = "Soltarex";
            Globals.ThisAddIn.Application.Options.UseLocalUserInfo = true;
        }
        public void RestoreUsername()
        {
            Globals.ThisAddIn.Application.UserName = originalUserInfo.Username;
            Globals.ThisAddIn.Application.UserInitials = originalUserInfo.UserInitials;
            Globals.ThisAddIn.Application.Options.UseLocalUserInfo = originalUserInfo.UseLocalUser;
        }
        #endregion User handling

        #region Track changes handling
        /// <summary>
        /// Records document tracking and the active window's markup view so that later calls can
        /// put them back.
        /// </summary>
        public void SaveTrackChangesConfig()
        {
            // if the document is in readonly mode it is just stopped the mode for saving the track changes.
            if (this.IsReadOnly)
            {
                return;
            }
            this.originalTrackChangesConfig.TrackRevisions = Document.TrackRevisions;

            Microsoft.Office.Interop.Word.View view = Globals.ThisAddIn.Application.ActiveWindow.View;

            this.originalTrackChangesConfig.ShowInsertionsAndDeletions = view.ShowInsertionsAndDeletions;
            this.originalTrackChangesConfig.ShowRevisionsAndComments = view.ShowRevisionsAndComments;
            this.originalTrackChangesConfig.RevisionsBalloonShowConnectingLines = view.RevisionsBalloonShowConnectingLines;
            this.originalTrackChangesConfig.RevisionsMode = view.RevisionsMode;
            this.originalTrackChangesConfig.MarkupMode = view.MarkupMode;
            this.originalTrackChangesConfig.RevisionsView = view.RevisionsView;
        }

        /// <summary>
        /// Enables track changes feature to save each new editing suggestion done by Soltarex.
        /// </summary>
        public void ActivateTrackChanges()
        {
            this.Document.TrackRevisions = true;
        }

        /// <summary>
        /// Returns TrackRevisions to the value saved at construction.
        /// </summary>
        public void RestoreTrackChangesEnable()
        {
            this.Document.TrackRevisions = this.originalTrackChangesConfig.TrackRevisions;
        }

        /// <summary>
        /// Shows the final view without inline markup, so Range.Text returns the text without
        /// visible revisions.
        /// </summary>
        public void DisableShowRevisions()
        {
            Microsoft.Office.Interop.Word.View view = Globals.ThisAddIn.Application.ActiveWindow.View;

            view.ShowInsertionsAndDeletions = false;
            view.ShowRevisionsAndComments = false;
            view.RevisionsBalloonShowConnectingLines = false;
            view.RevisionsMode = Microsoft.Office.Interop.Word.WdRevisionsMode.wdInLineRevisions;
            view.MarkupMode = Microsoft.Office.Interop.Word.WdRevisionsMode.wdInLineRevisions;
            view.RevisionsView = Microsoft.Office.Interop.Word.WdRevisionsView.wdRevisionsViewFinal;
        }

        public void RestoreShowRevision()
        {
            Microsoft.Office.Interop.Word.View view = Globals.ThisAddIn.Application.ActiveWindow.View;

            view.ShowInsertionsAndDeletions = this.originalTrackChangesConfig.ShowInsertionsAndDeletions;
            view.ShowRevisionsAndComments = this.originalTrackChangesConfig.ShowRevisionsAndComments;
            view.RevisionsBalloonShowConnectingLines = this.originalTrackChangesConfig.RevisionsBalloonShowConnectingLines;
            view.RevisionsMode = this.originalTrackChangesConfig.RevisionsMode;
            view.MarkupMode = this.originalTrackChangesConfig.MarkupMode;
            view.RevisionsView = this.originalTrackChangesConfig.RevisionsView;
        }
        #endregion Track changes handling
    }
}
