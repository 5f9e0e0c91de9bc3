/*
 * Code-behind for a history combo box tied to a text view: hovering its border opens the drop-down
 * after a short delay, and events let an owner react to item choice, pin toggles, drop-down
 * opening and context menu entries. Three DispatcherTimers carry state between mouse events: a 250
 * ms open delay, a 1000 ms close delay that entering the popup cancels, and a 200 ms delay before
 * a pressed item is reported. Hover-opening happens only while the foreground window belongs to
 * this process, checked with two user32 calls.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using SyvoRix.VELSAZA.Common;
using Microsoft.VisualStudio.Text.Editor;
using Brushes = System.Windows.Media.Brushes;
using Rectangle = System.Windows.Shapes.Rectangle;
using SyvoRix.VELSAZA.CodeMap.Properties;
using System.Windows.Threading;
using Microsoft.Win32;
using UserControl = System.Windows.Controls.UserControl;

namespace SyvoRix.VELSAZA.CodeMap.GlobalHistory
{
    /// <summary> Логика взаимодействия для GlobalHistoryUI.xaml
    /// MVVM View </summary>
    public partial class GlobalHistoryUI
    {
        /// <summary>
        /// Used with GetWindowThreadProcessId to find which process owns the window the user is
        /// working in.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern UInt32 GetWindowThreadProcessId(IntPtr hWnd, out UInt32 lpdwProcessId);

        #region Events
        /// <summary>    Holds event arguments when item is clicked (used for tracking Command-clicked combo item) </summary>
        internal class ItemClickedEventArgs : EventArgs
        {
            public GlobalHistoryItem Item { get; set; }
            public ItemClickedEventArgs(
                GlobalHistoryItem item)
            {
                Item = item;
            }
        }

        /// <summary>
        /// Raised from two paths: a selection change in the combo and the delayed item-press timer.
        /// </summary>
        internal event EventHandler<ItemClickedEventArgs> ItemClicked;
        internal void OnItemClicked(GlobalHistoryItem item)
        {
            // Copies the delegate first so an unsubscribe between the null check and the call
            // cannot cause a null invocation; the other raisers follow the same pattern.
            var handler = ItemClicked;
            if (handler != null) handler(this, new ItemClickedEventArgs(item));
        }

        internal event EventHandler ItemPinnedStateChanged;
        internal void OnItemPinnedStateChanged()
        {
            var handler = ItemPinnedStateChanged;
            if (handler != null) handler(this, new EventArgs());
        }


        public event EventHandler DropDownOpened;
        private void OnDropDownOpened()
        {
            var handler = DropDownOpened;
            if (handler != null) handler(this, new EventArgs());
        }

        public event EventHandler ClearAllMenuClicked;
        private void OnClearAllMenuClicked()
        {
            var handler = ClearAllMenuClicked;
            if (handler != null) handler(this, new EventArgs());
        }


        public event EventHandler OptionsMenuClicked;
        private void OnOptionsMenuClicked()
        {
            var handler = OptionsMenuClicked;
            if (handler != null) handler(this, new EventArgs());
        }

        #endregion //Events


        private IWpfTextView _textView;

        private DispatcherTimer _timerDelayedOpen;
        private DispatcherTimer _timerDelayedClose;
        private DispatcherTimer _timerDelayedOnItemClicked;
        /// <summary>
        /// Last item pressed, held until the delayed-click timer reports it; a later press before
        /// the tick replaces it, so only the newest item is reported.
        /// </summary>
        private GlobalHistoryItem _itemDelayedClicked;

        public GlobalHistoryUI(IWpfTextView textView)
        {
            InitializeComponent();
            // Replaces the resource with the current system control text color so selected text
            // follows the system colors.
            Resources["colorForegroundSelected"] = SystemColors.ControlTextBrush.Color;
            _textView = textView;
            InitializeTimers();
        }

        private void InitializeTimers()
        {
            // This DispatcherTimer constructor starts the timer at once, so each timer is stopped
            // right after creation; without the Stop calls each would tick once with no mouse
            // activity.
            _timerDelayedOpen = new DispatcherTimer(new TimeSpan(0, 0, 0,0, 250), DispatcherPriority.ApplicationIdle, _timerDelayedOpen_Tick, Dispatcher.CurrentDispatcher);
            _timerDelayedOpen.Stop();
            _timerDelayedClose = new DispatcherTimer(new TimeSpan(0,0,0,0, 1000), DispatcherPriority.ApplicationIdle, _timerDelayedClose_Tick, Dispatcher.CurrentDispatcher);
            _timerDelayedClose.Stop();
        }

        private void _timerDelayedOpen_Tick(object sender, EventArgs e)
        {
            // Makes the timer one-shot: it fires once per restart instead of every 250 ms.
            if (_timerDelayedOpen.IsEnabled)
                _timerDelayedOpen.Stop();
            // Opens only if the pointer is still over the border when the delay ends, so briefly
            // passing over it does nothing.
            if (!combo.IsDropDownOpen && borderCombo.IsMouseOver)
            {
                combo.IsDropDownOpen = true;
            }
        }

        private void _timerDelayedClose_Tick(object sender, EventArgs e)
        {
            if (_timerDelayedClose.IsEnabled)
                _timerDelayedClose.Stop();
            // Closes whenever the delay elapses; only stopping the timer beforehand, as
            // Popup_MouseEnter and a new border hover do, keeps the drop-down open.
            if (combo.IsDropDownOpen)
            {
                combo.IsDropDownOpen = false;
            }
        }


        #region combobox open close

        private void borderCombo_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering while another application is in front does not open the drop-down.
            if (_WeAreInForeground())
            {
                if (!combo.IsDropDownOpen)
                {
                    if (!_timerDelayedOpen.IsEnabled)
                    {
                        // A pending close is cancelled before the open delay is restarted, so
                        // re-entering the border does not shut the list that is about to open.
                        _timerDelayedClose.Stop();
                        Support.RestartTimer(_timerDelayedOpen);
                    }
                }
            }
        }

        private bool _WeAreInForeground()
        {
            var foregoundWindow = GetForegroundWindow();

            uint foregoundWindowProcessId;
            GetWindowThreadProcessId(foregoundWindow, out foregoundWindowProcessId);

            // Compares the owning process of the foreground window with this process's id.
            return foregoundWindowProcessId == Process.GetCurrentProcess().Id;
        }

        private void borderCombo_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moves over the combo itself start the close countdown once; moves over the rest of
            // the border restart the open delay while the list is closed.
            var fe  = e.OriginalSource as ComboBox;
            if (fe == combo)    // если над combo мышью
            {
                if (!_timerDelayedClose.IsEnabled)
                {
                    // то мы работаем над combo - начинаем отсчет закрытия основного окошка
                    _timerDelayedClose.Start();
                }
            }
            else
            {
                if (_WeAreInForeground())
                {
                    if (!combo.IsDropDownOpen)
                    {
                        Support.RestartTimer(_timerDelayedOpen);
                    }
                }
            }
        }

        private void Popup_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering the popup cancels the close countdown started over the combo, so the list
            // stays open while it is used.
            if (_timerDelayedClose.IsEnabled)
                _timerDelayedClose.Stop();
        }
        #endregion

        #region combo events
        private void combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only the first newly selected item is reported; changes that only remove a
                // selection, or add a non-history item, are ignored.
                if (e.AddedItems == null || e.AddedItems.Count == 0)
                    return;
                var item = e.AddedItems[0] as GlobalHistoryItem;
                if (item == null)
                    return;

                OnItemClicked(item);
            }
            catch (Exception x)
            {
                // Exceptions from event handlers are logged instead of propagating out of the WPF
                // event.
                Xout.LogExc(x);
            }
        }

        private void imgPin_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marked handled first, so the right-click stops routing even when no item is found.
            e.Handled = true;
            var fe = sender as FrameworkElement;
            if (fe == null)
                return;
            var item = fe.DataContext as GlobalHistoryItem;
            if (item == null)
                return;
            // Toggles the flag in place; listeners learn of it only through the parameterless
            // event and must re-read the items themselves.
            item.IsPinned = !item.IsPinned;
            OnItemPinnedStateChanged();
        }


        private void combo_DropDownOpened(object sender, EventArgs e)
        {
            OnDropDownOpened();
        }
        #endregion //combo events

        #region clearall
        private void contextMenu_Click(object sender, RoutedEventArgs e)
        {
            var fe = e.OriginalSource as MenuItem;
            if (fe != null)
            {
                // Menu items are told apart by their XAML Name; any other name is ignored, so
                // renaming one in XAML silently disables it.
                switch (fe.Name)
                {
                    case "mnuClearAll":
                        OnClearAllMenuClicked();
                        break;
                    case "mnuOptions":
                        OnOptionsMenuClicked();
                        break;
                }
            }
        }
        #endregion //clearall

        #region item click

        private void borderWholeItem_PreviewMouseLeftOrRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var fe = e.OriginalSource as FrameworkElement;
            if (fe == null)
                return;
            var item = fe.DataContext as GlobalHistoryItem;
            if (item == null)
                return;

            // Presses on the pin image or its border toggle pinning at once and are marked
            // handled; any other part of the item schedules a delayed click.
            if (fe.Name.Equals("imgPin") || fe.Name.Equals("borderPin"))
            {
                e.Handled = true;
                item.IsPinned = !item.IsPinned;
                OnItemPinnedStateChanged();
            }
            else
            {
                // выставляем таймер на чуть позже срабатывания левого мыша чтобы зажатая кнопка 
                // не создавала проблем для открытия нового файла
                _itemDelayedClicked = item;

                // если таймер не создан
                if (_timerDelayedOnItemClicked == null)
                {
                    // The first press creates the timer, which starts on construction; later
                    // presses start it only when idle, so a press during a pending delay just
                    // swaps the item without extending the 200 ms.
                    _timerDelayedOnItemClicked = new DispatcherTimer(
                        new TimeSpan(0, 0, 0, 0, 200), DispatcherPriority.Input, _timerDelayedOnItemClicked_Tick, Dispatcher.CurrentDispatcher);
                }
                else if (!_timerDelayedOnItemClicked.IsEnabled)
                {
                    // иначе таймер уже есть
                    _timerDelayedOnItemClicked.Start();
                }
            }
        }

        void _timerDelayedOnItemClicked_Tick(object sender, EventArgs e)
        {
            // Stopped before raising so each delay reports once, and the item is cleared
            // afterwards so a further tick reports nothing.
            _timerDelayedOnItemClicked.Stop();
            if (_itemDelayedClicked != null)
            {
                OnItemClicked(_itemDelayedClicked);
                _itemDelayedClicked = null;
            }
        }

        private void borderWholeItem_PreviewMouseLeftOrRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marks the button release handled, so it stops routing at the item.
            e.Handled = true;
        }

        #endregion
    }
}
