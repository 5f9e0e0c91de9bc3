/*
 * Drives a global navigation-history combo box shown beside the code map of one text view. The
 * constructor loads options, binds the shared item collection to the UI, wires its events and
 * starts an idle timer that polls the view's property bag until the code map's notification object
 * appears. Only then is the UI made visible, and code-map navigation and edit events begin feeding
 * _AddItem. Separator placement, ordering, trimming and simplification are delegated to Common,
 * and adds and navigations are written back through the DataAccessor. A placeholder info item
 * fills the list on creation when it is empty and after Clear All.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using EnvDTE;

using Microsoft.VisualStudio.Text.Editor;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using SyvoRix.VELSAZA.Common;
using SyvoRix.VELSAZA.MethodBlockMarker;

namespace SyvoRix.VELSAZA.CodeMap.GlobalHistory
{
  internal class GlobalHistoryPresenter
  {
    /// <summary>
    /// Fixed width used whenever the code map is not on the left or auto-hide is on; see Width.
    /// </summary>
    private const int _widthWhenCodeMapOnRight = 150;
    private GlobalHistoryUI _globalHistoryUI;
    private CodeMapToGlobalHistory _codeMapToGlobalHistory;

    /// <summary>
    /// Polls for the code map's notification object; set to null once that object is found, so it
    /// is used only until the hookup succeeds.
    /// </summary>
    private DispatcherTimer _timerLookForNotifsProvider;

    private IWpfTextView _textView;
    private ObservableCollection<GlobalHistoryItem> _items;
    private DataAccessor _storage;
    private ProjectRepository<ProjectData> _dataStoreManager;
    private OptionsManager _optionsManager;

    private EnvDTE80.DTE2 _dte2;

    private int _maxHistoryItems;
    private OptionsManager.SideKind _side;
    private bool _autoHide;
    /// <summary>
    /// Counts failed polls so that polling stops if the code map never registers on the view.
    /// </summary>
    private int _timerLookForNotifsProviderLoopPrevention;

    private double _width;

    public GlobalHistoryPresenter(ProjectRepository<ProjectData> dataStoreManager, IWpfTextView textView, ObservableCollection<GlobalHistoryItem> items, OptionsManager optionsManager)
    {
      _textView = textView;
      _items = items;
      _optionsManager = optionsManager;

      DteAdapter dteAdapter = new DteAdapter(textView.TextBuffer);
      _dte2 = dteAdapter.DTE2;

      _dataStoreManager = dataStoreManager;
      // The accessor receives the same collection by reference, so it and the UI work on one list.
      _storage = new DataAccessor(dataStoreManager, ref _items, optionsManager);

      // Runs after the accessor is built, so the placeholder is added only if the collection is
      // still empty at this point.
      _AddExplanation();

      _globalHistoryUI = new GlobalHistoryUI(textView);

      SettingsService settingsService = (SettingsService)_globalHistoryUI.Resources["settingsService"];
      settingsService.FontFace = (string)_optionsManager.LoadOption(OptionKind.FontFace);

      _side = (OptionsManager.SideKind)optionsManager.LoadOption(OptionKind.Side);
      _autoHide = (bool)_optionsManager.LoadOption(OptionKind.AutoHideMode);

      // Background option 1 selects a fixed foreground color; any other value falls back to the
      // system control text color.
      int background = (int)_optionsManager.LoadOption(OptionKind.Background);
      switch (background)
      {
        case 1: _globalHistoryUI.Resources["colorForeground"] = Color.FromRgb(0xCC, 0xC7, 0xAA); break;
      default:
          _globalHistoryUI.Resources["colorForeground"] = SystemColors.ControlTextBrush.Color; break;
      }

      _globalHistoryUI.Visibility = Visibility.Hidden;
      // Assigning only on a different reference avoids resetting the combo's binding when it
      // already shows this collection.
      if (!object.ReferenceEquals(_globalHistoryUI.combo.ItemsSource, _items))
      {
        _globalHistoryUI.combo.ItemsSource = _items;
      }
      _globalHistoryUI.ItemClicked += new EventHandler<GlobalHistoryUI.ItemClickedEventArgs>(_globalHistoryUI_ItemClicked);
      _globalHistoryUI.ItemPinnedStateChanged += new EventHandler(_globalHistoryUI_ItemPinnedStateChanged);
      _globalHistoryUI.DropDownOpened += new EventHandler(_globalHistoryUI_DropDownOpened);
      _globalHistoryUI.ClearAllMenuClicked += new EventHandler(_globalHistoryUI_ClearAllMenuClicked);
      _globalHistoryUI.OptionsMenuClicked += new EventHandler(_globalHistoryUI_OptionsMenuClicked);

      // Idle priority lets each poll run after pending UI work, so the code map can register
      // itself on the view first.
      _timerLookForNotifsProvider = new DispatcherTimer(TimeSpan.FromMilliseconds(25), DispatcherPriority.ApplicationIdle, _timerLookForNotifsProvider_Tick, Dispatcher.CurrentDispatcher);
      _timerLookForNotifsProvider.Start();

      _maxHistoryItems = (int)_optionsManager.LoadOption(OptionKind.MaxGlobalHistoryItems);
      _optionsManager.MaxGlobalHistoryCountChanged += new EventHandler<OptionsManager.MaxGlobalHistoryCountChangedEventArgs>(_options_MaxGlobalHistoryCountChanged);
      _textView.Closed += new EventHandler(_textView_Closed);
    }

    /// <summary>
    /// Unsubscribes from the options manager so the presenter of a closed view no longer receives
    /// count changes or stays referenced by that event.
    /// </summary>
    private void _textView_Closed(object sender, EventArgs e)
    {
      try
      {
        _textView.Closed -= new EventHandler(_textView_Closed);
        _optionsManager.MaxGlobalHistoryCountChanged -= new EventHandler<OptionsManager.MaxGlobalHistoryCountChangedEventArgs>(_options_MaxGlobalHistoryCountChanged);
      }
      catch (Exception exc)
      {
        Xout.LogExc(exc);
      }
    }

    private void _globalHistoryUI_OptionsMenuClicked(object sender, EventArgs e)
    {
      try
      {
        // page "History, Favorites"
        FOptions dlg = new FOptions(_optionsManager, 6);
        dlg.ShowDialog();
      }
      catch (Exception exc)
      {
        Xout.LogExc(exc);
      }
    }

    /// <summary>
    /// The list is empty after Clear, so _AddExplanation always re-adds the placeholder here.
    /// </summary>
    private void _globalHistoryUI_ClearAllMenuClicked(object sender, EventArgs e)
    {
      _items.Clear();
      _storage.ClearStorage();
      _AddExplanation();
    }

    /// <summary>
    /// Applies a new limit at once by trimming the current list, rather than waiting for the next
    /// add.
    /// </summary>
    private void _options_MaxGlobalHistoryCountChanged(object sender, OptionsManager.MaxGlobalHistoryCountChangedEventArgs e)
    {
      _maxHistoryItems = e.MaxGlobalHistoryCount;
      Common.TrimExcessGlobalHistory(_items, _maxHistoryItems);
    }

    /// <summary>
    /// A separator item exists only while the list holds both pinned and unpinned entries. One is
    /// added when both groups are present and none exists, and it is removed when either group is
    /// empty. With alwaysSort false the list is sorted only after a separator is added; with true
    /// it is sorted in every case. Example: pinned A and unpinned B with no separator gets a
    /// separator and a sort; once B is gone, the next call removes it.
    /// </summary>
    private void _ManageSeparator(bool alwaysSort)
    {
      bool somePinned = false;
      bool someUnPinned = false;
      GlobalHistoryItem separator = null;
      foreach (GlobalHistoryItem item in _items)
      {
        if (item.IsSeparator)
        {
          separator = item;
          continue;
        }

        if (!somePinned) somePinned = item.IsPinned;
        if (!someUnPinned) someUnPinned = !item.IsPinned;
      }

      if (somePinned && someUnPinned && separator == null)
      {
        separator = new GlobalHistoryItem("", "", "", "");
        separator.IsSeparator = true;
        _items.Add(separator);
        if (!alwaysSort)
        {
          Common.SortGlobalHistory(_items); //to put separator in its place
        }
      }
      else if (separator != null)
      {
        if (!somePinned || !someUnPinned)
        {
          _items.Remove(separator);
        }
      }

      if (alwaysSort)
        Common.SortGlobalHistory(_items); //in this case we have to sort anyway, whether we added a separator or not
    }

    private void _ManageSeparatorAndReSort()
    {
      _ManageSeparator(true);
    }

    /// <summary>
    /// Opening the drop-down only corrects the separator and sorts just when one was added.
    /// </summary>
    private void _globalHistoryUI_DropDownOpened(object sender, EventArgs e)
    {
      _ManageSeparator(false);
    }

    /// <summary>
    /// Pin changes move items between groups, so the list is re-sorted even when the separator
    /// already exists.
    /// </summary>
    private void _globalHistoryUI_ItemPinnedStateChanged(object sender, EventArgs e)
    {
      _ManageSeparatorAndReSort();
    }

    private void _globalHistoryUI_ItemClicked(object sender, GlobalHistoryUI.ItemClickedEventArgs e)
    {
      if (e.Item == null) return;

      // The placeholder has no code location, so clicking it only shows a message.
      if (e.Item.IsInfoItem)
      {
        MessageBox.Show("Yes, this will bring you to the respective position in code, of course " +
          "when clicking on real history items instead of this one.", "History", MessageBoxButton.OK, MessageBoxImage.Information);
        return;
      }

      // A null element means the stored name and path no longer resolve; the user may then drop
      // the entry from the list.
      EnvDTE80.CodeElement2 ce = e.Item.GetCodeElement(_dte2) as EnvDTE80.CodeElement2;
      if (ce == null)
      {
        MessageBoxResult result = MessageBox.Show("Could not find location, probably the corresponding item in code is no longer available.\n\n" +
          "Remove this history entry?", "History", MessageBoxButton.YesNo, MessageBoxImage.Warning);

        if (result == MessageBoxResult.Yes)
        {
          _items.Remove(e.Item);
        }

        return;
      }

      #region Changing TextView from the g.h. window
      DteAdapter dteAdapter = new DteAdapter(_textView.TextBuffer);

      Document doc = ce.ProjectItem.Document;
      IWpfTextView textViewForDoc = null;
      // When the target is in another document, that document is activated first and the
      // now-active view is used for navigation; otherwise the presenter's own view is reused.
      if (!object.ReferenceEquals(doc, dteAdapter.DTE2.ActiveDocument))
      {
        doc.Activate();

        textViewForDoc = dteAdapter.ActiveTextView;
      }
      else
        textViewForDoc = _textView;
      #endregion

      // Only a successful navigation updates the history; a failed one leaves the list untouched.
      if (Support.NavigateTo(ce, textViewForDoc, false))
      {
        //now move (not only update) g.h.-item to front, because now anything might have changed
        try
        {
          _items.Remove(e.Item);
        }
        catch { }
        // Stamping the current time before the re-sort marks the entry as the most recently used.
        e.Item.TimeStamp = DateTime.Now;
        _items.Insert(0, e.Item);
        Common.SortGlobalHistory(_items);
        // Persists against the parent of the code map's file code model, so this depends on the
        // timer having found the code map.
        _storage.GlobalHistoryToDataStore(_codeMapToGlobalHistory.FileCodeModel.Parent);

        IMethodBlockMarkerAccessor method = null;
        // The method highlighter is optional; when the target view has none under this key,
        // marking is skipped.
        textViewForDoc.Properties.TryGetProperty<IMethodBlockMarkerAccessor>("MethodBlockHighlighter72", out method);
        if (method != null)
        {
          method.MarkMethodTimed(ce);
        }
      }
    }

    private void _timerLookForNotifsProvider_Tick(object sender, EventArgs e)
    {
      try
      {
        // Stopped on each tick and restarted only on a miss, so ticks cannot overlap the hookup.
        if (_timerLookForNotifsProvider.IsEnabled) _timerLookForNotifsProvider.Stop();
        CodeMapToGlobalHistory codeMapToGlobalHistory = null;
        if (_textView.Properties.TryGetProperty<CodeMapToGlobalHistory>("NotifsCodeMapToHistory83", out codeMapToGlobalHistory))
        {
          _codeMapToGlobalHistory = codeMapToGlobalHistory;
          // These subscriptions happen once, because the timer is discarded right after success.
          _codeMapToGlobalHistory.CodeMapNavigate += new EventHandler<CodeMapToGlobalHistory.CodeMapNavigateEventArgs>(_codeMapToGlobalHistory_CodeMapNavigate);
          _codeMapToGlobalHistory.CodeMapWidthChanged += new EventHandler<CodeMapToGlobalHistory.CodeMapWidthChangedEventArgs>(_codeMapToGlobalHistory_CodeMapWidthChanged);
          _codeMapToGlobalHistory.CodeMapAddEditToHistory += new EventHandler<CodeMapToGlobalHistory.CodeMapAddEditToHistoryEventArgs>(_codeMapToGlobalHistory_CodeMapAddEditToHistory);

          // Adopts the code map's current width before the UI is shown, so the first layout
          // matches.
          Width = _codeMapToGlobalHistory.LastWidth;
          // Background 1 switches the combo to its dark resource set and a dark background.
          if (_codeMapToGlobalHistory.Background == 1)
          {
            _globalHistoryUI.Background = new SolidColorBrush(Color.FromRgb(0x40, 0x40, 0x40));

            _globalHistoryUI.Resources["comboBorderBrush"] = _globalHistoryUI.Resources["comboBorderBrush_Dark"];
            _globalHistoryUI.Resources["comboBackground"] = _globalHistoryUI.Resources["comboBackground_Dark"];
            _globalHistoryUI.Resources["comboBackgroundG"] = _globalHistoryUI.Resources["comboBackgroundG_Dark"];
          }

          _globalHistoryUI.Visibility = Visibility.Visible;
          _timerLookForNotifsProvider = null;
        }
        else if (_timerLookForNotifsProviderLoopPrevention++ < 400)
        {
          _timerLookForNotifsProvider.Start();
        }
      }
      catch (Exception exc)
      {
        Xout.LogExc(exc);
      }
    }

    void _codeMapToGlobalHistory_CodeMapWidthChanged(object sender, CodeMapToGlobalHistory.CodeMapWidthChangedEventArgs e)
    {
      try
      {
        // Only a left-side code map dictates the width; otherwise the Width setter applies the
        // fixed value anyway.
        if (_side == OptionsManager.SideKind.Left)
          Width = e.NewWidth;
      }
      catch (Exception exc)
      {
        Xout.LogExc(exc);
      }
    }

    void _codeMapToGlobalHistory_CodeMapNavigate(object sender, CodeMapToGlobalHistory.CodeMapNavigateEventArgs e)
    {
      _AddItem(e.Item.CodeElement, e.Item.ImageSource, e.Item.IsPublic);
    }

    void _codeMapToGlobalHistory_CodeMapAddEditToHistory(object sender, CodeMapToGlobalHistory.CodeMapAddEditToHistoryEventArgs e)
    {
      // For a non-function element ce is null, so reading Access throws and the catch keeps the
      // private default, marking the item non-public. Only public and assembly-or-family access
      // count as public.
      CodeFunction ce = e.CodeElement as CodeFunction;
      vsCMAccess ac = vsCMAccess.vsCMAccessPrivate;
      try { ac = ce.Access; }
      catch { }

      _AddItem(e.CodeElement, CodeMapItemDecorator.GetImageSource(e.CodeElement), ac == vsCMAccess.vsCMAccessAssemblyOrFamily || ac == vsCMAccess.vsCMAccessPublic);
    }

    /// <summary>
    /// Records a visit to ce. The path is the full name minus the trailing "." and name: FullName
    /// "Ns.Cls.Method" (13 chars) and Name "Method" (6) give Substring(0, 6) = "Ns.Cls". An element
    /// whose full name is no longer than its name yields an empty path and is skipped, though the
    /// placeholder has already been removed. An existing entry with the same name and path is
    /// removed first, so a revisit replaces it and does not count against the limit.
    /// </summary>
    private void _AddItem(CodeElement ce, string imageSource, bool isPublic)
    {
      _RemoveExplanation();

      string itemPath = ce.FullName.Length > ce.Name.Length ? ce.FullName.Substring(0, ce.FullName.Length - ce.Name.Length - 1) : string.Empty;
      if (itemPath == string.Empty) return; //roots

      GlobalHistoryItem itemAlready = null;
      try
      {
        // First throws when nothing matches; the empty catch turns that into null.
        itemAlready = _items.First(x => { return (x.ItemName == ce.Name && x.ItemPath == itemPath); });
      }
      catch { }
      if (itemAlready != null)
        _items.Remove(itemAlready);

      #region Modify _items (insert or remove then insert)
      bool separatorBlocking = false;
      // At the limit the last entry is evicted, unless it is the separator; in that case the new
      // item is not added, yet the list is still saved below.
      if (Common.GlobalHistoryCount(_items) >= _maxHistoryItems)
      {
        if (_items.Last().IsSeparator)
          separatorBlocking = true; //would cause removal of separator between pinned and other items
        else
          _items.Remove(_items.Last());
      }

      if (!separatorBlocking)
      {
        GlobalHistoryItem item = new GlobalHistoryItem(ce.Name, itemPath, ce.ProjectItem.ContainingProject.FullName,
          ce.ProjectItem.get_FileNames(0));
        item.ImageSource = imageSource;
        item.IsPublic = isPublic;

        _items.Add(item);

        Common.SimplifyGlobalHistoryList(_items);
        Common.SortGlobalHistory(_items);
      }
      #endregion Modify _items (insert or remove then insert)

      _storage.GlobalHistoryToDataStore(_codeMapToGlobalHistory.FileCodeModel.Parent);
    }

    #region Properties (2)

    public FrameworkElement VisualElement
    {
      get { return _globalHistoryUI; }
    }

    public double Width
    {
      // Reports the tracked width only for a left-side code map without auto-hide; otherwise 150.
      get { return (_side == OptionsManager.SideKind.Left && !_autoHide) ? _width : _widthWhenCodeMapOnRight; }
      // Example: with the code map on the right, setting 300 stores and applies 150 instead.
      set
      {
        if (_side == OptionsManager.SideKind.Left && !_autoHide)
        {
          _width = value;
          _globalHistoryUI.Width = value;
        }
        else
        {
          _width = _widthWhenCodeMapOnRight;
          _globalHistoryUI.Width = _widthWhenCodeMapOnRight;
        }
      }
    }
    #endregion Properties

    private const string _explanation =
@"Code Map and edit *global* history will appear here";

    /// <summary>
    /// Adds the placeholder only to an empty list, so it never sits among real entries.
    /// </summary>
    private void _AddExplanation()
    {
      if (_items.Count > 0) return;

      GlobalHistoryItem item = new GlobalHistoryItem("", _explanation, "", "");
      item.ImageSource = @"img\info.ico";
      item.IsInfoItem = true;
      _items.Add(item);
    }

    /// <summary>
    /// The placeholder only ever exists in an otherwise empty list, so clearing the whole list
    /// removes just that item.
    /// </summary>
    private void _RemoveExplanation()
    {
      GlobalHistoryItem detectedInfoItem = null;

      try { detectedInfoItem = _items.First(x => { return x.IsInfoItem; }); }
      catch { }

      if (detectedInfoItem != null)
        _items.Clear();
    }
  }
}
