/*
 * Builds the WPF side panel that shows a tree of code items next to an editor view, and turns the
 * user's input on it into events that subscribers act on. The constructor reads options once and
 * sets the panel's side, colour, cursor and scale resources. Mouse, keyboard, drag-and-drop and
 * context-menu input on the tree `tvw1` is raised as NodeHover, Dropped, NodeDoubleClick,
 * MenuOperation, ItemCollapseToggle, WidthChanged and FilterBy. The panel itself never navigates,
 * reorders or resizes; subscribers do that. In auto-hide mode, and for the filter box, pairs of
 * one-shot 250 ms dispatcher timers read "mouse is inside" flags to decide whether to show or
 * hide. A one-shot skip flag stops text the code writes into the filter box from being raised as a
 * user filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.VisualStudio.Text.Editor;
using EnvDTE80;
using System.Windows.Media.Animation;
using SyvoRix.VELSAZA.Common;
using Microsoft.VisualStudio.Shell;

namespace SyvoRix.VELSAZA.CodeMap
{
    public partial class CodeMapMarginUI : UserControl
    {
        /// <summary>
        /// Prompt text shown in the empty filter box. GotFocus, LostFocus, MouseLeave and
        /// _ClearFilter compare the box text to it exactly, to tell the prompt apart from a real
        /// filter.
        /// </summary>
        private const string _FILTER_BY = "Enter text to filter by...";
        /// <summary>
        /// Prefix put in front of a non-empty filter when the box loses focus and cut off again
        /// when it gets focus; its Length is the Substring offset used to remove it.
        /// </summary>
        private const string _FILTERED_BY = "Filtered by: ";
        /// <summary>
        /// Editor view. It gets keyboard focus back after single-click navigation, and it is the
        /// reference element for splitter drags when the panel is on the left side.
        /// </summary>
        IWpfTextView _textView;
        /// <summary>
        /// Read only once, in the constructor. When true, the strip, splitter and hide/show timer
        /// logic is active. When false, the auto-hide mouse handlers return at once and a splitter
        /// double-click toggles minimise instead.
        /// </summary>
        private bool _autoHideMode;
        /// <summary>
        /// Combined with tvw1.UseAnimations to pick the durations in the expand and collapse
        /// animations.
        /// </summary>
        private bool _useAnimations;
        private OptionsManager _options;
        /// <summary>
        /// Background option kept as an int; SetSplitterInactiveColor compares it to
        /// BackgroundKind.Light to pick the light or dark gray splitter resource.
        /// </summary>
        private int _background;
        /// <summary>
        /// Height of the bottom info panel, captured on the first scroll change where it is still
        /// zero; the show threshold in the scroll handler uses it.
        /// </summary>
        private double _panelBottomInfoHeight;
        /// <summary>
        /// Kept for the context menu, which reads WorkbenchVisible and SortOrder from it each time
        /// the menu opens.
        /// </summary>
        private LoadedOptions _loadedOptions;

        /// <summary>
        /// Set once from the loaded options. It decides which splitter is collapsed to zero width
        /// and whether a horizontal drag delta is negated when resizing.
        /// </summary>
        public OptionsManager.SideKind Side { get; set; }

        /// <summary>
        /// When set, auto hide is not started while the keyboard focus is within Code Map.
        /// </summary>
        private bool _noAutohideOnKeyboardFocus = true;

        /// <summary>
        /// InitializeComponent runs outside the try so that the named XAML elements exist before
        /// any option is applied. If a step inside the try throws, the error is logged and every
        /// later step is skipped, so those settings keep their XAML or field defaults.
        /// </summary>
        public CodeMapMarginUI(IWpfTextView textView, LoadedOptions loadedOptions, OptionsManager options)
        {
            InitializeComponent();

            try
            {
                this._textView = textView;
                this._autoHideMode = loadedOptions.AutoHideMode;
                this._useAnimations = loadedOptions.UseAnimations;
                this._options = options;
                this._loadedOptions = loadedOptions;

                // In auto-hide mode the panel starts collapsed: passing false shows the narrow
                // txtCodeMap strip and hides both splitters until the user expands the panel.
                if (this._autoHideMode)
                {
                    _SetAutoHideControlsVisibility(false);

                    // The control-level tooltip is removed here, so in auto-hide mode only the
                    // splitters show a hint.
                    this.splitLeftMargin.ToolTip = "Click and drag to adjust Code Map width";
                    this.splitRightMargin.ToolTip = this.splitLeftMargin.ToolTip;
                    this.ToolTip = null;
                }

                Side = loadedOptions.Side;
                // Only the splitter on the editor side takes drags. With the panel on the right,
                // the right splitter gets zero width; on the left, the left splitter does, and the
                // strip label is rotated by 90 degrees and aligned left.
                if (Side == OptionsManager.SideKind.Right)
                {
                    this.splitRightMargin.Width = 0;
                }
                else
                {
                    this.splitLeftMargin.Width = 0;
                    this.rotateTr.Angle = 90;
                    this.txtCodeMap.TextAlignment = TextAlignment.Left;
                }

                // When the filter is set to stay visible, IsFiltering is turned on once and never
                // turned off, because the filter hide timer is only started when this option is
                // false.
                if ((bool)options.LoadOption(OptionKind.FilterAlwaysVisible))
                {
                    _SetFilterAutoHideControlsVisibility(true);
                    this.txtFilter.ToolTip = this.txtFilter.ToolTip + "\n(you can set this to auto hide, see the options dialog)";
                }

                // Dark_Black replaces a set of colour resources with fixed RGB values. Light, and
                // any unrecognised value, only set the foreground to the system control text
                // colour and leave the other colours as XAML defines them.
                this._background = (int)options.LoadOption(OptionKind.Background);
                switch (this._background)
                {
                    case (int)OptionsDialogUI.BackgroundKind.Dark_Black:
                        this.Resources["colorBackground"] = Color.FromRgb(60, 60, 60);
                        this.Resources["colorForeground"] = Color.FromRgb(204, 199, 170);
                        this.Resources["colorForegroundUrl"] = Color.FromRgb(128, 128, 255);
                        this.Resources["colorRegions"] = Color.FromRgb(204, 199, 170);
                        this.Resources["colorBorderInterfaces"] = Color.FromArgb(144, 188, 183, 154);

                        // Copies the dark variant of the orange splitter colour into the key that
                        // the splitter uses, so SetSplitterInactiveColor(true) later picks up the
                        // dark variant.
                        this.Resources["colorSplitterOrange"] = Resources["colorSplitterOrange_Dark"];

                        this.Resources["colorThumbNormal"] = Color.FromRgb(108, 108, 108);
                        this.Resources["colorThumbNormalBorder"] = Color.FromRgb(108, 108, 108);

                        break;
                    case (int)OptionsDialogUI.BackgroundKind.Light:
                    default:
                        this.Resources["colorForeground"] = SystemColors.ControlTextBrush.Color;
                        break;
                }

                // The selected-item foreground is always the system control text colour, whatever
                // background was chosen.
                this.Resources["colorForegroundSelected"] = SystemColors.ControlTextBrush.Color;
                if (((bool)options.LoadOption(OptionKind.SingleClickNavigation)))
                {
                    // Swaps the tree's cursor resource for the hand cursor, so the pointer itself
                    // shows that a single click navigates.
                    this.Resources["cursor"] = this.Resources["cursorHand"];
                }

                if ((bool)options.LoadOption(OptionKind.UseCondensedParameterList))
                {
                    this.Resources["parameterListScaleX"] = 1.0d - Convert.ToDouble(options.LoadOption(OptionKind.CondenseParameterListBy)) / 100d;
                }

                // Loaded last, so if an earlier step throws, the field keeps its initialiser value
                // of true.
                _noAutohideOnKeyboardFocus = (bool)options.LoadOption(OptionKind.NoAutohideOnKeyboardFocus);
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Clamps the intensity to 1..3 and then copies fifteen intensity-suffixed resources onto
        /// their plain keys. For example, 0 becomes 1, so colorRedBegin takes the value of
        /// colorRedBegin_intensity1; 7 becomes 3. The clamp keeps the built key names within the
        /// suffixes that exist.
        /// </summary>
        public void SetColorIntensities(int intensity)
        {
            if (intensity < 1)
            {
                intensity = 1;
            }
            if (intensity > 3)
            {
                intensity = 3;
            }

            Resources["colorGrayscaleBegin"] = Resources[string.Format("colorGrayscaleBegin_intensity{0}", intensity)];
            Resources["colorGrayscaleEnd"] = Resources[string.Format("colorGrayscaleEnd_intensity{0}", intensity)];
            Resources["colorGrayscaleBorder"] = Resources[string.Format("colorGrayscaleBorder_intensity{0}", intensity)];
            Resources["colorDarkBegin"] = Resources[string.Format("colorDarkBegin_intensity{0}", intensity)];
            Resources["colorDarkEnd"] = Resources[string.Format("colorDarkEnd_intensity{0}", intensity)];
            Resources["colorDarkBorder"] = Resources[string.Format("colorDarkBorder_intensity{0}", intensity)];
            Resources["colorRedBegin"] = Resources[string.Format("colorRedBegin_intensity{0}", intensity)];
            Resources["colorRedEnd"] = Resources[string.Format("colorRedEnd_intensity{0}", intensity)];
            Resources["colorRedBorder"] = Resources[string.Format("colorRedBorder_intensity{0}", intensity)];
            Resources["colorGreenBegin"] = Resources[string.Format("colorGreenBegin_intensity{0}", intensity)];
            Resources["colorGreenEnd"] = Resources[string.Format("colorGreenEnd_intensity{0}", intensity)];
            Resources["colorGreenBorder"] = Resources[string.Format("colorGreenBorder_intensity{0}", intensity)];
            Resources["colorBlueBegin"] = Resources[string.Format("colorBlueBegin_intensity{0}", intensity)];
            Resources["colorBlueEnd"] = Resources[string.Format("colorBlueEnd_intensity{0}", intensity)];
            Resources["colorBlueBorder"] = Resources[string.Format("colorBlueBorder_intensity{0}", intensity)];
        }

        /// <summary>
        /// Converts a percentage to a 0..1 opacity, for example 40 gives 0.4. Nothing is clamped,
        /// so values outside 0..100 pass through unchanged.
        /// </summary>
        public void SetParameterListOpacity(int opacityAsPercent)
        {
            var opacity = opacityAsPercent / 100d;
            this.Resources["opacityParameterList"] = opacity;
        }

        /// <summary>
        /// Same percent-to-fraction conversion as SetParameterListOpacity, written to the
        /// opacityRegions resource instead.
        /// </summary>
        public void SetRegionsOpacity(int opacityAsPercent)
        {
            var opacity = opacityAsPercent / 100d;
            this.Resources["opacityRegions"] = opacity;
        }

        #region Hovering

        /// <summary>
        /// Carries the node the mouse has just moved onto; NodeHover subscribers read it.
        /// </summary>
        internal class NodeHoverEventArgs : EventArgs
        {
            public CodeMapItem Node { get; set; }

            public NodeHoverEventArgs(CodeMapItem node)
            {
                this.Node = node;
            }
        }

        // Fires on moving the mouse to a new TreeViewItem header. Fires even when dropping docments.
        internal event EventHandler<NodeHoverEventArgs> NodeHover;
        /// <summary>
        /// Raises NodeHover. The delegate is copied to a local so that the null check and the call
        /// use the same reference.
        /// </summary>
        protected void OnNodeHover(CodeMapItem node)
        {
            // make a temporary copy in case the event handler sets it to null on another thread
            EventHandler<NodeHoverEventArgs> temp = this.NodeHover;

            // if any client needs the event fired, call their delegates
            if (temp != null)
            {
                temp.Invoke(this, new NodeHoverEventArgs(node));
            }
        }

        /// <summary>
        /// Node handled by the last processed MouseMove, or null when the hovered header was not a
        /// CodeMapItem; MouseMove uses it to decide whether a drag may start.
        /// </summary>
        CodeMapItem _lastHovered;
        /// <summary>
        /// Mouse position, relative to this control, of the last processed move. PreviewMouseDown
        /// and PreviewMouseUp also reset it, so after a press the next 7 px of vertical movement
        /// are ignored.
        /// </summary>
        Point _lastMouseMovePosition;
        /// <summary>
        /// Class item currently marked with IsLastHoveredClassItem; MouseEnter and MouseLeave keep
        /// at most one class item marked at a time.
        /// </summary>
        CodeMapItem _lastHoveredClassItem;
        /// <summary>
        /// Moves of less than 7 px vertically are dropped entirely: no hover event and no drag
        /// start. From Y 100, moving to Y 105 returns early, while Y 108 is processed and becomes
        /// the new reference. Horizontal moves alone never pass. Because PreviewMouseDown stores
        /// the press point, a drag starts only after the pointer has moved 7 px up or down from
        /// where the button went down.
        /// </summary>
        private void treeViewItem_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                TreeViewItem tviSender = sender as TreeViewItem;
                if (tviSender == null)
                {
                    return;
                }

                CodeMapItem node = tviSender.Header as CodeMapItem;
                if (node != null)
                {
                    // Measured relative to the whole control, not the item, so the tolerance check
                    // keeps working while the pointer crosses from one item into the next.
                    Point mousePosition = e.GetPosition(this);

                    // help with reducing flickering:
                    double moveTolerance = 7;
                    if (Math.Abs(mousePosition.Y - _lastMouseMovePosition.Y) < moveTolerance)
                    {
                        return;
                    }

                    _lastMouseMovePosition = mousePosition;

                    // Each processed move raises NodeHover, even when the node is the same as last
                    // time; the 7 px filter is the only throttle.
                    _lastHovered = node;
                    OnNodeHover(node);
                }
                else
                {
                    _lastHovered = null;
                }

                // dragging
                if (_lastHovered != null)
                {
                    // A drag starts only for nodes that are not implemented-interface headers, and
                    // only while the left button is held. The node is selected first. DoDragDrop
                    // does not return until the drop finishes or is cancelled, and the payload
                    // wraps the TreeViewItem container rather than the CodeMapItem.
                    if (!node.IsImplementedInterface && e.LeftButton == MouseButtonState.Pressed)
                    {
                        node.IsSelected = true;
                        DragDropEffects de = DragDrop.DoDragDrop(this.tvw1, new DragDropData(tviSender), DragDropEffects.Move);
                    }
                }

                // MouseMove bubbles through the nested TreeViewItems, so marking it handled stops
                // the enclosing parent items from processing the same move as a hover or drag of
                // their own.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Marks the class that owns the hovered node (the node itself if it is a class, otherwise
        /// its ParentItem) and unmarks the previous one if it is different. It also shows the
        /// favourite star on plain member nodes.
        /// </summary>
        private void treeViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                TreeViewItem tviSender = sender as TreeViewItem;
                if (tviSender == null)
                {
                    return;
                }

                CodeMapItem node = tviSender.Header as CodeMapItem;

                // Help with single click navigation for interface implementations - highlight class item
                if (node != null)
                {
                    CodeMapItem nodeAsClass = node.IsClassType ? node : node.ParentItem;
                    if (nodeAsClass != null)
                    {
                        if (_lastHoveredClassItem != nodeAsClass && _lastHoveredClassItem != null)
                        {
                            _lastHoveredClassItem.IsLastHoveredClassItem = false;
                        }

                        _lastHoveredClassItem = nodeAsClass;
                        _lastHoveredClassItem.IsLastHoveredClassItem = true;
                    }

                    // Favourites, classes, interface headers, named bookmarks, bookmark containers
                    // and regions are excluded, so only ordinary members get the hover star.
                    // MouseLeave uses the same six-part condition to hide it again, so the two
                    // must change together.
                    if (!node.IsFavorite && !node.IsClassType && !node.IsImplementedInterface && !node.IsNamedBookmark && !node.IsNamedBookmarksContainer && !node.IsRegion)
                    {
                        node.ImageFavoriteVisible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// The class mark is cleared only when the mouse leaves the marked class item itself.
        /// Leaving a member keeps its parent class marked until MouseEnter on another item moves
        /// the mark.
        /// </summary>
        private void treeViewItem_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                TreeViewItem tviSender = sender as TreeViewItem;
                if (tviSender == null)
                {
                    return;
                }

                CodeMapItem node = tviSender.Header as CodeMapItem;

                if (node != null)
                {
                    // Help with single click navigation for interface implementations - unhighlight class item
                    if (_lastHoveredClassItem == node)
                    {
                        _lastHoveredClassItem.IsLastHoveredClassItem = false;
                        _lastHoveredClassItem = null;
                    }

                    if (!node.IsFavorite && !node.IsClassType && !node.IsImplementedInterface && !node.IsNamedBookmark && !node.IsNamedBookmarksContainer && !node.IsRegion)
                    {
                        node.ImageFavoriteVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        #endregion

        #region Drag and drop

        /// <summary>
        /// Wraps the dragged TreeViewItem in a type of its own, so that
        /// GetDataPresent(typeof(DragDropData)) tells drags started inside this tree apart from any
        /// other dragged data, such as documents.
        /// </summary>
        internal class DragDropData
        {
            public TreeViewItem TreeViewItem;

            public DragDropData(TreeViewItem tvi) { this.TreeViewItem = tvi; }
        }

        /// <summary>
        /// Decides whether a drop on this item is allowed and which half-indicator to show.
        /// Reordering is offered only between siblings: same ParentItem, same InterfaceItem, not
        /// the same node, and a target that is not an interface header, named bookmark or bookmark
        /// container. A drop that would leave the item where it is gets no effect.
        /// </summary>
        private void treeViewItem_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                TreeViewItem tviSender = sender as TreeViewItem;
                if (tviSender == null)
                {
                    return;
                }

                CodeMapItem node = tviSender.Header as CodeMapItem;

                // help with getting parent treeviewitem
                TreeViewItem parentTvi = null;
                // Walks up the visual tree from the hovered container until it finds an enclosing
                // TreeViewItem. For items at the top level of tvw1 none exists and parentTvi stays
                // null.
                DependencyObject thisContainer = tviSender;
                while (parentTvi == null && thisContainer != null)
                {
                    thisContainer = VisualTreeHelper.GetParent(thisContainer);
                    if (thisContainer != null && thisContainer.GetType() == typeof(TreeViewItem))
                    {
                        parentTvi = thisContainer as TreeViewItem;
                    }
                }

                if (node != null && e.Data.GetDataPresent(typeof(DragDropData)))
                {
                    DragDropData data = e.Data.GetData(typeof(DragDropData)) as DragDropData;
                    TreeViewItem draggedTreeViewItem = data.TreeViewItem;
                    FrameworkElement fe = sender as FrameworkElement;

                    // The item's midpoint splits it into an upper "above" half and a lower "below"
                    // half. With ActualHeight 21 it is 10, so Y <= 10 means above. Drop uses the
                    // same rule, so the indicator shown matches IsPositionAbove.
                    int middleActualHeight = (int)(fe.ActualHeight / 2);
                    Point relativePoint = e.GetPosition(fe);

                    int sourceIndex = -1;
                    int targetIndex = -1;

                    CodeMapItem nodeSource = draggedTreeViewItem.Header as CodeMapItem;
                    // Items with different parents, or a node dropped on itself, are refused
                    // outright; the InterfaceItem check below also keeps members of different
                    // implemented interfaces from mixing.
                    if (nodeSource != null && nodeSource != node && nodeSource.ParentItem == node.ParentItem
                        && !node.IsImplementedInterface && !node.IsNamedBookmark && !node.IsNamedBookmarksContainer
                        )
                    {
                        if (nodeSource.InterfaceItem == node.InterfaceItem)
                        {
                            if (parentTvi != null)
                            {
                                e.Effects = DragDropEffects.Move;

                                // get indexes
                                targetIndex = parentTvi.ItemContainerGenerator.IndexFromContainer(tviSender);
                                // Indexes come from the parent container's generator. If either
                                // container is not generated under that parent, the result is -1
                                // and the no-op test below is skipped.
                                sourceIndex = parentTvi.ItemContainerGenerator.IndexFromContainer(draggedTreeViewItem);

                                // dropping right next to the dragged item keeps it in place, so there is nothing to move
                                if (targetIndex != -1 && sourceIndex != -1)
                                {
                                    // Example: dragging index 3 over index 4, upper half, means
                                    // "above 4", which is where 3 already sits. Over index 2,
                                    // lower half, means "below 2", the same place again. Both
                                    // cases are refused.
                                    if (targetIndex == sourceIndex + 1 && relativePoint.Y <= middleActualHeight)
                                    {
                                        e.Effects = DragDropEffects.None;
                                    }

                                    if (targetIndex == sourceIndex - 1 && relativePoint.Y > middleActualHeight)
                                    {
                                        e.Effects = DragDropEffects.None;
                                    }
                                }
                            }
                        }
                        else
                        {
                            e.Effects = DragDropEffects.None;
                        }
                    }
                    else
                    {
                        e.Effects = DragDropEffects.None;
                    }

                    // Only one of the up and down indicators is set at a time, and each property
                    // is written only when its value changes, so repeated DragOver calls over the
                    // same half do not keep reassigning it.
                    if (e.Effects == DragDropEffects.Move)
                    {
                        if (relativePoint.Y <= middleActualHeight)
                        {
                            if (node.IsDragIndicatorDn)
                            {
                                node.IsDragIndicatorDn = false;
                            }

                            if (!node.IsDragIndicatorUp)
                            {
                                node.IsDragIndicatorUp = true;
                            }
                        }
                        else
                        {
                            if (node.IsDragIndicatorUp)
                            {
                                node.IsDragIndicatorUp = false;
                            }

                            if (!node.IsDragIndicatorDn)
                            {
                                node.IsDragIndicatorDn = true;
                            }
                        }
                    }
                    else
                    {
                        // When the drop is refused, both indicators are cleared, so moving onto a
                        // forbidden target removes any line left from an earlier allowed position.
                        node.IsDragIndicatorUp = false;
                        node.IsDragIndicatorDn = false;
                    }

                    // Marked handled so that enclosing TreeViewItems do not re-evaluate the same
                    // DragOver against their own headers.
                    e.Handled = true;
                }
                else
                {
                    // Foreign drag data, or a header that is not a CodeMapItem, gets no effect and
                    // is left unhandled.
                    e.Effects = DragDropEffects.None;
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Only marks internal drags over code items as handled, so parent items do not also
        /// process the enter; all the drop rules are in DragOver.
        /// </summary>
        private void treeViewItem_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                TreeViewItem tviSender = sender as TreeViewItem;
                if (tviSender == null)
                {
                    return;
                }

                if (e.Data.GetDataPresent(typeof(DragDropData)))
                {
                    CodeMapItem node = tviSender.Header as CodeMapItem;
                    if (node != null)
                    {
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Clears both indicators when an internal drag leaves an item, so a line drawn during
        /// DragOver does not stay behind on the item that was left.
        /// </summary>
        private void treeViewItem_DragLeave(object sender, DragEventArgs e)
        {
            try
            {
                TreeViewItem tviSender = sender as TreeViewItem;
                if (tviSender == null)
                {
                    return;
                }

                CodeMapItem node = tviSender.Header as CodeMapItem;
                if (node != null)
                {
                    if (e.Data.GetDataPresent(typeof(DragDropData)))
                    {
                        if (node.IsDragIndicatorDn)
                        {
                            node.IsDragIndicatorDn = false;
                        }

                        if (node.IsDragIndicatorUp)
                        {
                            node.IsDragIndicatorUp = false;
                        }

                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Describes a finished drop: the dragged node, the node it was dropped on, and whether it
        /// landed in the upper half of that target, meaning before it.
        /// </summary>
        internal class DroppedEventArgs : EventArgs
        {
            public CodeMapItem DDSource { get; set; }
            public CodeMapItem DDTarget { get; set; }
            public bool IsPositionAbove { get; set; }

            public DroppedEventArgs(CodeMapItem source, CodeMapItem target, bool isPositionAbove)
            {
                this.DDSource = source;
                this.DDTarget = target;
                this.IsPositionAbove = isPositionAbove;
            }
        }

        internal event EventHandler<DroppedEventArgs> Dropped;
        /// <summary>
        /// Raises Dropped; the subscriber does the actual reordering, because the drop handler only
        /// reports the positions.
        /// </summary>
        public void OnDropped(CodeMapItem source, CodeMapItem target, bool isPositionAbove)
        {
            // make a temporary copy in case the event handler sets it to null on another thread
            EventHandler<DroppedEventArgs> temp = this.Dropped;

            // if any client needs the event fired, call their delegates
            if (temp != null)
            {
                temp.Invoke(this, new DroppedEventArgs(source, target, isPositionAbove));
            }
        }

        /// <summary>
        /// Converts a drop into a Dropped event with the source node taken from the payload's
        /// container. Only the indicator for the half that was hit is cleared before the event is
        /// raised. The sibling and no-op rules are not checked again here; they are applied in
        /// DragOver.
        /// </summary>
        private void treeViewItem_Drop(object sender, DragEventArgs e)
        {
            try
            {
                TreeViewItem tviSender = sender as TreeViewItem;
                if (tviSender == null)
                {
                    return;
                }

                CodeMapItem node = tviSender.Header as CodeMapItem;
                if (node != null)
                {
                    if (e.Data.GetDataPresent(typeof(DragDropData)))
                    {
                        DragDropData data = e.Data.GetData(typeof(DragDropData)) as DragDropData;
                        TreeViewItem draggedTreeViewItem = data.TreeViewItem;
                        CodeMapItem sourceNode = draggedTreeViewItem.Header as CodeMapItem;
                        FrameworkElement fe = sender as FrameworkElement;

                        int middleActualHeight = (int)(fe.ActualHeight / 2);
                        if (e.GetPosition(fe).Y <= middleActualHeight)
                        {
                            node.IsDragIndicatorUp = false;
                            OnDropped(sourceNode, node, true);
                        }
                        else
                        {
                            node.IsDragIndicatorDn = false;
                            OnDropped(sourceNode, node, false);
                        }

                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        #endregion

        #region Node double click and enter key

        /// <summary>
        /// UseLineInfo is true only when a single click lands on the imageHistory element; Enter
        /// and a real double-click pass false.
        /// </summary>
        internal class NodeDoubleClickEventArgs : EventArgs
        {
            public CodeMapItem Node { get; set; }
            public bool UseLineInfo { get; set; }       // for history operations

            public NodeDoubleClickEventArgs(CodeMapItem node, bool useLineInfo)
            {
                this.Node = node;
                this.UseLineInfo = useLineInfo;
            }
        }

        internal event EventHandler<NodeDoubleClickEventArgs> NodeDoubleClick;
        /// <summary>
        /// Raises NodeDoubleClick. Real double-clicks, the Enter key and single-click navigation
        /// all go through this one method.
        /// </summary>
        protected void OnNodeDoubleClick(CodeMapItem node, bool useLineInfo)
        {
            // make a temporary copy in case the event handler sets it to null on another thread
            EventHandler<NodeDoubleClickEventArgs> temp = this.NodeDoubleClick;

            // if any client needs the event fired, call their delegates
            if (temp != null)
            {
                temp.Invoke(this, new NodeDoubleClickEventArgs(node, useLineInfo));
            }
        }

        /// <summary>
        /// Uses tvw1.SelectedItem rather than the element under the pointer, because the first
        /// click has already selected it. Handling the tunnelling event stops the TreeViewItem's
        /// own double-click handling, which would otherwise toggle expansion.
        /// </summary>
        private void tvw1_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    CodeMapItem selectedItem = this.tvw1.SelectedItem as CodeMapItem;
                    if (selectedItem != null)
                    {
                        e.Handled = true;
                        OnNodeDoubleClick(selectedItem, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        #endregion

        #region Context menu

        private void popup_Opened(object sender, RoutedEventArgs e)
        {
            try
            {
                // stop auto hide (even if the CodeMapMarginUI does not "have the keyboard focus per se") if a context menu is opened
                this.tvw1.IsPopupVisible = true;

                // inspect the current selected item and refresh the popup
                CodeMapItem selectedItem = this.tvw1.SelectedItem as CodeMapItem;
                // Every visibility rule below requires a selection, so right-clicking empty space,
                // which clears the selection, leaves only the item-independent commands.
                bool isSelected = selectedItem != null;

                bool isSelectedImplementedInterfaceOrRegion = false;
                if (isSelected)
                {
                    isSelectedImplementedInterfaceOrRegion = (selectedItem.IsImplementedInterface || selectedItem.IsRegion);
                }

                bool isSelectedTypeNamedBookmarksContainer = isSelected && selectedItem.IsNamedBookmarksContainer;
                bool isSelectedTypeNamedBookmark = isSelected && selectedItem.IsNamedBookmark;

                // Visible for any selected item that is not from metadata; used for Go To
                // Definition and its separator.
                Visibility visibilityFromMetadata = isSelected && !selectedItem.IsFromMetadata ? Visibility.Visible : Visibility.Collapsed;

                // Go To End is intentionally missing for implemented interfaces, regions, named bookmarks and bookmark containers
                //Go To End is currently supported only for source files
                Visibility visibilityGoToEnd = isSelected && !selectedItem.IsWorkbenchContainer && !selectedItem.IsWorkbenchItem && !selectedItem.IsFromMetadata && !isSelectedImplementedInterfaceOrRegion && !isSelectedTypeNamedBookmarksContainer && !isSelectedTypeNamedBookmark ? Visibility.Visible : Visibility.Collapsed;

                // Unlike Go To End, this set allows regions but still excludes workbench entries,
                // metadata items, interface headers and bookmark nodes; it drives Select In Code,
                // Cut, Copy and Remove.
                Visibility visibilitySelectCutRemove = isSelected && !selectedItem.IsWorkbenchContainer && !selectedItem.IsWorkbenchItem && !selectedItem.IsFromMetadata && !selectedItem.IsImplementedInterface && !selectedItem.IsNamedBookmarksContainer && !selectedItem.IsNamedBookmark ? Visibility.Visible : Visibility.Collapsed;

                // GoTo Definition switches the text to GoTo First Item for implemented interfaces
                mnuGoToDefinition.Visibility = visibilityFromMetadata;
                // The underscore marks the access-key letter in each header.
                mnuGoToDefinition.Header = isSelected && selectedItem.IsImplementedInterface ? "Go To _First Item" : "Go To _Definition";

                mnuGoToEnd.Visibility = visibilityGoToEnd;

                //Copy & Paste:
                //should not apply to Workbench Containers, Interface headers or Named Bookmarks
                //should not apply to the Workbench Item entries

                sep1.Visibility = visibilityFromMetadata;

                mnuSelectInCode.Visibility = visibilitySelectCutRemove;
                sep2.Visibility = visibilitySelectCutRemove;

                mnuCut.Visibility = visibilitySelectCutRemove;
                mnuCopy.Visibility = visibilitySelectCutRemove;

                // unlike other types of operations, the mnuCopyName is always available as long as it is not a container as there are no conditiosn to meet beyond this
                mnuCopyName.Visibility = isSelected && !isSelectedTypeNamedBookmarksContainer ? Visibility.Visible : Visibility.Collapsed;
                mnuRemove.Visibility = visibilitySelectCutRemove;

                // The third separator appears only when at least one of the items around it is
                // visible.
                sep3.Visibility = mnuCut.IsVisible || mnuCopy.IsVisible || mnuCopyName.IsVisible || mnuRemove.IsVisible ? Visibility.Visible : Visibility.Collapsed;

                // Favorites
                mnuMarkAsFavorite.Visibility = visibilityGoToEnd;   // same as go to end really
                // Both favourite items are shown together under the Go To End rule; the IsEnabled
                // values below decide which of the two can actually be clicked.
                mnuUnmarkAsFavorite.Visibility = visibilityGoToEnd;   // same as go to end really

                // mark as favorite should invert as unmark as favorite for respective lappropriate items
                if (isSelected && !isSelectedImplementedInterfaceOrRegion)
                {
                    // For a favourite, Mark is disabled and Unmark enabled; for any other item,
                    // the reverse.
                    mnuMarkAsFavorite.IsEnabled = !selectedItem.IsFavorite;
                }
                if (isSelected && !isSelectedImplementedInterfaceOrRegion)
                {
                    mnuUnmarkAsFavorite.IsEnabled = selectedItem.IsFavorite;
                }

                //Add to Global Shortcuts is not applicable (must be hidden) from with the Global Shortcuts Categories
                bool isWorkbenchVisible = _loadedOptions != null ? _loadedOptions.WorkbenchVisible : false;
                // Offered only where the favourite items are offered, never for class types, and
                // only while the workbench option is on; a null _loadedOptions counts as off.
                mnuAddToGlobalShortcuts.Visibility = isSelected && mnuMarkAsFavorite.IsVisible && !selectedItem.IsClassType && isWorkbenchVisible != false
                    ? Visibility.Visible : Visibility.Collapsed;

                // remove item from workbench
                mnuRemoveWorkbenchItem.Visibility = isSelected && selectedItem.IsWorkbenchItem ? Visibility.Visible : Visibility.Collapsed;

                //Highlight in Code - same availability as Go To End
                sep4.Visibility = visibilityGoToEnd;

                // The highlight submenu uses the Go To End rule too, so it is hidden for regions,
                // interfaces and bookmark nodes.
                popupHighlightInCode.Visibility = visibilityGoToEnd;

                if (isSelected && !isSelectedImplementedInterfaceOrRegion) // when the above line is not visibile, not much point in enabling/disabling highlight menu items
                {
                    // The item's current highlight colour is disabled and every other colour
                    // enabled. For an item highlighted yellow, Yellow is disabled while Green,
                    // Cyan, Magenta and Remove are enabled; with no highlight, Remove is disabled.
                    mnuHighlightYellow.IsEnabled = selectedItem.InCodeHighlightColor != Common.HighlightColor.Yellow;
                    mnuHighlightGreen.IsEnabled = selectedItem.InCodeHighlightColor != Common.HighlightColor.Green;
                    mnuHighlightCyan.IsEnabled = selectedItem.InCodeHighlightColor != Common.HighlightColor.Blue;
                    mnuHighlightMagenta.IsEnabled = selectedItem.InCodeHighlightColor != Common.HighlightColor.Magenta;
                    mnuRemoveHighlight.IsEnabled = selectedItem.InCodeHighlightColor != Common.HighlightColor.None;
                }

                // sort
                mnuSortAsInCode.IsChecked = _loadedOptions.SortOrder == OptionsManager.SortKind.AsInCode;
                // Exactly one sort item is checked, taken from the loaded sort order; any order
                // other than AsInCode checks By Name.
                mnuSortByName.IsChecked = !mnuSortAsInCode.IsChecked;
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Clears the flag that popup_Opened set, so auto-hide can resume once the menu is gone.
        /// </summary>
        private void popup_Closed(object sender, RoutedEventArgs e)
        {
            try
            {
                // restart auto hide (even if the CodeMapMarginUI does not "have the keyboard focus per se") if a context menu is closed
                this.tvw1.IsPopupVisible = false;
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Pairs the requested menu operation with the item it applies to; view-wide operations
        /// pass null.
        /// </summary>
        internal class MenuOperationEventArgs : EventArgs
        {
            public MenuOperations Operation { get; set; }
            public CodeMapItem Item { get; set; }

            public MenuOperationEventArgs(MenuOperations operation, CodeMapItem item)
            {
                this.Operation = operation;
                this.Item = item;
            }
        }

        internal event EventHandler<MenuOperationEventArgs> MenuOperation;
        /// <summary>
        /// Raises MenuOperation; the star image on an item also calls this, so subscribers cannot
        /// tell a star click from a menu click.
        /// </summary>
        protected void OnMenuOperation(MenuOperations operation, CodeMapItem item)
        {
            // make a temporary copy in case the event handler sets it to null
            EventHandler<MenuOperationEventArgs> temp = this.MenuOperation;

            // if any client needs the event fired, call their delegates
            if (temp != null)
            {
                temp(this, new MenuOperationEventArgs(operation, item));
            }
        }

        /// <summary>
        /// One value per context-menu command and star action; subscribers switch on it to carry
        /// out the operation.
        /// </summary>
        public enum MenuOperations
        {
            GoToDefinition,
            GoToEnd,
            SelectInCode,
            Cut,
            Copy,
            Remove,
            CopyName,
            AddToWorkbench,
            RemoveFromWorkbench,
            MarkAsFavorite,
            UnmarkAsFavorite,
            HighlightYellow,
            HighlightGreen,
            HighlightCyan,
            HighlightMagenta,
            HighlightRemove,
            SortAsInCode,
            SortByName,
            SortMoreOptions,
            Refresh,
            ExpandAll,
            CollapseAll,
            ExpandAllRegions,
            CollapseAllRegions,
            ClearLocalHistory,
            Options,
        };

        /// <summary>
        /// Dispatches on the clicked item's x:Name, so each case label must match the XAML name
        /// exactly; unknown names do nothing. Copy Name is done here with the clipboard and raises
        /// no event. The sort items update their own check marks before raising with a null item.
        /// The item-level cases pass the current selection, which may be null.
        /// </summary>
        private void _menuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = e.Source as MenuItem;
                if (menuItem == null)
                {
                    return;
                }

                // inspect the current selected item for any context menu operation
                CodeMapItem selectedItem = this.tvw1.SelectedItem as CodeMapItem;

                switch (menuItem.Name)
                {
                    case "mnuGoToDefinition":
                        OnMenuOperation(MenuOperations.GoToDefinition, selectedItem);
                        break;
                    case "mnuGoToEnd":
                        OnMenuOperation(MenuOperations.GoToEnd, selectedItem);
                        break;
                    case "mnuSelectInCode":
                        OnMenuOperation(MenuOperations.SelectInCode, selectedItem);
                        break;
                    case "mnuCut":
                        OnMenuOperation(MenuOperations.Cut, selectedItem);
                        break;
                    case "mnuCopy":
                        OnMenuOperation(MenuOperations.Copy, selectedItem);
                        break;
                    case "mnuCopyName":
                        // With nothing selected there is no text to copy, so the handler returns
                        // before touching the clipboard.
                        if (selectedItem == null)
                        {
                            return;
                        }

                        Clipboard.SetText(selectedItem.Text);
                        break;
                    case "mnuRemove":
                        OnMenuOperation(MenuOperations.Remove, selectedItem);
                        break;

                    case "mnuAddToGlobalShortcuts":
                        OnMenuOperation(MenuOperations.AddToWorkbench, selectedItem);
                        break;
                    case "mnuRemoveWorkbenchItem":
                        OnMenuOperation(MenuOperations.RemoveFromWorkbench, selectedItem);
                        break;
                    case "mnuMarkAsFavorite":
                        OnMenuOperation(MenuOperations.MarkAsFavorite, selectedItem);
                        break;
                    case "mnuUnmarkAsFavorite":
                        OnMenuOperation(MenuOperations.UnmarkAsFavorite, selectedItem);
                        break;

                    case "mnuHighlightYellow":
                        OnMenuOperation(MenuOperations.HighlightYellow, selectedItem);
                        break;
                    case "mnuHighlightGreen":
                        OnMenuOperation(MenuOperations.HighlightGreen, selectedItem);
                        break;
                    case "mnuHighlightCyan":
                        OnMenuOperation(MenuOperations.HighlightCyan, selectedItem);
                        break;
                    case "mnuHighlightMagenta":
                        OnMenuOperation(MenuOperations.HighlightMagenta, selectedItem);
                        break;
                    case "mnuRemoveHighlight":
                        OnMenuOperation(MenuOperations.HighlightRemove, selectedItem);
                        break;

                    case "mnuSortAsInCode":
                        // The check marks are flipped here right away rather than waiting for
                        // popup_Opened, which rebuilds them from _loadedOptions the next time the
                        // menu opens.
                        mnuSortAsInCode.IsChecked = true;
                        mnuSortByName.IsChecked = false;
                        OnMenuOperation(MenuOperations.SortAsInCode, null);
                        break;
                    case "mnuSortByName":
                        mnuSortByName.IsChecked = true;
                        mnuSortAsInCode.IsChecked = false;
                        OnMenuOperation(MenuOperations.SortByName, null);
                        break;
                    case "mnuSortMoreOptions":
                        OnMenuOperation(MenuOperations.SortMoreOptions, null);
                        break;

                    case "mnuRefresh":
                        // This and the remaining cases act on the whole view, so they pass null as
                        // the item.
                        OnMenuOperation(MenuOperations.Refresh, null);
                        break;
                    case "mnuExpandAll":
                        OnMenuOperation(MenuOperations.ExpandAll, null);
                        break;
                    case "mnuCollapseAll":
                        OnMenuOperation(MenuOperations.CollapseAll, null);
                        break;
                    case "mnuExpandAllRegions":
                        OnMenuOperation(MenuOperations.ExpandAllRegions, null);
                        break;
                    case "mnuCollapseAllRegions":
                        OnMenuOperation(MenuOperations.CollapseAllRegions, null);
                        break;
                    case "mnuClearHistory":
                        OnMenuOperation(MenuOperations.ClearLocalHistory, null);
                        break;
                    case "mnuOptions":
                        OnMenuOperation(MenuOperations.Options, null);
                        break;

                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        #endregion

        #region Code Map width

        /// <summary>
        /// Tells WidthChanged subscribers why the width is changing; only Resize carries a
        /// meaningful width, and the other kinds pass 0.
        /// </summary>
        internal enum WidthChangedKind
        {
            Minimize,
            Restore,
            AutoHide_Show,
            AutoHide_Hide,
            Resize,
        }

        internal class WidthChangedEventArgs : EventArgs
        {
            public int Width { get; set; }
            public WidthChangedKind Kind { get; set; }

            public WidthChangedEventArgs(int width, WidthChangedKind kind)
            {
                this.Width = width;
                this.Kind = kind;
            }
        }

        internal event EventHandler<WidthChangedEventArgs> WidthChanged;
        /// <summary>
        /// Raises WidthChanged. The control never sets its own Width here; the subscriber applies
        /// the change.
        /// </summary>
        internal void OnWidthChanged(int width, WidthChangedKind kind)
        {
            // make a temporary copy in case the event handler sets it to null on another thread
            EventHandler<WidthChangedEventArgs> temp = this.WidthChanged;

            // if any client needs the event fired, call their delegates
            if (temp != null)
            {
                temp.Invoke(this, new WidthChangedEventArgs(width, kind));
            }
        }

        /// <summary>
        /// Width the margin has when minimised; ForceMakeVisible and the splitter double-click
        /// compare Width to it exactly, and a drag below it plus one minimises.
        /// </summary>
        public int MinimizedSize
        {
            get { return 6; }
        }

        public int MinimizedSizeAutoHideMode
        {
            get { return 18; }
        }

        /// <summary>
        /// Static, so one last position is shared by all instances of this control. It is updated
        /// on every splitter move, pressed or not, so the first move after a press measures from
        /// where the pointer was just before.
        /// </summary>
        static Point? oldPos = null;
        /// <summary>
        /// Turns horizontal splitter drags into WidthChanged events. The delta is negated for a
        /// right-side panel, because moving left there widens it: width 200, X from 50 to 40, delta
        /// -10, negated to 10, new width 210. Without auto-hide, widths 7..1000 resize, below 7
        /// minimises and above 1000 is ignored. In auto-hide mode only 50..1000 resize, and nothing
        /// minimises.
        /// </summary>
        void split_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                IInputElement splitElement = this.Side == OptionsManager.SideKind.Right ? (IInputElement)this.tvw1 : this._textView.VisualElement;
                Point position = e.GetPosition(splitElement);
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    if (oldPos.HasValue)
                    {
                        if (position.X != oldPos.Value.X)
                        {
                            double deltaX = position.X - oldPos.Value.X;
                            if (this.Side == OptionsManager.SideKind.Right)
                            {
                                deltaX = -deltaX;
                            }

                            double newWidth = this.Width + deltaX;
                            if (!_autoHideMode)
                            {
                                if (newWidth >= this.MinimizedSize + 1 && newWidth <= 1000)
                                {
                                    // The cast drops the fraction, so a computed 210.6 is reported
                                    // as 210.
                                    OnWidthChanged((int)newWidth, WidthChangedKind.Resize);
                                }
                                else
                                {
                                    if (newWidth < this.MinimizedSize + 1)
                                    {
                                        OnWidthChanged(0, WidthChangedKind.Minimize);
                                    }
                                }
                            }
                            else
                            {
                                if (newWidth >= 50 && newWidth <= 1000)
                                {
                                    OnWidthChanged((int)newWidth, WidthChangedKind.Resize);
                                }
                            }
                        }
                    }
                }

                oldPos = position;
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// In auto-hide mode this always expands. Otherwise it restores only when the width is
        /// exactly MinimizedSize, and any other width is left alone.
        /// </summary>
        public void ForceMakeVisible()
        {
            if (_autoHideMode)
            {
                _AutoHideExpand();
            }
            else
            {
                if (this.Width == this.MinimizedSize)
                {
                    OnWidthChanged(0, WidthChangedKind.Restore);
                }
            }
        }

        /// <summary>
        /// Toggles between minimised and restored by raising the event; in auto-hide mode
        /// double-clicks are ignored, because there the strip collapses the panel instead.
        /// </summary>
        void split_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this._autoHideMode)
            {
                return;
            }

            try
            {
                if (this.Width == this.MinimizedSize)
                {
                    OnWidthChanged(0, WidthChangedKind.Restore);
                }
                else
                {
                    OnWidthChanged(0, WidthChangedKind.Minimize);
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Orange when simulating an active splitter; otherwise gray for the Light background and
        /// the dark gray for any other background value.
        /// </summary>
        public void SetSplitterInactiveColor(bool simulateActive)
        {
            Resources["colorSplitterDynamicGray"] = Resources[simulateActive ? "colorSplitterOrange" : _background == (int)OptionsDialogUI.BackgroundKind.Light ? "colorSplitterGray" : "colorSplitterGray_Dark"];
        }
        #endregion

        #region Navigation

        ScrollViewer _scrollViewer;
        /// <summary>
        /// Found lazily as the first child of the first child of tvw1 and cached once it is found.
        /// A null result is not cached, so the lookup runs again on the next call until the
        /// template has produced the viewer.
        /// </summary>
        public ScrollViewer ScrollViewer
        {
            get
            {
                // v10.0 quickly resolve this guy as it is sometimes null temporarily
                if (_scrollViewer == null)
                {
                    DependencyObject obj1 = VisualTreeHelper.GetChild(tvw1, 0);
                    if (obj1 != null)
                    {
                        _scrollViewer = VisualTreeHelper.GetChild(obj1, 0) as ScrollViewer;
                    }
                }

                return _scrollViewer;
            }
        }

        /// <summary>
        /// Reports the auto-hide collapse and then shows the narrow strip and hides the splitters;
        /// _AutoHideExpand does the reverse.
        /// </summary>
        private void _AutoHideCollapse()
        {
            this.OnWidthChanged(0, WidthChangedKind.AutoHide_Hide);
            _SetAutoHideControlsVisibility(false);
        }

        private void _AutoHideExpand()
        {
            this.OnWidthChanged(0, WidthChangedKind.AutoHide_Show);
            _SetAutoHideControlsVisibility(true);
        }

        /// <summary>
        /// True means the panel is expanded: strip collapsed, splitters visible. False means
        /// collapsed. Both splitters always get the same visibility, because the unused one already
        /// has zero width.
        /// </summary>
        private void _SetAutoHideControlsVisibility(bool notInAutoHideMode)
        {
            this.txtCodeMap.Visibility = notInAutoHideMode ? Visibility.Collapsed : Visibility.Visible;
            this.splitLeftMargin.Visibility = !notInAutoHideMode ? Visibility.Collapsed : Visibility.Visible;
            this.splitRightMargin.Visibility = splitLeftMargin.Visibility;
        }

        /// <summary>
        /// Delay timer for expanding in auto-hide mode; created on first use and reused afterwards.
        /// </summary>
        DispatcherTimer _timerAutoHide_Show;
        /// <summary>
        /// True while the mouse is over the txtCodeMap strip; the show tick reads it to expand only
        /// if the mouse has stayed there.
        /// </summary>
        bool _mouseInSplitterClientArea;
        /// <summary>
        /// Creates the 250 ms, ApplicationIdle-priority timer on first use. If the mouse is in the
        /// strip, it passes the timer to Common.Support.RestartTimer; otherwise it stops any
        /// pending tick. The two hide/show pairs further down follow the same pattern.
        /// </summary>
        private void _StartTimer_AutoHide_Show()
        {
            if (_timerAutoHide_Show == null)
            {
                _timerAutoHide_Show = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 250), DispatcherPriority.ApplicationIdle, _timerAutoHide_Show_Tick, Dispatcher.CurrentDispatcher);
            }

            if (_mouseInSplitterClientArea)
            {
                Common.Support.RestartTimer(_timerAutoHide_Show);
            }
            else
            {
                if (_timerAutoHide_Show.IsEnabled)
                {
                    _timerAutoHide_Show.Stop();
                }
            }
        }

        /// <summary>
        /// Hovering the collapsed strip expands the panel only if the mouse is still there when the
        /// 250 ms timer ticks, so quickly passing over the strip does nothing.
        /// </summary>
        private void txtCodeMap_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!this._autoHideMode)
            {
                return;
            }

            this._mouseInSplitterClientArea = true;

            try
            {
                _StartTimer_AutoHide_Show();
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Only clears the flag; a timer that is already running still ticks, but the tick sees
        /// false and does not expand.
        /// </summary>
        private void txtCodeMap_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!this._autoHideMode)
            {
                return;
            }

            this._mouseInSplitterClientArea = false;
        }

        /// <summary>
        /// A click expands at once, without the hover delay.
        /// </summary>
        private void txtCodeMap_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!this._autoHideMode)
            {
                return;
            }

            try
            {
                _AutoHideExpand();
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Stops the timer first so that each start yields a single tick rather than one every 250
        /// ms, then expands only if the mouse is still over the strip.
        /// </summary>
        private void _timerAutoHide_Show_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_timerAutoHide_Show.IsEnabled)
                {
                    _timerAutoHide_Show.Stop();
                }

                if (this._mouseInSplitterClientArea)
                {
                    _AutoHideExpand();
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Delay timer for collapsing in auto-hide mode; created on first use.
        /// </summary>
        DispatcherTimer _timerAutoHide_Hide;
        /// <summary>
        /// True while the mouse is over the control or its context-menu popup; the public
        /// IsMouseOver returns it and the hide tick reads it.
        /// </summary>
        private bool _isMouseInCodeMapClientArea;
        /// <summary>
        /// Mirror of the show timer: it restarts while the mouse is outside the control and stops
        /// when the mouse is back inside, so re-entering before the tick cancels the collapse.
        /// </summary>
        private void _StartTimer_AutoHide_Hide()
        {
            if (_timerAutoHide_Hide == null)
            {
                _timerAutoHide_Hide = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 250), DispatcherPriority.ApplicationIdle, _timerAutoHide_Hide_Tick, Dispatcher.CurrentDispatcher);
            }

            if (!_isMouseInCodeMapClientArea)
            {
                Common.Support.RestartTimer(_timerAutoHide_Hide);
            }
            else
            {
                if (_timerAutoHide_Hide.IsEnabled)
                {
                    _timerAutoHide_Hide.Stop();
                }
            }
        }

        /// <summary>
        /// Collapses only if the mouse is still outside 250 ms after leaving, checked when the tick
        /// runs.
        /// </summary>
        private void _timerAutoHide_Hide_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_timerAutoHide_Hide.IsEnabled)
                {
                    _timerAutoHide_Hide.Stop();
                }

                if (!this._isMouseInCodeMapClientArea)
                {
                    _AutoHideCollapse();
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        // for when context menu shows and mouse moves out of the control area
        private void popup_MouseEnter(object sender, MouseEventArgs e)
        {
            // The context menu is a separate popup, so moving onto it raises MouseLeave on the
            // control. Setting the flag again here means a pending hide tick finds the mouse
            // "inside" and keeps the panel open while the menu is used.
            if (!this._autoHideMode)
            {
                return;
            }

            _isMouseInCodeMapClientArea = true;
        }

        private void popup_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!this._autoHideMode)
            {
                return;
            }

            // Leaving the popup is treated like leaving the control: the flag is cleared and the
            // hide delay may start.
            _isMouseInCodeMapClientArea = false;
            try
            {
                // The hide timer starts unless the keep-open-on-focus option is on and keyboard
                // focus is inside the control. For example, with the option on and the cursor in
                // the filter box, the panel stays expanded after the mouse leaves.
                if (!this._noAutohideOnKeyboardFocus || !this.IsKeyboardFocusWithin)
                {
                    _StartTimer_AutoHide_Hide();
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Returns the tracked flag rather than asking WPF, so it also counts time spent over the
        /// context-menu popup.
        /// </summary>
        public bool IsMouseOver
        {
            get { return _isMouseInCodeMapClientArea; }
        }

        private void ctlCodeMapMarginUI_MouseEnter(object sender, MouseEventArgs e)
        {
            _isMouseInCodeMapClientArea = true;
        }

        private void ctlCodeMapMarginUI_MouseLeave(object sender, MouseEventArgs e)
        {
            // The flag is cleared before the mode check, so it stays accurate even when auto-hide
            // is off.
            _isMouseInCodeMapClientArea = false;

            if (!this._autoHideMode)
            {
                return;
            }

            try
            {
                if (!this._noAutohideOnKeyboardFocus || !this.IsKeyboardFocusWithin)
                {
                    _StartTimer_AutoHide_Hide();
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        private void ctlCodeMapMarginUI_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus starts the hide timer whatever the keep-open-on-focus option says, but
            // the tick still collapses only if the mouse is outside the control.
            if (!this._autoHideMode)
            {
                return;
            }

            try
            {
                // get out
                _StartTimer_AutoHide_Hide();
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        private void txtFilter_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Entering the box by keyboard marks it as in use, so the filter hide timer will
                // not collapse the filter while it has focus.
                _mouseOrKbInFilterTextboxClientArea = true;     // needed for keyboard only filtering

                // When the prompt is showing, the box is emptied for typing. The skip flag keeps
                // that emptying from being raised as FilterBy with an empty string.
                if (txtFilter.Text.Equals(_FILTER_BY))
                {
                    _skipNextFilterTextBoxChange = true;
                    txtFilter.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                    txtFilter.Text = string.Empty;
                }
                else
                {
                    // "Filtered by: abc" is reduced back to "abc" for editing, with the skip flag
                    // set so the unchanged filter is not raised again; the whole text is then
                    // selected so typing replaces it.
                    if (txtFilter.Text.StartsWith(_FILTERED_BY))
                    {
                        _skipNextFilterTextBoxChange = true;
                        txtFilter.Text = txtFilter.Text.Substring(_FILTERED_BY.Length);
                    }

                    txtFilter.SelectAll();
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        private void txtFilter_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only an empty box with the mouse away from it releases the filter; the hide
                // timer starts only when the filter is not set to stay visible.
                if (!txtFilter.IsMouseOver && txtFilter.Text.Length == 0)
                {
                    _mouseOrKbInFilterTextboxClientArea = false;

                    if (!(bool)_options.LoadOption(OptionKind.FilterAlwaysVisible))
                    {
                        _StartTimer_FilterAutoHide_Hide();
                    }
                }

                // An empty box goes back to the gray prompt. Real text gets the prefix, for
                // example "abc" becomes "Filtered by: abc", and the skip flag stops that rewrite
                // from being raised as a new filter.
                if (txtFilter.Text.Length == 0)
                {
                    _SetFilterTextboxWithFilterByPrompt();
                }
                else
                {
                    if (!txtFilter.Text.Equals(_FILTER_BY) && !txtFilter.Text.StartsWith(_FILTERED_BY))
                    {
                        _skipNextFilterTextBoxChange = true;
                        txtFilter.Text = _FILTERED_BY + txtFilter.Text;
                    }
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Sets the skip flag before writing the text, so the prompt never reaches FilterBy
        /// subscribers as a filter.
        /// </summary>
        private void _SetFilterTextboxWithFilterByPrompt()
        {
            _skipNextFilterTextBoxChange = true;
            txtFilter.Foreground = new SolidColorBrush(Color.FromRgb(160, 160, 160));
            txtFilter.Text = _FILTER_BY;
        }

        /// <summary>
        /// Carries the filter text typed by the user; an empty string means the filter was cleared.
        /// </summary>
        public class FilterByEventArgs : EventArgs
        {
            public string Filter { get; set; }

            public FilterByEventArgs(string filter)
            {
                this.Filter = filter;
            }
        }

        public event EventHandler<FilterByEventArgs> FilterBy;
        /// <summary>
        /// Raises FilterBy; it is called only for text the user typed or for a clear, never for the
        /// prompt or the prefix.
        /// </summary>
        protected void OnFilterBy(string filter)
        {
            // make a temporary copy in case the event handler sets it to null on another thread
            EventHandler<FilterByEventArgs> temp = this.FilterBy;

            // if any client needs the event fired, call their delegates
            if (temp != null)
            {
                temp.Invoke(this, new FilterByEventArgs(filter));
            }
        }

        // skip the next text change event when we change focus and program the text content of the textbox
        private bool _skipNextFilterTextBoxChange;

        /// <summary>
        /// The skip flag is one-shot: each write to the text by the code sets it just before the
        /// write, and the next TextChanged consumes it. Every other change raises FilterBy with the
        /// full current text, including an empty string when the user deletes everything.
        /// </summary>
        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (_skipNextFilterTextBoxChange)
                {
                    _skipNextFilterTextBoxChange = false;
                    return;
                }

                OnFilterBy(txtFilter.Text);
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        private void txtFilter_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter moves focus to the tree, which triggers LostFocus and adds the prefix;
                // Escape clears the filter.
                switch (e.Key)
                {
                    case Key.Enter:
                        tvw1.Focus();
                        break;
                    case Key.Escape:
                        _ClearFilter();
                        break;
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        private void imageFilterDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The delete image clears the filter the same way the Escape key does.
                _ClearFilter();
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Does nothing while the prompt is showing. Otherwise it raises FilterBy with an empty
        /// string if there was any text ("Filtered by: abc" gives FilterBy("")), restores the
        /// prompt and moves focus to the tree. Because the prompt is already set, the LostFocus
        /// that follows does not add a prefix.
        /// </summary>
        private void _ClearFilter()
        {
            if (!(txtFilter.Text.Equals(_FILTER_BY)))
            {
                if (txtFilter.Text.Length > 0)
                {
                    OnFilterBy(string.Empty);
                }

                _SetFilterTextboxWithFilterByPrompt();
                tvw1.Focus();
            }
        }

        /// <summary>
        /// Filter visibility is expressed only through tvw1.IsFiltering; the filter's collapse and
        /// expand helpers both go through this method.
        /// </summary>
        private void _SetFilterAutoHideControlsVisibility(bool isFiltering)
        {
            this.tvw1.IsFiltering = isFiltering;
        }

        private void _FilterAutoHide_Collapse()
        {
            _SetFilterAutoHideControlsVisibility(false);
        }

        private void _FilterAutoHide_Expand()
        {
            _SetFilterAutoHideControlsVisibility(true);
        }

        /// <summary>
        /// Delay timer for revealing the filter while the mouse rests on the tbFilter decoration.
        /// </summary>
        DispatcherTimer _timerFilterAutoHide_Show;
        /// <summary>
        /// True while the mouse is over tbFilter; the show tick reads it.
        /// </summary>
        bool _mouseInFilterDecorationClientArea;
        private void _StartTimer_FilterAutoHide_Show()
        {
            if (_timerFilterAutoHide_Show == null)
            {
                _timerFilterAutoHide_Show = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 250), DispatcherPriority.ApplicationIdle, _timerFilterAutoHide_Show_Tick, Dispatcher.CurrentDispatcher);
            }

            if (_mouseInFilterDecorationClientArea)
            {
                Common.Support.RestartTimer(_timerFilterAutoHide_Show);
            }
            else
            {
                if (_timerFilterAutoHide_Show.IsEnabled)
                {
                    _timerFilterAutoHide_Show.Stop();
                }
            }
        }

        /// <summary>
        /// Hovering the decoration reveals the filter only if the mouse is still there after 250
        /// ms.
        /// </summary>
        private void tbFilter_MouseEnter(object sender, MouseEventArgs e)
        {
            _mouseInFilterDecorationClientArea = true;

            try
            {
                _StartTimer_FilterAutoHide_Show();
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        private void tbFilter_MouseLeave(object sender, MouseEventArgs e)
        {
            // Clearing the flag is enough to cancel the reveal, because the tick checks it.
            _mouseInFilterDecorationClientArea = false;
        }

        /// <summary>
        /// A click reveals the filter at once, without the hover delay.
        /// </summary>
        private void tbFilter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _FilterAutoHide_Expand();
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// One-shot tick: stops itself, then expands only if the mouse is still on the decoration.
        /// </summary>
        private void _timerFilterAutoHide_Show_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_timerFilterAutoHide_Show.IsEnabled)
                {
                    _timerFilterAutoHide_Show.Stop();
                }

                if (this._mouseInFilterDecorationClientArea)
                {
                    _FilterAutoHide_Expand();
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Delay timer for hiding the filter once it is no longer in use.
        /// </summary>
        DispatcherTimer _timerFilterAutoHide_Hide;
        /// <summary>
        /// True while the mouse is over the filter box or the box has keyboard focus; set by
        /// txtFilter_MouseEnter and txtFilter_GotFocus.
        /// </summary>
        bool _mouseOrKbInFilterTextboxClientArea;
        /// <summary>
        /// Restarts the hide delay while the box is not in use and stops it when it is in use
        /// again.
        /// </summary>
        private void _StartTimer_FilterAutoHide_Hide()
        {
            if (_timerFilterAutoHide_Hide == null)
            {
                _timerFilterAutoHide_Hide = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 250), DispatcherPriority.ApplicationIdle, _timerFilterAutoHide_Hide_Tick, Dispatcher.CurrentDispatcher);
            }

            if (!_mouseOrKbInFilterTextboxClientArea)
            {
                Common.Support.RestartTimer(_timerFilterAutoHide_Hide);
            }
            else
            {
                if (_timerFilterAutoHide_Hide.IsEnabled)
                {
                    _timerFilterAutoHide_Hide.Stop();
                }
            }
        }

        /// <summary>
        /// Collapses the filter only if the box is still not in use when the tick runs.
        /// </summary>
        private void _timerFilterAutoHide_Hide_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_timerFilterAutoHide_Hide.IsEnabled)
                {
                    _timerFilterAutoHide_Hide.Stop();
                }

                if (!this._mouseOrKbInFilterTextboxClientArea)
                {
                    _FilterAutoHide_Collapse();
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        private void txtFilter_MouseEnter(object sender, MouseEventArgs e)
        {
            // Marks the box as in use; any pending filter hide tick will then leave the filter
            // open.
            _mouseOrKbInFilterTextboxClientArea = true;
        }

        private void txtFilter_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // put this line to prevent auto hide when text is present
                if (txtFilter.IsKeyboardFocused || (txtFilter.Text.Length > 0 && !txtFilter.Text.Equals(_FILTER_BY)))
                {
                    // The filter stays open while the box has keyboard focus or holds a real
                    // filter. "Filtered by: abc" keeps it open, while the prompt text lets the
                    // hide delay start.
                    return;
                }

                // Reaching this point means the box is empty or shows the prompt, so it is
                // released and may hide unless the filter is set to stay visible.
                _mouseOrKbInFilterTextboxClientArea = false;

                if (!(bool)_options.LoadOption(OptionKind.FilterAlwaysVisible))
                {
                    _StartTimer_FilterAutoHide_Hide();
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Compares the version stored as already seen with _options.Version. When they differ, a 3
        /// second timer is created; its tick shows the new-features panel.
        /// </summary>
        public void ShowWhatsNew()
        {
            if (!((string)_options.LoadOption(OptionKind.WhatsNewConsumedForVersion)).Equals(_options.Version))
            {
                _timerShowWhatsNew = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 3000), DispatcherPriority.Normal, _timerShowWhatsNew_Tick, Dispatcher.CurrentDispatcher);
                _timerShowWhatsNew.Start();
            }
        }

        /// <summary>
        /// One-shot delay timer; the tick sets it back to null after its single use.
        /// </summary>
        DispatcherTimer _timerShowWhatsNew;
        /// <summary>
        /// Stops and discards the timer so the panel is shown once per call, then sets the title
        /// and makes the panel visible.
        /// </summary>
        private void _timerShowWhatsNew_Tick(object sender, EventArgs e)
        {
            try
            {
                _timerShowWhatsNew.Stop();
                _timerShowWhatsNew = null;

                this.txtWhatsNewTitle.Text = "Welcome to VelsaZa Code Map!";
                tvw1.IsNewFeaturesVisible = true;
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Storing the current version means ShowWhatsNew stays silent until _options.Version
        /// changes.
        /// </summary>
        private void hyperlinkCloseWhatsNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _options.SaveOption(OptionKind.WhatsNewConsumedForVersion, _options.Version);
                tvw1.IsNewFeaturesVisible = false;
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Carries the toggled item, the tree it belongs to, and its new collapsed state, so
        /// subscribers can store expansion per item.
        /// </summary>
        internal class ItemCollapseToggleEventArgs : EventArgs
        {
            public CodeMapItem CodeMapItemBase { get; set; }
            public TreeView TreeView { get; set; }
            public bool Collapsed { get; set; }


            public ItemCollapseToggleEventArgs(CodeMapItem item, TreeView treeView, bool collapsed)
            {
                this.CodeMapItemBase = item;
                this.TreeView = treeView;
                this.Collapsed = collapsed;
            }
        }

        internal event EventHandler<ItemCollapseToggleEventArgs> ItemCollapseToggle;
        /// <summary>
        /// Always passes tvw1 as the tree, together with the item and its new state.
        /// </summary>
        protected void OnItemCollapseToggle(CodeMapItem node, bool collapsed)
        {
            // make a temporary copy in case the event handler sets it to null on another thread
            EventHandler<ItemCollapseToggleEventArgs> temp = this.ItemCollapseToggle;

            // if any client needs the event fired, call their delegates
            if (temp != null)
            {
                temp.Invoke(this, new ItemCollapseToggleEventArgs(node, this.tvw1, collapsed));
            }
        }

        /// <summary>
        /// Item under the pointer at the last left press. Single-click navigation fires only if the
        /// same item is selected at release, so pressing on one item and releasing on another does
        /// not navigate.
        /// </summary>
        CodeMapItem _itemMouseDown;

        /// <summary>
        /// Returns true only after selecting the CodeMapItem behind the clicked element. Clicks on
        /// the expand/collapse or favourite images return false and change nothing. Clicks on
        /// elements whose DataContext is not a code item clear the current selection. Sources that
        /// are not FrameworkElements leave the selection as it is.
        /// </summary>
        private bool _SelectOrUnselectFromMouse(MouseButtonEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            if (fe != null)
            {
                // if the source of mouse event is the ExpandCollapse or Favorite image, do nothing
                if (fe.Name.Equals("imageExpandCollapse")) return false;
                if (fe.Name.Equals("imageFavorite")) return false;

                CodeMapItem selectedItem = fe.DataContext as CodeMapItem;
                if (selectedItem != null)
                {
                    selectedItem.IsSelected = true;
                    return true;
                }
                else
                {
                    selectedItem = tvw1.SelectedItem as CodeMapItem;
                    if (selectedItem != null)
                    {
                        selectedItem.IsSelected = false;
                    }
                }
            }

            return false;
        }

        private void tvw1_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Resets the move reference to the press point; together with the 7 px tolerance
                // in MouseMove, this is what delays the start of a drag.
                _lastMouseMovePosition = e.GetPosition(this);
                if (e.ChangedButton == MouseButton.Left)
                {
                    // left mouse down (better to see it here on PrevieMouseDown as we don't know
                    // up here if this is a single click and drag-n-drop sort of thing
                    FrameworkElement fe = e.OriginalSource as FrameworkElement;
                    if (fe != null)
                    {
                        _itemMouseDown = fe.DataContext as CodeMapItem;
                    }

                    Image image = e.OriginalSource as Image;
                    if (image != null && (image.Name.Equals("imageExpandCollapse") || image.Name.Equals("imageFavorite")))
                    {
                        // Clicks on the expand/collapse and favourite images are handled here, so
                        // the TreeViewItem never sees them and does not change the selection.
                        e.Handled = true;
                        CodeMapItem nodeItem = image.DataContext as CodeMapItem;
                        if (nodeItem != null)
                        {
                            switch (image.Name)
                            {
                                case "imageExpandCollapse":
                                    // The option is copied into tvw1.UseAnimations just before the
                                    // toggle, because the Expanded and Collapsed handlers read
                                    // that property to choose their durations.
                                    tvw1.UseAnimations = _useAnimations;
                                    nodeItem.IsExpanded = !nodeItem.IsExpanded;

                                    // unselect the current selection if it was the newly colapsed item
                                    CodeMapItem selectedItem = this.tvw1.SelectedItem as CodeMapItem;
                                    if (selectedItem != null && selectedItem == nodeItem)
                                    {
                                        selectedItem.IsSelected = false;
                                    }

                                    // record for persistency the item opening/closed from now on
                                    if (nodeItem.IsClassType || nodeItem.IsRegion || nodeItem.IsNamedBookmarksContainer)
                                    {
                                        // IsExpanded has already been flipped, so its negation is
                                        // the new state: clicking an expanded class leaves
                                        // IsExpanded false and reports collapsed as true. Only
                                        // class, region and bookmark-container toggles are
                                        // reported for storage.
                                        OnItemCollapseToggle(nodeItem, !nodeItem.IsExpanded);
                                    }
                                    break;
                                case "imageFavorite":
                                    // The star works as a toggle that raises the same operations
                                    // as the context-menu favourite items.
                                    if (nodeItem.IsFavorite)
                                    {
                                        OnMenuOperation(MenuOperations.UnmarkAsFavorite, nodeItem);
                                    }
                                    else
                                    {
                                        OnMenuOperation(MenuOperations.MarkAsFavorite, nodeItem);
                                    }
                                    break;
                            }
                        }
                    }
                }
                else if (e.ChangedButton == MouseButton.Right)
                {
                    // Right press selects the item under the pointer, so the context menu that
                    // follows acts on that item rather than the earlier selection.
                    _SelectOrUnselectFromMouse(e);
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Left release selects the item under the pointer; with single-click navigation on, it
        /// also raises NodeDoubleClick when that item is the one pressed. Releases on the
        /// expand/collapse or favourite image are skipped, because PreviewMouseDown already acted
        /// on them. A right release selects too.
        /// </summary>
        private void tvw1_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _lastMouseMovePosition = e.GetPosition(this);
                if (e.ChangedButton == MouseButton.Left)
                {
                    Image image = e.OriginalSource as Image;
                    if (image != null && (image.Name.Equals("imageExpandCollapse") || image.Name.Equals("imageFavorite")))
                    {
                        // don't do any treeview selection from these guys
                    }
                    else
                    {
                        // try to select
                        if (_SelectOrUnselectFromMouse(e))
                        {
                            // The option is read again on every click, so a change in the options
                            // dialog applies without rebuilding the control.
                            if ((bool)_options.LoadOption(OptionKind.SingleClickNavigation))
                            {
                                CodeMapItem nodeItem = this.tvw1.SelectedItem as CodeMapItem;
                                if (nodeItem != null && nodeItem == this._itemMouseDown)
                                {
                                    e.Handled = true;

                                    // image is non-null only when the release happened over an
                                    // Image, so line info is requested only for the imageHistory
                                    // element.
                                    bool useLineInfo = image != null && (image.Name.Equals("imageHistory"));
                                    OnNodeDoubleClick(nodeItem, useLineInfo);
                                    // Focus goes back to the editor, so the user can type at the
                                    // position just navigated to.
                                    this._textView.VisualElement.Focus();
                                }
                            }
                        }
                    }
                }
                else if (e.ChangedButton == MouseButton.Right)
                {
                    _SelectOrUnselectFromMouse(e);
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        private void tvw1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                switch (e.Key)
                {
                    case Key.Enter:
                        CodeMapItem selectedItem = this.tvw1.SelectedItem as CodeMapItem;
                        if (selectedItem != null)
                        {
                            e.Handled = true;
                            // Enter behaves like a double-click on the selection and never reaches
                            // the default tree handling.
                            OnNodeDoubleClick(selectedItem, false);
                        }
                        break;

                    // block the default handling of the left key and the minus sign for the current node
                    case Key.Left:
                    // Only Left and Subtract are blocked; Right and Add still reach the tree, so
                    // the keyboard can expand nodes but not collapse them.
                    case Key.Subtract:
                        e.Handled = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Expanded bubbles, so e.OriginalSource is the item that expanded, which may be a
        /// descendant of sender. The item's children presenter grows vertically from 0 to 1 over
        /// 150 ms when both animation settings are on, otherwise instantly. Its opacity fades in
        /// over 400 ms, depending only on tvw1.UseAnimations.
        /// </summary>
        private void tvw1_TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem tvi = e.OriginalSource as TreeViewItem;
                if (tvi != null)
                {
                    ItemsPresenter itemsPresenter = null;
                    // FindName can throw when the template has not been applied yet; the exception
                    // is swallowed and the animation is simply skipped.
                    try { itemsPresenter = tvi.Template.FindName("itemsPresenter", tvi) as ItemsPresenter; }
                    catch { }

                    if (itemsPresenter != null)
                    {
                        ScaleTransform scaleTr = new ScaleTransform(1d, 0d);
                        int aniLength = this._useAnimations && tvw1.UseAnimations ? 150 : 0;
                        DoubleAnimation da = new DoubleAnimation(0d, 1d, new Duration(TimeSpan.FromMilliseconds(aniLength)));
                        itemsPresenter.LayoutTransform = scaleTr;
                        scaleTr.BeginAnimation(ScaleTransform.ScaleYProperty, da);

                        DoubleAnimation da2 = new DoubleAnimation(0d, 1d, new Duration(TimeSpan.FromMilliseconds(tvw1.UseAnimations ? 400 : 0)));
                        itemsPresenter.BeginAnimation(UIElement.OpacityProperty, da2);
                    }
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        /// <summary>
        /// Mirror of the expand animation: a 50 ms vertical shrink and a 10 ms fade, each dropping
        /// to 0 ms when its animation setting is off.
        /// </summary>
        private void tvw1_TreeViewItem_Collapsed(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem tvi = e.OriginalSource as TreeViewItem;
                if (tvi != null)
                {
                    ItemsPresenter itemsPresenter = null;
                    try { itemsPresenter = tvi.Template.FindName("itemsPresenter", tvi) as ItemsPresenter; }
                    catch { }

                    if (itemsPresenter != null)
                    {
                        // The presenter is made visible before shrinking it from full height, so
                        // the collapse animation runs on an element that is actually visible.
                        itemsPresenter.Visibility = Visibility.Visible;
                        ScaleTransform scaleTr = new ScaleTransform(1d, 1d);
                        int aniLength = this._useAnimations && tvw1.UseAnimations ? 50 : 0;
                        DoubleAnimation da = new DoubleAnimation(1d, 0d, new Duration(TimeSpan.FromMilliseconds(aniLength)));
                        itemsPresenter.LayoutTransform = scaleTr;
                        scaleTr.BeginAnimation(ScaleTransform.ScaleYProperty, da);

                        DoubleAnimation da2 = new DoubleAnimation(1d, 0d, new Duration(TimeSpan.FromMilliseconds(tvw1.UseAnimations ? 10 : 0)));
                        itemsPresenter.BeginAnimation(UIElement.OpacityProperty, da2);
                    }
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        #endregion

        #region Panel Bottom Info

        /// <summary>
        /// Decides whether the bottom info panel fits below the tree. It is hidden whenever the
        /// vertical scrollbar shows. Otherwise it uses the space left under the items, with a 20 px
        /// margin so that it does not flicker. With a panel height of 40, a hidden panel appears
        /// once the spare space is at least 60, and a visible one stays until the spare space is 20
        /// or less.
        /// </summary>
        private void tvw1_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // The height is captured once it is known; a panel that reports 0 is sampled again
                // on the next scroll change.
                if (_panelBottomInfoHeight == 0)
                {
                    _panelBottomInfoHeight = panelBottomInfo.ActualHeight;
                }

                // Swallows the scroll change caused by this handler's own visibility change (set
                // in the tick), so showing or hiding the panel does not re-enter the decision.
                if (_skipNextScrollChangeEvent)
                {
                    _skipNextScrollChangeEvent = false;
                    return;
                }

                if (this.ScrollViewer != null)
                {
                    if (this.ScrollViewer.ComputedVerticalScrollBarVisibility == System.Windows.Visibility.Visible)
                    {
                        _newPanelBottomInfoVisibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        if (this.ScrollViewer.Content is ItemsPresenter)
                        {
                            ItemsPresenter itemsPresenter = this.ScrollViewer.Content as ItemsPresenter;

                            // Spare vertical space: the presenter's actual height minus the height
                            // its content needs.
                            double dHeightDelta = itemsPresenter.ActualHeight - this.ScrollViewer.ExtentHeight;
                            double dBorderGrace = 20d;
                            if (panelBottomInfo.Visibility == System.Windows.Visibility.Visible)
                            {
                                if (dHeightDelta <= dBorderGrace)
                                {
                                    _newPanelBottomInfoVisibility = System.Windows.Visibility.Collapsed;
                                }
                                else
                                {
                                    _newPanelBottomInfoVisibility = System.Windows.Visibility.Visible;
                                }
                            }
                            else
                            {
                                if (dHeightDelta >= _panelBottomInfoHeight + dBorderGrace)
                                {
                                    _newPanelBottomInfoVisibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    _newPanelBottomInfoVisibility = System.Windows.Visibility.Collapsed;
                                }
                            }
                        }
                        else
                        {
                            _newPanelBottomInfoVisibility = System.Windows.Visibility.Collapsed;
                        }
                    }

                    // A change is not applied directly. Each new decision restarts a 1 ms timer,
                    // so a burst of scroll changes produces a single visibility update with the
                    // latest value.
                    if (panelBottomInfo.Visibility != _newPanelBottomInfoVisibility)
                    {
                        // v10.2 - before resetting timer, see is does not need to be created first
                        if (_timerScrollChanged == null)
                        {
                            // Created on the first visibility change and reused after that.
                            _timerScrollChanged = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 1), DispatcherPriority.Normal, _timerScrollChanged_Tick, Dispatcher.CurrentDispatcher);
                        }

                        if (_timerScrollChanged.IsEnabled)
                        {
                            _timerScrollChanged.Stop();
                        }

                        _timerScrollChanged.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        private DispatcherTimer _timerScrollChanged;
        private Visibility _newPanelBottomInfoVisibility;
        private bool _skipNextScrollChangeEvent;

        /// <summary>
        /// Sets the skip flag before changing visibility, because that change itself raises another
        /// ScrollChanged.
        /// </summary>
        private void _timerScrollChanged_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_timerScrollChanged.IsEnabled)
                {
                    _timerScrollChanged.Stop();
                }

                _skipNextScrollChangeEvent = true;
                panelBottomInfo.Visibility = _newPanelBottomInfoVisibility;
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        private void hrefCodeSMART10_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // When txtInfoTop is visible, the click opens a web page through the shell.
                // Otherwise it calls FAuth.Go, and a result of 1 hides the three info text
                // elements.
                if (this.txtInfoTop.Visibility == System.Windows.Visibility.Visible)
                {
                    System.Diagnostics.Process.Start("http://www.toolmaker.example");
                }
                else
                {
                    FAuth auth = new FAuth(_options, true);
                    if (auth.Go() == 1)
                    {
                        this.txtInfoLeft.Visibility = System.Windows.Visibility.Collapsed;
                        this.txtHref.Visibility = System.Windows.Visibility.Collapsed;
                        this.txtInfoRight.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }

        #endregion

        /// <summary>
        /// The tooltip is assigned from ToolTipComplete each time it is about to open, so it
        /// reflects the node's current state rather than the state when the item was created.
        /// </summary>
        private void treeViewItem_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                TreeViewItem tviSender = sender as TreeViewItem;
                if (tviSender != null)
                {
                    CodeMapItem node = tviSender.Header as CodeMapItem;
                    if (node != null)
                    {
                        tviSender.ToolTip = node.ToolTipComplete;
                    }
                }
            }
            catch (Exception ex)
            {
                Xout.LogExc(ex);
            }
        }
    }
}
