/*
 * Ribbon collection for the add-in, built from the ribbon factory; Globals.Ribbons creates it on
 * first access.
 */
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;

namespace BrameTec.AddIn
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
    internal sealed class ThisRibbonCollection : RibbonCollectionBase
    {
        internal ThisRibbonCollection(RibbonFactory factory) : base(factory)
        {
        }
    }
}
