/*
 * Takes mouse wheel events in a code editor view and, while the pointer is over the code map
 * margin, scrolls the margin's own ScrollViewer instead of the text. The margin is looked up in
 * the view's property bag and cached. When it is missing or not under the pointer, the event goes
 * to the base processor unchanged.
 */
#region Usings

using System;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using SyvoRix.VELSAZA.Common;

#endregion

namespace SyvoRix.VELSAZA.CodeMap
{
    //============================================================================================
    internal class MouseProcessor : MouseProcessorBase
    //============================================================================================
    {
        CodeMapMarginUI _codeMapMarginUI;
        IWpfTextView _textView;

        public MouseProcessor(IWpfTextView wpfTextView)
        {
            _textView = wpfTextView;
        }

        /// <summary>
        /// Scroll code map manually while mouse over it.
        /// </summary>
        /// <param name="e"></param>
        //===========================================================================
        public override void PreprocessMouseWheel(MouseWheelEventArgs e)
        //===========================================================================
        {
            try
            {
                // obtain the code map margin instance for this editor
                if (_codeMapMarginUI == null)
                {
                    // Retried on each wheel event until the lookup succeeds, then kept for this
                    // view.
                    _textView.Properties.TryGetProperty<CodeMapMarginUI>("CodeMapMarginUI83", out _codeMapMarginUI);
                }

                // if our codemap has mouse over it
                if (_codeMapMarginUI != null && _codeMapMarginUI.IsMouseOver)
                {
                    int delta = 0;
                    // Only the sign of Delta counts: wheel down (negative) moves the map 50 units
                    // down and wheel up moves it 50 units up, so Delta -120 and Delta -360 both
                    // give offset plus 50.
                    if (e.Delta < 0)
                    {
                        delta = 50;
                    }
                    else if (e.Delta > 0)
                    {
                        delta = -50;
                    }

                    if (delta != 0)
                    {
                        _codeMapMarginUI.ScrollViewer.ScrollToVerticalOffset(_codeMapMarginUI.ScrollViewer.VerticalOffset + delta);
                    }

                    // Marking the event handled keeps the editor from scrolling as well while the
                    // map is under the pointer.
                    e.Handled = true;

                    return;
                }
            }
            catch(Exception ex)
            {
                Xout.LogExc(ex);
            }

            try
            {
                base.PreprocessMouseWheel(e);
            }
            catch(Exception e2)
            {
                Xout.LogExc(e2);
            }
        }
    }
}
