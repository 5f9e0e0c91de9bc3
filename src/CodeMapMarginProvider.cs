/*
 * Creates code map margins for document views through MEF. Two exported subclasses, one for the
 * left margin container and one for the right, share this logic and differ only in the side and
 * name they pass to the base constructor. For each new view, CreateMargin checks the language, the
 * Side option, the line-count limit and the exclusion list. It then builds a CodeMapPresenter from
 * the imported editor services and the static shared options and project repositories, and wraps
 * it in a CodeMapMargin together with the file's code model. A refusal or a failure yields null,
 * meaning that view gets no margin.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Text.Outlining;
using Microsoft.VisualStudio.Utilities;
using SyvoRix.VELSAZA.Common;

namespace SyvoRix.VELSAZA.CodeMap
{
    #region CodeMapMarginProvider
    /// <summary>
    /// Creates the code map margin on the side the Side option names; the objects shared by all views live here.
    /// </summary>
    internal abstract class CodeMapMarginProvider : IWpfTextViewMarginProvider
    {
        /// <summary>
        /// Filled lazily by SharedOptions; read the property, not this field.
        /// </summary>
        private static OptionsManager _sharedOptions;
        /// <summary>
        /// Static and created once, so the presenters of all views and of both providers work
        /// against the same project repositories.
        /// </summary>
        internal static readonly ProjectRepository<ProjectData> SharedDataStoreManager = new ProjectRepository<ProjectData>();
        internal static readonly ProjectRepository<Workbench.ProjectData> SharedWorkbenchDataStoreManager = new ProjectRepository<Workbench.ProjectData>();

        /// <summary>
        /// Compared with the buffer's content type name by List.Contains, which is case-sensitive.
        /// </summary>
        internal static readonly List<string> SupportedLanguages = new List<string>() { "CSharp", "Basic" };

        /// <summary>
        /// Filled in by MEF composition; the null initializers are replaced when the provider is
        /// composed.
        /// </summary>
        [Import]
        private IOutliningManagerService _outliningManagerService = null;

        [Import]
        private ITextSearchService _textSearchService = null;

        [Import]
        private IEditorOperationsFactoryService _editorOperationsFactoryService = null;

        [Import]
        private ITextDocumentFactoryService _textDocumentFactoryService = null;

        /// <summary>
        /// The options of all views, created on first use (its WidthChanged reaches every view).
        /// </summary>
        internal static OptionsManager SharedOptions
        {
            // The ?? with assignment creates the instance on the first read and returns the stored
            // one on every later read.
            get { return _sharedOptions ?? (_sharedOptions = new OptionsManager()); }
        }

        private readonly OptionsManager.SideKind _side;
        private readonly string _marginName;

        //=========================================================================================
        protected CodeMapMarginProvider(OptionsManager.SideKind side, string marginName)
        //=========================================================================================
        {
            _side = side;
            _marginName = marginName;
        }

        /// <summary>
        /// True when the code map belongs in this view on this side.
        /// </summary>
        //=========================================================================================
        internal static bool IsWanted(string contentTypeName, int lineCount, OptionsManager.SideKind side, OptionsManager options)
        //=========================================================================================
        {
            // All three tests must hold. Example: a "CSharp" buffer of 1200 lines with Side set to
            // Right fails for both sides if MaxLineCount is 1000; with MaxLineCount 2000 only the
            // right provider gets true. A stored option of a type that these unboxing casts cannot
            // take throws, and CreateMargin logs that and returns null.
            return SupportedLanguages.Contains(contentTypeName) &&
                   (OptionsManager.SideKind)options.LoadOption(OptionKind.Side) == side &&
                   lineCount <= (int)options.LoadOption(OptionKind.MaxLineCount);
        }

        //=========================================================================================
        public IWpfTextViewMargin CreateMargin(IWpfTextViewHost wpfTextViewHost, IWpfTextViewMargin marginContainer)
        //=========================================================================================
        {
            try
            {
                IWpfTextView textView = wpfTextViewHost.TextView;
                // Because || stops at the first true operand, the exclusion list is consulted only
                // for views that IsWanted accepts.
                if (!IsWanted(textView.TextBuffer.ContentType.TypeName, textView.TextBuffer.CurrentSnapshot.LineCount, _side, SharedOptions) ||
                    GlobalHistory.Common.IsFileFilteredOut(wpfTextViewHost, (string)SharedOptions.LoadOption(OptionKind.Exclusions)))
                {
                    return null;
                }

                CodeMapPresenter presenter = new CodeMapPresenter(SharedDataStoreManager,
                    SharedWorkbenchDataStoreManager,
                    _outliningManagerService.GetOutliningManager(textView),
                    textView,
                    _textSearchService,
                    SharedOptions,
                    _editorOperationsFactoryService,
                    _textDocumentFactoryService);
                // A presenter that reports itself invalid is dropped, and the view gets no margin.
                if (!presenter.IsValid)
                {
                    return null;
                }

                // The code model can be null here, for example when no project item is found for
                // the file; the margin is still created and Initialize receives the null.
                return new CodeMapMargin(wpfTextViewHost, presenter, _GetFileCodeModel(textView.TextBuffer), _marginName);
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
                return null;
            }
        }

        //=========================================================================================
        private FileCodeModel _GetFileCodeModel(ITextBuffer textBuffer)
        //=========================================================================================
        {
            try
            {
                ITextDocument document;
                DTE2 dte2 = new DteAdapter(textBuffer).DTE2;
                // TryGetTextDocument runs only when a DTE was obtained. A buffer without a text
                // document returns null here.
                if (dte2 == null || !_textDocumentFactoryService.TryGetTextDocument(textBuffer, out document))
                {
                    return null;
                }

                // FindProjectItem looks the file up by full path across the solution; a file that
                // belongs to no project item gives null, and so does an item without a code model.
                ProjectItem projectItem = dte2.Solution.FindProjectItem(document.FilePath);
                return projectItem == null ? null : projectItem.FileCodeModel;
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
                return null;
            }
        }
    }
    #endregion

    #region CodeMapLeftMarginProvider
    /// <summary>
    /// Offered for every "code" content type in document views in the left container; IsWanted then
    /// narrows this to C# and VB and to the chosen side.
    /// </summary>
    [Export(typeof(IWpfTextViewMarginProvider))]
    [Name(CodeMapMargin.LeftMarginName)]
    [MarginContainer(PredefinedMarginNames.Left)]
    [ContentType("code")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    internal sealed class CodeMapLeftMarginProvider : CodeMapMarginProvider
    {
        public CodeMapLeftMarginProvider()
            : base(OptionsManager.SideKind.Left, CodeMapMargin.LeftMarginName)
        {
        }
    }
    #endregion

    #region CodeMapRightMarginProvider
    /// <summary>
    /// Mirror of the left provider for the right margin container; the Side option decides which of
    /// the two actually creates a margin.
    /// </summary>
    [Export(typeof(IWpfTextViewMarginProvider))]
    [Name(CodeMapMargin.RightMarginName)]
    [MarginContainer(PredefinedMarginNames.Right)]
    [ContentType("code")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    internal sealed class CodeMapRightMarginProvider : CodeMapMarginProvider
    {
        public CodeMapRightMarginProvider()
            : base(OptionsManager.SideKind.Right, CodeMapMargin.RightMarginName)
        {
        }
    }
    #endregion
}
