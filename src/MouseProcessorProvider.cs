/*
 * Exported through MEF, so the editor asks it for a mouse processor for document views of code
 * content, ordered after WordSelection; it supplies the MouseProcessor that scrolls the code map.
 */
#region Usings

using System;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;
using SyvoRix.VELSAZA.Common;

#endregion

namespace SyvoRix.VELSAZA.CodeMap
{
    /// <summary>
    /// Provides the mouse processor which scrolls the code map with the mouse wheel.
    /// </summary>
    //===================================================================================================================
    [Export(typeof(IMouseProcessorProvider))]
    [Name("CodeMapMouseProcessor")]
    [Order(After = "WordSelection")]
    [ContentType("code")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    internal sealed class MouseProcessorProvider : IMouseProcessorProvider
    //===================================================================================================================
    {
        IMouseProcessor IMouseProcessorProvider.GetAssociatedProcessor(IWpfTextView wpfTextView)
        {
            try
            {
                // Stored as a singleton in the view's property bag, so repeated requests for one
                // view return the same processor; on failure the error is logged and null is
                // returned.
                return wpfTextView.Properties.GetOrCreateSingletonProperty<MouseProcessor>(
                    () => new MouseProcessor(wpfTextView));
            }
            catch(Exception e)
            {
                Xout.LogExc(e);

                return null;
            }
        }
    }
}
