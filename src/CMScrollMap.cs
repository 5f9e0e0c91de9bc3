/*
 * Draws marked code-element bodies as thin strips beside the editor's vertical scroll bar, and
 * moves the caret to an element when its strip is clicked. Marks are kept in _items as tracking
 * spans, so they follow edits to the buffer. Redraw turns them into y coordinates through the
 * vertical scroll bar each time it runs. Redraw runs when the viewport height changes, when
 * outlining regions collapse or expand, and after Add or Remove unless redraw is false.
 * RemoveAllItemsOfAKind does not redraw, so callers must call Redraw themselves. A favorite mark
 * overrides any history mark whose span it intersects.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.Text.Outlining;
using EnvDTE;
using EnvDTE80;
using SyvoRix.VELSAZA.Common;

namespace SyvoRix.VELSAZA.CodeMap
{
    internal class CMScrollMap : IWpfTextViewMargin, System.IDisposable
    {
        /// <summary>
        /// Width given to the UI host, and reported by MarginSize, when at least one of the two
        /// scroll map options is on.
        /// </summary>
        private const int _SCROLLMAP_WIDTH = 7;

        public ScrollMapUI scrollMapUI;

        /// <summary>
        /// Every current mark. Items whose tracked text has shrunk to nothing are pruned during
        /// Redraw.
        /// </summary>
        private List<CMScrollMapItem> _items = new List<CMScrollMapItem>();

        IWpfTextViewHost _wpfTextViewHost;
        ITextView _textView;
        IOutliningManager _outliningManager;
        /// <summary>
        /// Both flags are read once in the constructor. When both are false, the map is given zero
        /// width, so option changes only apply to views created afterwards.
        /// </summary>
        bool _addToScrollMapFavorites;
        bool _addToScrollMapHistory;

        // The VerticalScrollBar only exists when the scroll bar is enabled, it is a
        //  margin - can it be that someone has disabled the scroll bar but still have
        //  the code map open?
        IVerticalScrollBar _vsb;

        /// <summary>
        /// If the host or its text view is null, this returns before scrollMapUI is created. Redraw
        /// then does nothing and VisualElement returns null. Any exception is logged rather than
        /// thrown to the editor.
        /// </summary>
        public CMScrollMap(IWpfTextViewHost wpfTextViewHost, IOutliningManager outliningManager)
        {
            try
            {
                if (wpfTextViewHost == null)
                    return;
                _wpfTextViewHost = wpfTextViewHost;
                _textView = _wpfTextViewHost.TextView;
                if (_textView == null)
                    return;
                _outliningManager = outliningManager;

                _ConnectEvents();

                // Starts hidden. The first successful Redraw flips this to true, which also makes
                // MarginSize drop to zero.
                IsVisible = false;
                scrollMapUI = new ScrollMapUI(wpfTextViewHost.TextView);
                scrollMapUI.ScrollMapItemClick += new System.EventHandler<ScrollMapUI.ScrollMapItemClickEventArgs>(_scrollMapUI_ScrollMapItemClick);

                OptionsManager options = new OptionsManager();
                _addToScrollMapFavorites = (Boolean)options.LoadOption(OptionKind.AddToScrollMapFavorites);
                _addToScrollMapHistory = (Boolean)options.LoadOption(OptionKind.AddToScrollMapHistory);
                if (!_addToScrollMapFavorites && !_addToScrollMapHistory)
                    scrollMapUI.host.Width = 0;
                else
                    scrollMapUI.host.Width = _SCROLLMAP_WIDTH;
            }
            catch (Exception exc) { Xout.LogExc(exc); }
        }

        private void _ConnectEvents()
        {
            _textView.ViewportHeightChanged += new System.EventHandler(_TextView_ViewportHeightChanged);
            _wpfTextViewHost.Closed += new System.EventHandler(_wpfTextViewHost_Closed);
            if (_outliningManager != null)
            {
                _outliningManager.RegionsCollapsed += new System.EventHandler<RegionsCollapsedEventArgs>(_outliningManager_RegionsCollapsed);
                _outliningManager.RegionsExpanded += new System.EventHandler<RegionsExpandedEventArgs>(_outliningManager_RegionsExpanded);
            }
        }

        /// <summary>
        /// Each removal uses a new delegate over the same target and method, which equals the one
        /// added in _ConnectEvents, so the handlers really are detached.
        /// </summary>
        private void _DisconnectEvents()
        {
            try
            {
                _wpfTextViewHost.Closed -= new System.EventHandler(_wpfTextViewHost_Closed);
                _textView.ViewportHeightChanged -= new System.EventHandler(_TextView_ViewportHeightChanged);
                if (_outliningManager != null)
                {
                    _outliningManager.RegionsCollapsed -= new System.EventHandler<RegionsCollapsedEventArgs>(_outliningManager_RegionsCollapsed);
                    _outliningManager.RegionsExpanded -= new System.EventHandler<RegionsExpandedEventArgs>(_outliningManager_RegionsExpanded);
                }
            }
            catch { }
        }

        private void _wpfTextViewHost_Closed(object sender, EventArgs e)
        {
            try
            {
                // The host closing is the only point where the view and outlining subscriptions
                // are released.
                _DisconnectEvents();
            }
            catch (Exception exc) { Xout.LogExc(exc); }
        }

        /// <summary>
        /// Fetches the scroll bar margin lazily and caches it once found. While it is missing,
        /// every call retries and logs, and Redraw stops early.
        /// </summary>
        private bool _InitVSB()
        {
            if (_vsb == null)
            {
                try
                {
                    _vsb = (IVerticalScrollBar)_wpfTextViewHost.GetTextViewMargin(PredefinedMarginNames.VerticalScrollBar);
                }
                catch { }
                if (_vsb == null)
                {
                    Xout.LogInf("CMScrollMap, could not get vertical scroll bar, exiting");
                    return false;
                }
            }
            return _vsb != null;
        }

        private void _TextView_ViewportHeightChanged(object sender, System.EventArgs e)
        {
            try
            {
                Redraw();
            }
            catch (Exception exc) { Xout.LogExc(exc); }
        }

        private void _outliningManager_RegionsExpanded(object sender, RegionsExpandedEventArgs e)
        {
            try
            {
                Redraw();
            }
            catch (Exception exc) { Xout.LogExc(exc); }
        }

        private void _outliningManager_RegionsCollapsed(object sender, RegionsCollapsedEventArgs e)
        {
            try
            {
                Redraw();
            }
            catch (Exception exc) { Xout.LogExc(exc); }
        }

        // This call is a bit heavy, avoid making unnecessary redraw calls
        //  The properties on the _vsb are evaluated -multiple- times
        public void Redraw()
        {
            if (scrollMapUI == null)
                return;
            if (!_InitVSB())
                return;

            // Seems this object will always be invisible at the very
            //  first Redraw (even with m[height]="100%" set on [host])
            if (!IsVisible)
                IsVisible = true;

            // The UI is rebuilt from scratch on every call, so every surviving item is positioned
            // again against the current snapshot and scroll bar.
            scrollMapUI.Clear();
            List<CMScrollMapItem> itemsForRemoval = new List<CMScrollMapItem>();
            Microsoft.VisualStudio.Text.SnapshotSpan s;
            double yCoordStart, yCoordEnd;
            foreach (CMScrollMapItem item in _items)
            {
                s = item.TrackingSpan.GetSpan(_textView.TextBuffer.CurrentSnapshot);
                // An empty span means the text the item tracked was deleted. It is collected here
                // and removed after the loop, because _items cannot change while it is being
                // enumerated.
                if (s.IsEmpty)
                {
                    itemsForRemoval.Add(item);
                    continue;
                }

                // -1 marks a failed lookup. If either end throws, the item is skipped in this pass
                // but kept for later redraws.
                yCoordStart = -1;
                yCoordEnd = -1;
                try { yCoordStart = _vsb.GetYCoordinateOfBufferPosition(s.Start); }
                catch { }
                try { yCoordEnd = _vsb.GetYCoordinateOfBufferPosition(s.End); }
                catch { }
                if (yCoordStart != -1 && yCoordEnd != -1)
                    scrollMapUI.AddItem(yCoordStart, yCoordEnd,
                        item.TrackingSpan, item.Kind, item.HistoryLevel, item.ToolTip);
            }
            foreach (CMScrollMapItem i in itemsForRemoval)
                _items.Remove(i);
        }

        public void Add(CodeElement2 ce2, CMScrollMapItemKind kind, string toolTip, int historyLevel, bool redraw = true)
        {
            // The span comes from the element's body in the current view. With no span, nothing
            // changes and no redraw happens.
            SnapshotSpan? ss = Support.GetCodeElementBodySpan(ce2, _textView);
            if (ss == null)
            {
                Xout.LogInf("CodeMap.ScrollMapMargin.Add, returning empty handed");
                return;
            }

            // A history mark is dropped entirely when any favorite already intersects its span, so
            // favorites stay visible on top.
            if (kind == CMScrollMapItemKind.HistoryItem)
                if (_HasFavoriteMarking((SnapshotSpan)ss))
                    return;
            // Clears intersecting marks of the same kind first, so re-adding replaces rather than
            // duplicates. For example, adding a history mark for a method that already has one
            // leaves a single mark carrying the new historyLevel. A new favorite also removes
            // intersecting history marks.
            _Remove((SnapshotSpan)ss, kind);
            if (kind == CMScrollMapItemKind.FavoriteItem)
                _Remove((SnapshotSpan)ss, CMScrollMapItemKind.HistoryItem);

            ITrackingSpan tspan = null;
            // EdgeInclusive makes text typed at either edge of the body grow the span. If creating
            // the span fails, the item is not added.
            try { tspan = _textView.TextBuffer.CurrentSnapshot.CreateTrackingSpan(((SnapshotSpan)ss).Span, SpanTrackingMode.EdgeInclusive); }
            catch (Exception exc) { Xout.LogExc(exc); return; }

            CMScrollMapItem item = new CMScrollMapItem(tspan, kind, toolTip);
            // The level is stored only for history items; other kinds keep the constructor's
            // default of 0.
            if (item.Kind == CMScrollMapItemKind.HistoryItem)
                item.HistoryLevel = historyLevel;

            _items.Add(item);
            if (redraw)
                Redraw();
        }

        /// <summary>
        /// Drops every item of the given kind without redrawing; the strips stay on screen until
        /// the next Redraw.
        /// </summary>
        public void RemoveAllItemsOfAKind(CMScrollMapItemKind kind)
        {
            List<CMScrollMapItem> itemsForRemoval = new List<CMScrollMapItem>();
            foreach (CMScrollMapItem item in _items)
            {
                if (item.Kind == kind)
                    itemsForRemoval.Add(item);
            }
            foreach (CMScrollMapItem item in itemsForRemoval)
                _items.Remove(item);
        }

        public void Remove(CodeElement2 ce2, CMScrollMapItemKind kind, bool redraw = true)
        {
            SnapshotSpan? ss = Support.GetCodeElementBodySpan(ce2, _textView);
            if (ss == null)
            {
                Xout.LogInf("CodeMap.ScrollMapMargin.Add, returning ()");
                return;
            }

            // Any item of this kind whose span intersects the element's body is removed, not only
            // an exact match.
            _Remove((SnapshotSpan)ss, kind);

            if (redraw)
                Redraw();
        }

        private void _Remove(SnapshotSpan snapshotSpan, CMScrollMapItemKind kind)
        {
            List<CMScrollMapItem> itemsForRemoval = new List<CMScrollMapItem>();
            foreach (CMScrollMapItem i in _items)
            {
                if (i.TrackingSpan.GetSpan(_textView.TextBuffer.CurrentSnapshot).IntersectsWith(snapshotSpan))
                    if (i.Kind == kind)
                        itemsForRemoval.Add(i);
            }
            foreach (CMScrollMapItem i in itemsForRemoval)
                _items.Remove(i);
        }

        private bool _HasFavoriteMarking(SnapshotSpan snapshotSpan)
        {
            foreach (CMScrollMapItem i in _items)
                if (i.TrackingSpan.GetSpan(_textView.TextBuffer.CurrentSnapshot).IntersectsWith(snapshotSpan))
                    if (i.Kind == CMScrollMapItemKind.FavoriteItem)
                        return true;
            return false;
        }

        private void _scrollMapUI_ScrollMapItemClick(object sender, ScrollMapUI.ScrollMapItemClickEventArgs e)
        {
            try
            {
                Microsoft.VisualStudio.Text.Span mspan;
                // A zero-length span is widened to one character at its start, so the outlining
                // lookup and the scroll target cover real text.
                if (!e.Span.IsEmpty)
                    mspan = e.Span;
                else
                    mspan = new Microsoft.VisualStudio.Text.Span(e.Span.Start, 1);

                SnapshotSpan ss = new SnapshotSpan(_textView.TextBuffer.CurrentSnapshot, mspan);

                // If defining element is collapsed - expand it
                try
                {
                    // Expands every collapsed region over the target, so the caret does not land
                    // inside hidden text. If there is no outlining manager, the call throws, and
                    // the empty catch lets the jump go ahead.
                    IEnumerable<ICollapsed> collapsedRegs = _outliningManager.GetCollapsedRegions(ss);
                    foreach (ICollapsed ic in collapsedRegs)
                        _outliningManager.Expand(ic);
                }
                catch { }

                // For some reason the code window loses focus when the header element requests document context menu
                // Re-set the focus. This has no effect on requirement for extra mouse click to re-initalize the WM_KEYDOWN chain
                if (!_wpfTextViewHost.TextView.HasAggregateFocus)
                    _wpfTextViewHost.TextView.VisualElement.Focus();

                // Only the first character is centred, so long bodies scroll to their start
                // instead of to the middle of the whole span.
                SnapshotSpan ssPoint = new SnapshotSpan(ss.Start, 1);
                _wpfTextViewHost.TextView.ViewScroller.EnsureSpanVisible(ssPoint, EnsureSpanVisibleOptions.AlwaysCenter);
                _wpfTextViewHost.TextView.Caret.MoveTo(ssPoint.Start);
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }

        #region IWpfTextViewMargin Members

        FrameworkElement IWpfTextViewMargin.VisualElement
        {
            get { return scrollMapUI; }
        }

        #endregion

        #region ITextViewMargin Members

        bool ITextViewMargin.Enabled
        {
            get { return true; }
        }

        /// <summary>
        /// Answers only to this margin's own name, returning this instance through the view's
        /// property bag keyed by type.
        /// </summary>
        ITextViewMargin ITextViewMargin.GetTextViewMargin(string marginName)
        {
            try
            {
                if (!marginName.Equals("SyvoRixCodeMapScrollMapMargin"))
                    return null;
                return _wpfTextViewHost.TextView.Properties.GetOrCreateSingletonProperty<CMScrollMap>(() => { return this; });
            }
            catch (Exception exc) { Xout.LogExc(exc); return null; }
        }

        public bool IsVisible
        {
            get;
            set;
        }

        double ITextViewMargin.MarginSize
        {
            // Making this > 0 only causes other margins to draw incorrectly
            get {
                if (!_addToScrollMapFavorites && !_addToScrollMapHistory)
                    return 0d;
                // Once visible, the margin reports zero size. The strip is still drawn through the
                // host's width, but no space is taken from neighbouring margins.
                if (IsVisible)
                    return 0d;
                return _SCROLLMAP_WIDTH;
            }
        }
        #endregion

        void System.IDisposable.Dispose()
        {
            // Only drops the UI, which turns later Redraw calls into no-ops. Event subscriptions
            // are released solely by the host's Closed event.
            scrollMapUI = null;
        }
    }
}
