using System;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace SyvoRix.VELSAZA.Common
{
    #region DteAdapter
    /// <summary>
    /// Reaches the automation model (DTE2) and the active text view from the editor side.
    /// </summary>
    internal class DteAdapter
    {
        //=========================================================================================
        public DteAdapter(ITextBuffer textBuffer)
        //=========================================================================================
        {
            // the DTE is global to Visual Studio: the buffer only says which editor asks
        }

        /// <summary>
        /// The DTE2 of the running Visual Studio; null on failure.
        /// </summary>
        public DTE2 DTE2
        {
            get
            {
                try
                {
                    return ServiceProvider.GlobalProvider.GetService(typeof(SDTE)) as DTE2;
                }
                catch (Exception e)
                {
                    Xout.LogExc(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// The WPF text view that is active now; null when none.
        /// </summary>
        public IWpfTextView ActiveTextView
        {
            get
            {
                try
                {
                    IVsTextManager textManager = ServiceProvider.GlobalProvider.GetService(typeof(SVsTextManager)) as IVsTextManager;
                    if (textManager == null)
                    {
                        return null;
                    }

                    IVsTextView vTextView;
                    textManager.GetActiveView(1, null, out vTextView);
                    return Support.GetWpfTextView(vTextView);
                }
                catch (Exception e)
                {
                    Xout.LogExc(e);
                    return null;
                }
            }
        }
    }
    #endregion
}
