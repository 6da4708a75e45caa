// Stand-in for Word's object model (Microsoft.Office.Interop.Word). A document is its text, each
// paragraph ending with '\r'; a footnote reference mark is the character U+0002. Ranges are live:
// they move and grow with edits made before or inside them, as Word's do. Only the members that the
// add-in and WordHost call are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public delegate void ApplicationEvents4_DocumentChangeEventHandler();
    public delegate void ApplicationEvents4_WindowActivateEventHandler(Document Doc, Window Wn);

    public enum WdProtectionType { wdNoProtection = -1 }
    public enum WdRevisionsMode { wdBalloonRevisions = 0, wdInLineRevisions = 1 }
    public enum WdRevisionsView { wdRevisionsViewFinal = 0 }
    public enum WdRevisionType { wdRevisionInsert = 1, wdRevisionDelete = 2 }

    public class Application
    {
        private static int lastDocID;

        public event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;
        public event ApplicationEvents4_WindowActivateEventHandler WindowActivate;

        public string UserName { get; set; } = Environment.UserName;
        public string UserInitials { get; set; } = Environment.UserName.Substring(0, 1).ToUpper();
        public Options Options { get; } = new Options();
        private readonly List<Document> documents = new List<Document>();
        public Document ActiveDocument { get; private set; }
        public Window ActiveWindow => ActiveDocument?.ActiveWindow;
        public Selection Selection => ActiveWindow?.Selection;

        /// <summary>Opens a text file, one line a paragraph, and activates its window.</summary>
        public Document Open(string FileName, bool ReadOnly = false)
        {
            // Only plain text is read, one paragraph a line. Unlike Word, which opens its own file
            // formats, this stub parses no document format.
            var text = string.Concat(File.ReadAllLines(FileName).Select(line => line + "\r"));
            var document = new Document(this, Path.GetFileName(FileName), text.Length == 0 ? "\r" : text, ReadOnly, ++lastDocID);
            documents.Add(document);
            document.Activate();
            return document;
        }

        internal void Activate(Document document)
        {
            ActiveDocument = document;
            DocumentChange?.Invoke();
            WindowActivate?.Invoke(document, document.ActiveWindow);
        }

        internal void Close(Document document)
        {
            document.ActiveWindow.Closed = true;
            documents.Remove(document);
            if (ActiveDocument == document)
            {
                ActiveDocument = null;
            }
            DocumentChange?.Invoke();
            if (ActiveDocument == null && documents.Count > 0)
            {
                documents.Last().Activate();
            }
        }
    }

    public class Options
    {
        public bool UseLocalUserInfo { get; set; }
    }

    public class Window
    {
        internal Window(Document document)
        {
            Document = document;
            Selection = new Selection(document.Range(0, 0));
        }

        public Document Document { get; }
        public View View { get; } = new View();
        public Selection Selection { get; internal set; }
        internal bool Closed { get; set; }
    }

    public class View
    {
        public bool ShowInsertionsAndDeletions { get; set; } = true;
        public bool ShowRevisionsAndComments { get; set; } = true;
        public bool RevisionsBalloonShowConnectingLines { get; set; } = true;
        public WdRevisionsMode RevisionsMode { get; set; } = WdRevisionsMode.wdBalloonRevisions;
        public WdRevisionsMode MarkupMode { get; set; } = WdRevisionsMode.wdBalloonRevisions;
        public WdRevisionsView RevisionsView { get; set; } = WdRevisionsView.wdRevisionsViewFinal;
    }

    public class Revision
    {
        internal Revision(string author, WdRevisionType type, string text)
        {
            Author = author;
            Type = type;
            Text = text;
        }

        public string Author { get; }
        public WdRevisionType Type { get; }
        public string Text { get; }
    }

    public class Document
    {
        private readonly List<WeakReference<Range>> ranges = new List<WeakReference<Range>>();

        internal Document(Application application, string name, string text, bool readOnly, int docID)
        {
            Application = application;
            Name = name;
            Text = text;
            ReadOnly = readOnly;
            DocID = docID;
            ActiveWindow = new Window(this);
        }

        internal string Text { get; private set; }
        public Application Application { get; }
        public string Name { get; }
        public bool ReadOnly { get; }
        public int DocID { get; }
        /// <summary>
        /// Every document in this stub reports no protection, and edits are never refused, whereas
        /// Word reports the document's actual protection type.
        /// </summary>
        public WdProtectionType ProtectionType { get; } = WdProtectionType.wdNoProtection;
        public bool TrackRevisions { get; set; }
        public Window ActiveWindow { get; }
        public CustomXMLParts CustomXMLParts { get; } = new CustomXMLParts();
        public List<Revision> Revisions { get; } = new List<Revision>();
        public Range Content => Range(0, Text.Length);
        public Paragraphs Paragraphs => Content.Paragraphs;

        public Range Range(int Start, int End)
        {
            var range = new Range(this, Math.Max(0, Math.Min(Start, Text.Length)), Math.Max(0, Math.Min(End, Text.Length)));
            ranges.Add(new WeakReference<Range>(range));
            return range;
        }

        public void Activate() => Application.Activate(this);

        public void Close() => Application.Close(this);

        /// <summary>
        /// Replaces a range's text. Every other live range follows: positions after the edit shift,
        /// a range holding the edit grows or shrinks with it. The edited range covers the new text.
        /// </summary>
        internal void Replace(Range target, string newText)
        {
            int start = target.Start, end = target.End, delta = newText.Length - (end - start);
            // With TrackRevisions on, the stub logs a deletion and an insertion for each
            // replacement but still removes the old text from Text at once. In Word, a tracked
            // deletion stays in the document as marked text until the revision is accepted.
            if (TrackRevisions)
            {
                if (end > start)
                {
                    Revisions.Add(new Revision(Application.UserName, WdRevisionType.wdRevisionDelete, Text.Substring(start, end - start)));
                }
                if (newText.Length > 0)
                {
                    Revisions.Add(new Revision(Application.UserName, WdRevisionType.wdRevisionInsert, newText));
                }
            }
            Text = Text.Substring(0, start) + newText + Text.Substring(end);
            ranges.RemoveAll(reference => !reference.TryGetTarget(out _));
            foreach (var reference in ranges)
            {
                if (reference.TryGetTarget(out Range range) && range != target)
                {
                    bool collapsed = range.Start == range.End;
                    range.Start = Follow(range.Start, start, end, delta, start == end || range.Start >= end);
                    range.End = Math.Max(range.Start, Follow(range.End, start, end, delta, collapsed && range.End == start));
                }
            }
            target.Start = start;
            target.End = start + newText.Length;
        }

        private static int Follow(int position, int start, int end, int delta, bool moveAtStart)
        {
            if (position < start || (position == start && !moveAtStart))
            {
                return position;
            }
            return position >= end ? position + delta : start + Math.Max(0, (end - start) + delta);
        }

        internal Paragraphs ParagraphsIn(int start, int end)
        {
            var found = new List<Paragraph>();
            int paragraphStart = 0;
            for (int i = 0; i < Text.Length; i++)
            {
                if (Text[i] == '\r' || i == Text.Length - 1)
                {
                    int paragraphEnd = i + 1;
                    bool touched = start == end ? (start >= paragraphStart && start < paragraphEnd) : (paragraphStart < end && paragraphEnd > start);
                    if (touched || (start == end && start == Text.Length && paragraphEnd == Text.Length))
                    {
                        found.Add(new Paragraph(Range(paragraphStart, paragraphEnd)));
                    }
                    paragraphStart = paragraphEnd;
                }
            }
            return new Paragraphs(found);
        }
    }

    public class Range
    {
        private Find find;

        internal Range(Document document, int start, int end)
        {
            Document = document;
            Start = start;
            End = end;
        }

        public Document Document { get; }
        public int Start { get; internal set; }
        public int End { get; internal set; }

        public string Text
        {
            get => Document.Text.Substring(Start, End - Start);
            set => Document.Replace(this, value ?? "");
        }

        public Find Find => find ?? (find = new Find(this));
        public Paragraphs Paragraphs => Document.ParagraphsIn(Start, End);

        public Footnotes Footnotes
        {
            get
            {
                var marks = new List<Footnote>();
                for (int i = Start; i < End; i++)
                {
                    if (Document.Text[i] == '\u0002')
                    {
                        marks.Add(new Footnote(Document.Range(i, i + 1)));
                    }
                }
                return new Footnotes(marks);
            }
        }

        public void Select() => Document.ActiveWindow.Selection = new Selection(Document.Range(Start, End));
    }

    public class Selection
    {
        internal Selection(Range range)
        {
            Range = range;
        }

        public Range Range { get; }
        public string Text => Range.Text;
        public Paragraphs Paragraphs => Range.Paragraphs;
        public bool Active => Range.Document.Application.ActiveWindow == Range.Document.ActiveWindow;
    }

    public class Paragraph
    {
        internal Paragraph(Range range)
        {
            Range = range;
        }

        public Range Range { get; }
    }

    /// <summary>A Word collection: counted, and indexed from 1.</summary>
    public class WordCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items;

        internal WordCollection(List<T> items)
        {
            this.items = items;
        }

        public int Count => items.Count;

        public T this[int Index] => items[Index - 1];

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Paragraphs : WordCollection<Paragraph>
    {
        internal Paragraphs(List<Paragraph> items) : base(items)
        {
        }
    }

    public class Footnote
    {
        internal Footnote(Range reference)
        {
            Reference = reference;
        }

        /// <summary>The reference mark: a 1-character range.</summary>
        public Range Reference { get; }
    }

    public class Footnotes : WordCollection<Footnote>
    {
        internal Footnotes(List<Footnote> items) : base(items)
        {
        }
    }

    public class Replacement
    {
        /// <summary>
        /// Formatting is not modelled in this stub, so this does nothing; in Word it clears the
        /// formatting that the replacement would apply.
        /// </summary>
        public void ClearFormatting()
        {
        }
    }

    /// <summary>
    /// Searches inside its range. On a hit the range becomes the match (or the replacement text)
    /// and Found is set; on a miss the range stays as it was. Like Word, it refuses a FindText or
    /// ReplaceWith longer than 255 characters.
    /// </summary>
    public class Find
    {
        private readonly Range range;

        internal Find(Range range)
        {
            this.range = range;
        }

        public bool Found { get; private set; }
        public Replacement Replacement { get; } = new Replacement();

        /// <summary>
        /// As with Replacement, formatting criteria are not modelled here, so this does nothing; in
        /// Word it clears the formatting that the search looks for.
        /// </summary>
        public void ClearFormatting()
        {
        }

        public bool Execute(ref object FindText, ref object MatchCase, ref object MatchWholeWord, ref object MatchWildcards,
            ref object MatchSoundsLike, ref object MatchAllWordForms, ref object Forward, ref object Wrap, ref object Format,
            ref object ReplaceWith, ref object Replace, ref object MatchKashida, ref object MatchDiacritics,
            ref object MatchAlefHamza, ref object MatchControl)
        {
            // MatchWildcards, MatchSoundsLike, MatchAllWordForms, Forward, Wrap, Format and the
            // remaining match options are ignored. The search always runs forward inside the
            // range, does not wrap, and takes wildcard characters literally, whereas Word honors
            // these arguments.
            var text = (string)FindText;
            if (text.Length > 255 || (ReplaceWith as string)?.Length > 255)
            {
                throw new System.Runtime.InteropServices.COMException("String parameter too long.");
            }
            var comparison = MatchCase is bool matchCase && matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            // As in Word, "whole words only" applies to a single word, not to text with spaces.
            bool wholeWord = MatchWholeWord is bool matchWholeWord && matchWholeWord && !text.Any(char.IsWhiteSpace);
            // As in Word, ReplaceWith is used only when Replace is 1 (one) or 2 (all); left out, it is none.
            var replaceWith = Replace is int replace && replace != 0 ? ReplaceWith as string : null;
            bool replaceAll = Replace is int all && all == 2;
            int from = range.Start, limit = range.End;
            Found = false;
            int position;
            while (!string.IsNullOrEmpty(text) && (position = IndexOf(text, from, limit, comparison, wholeWord)) != -1)
            {
                Found = true;
                range.Start = position;
                range.End = position + text.Length;
                if (replaceWith == null)
                {
                    break;
                }
                range.Text = replaceWith;
                limit += replaceWith.Length - text.Length;
                from = range.End;
                if (!replaceAll)
                {
                    break;
                }
            }
            return Found;
        }

        private int IndexOf(string text, int from, int limit, StringComparison comparison, bool wholeWord)
        {
            var documentText = range.Document.Text;
            for (int i = from; i + text.Length <= limit; i++)
            {
                i = documentText.IndexOf(text, i, limit - i, comparison);
                if (i == -1)
                {
                    return -1;
                }
                if (!wholeWord || (!JoinsWord(documentText, i - 1, text[0]) && !JoinsWord(documentText, i + text.Length, text[text.Length - 1])))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>True when the character next to the match continues a word that the match's edge is part of.</summary>
        private static bool JoinsWord(string text, int index, char edge)
        {
            return index >= 0 && index < text.Length && char.IsLetterOrDigit(edge) && char.IsLetterOrDigit(text[index]);
        }
    }
}
