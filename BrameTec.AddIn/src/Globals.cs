/*
 * Holds process-wide references to the add-in instance, the Office tools factory and the ribbon
 * collection, so other code can reach them statically. ThisAddIn and Factory accept one assignment
 * each: the first non-null store wins, and a second assignment throws NotSupportedException.
 * Ribbons is built lazily from the factory on first read, so Factory must be assigned before
 * anything reads Ribbons.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using Word = Microsoft.Office.Interop.Word;
using Office = Microsoft.Office.Core;
using Tools = Microsoft.Office.Tools;

namespace BrameTec.AddIn
{
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal sealed class Globals {
        
            private Globals() {
            }
        
            private static ThisAddIn _ThisAddIn;
        
            private static Microsoft.Office.Tools.Word.ApplicationFactory _factory;
        
            private static ThisRibbonCollection _ThisRibbonCollection;
        
            /// <summary>
            /// Assigned from ThisAddIn.Initialize; any further assignment throws, which limits the
            /// process to one registered add-in instance.
            /// </summary>
            internal static ThisAddIn ThisAddIn {
                get {
                    return _ThisAddIn;
                }
                set {
                    if ((_ThisAddIn == null)) {
                        _ThisAddIn = value;
                        return;
                    }
                    throw new System.NotSupportedException();
                }
            }
        
            internal static Microsoft.Office.Tools.Word.ApplicationFactory Factory {
                get {
                    return _factory;
                }
                set {
                    if ((_factory == null)) {
                        _factory = value;
                        return;
                    }
                    throw new System.NotSupportedException();
                }
            }
        
            /// <summary>
            /// The first read creates the collection through _factory.GetRibbonFactory(), so a read
            /// before Factory is set fails on the null factory; later reads return that same
            /// instance.
            /// </summary>
            internal static ThisRibbonCollection Ribbons {
                get {
                    if ((_ThisRibbonCollection == null)) {
                        _ThisRibbonCollection = new ThisRibbonCollection(_factory.GetRibbonFactory());
                    }
                    return _ThisRibbonCollection;
                }
            }
        }
}
