// The start (stand-in for Word and the Office runtime): creates the Word stand-in, loads ThisAddIn
// as the runtime does, runs a WinForms message loop on its own UI thread and carries out commands
// there. A command that opens a modal dialog hands control back once the dialog waits, so further
// commands still reach the add-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BrameTec.AddIn;
using Microsoft.Office.Tools.Word;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Word = Microsoft.Office.Interop.Word;

namespace WordHost
{
    /// <summary>
    /// The constructor starts an STA UI thread and builds Word, the add-in and the ribbon on it,
    /// and it returns only once they exist; that thread then runs the message loop. Run posts each
    /// command to the UI thread with BeginInvoke. It blocks until the command finishes or until the
    /// Idle handler finds a visible modal form and sets that command's Waiting event. Idle also
    /// prints each newly shown form once and sets caughtUp, which Run waits on for up to five
    /// seconds so that queued messages are handled before the next command. current holds the
    /// innermost running command, so a command typed while a dialog waits runs nested inside the
    /// one that opened it. Press marks a dialog that a DialogResult button is closing, so Idle
    /// neither reprints it nor treats it as waiting until it hides. The page command calls a method
    /// of the front page's host object by reflection: it converts the space-separated JSON values
    /// to the method's parameters and fills the rest with their defaults.
    /// </summary>
    public class Host
    {
        public const string Commands = "open <file> [readonly] | activate | close | ribbon | click <controlId> | select <start> <end> | page <method> [JSON args] | press <text> | text | quit";

        private readonly TextWriter output;
        private readonly HashSet<Form> shownForms = new HashSet<Form>();
        private Control invoker;
        private Command current;
        /// <summary>A dialog that a pressed button is closing; it still shows until its loop ends.</summary>
        private Form closingDialog;
        private readonly ManualResetEvent caughtUp = new ManualResetEvent(false);

        public Word.Application Word { get; private set; }
        public ThisAddIn AddIn { get; private set; }
        public RibbonHost Ribbon { get; private set; }

        public Host(TextWriter output)
        {
            this.output = output;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                System.Windows.Forms.Application.ThreadException += (sender, e) => Print("error: " + e.Exception.GetType().Name + " " + e.Exception.Message);
                System.Windows.Forms.Application.Idle += OnIdle;
                invoker = new Control();
                invoker.CreateControl();
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                CoreWebView2.ScriptExecuted += (view, script) => Print("script: " + script);
                Word = new Word.Application();
                AddIn = new ThisAddIn(new ApplicationFactory(Word), null);
                Ribbon = new RibbonHost(AddIn.Load(), Print);
                ready.Set();
                System.Windows.Forms.Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
        }

        public void Print(string line)
        {
            lock (output)
            {
                output.WriteLine(line);
                output.Flush();
            }
        }

        private class Command
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public readonly ManualResetEvent Waiting = new ManualResetEvent(false);
        }

        /// <summary>Runs a command on the UI thread; returns when it ends or waits in a modal dialog.</summary>
        public void Run(string line)
        {
            var command = new Command();
            Command outer = null;
            invoker.BeginInvoke((MethodInvoker)(() =>
            {
                outer = current;
                current = command;
                try
                {
                    Execute(line);
                }
                catch (Exception ex)
                {
                    ex = ex is TargetInvocationException ? ex.InnerException : ex;
                    Print("error: " + ex.GetType().Name + " " + ex.Message);
                }
                finally
                {
                    current = outer;
                    outer?.Waiting.Reset();
                    caughtUp.Reset();
                    command.Done.Set();
                }
            }));
            WaitHandle.WaitAny(new WaitHandle[] { command.Done, command.Waiting });
            if (command.Done.WaitOne(0) && outer != null)
            {
                // A command run inside a dialog lets the command that opened the dialog go on
                // first, until that one ends or waits again.
                WaitHandle.WaitAny(new WaitHandle[] { outer.Done, outer.Waiting });
            }
            // The UI works off what the command left queued (a closed dialog's last messages)
            // before the next command.
            caughtUp.WaitOne(5000);
        }

        private void OnIdle(object sender, EventArgs e)
        {
            var forms = System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList();
            shownForms.RemoveWhere(form => !form.Visible || form.IsDisposed);
            foreach (var form in forms.Where(form => form.Visible && form != closingDialog && shownForms.Add(form)))
            {
                var message = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form)
                    ?? string.Join(" ", AllControls(form).OfType<Label>().Select(label => label.Text));
                Print((form.Modal ? "dialog" : "window") + " \"" + form.Text + "\": " + message);
            }
            if (forms.Any(form => form.Visible && form.Modal && form != closingDialog))
            {
                current?.Waiting.Set();
            }
            caughtUp.Set();
        }

        private void Execute(string line)
        {
            var parts = line.Split(new[] { ' ' }, 2);
            var rest = parts.Length > 1 ? parts[1] : "";
            switch (parts[0])
            {
                case "open":
                    var file = rest.EndsWith(" readonly") ? rest.Substring(0, rest.Length - 9) : rest;
                    Word.Open(Path.GetFullPath(file), file != rest);
                    PrintPane();
                    break;
                case "activate":
                    Word.ActiveDocument.Activate();
                    PrintPane();
                    break;
                case "close":
                    Print("closed " + Word.ActiveDocument.Name);
                    Word.ActiveDocument.Close();
                    PrintPane();
                    break;
                case "ribbon":
                    Ribbon.Print();
                    break;
                case "click":
                    Ribbon.Click(rest);
                    break;
                case "select":
                    var span = rest.Split(' ').Select(int.Parse).ToArray();
                    Word.ActiveDocument.Range(span[0], span[1]).Select();
                    Print("selected \"" + Show(Word.Selection.Text) + "\"");
                    break;
                case "page":
                    CallPage(rest);
                    break;
                case "press":
                    Press(rest);
                    break;
                case "text":
                    Print(Show(Word.ActiveDocument.Content.Text));
                    foreach (var revision in Word.ActiveDocument.Revisions)
                    {
                        Print("revision by " + revision.Author + ": " + (revision.Type == Microsoft.Office.Interop.Word.WdRevisionType.wdRevisionInsert ? "inserted" : "deleted") + " \"" + Show(revision.Text) + "\"");
                    }
                    break;
                case "quit":
                    AddIn.Unload();
                    System.Windows.Forms.Application.ExitThread();
                    break;
                default:
                    Print("unknown command; commands: " + Commands);
                    break;
            }
        }

        private static string Show(string text) => text.Replace("\r", "\n").Replace("\u0002", "^2").TrimEnd('\n');

        private void PrintPane()
        {
            var pane = AddIn.ActiveTaskPane;
            var page = pane == null ? null : AllControls(pane.Control).OfType<WebView2>().First().CoreWebView2;
            Print(pane == null
                ? "no pane for the active document (startup still running, or none open): activate again"
                : "pane \"" + pane.Title + "\" of " + Word.ActiveDocument.Name + ", page " + page?.Source + ", host objects: " + string.Join(", ", page?.HostObjects.Keys ?? Enumerable.Empty<string>()));
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(AllControls(child)));
        }

        /// <summary>The host object of the page in front: the open tool window's, else the active pane's.</summary>
        public object PageHostObject()
        {
            var toolPage = System.Windows.Forms.Application.OpenForms.Cast<Form>().Reverse()
                .Where(form => form.Visible).SelectMany(form => form.Controls.OfType<WebView2>()).FirstOrDefault();
            var view = toolPage ?? AllControls(AddIn.ActiveTaskPane.Control).OfType<WebView2>().First();
            return view.CoreWebView2.HostObjects.Values.First();
        }

        private void CallPage(string line)
        {
            var parts = line.Split(new[] { ' ' }, 2);
            var args = new List<JToken>();
            using (var reader = new JsonTextReader(new StringReader(parts.Length > 1 ? parts[1] : "")) { SupportMultipleContent = true })
            {
                while (reader.Read())
                {
                    args.Add(JToken.ReadFrom(reader));
                }
            }
            var helper = PageHostObject();
            var method = helper.GetType().GetMethods().First(m => m.Name == parts[0] && m.GetParameters().Length >= args.Count);
            var values = method.GetParameters().Select((p, i) => i < args.Count ? args[i].ToObject(p.ParameterType) : p.DefaultValue).ToArray();
            var result = method.Invoke(helper, values);
            Print(parts[0] + (method.ReturnType == typeof(void) ? " done" : " => " + (result as string ?? JsonConvert.SerializeObject(result))));
        }

        private void Press(string text)
        {
            foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Reverse().Where(form => form.Visible).ToList())
            {
                var control = AllControls(form).FirstOrDefault(c => c.Visible && (c is Button || c is CheckBox) && c.Text.Replace("&", "") == text);
                if (control != null)
                {
                    Print("pressed \"" + text + "\" in \"" + form.Text + "\"");
                    if (control is CheckBox checkBox)
                    {
                        checkBox.Checked = true;
                    }
                    else
                    {
                        if (((Button)control).DialogResult != DialogResult.None)
                        {
                            closingDialog = form;
                            EventHandler hidden = null;
                            hidden = (sender, e) =>
                            {
                                closingDialog = null;
                                form.VisibleChanged -= hidden;
                            };
                            form.VisibleChanged += hidden;
                        }
                        ((Button)control).PerformClick();
                    }
                    return;
                }
            }
            Print("no \"" + text + "\" in an open dialog");
        }
    }
}
