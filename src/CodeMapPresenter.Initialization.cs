/*
 * Wires a CodeMapPresenter into its surroundings and builds its first tree. Setup reads the two
 * refresh-with-delay intervals from the options and creates four stopped dispatcher timers, then
 * builds the HistoryManager. It subscribes to events from the margin UI, the text view, the
 * outlining manager, and the DTE code model, document and shutdown sources. It then loads stored
 * workbench data for each project that Support.GetLegalProjects returns and builds the tree at
 * once. The public members let the host minimize the margin, focus its tree, or open the options
 * dialog, after which options are reloaded and the tree is rebuilt.
 */
using System;
using System.Windows.Threading;
using EnvDTE;
using EnvDTE80;
using SyvoRix.VELSAZA.Common;

namespace SyvoRix.VELSAZA.CodeMap
{
    internal partial class CodeMapPresenter
    {
        #region Initialization

        /// <summary>
        /// These intervals are fixed in milliseconds. The two refresh-with-delay intervals are read
        /// from the options instead.
        /// </summary>
        private const int _refreshLoopIfErrorMilliseconds = 500;
        private const int _delayedAddToHistoryAtEditMilliseconds = 1000;
        private const int _delayedSelectionChangedMilliseconds = 300;

        /// <summary>
        /// Connects the presenter to the view, the code model and the tree, then builds the tree.
        /// </summary>
        //=========================================================================================
        private void _FinalizeInitialization()
        //=========================================================================================
        {
            // Any exception here is logged and swallowed. A failure part way keeps the steps
            // already done and skips the rest, including the first tree build.
            try
            {
                // LoadOption's result is unboxed with an int cast, so these option keys must hold
                // ints. Any other type throws into the catch below.
                _timeInterval_RefreshWithInitialDelay_Long = TimeSpan.FromMilliseconds((int)_options.LoadOption(OptionKind.RefreshIntervalLong));
                _timeInterval_RefreshWithInitialDelay_Short = TimeSpan.FromMilliseconds((int)_options.LoadOption(OptionKind.RefreshIntervalShort));
                _timeInterval_RefreshLoopIfError = TimeSpan.FromMilliseconds(_refreshLoopIfErrorMilliseconds);

                // The rescan timer is created with the long interval. The short interval is stored
                // in its field but is not used in this method.
                _timerRescanWithDelay = _NewStoppedTimer(_timeInterval_RefreshWithInitialDelay_Long, _timerRescanWithDelay_Tick);
                _timerRescanWithLoopIfError = _NewStoppedTimer(_timeInterval_RefreshLoopIfError, _timerRescanWithLoopIfError_Tick);
                _timerDelayedAddToHistoryAtEdit = _NewStoppedTimer(TimeSpan.FromMilliseconds(_delayedAddToHistoryAtEditMilliseconds), _timerDelayedAddToHistoryAtEdit_Tick);
                _timerDelayedSelectionChanged = _NewStoppedTimer(TimeSpan.FromMilliseconds(_delayedSelectionChangedMilliseconds), _timerDelayedSelectionChanged_Tick);

                // _history is set before any subscription below, so it already exists when the
                // first event arrives.
                _history = new HistoryManager(_storage, _fcm2.Parent, _codeMapUI.tvw1, _textView, _options);

                _codeMapUI.Dropped += _codeMapUI_Dropped;
                _codeMapUI.MenuOperation += _codeMapUI_MenuOperation;
                _codeMapUI.NodeDoubleClick += _codeMapUI_NodeDoubleClick;
                _codeMapUI.ItemCollapseToggle += _codeMapUI_ItemCollapseToggle;
                _codeMapUI.FilterBy += _codeMapUI_FilterBy;

                _textView.TextBuffer.PostChanged += _textBuffer_PostChanged;
                _textView.Selection.SelectionChanged += _selection_SelectionChanged;
                _textView.ZoomLevelChanged += _textView_ZoomLevelChanged;

                _outlining.RegionsChanged += _outlining_RegionsChanged;
                // The handler is attached before ConnectToEvents. Any RegionsChanged raised once
                // the outlining manager connects therefore already reaches the presenter.
                _outlining.ConnectToEvents();

                Events2 events = (Events2)_dte2.Events;
                // Passing null asks DTE for events about every element and every document rather
                // than a filtered one. The event objects are kept in fields because COM event
                // sources only keep calling handlers while a reference to them is held.
                _codeModelEvents = events.get_CodeModelEvents(null);
                _codeModelEvents.ElementAdded += _codeModelEvents_ElementAdded;
                _codeModelEvents.ElementChanged += _codeModelEvents_ElementChanged;
                _codeModelEvents.ElementDeleted += _codeModelEvents_ElementDeleted;
                _documentEvents = events.get_DocumentEvents(null);
                _documentEvents.DocumentClosing += _documentEvents_DocumentClosing;
                _dteEvents = events.DTEEvents;
                _dteEvents.OnBeginShutdown += _dte2_OnBeginShutdown;

                // Each project's stored data is loaded into the workbench before the first tree
                // build, so that build can see it.
                foreach (Project project in Support.GetLegalProjects(_dte2))
                {
                    _workbenchStorage.DataStoreToWorkbench(project);
                }

                // The first build runs synchronously here, not through the rescan timer, which
                // stays stopped.
                _RefreshTreeNow();
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        //=========================================================================================
        private static DispatcherTimer _NewStoppedTimer(TimeSpan interval, EventHandler handler)
        //=========================================================================================
        {
            // This DispatcherTimer constructor starts the timer immediately, so Stop leaves it
            // idle until a caller starts it. ApplicationIdle priority holds each tick back until
            // the dispatcher has no higher-priority work, and ticks arrive on the creating
            // thread's dispatcher.
            DispatcherTimer timer = new DispatcherTimer(interval, DispatcherPriority.ApplicationIdle, handler, Dispatcher.CurrentDispatcher);
            timer.Stop();
            return timer;
        }
        #endregion

        #region Margin control

        /// <summary>
        /// Minimizes the code map, or hides it in auto-hide mode.
        /// </summary>
        //=========================================================================================
        public void Minimize()
        //=========================================================================================
        {
            // With no margin UI there is nothing to resize, so the call is ignored. SetFocus has
            // the same guard.
            if (_codeMapUI == null)
            {
                return;
            }

            // The width goes to 0, and the kind follows the auto-hide setting: AutoHide_Hide when
            // _loadedOptions.AutoHideMode is set, Minimize otherwise.
            _codeMapUI.OnWidthChanged(0, _loadedOptions.AutoHideMode ? CodeMapMarginUI.WidthChangedKind.AutoHide_Hide : CodeMapMarginUI.WidthChangedKind.Minimize);
        }

        /// <summary>
        /// Makes the code map visible and focuses its tree.
        /// </summary>
        //=========================================================================================
        public void SetFocus()
        //=========================================================================================
        {
            if (_codeMapUI == null)
            {
                return;
            }

            // WPF only gives keyboard focus to visible elements, so the margin is made visible
            // before tvw1.Focus is called.
            ForceMakeVisible();
            _codeMapUI.tvw1.Focus();
        }

        /// <summary>
        /// Opens the options dialog, then reloads the options and rebuilds the tree.
        /// </summary>
        //=========================================================================================
        public void ShowOptions()
        //=========================================================================================
        {
            // ShowDialog blocks until the dialog closes. Options are then reloaded and the tree
            // rebuilt however the dialog was closed, Cancel included.
            FOptions dlg = new FOptions(_options);
            dlg.ShowDialog();
            _LoadOptions();
            _RefreshTreeNow();
        }
        #endregion
    }
}
