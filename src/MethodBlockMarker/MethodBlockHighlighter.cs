/*
 * Keeps a per-view list of marks over code element bodies and paints them as full-width rectangles
 * on a dedicated adornment layer. The factory gives each C# or VB document view one highlighter,
 * stored as a singleton view property, with the background opacity percent read once from the
 * shared options. Mark and unmark calls resolve the element to its body span through
 * Support.GetCodeElementBodySpan, edit _marks and repaint. Timed marks start at full strength and
 * fade on an 80 ms timer until they are removed. Layout changes also trigger a repaint, so the
 * rectangles follow scrolling and edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using EnvDTE80;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.Utilities;
using SyvoRix.VELSAZA.CodeMap;
using SyvoRix.VELSAZA.Common;

namespace SyvoRix.VELSAZA.MethodBlockMarker
{
    #region MethodBlockHighlighterFactory
    /// <summary>
    /// Gives every C# and VB document view its method block highlighter, under "MethodBlockHighlighter72".
    /// </summary>
    [Export(typeof(IWpfTextViewCreationListener))]
    [ContentType("CSharp")]
    [ContentType("Basic")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    internal sealed class MethodBlockHighlighterFactory : IWpfTextViewCreationListener
    {
        /// <summary>
        /// The layer definition below and each highlighter both use this name to reach the layer,
        /// so the two uses must match.
        /// </summary>
        internal const string LayerName = "SyvoRixMethodBlockMarker";

        /// <summary>
        /// MEF reads the attributes on this exported field to define the layer, ordered above the
        /// selection and below the text. The null value only carries those attributes.
        /// </summary>
        [Export(typeof(AdornmentLayerDefinition))]
        [Name(LayerName)]
        [Order(After = PredefinedAdornmentLayers.Selection, Before = PredefinedAdornmentLayers.Text)]
        public AdornmentLayerDefinition MarkerLayerDefinition = null;

        //=========================================================================================
        public void TextViewCreated(IWpfTextView textView)
        //=========================================================================================
        {
            try
            {
                // GetOrCreateSingletonProperty runs the factory only when the key is absent, so a
                // view keeps a single highlighter. Other callers reach it through the same key and
                // interface.
                textView.Properties.GetOrCreateSingletonProperty<IMethodBlockMarkerAccessor>("MethodBlockHighlighter72",
                    () => new MethodBlockHighlighter(textView, (int)CodeMapMarginProvider.SharedOptions.LoadOption(OptionKind.OpacityCodeBackground)));
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }
    }
    #endregion

    #region MethodBlockHighlighter
    /// <summary>
    /// Paints the lines of code element bodies: user highlights, favorites, history and short-lived (timed) marks.
    /// </summary>
    internal sealed class MethodBlockHighlighter : IMethodBlockMarkerAccessor
    {
        /// <summary>
        /// The declaration order matters because _Redraw sorts by this enum. History marks are
        /// added first and Timed marks last.
        /// </summary>
        private enum _MarkKind { History, Favorite, User, Timed }

        private class _Mark
        {
            public ITrackingSpan Span;
            public HighlightColor Color;
            public _MarkKind Kind;
            /// <summary>
            /// This is a fade factor starting at 1. Only timed marks have it lowered.
            /// </summary>
            public double Opacity = 1;
        }

        /// <summary>
        /// Each 80 ms fade tick subtracts this from a timed mark's factor, so a fresh timed mark
        /// lasts about ten ticks.
        /// </summary>
        private const double _fadeStep = 0.1;

        private readonly IWpfTextView _view;
        private readonly IAdornmentLayer _layer;
        /// <summary>
        /// The base brush opacity as a fraction. For example, a setting of 40 gives 0.4.
        /// </summary>
        private readonly double _opacity;
        private readonly List<_Mark> _marks = new List<_Mark>();
        /// <summary>
        /// MarkMethodTimed restarts this timer, and its tick stops it once a tick finds no timed
        /// mark.
        /// </summary>
        private readonly DispatcherTimer _timerFade;

        //=========================================================================================
        public MethodBlockHighlighter(IWpfTextView view, int opacityAsPercent)
        //=========================================================================================
        {
            _view = view;
            _opacity = opacityAsPercent / 100d;
            _layer = view.GetAdornmentLayer(MethodBlockHighlighterFactory.LayerName);
            // This constructor starts the timer, so it is stopped right away.
            _timerFade = new DispatcherTimer(TimeSpan.FromMilliseconds(80), DispatcherPriority.Background, _timerFade_Tick, Dispatcher.CurrentDispatcher);
            _timerFade.Stop();
            _view.LayoutChanged += _view_LayoutChanged;
        }

        #region IMethodBlockMarkerAccessor

        //=========================================================================================
        public void MarkMethod(CodeElement2 ce, HighlightColor color)
        //=========================================================================================
        {
            try
            {
                // The color picks the kind, and _SetMark keeps one mark per kind per body start.
                // One body can therefore carry a user, a favorite and a history mark at once.
                _SetMark(ce, color, _KindOf(color));
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        //=========================================================================================
        public void UnmarkMethod(CodeElement2 ce)
        //=========================================================================================
        {
            try
            {
                // Only user-kind marks at this body are removed, whatever their color. Favorite,
                // history and timed marks stay.
                _Unmark(ce, m => m.Kind == _MarkKind.User);
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        //=========================================================================================
        public void UnmarkMethod(CodeElement2 ce, HighlightColor color)
        //=========================================================================================
        {
            try
            {
                // Matches by color across all kinds. Unmarking Olive removes a history mark set
                // with Olive, but one set with HighlightColor.History stays because the enum
                // values differ.
                _Unmark(ce, m => m.Color == color);
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        //=========================================================================================
        public void UnmarkMethodHistory(CodeElement2 ce)
        //=========================================================================================
        {
            try
            {
                // Olive and History both map to the History kind, so a mark set with either color
                // is removed here.
                _Unmark(ce, m => m.Kind == _MarkKind.History);
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        //=========================================================================================
        public void MarkMethodTimed(CodeElement2 ce)
        //=========================================================================================
        {
            try
            {
                // Timed marks are always yellow. A second timed mark on the same body replaces the
                // first and starts again at full strength.
                _SetMark(ce, HighlightColor.Yellow, _MarkKind.Timed);
                Support.RestartTimer(_timerFade);
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        //=========================================================================================
        public void MarkMethodTimedSingleOne(CodeElement2 ce)
        //=========================================================================================
        {
            try
            {
                // Every timed mark in the view is dropped first, so only this element flashes. If
                // its body is not found, the view is left with no timed mark.
                _marks.RemoveAll(m => m.Kind == _MarkKind.Timed);
                MarkMethodTimed(ce);
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }
        #endregion

        #region Marks

        //=========================================================================================
        private static _MarkKind _KindOf(HighlightColor color)
        //=========================================================================================
        {
            // FavoriteGreen gives Favorite, History and Olive give History, and every other value
            // (None, Yellow, Green, Blue/Cyan, Magenta) gives User.
            switch (color)
            {
                case HighlightColor.FavoriteGreen:
                    return _MarkKind.Favorite;
                case HighlightColor.History:
                case HighlightColor.Olive:
                    return _MarkKind.History;
                default:
                    return _MarkKind.User;
            }
        }

        /// <summary>
        /// Sets the element's mark of the given kind, replacing the one it had.
        /// </summary>
        //=========================================================================================
        private void _SetMark(CodeElement2 ce, HighlightColor color, _MarkKind kind)
        //=========================================================================================
        {
            // Null when no body span is found in this view. The call then changes nothing and does
            // not repaint.
            SnapshotSpan? body = Support.GetCodeElementBodySpan(ce, _view);
            if (!body.HasValue)
            {
                return;
            }

            // Matching uses kind and start position only, so a mark of the same kind at the same
            // start is replaced even if its color or end differs.
            _marks.RemoveAll(m => m.Kind == kind && _IsAt(m, body.Value));
            _marks.Add(new _Mark
            {
                Span = body.Value.Snapshot.CreateTrackingSpan(body.Value, SpanTrackingMode.EdgeExclusive),
                Color = color,
                Kind = kind
            });
            _Redraw();
        }

        //=========================================================================================
        private void _Unmark(CodeElement2 ce, Predicate<_Mark> which)
        //=========================================================================================
        {
            SnapshotSpan? body = Support.GetCodeElementBodySpan(ce, _view);
            if (!body.HasValue)
            {
                return;
            }

            // A mark is removed only if the caller's test holds and it starts where the body
            // starts.
            _marks.RemoveAll(m => which(m) && _IsAt(m, body.Value));
            _Redraw();
        }

        //=========================================================================================
        private static bool _IsAt(_Mark mark, SnapshotSpan body)
        //=========================================================================================
        {
            // The tracking span is mapped onto the body's snapshot and only the start positions
            // are compared. The end is ignored.
            return mark.Span.GetStartPoint(body.Snapshot).Position == body.Start.Position;
        }

        //=========================================================================================
        private void _timerFade_Tick(object sender, EventArgs e)
        //=========================================================================================
        {
            try
            {
                // This flag is set before the removal below, so the tick that removes the last
                // timed marks still sees them. The timer therefore stops on the following tick,
                // which finds none.
                bool anyTimed = false;
                foreach (_Mark mark in _marks)
                {
                    if (mark.Kind == _MarkKind.Timed)
                    {
                        mark.Opacity -= _fadeStep;
                        anyTimed = true;
                    }
                }
                // A mark is removed once its factor reaches 0 or less, about ten steps of 0.1 down
                // from 1.
                _marks.RemoveAll(m => m.Kind == _MarkKind.Timed && m.Opacity <= 0);
                if (!anyTimed)
                {
                    _timerFade.Stop();
                }
                // Repaints on every tick, including the last one, which only stops the timer.
                _Redraw();
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }
        #endregion

        #region Painting

        //=========================================================================================
        private void _view_LayoutChanged(object sender, TextViewLayoutChangedEventArgs e)
        //=========================================================================================
        {
            try
            {
                // All adornments are rebuilt on each layout, because rectangle positions depend on
                // the lines currently formatted.
                _Redraw();
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }

        /// <summary>
        /// Paints a full-width background behind the visible lines of each mark, history first, timed marks on top.
        /// </summary>
        //=========================================================================================
        private void _Redraw()
        //=========================================================================================
        {
            // Old adornments are cleared before the checks, so a closed view or one in mid-layout
            // shows nothing until the next repaint.
            _layer.RemoveAllAdornments();
            if (_view.IsClosed || _view.InLayout || _view.TextViewLines == null)
            {
                return;
            }

            ITextViewLineCollection lines = _view.TextViewLines;
            ITextSnapshot snapshot = _view.TextSnapshot;
            // Sorting by kind adds History marks first and Timed marks last.
            _marks.Sort((a, b) => a.Kind.CompareTo(b.Kind));
            foreach (_Mark mark in _marks)
            {
                SnapshotSpan span = mark.Span.GetSpan(snapshot);
                // Overlap is null for a mark wholly outside the formatted lines and for an empty
                // span. An empty span whose start is visible still passes the check below and
                // paints its one line.
                SnapshotSpan? visible = lines.FormattedSpan.Overlap(span);
                if (!visible.HasValue && !lines.FormattedSpan.Contains(span.Start))
                {
                    continue;
                }

                SnapshotPoint first = visible.HasValue ? visible.Value.Start : span.Start;
                // End is exclusive, so End - 1 is the last visible character. For example, a
                // visible span of 100 to 250 runs from line of 100 to line of 249. For an empty
                // span both points are its start, which gives one line's height.
                SnapshotPoint last = visible.HasValue ? visible.Value.End - 1 : span.Start;
                double top = lines.GetTextViewLineContainingBufferPosition(first).Top;
                double bottom = lines.GetTextViewLineContainingBufferPosition(last).Bottom;

                SolidColorBrush brush = new SolidColorBrush(_ColorOf(mark.Color));
                // Timed marks use twice the base opacity. With a base of 0.3, a fresh timed mark
                // paints at 0.6 and loses 0.06 per tick, while other marks stay at 0.3.
                brush.Opacity = (mark.Kind == _MarkKind.Timed ? 2 * _opacity : _opacity) * mark.Opacity;
                // A frozen brush can no longer change, so WPF need not track changes to it.
                brush.Freeze();

                // The rectangle spans the whole viewport width regardless of indent, and Max keeps
                // its height from going negative.
                Rectangle rect = new Rectangle { Width = _view.ViewportWidth, Height = Math.Max(0, bottom - top), Fill = brush };
                Canvas.SetLeft(rect, _view.ViewportLeft);
                Canvas.SetTop(rect, top);
                // OwnerControlled positioning leaves the rectangle where Canvas placed it. Tying
                // it to the span lets the layer drop it when those lines are reformatted.
                _layer.AddAdornment(AdornmentPositioningBehavior.OwnerControlled, span, null, rect, null);
            }
        }

        //=========================================================================================
        private static Color _ColorOf(HighlightColor color)
        //=========================================================================================
        {
            // Blue and Cyan are one enum value, so the Cyan case covers both. None, Yellow and any
            // other value fall through to yellow.
            switch (color)
            {
                case HighlightColor.Green:
                    return Colors.LimeGreen;
                case HighlightColor.Cyan:
                    return Colors.Cyan;
                case HighlightColor.Magenta:
                    return Colors.Magenta;
                case HighlightColor.Olive:
                case HighlightColor.History:
                    return Colors.Olive;
                case HighlightColor.FavoriteGreen:
                    return Colors.Green;
                default:
                    return Colors.Yellow;
            }
        }
        #endregion
    }
    #endregion
}
