/*
 * Provides the scroll map margin through MEF for document views of code content, placed just
 * before the vertical scroll bar. Only C# and Visual Basic buffers get a margin, and only once a
 * DTE2 object has been obtained; each view then reuses a single CMScrollMap kept in its
 * properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SyvoRix.VELSAZA.Common;
using EnvDTE80;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Outlining;
using Microsoft.VisualStudio.Utilities;

namespace SyvoRix.VELSAZA.CodeMap
{
    [Export(typeof(IWpfTextViewMarginProvider))]
    [TextViewRole("DOCUMENT")]
    [Order(Before = "VerticalScrollBar")]
    [MarginContainer("VerticalScrollBarContainer")]
    [ContentType("code")]
    [Name("SyvoRixCodeMapScrollMapMargin")]
    internal sealed class CMScrollMapMarginProvider : IWpfTextViewMarginProvider
    {
        [Import]
        private IOutliningManagerService _outliningManagerService = null;

        private DTE2 _dte2 = null;

        /// <summary>
        /// Compared exactly against the buffer's content type name; any other type produces no
        /// margin.
        /// </summary>
        List<string> _supportedLanguages = new List<string>() { "CSharp", "Basic" };

        IWpfTextViewMargin IWpfTextViewMarginProvider.CreateMargin(IWpfTextViewHost wpfTextViewHost, IWpfTextViewMargin marginContainer)
        {
            try
            {
                string typeName = string.Empty;
                try
                {
                    typeName = wpfTextViewHost.TextView.TextBuffer.ContentType.TypeName;
                }
                catch { }
                if (!_supportedLanguages.Contains(typeName))
                    return null;

                // DTE2 is fetched from the first supported buffer and cached in the provider for
                // all later views. While it stays null, this returns no margin and tries again on
                // the next call.
                if (_dte2 == null)
                {
                    DteAdapter dteAdapter = new DteAdapter(wpfTextViewHost.TextView.TextBuffer);
                    _dte2 = dteAdapter.DTE2;
                    if (_dte2 == null)
                    {
                        Xout.LogInf("ScrollMapMarginProvider.CreateMargin: Dte is null, cannot continue.");
                        return null;
                    }
                }

                IOutliningManager outliningManager = null;
                try
                {
                    // If the lookup fails, the manager stays null, and CMScrollMap then skips the
                    // outlining events.
                    outliningManager = _outliningManagerService.GetOutliningManager(wpfTextViewHost.TextView);
                }
                catch { }

                // The string key makes repeated calls for the same view return the same
                // CMScrollMap, rather than stacking several margins.
                return wpfTextViewHost.TextView.Properties.GetOrCreateSingletonProperty<CMScrollMap>
                        ("CodeMapScrollMap72", () => new CMScrollMap(wpfTextViewHost, outliningManager));
            }
            catch (Exception exc) { Xout.LogExc(exc); return null; }
        }
    }
}
