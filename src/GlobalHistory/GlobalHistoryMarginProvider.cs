/*
 * Exports a MEF margin provider for the right side of code document views. It returns a
 * GlobalHistoryMargin only when the view's content type is in
 * CodeMapMarginProvider.SupportedLanguages, UseGlobalHistory is on and the file is not excluded.
 * Otherwise, or on an exception, it returns null and the view gets no margin. The project store
 * and item collection are static fields, so every margin it creates receives the same two
 * instances.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SyvoRix.VELSAZA.Common;

namespace SyvoRix.VELSAZA.CodeMap.GlobalHistory
{
    /// <summary>
    /// Creates the global history margin of C# and VB document views; the history is shared by all of them.
    /// </summary>
    [Export(typeof(IWpfTextViewMarginProvider))]
    [Name("CS10GlobalHistoryRightMargin")]
    [MarginContainer(PredefinedMarginNames.Right)]
    [ContentType("code")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    internal sealed class GlobalHistoryMarginProvider : IWpfTextViewMarginProvider
    {
        private static readonly ProjectRepository<ProjectData> _dataStoreManager = new ProjectRepository<ProjectData>();
        private static readonly ObservableCollection<GlobalHistoryItem> _items = new ObservableCollection<GlobalHistoryItem>();

        public IWpfTextViewMargin CreateMargin(IWpfTextViewHost wpfTextViewHost, IWpfTextViewMargin marginContainer)
        {
            try
            {
                OptionsManager options = CodeMapMarginProvider.SharedOptions;
                // The tests short-circuit in order, so the exclusion filter only runs for a
                // supported language with global history enabled.
                if (!CodeMapMarginProvider.SupportedLanguages.Contains(wpfTextViewHost.TextView.TextBuffer.ContentType.TypeName) ||
                    !(bool)options.LoadOption(OptionKind.UseGlobalHistory) ||
                    Common.IsFileFilteredOut(wpfTextViewHost, (string)options.LoadOption(OptionKind.Exclusions)))
                {
                    return null;
                }

                return new GlobalHistoryMargin(wpfTextViewHost, _dataStoreManager, _items, options);
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
                return null;
            }
        }
    }
}
