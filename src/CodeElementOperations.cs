/*
 * Carries out code-map commands against the editor for a CodeMapItem: navigating, scrolling,
 * selecting, cutting, moving, copying and removing its source text, and marking or unmarking it
 * through a marker object stored in the view's properties. Non-region items are handled through
 * the DTE code model. There an EditPoint is walked upward by _MoveEditPointUpToIncludeComment and
 * then _MoveEditPointUpToIncludeSpace, so leading comments and blank lines travel with the
 * element. Region items are handled through the editor's outlining, and _SelectSpan turns a
 * collapsible extent into a whole-line selection. Cut, Move and Remove edit inside the DTE
 * UndoContext, do nothing but show a message when one is already open, and abort it on failure.
 */
using System;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Outlining;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Text.Formatting;
using EnvDTE80;
using EnvDTE;
using System.Windows;
using SyvoRix.VELSAZA.Common;
using SyvoRix.VELSAZA.MethodBlockMarker;

namespace SyvoRix.VELSAZA.CodeMap
{
    /// <summary>
    /// Holds no state. Every public method catches and logs its own exceptions instead of letting
    /// them reach the caller.
    /// </summary>
    static class CodeElementOperations
    {
        #region Public Methods

        /// <summary>
        /// Chooses a path by item kind. Plain code elements go through _NavigateTo, and
        /// implemented-interface nodes forward to their first child. Regions and named bookmarks
        /// move the editor caret directly. Only a successful code-element jump is marked and
        /// recorded, and class types and workbench items are never added to the history.
        /// </summary>
        public static void NavigateTo(CodeMapItem node, bool goToEnd, IWpfTextView textView, HistoryManager history, CodeMapToGlobalHistory notifsCodeMapToHistory, bool useLineInfo, OutliningIntegrator outliningIntegrator, DTE2 dte2)
        {
            try
            {
                if (node == null)
                    return;

                if (!node.IsImplementedInterface && !node.IsRegion && !node.IsNamedBookmark)
                {
                    CodeElement ce = null;

                    // Workbench items resolve their element through dte2 at call time; other items
                    // use the element they already hold.
                    if (node.IsWorkbenchItem)
                        ce = node.GetCodeElement(dte2);
                    else
                        ce = node.CodeElement;

                    // With useLineInfo, the caret returns to the line last visited inside the
                    // element, passed as an offset from the element's start. Otherwise 0 makes
                    // _NavigateTo jump to the start or end point.
                    if (_NavigateTo(ce, textView, goToEnd, useLineInfo ? node.LastVisitedLine : 0, node.LastVisitedChar))
                    {
                        IMethodBlockMarkerAccessor mbha = null;
                        // The marker is looked up per view by this property key. When it is absent
                        // the jump still counts and only the timed marking is skipped.
                        textView.Properties.TryGetProperty("MethodBlockHighlighter72", out mbha);
                        if (mbha != null)
                            mbha.MarkMethodTimed(ce as CodeElement2);

                        if (!node.IsClassType && !node.IsWorkbenchItem)
                        {
                            // Recorded in the local history and, when a listener was supplied,
                            // forwarded to the global history as well.
                            history.Add(node);
                            if (notifsCodeMapToHistory != null)
                                notifsCodeMapToHistory.OnCodeMapNavigate(node);
                        }
                    }
                }
                else if (node.IsImplementedInterface)
                {
                    // An interface node with no children does nothing. Otherwise its first child's
                    // location stands in for the interface.
                    if (node.Items.Count > 0)
                        NavigateTo(node.Items[0], goToEnd, textView, history, notifsCodeMapToHistory, useLineInfo, outliningIntegrator, dte2);
                }
                else if (node.IsRegion)
                {
                    if (!textView.HasAggregateFocus)
                        textView.VisualElement.Focus();

                    // The region's tracking extent is mapped into the current snapshot before
                    // scrolling. A one-character span at its start is enough to bring the line
                    // into view.
                    SnapshotPoint sp = node.RegionExtent.GetStartPoint(textView.TextBuffer.CurrentSnapshot);
                    textView.ViewScroller.EnsureSpanVisible(new SnapshotSpan(sp, 1));
                    textView.Caret.MoveTo(sp);
                }
                else if (node.IsNamedBookmark)
                {
                    if (!textView.HasAggregateFocus)
                        textView.VisualElement.Focus();

                    // The bookmark's tracking span is resolved against the current snapshot. The
                    // outlining region at its start is expanded before the span is centered and
                    // the caret is placed.
                    Span s = (Span)node.NamedBookmark.TrackingSpan.GetSpan(textView.TextBuffer.CurrentSnapshot);
                    SnapshotSpan ss = new SnapshotSpan(textView.TextBuffer.CurrentSnapshot, s);
                    if (outliningIntegrator != null)
                        outliningIntegrator.ExpandRegionAtPostion(ss.Start.Position);

                    textView.ViewScroller.EnsureSpanVisible(ss, EnsureSpanVisibleOptions.AlwaysCenter);
                    textView.Caret.MoveTo(ss.Start);
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        #endregion

        private static bool _NavigateTo(CodeElement ce, IWpfTextView textView, bool goToEnd, int line, int ch)
        {
            if (ce == null) return false;

            if (!textView.HasAggregateFocus) textView.VisualElement.Focus();

            TextDocument td = null;
            try
            {
                // Retrieving the document object can throw; that case is treated like a null
                // result.
                td = ce.ProjectItem.Document.Object("TextDocument") as TextDocument;
            }
            catch { }
            if (td == null) return false;

            EnvDTE.TextSelection ts = td.Selection;
            if (ts == null) return false;

            try
            {
                if (line == 0)
                    ts.MoveToPoint(goToEnd ? ce.EndPoint : ce.StartPoint, false);
                else
                    ts.MoveToLineAndOffset(ce.StartPoint.Line + line, ch == 0 ? 1 : ch, false);
                // Scrolls the anchor of the new selection into view.
                ts.AnchorPoint.TryToShow();
            }
            catch (Exception ex)
            {
                Xout.LogExc("Exception in MoveToPoint/sp/ep or TryToShow", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Scrolls without moving the caret: the element's body span is centered and the element
        /// gets a timed single-item mark. Interface and region nodes recurse into their first
        /// child, so a region scrolls to its first member rather than to its own extent.
        /// </summary>
        public static void ScrollTo(CodeMapItem node, IWpfTextView textView)
        {
            try
            {
                if (node == null)
                    return;

                if (!node.IsImplementedInterface && !node.IsRegion)
                {
                    CodeElement2 ce = node.CodeElement as CodeElement2;
                    if (ce == null) return;

                    // When no body span is found for the element in this view, nothing scrolls.
                    SnapshotSpan? ss = Common.Support.GetCodeElementBodySpan(ce, textView);
                    if (!ss.HasValue) return;

                    textView.ViewScroller.EnsureSpanVisible(new SnapshotSpan(ss.Value.Start, 1), EnsureSpanVisibleOptions.AlwaysCenter);

                    IMethodBlockMarkerAccessor mbha = null;
                    textView.Properties.TryGetProperty("MethodBlockHighlighter72", out mbha);
                    if (mbha != null)
                        mbha.MarkMethodTimedSingleOne(ce);
                }
                else if (node.IsImplementedInterface || node.IsRegion)
                {
                    if (node.Items.Count > 0)
                        ScrollTo(node.Items[0], textView);
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// For code elements, selects through the DTE selection from the start of any leading doc
        /// comments, line comments and blank lines down to the element's end point. For regions,
        /// selects the collapsible's lines with _SelectSpan and focuses the editor.
        /// </summary>
        public static void Select(CodeMapItem node, OutliningIntegrator outliningIntegrator, IEditorOperations editorOperations, ITextView textView)
        {
            try
            {
                if (!node.IsRegion)
                {
                    TextDocument td = null;
                    try
                    {
                        td = node.CodeElement.ProjectItem.Document.Object("TextDocument") as TextDocument;
                    }
                    catch { }
                    if (td == null) return;

                    EnvDTE.TextSelection ts = td.Selection;
                    if (ts == null) return;

                    EditPoint ep = node.CodeElement.StartPoint.CreateEditPoint();
                    // The doc-comment marker is tried first, then the single-line marker. When the
                    // element's language equals this GUID the slash markers are used; any other
                    // language gets the apostrophe markers.
                    _MoveEditPointUpToIncludeComment(ep, node.CodeElement.Language.Equals("{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") ? "///" : "'''");
                    _MoveEditPointUpToIncludeComment(ep, node.CodeElement.Language.Equals("{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") ? "//" : "'");
                    // Blank lines above the comments are taken in last.
                    _MoveEditPointUpToIncludeSpace(ep);


                    // The first call anchors the selection at the adjusted start; the second
                    // extends it to the element's end.
                    ts.MoveToLineAndOffset(ep.Line, ep.LineCharOffset, false);
                    ts.MoveToLineAndOffset(node.CodeElement.EndPoint.Line, node.CodeElement.EndPoint.LineCharOffset, true);
                    ts.TopPoint.TryToShow();
                }
                else
                {
                    ICollapsible col = outliningIntegrator.GetCollapsibleFromCodeMapItem(node);
                    if (col != null)
                    {
                        _SelectSpan(col.Extent.GetSpan(textView.TextBuffer.CurrentSnapshot), editorOperations);
                        IWpfTextView codeView = editorOperations.TextView as IWpfTextView;
                        codeView.VisualElement.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Cuts the item's text to the clipboard as one undo step named after the item. For code
        /// elements the range runs from the start of the line where the leading comments and blank
        /// lines begin to the start of the line after the end point, so the element's final line
        /// break goes too. For regions, the collapsible's lines are cut through the editor.
        /// </summary>
        public static void Cut(CodeMapItem node, OutliningIntegrator outliningIntegrator, IEditorOperations editorOperations, ITextView textView)
        {
            UndoContext uc = null;
            try
            {
                ProjectItem pi = null;
                // The project item comes from the node when it has one, otherwise from its code
                // element. Its DTE supplies the undo context.
                if (node.ProjectItem != null)
                    pi = node.ProjectItem;
                else if (node.CodeElement != null)
                    pi = node.CodeElement.ProjectItem;
                
                uc = pi.DTE.UndoContext;
                
                if (!uc.IsOpen)
                {
                    if (!node.IsRegion)
                    {
                        {
                            EditPoint ep = node.CodeElement.StartPoint.CreateEditPoint();
                            _MoveEditPointUpToIncludeComment(ep, node.CodeElement.Language.Equals("{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") ? "///" : "'''");
                            _MoveEditPointUpToIncludeComment(ep, node.CodeElement.Language.Equals("{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") ? "//" : "'");
                            _MoveEditPointUpToIncludeSpace(ep);
                            // Starting at column 1 keeps the first line's indentation inside the
                            // cut text.
                            ep.StartOfLine();

                            EditPoint ep2 = node.CodeElement.EndPoint.CreateEditPoint();
                            // Moving down a line and to its start makes the range end just after
                            // the element's last line break. For example, a start at offset 1200
                            // and a next line starting at 1450 give a 250-character cut.
                            ep2.LineDown();
                            ep2.StartOfLine();

                            uc.Open("Cut element '" + node.DisplayText + "'");
                            ep.Cut(ep2.AbsoluteCharOffset - ep.AbsoluteCharOffset, false);
                            uc.Close();
                        }
                    }
                    else
                    {
                        ICollapsible col = outliningIntegrator.GetCollapsibleFromCodeMapItem(node);
                        if (col != null)
                        {
                            uc.Open("Cut region '" + node.DisplayText + "'");
                            _SelectSpan(col.Extent.GetSpan(textView.TextBuffer.CurrentSnapshot), editorOperations);
                            editorOperations.CutSelection();
                            uc.Close();
                            IWpfTextView codeView = editorOperations.TextView as IWpfTextView;
                            codeView.VisualElement.Focus();
                        }
                    }
                }
                else
                    Common.Support.DisplayMessage(MessageKind.Info, "Cut");
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
                // After a failure, an undo context left open by this call is marked aborted and
                // closed. Errors while doing so are ignored.
                if (uc != null && uc.IsOpen)
                {
                    try
                    {
                        uc.SetAborted();
                        uc.Close();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Moves an element or region next to relativeTarget. The source is cut over the same range
        /// Cut uses, then pasted above or below the target. The undo context opens before the cut
        /// and closes only after the paste, so both edits form one undo step.
        /// </summary>
        public static void Move(CodeMapItem node, CodeMapItem relativeTarget, bool isPositionAbove, OutliningIntegrator outliningIntegrator, IEditorOperations editorOperations, ITextView textView)
        {
            UndoContext uc = null;
            try
            {
                ProjectItem pi = null;
                if (node.ProjectItem != null)
                    pi = node.ProjectItem;
                else if (node.CodeElement != null)
                    pi = node.CodeElement.ProjectItem;

                uc = pi.DTE.UndoContext;

                // Gates the paste, so a region without a collapsible leaves both the text and the
                // clipboard unchanged.
                bool cutDone = false;
                if (!uc.IsOpen)
                {
                    if (!node.IsRegion)
                    {
                        {
                            EditPoint ep = node.CodeElement.StartPoint.CreateEditPoint();
                            _MoveEditPointUpToIncludeComment(ep, node.CodeElement.Language.Equals("{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") ? "///" : "'''");
                            _MoveEditPointUpToIncludeComment(ep, node.CodeElement.Language.Equals("{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") ? "//" : "'");
                            _MoveEditPointUpToIncludeSpace(ep);
                            ep.StartOfLine();

                            EditPoint ep2 = node.CodeElement.EndPoint.CreateEditPoint();
                            ep2.LineDown();
                            ep2.StartOfLine();

                            uc.Open("Move element '" + node.DisplayText + "'");
                            ep.Cut(ep2.AbsoluteCharOffset - ep.AbsoluteCharOffset, false);
                            cutDone = true;
                        }
                    }
                    else
                    {
                        ICollapsible col = outliningIntegrator.GetCollapsibleFromCodeMapItem(node);
                        if (col != null)
                        {
                            uc.Open("Move region '" + node.DisplayText + "'");
                            _SelectSpan(col.Extent.GetSpan(textView.TextBuffer.CurrentSnapshot), editorOperations);
                            editorOperations.CutSelection();
                            cutDone = true;
                        }
                    }
                    if (cutDone)
                    {
                        {
                            // Target positions are read only after the cut, from the current
                            // snapshot or from the target's code element.
                            if (relativeTarget.IsRegion)
                            {
                                SnapshotSpan ss = relativeTarget.RegionExtent.GetSpan(textView.TextBuffer.CurrentSnapshot);
                                // Above a region, the paste goes at the start of the line holding
                                // the region's start.
                                if (isPositionAbove)
                                {
                                    ITextViewLine tvl = textView.GetTextViewLineContainingBufferPosition(ss.Start);
                                    if (tvl != null)
                                    {
                                        editorOperations.MoveCaret(tvl, 0, false);
                                        editorOperations.MoveToStartOfLine(false);
                                        editorOperations.Paste();
                                    }
                                }
                                else
                                {
                                    // Below a region, the paste goes at the start of the line
                                    // after the one holding the region's end.
                                    ITextViewLine tvl = textView.GetTextViewLineContainingBufferPosition(ss.End);
                                    if (tvl != null)
                                    {
                                        editorOperations.MoveCaret(tvl, 0, false);
                                        editorOperations.MoveLineDown(false);
                                        editorOperations.MoveToStartOfLine(false);
                                        editorOperations.Paste();
                                    }
                                }
                            }
                            else
                            {
                                EditPoint ep;
                                // Above a code element, the paste goes before the target's leading
                                // comments and blank lines, so the moved text does not separate
                                // the target from them. Below, it goes on the line after the
                                // target's end point.
                                if (isPositionAbove)
                                {
                                    ep = relativeTarget.CodeElement.StartPoint.CreateEditPoint();
                                    _MoveEditPointUpToIncludeComment(ep, relativeTarget.CodeElement.Language.Equals("{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") ? "///" : "'''");
                                    _MoveEditPointUpToIncludeComment(ep, relativeTarget.CodeElement.Language.Equals("{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") ? "//" : "'");
                                    _MoveEditPointUpToIncludeSpace(ep);
                                }
                                else
                                {
                                    TextPoint tp = relativeTarget.CodeElement.EndPoint;
                                    ep = tp.CreateEditPoint();
                                    ep.LineDown();
                                }
                                // Pasting at column 1 matches the cut text, which begins at a line
                                // start.
                                ep.StartOfLine();
                                ep.Paste();
                            }
                            uc.Close();
                            IWpfTextView codeView = editorOperations.TextView as IWpfTextView;
                            codeView.VisualElement.Focus();
                        }
                    }
                }
                else
                    Common.Support.DisplayMessage(MessageKind.Info, "Cut");
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
                if (uc != null && uc.IsOpen)
                {
                    try
                    {
                        uc.SetAborted();
                        uc.Close();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Copies to the clipboard without an undo context, since the buffer is not changed. Unlike
        /// Cut, the code-element range ends at the end of the last line, so the trailing line break
        /// is not copied. For regions, the caret is put back where it was before the copy.
        /// </summary>
        public static void Copy(CodeMapItem node, OutliningIntegrator outliningIntegrator, IEditorOperations editorOperations, ITextView textView)
        {
            try
            {
                if (!node.IsRegion)
                {
                    EditPoint epStart = node.CodeElement.StartPoint.CreateEditPoint();
                    _MoveEditPointUpToIncludeComment(epStart, node.CodeElement.Language.Equals("{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") ? "///" : "'''");
                    _MoveEditPointUpToIncludeComment(epStart, node.CodeElement.Language.Equals("{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") ? "//" : "'");
                    _MoveEditPointUpToIncludeSpace(epStart);
                    epStart.StartOfLine();

                    EditPoint epEnd = node.CodeElement.EndPoint.CreateEditPoint();
                    epEnd.EndOfLine();
                    epStart.Copy(epEnd.AbsoluteCharOffset - epStart.AbsoluteCharOffset);
                }
                else
                {
                    ICollapsible col = outliningIntegrator.GetCollapsibleFromCodeMapItem(node);
                    if (col != null)
                    {
                        // Saved so the temporary selection made for copying can be replaced by the
                        // original caret position afterwards.
                        VirtualSnapshotPoint oldPoint = editorOperations.TextView.Caret.Position.VirtualBufferPosition;
                        _SelectSpan(col.Extent.GetSpan(textView.TextBuffer.CurrentSnapshot), editorOperations);
                        editorOperations.CopySelection();
                        editorOperations.SelectAndMoveCaret(oldPoint, oldPoint, TextSelectionMode.Stream, EnsureSpanVisibleOptions.AlwaysCenter);
                        IWpfTextView codeView = editorOperations.TextView as IWpfTextView;
                        codeView.VisualElement.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Selects whole lines covering the span. The selection starts at the start of the span's
        /// first line and is extended to the span's end. It is then pushed one line down and to
        /// that line's start, so it ends just after the line break of the last covered line.
        /// </summary>
        private static void _SelectSpan(SnapshotSpan span, IEditorOperations editorOperations)
        {
            editorOperations.TextView.Caret.MoveTo(span.Start);
            editorOperations.MoveToStartOfLine(false);
            editorOperations.ExtendSelection(span.End.Position);
            editorOperations.MoveLineDown(true);
            editorOperations.MoveToStartOfLine(true);
        }

        /// <summary>
        /// Works like Cut over the same ranges, but deletes the text instead of putting it on the
        /// clipboard.
        /// </summary>
        public static void Remove(CodeMapItem node, OutliningIntegrator outliningIntegrator, IEditorOperations editorOperations, ITextView textView)
        {
            UndoContext uc = null;
            try
            {
                ProjectItem pi = null;
                if (node.ProjectItem != null)
                    pi = node.ProjectItem;
                else if (node.CodeElement != null)
                    pi = node.CodeElement.ProjectItem;
                
                uc = pi.DTE.UndoContext;

                if (!uc.IsOpen)
                {
                    if (!node.IsRegion)
                    {
                        {
                            EditPoint ep = node.CodeElement.StartPoint.CreateEditPoint();
                            _MoveEditPointUpToIncludeComment(ep, node.CodeElement.Language.Equals("{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") ? "///" : "'''");
                            _MoveEditPointUpToIncludeComment(ep, node.CodeElement.Language.Equals("{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}") ? "//" : "'");
                            _MoveEditPointUpToIncludeSpace(ep);
                            ep.StartOfLine();

                            EditPoint ep2 = node.CodeElement.EndPoint.CreateEditPoint();
                            ep2.LineDown();
                            ep2.StartOfLine();

                            uc.Open("Remove element '" + node.DisplayText + "'");
                            // Delete takes the character count measured forward from ep.
                            ep.Delete(ep2.AbsoluteCharOffset - ep.AbsoluteCharOffset);
                            uc.Close();
                        }
                    }
                    else
                    {
                        ICollapsible col = outliningIntegrator.GetCollapsibleFromCodeMapItem(node);
                        if (col != null)
                        {
                            uc.Open("Remove region '" + node.DisplayText + "'");
                            _SelectSpan(col.Extent.GetSpan(textView.TextBuffer.CurrentSnapshot), editorOperations);
                            editorOperations.Delete();
                            uc.Close();
                            IWpfTextView codeView = editorOperations.TextView as IWpfTextView;
                            codeView.VisualElement.Focus();
                        }
                    }
                }
                else
                    Common.Support.DisplayMessage(MessageKind.Info, "Remove");
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
                if (uc != null && uc.IsOpen)
                {
                    try
                    {
                        uc.SetAborted();
                        uc.Close();
                    }
                    catch { }
                }
            }
        }

        private static void _MoveEditPointUpToIncludeComment(EditPoint ep, string commentMarker)
        {
            bool bContinue = true;
            while (bContinue && ep.Line > 1)
            {
                ep.LineUp();

                string line = string.Empty;
                try
                {
                    // Reads the single line ep is on. A failed read leaves the empty string, which
                    // ends the walk just as a blank line would.
                    line = ep.GetLines(ep.Line, ep.Line + 1);
                }
                catch { }

                if (line.Trim().Length == 0 || !line.Trim().StartsWith(commentMarker))
                {
                    bContinue = false;
                    ep.LineDown();
                }
            }
        }

        /// <summary>
        /// Uses the same walk as _MoveEditPointUpToIncludeComment, but climbs over empty or
        /// whitespace-only lines and stops just below the first line with content.
        /// </summary>
        private static void _MoveEditPointUpToIncludeSpace(EditPoint ep)
        {
            bool bContinue = true;
            while (bContinue && ep.Line > 1)
            {
                ep.LineUp();

                string line = string.Empty;
                try
                {
                    line = ep.GetLines(ep.Line, ep.Line + 1);
                }
                catch { }

                if (line.Trim().Length != 0)
                {
                    bContinue = false;
                    ep.LineDown();
                }
            }
        }

        /// <summary>
        /// Marks the item with its own in-code highlight color.
        /// </summary>
        public static void HighlightInCode(CodeMapItem item, IWpfTextView textView)
        {
            try
            {
                HighlightInCode(item, textView, item.InCodeHighlightColor);
            }
            catch (System.Exception exc)
            {
                Common.Xout.LogExc(exc);
            }
        }

        /// <summary>
        /// The element is passed as CodeElement2, which is null for elements that are not one. A
        /// missing marker means nothing happens.
        /// </summary>
        public static void HighlightInCode(CodeMapItem item, IWpfTextView textView, HighlightColor color)
        {
            try
            {
                IMethodBlockMarkerAccessor mbha = null;
                textView.Properties.TryGetProperty("MethodBlockHighlighter72", out mbha);
                if (mbha != null)
                {
                    mbha.MarkMethod(item.CodeElement as CodeElement2, color);
                }
            }
            catch (System.Exception exc)
            {
                Common.Xout.LogExc(exc);
            }
        }

        /// <summary>
        /// Overload without a color; the one below also passes a color to the marker.
        /// </summary>
        public static void RemoveHighlight(CodeMapItem item, IWpfTextView textView)
        {
            try
            {
                IMethodBlockMarkerAccessor mbha = null;
                textView.Properties.TryGetProperty("MethodBlockHighlighter72", out mbha);
                if (mbha != null)
                {
                    mbha.UnmarkMethod(item.CodeElement as CodeElement2);
                }
            }
            catch (System.Exception exc)
            {
                Common.Xout.LogExc(exc);
            }
        }

        public static void RemoveHighlight(CodeMapItem item, IWpfTextView textView, HighlightColor color)
        {
            try
            {
                IMethodBlockMarkerAccessor mbha = null;
                textView.Properties.TryGetProperty("MethodBlockHighlighter72", out mbha);
                if (mbha != null)
                {
                    mbha.UnmarkMethod(item.CodeElement as CodeElement2, color);
                }
            }
            catch (System.Exception exc)
            {
                Common.Xout.LogExc(exc);
            }
        }

        /// <summary>
        /// Asks the view's marker to drop the element's history marking.
        /// </summary>
        public static void RemoveHighlightHistory(CodeMapItem item, IWpfTextView textView)
        {
            try
            {
                IMethodBlockMarkerAccessor mbha = null;
                textView.Properties.TryGetProperty("MethodBlockHighlighter72", out mbha);
                if (mbha != null)
                {
                    mbha.UnmarkMethodHistory(item.CodeElement as CodeElement2);
                }
            }
            catch (System.Exception exc)
            {
                Common.Xout.LogExc(exc);
            }
        }
    }
}
