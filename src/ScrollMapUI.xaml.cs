/*
 * Draws a narrow canvas of clickable markers beside a text view, each marking a text region that
 * is tracked across edits. Callers clear the canvas and then add markers, giving pixel top and
 * bottom, a tracking span, a kind and a history level; kind and level choose the colours and
 * tooltip. Each marker keeps its tracking span in Tag. A click resolves that span against the
 * buffer's current snapshot and raises ScrollMapItemClick with the updated span.
 * HasHistoryItemAtSpan scans the same children and picks out history markers by fill colour, so it
 * only sees markers that were already added.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text;
using Span = Microsoft.VisualStudio.Text.Span;

namespace SyvoRix.VELSAZA.CodeMap {
    /// <summary>
    /// Code map scroll map control.
    /// </summary>
    public partial class ScrollMapUI : UserControl {

        #region Constructor, fields

        /// <summary>
        /// ctor
        /// </summary>
        public ScrollMapUI(ITextView textView) {
            InitializeComponent();
            _textView = textView;
            // The canvas starts with the translucent grey; host_MouseEnter and host_MouseLeave
            // switch between this brush and the opaque hover brush.
            host.Background = _brushBackgroundCanvas;
        } // Constr


        // Fields //
        private ITextView _textView;
        //
        // History brushes //
        private SolidColorBrush _brushBackgroundHistoryL1 = new SolidColorBrush(Color.FromArgb(96, 0, 0, 255));    // Levels 1
        private SolidColorBrush _brushBorderHistoryL1 = new SolidColorBrush(Color.FromArgb(128, 0, 0, 255));
        /// <summary>
        /// The three age bands use blue at falling alpha (fill 96, then 64, then 21 out of 255), so
        /// older history fades. HasHistoryItemAtSpan matches markers on these three fill colours.
        /// </summary>
        private SolidColorBrush _brushBackgroundHistoryL23 = new SolidColorBrush(Color.FromArgb(64, 0, 0, 255));    // Levels 2,3
        private SolidColorBrush _brushBorderHistoryL23 = new SolidColorBrush(Color.FromArgb(80, 0, 0, 255));
        private SolidColorBrush _brushBackgroundHistoryL45 = new SolidColorBrush(Color.FromArgb(21, 0, 0, 255));    // Levels 4,5
        private SolidColorBrush _brushBorderHistoryL45 = new SolidColorBrush(Color.FromArgb(32, 0, 0, 255));
        //
        // Favs brushes //
        private SolidColorBrush _brushBackgroundFavorite = new SolidColorBrush(Color.FromArgb(96, 255, 0, 0));
        /// <summary>
        /// Favorites use red at the same alphas as level-1 history, so only the colour separates
        /// them from history markers.
        /// </summary>
        private SolidColorBrush _brushBorderExtFavorite = new SolidColorBrush(Color.FromArgb(128, 255, 0, 0));
        //
        // Other //
        private SolidColorBrush _brushBackgroundCanvas = new SolidColorBrush(Color.FromArgb(176, 238, 238, 238));
        /// <summary>
        /// Same grey as the idle canvas but fully opaque (alpha 255 instead of 176), so the map
        /// stands out while the mouse is over it.
        /// </summary>
        private SolidColorBrush _brushBackgroundCanvasHover = new SolidColorBrush(Color.FromArgb(255, 238, 238, 238));
        private Thickness _borderThickness = new Thickness(1.0);
        #endregion // Constructor, fields


        #region Public members

        /// <summary>
        /// Clears the canvas
        /// </summary>
        public void Clear() {
            try {
                host.Children.Clear();
                // Forces a layout pass so the canvas shows as empty before any new markers are
                // added.
                UpdateLayout();
            }
            catch (Exception ex) { Common.Xout.LogExc(ex); }
        } // Clear

        /// <summary>
        /// Adds another item to the canvas.
        /// </summary>
        public void AddItem(double y1, double y2, ITrackingSpan trackingSpan, CMScrollMapItemKind kind, int historyLevel, string toolTip) {
            // y1 and y2 are canvas pixel offsets; the height is their difference, and _InitBorder
            // raises it to at least 3.
            try {
                Border border = new Border();
                _InitBorder(border, y2 - y1, y1, kind, toolTip, historyLevel);
                // The tracking span in Tag is what both the click handler and HasHistoryItemAtSpan
                // read back later.
                border.Tag = trackingSpan;
                border.MouseLeftButtonUp += new MouseButtonEventHandler(border_MouseLeftButtonUp);
                border.Cursor = Cursors.Hand;
                this.host.Children.Add(border);
            }
            catch (Exception ex) { Common.Xout.LogExc(ex); }
        } // AddItem

        /// <summary>
        /// Checks if there is a history item in the give span.
        /// The canvas has to be updated before this can be checked.
        /// </summary>
        public bool HasHistoryItemAtSpan(SnapshotSpan ss) {
            ITextSnapshot snap = _textView.TextBuffer.CurrentSnapshot;
            foreach (UIElement item in host.Children) {
                // Logs once for every child examined, so the log grows with the number of markers.
                Common.Xout.LogInf(1);

                // Look at borders that are history only
                Border border = item as Border; if (border == null) continue;
                // Compares colour values, not brush instances. A marker with no SolidColorBrush
                // background makes the cast yield null and throw. That throw is swallowed, and the
                // marker counts as non-history; favorites and history markers whose level is
                // outside 1 to 5 also end up as non-history.
                bool historyBorder = false; try {
                    historyBorder =
                        (border.Background as SolidColorBrush).Color.Equals(_brushBackgroundHistoryL1.Color)
                        || (border.Background as SolidColorBrush).Color.Equals(_brushBackgroundHistoryL23.Color)
                        || (border.Background as SolidColorBrush).Color.Equals(_brushBackgroundHistoryL45.Color);
                }
                catch {
                }
                if (!historyBorder) continue;

                // Get border tag as tracking span
                ITrackingSpan tspan = border.Tag as ITrackingSpan; if (tspan == null) continue;
                // The stored span is mapped to the current snapshot first, so edits made after the
                // marker was added are taken into account before the intersection test.
                if (tspan.GetSpan(snap).IntersectsWith(ss)) return true;
            }
            return false;
        } // HasHistoryItemAtSpan

        #endregion // Public members


        #region Events

        /// <summary>
        /// Occurs when a scroll map item is clicked.
        /// </summary>
        public event EventHandler<ScrollMapItemClickEventArgs> ScrollMapItemClick;

        /// <summary>
        /// Call the ScrollMapItemClick event.
        /// </summary>
        /// <param name="span"></param>
        private void OnScrollMapItemClick(Span span) {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            EventHandler<ScrollMapItemClickEventArgs> clickEvent = this.ScrollMapItemClick;
            if (clickEvent != null) {
                ScrollMapItemClickEventArgs eventArgs = new ScrollMapItemClickEventArgs(span);
                clickEvent(this, eventArgs);
            }
        } // OnScrollMapItemClick

        #region ScrollMapItemClickEventArgs

        /// <summary>
        /// Scroll map item click event arguments class.
        /// </summary>
        public class ScrollMapItemClickEventArgs : EventArgs {
            public Span Span { get; set; }
            public ScrollMapItemClickEventArgs(Span span) {
                this.Span = span;
            } // ctor
        }
        #endregion // ScrollMapItemClickEventArgs
        #endregion // Events


        #region Private members

        /// <summary>
        /// Raises the item click event with the clicked item's current span
        /// </summary>
        private void border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            try {
                Border border = sender as Border; if (border == null) return;
                ITrackingSpan trackingSpan = (border.Tag as ITrackingSpan); if (trackingSpan == null) return;

                // Resolving against the current snapshot gives the region's present position, not
                // its position when AddItem ran.
                SnapshotSpan currentSpan = trackingSpan.GetSpan(_textView.TextBuffer.CurrentSnapshot);
                this.OnScrollMapItemClick(currentSpan.Span);
            }
            catch (Exception ex) { Common.Xout.LogExc(ex); }
        } // border_MouseLeftButtonUp

        /// <summary>
        /// Inits a border
        /// </summary>
        private void _InitBorder(Border border, double height, double top, CMScrollMapItemKind kind, string toolTip, int historyLevel) {
            // Init border //
            border.Width = 5;
            // Keeps very short regions clickable: y1 = 40 and y2 = 41 give height 1, which is
            // raised to 3.
            if (height <= 3) height = 3;
            border.Height = height;

            // Set border properties from item kind, history age //
            string kindTxt = string.Empty;
            switch (kind) {
                case CMScrollMapItemKind.HistoryItem:
                    // Set brushes from history age //
                    kindTxt = "(history item, age: ";
                    // Level 1 maps to the strongest band, 2 and 3 to the middle band, and 4 and 5
                    // to the faintest. Any other level leaves both brushes unset and clears the
                    // tooltip kind text.
                    switch (historyLevel) {
                        case 1:
                            border.Background = _brushBackgroundHistoryL1;
                            border.BorderBrush = _brushBorderHistoryL1;
                            kindTxt += "very recent)";  // Level 1
                            break;
                        case 2:
                        case 3:
                            border.Background = _brushBackgroundHistoryL23;
                            border.BorderBrush = _brushBorderHistoryL23;
                            kindTxt += "recent)";       // Levels 2,3
                            break;
                        case 4:
                        case 5:
                            border.Background = _brushBackgroundHistoryL45;
                            border.BorderBrush = _brushBorderHistoryL45;
                            kindTxt += "older)";        // Levels 4,5
                            break;
                        default:
                            kindTxt = string.Empty;
                            break;
                    }
                    break;

                case CMScrollMapItemKind.FavoriteItem:
                    border.Background = _brushBackgroundFavorite;
                    border.BorderBrush = _brushBorderExtFavorite;
                    kindTxt = "(favorite item)";
                    break;
                // Unknown kinds get no brushes and an empty kind text; they are still drawn with
                // thickness and tooltip.
                default:
                    break;
            } // switch


            border.BorderThickness = _borderThickness;
            // For example, toolTip "Foo" with level 2 produces "Foo", then "(history item, age:
            // recent)", then a blank line and "Click to bring into view".
            border.ToolTip = string.Format("{0}\n{1}\n\n{2}", toolTip, kindTxt, "Click to bring into view");

            // Set left and top //
            Canvas.SetLeft(border, 1);
            // Left is 1 pixel so the 5-pixel marker sits inside the canvas; top is the caller's y1
            // unchanged.
            Canvas.SetTop(border, top);
        } // _InitBorder

        /// <summary>
        /// Host mouse enter
        /// </summary>
        private void host_MouseEnter(object sender, MouseEventArgs e) {
            try {
                // Errors are swallowed here, so a failed brush swap only leaves the old background
                // in place.
                host.Background = _brushBackgroundCanvasHover;
            }
            catch { }
        } // host_MouseEnter


        /// <summary>
        /// Host mouse leave
        /// </summary>
        private void host_MouseLeave(object sender, MouseEventArgs e) {
            try {
                host.Background = _brushBackgroundCanvas;
            }
            catch { }
        } // host_MouseLeave

        #endregion // Private members
    } // class ScrollMapUI
} // ns SyvoRix.VELSAZA.CodeMap
