/*
 * Builds and maintains a tree of the current file's code elements in an editor-side margin, and
 * wires the tree's menu, drag and drop, filtering and width changes back to the editor. The
 * constructor and Initialize connect options, the margin UI, storage and the file's code model. A
 * full rebuild runs _RefreshTreeNow, then _BuildTree, then the recursive _MountCodeElements. An
 * incremental refresh runs through timers: an edit starts a delay timer, which starts a retry
 * timer that waits for a complete parse, which starts a background walk. That walk diffs the code
 * model against _itemsByFullName and fills _mt_itemsByFullNameCopy and _mt_addedItems, and a
 * dispatcher polling timer applies the result on the UI thread in _Refresh_ThreadEnded. Shutdown
 * and document-closing flags are set with Interlocked, and every timer tick and the background
 * walk checks them before doing work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Threading;
using Thread = System.Threading.Thread;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Outlining;
using Microsoft.VisualStudio.Utilities;
using SyvoRix.VELSAZA.Common;
using System.Diagnostics;
using SyvoRix.VELSAZA.CodeMap.Workbench;
using Microsoft.VisualStudio.Text.Operations;

namespace SyvoRix.VELSAZA.CodeMap
{
    internal partial class CodeMapPresenter
    {
        #region Generic Win32 EntryPoints

        /// <summary>
        /// Win32 imports that work on raw file handles; SetLastError asks the marshaller to keep
        /// the native error code, so a caller can read it with Marshal.GetLastWin32Error right
        /// after a failed call.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern uint GetFileSize(IntPtr handle, IntPtr size);

        /// <summary>
        /// bytesRead is passed by reference so the native call can report how many bytes it
        /// actually placed in the buffer, which may be fewer than byteToRead.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern uint ReadFile(IntPtr handle, [Out] byte[] buffer, uint byteToRead, ref uint bytesRead, IntPtr lpOverlapped);

        /// <summary>
        /// Generic CreateFile procedure
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern IntPtr CreateFile(string filename,
                                                uint desiredAccess,
                                                uint shareMode,
                                                IntPtr attributes,
                                                uint creationDisposition,
                                                uint flagsAndAttributes,
                                                IntPtr templateFile);

        /// <summary>
        /// Generic win32 WriteFile procedure
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool WriteFile(IntPtr hFile, [Out] byte[] lpBuffer, uint nNumberOfBytesToWrite, ref uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

        /// <summary>
        /// Generic win32 handle close procedure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hFile);

        /// <summary>
        /// Generic constants.
        /// </summary>
        private const uint GENERIC_WRITE    = 0x40000000;
        /// <summary>
        /// GENERIC_READ and GENERIC_WRITE are access-right bits that may be OR-ed together for the
        /// desiredAccess argument, and the two FILE_SHARE values may likewise be combined for
        /// shareMode.
        /// </summary>
        private const uint GENERIC_READ     = 0x80000000;
        private const uint FILE_SHARE_READ  = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;
        /// <summary>
        /// The four values from CREATE_NEW to OPEN_ALWAYS go into creationDisposition and are
        /// alternatives rather than bits, so exactly one of them is passed per CreateFile call.
        /// </summary>
        private const uint CREATE_NEW       = 0x00000001;
        private const uint CREATE_ALWAYS    = 0x00000002;
        private const uint OPEN_EXISTING    = 0x00000003;
        private const uint OPEN_ALWAYS      = 0x00000004;

        #endregion


        /// <summary>
        /// IsValid
        /// </summary>
        public bool IsValid { get; set; }


        #region members
            
        #region from outside

        /// <summary>
        /// Assigned in Initialize from the FileCodeModel passed in; it stays null for views without
        /// a code model, and then _RefreshTreeNow returns at once and _BuildTree shows the metadata
        /// explanation instead of a tree.
        /// </summary>
        private FileCodeModel2 _fcm2;
        private DTE2 _dte2;
            
        private CodeModelEvents _codeModelEvents = null;
        private DTEEvents _dteEvents = null;
        private DocumentEvents _documentEvents = null;

        /// <summary>
        /// Root collection bound to tvw1.ItemsSource in the constructor; every rebuild clears and
        /// refills this same instance, so the binding is set only once.
        /// </summary>
        private ObservableCollection<CodeMapItem> _items;
        private CodeMapMarginUI _codeMapUI;

        /// <summary>
        /// Two different DataAccessor types: the Workbench one writes the shared shortcut list per
        /// project, and the other restores and saves this file's tree state and raises
        /// NewInCodeHighlightItem.
        /// </summary>
        private Workbench.DataAccessor _workbenchStorage;
        private DataAccessor _storage;
        private IOutliningManager _outliningManager;
        private IWpfTextView _textView;
        private ITextSearchService _textSearchService;

            
        #endregion



        /// <summary>
        /// Maps each mounted code element to its tree node. It is used to reselect a dragged item,
        /// to find a bookmark's enclosing class node and to find the node under the caret. It is
        /// cleared by each full rebuild and pruned for vanished elements in _Refresh_ThreadEnded.
        /// </summary>
        private Dictionary<CodeElement, CodeMapItem> _dictCodeElementToCodeMapItem = new Dictionary<CodeElement, CodeMapItem>();
        /// <summary>
        /// Elements that _IsEditingNewElement has already reported to the global history; the
        /// Contains check before each Add keeps an element from being reported twice.
        /// </summary>
        private List<CodeElement> _codeElementsToAddToHistory = new List<CodeElement>();

        private HistoryManager _history;
        private OutliningIntegrator _outlining;
        /// <summary>
        /// _timerRescanWithDelay waits out bursts of edits and then restarts
        /// _timerRescanWithLoopIfError. That timer keeps rescheduling itself until the code model
        /// is parsed and then starts the background refresh. _timerDelayedAddToHistoryAtEdit waits
        /// out edits before recording the edited member in history.
        /// </summary>
        private DispatcherTimer _timerRescanWithDelay;
        private DispatcherTimer _timerRescanWithLoopIfError;
        private DispatcherTimer _timerDelayedAddToHistoryAtEdit;
        
        /// <summary>
        /// Delays passed to _StartRefreshTimer; every change handler in this class passes the Long
        /// value.
        /// </summary>
        private TimeSpan _timeInterval_RefreshWithInitialDelay_Long;
        private TimeSpan _timeInterval_RefreshWithInitialDelay_Short;
        private TimeSpan _timeInterval_RefreshLoopIfError;

        private OptionsManager _options = new OptionsManager();

        /// <summary>
        /// Set in Initialize from the code model language. VB files skip region-change rebuilds and
        /// edit-history timers, re-read all regions before mounting, and handle buffer changes only
        /// by postponing a refresh that is already pending.
        /// </summary>
        private bool _isVB;
        private CodeMapToGlobalHistory _codeMapToGlobalHistory;
        private bool _log;
        private IEditorOperations _editorOperations;
        private ContextMenu _treeViewContextMenu;
        private string _language = string.Empty;
        private string _projectItemNameAtLoad = string.Empty;

        /// <summary>
        /// Kept as int rather than bool so Interlocked.Exchange can set them from event handlers
        /// while the background walk reads them through _IsShutdownOrClosing_CrossThread_FlagSet; a
        /// value of 1 stops timers and the walk.
        /// </summary>
        private int _isInShutdown = 0;
        private int _isDocClosing = 0;
        /// <summary>
        /// Path read from the ITextDocument in the constructor; _documentEvents_DocumentClosing
        /// compares it with Document.FullName using ordinal, case-sensitive Equals, so only a
        /// closing document with exactly this path sets the closing flag.
        /// </summary>
        private string _thisDocFileName = string.Empty;

        /// <summary>
        /// Workbench container and its two hint items are created anew by each _BuildTree while the
        /// workbench is visible; the hints are shown only while the shared shortcut list is empty.
        /// </summary>
        private CodeMapItem _workbenchContainer;
        private CodeMapItem _workbenchItemIndicator1;
        private CodeMapItem _workbenchItemIndicator2;
        private WorkbenchItems _workbenchItems;

        private LoadedOptions _loadedOptions = new LoadedOptions();

        /// <summary>
        /// Inputs to the expiry warning in _codeMapUI_NodeDoubleClick; with lessThan3d left false
        /// the warning condition there is false.
        /// </summary>
        private int daysRemaining = 1000;
        private bool lessThan3d = false;

        /// <summary>
        /// Bookmark containers that received at least one bookmark; _MountNamedBookmarkItems
        /// empties and hides each of them before adding again, so a deleted bookmark disappears
        /// without a full rebuild.
        /// </summary>
        private List<CodeMapItem> _listNonEmptyNamedBookmarksContainers = new List<CodeMapItem>();

        /// <summary>
        /// Colour slot for type nodes, cycling 0 to 3; _MountCodeElements resets it to -1 on each
        /// top-level call, so the first type gets 0. For example, five top-level classes get 0, 1,
        /// 2, 3 and then 0 again.
        /// </summary>
        private int iBackColorIndex = -1;
        /// <summary>
        /// Last width applied through the Width property or options; _IsHidden compares it with
        /// both minimized sizes, and it stays 0 if the UI was never created.
        /// </summary>
        private int _width;
        /// <summary>
        /// Current filter text; empty means no filtering. A non-empty value is matched as a
        /// case-insensitive substring of element names in _MountCodeElement, funcGetId and the
        /// bookmark listing.
        /// </summary>
        private string _filter = string.Empty;

        /// <summary>
        /// Set when Initialize received no code model; resize and minimize in
        /// _codeMapUI_WidthChanged then skip saving the width or minimized state for this view.
        /// </summary>
        private bool _isFromMetadata = false;
        private DispatcherTimer _timerDelayedSelectionChanged;

        /// <summary>
        /// Compared with WorkbenchItems.LastUpdated on each workbench tick; the first tick copies
        /// the shared list unless the shared timestamp already equals this initial value and no
        /// forced refresh is pending.
        /// </summary>
        private DateTime _workbenchLastUpdated = new DateTime(1900, 1, 1);
        /// <summary>
        /// Set instead of scheduling a refresh while the margin is hidden; _codeMapUI_WidthChanged
        /// clears it and restarts the retry timer once the margin is visible again.
        /// </summary>
        private bool _codeChangedWhileCodeMapWasHidden = false;

        /// <summary>
        /// State of _IsEditingNewElement: the scope, element and caret position of the last member
        /// found under the caret. A scope of vsCMElementOther means no member is remembered, and
        /// _isEditingNewElement_lastLine is the caret's line offset inside that member.
        /// </summary>
        private EnvDTE.vsCMElement _isEditingNewElement_lastScope = vsCMElement.vsCMElementOther;
        private CodeElement _isEditingNewElement_lastCe = null;
        private int _isEditingNewElement_lastLine = 0;
        private int _isEditingNewElement_lastChar = 0;

        /// <summary>
        /// Fetched lazily from the view properties by _GetScrollMap and then cached.
        /// </summary>
        private CMScrollMap _scrollMap;

        /// <summary>
        /// Label of the caller that asked for a rebuild; it is only written to the log by
        /// _BuildTree.
        /// </summary>
        private string _initiatorOfBuildTree = string.Empty;
        private DispatcherTimer _timerFilter_OnFilter;
        /// <summary>
        /// Latched to true in _MountCodeElement when the file's language matches the GUID tested
        /// there and some element has an attribute whose value contains a double quote. Once set,
        /// code-model events no longer schedule refreshes and buffer edits schedule them instead.
        /// </summary>
        private bool _attributeWithStringValueProblem = false;
        /// <summary>
        /// Polls the shared workbench list every 200 ms; _refreshWorkbenchRequired is set by
        /// _RefreshTreeNow so the next tick recopies the list even when the shared timestamp has
        /// not changed.
        /// </summary>
        private DispatcherTimer _timerRefreshWorkbench;
        private bool _refreshWorkbenchRequired = false;

        // Multithreading helpers
        Dictionary<string, CodeMapItem> _itemsByFullName = new Dictionary<string, CodeMapItem>();
        /// <summary>
        /// Node currently flagged IsWithCursor, kept so the flag can be cleared on the previous
        /// node when the caret moves to another member.
        /// </summary>
        private CodeMapItem _itemWithCursor;
        private bool _mt_log = false;
        /// <summary>
        /// Dispatcher timer that checks every 100 ms whether the background walk has finished, so
        /// the walk's results are applied on the UI thread.
        /// </summary>
        private DispatcherTimer _timerWaitForRefreshThreadToFinish;
        private Thread _threadRefresh;
        /// <summary>
        /// Snapshot of _itemsByFullName taken when a walk starts. The walk removes every id it
        /// still finds, so the ids left over belong to elements that vanished, and
        /// _Refresh_ThreadEnded removes their nodes.
        /// </summary>
        private Dictionary<string, CodeMapItem> _mt_itemsByFullNameCopy;
        /// <summary>
        /// Filled by the background walk and read by _Refresh_ThreadEnded. The poll timer calls
        /// that method only after the thread is no longer alive, so the list is not read while it
        /// is being written.
        /// </summary>
        private List<_AddedItem> _mt_addedItems = new List<_AddedItem>();

        /// <summary>
        /// Describes a newly found element by tracking point and kind rather than by the
        /// CodeElement the walk saw. _Refresh_ThreadEnded looks the element up again at the point's
        /// current position, which moves with any edits made after the walk.
        /// </summary>
        private struct _AddedItem
        {
            public ITrackingPoint TrackingPoint;
            public EnvDTE.vsCMElement CodeElementKind;
            public ObservableCollection<CodeMapItem> CollectionToAddTo;
            public CodeMapItem Parent;

            /// <summary>
            /// Holds the element id computed by funcGetId; it appears only in the log message when
            /// mounting the added item fails.
            /// </summary>
            public string Deco;

            public _AddedItem(ITrackingPoint trackingPoint, EnvDTE.vsCMElement codeElementKind, 
                ObservableCollection<CodeMapItem> items, CodeMapItem parent, string deco)
            {
                TrackingPoint = trackingPoint;
                CodeElementKind = codeElementKind;
                CollectionToAddTo = items;
                Parent = parent;

                Deco = deco;
            }
        }

        /// <summary>
        /// Pairs a code element with a caret line and character position.
        /// </summary>
        internal class CodeElementWithPosInfo
        {
            public CodeElement CodeElement { get; set; }
            public int LastLine { get; set; }
            public int LastChar { get; set; }

            public CodeElementWithPosInfo(CodeElement codeElement, int lastLine, int lastChar)
            {
                this.CodeElement = codeElement;
                this.LastLine = lastLine;
                this.LastChar = lastChar;
            }
        }

        #endregion

        /// <summary>
        /// Wires options, the margin UI, storage, the placeholder root item and event handlers for
        /// one text view. Any exception is logged and leaves IsValid false, and Initialize must be
        /// called afterwards to attach a code model.
        /// </summary>
        public CodeMapPresenter(ProjectRepository<ProjectData> dataStoreManager,
                                ProjectRepository<Workbench.ProjectData> workbenchDataStoreManager, 
                                IOutliningManager outliningManager, 
                                IWpfTextView textView,
							    ITextSearchService textSearchService,
                                OptionsManager options,
                                IEditorOperationsFactoryService editorOperationsFactoryService,
			                    ITextDocumentFactoryService textDocumentFactoryService)
        {
            try
            {
				// Returning here leaves _codeMapUI null, so Initialize, Height, Width and
				// ForceMakeVisible return without doing anything.
				if (options != null && (bool) options.LoadDebugOption(DebugOptionKind.IsDebugMode) && (bool) options.LoadDebugOption(DebugOptionKind.IsDebugMode_4isOn))
                {
					return;
                }

                ITextDocument td = null;
                // Failures of the file path lookup are swallowed; _thisDocFileName then stays
                // empty and a document-closing event never matches a real file path.
                try
                {
                    if (textDocumentFactoryService != null && textDocumentFactoryService.TryGetTextDocument(textView.TextBuffer, out td))
                    {
                        _thisDocFileName = td.FilePath;
                    }
                }
                catch
                {
                }

                _outliningManager = outliningManager;
                _textView = textView;
				_textSearchService = textSearchService;
                _options = options;
                _editorOperations = editorOperationsFactoryService.GetEditorOperations(textView);

                // The global history object lives in the view's property bag under a fixed key, so
                // every caller that asks for it on the same view gets one shared instance.
                if ((bool) _options.LoadOption(OptionKind.UseGlobalHistory))
                {
                    _codeMapToGlobalHistory = _textView.Properties.GetOrCreateSingletonProperty("NotifsCodeMapToHistory83", () => new CodeMapToGlobalHistory());
                    _codeMapToGlobalHistory.Background = (int) _options.LoadOption(OptionKind.Background);
                }

                // Options are read into _loadedOptions before the margin UI is created because
                // CodeMapMarginUI receives that object in its constructor.
                _LoadOptions();

                // One margin UI per view, kept in the view's property bag; the factory logs a
                // construction exception and returns null, which the check below turns into an
                // early exit.
                _codeMapUI = _textView.Properties.GetOrCreateSingletonProperty("CodeMapMarginUI83", 
                    () => 
                    {
                        CodeMapMarginUI x = null;
                        try
                        {
                            x = new CodeMapMarginUI(_textView, _loadedOptions, _options);
                        }
                        catch (Exception xexc)
                        {
                            Xout.LogExc("Exception creating CodeMapMarginUI object", xexc);
                        }
                        return x;
                    });

                if (_codeMapUI == null)
                {
                    Xout.LogExc("CodeMapMarginUI object is null", null);
                    return;
                }

                _storage = new DataAccessor(dataStoreManager, _options);
                _storage.NewInCodeHighlightItem += new EventHandler<DataAccessor.NewInCodeHighlightItemEventArgs>(_storage_NewInCodeHighlightItem);

                _workbenchItems = WorkbenchItems.Instance;
                // The singleton's item list is passed by reference, so the workbench accessor and
                // every presenter work on the same shared collection.
                _workbenchStorage = new Workbench.DataAccessor(workbenchDataStoreManager, ref _workbenchItems.Items);

                if (!_loadedOptions.ShowRegions)
                {
                    _codeMapUI.mnuExpandAllRegions.Visibility = Visibility.Collapsed;
                    _codeMapUI.mnuCollapseAllRegions.Visibility = Visibility.Collapsed;
                }

                // Outside auto-hide mode the start width is either the minimized size or the saved
                // width; in auto-hide mode the margin always starts at its auto-hide minimized
                // size.
                if (!_loadedOptions.AutoHideMode)
                {
                    if ((bool) _options.LoadOption(OptionKind.Minimized))
                    {
                        // Going through the Width property rather than setting _codeMapUI.Width
                        // directly also records _width and tells the global history about the new
                        // width.
                        this.Width = _codeMapUI.MinimizedSize;
                        _codeMapUI.SetSplitterInactiveColor(true);
                    }
                    else
                    {
                        this.Width = (int) _options.LoadOption(OptionKind.Width);
                        _codeMapUI.SetSplitterInactiveColor(false);
                    }
                }
                else
                {
                    this.Width = _codeMapUI.MinimizedSizeAutoHideMode;
                    _codeMapUI.SetSplitterInactiveColor(true);
                }

                _codeMapUI.SetColorIntensities((int) _options.LoadOption(OptionKind.ColorIntensity));
                _codeMapUI.SetParameterListOpacity((int) _options.LoadOption(OptionKind.OpacityParameters));
                _codeMapUI.SetRegionsOpacity((int) _options.LoadOption(OptionKind.OpacityRegions));

                _items = new ObservableCollection<CodeMapItem>();

                try
                {
                    _codeMapUI.tvw1.ItemsSource = _items;
                }
                catch (Exception e5)
                {
                    Xout.LogExc("BuildTree, setting ItemsSource", e5);
                }

                // Placeholder shown until the first scan replaces the contents of _items;
                // IsFromMetadata marks it as an item without a code element.
                CodeMapItem itemNotYetScanned = _NewCodeMapItem("Not active (not scanned yet)");
                itemNotYetScanned.IsFromMetadata = true;
                _items.Add(itemNotYetScanned);

                _codeMapUI.WidthChanged += new EventHandler<CodeMapMarginUI.WidthChangedEventArgs>(_codeMapUI_WidthChanged);

                _options.WidthChanged += new EventHandler<OptionsManager.WidthChangedEventArgs>(_options_WidthChanged);
                _textView.Closed += new EventHandler(_textView_Closed);

                try
                {
                    // A missing context menu leaves _treeViewContextMenu null instead of failing
                    // construction.
                    _treeViewContextMenu = _codeMapUI.tvw1.FindName("popup") as ContextMenu;
                }
                catch
                {
                }
                IsValid = true;
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        /// <summary>
        /// Copies the current option values into the _loadedOptions snapshot that mounting and
        /// formatting read. It is called again after a sort change and after the options dialog, so
        /// new values apply from the next rebuild.
        /// </summary>
        private void _LoadOptions()
        {
            _loadedOptions.AutoHideMode = (bool) _options.LoadOption(OptionKind.AutoHideMode);
            _loadedOptions.Side = (OptionsManager.SideKind) _options.LoadOption(OptionKind.Side);
            _loadedOptions.Theme = (int) _options.LoadOption(OptionKind.Theme);
            _loadedOptions.UseAnimations = (bool) _options.LoadOption(OptionKind.UseAnimations);
            _loadedOptions.WorkbenchVisible = (bool) _options.LoadOption(OptionKind.WorkbenchVisible);
            _loadedOptions.TroubleshootingDisableAutoRefresh = (bool) _options.LoadDebugOption(DebugOptionKind.TroubleshootingDisableAutoRefresh);
            _loadedOptions.IsDebugMode = (bool) _options.LoadDebugOption(DebugOptionKind.IsDebugMode);
            _loadedOptions.TrackActiveItem = (bool) _options.LoadOption(OptionKind.TrackActiveItem);

            _loadedOptions.DiezRegions = (bool) _options.LoadOption(OptionKind.DiezRegions);
            _loadedOptions.ShowRegions = (bool) _options.LoadOption(OptionKind.ShowRegions);
            _loadedOptions.ShowInterfaces = (bool) _options.LoadOption(OptionKind.ShowInterfaces);
            _loadedOptions.ShowParameters = (bool) _options.LoadOption(OptionKind.ShowParameters);
            _loadedOptions.ShowDocComments = (bool) _options.LoadOption(OptionKind.ShowDocComments);
            _loadedOptions.VarsConstsAndEnumItems = (int) _options.LoadOption(OptionKind.VarsConstsAndEnumItems);
            _loadedOptions.UseContainerImages = (bool) _options.LoadOption(OptionKind.UseContainerImages);
            _loadedOptions.UseChildScaling = (bool) _options.LoadOption(OptionKind.UseChildScaling);
            _loadedOptions.UseFullOpacityForPublicMembers = (bool) _options.LoadOption(OptionKind.UseNonDimmedImageForPublicMembers);

            _loadedOptions.AkFullText = (string) _options.LoadOption(OptionKind.AkFullText);

            _loadedOptions.ShowSupertypeName = (bool) _options.LoadOption(OptionKind.ShowSupertypeName);
            _loadedOptions.ShowImplementedInterfaceNames = (bool) _options.LoadOption(OptionKind.ShowImplementedInterfaceNames);
            _loadedOptions.UseCondensedFont = (bool) _options.LoadOption(OptionKind.UseCondensedFont);
            if (_loadedOptions.UseCondensedFont)
            {
                // Percentage shrink turned into a horizontal scale: CondenseFontBy 20 gives (100 -
                // 20) / 100 = 0.8; when the option is off the previous scale value is left
                // unchanged.
                _loadedOptions.CondensedFontScaleX = (100 - Convert.ToDouble(_options.LoadOption(OptionKind.CondenseFontBy))) / 100;
            }
            _loadedOptions.GroupByItemKind = (bool) _options.LoadOption(OptionKind.GroupByItemKind);
            _loadedOptions.GroupByItemScope = (bool) _options.LoadOption(OptionKind.GroupByItemScope);
            _loadedOptions.PlaceRegionsAtTop = (bool) _options.LoadOption(OptionKind.PlaceRegionsAtTop);
            _loadedOptions.PlaceClassesAtTop = (bool) _options.LoadOption(OptionKind.PlaceClassesAtTop);
            _loadedOptions.SortOrder = (OptionsManager.SortKind) _options.LoadOption(OptionKind.Sort);

            if ((bool) _options.LoadOption(OptionKind.UseSlightlyWiderFontsForTypes))
            {
                // Percentage widening turned into a scale: TypeTitlesWidenBy 10 gives (100 + 10) /
                // 100 = 1.1, and a disabled option fixes the scale at 1.
                _loadedOptions.TypeTitlesScaleX = (100 + Convert.ToDouble(_options.LoadOption(OptionKind.TypeTitlesWidenBy))) / 100;
            }
            else
            {
                _loadedOptions.TypeTitlesScaleX = 1;
            }

            if ((bool) _options.LoadOption(OptionKind.UseSlightlyWiderFontsForInterfaceImpl))
            {
                _loadedOptions.InterfaceImplsScaleX = (100 + Convert.ToDouble(_options.LoadOption(OptionKind.InterfaceImplTitlesWidenBy))) / 100;
            }
            else
            {
                _loadedOptions.InterfaceImplsScaleX = 1;
            }
        }

        /// <summary>
        /// Attaches the file's code model. With no code model the margin shows the metadata
        /// explanation and shrinks; otherwise the method caches the model, DTE and language and
        /// creates the outlining integrator before finishing setup.
        /// </summary>
        public void Initialize(FileCodeModel fcm)
        {
            try
            {
				// Debug switch that stops initialization entirely, leaving the placeholder item in
				// the tree.
				if (_options != null && _loadedOptions.IsDebugMode && (bool) _options.LoadDebugOption(DebugOptionKind.IsDebugMode_3isOn))
                {
                    return;
                }

                if (_codeMapUI == null)
                {
                    return;
                }

                if (fcm == null)
                {
                    // Without a code model there is nothing to scan; outside auto-hide mode the
                    // margin is shrunk directly on the UI object, so _width and the saved options
                    // are not touched.
                    _AddExplanationForMetadata();

                    if (!_loadedOptions.AutoHideMode)
                    {
                        _codeMapUI.Width = _codeMapUI.MinimizedSize;
                        _codeMapUI.SetSplitterInactiveColor(true);
                    }
                    _isFromMetadata = true;
                    if (_log)
                    {
                        Xout.LogInf(true, "from metadata, exiting");
                    }
                    return;
                }
                
                if (_codeMapToGlobalHistory != null)
                {
                    _codeMapToGlobalHistory.FileCodeModel = fcm;
                }
                
                // The VB flag is derived before the FileCodeModel2 cast, so it is set even if the
                // cast then fails.
                _isVB = fcm.Language == CodeModelLanguageConstants.vsCMLanguageVB;

                _fcm2 = fcm as FileCodeModel2;
                if (_fcm2 == null)
                {
                    Xout.LogInf("Initialize failed, conversion to FileCodeModel2 failed");
                    return;
                }

                try
                {
                    // The project item name is informational; a failure here leaves it empty and
                    // does not stop initialization.
                    _projectItemNameAtLoad = _fcm2.Parent.Name;
                }
                catch
                {
                }
                _language = _fcm2.Language;

                _dte2 = _fcm2.DTE as DTE2;

                if (_dte2 == null)
                {
                    Xout.LogInf("Initialize failed, conversion to DTE2 failed");
                    return;
                }

                _outlining = new OutliningIntegrator(_outliningManager, 
                    _textView, 
                    _fcm2, 
                    _codeMapUI.tvw1, 
                    _textSearchService, 
                    _options);
                
                // Finishing setup is postponed for a view that is not yet visible, and it runs on
                // the view's first aggregate focus instead.
                if (_textView.VisualElement.IsVisible)
                {
                    _FinalizeInitialization();
                }
                else
                {
                    _textView.GotAggregateFocus += new EventHandler(_textView_GotAggregateFocus);
                }
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        void _textView_GotAggregateFocus(object sender, EventArgs e)
        {
            try
            {
                // Unsubscribing before finishing makes _FinalizeInitialization run only once, even
                // if the view gains focus again later.
                _textView.GotAggregateFocus -= _textView_GotAggregateFocus;
                _FinalizeInitialization();
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }

        void _textView_Closed(object sender, EventArgs e)
        {
            try
            {
                // The options object outlives this view, so its WidthChanged subscription is
                // removed to stop it from calling into a closed view and from keeping this
                // presenter reachable through the handler.
                _textView.Closed -= _textView_Closed;
                _options.WidthChanged -= _options_WidthChanged;
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }

        public FrameworkElement VisualElement
        {
            get
            {
                return _codeMapUI;
            }
        }

        /// <summary>
        /// Forwards the editor-provided height to the margin UI; it is ignored before the UI
        /// exists.
        /// </summary>
        public double Height
        {
            set
            {
                if (_codeMapUI == null)
                {
                    return;
                }

                try
                {
                    _codeMapUI.Height = value;
                }
                catch (Exception e)
                {
                    Xout.LogExc(e);
                }
            }
        }

        public int Width
        {
            get
            {
                return _width;
            }

            // When the UI is null the value is discarded and _width keeps its previous value, so
            // _IsHidden keeps comparing against the old width.
            set
            {
                if (_codeMapUI == null)
                {
                    return;
                }

                _width = value;

                try
                {
                    _codeMapUI.Width = _width;

                    if (_codeMapToGlobalHistory != null)
                    {
                        _codeMapToGlobalHistory.OnCodeMapWidthChanged(_width);
                    }
                }
                catch (Exception e)
                {
                    Xout.LogExc(e);
                }
            }
        }

        /// <summary>
        /// Applies a width pushed by the options object straight to _width and the UI without
        /// saving it again, and notifies the global history the same way the Width setter does.
        /// </summary>
        void _options_WidthChanged(object sender, OptionsManager.WidthChangedEventArgs e)
        {
            try
            {
                _width = e.Width;
                _codeMapUI.Width = _width;

                if (_codeMapToGlobalHistory != null)
                {
                    _codeMapToGlobalHistory.OnCodeMapWidthChanged(_width);
                }
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }
            
        public void ForceMakeVisible()
        {
            if (_codeMapUI == null)
            {
                return;
            }

            _codeMapUI.ForceMakeVisible();
        }

        /// <summary>
        /// Public entry for an immediate, synchronous full rebuild.
        /// </summary>
        public void Refresh()
        {
            _RefreshTreeNow();
        }

        /// <summary>
        /// Region edits schedule a delayed rebuild only for non-VB files that are visible and show
        /// regions; when hidden, or when regions are not shown, the change is only remembered in
        /// _codeChangedWhileCodeMapWasHidden.
        /// </summary>
        void _outlining_RegionsChanged(object sender, EventArgs e)
        {
            try
            {
                if (_isVB)
                {
                    return;
                }

                if (!_IsHidden() && _loadedOptions.ShowRegions)
                {
                    _initiatorOfBuildTree = "_outlining_RegionsChanged";
                    _StartRefreshTimer(_timeInterval_RefreshWithInitialDelay_Long);
                }
                else
                {
                    _codeChangedWhileCodeMapWasHidden = true;
                }
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }
        void _textView_ZoomLevelChanged(object sender, ZoomLevelChangedEventArgs e)
        {
            try
            {
                // The scale resource follows the editor zoom percentage as a factor, for example a
                // zoom level of 150 gives a scale of 1.5.
                _codeMapUI.Resources["scale"] = e.NewZoomLevel / 100;
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }

        void _selection_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // Restarting the timer on every caret move means the caret item is looked up only
                // once the selection has stopped changing for the timer's interval.
                Support.RestartTimer(_timerDelayedSelectionChanged);
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }

        /// <summary>
        /// Text edits handled differently by language. For non-VB files, only edits to this view's
        /// own buffer restart the history timer, and they schedule a rebuild only while the
        /// attribute flag is latched, because code-model events are ignored then. For VB files an
        /// edit never starts a refresh; it only postpones one that is already pending or running.
        /// </summary>
        void _textBuffer_PostChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_isVB)
                {
                    if (sender is ITextBuffer)
                    {
                        ITextBuffer tb = sender as ITextBuffer;
                        if (tb == _textView.TextBuffer)
                        {
                            Support.RestartTimer(_timerDelayedAddToHistoryAtEdit);
                            if (_attributeWithStringValueProblem)
                            {
                                if (!_IsHidden())
                                {
                                    _initiatorOfBuildTree = "_textBuffer_PostChanged";
                                    _StartRefreshTimer(_timeInterval_RefreshWithInitialDelay_Long);
                                }
                                else
                                {
                                    _codeChangedWhileCodeMapWasHidden = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // For VB, an edit during a pending delay or a running walk cancels both and
                    // schedules again with the long delay, so the scan happens once typing pauses.
                    if (_timerRescanWithDelay.IsEnabled || (_threadRefresh != null && _threadRefresh.IsAlive))
                    {
                        if (_timerRescanWithDelay.IsEnabled)
                        {
                            _timerRescanWithDelay.Stop();
                        }
                        _AbortRefreshThread();
                        _StartRefreshTimer(_timeInterval_RefreshWithInitialDelay_Long);
                    }
                }
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }

        void _documentEvents_DocumentClosing(Document Document)
        {
            try
            {
                // Ignores non-text documents and events that arrive before a code model is
                // attached.
                if (_fcm2 == null || Document == null || Document.Kind != Constants.vsDocumentKindText)
                {
                    return;
                }

                if (_IsShutdownOrClosing_CrossThread_FlagSet("_documentEvents_DocumentClosing"))
                {
                    return;
                }

                string closingDocumentName = string.Empty;
                try
                {
                    closingDocumentName = Document.FullName;
                }
                catch
                {}

                // Other documents closing must not stop this view's refreshes, so the path must
                // match exactly before the flag is set.
                if (!closingDocumentName.Equals(_thisDocFileName))
                {
                    return;
                }

                // Interlocked.Exchange publishes the flag atomically so the background walk sees
                // it and stops at its next element.
                Interlocked.Exchange(ref _isDocClosing, 1);
            }
            catch (Exception e)
            {
                Xout.LogExc("_documentEvents_DocumentClosing, cannot set _isDocClosing", e);
            }
        }

        void _dte2_OnBeginShutdown()
        {
            try
            {
                if (_mt_log)
                {
                    Xout.LogInf("Shutdown initiated, setting _isInShutdown");
                }

                // The flag is set before the running walk is aborted, so timer ticks that are
                // already queued also return early.
                Interlocked.Exchange(ref _isInShutdown, 1);
                _AbortRefreshThread();
            }
            catch (Exception e)
            {
                Xout.LogExc("_dte2_OnBeginShutdown, cannot set _isInShutdown", e);
            }
        }

        /// <summary>
        /// Returns true when the caret sits in a different function, property or event than last
        /// time, or when none was remembered, and in that case records the member found through
        /// _addToHistory. It returns false when parsing is incomplete, the caret cannot be read, or
        /// the caret is still in the remembered member.
        /// </summary>
        private bool _IsEditingNewElement()
        {
            if (!_IsParseStatusOk())
            {
                return false;
            }

            TextPoint tp = null;

            try
            {
                tp = ((TextSelection)_dte2.ActiveDocument.Selection).AnchorPoint;
            }
            catch
            {
            }

            if (tp == null)
            {
                return false;
            }

            Func<vsCMElement, bool> _TestForCeKind = (kind) =>
            {
                CodeElement ce = null;
                try
                {
                    ce = _fcm2.CodeElementFromPoint(tp, kind);
                }
                catch
                {
                }

                if (ce != null)
                {
                    _isEditingNewElement_lastCe = ce;
                    _isEditingNewElement_lastLine = tp.Line - ce.StartPoint.Line;
                    _isEditingNewElement_lastChar = tp.LineCharOffset;
                    _isEditingNewElement_lastScope = kind;
                    return true;
                }
                else
                {
                    return false;
                }
            };

            // Resets the scope to vsCMElementOther first, so if the caret is in none of the three
            // kinds the next call again treats any member as new.
            Action _addToHistory = () =>
            {
                _isEditingNewElement_lastScope = vsCMElement.vsCMElementOther;

                // Kinds are tried in the order function, property, event, and the first match
                // wins, because of short-circuit evaluation.
                if (_TestForCeKind(vsCMElement.vsCMElementFunction)
                    || _TestForCeKind(vsCMElement.vsCMElementProperty)
                    || _TestForCeKind(vsCMElement.vsCMElementEvent))
                {
                    // Each element is reported to the global history at most once for this
                    // presenter, because of the Contains check.
                    if (!_codeElementsToAddToHistory.Contains(_isEditingNewElement_lastCe))
                    {
                        _codeElementsToAddToHistory.Add(_isEditingNewElement_lastCe);

                        if (_codeMapToGlobalHistory != null)
                        {
                            _codeMapToGlobalHistory.OnCodeMapAddEditToHistory(_isEditingNewElement_lastCe);
                        }
                    }
                }
            };

            // The line offset is cleared before any lookup, so it remains 0 unless a member is
            // found in this call; the history tick copies a position only when the offset is
            // non-zero.
            _isEditingNewElement_lastLine = 0;

            // With no member remembered, the lookup always counts as new.
            if (_isEditingNewElement_lastScope == vsCMElement.vsCMElementOther)
            {
                _addToHistory();
                return true;
            }

            CodeElement ce2 = null;
            try
            {
                // Checks whether the caret is still inside an element of the remembered kind
                // before comparing identities.
                ce2 = _fcm2.CodeElementFromPoint(tp, _isEditingNewElement_lastScope);
            }
            catch
            {
            }

            if (ce2 != null)
            {
                // Same element as last time means the user is still editing that member, so
                // nothing is recorded and false is returned.
                if (ce2 != _isEditingNewElement_lastCe)
                {
                    _addToHistory();
                    return true;
                }
            }
            else
            {
                _addToHistory();
                return true;
            }

            return false;
        }
            
        /// <summary>
        /// A new code element restarts the history timer for non-VB files and schedules a delayed
        /// rebuild, unless the attribute flag makes buffer edits drive refreshes; when hidden, only
        /// the pending-change flag is set.
        /// </summary>
        void _codeModelEvents_ElementAdded(CodeElement Element)
        {
            try
            {
                if (!_isVB)
                {
                    Support.RestartTimer(_timerDelayedAddToHistoryAtEdit);
                }
                if (!_attributeWithStringValueProblem)
                {
                    if (!_IsHidden())
                    {
                        if (_log)
                        {
                            _initiatorOfBuildTree = "_codeModelEvents_ElementAdded";
                        }
                        _StartRefreshTimer(_timeInterval_RefreshWithInitialDelay_Long);
                    }
                    else
                    {
                        _codeChangedWhileCodeMapWasHidden = true;
                    }
                }
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }
        
        /// <summary>
        /// A deleted element schedules a delayed rebuild on the same terms as an added one, but
        /// does not touch the history timer.
        /// </summary>
        void _codeModelEvents_ElementDeleted(object Parent, CodeElement Element)
        {
            try
            {
                if (!_attributeWithStringValueProblem)
                {
                    if (!_IsHidden())
                    {
                        if (_log)
                        {
                            _initiatorOfBuildTree = "_codeModelEvents_ElementDeleted";
                        }
                        _StartRefreshTimer(_timeInterval_RefreshWithInitialDelay_Long);
                    }
                    else
                    {
                        _codeChangedWhileCodeMapWasHidden = true;
                    }
                }
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }
        
        /// <summary>
        /// Reacts only to elements of this file, compared through their ProjectItem. Non-VB files
        /// ignore type-reference changes, and the rest schedule a delayed rebuild or mark a pending
        /// change while hidden.
        /// </summary>
        void _codeModelEvents_ElementChanged(CodeElement Element, vsCMChangeKind Change)
        {
            try
            {
                if (!_isVB)
                {
                    Support.RestartTimer(_timerDelayedAddToHistoryAtEdit);
                }

                bool isElementOfOpenFile = false;
                try
                {
                    // A failure reading the element's project item leaves the flag false, so the
                    // change is ignored.
                    isElementOfOpenFile = (Element.ProjectItem == _fcm2.Parent);
                }
                catch
                {
                }

                if (isElementOfOpenFile)
                {
                    if (_isVB || Change != vsCMChangeKind.vsCMChangeKindTypeRefChange)
                    {
                        if (!_attributeWithStringValueProblem)
                        {
                            Xout.LogInf("_codeModelEvents_ElementChanged, ce: {0}, change: {1}", Element.Name, Change.ToString());

                            if (!_IsHidden())
                            {
                                if (_log)
                                {
                                    _initiatorOfBuildTree = "_codeModelEvents_ElementChanged";
                                }
                                _StartRefreshTimer(_timeInterval_RefreshWithInitialDelay_Long);
                            }
                            else
                            {
                                _codeChangedWhileCodeMapWasHidden = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }

        void _storage_NewInCodeHighlightItem(object sender, DataAccessor.NewInCodeHighlightItemEventArgs e)
        {
            try
            {
                // The storage event is shared by every tree, so highlights are applied only for
                // events raised for this margin's tree.
                if (e.TreeView != _codeMapUI.tvw1) // not our tree view raised the event
                {
                    return;
                }

                CodeElementOperations.HighlightInCode(e.Item, _textView);
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }

        /// <summary>
        /// Returns the cached scroll map or looks it up in the view properties; if the property is
        /// missing the result is null and the lookup is tried again on the next call.
        /// </summary>
        private CMScrollMap _GetScrollMap()
        {
            if (_scrollMap == null)
            {
                _textView.Properties.TryGetProperty<CMScrollMap>("CodeMapScrollMap72", out _scrollMap);
            }
            return _scrollMap;
        }

        /// <summary>
        /// Handles a drag and drop reorder: after the activation checks, it moves the dragged
        /// element's source text only when sorting follows the code, rebuilds, and reselects the
        /// moved item.
        /// </summary>
        void _codeMapUI_Dropped(object sender, CodeMapMarginUI.DroppedEventArgs e)
        {
            try
            {
                bool hasActivationKey = false;
                // The activation flag is true only when an assembly whose full name starts with
                // the connector prefix is loaded and its file's product name equals the expected
                // string exactly.
                Assembly ass = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.FullName.StartsWith("SyvoRix.CodeSMART10.Connector"));
                FileVersionInfo fv;
                if (ass != null)
                {
                    fv = FileVersionInfo.GetVersionInfo(ass.Location);
                    hasActivationKey = fv.ProductName.Equals("CodeSMART 10");
                }

                // Status value from Utils.IsStreamOkay; a negative value, or one above the
                // threshold computed below, blocks the operation unless the activation flag is
                // set.
                int cs10LimitStatus = Utils.IsStreamOkay(_dte2);
                CodeMapAdm adm = new CodeMapAdm(0);
                string akFullText = _loadedOptions.AkFullText;
                int expiryDateComparison = 0;
                CodeMapAd codeMapAd = null;
                // A non-empty key text that is not listed in Definitions.BndKeys is parsed; a
                // future expiry date clears the status to 0 so it passes, while a past date makes
                // the comparison negative.
                if (akFullText.Length > 0 && !Definitions.BndKeys.Contains(akFullText))
                {
                    codeMapAd = adm.StrToAd(akFullText);
                    if (codeMapAd != null)
                    {
                        expiryDateComparison = DateTime.Compare(codeMapAd.EDate, DateTime.Now);
                        if (expiryDateComparison > 0)
                        {
                            cs10LimitStatus = 0;
                        }
                    }
                }

                // Threshold is 100 - 65 = 35. For example, without the activation flag a status of
                // 35 passes and 36 opens the dialog, and an expired key opens it whatever the flag
                // says.
                int codeMapItemMaxCountPerDay = 100;
                codeMapItemMaxCountPerDay -= 65;
                if ((!hasActivationKey && (cs10LimitStatus < 0 || cs10LimitStatus > codeMapItemMaxCountPerDay)) || expiryDateComparison < 0)
                {
                    FAuth dlg = new FAuth(_options, false);
                    dlg.ShowDialog();
                    return;
                }

                // Moving source text only makes sense when the tree order follows the code order,
                // so other sort orders get an explanatory message instead.
                if (_loadedOptions.SortOrder == OptionsManager.SortKind.AsInCode)
                {
                    // Whether the dragged item is a region is read before Move and before the
                    // rebuild, which replaces every node.
                    bool ddSourceIsRegion = e.DDSource.IsRegion;
                    CodeElementOperations.Move(e.DDSource, e.DDTarget, e.IsPositionAbove, _outlining, _editorOperations, _textView);

                    // The dragged element is kept before the rebuild; after it, the rebuilt
                    // dictionary is searched with that element object, and the new node is
                    // selected only if the lookup finds it.
                    CodeElement ddSourceCe = e.DDSource.CodeElement;

                    if (ddSourceIsRegion)
                    {
                        // After moving a region its position in the code changes, so the region
                        // list is read again before the full rebuild mounts elements into regions.
                        _outlining.GetAllRegions();
                    }
                    _RefreshTreeNow();

                    if (ddSourceCe != null)
                    {
                        CodeMapItem item = null;
                        _dictCodeElementToCodeMapItem.TryGetValue(ddSourceCe, out item);
                        if (item != null)
                        {
                            item.IsSelected = true;
                        }
                    }

                    // Focus returns to the tree so the reselected item is active for keyboard use.
                    _codeMapUI.tvw1.Focus();
                }
                else
                {
                    MessageBox.Show("In order to use drag'n drop reordering, 'As in code' must be selected as a sorting method. Please see the 'VelsaZa Code Map - Customize' dialog for sorting options and then try again.", "V10x Code Map", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }

        /// <summary>
        /// Dispatches a context-menu command for the clicked item. The local lambdas capture the
        /// event's item, so each one acts on the node the menu was opened on. Commands that change
        /// the text or the view options rebuild the tree right away.
        /// </summary>
        void _codeMapUI_MenuOperation(object sender, CodeMapMarginUI.MenuOperationEventArgs e)
        {
            try
            {
                if (_dte2 == null)
                {
                    return;
                }

                // Stores the new highlight colour on the node, applies it in the editor or removes
                // it when the colour is None, and then saves the file's tree state so the colour
                // survives a reload.
                Action<HighlightColor> _ChangeToColor = (color) =>
                {
                    e.Item.InCodeHighlightColor = color;
                    if (color != HighlightColor.None)
                    {
                        CodeElementOperations.HighlightInCode(e.Item, _textView);
                    }
                    else
                    {
                        CodeElementOperations.RemoveHighlight(e.Item, _textView);
                    }
                    _storage.CodeMapToDataStore(e.Item.CodeElement.ProjectItem, _codeMapUI.tvw1);
                };

                // Stores the favourite mark and always saves it. The editor highlight and
                // scroll-map entry change only when favourites are highlighted in code, and
                // removing a mark also reassigns history levels.
                Action<bool> _ChangeFavoriteMark = (mark) =>
                {
                    e.Item.IsFavorite = mark;
                    if ((bool)_options.LoadOption(OptionKind.HighlightFavoritesInCode))
                    {
                        if (mark)
                        {
                            CodeElementOperations.HighlightInCode(e.Item, _textView, HighlightColor.FavoriteGreen);
                            if ((bool) _options.LoadOption(OptionKind.AddToScrollMapFavorites) && _GetScrollMap() != null)
                            {
                                _GetScrollMap().Add(e.Item.CodeElement as CodeElement2, CMScrollMapItemKind.FavoriteItem, e.Item.DisplayText, 0, true);
                            }
                            else
                            {
                                Xout.LogInf("_scrollMap is null");
                            }
                        }
                        else
                        {
                            CodeElementOperations.RemoveHighlight(e.Item, _textView, HighlightColor.FavoriteGreen);
                            if (_GetScrollMap() != null)
                            {
                                _GetScrollMap().Remove(e.Item.CodeElement as CodeElement2, CMScrollMapItemKind.FavoriteItem, true);
                            }
                            else
                            {
                                Xout.LogInf("_scrollMap is null");
                            }
                            _history.AssignLevels();
                        }
                    }
                    _storage.CodeMapToDataStore(e.Item.CodeElement.ProjectItem, _codeMapUI.tvw1);
                };

                // Saves the new sort order, reloads the options snapshot and rebuilds, because the
                // sort order affects how nodes are mounted, for example whether tracking points
                // are created.
                Action<OptionsManager.SortKind> _changeSortOrder = (sort) =>
                {
                    _options.SaveOption(OptionKind.Sort, sort);
                    _LoadOptions();
                    _RefreshTreeNow();
                };

                // Navigates to the item's start, or to its end when goToEnd is true, after the
                // same activation checks as drag and drop.
                Action<bool> _goTo = (goToEnd) =>
                {
                    bool hasActivationKey = false;
                    Assembly ass = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.FullName.StartsWith("SyvoRix.CodeSMART10.Connector"));
                    FileVersionInfo fv;
                    if (ass != null)
                    {
                        fv = FileVersionInfo.GetVersionInfo(ass.Location);
                        hasActivationKey = fv.ProductName.Equals("CodeSMART 10");
                    }

                    int cs10LimitStatus = Utils.IsStreamOkay(_dte2);
                    CodeMapAdm adm = new CodeMapAdm(0);
                    string akFullText = _loadedOptions.AkFullText;
                    int expiryDateComparison = 0;
                    CodeMapAd codeMapAd = null;
                    if (akFullText.Length > 0 && !Definitions.BndKeys.Contains(akFullText))
                    {
                        codeMapAd = adm.StrToAd(akFullText);
                        if (codeMapAd != null)
                        {
                            expiryDateComparison = DateTime.Compare(codeMapAd.EDate, DateTime.Now);
                            if (expiryDateComparison > 0)
                            {
                                cs10LimitStatus = 0;
                            }
                        }
                    }

                    int codeMapItemMaxCountPerDay = 100;
                    codeMapItemMaxCountPerDay -= 65;

                    if ((!hasActivationKey && (cs10LimitStatus < 0 || cs10LimitStatus > codeMapItemMaxCountPerDay)) || expiryDateComparison < 0)
                    {
                        FAuth dlg = new FAuth(_options, false);
                        dlg.ShowDialog();
                        return;
                    }

                    CodeElementOperations.NavigateTo(e.Item, goToEnd, _textView, _history, _codeMapToGlobalHistory, false, _outlining, _dte2);
                };

                switch (e.Operation)
                {
                    case CodeMapMarginUI.MenuOperations.GoToDefinition:
                        _goTo(false);
                        break;
                    // The hint about shift-clicking appears the first time Go To End is used; the
                    // flag is saved before the message box opens.
                    case CodeMapMarginUI.MenuOperations.GoToEnd:
                        _goTo(true);
                        if (!(bool)_options.LoadOption(OptionKind.ShiftClickMessageDone))
                        {
                            _options.SaveOption(OptionKind.ShiftClickMessageDone, true);
                            MessageBox.Show(Properties.Resources.shiftclick, "VelsaZa Code Map", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        break;
                    case CodeMapMarginUI.MenuOperations.SelectInCode:
                        CodeElementOperations.Select(e.Item, _outlining, _editorOperations, _textView);
                        break;
                    // Adds a copy of the item to the shared shortcut list unless an entry with the
                    // same Text and WorkbenchItemPath exists. The refresh timer is stopped while
                    // the shared list changes, and the new timestamp makes every presenter's next
                    // tick recopy the list.
                    case CodeMapMarginUI.MenuOperations.AddToWorkbench:
                        {
                            bool exists = false;
                            foreach (CodeMapItem item in _workbenchItems.Items)
                            {
                                if (item.Text.Equals(e.Item.Text) && item.WorkbenchItemPath.Equals(e.Item.WorkbenchItemPath))
                                {
                                    MessageBox.Show("This item already exists in the 'Global Solution Shortcuts' container", "VelsaZa Code Map", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    exists = true;
                                    break;
                                }
                            }

                            if (!exists)
                            {
                                _timerRefreshWorkbench.Stop();
                                // A new node is built and initialised from the clicked one rather
                                // than sharing it, so the shortcut is separate from this file's
                                // tree.
                                CodeMapItem newItem = new CodeMapItem(e.Item.Text, null, null, null);
                                newItem.InitFromCodeMapItem(e.Item);
                                _workbenchItems.Items.Add(newItem);

                                _workbenchStorage.WorkbenchToDataStore(e.Item.CodeElement.ProjectItem.ContainingProject);
                                _workbenchItems.LastUpdated = DateTime.Now;
                                _workbenchContainer.IsExpanded = true;
                                _timerRefreshWorkbench.Start();
                            }
                        }
                        break;
                    case CodeMapMarginUI.MenuOperations.RemoveFromWorkbench:
                        {
                            Project prjToRemoveFrom = null;

                            // The owning project is found by comparing each solution project's
                            // FullName with the item's stored project name; a project whose name
                            // cannot be read counts as an empty name.
                            foreach (Project prj in _dte2.Solution.Projects)
                            {
                                string theFullName = string.Empty;
                                try
                                {
                                    theFullName = prj.FullName;
                                }
                                catch
                                {
                                }
                                if (theFullName.Equals(e.Item.WorkbenchProjectFullName))
                                {
                                    prjToRemoveFrom = prj;
                                    break;
                                }
                            }

                            // With no matching project the item stays in the shared list and only
                            // an error is logged.
                            if (prjToRemoveFrom != null)
                            {
                                try
                                {
                                    _workbenchItems.Items.Remove(e.Item);
                                }
                                catch
                                {
                                }

                                _workbenchStorage.WorkbenchToDataStore(prjToRemoveFrom);
                                _workbenchItems.LastUpdated = DateTime.Now;
                            }
                            else
                            {
                                Xout.LogExc("Trying to delete workbench item, but unknown project!", null);
                            }
                        }
                        break;
                    case CodeMapMarginUI.MenuOperations.MarkAsFavorite:
                        _ChangeFavoriteMark(true);
                        break;
                    case CodeMapMarginUI.MenuOperations.UnmarkAsFavorite:
                        _ChangeFavoriteMark(false);
                        break;
                    case CodeMapMarginUI.MenuOperations.HighlightYellow:
                        _ChangeToColor(HighlightColor.Yellow);
                        break;
                    case CodeMapMarginUI.MenuOperations.HighlightGreen:
                        _ChangeToColor(HighlightColor.Green);
                        break;
                    case CodeMapMarginUI.MenuOperations.HighlightCyan:
                        _ChangeToColor(HighlightColor.Cyan);
                        break;
                    case CodeMapMarginUI.MenuOperations.HighlightMagenta:
                        _ChangeToColor(HighlightColor.Magenta);
                        break;
                    // Removing a highlight also reassigns history levels, as unmarking a favourite
                    // does.
                    case CodeMapMarginUI.MenuOperations.HighlightRemove:
                        _ChangeToColor(HighlightColor.None);
                        _history.AssignLevels();
                        break;

                    // Cut and Remove change the source text, so the tree is rebuilt at once; Copy
                    // leaves the text unchanged and needs no rebuild.
                    case CodeMapMarginUI.MenuOperations.Cut:
                        CodeElementOperations.Cut(e.Item, _outlining, _editorOperations, _textView);
                        _RefreshTreeNow();
                        break;
                    case CodeMapMarginUI.MenuOperations.Copy:
                        CodeElementOperations.Copy(e.Item, _outlining, _editorOperations, _textView);
                        break;
                    case CodeMapMarginUI.MenuOperations.Remove:
                        CodeElementOperations.Remove(e.Item, _outlining, _editorOperations, _textView);
                        _RefreshTreeNow();
                        break;
                    case CodeMapMarginUI.MenuOperations.SortAsInCode:
                        _changeSortOrder(OptionsManager.SortKind.AsInCode);
                        break;
                    case CodeMapMarginUI.MenuOperations.SortByName:
                        _changeSortOrder(OptionsManager.SortKind.ByName);
                        break;
                    case CodeMapMarginUI.MenuOperations.SortMoreOptions:
                        {
                            // ShowDialog blocks until the dialog closes, so options are reloaded
                            // and the tree rebuilt only after the user is done.
                            FOptions dlg = new FOptions(_options, 7);
                            dlg.ShowDialog();
                            _LoadOptions();
                            _RefreshTreeNow();
                        }
                        break;
                    case CodeMapMarginUI.MenuOperations.Refresh:
                        _RefreshTreeNow();
                        break;
                    case CodeMapMarginUI.MenuOperations.ExpandAll:
                        // Animations are switched off before bulk expand or collapse so every node
                        // changes state at once; the last argument decides whether the editor's
                        // outlining follows.
                        _codeMapUI.tvw1.UseAnimations = false;
                        TreeOperations.ExpandAll(_codeMapUI.tvw1.Items, _outlining, false, (bool)_options.LoadOption(OptionKind.SyncCollapsingCodeMapToEditor));
                        break;
                    case CodeMapMarginUI.MenuOperations.CollapseAll:
                        _codeMapUI.tvw1.UseAnimations = false;
                        TreeOperations.CollapseAll(_codeMapUI.tvw1.Items, _outlining, false, (bool)_options.LoadOption(OptionKind.SyncCollapsingCodeMapToEditor));
                        break;

                    case CodeMapMarginUI.MenuOperations.ExpandAllRegions:
                        _codeMapUI.tvw1.UseAnimations = false;
                        TreeOperations.ExpandAll(_codeMapUI.tvw1.Items, _outlining, true, (bool)_options.LoadOption(OptionKind.SyncCollapsingCodeMapToEditor));
                        break;
                    case CodeMapMarginUI.MenuOperations.CollapseAllRegions:
                        _codeMapUI.tvw1.UseAnimations = false;
                        TreeOperations.CollapseAll(_codeMapUI.tvw1.Items, _outlining, true, (bool)_options.LoadOption(OptionKind.SyncCollapsingCodeMapToEditor));
                        break;
                    case CodeMapMarginUI.MenuOperations.ClearLocalHistory:
                        // After clearing history the tree is rebuilt so the stored state is
                        // applied again without the history entries.
                        _history.Clear();
                        _RefreshTreeNow();
                        break;
                    case CodeMapMarginUI.MenuOperations.Options:
                        ShowOptions();
                        break;
                }
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }

        /// <summary>
        /// Same connector-prefix test that the lambdas in the drag and menu handlers use, written
        /// as a method group for FirstOrDefault.
        /// </summary>
        static bool _IsAssInConnDomain(Assembly x)
		{
			return x.FullName.StartsWith("SyvoRix.CodeSMART10.Connector");
		}

        /// <summary>
        /// Saves the new expand state first; then, only for type and region nodes and only when
        /// syncing is enabled, collapses or expands the matching block in the editor.
        /// </summary>
        void _codeMapUI_ItemCollapseToggle(object sender, CodeMapMarginUI.ItemCollapseToggleEventArgs e)
        {
            try
            {
                _storage.CodeMapToDataStore(e.CodeMapItemBase.ProjectItem, e.TreeView);

                if (e.CodeMapItemBase.IsClassType || e.CodeMapItemBase.IsRegion)
                {
                    if ((bool)_options.LoadOption(OptionKind.SyncCollapsingCodeMapToEditor))
                    {
                        if (e.Collapsed)
                        {
                            _outlining.CollapseItemInCode(e.CodeMapItemBase);
                        }
                        else
                        {
                            _outlining.ExpandItemInCode(e.CodeMapItemBase);
                        }
                    }
                }
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }

        /// <summary>
        /// Stores the filter text and rebuilds after 500 ms of idle time, so typing several
        /// characters causes a single rebuild; clearing the filter rebuilds at once.
        /// </summary>
        void _codeMapUI_FilterBy(object sender, CodeMapMarginUI.FilterByEventArgs e)
        {
            try
            {
                _filter = e.Filter;
                if (_timerFilter_OnFilter == null)
                {
                    // The timer is created lazily on the current dispatcher at ApplicationIdle
                    // priority, so the filtered rebuild runs only when the UI is not busy.
                    _timerFilter_OnFilter = new DispatcherTimer(new TimeSpan(0,0,0,0,500)
                                    , DispatcherPriority.ApplicationIdle
                                    , _timerFilter_OnFilter_Tick
                                    , Dispatcher.CurrentDispatcher);
                }

                if (_filter.Length == 0)
                {
                    _timerFilter_OnFilter_Tick(null, null);
                }
                else
                {
                    Support.RestartTimer(_timerFilter_OnFilter);
                }

            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }
            
        /// <summary>
        /// Rebuilds with the current filter and, when it is non-empty, expands everything so
        /// matching members inside types are visible. The timer is stopped first because this
        /// method is also called directly.
        /// </summary>
        void _timerFilter_OnFilter_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_timerFilter_OnFilter.IsEnabled)
                {
                    _timerFilter_OnFilter.Stop();
                }

                _RefreshTreeNow();

                if (_filter.Length > 0)
                {
                    bool isExpandAll = true;
                    if (isExpandAll)
                    {
                        _codeMapUI.tvw1.UseAnimations = false;
                        TreeOperations.ExpandAll(_codeMapUI.tvw1.Items, _outlining, false, (bool)_options.LoadOption(OptionKind.SyncCollapsingCodeMapToEditor));
                    }
                }
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }

        /// <summary>
        /// Navigates on double-click after the activation checks, optionally shows a one-time
        /// expiry warning, and toggles the workbench container instead of navigating when that
        /// container is clicked.
        /// </summary>
        void _codeMapUI_NodeDoubleClick(object sender, CodeMapMarginUI.NodeDoubleClickEventArgs e)
        {
            try
            {
                if (_dte2 == null)
                {
                    return;
                }

                bool hasActivationKey = false;
                bool hasEvalActivationKey = false;
                Assembly ass = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(_IsAssInConnDomain);
                FileVersionInfo fv;
                if (ass != null)
                {
                    fv = FileVersionInfo.GetVersionInfo(ass.Location);
                    hasActivationKey = fv.ProductName.Equals("CodeSMART 10");
                    // The second flag accepts either of two product names and only gates the
                    // expiry warning, while the first flag gates access.
                    hasEvalActivationKey = (fv.ProductName.Equals("CodeSMART 10") || fv.ProductName.Equals("CodeSMART 10 - EVALUATION"));
                }

                int cs10LimitStatus = Utils.IsStreamOkay(_dte2);
                CodeMapAdm adm = new CodeMapAdm(0);
                string akFullText = _loadedOptions.AkFullText;
                int expiryDateComparison = 0;
                CodeMapAd codeMapAd = null;
                if (akFullText.Length > 0 && !Definitions.BndKeys.Contains(akFullText))
                {
                    codeMapAd = adm.StrToAd(akFullText);
                    if (codeMapAd != null)
                    {
                        expiryDateComparison = DateTime.Compare(codeMapAd.EDate, DateTime.Now);
                        if (expiryDateComparison > 0)
                        {
                            cs10LimitStatus = 0;
                        }
                    }
                }

                int codeMapItemMaxCountPerDay = 100;
                codeMapItemMaxCountPerDay -= 65;
                if ((!hasActivationKey && (cs10LimitStatus < 0 || cs10LimitStatus > codeMapItemMaxCountPerDay)) || expiryDateComparison < 0)
                {
                    FAuth dlg = new FAuth(_options, false);
                    dlg.ShowDialog();
                    return;
                }

                // The warning appears when no evaluation-capable product is found, the short-time
                // flag is set and daysRemaining differs from the saved value. Saving the value
                // shows it once per count: for example, a saved 3 and a current 2 shows the
                // warning and saves 2.
                if (!hasEvalActivationKey && lessThan3d && daysRemaining != (int) _options.LoadOption(OptionKind.WarningForDays))
                {
                    DateTime date = DateTime.Now;
                    date = date.AddDays((double) daysRemaining);

                    FAuth dlg = new FAuth(_options, string.Format("will expire in {0} day(s), i.e. on {1:D}", daysRemaining, date));
                    dlg.ShowDialog();
                    _options.SaveOption(OptionKind.WarningForDays, daysRemaining);
                }

                MyKeyProcessor kp = null;
                try
                {
                    // The key processor is stored under its type in the view properties; if it is
                    // missing, the shift check is false and navigation goes to the start.
                    kp = _textView.Properties.GetProperty<MyKeyProcessor>(typeof(MyKeyProcessor));
                }
                catch
                {
                }

                bool shiftPressed = (kp != null && kp.ShiftPressed());

                if (e.Node.IsWorkbenchContainer)
                {
                    e.Node.IsExpanded = !e.Node.IsExpanded;
                    return;
                }

                CodeElementOperations.NavigateTo(e.Node, shiftPressed, _textView, _history, _codeMapToGlobalHistory, e.UseLineInfo, _outlining, _dte2);
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }

        /// <summary>
        /// Applies a width change from the splitter or the minimize, restore and auto-hide buttons
        /// and saves it where that applies; afterwards a scan is restarted if code changed while
        /// the margin was hidden.
        /// </summary>
        void _codeMapUI_WidthChanged(object sender, CodeMapMarginUI.WidthChangedEventArgs e)
        {
            try
            {
                switch (e.Kind)
                {
                    case CodeMapMarginUI.WidthChangedKind.Resize:
                        this.Width = e.Width;
                        if (!_isFromMetadata)
                        {
                            _options.SaveOption(OptionKind.Width, e.Width);
                        }
                        // The minimized flag is cleared even for metadata views; only the width
                        // itself is protected from being saved there.
                        _options.SaveOption(OptionKind.Minimized, false);
                        if (!_loadedOptions.AutoHideMode)
                        {
                            _codeMapUI.SetSplitterInactiveColor(false);
                        }
                        break;
                    case CodeMapMarginUI.WidthChangedKind.Minimize:
                        this.Width = _codeMapUI.MinimizedSize;
                        if (!_isFromMetadata)
                        {
                            _options.SaveOption(OptionKind.Minimized, true);
                        }
                        _codeMapUI.SetSplitterInactiveColor(true);
                        break;
                    case CodeMapMarginUI.WidthChangedKind.Restore:
                        this.Width = (int) _options.LoadOption(OptionKind.Width);
                        // Restoring a saved width below 20 falls back to 200 and saves it, for
                        // example a saved 5 becomes 200.
                        if (this.Width < 20)
                        {
                            this.Width = 200;
                            _options.SaveOption(OptionKind.Width, 200);
                        }
                        _options.SaveOption(OptionKind.Minimized, false);
                        _codeMapUI.SetSplitterInactiveColor(false);
                        break;

                    case CodeMapMarginUI.WidthChangedKind.AutoHide_Hide:
                        this.Width = _codeMapUI.MinimizedSizeAutoHideMode;
                        break;
                    case CodeMapMarginUI.WidthChangedKind.AutoHide_Show:
                        // Showing from auto-hide uses the same fallback, so a saved width below 20
                        // becomes 200.
                        int w = (int) _options.LoadOption(OptionKind.Width);
                        if (w < 20)
                        {
                            w = 200;
                            _options.SaveOption(OptionKind.Width, 200);
                        }
                        this.Width = w;
                        break;
                }

                // Once visible again after hidden changes, the retry timer is restarted directly,
                // skipping the edit delay, because the edits are already over.
                if (!_IsHidden() && _codeChangedWhileCodeMapWasHidden)
                {
                    _codeChangedWhileCodeMapWasHidden = false;
                    if (_log)
                    {
                        _initiatorOfBuildTree = "CodeMap made visible again...";
                    }
                    Support.RestartTimer(_timerRescanWithLoopIfError);
                }
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }

        /// <summary>
        /// Hidden means the recorded width equals either minimized size, for example _width equal
        /// to MinimizedSize after a minimize. Before the UI exists the margin counts as visible.
        /// </summary>
        private bool _IsHidden()
        {
            if (_codeMapUI == null)
            {
                return false;
            }
            return Width == _codeMapUI.MinimizedSizeAutoHideMode 
                || Width == _codeMapUI.MinimizedSize;
        }

        /// <summary>
        /// Full rebuild: clears the root collection and both lookup maps, then adds the workbench
        /// container, mounts every code element, adds named bookmarks, fills the workbench and,
        /// when filtering, prunes empty containers. Bookmarks come after the elements because they
        /// find their class node through the element dictionary.
        /// </summary>
        private void _BuildTree()
        {
            _codeMapUI.tvw1.UseAnimations = false;
                
            if (_log)
            {
                string projectName = string.Empty;
                try
                {
                    projectName = _fcm2.Parent.Name;
                }
                catch
                {}

                Xout.LogInf("=> CodeMap.BuildTree -------------------------------------------------------------");
                Xout.LogInf(true, "on: {0}", projectName);
                Xout.LogInf(true, "initiator: {0}", _initiatorOfBuildTree);
            }

            _items.Clear();
            _dictCodeElementToCodeMapItem.Clear();
            _itemsByFullName.Clear();

            if (_fcm2 != null)
            {
                CodeElements ces = null;
                try
                {
                    ces = _fcm2.CodeElements;
                }
                catch
                {}

                if (_loadedOptions.WorkbenchVisible)
                {
                    // The sort key makes the workbench container sort ahead of code items,
                    // assuming keys compare as ordinal strings.
                    _workbenchContainer = _NewCodeMapItem("Global Solution Shortcuts");
                    _workbenchContainer.SortKey = "___aaa";
                    _workbenchContainer.IsWorkbenchContainer = true;

                    if (_loadedOptions.Theme == 6)
                    {
                        _workbenchContainer.ClassTypeItemColor = CodeMapItem.Colors.Dark;
                    }

                    _workbenchContainer.ParentItem = null;
                    _items.Add(_workbenchContainer);

                    _workbenchItemIndicator1 = _NewCodeMapItem("You can use 'Add To Global Solution");
                    _workbenchItemIndicator1.IsWorkbenchItemIndicator = true;
                    _workbenchItemIndicator1.ParentItem = _workbenchContainer;
                    _workbenchItemIndicator1.SortKey = "___a1";

                    _workbenchItemIndicator2 = _NewCodeMapItem("Shortcuts' from any item's popup menu");
                    _workbenchItemIndicator2.IsWorkbenchItemIndicator = true;
                    _workbenchItemIndicator2.ParentItem = _workbenchContainer;
                    _workbenchItemIndicator2.SortKey = "___a2";

                    _workbenchContainer.Items.Add(_workbenchItemIndicator1);
                    _workbenchContainer.Items.Add(_workbenchItemIndicator2);
                }

                if (ces != null)
                {
                    if (_isVB)
                    {
                        // For VB the regions are read again before mounting, because region-change
                        // events never schedule VB rebuilds.
                        _outlining.GetAllRegions();
                    }

                    try
                    {
                        _MountCodeElements(ces, _items, null);
                    }
                    catch (Exception e5)
                    {
                        Xout.LogExc("BuildTree, calling MountCodeElements", e5);
                    }

                    // After a rebuild the node under the caret is marked again through the delayed
                    // selection tick.
                    if (_loadedOptions.TrackActiveItem && !_isVB)
                    {
                        Support.RestartTimer(_timerDelayedSelectionChanged);
                    }
                }

                _MountNamedBookmarkItems();

                if (_loadedOptions.WorkbenchVisible)
                {
                    _MountWorkbenchItems();
                }

                // Pruning runs only with a filter because, without one, empty types and regions
                // are kept as they are in the code.
                if (_filter.Length > 0)
                {
                    _CheckForEmptyTypesRemoval(_items);
                }
            }
            else
            {
                _AddExplanationForMetadata();
            }
        }

        #region item creation

        /// <summary>
        /// Creates a node bound to this tree, options and view; if construction throws, the
        /// exception is logged and null is returned.
        /// </summary>
        CodeMapItem _NewCodeMapItem(string text)
        {
            try
            {
                return new CodeMapItem(text, _codeMapUI.tvw1, _loadedOptions, _textView);
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
            return null;
        }

        #endregion

        #region workbench items und Glob-Ref items

        /// <summary>
        /// Creates the 200 ms workbench timer on first use and runs one tick at once; because the
        /// tick restarts the timer, polling continues from then on.
        /// </summary>
        void _MountWorkbenchItems()
        {
            if (_timerRefreshWorkbench == null)
            {
                _timerRefreshWorkbench = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 200)
                    , DispatcherPriority.Background
                    , _timerRefreshWorkbench_Tick
                    , Dispatcher.CurrentDispatcher);
            }

            _timerRefreshWorkbench_Tick(_timerRefreshWorkbench, new EventArgs());
        }
        #endregion

        /// <summary>
        /// Scans the view for named bookmarks, empties the containers filled last time, and adds
        /// each bookmark that matches the filter under the named-bookmarks container of the class
        /// that encloses its line.
        /// </summary>
        void _MountNamedBookmarkItems()
        {
            CodeMapNamedBookmarks nbManager = new CodeMapNamedBookmarks(_textView, _textSearchService, _isVB);

            try
            {
                nbManager.ProcessView();
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }

            if (_listNonEmptyNamedBookmarksContainers.Count > 0)
            {
                foreach (CodeMapItem cmi in _listNonEmptyNamedBookmarksContainers)
                {
                    cmi.Items.Clear();
                    cmi.Visibility = "Collapsed";
                }
            }

            Span span;

            TextDocument td = null;
            try
            {
                td = _fcm2.Parent.Document.Object("TextDocument") as TextDocument;
            }
            catch
            {
            }

            if (td != null)
            {
                EditPoint ep = td.StartPoint.CreateEditPoint();

                foreach (CodeMapNamedBookmark nbm in nbManager.NamedBookmarks)
                {
                    if (_filter.Length == 0 || (nbm.Name.IndexOf(_filter, StringComparison.InvariantCultureIgnoreCase) >= 0))
                    {
                        // The tracking span is resolved against the current snapshot so the
                        // bookmark's line reflects any edits since the scan.
                        span = (Span)nbm.TrackingSpan.GetSpan(_textView.TextBuffer.CurrentSnapshot);

                        int lineNr = new SnapshotPoint(_textView.TextBuffer.CurrentSnapshot, span.Start).GetContainingLine().LineNumber;

                        ep.MoveToLineAndOffset(lineNr + 1, 1);

                        CodeElement ce = null;

                        try
                        {
                            // A bookmark with no enclosing class-kind element, or whose class has
                            // no node in the dictionary, gets no tree entry.
                            ce = _fcm2.CodeElementFromPoint(ep, vsCMElement.vsCMElementClass);
                        }
                        catch
                        {
                        }

                        if (ce != null)
                        {
                            CodeMapItem parentItem = null;
                            _dictCodeElementToCodeMapItem.TryGetValue(ce, out parentItem);

                            if (parentItem != null)
                            {
                                CodeMapItem node = _NewCodeMapItem(nbm.Name);
                                if (node != null)
                                {
                                    node.NamedBookmark = nbm;
                                    node.IsNamedBookmark = true;
                                    node.ImageSource = "img\\label.ico";
                                    node.ImageVisibility = "Visible";
                                    node.ImgOpacity = 1d;
                                    node.ParentItem = parentItem;

                                    if (_loadedOptions.UseCondensedFont)
                                    {
                                        node.TitleScaleX = _loadedOptions.CondensedFontScaleX;
                                    }

                                    parentItem.NamedBookmarksContainer.Items.Add(node);
                                    parentItem.NamedBookmarksContainer.Visibility = "Visible";

                                    // Each container is listed once, so the next call clears and
                                    // hides it exactly once.
                                    if (!_listNonEmptyNamedBookmarksContainers.Contains(parentItem.NamedBookmarksContainer))
                                    {
                                        _listNonEmptyNamedBookmarksContainers.Add(parentItem.NamedBookmarksContainer);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes types, regions and bookmark containers that end up with no children, checking
        /// children before parents. For example, a class whose only child is an empty bookmark
        /// container loses the container first and is then removed itself.
        /// </summary>
        private void _CheckForEmptyTypesRemoval(ObservableCollection<CodeMapItem> items)
        {
            List<CodeMapItem> removeThese = new List<CodeMapItem>();

            foreach (CodeMapItem cmi in items)
            {
                if (cmi.IsClassType || cmi.IsRegion || cmi.IsNamedBookmarksContainer)
                {
                    // Recursion first lets an inner container removed by pruning make its outer
                    // container empty in the same pass.
                    if (cmi.Items != null && cmi.Items.Count > 0)
                    {
                        _CheckForEmptyTypesRemoval(cmi.Items);
                    }

                    if (cmi.Items == null || cmi.Items.Count == 0)
                    {
                        removeThese.Add(cmi);
                    }
                }
            }

            // Removals are collected during the loop and applied afterwards, because an
            // ObservableCollection cannot be changed while it is being enumerated.
            foreach (CodeMapItem cmi in removeThese)
            {
                items.Remove(cmi);
            }
        }

        /// <summary>
        /// Any failure reading the parse status counts as an error, so callers see only a completed
        /// parse as true.
        /// </summary>
        private bool _IsParseStatusOk()
        {
            vsCMParseStatus vsCMParseStatus = vsCMParseStatus.vsCMParseStatusError;
            try
            {
                vsCMParseStatus = _fcm2.ParseStatus;
            }
            catch
            {
            }

            return vsCMParseStatus == vsCMParseStatus.vsCMParseStatusComplete;
        }

        /// <summary>
        /// Turns one code element into a node and mounts its children, returning the node or null.
        /// Null is returned for skipped kinds, filtered-out members, duplicates by Id and elements
        /// the decorator rejects. It also latches the attribute flag and records the element in
        /// both lookup maps.
        /// </summary>
        private CodeMapItem _MountCodeElement(CodeElement ce, ObservableCollection<CodeMapItem> items, CodeMapItem parent)
        {
            try
            {
                // Once the attribute flag is latched, the attribute scan below is no longer done
                // for any element.
                if (_attributeWithStringValueProblem)
                {
                }
                else if (_language == "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}")
                {
                    // testing for attr with unexpended string value
                    foreach (CodeElement ceChild in ce.Children)
                    {
                        if (ceChild.Kind == vsCMElement.vsCMElementAttribute)
                        {
                            CodeAttribute attr = null;
                            try
                            {
                                attr = ceChild as CodeAttribute;
                            }
                            catch
                            {
                            }
                            // A single attribute whose value contains a double quote latches the
                            // flag for the whole file, and scanning this element's attributes
                            // stops.
                            if (attr != null && attr.Value.Contains('"'))
                            {
                                if (_log)
                                {
                                    string fileName = string.Empty;
                                    try
                                    {
                                        fileName = ceChild.ProjectItem.Name;
                                    }
                                    catch
                                    {
                                    }
                                    Xout.LogInf("[# CodeMap: {0} has at least one attr with string value #]", fileName);
                                }
                                _attributeWithStringValueProblem = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception attrExc)
            {
                Xout.LogExc("Exception while testing for attributes with string value", attrExc);
            }

            CodeMapItem node = null;
            // Elements of other kinds get no node and their children are not visited.
            if (Definitions.MountableCodeElementKinds.Contains(ce.Kind))
            {
                bool isClassColoredKind = Definitions.ClassColoredCodeElementKinds.Contains(ce.Kind);

                // Variables are hidden entirely when VarsConstsAndEnumItems is 0; namespaces never
                // get a node, but their children are still mounted into the same collection.
                bool skipit = (ce.Kind == vsCMElement.vsCMElementVariable && _loadedOptions.VarsConstsAndEnumItems == 0);

                if (!skipit && ce.Kind != vsCMElement.vsCMElementNamespace)
                {
                    // Types are kept even when their name does not match the filter, so matching
                    // members still have a container to appear in.
                    if (_filter.Length == 0 
                         || ce.Name.IndexOf(_filter, StringComparison.InvariantCultureIgnoreCase) >= 0
                         || isClassColoredKind)
                    {
                        ObservableCollection<CodeMapItem> itemsToAddTo = items;

                        node = _NewCodeMapItem(ce.Name);
                        node.ParentItem = parent;

                        if (parent != null)
                        {
                            parent.HasChildren = true;
                            // A parent gets its child flag and is expanded as soon as any child
                            // node is created, even if that child is later dropped as a duplicate.
                            parent.IsExpanded = true;

                        }
                        node.CodeElement = ce;

                        // Tracking points are needed only for code-order sorting, so other sort
                        // orders skip creating them.
                        if (_loadedOptions.SortOrder == OptionsManager.SortKind.AsInCode)
                        {
                            try
                            {
                                node.TrackingPoint = _TrackingPointAtCodeElementStart(ce);
                            }
                            catch (Exception ex)
                            {
                                Xout.LogExc(ex);
                            }
                        }

                        if (_loadedOptions.ShowRegions)
                        {
                            // A region node is inserted only when the element's region differs
                            // from its parent element's region. For example, a method inside a
                            // region within a class goes under that region's node, while a method
                            // outside any region sits directly under the class.
                            OutliningIntegrator.Region region = _outlining.GetRegionForCodeElement(ce);

                            OutliningIntegrator.Region regionOfParent = _outlining.GetRegionForCodeElement(ce.Collection.Parent as CodeElement);

                            if (region != null && region != regionOfParent)
                            {
                                CodeMapItem regionNode = null;

                                try
                                {
                                    regionNode = _MountRegion(items, region, parent, node.TrackingPoint);
                                }
                                catch
                                {
                                }

                                if (regionNode != null)
                                {
                                    node.RegionItem = regionNode;
                                    itemsToAddTo = regionNode.Items;
                                }
                            }
                        }

                        CodeMapItemDecorator deco = new CodeMapItemDecorator(node, _loadedOptions);

                        if (isClassColoredKind)
                        {
                            string additionalTitleText = string.Empty;

                            CodeClass2 code_class = ce as CodeClass2;
                            if (code_class != null)
                            {
                                if (_loadedOptions.ShowSupertypeName)
                                {
                                    CodeElement supertype = null;
                                    try
                                    {
                                        // Bases is 1-based, so Item(1) is the first base; a base
                                        // named Object is not shown.
                                        supertype = code_class.Bases.Item(1);  // 1-based indexing
                                    }
                                    catch
                                    {
                                    }

                                    if (supertype != null && !supertype.Name.Equals("Object"))
                                    {
                                        additionalTitleText = " : " + supertype.Name;
                                    }

                                }

                                if (_loadedOptions.ShowImplementedInterfaceNames)
                                {
                                    // Interface names are appended after the base, for example " :
                                    // Base, IOne, ITwo", or start the text with " : " when no base
                                    // was shown.
                                    foreach (CodeElement interfaceImpl in code_class.ImplementedInterfaces)
                                    {
                                        try
                                        {
                                            if (additionalTitleText.Length == 0)
                                            {
                                                additionalTitleText = " : " + interfaceImpl.Name;
                                            }
                                            else
                                            {
                                                additionalTitleText += ", " + interfaceImpl.Name;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }

                            node.AdditionalTitleInfo = additionalTitleText;
                            node.TitleScaleX = _loadedOptions.TypeTitlesScaleX;

                            node.ImgOpacity = 1d;
                            // With child scaling on, a nested type one level below a root type
                            // gets 0.9 and every other type gets 1; for example, a class inside a
                            // top-level class is drawn at 0.9.
                            if (!_loadedOptions.UseChildScaling || node.ParentItem == null)
                            {
                                node.Scale = 1;
                            }
                            else
                            {
                                node.Scale = node.ParentItem.ParentItem == null ? 0.9 : 1;
                            }

                            // Every type node gets a hidden named-bookmarks container as its first
                            // child; _MountNamedBookmarkItems fills it and makes it visible.
                            CodeMapItem container = _NewCodeMapItem("Named Bookmarks");
                            container.SortKey = "___aaa";
                            container.IsNamedBookmarksContainer = true;
                            container.ProjectItem = ce.ProjectItem;
                            container.ParentItem = node;
                            container.Visibility = "Collapsed";
                            node.NamedBookmarksContainer = container;
                            node.Items.Add(container);

                            // Each type advances the colour slot and wraps after 3, so
                            // neighbouring types alternate among four backgrounds.
                            iBackColorIndex++;
                            if (iBackColorIndex > 3)
                            {
                                iBackColorIndex = 0;
                            }

                            deco.FormatAsClassKind(iBackColorIndex, _loadedOptions.Theme); 

                            if (parent == null)
                            {
                                node.IsRootElement = true;
                            }

                            node.ProjectItem = ce.ProjectItem;

                            // A second type with an Id already mounted is dropped, and its
                            // children are then mounted into the current collection with no parent
                            // node.
                            if (!_itemsByFullName.ContainsKey(node.Id))
                            {
                                itemsToAddTo.Add(node);
                                _AddItemToFullPathDictionary(node);
                            }
                            else
                            {
                                node = null;
                            }
                        }
                        else
                        {
                            switch (ce.Kind)
                            {
                                case vsCMElement.vsCMElementFunction:
                                    {
                                        CodeFunction cf = null;
                                        try
                                        {
                                            cf = ce as CodeFunction;
                                        }
                                        catch
                                        {
                                        }

                                        if (cf != null && _loadedOptions.ShowParameters)
                                        {
                                            // The parameter-types prototype is cut at the first
                                            // parenthesis: for C#, "Foo (int, string)" has " (" at
                                            // index 3 and yields "(int, string)"; for VB the
                                            // search is for "(" alone and the parenthesis is kept.
                                            string prototype = cf.get_Prototype((int)vsCMPrototype.vsCMPrototypeParamTypes);

                                            if (prototype != null)
                                            {
                                                int firstParenthesisIndx = prototype.IndexOf(_isVB ? "(" : " (");

                                                // If the parenthesis is not found, or appears at
                                                // index 0, no parameter text is shown.
                                                if (firstParenthesisIndx > 0)
                                                {
                                                    prototype = prototype.Substring(firstParenthesisIndx + (_isVB ? 0 : 1));
                                                    // An empty parameter list is shown as "( )" instead
                                                    // of "()".
                                                    if (prototype.Equals("()"))
                                                    {
                                                        prototype = "( )";
                                                    }
                                                    node.AdditionalTitleInfo = prototype;
                                                }
                                            }
                                        }
                                    }
                                    break;
                                case vsCMElement.vsCMElementProperty: // Indexer: { get; set;}
                                    {
                                        CodeProperty2 cp = null;
                                        try
                                        {
                                            cp = ce as CodeProperty2;
                                        }
                                        catch
                                        {}
                                        if (cp != null)
                                        {
                                            // A C# indexer is a property named "this"; its unique
                                            // signature is cut at "this[" and the "this" is
                                            // dropped, so "...this[int]" yields "[int]".
                                            if (!_isVB && ce.Name.Equals("this"))
                                            {
                                                if (_loadedOptions.ShowParameters)
                                                {
                                                    string prototype = cp.get_Prototype((int)vsCMPrototype.vsCMPrototypeUniqueSignature);

                                                    int firstBracketIndx = prototype.IndexOf("this[");

                                                    if (firstBracketIndx > -1)
                                                    {
                                                        try
                                                        {
                                                            prototype = prototype.Substring(firstBracketIndx + "this".Length);
                                                        }
                                                        catch
                                                        {
                                                        }

                                                        node.AdditionalTitleInfo = prototype;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Other properties show their accessors as {get},
                                                // {set} or {get, set}, depending on which of Getter
                                                // and Setter are non-null.
                                                string moreInfo = string.Empty;
                                                if (cp.Getter != null)
                                                {
                                                    moreInfo = "{get}";
                                                }
                                                if (cp.Setter != null)
                                                {
                                                    if (moreInfo.Length == 0)
                                                    {
                                                        moreInfo = "{set}";
                                                    }
                                                    else
                                                    {
                                                        moreInfo = "{get, set}";
                                                    }
                                                }

                                                node.AdditionalTitleInfo = moreInfo;
                                            }
                                        }
                                    }
                                    break;
                            }

                            // Members the decorator does not accept as function-like get no node,
                            // but their children are still mounted, except for properties and
                            // variables.
                            if (deco.FormatAsFunctionKind())
                            {
                                if (_loadedOptions.UseCondensedFont)
                                {
                                    node.TitleScaleX = _loadedOptions.CondensedFontScaleX;
                                }

                                // Members that implement a known interface are grouped under a
                                // node named after the interface within the same collection,
                                // reusing an existing group with the same text.
                                if (_loadedOptions.ShowInterfaces && deco.InterfaceName != string.Empty)
                                {
                                    string interfaceNodeName = deco.InterfaceName;
                                    CodeMapItem interfaceNode = null;
                                    try
                                    {
                                        // First throws when no group exists yet; the empty catch
                                        // leaves the node null so a new group is created below.
                                        interfaceNode = (from x in itemsToAddTo
                                                            where x.Text == interfaceNodeName && x.IsImplementedInterface
                                                            select x).First();
                                    }
                                    catch
                                    {
                                    }

                                    if (interfaceNode == null)
                                    {
                                        interfaceNode = _NewCodeMapItem(interfaceNodeName);
                                        interfaceNode.ParentItem = parent;

                                        if (parent != null)
                                        {
                                            parent.HasChildren = true;
                                            parent.IsExpanded = true;
                                        }

                                        interfaceNode.ProjectItem = ce.ProjectItem;
                                        interfaceNode.IsImplementedInterface = true;
                                        interfaceNode.TitleScaleX = _loadedOptions.InterfaceImplsScaleX;
                                        // The group takes its tracking point from its first
                                        // member, so in code-order sorting it appears where that
                                        // member is.
                                        interfaceNode.TrackingPoint = node.TrackingPoint;

                                        itemsToAddTo.Add(interfaceNode);
                                    }

                                    if (deco.ExplicitImplementation)
                                    {
                                        // Explicit implementations show only the implemented
                                        // member name inside the interface group.
                                        node.Text = deco.ImplementedMemberName;
                                    }

                                    node.InterfaceItem = interfaceNode;

                                    // Duplicate Ids are dropped here as well, so the group may
                                    // stay empty if its only member was a duplicate.
                                    if (!_itemsByFullName.ContainsKey(node.Id))
                                    {
                                        interfaceNode.Items.Add(node);
                                        _AddItemToFullPathDictionary(node);
                                        interfaceNode.IsExpanded = true;
                                    }
                                    else
                                    {
                                        node = null;
                                    }
                                }
                                else
                                {
                                    if (!_itemsByFullName.ContainsKey(node.Id))
                                    {
                                        itemsToAddTo.Add(node);
                                        _AddItemToFullPathDictionary(node);
                                    }
                                    else
                                    {
                                        node = null;
                                    }
                                }
                            }
                            else
                            {
                                node = null;
                            }

                            // Public members can be drawn at full opacity regardless of the
                            // decorator's setting.
                            if (node != null && _loadedOptions.UseFullOpacityForPublicMembers && node.IsPublic)
                            {
                                node.ImgOpacity = 1d;
                            }
                        }
                    }
                }

                // recursion
                if (ce.Children != null && ce.Children.Count > 0 && ce.Kind != vsCMElement.vsCMElementProperty && ce.Kind != vsCMElement.vsCMElementVariable)
                {
                    try
                    {
                        // Children go under the new node or, when no node was made, into the same
                        // collection; property and variable children are never mounted, which
                        // keeps accessors and variable contents out of the tree.
                        _MountCodeElements(ce.Children, node == null ? items : node.Items, node);
                    }
                    catch (Exception e7)
                    {
                        Xout.LogExc("Exception in recursion", e7);
                    }
                }

                // Only the first node made for an element object is kept in the dictionary.
                if (node != null && !_dictCodeElementToCodeMapItem.ContainsKey(ce))
                {
                    _dictCodeElementToCodeMapItem.Add(ce, node);
                }
            }
            return node;
        }

        /// <summary>
        /// Mounts every element of a collection. The colour slot is reset only when mounting at
        /// root level, so the types of each top-level call start from slot 0.
        /// </summary>
        private void _MountCodeElements(CodeElements codeElements
                                        , ObservableCollection<CodeMapItem> items
                                        , CodeMapItem parent)
        {
            if (parent == null)
            {
                iBackColorIndex = -1;
            }

            foreach (CodeElement ce in codeElements)
            {
                _MountCodeElement(ce, items, parent);
            }
        }

        /// <summary>
        /// Finds or creates the node for a region and returns it, creating enclosing regions first.
        /// For an element in region B inside region A: A is found or created in the collection, the
        /// search switches to A's children, and B is found or created there.
        /// </summary>
        private CodeMapItem _MountRegion(ObservableCollection<CodeMapItem> items, 
            OutliningIntegrator.Region region, 
            CodeMapItem parentCodeMapItem,
            ITrackingPoint trackingPointForSortAsInCode)
        {
            CodeMapItem parentItem = null;
            CodeMapItem node = null;

            if (region.ParentRegion != null)
            {
                parentItem = _MountRegion(items, region.ParentRegion, parentCodeMapItem, trackingPointForSortAsInCode);
                items = parentItem.Items;
            }

            try
            {
                // First throws when no region of that name exists at this level; the empty catch
                // leaves the node null so a new one is created.
                node = (from x in items where x.Text == region.Name && x.IsRegion select x).First();
            }
            catch
            {
            }

            if (node == null)
            {
                node = _NewCodeMapItem(region.Name);
                node.ParentItem = parentCodeMapItem;
                node.TrackingPoint = trackingPointForSortAsInCode;
                node.RegionItem = parentItem;
                node.RegionExtent = region.Extent;

                if (parentCodeMapItem != null)
                {
                    parentCodeMapItem.HasChildren = true;
                    parentCodeMapItem.IsExpanded = true;
                }

                node.ProjectItem = _fcm2.Parent;
                node.DisplayText = (_loadedOptions.DiezRegions ? "#" : "") + region.Name;
                node.IsRegion = true;
                // The node starts expanded exactly when the region is expanded in the editor.
                node.IsExpanded = !region.Collapsible.IsCollapsed;

                items.Add(node);
            }

            return node;
        }

        /// <summary>
        /// Replaces the tree with a single explanatory item and clears the element dictionary;
        /// _itemsByFullName is left as it is.
        /// </summary>
        private void _AddExplanationForMetadata()
        {
            _items.Clear();
            _dictCodeElementToCodeMapItem.Clear();

            CodeMapItem itemMetadata = _NewCodeMapItem("Metadata (cannot be scanned)");
            itemMetadata.IsFromMetadata = true;
            _items.Add(itemMetadata);
        }
        #region workbench timer

        /// <summary>
        /// Stops itself, recopies the shared shortcut list into the container when the timestamp
        /// changed or a refresh is forced, and starts again, so the workbench is checked every 200
        /// ms.
        /// </summary>
        void _timerRefreshWorkbench_Tick(object sender, EventArgs e)
        {
            try
            {
                _timerRefreshWorkbench.Stop();

                if (!_workbenchLastUpdated.Equals(_workbenchItems.LastUpdated) || _refreshWorkbenchRequired)
                {
                    _workbenchLastUpdated = _workbenchItems.LastUpdated;
                    _workbenchContainer.Items.Clear();

                    // An empty shared list brings back the two hint items.
                    if (_workbenchItems.Items.Count > 0)
                    {
                        foreach (CodeMapItem item in _workbenchItems.Items)
                        {
                            _workbenchContainer.Items.Add(item);
                        }
                    }
                    else
                    {
                        _workbenchContainer.Items.Add(_workbenchItemIndicator1);
                        _workbenchContainer.Items.Add(_workbenchItemIndicator2);
                    }
                }

                _timerRefreshWorkbench.Start();
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }

        #endregion

        /// <summary>
        /// Cancels any pending retry or delay and schedules a new delayed scan. When the
        /// troubleshooting option disables auto-refresh, nothing is scheduled and the scan waits
        /// for a manual refresh.
        /// </summary>
        private void _StartRefreshTimer(TimeSpan interval)
        {
            if (_timerRescanWithLoopIfError.IsEnabled)
            {
                _timerRescanWithLoopIfError.Stop();
            }

            if (_timerRescanWithDelay.IsEnabled)
            {
                _timerRescanWithDelay.Stop();
            }

            if (!_loadedOptions.TroubleshootingDisableAutoRefresh)
            {
                _timerRescanWithDelay.Interval = interval;
                _timerRescanWithDelay.Start();
            }
        }

        /// <summary>
        /// End of the edit delay; it hands over to the retry timer, which handles parse state and
        /// starts the scan.
        /// </summary>
        private void _timerRescanWithDelay_Tick(object sender, EventArgs e)
        {
            try
            {
                _timerRescanWithDelay.Stop();

                if (_IsShutdownOrClosing_CrossThread_FlagSet("_timerRescanWithDelay_Tick"))
                {
                    return;
                }

                Support.RestartTimer(_timerRescanWithLoopIfError);
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }

        /// <summary>
        /// Waits for a usable code model and then starts the background scan. While non-VB edits
        /// are batched the scan is skipped without a retry; an incomplete parse or any failure
        /// reading the model restarts the timer for another try.
        /// </summary>
        private void _timerRescanWithLoopIfError_Tick(object sender, EventArgs e)
        {
            try
            {
                _timerRescanWithLoopIfError.Stop();
                if (_IsShutdownOrClosing_CrossThread_FlagSet("_timerRescanWithLoopIfError_Tick"))
                {
                    return;
                }

                try
                {
                    if (!_isVB && _fcm2.IsBatchOpen)
                    {
                        return;
                    }

                    if (_fcm2.ParseStatus != vsCMParseStatus.vsCMParseStatusComplete)
                    {
                        Support.RestartTimer(_timerRescanWithLoopIfError);
                        return;
                    }
                }
                catch
                {
                    Support.RestartTimer(_timerRescanWithLoopIfError);
                    return;
                }


                if (!_isVB)
                {
                    try
                    {
                        // Counting the elements is only a probe: if the collection cannot be read
                        // yet the timer is restarted, and the count itself is not used.
                        int elementCount = _fcm2.CodeElements.Count;
                    }
                    catch
                    {
                        Support.RestartTimer(_timerRescanWithLoopIfError);
                        return;
                    }
                }

                _Refresh_Multithreaded();
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }
            
        /// <summary>
        /// After edits settle, records the member being edited in the local history and the global
        /// history. It does so only when _IsEditingNewElement reports a change and the remembered
        /// element still has a node.
        /// </summary>
        private void _timerDelayedAddToHistoryAtEdit_Tick(object sender, EventArgs e)
        {
            try
            {
                _timerDelayedAddToHistoryAtEdit.Stop();

                if (_IsShutdownOrClosing_CrossThread_FlagSet("_timerDelayedAddToHistoryAtEdit_Tick"))
                {
                    return;
                }

                if (_IsEditingNewElement() && _isEditingNewElement_lastCe != null)
                {
                    try
                    {
                        // Reading FullName tests whether the remembered element is still valid; if
                        // it throws, the element is gone and nothing is recorded.
                        string dummyFullName = _isEditingNewElement_lastCe.FullName;
                    }
                    catch
                    {
                        return;
                    }

                    CodeMapItem itemInEditMode;
                    if (_dictCodeElementToCodeMapItem.TryGetValue(_isEditingNewElement_lastCe, out itemInEditMode))
                    {
                        // A caret position is stored on the node only for a non-zero line offset,
                        // so an edit on a member's first line keeps the previously visited
                        // position.
                        if (_isEditingNewElement_lastLine != 0)
                        {
                            itemInEditMode.LastVisitedLine = _isEditingNewElement_lastLine;
                            itemInEditMode.LastVisitedChar = _isEditingNewElement_lastChar;
                        }

                        _history.Add(itemInEditMode);

                        if (_codeMapToGlobalHistory != null)
                        {
                            _codeMapToGlobalHistory.OnCodeMapNavigate(itemInEditMode);
                        }
                    }
                }
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }

        /// <summary>
        /// Finds the property, function or event under the caret, marks its node with IsWithCursor
        /// and selects it, and expands every enclosing type and region so it is visible; with no
        /// such member the previous mark is cleared.
        /// </summary>
        private void _timerDelayedSelectionChanged_Tick(object sender, EventArgs e)
        {
            try
            {
                _timerDelayedSelectionChanged.Stop();

                if (_IsShutdownOrClosing_CrossThread_FlagSet("_timerDelayedSelectionChanged_Tick"))
                {
                    return;
                }

                TextSelection ts = null;
                try
                {
                    ts = _dte2.ActiveDocument.ActiveWindow.Selection as TextSelection;
                }
                catch
                {
                }

                if (ts != null)
                {
                    int dummy = ts.ActivePoint.AbsoluteCharOffset;
                }

                // Recurses to the root first and expands on the way back, so outer nodes open
                // before inner ones, for example namespace-level class, then nested class, then
                // member.
                Action<CodeMapItem> entt = null; // EnsureParentTypeExpanded(CodeMapItem)
                entt = (i) =>
                {
                    if (i.ParentItem != null)
                    {
                        entt(i.ParentItem);

                        if (!i.ParentItem.IsExpanded)
                        {
                            i.ParentItem.IsExpanded = true;
                        }
                    }
                };

                // Does the same for nested regions through RegionItem, expanding the outermost
                // region first.
                Action<CodeMapItem> eprt = null; // EnsureParentRegionExpanded(CodeMapItem)
                eprt = (i) =>
                {
                    if (i.RegionItem != null)
                    {
                        eprt(i.RegionItem);

                        if (!i.RegionItem.IsExpanded)
                        {
                            i.RegionItem.IsExpanded = true;
                        }
                    }
                };

                // Kinds are tried in the order property, function, event, unlike the
                // function-first order in _IsEditingNewElement; the first non-null lookup is
                // returned.
                Func<CodeElement2> edtCe2 = () =>
                {
                    Func<TextPoint, vsCMElement, CodeElement2> _TryGetCE = (TextPoint textPoint, vsCMElement kind) =>
                    {
                        CodeElement2 ce = null;
                        try
                        {
                            ce = _fcm2.CodeElementFromPoint(textPoint, kind) as CodeElement2;
                        }
                        catch
                        {
                        }

                        return ce;
                    };

                    try
                    {
                        TextSelection tsel = (TextSelection)_fcm2.DTE.ActiveDocument.Selection;
                        TextPoint tp = tsel.AnchorPoint;

                        CodeElement2 cf = _TryGetCE(tp, vsCMElement.vsCMElementProperty);
                        if (cf != null)
                        {
                            return cf;
                        }

                        cf = _TryGetCE(tp, vsCMElement.vsCMElementFunction);
                        if (cf != null)
                        {
                            return cf;
                        }

                        cf = _TryGetCE(tp, vsCMElement.vsCMElementEvent);
                        if (cf != null)
                        {
                            return cf;
                        }
                    }
                    catch
                    {
                    }

                    return null;
                };

                CodeElement2 ce2 = edtCe2();
                CodeMapItem oldItemWithCursor = null;
                if (ce2 != null && _dictCodeElementToCodeMapItem.TryGetValue(ce2, out oldItemWithCursor))
                {
                    // The cursor mark moves only when the caret enters a different node, so
                    // repeated ticks inside one member do nothing.
                    if (oldItemWithCursor != _itemWithCursor)
                    {
                        if (_itemWithCursor != null)
                        {
                            _itemWithCursor.IsWithCursor = false;
                        }
                        _itemWithCursor = oldItemWithCursor;

                        if (oldItemWithCursor != null)
                        {
                            oldItemWithCursor.IsSelected = true;
                            oldItemWithCursor.IsWithCursor = true;
                            _codeMapUI.tvw1.UseAnimations = false;
                            entt(oldItemWithCursor);
                            eprt(oldItemWithCursor);
                        }
                    }
                }
                else
                {
                    // When the caret is in no mapped member, the mark is cleared and no node is
                    // selected.
                    if (_itemWithCursor != null)
                    {
                        _itemWithCursor.IsWithCursor = false;
                        _itemWithCursor = null;
                    }
                }
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }

        /// <summary>
        /// Synchronous full rebuild on the UI thread with a wait cursor. Any running background
        /// walk is aborted first so its stale diff is never applied. The sort order is re-read and
        /// a workbench recopy is forced, and the saved tree state is restored after building. The
        /// cursor is reset in finally even if the rebuild throws.
        /// </summary>
        private void _RefreshTreeNow()
        {
            if (_fcm2 == null)
            {
                Xout.LogInf("_RefreshTreeNow: _fcm2 is null, exiting");
                return;
            }

            if (_log)
            {
                _initiatorOfBuildTree = "_RefreshTreeNow";
            }

            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                _AbortRefreshThread();

                _loadedOptions.SortOrder = (OptionsManager.SortKind) _options.LoadOption(OptionKind.Sort);
                _refreshWorkbenchRequired = true;
                _BuildTree();
                _storage.DataStoreToCodeMap(_fcm2.Parent, _codeMapUI.tvw1, _textView, _history);
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Registers a node under its Id only when it has a code element, and keeps the first node
        /// for any Id.
        /// </summary>
        private void _AddItemToFullPathDictionary(CodeMapItem item)
        {
            if (item.CodeElement != null)
            {
                string addedItemId = item.Id;
                if (!_itemsByFullName.ContainsKey(addedItemId))
                {
                    _itemsByFullName.Add(addedItemId, item);
                }
            }
        }

        #region multithread
        
        /// <summary>
        /// Stops the polling timer before aborting, so results of the aborted walk are never
        /// applied; Join then blocks until the worker thread has finished.
        /// </summary>
        private void _AbortRefreshThread()
        {
            if (_threadRefresh != null && _threadRefresh.IsAlive)
            {
                if (_timerWaitForRefreshThreadToFinish != null && _timerWaitForRefreshThreadToFinish.IsEnabled)
                {
                    _timerWaitForRefreshThreadToFinish.Stop();
                }
                _threadRefresh.Abort();
                _threadRefresh.Join();
            }
        }

        /// <summary>
        /// Runs the same walk and apply steps one after the other on the calling thread.
        /// </summary>
        void _Refresh_Singlethreaded()
        {
            if (_mt_log) Xout.LogDurationStart("_Refresh_SingleThreaded");
            _Refresh_ExecuteInOtherThread(null);
            _Refresh_ThreadEnded();
            if (_mt_log) Xout.LogDurationStop("_Refresh_SingleThreaded");
        }

        /// <summary>
        /// Replaces any running walk with a new worker thread and starts the 100 ms polling timer
        /// that applies the results once the thread ends.
        /// </summary>
        void _Refresh_Multithreaded()
        {
            if (_IsShutdownOrClosing_CrossThread_FlagSet("_Refresh_Multithreaded"))
            {
                return;
            }

            _AbortRefreshThread();

            _threadRefresh = new Thread(new ParameterizedThreadStart(_Refresh_ExecuteInOtherThread));
            if (_timerWaitForRefreshThreadToFinish == null)
            {
                _timerWaitForRefreshThreadToFinish = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 100)
                                                                        , DispatcherPriority.Normal
                                                                        , _timerWaitForRefreshThreadToFinish_Tick
                                                                        , Dispatcher.CurrentDispatcher);
            }
            else if (_timerWaitForRefreshThreadToFinish.IsEnabled)
            {
                _timerWaitForRefreshThreadToFinish.Stop();
            }

            _threadRefresh.Start(null);
            // The timer starts after the thread, so the first check can already find the walk
            // finished.
            _timerWaitForRefreshThreadToFinish.Start();
        }

        /// <summary>
        /// Stops itself and either checks again in 100 ms while the walk runs or applies the
        /// results once the thread has ended; nothing is applied after shutdown or closing.
        /// </summary>
        void _timerWaitForRefreshThreadToFinish_Tick(object sender, EventArgs e)
        {
            try
            {
                _timerWaitForRefreshThreadToFinish.Stop();

                if (_IsShutdownOrClosing_CrossThread_FlagSet("_timerWaitForRefreshThreadToFinish_Tick"))
                {
                    return;
                }

                if (_threadRefresh != null && _threadRefresh.IsAlive)
                {
                    _timerWaitForRefreshThreadToFinish.Start();
                }
                else
                {
                    _Refresh_ThreadEnded();
                }
            }
            catch (Exception e2)
            {
                Xout.LogExc(e2);
            }
        }

        /// <summary>
        /// Background diff of the code model against the mounted nodes. Each id that is not yet
        /// mounted is recorded as an added item with its target collection. Each id found is
        /// removed from the snapshot copy, so the ids left over are the elements that vanished.
        /// Children of an added element are not walked, because mounting it later adds its whole
        /// subtree.
        /// </summary>
        void _Refresh_ExecuteInOtherThread(object param)
        {
            if (_mt_log)
            {
                Xout.LogInf("_Refresh_ExecuteInOtherThread");
            }

            _mt_itemsByFullNameCopy = new Dictionary<string, CodeMapItem>(_itemsByFullName);
            _mt_addedItems.Clear();

            Dictionary<string, CodeElement> itemsWalkedSoFar = new Dictionary<string,CodeElement>();
            Action<CodeElements> actionWalker = null;

            // Builds an element's id using the same skip and filter rules as _MountCodeElement, so
            // elements that would get no node return an empty id and are ignored. Types use their
            // FullName. Members use FullName plus "#", with the parameter prototype added only
            // when there are overloads, for example "N.C.Run#" for a single Run.
            Func<CodeElement, string> funcGetId = (ce) =>
            {
                string ceId = string.Empty;

                bool isClassColoredKind = Definitions.ClassColoredCodeElementKinds.Contains(ce.Kind);
                bool skipit = (ce.Kind == vsCMElement.vsCMElementVariable && _loadedOptions.VarsConstsAndEnumItems == 0);
                if (!skipit && ce.Kind != vsCMElement.vsCMElementNamespace)
                {
                    if (_filter.Length == 0 
                        || ce.Name.IndexOf(_filter, StringComparison.InvariantCultureIgnoreCase) >= 0
                        || isClassColoredKind)
                    {
                        try
                        {
                            if (isClassColoredKind)
                            {
                                ceId = ce.FullName;
                            }
                            else
                            {
                                string overloadId = string.Empty;
                                if (ce.Kind == vsCMElement.vsCMElementFunction)
                                {
                                    CodeFunction2 cf2 = ce as CodeFunction2;
                                    if (cf2 != null)
                                    {
                                        int noOfOverloads = 1;
                                        try
                                        {
                                            noOfOverloads = cf2.Overloads.Count;
                                        }
                                        catch
                                        {
                                        }

                                        if (noOfOverloads > 1)
                                        {
                                            overloadId = cf2.get_Prototype((int) vsCMPrototype.vsCMPrototypeParamTypes);
                                        }
                                    }
                                }
                                ceId = ce.FullName + "#" + overloadId;
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                return ceId;
            };

            actionWalker = (CodeElements codeElements) =>
            {
                foreach (CodeElement ce in codeElements)
                {
                    // The flags are checked before each element, so shutdown or closing stops the
                    // walk at the next element.
                    if (_IsShutdownOrClosing_CrossThread_FlagSet("_Refresh_ExecuteInOtherThread"))
                    {
                        return;
                    }

                    if (Definitions.MountableCodeElementKinds.Contains(ce.Kind))
                    {
                        bool addedItem = false;

                        string ceId = funcGetId(ce);
                        if (ceId.Length > 0)
                        {
                            if (!itemsWalkedSoFar.ContainsKey(ceId))
                            {
                                // add except if duplicate
                                itemsWalkedSoFar.Add(ceId, ce);
                            }

                            // An id that is missing from _itemsByFullName counts as a new element,
                            // so node Ids and the ids built by funcGetId have to follow the same
                            // format for unchanged elements to be recognised.
                            if (!_itemsByFullName.ContainsKey(ceId))
                            {
                                addedItem = true;

                                CodeElement parent = ce.Collection.Parent as CodeElement;

                                ObservableCollection<CodeMapItem> collectionToAddTo = null;
                                CodeMapItem parentItemToAddTo = null;
                                // Elements whose parent is absent or not mountable go to the root
                                // collection.
                                if (parent == null || !Definitions.MountableCodeElementKinds.Contains(parent.Kind))
                                {
                                    collectionToAddTo = _items;
                                }
                                else
                                {
                                    string parentId = funcGetId(parent);
                                    if (parentId.Length > 0)
                                    {
                                        // If the parent's node is not found, the failure is logged
                                        // and nothing is recorded for this element.
                                        if (_itemsByFullName.TryGetValue(parentId, out parentItemToAddTo))
                                        {
                                            collectionToAddTo = parentItemToAddTo.Items;
                                        }
                                        else
                                        {
                                            Xout.LogExc("_Refresh_ExecuteInOtherThread: Cannot get parentItem", null);
                                        }
                                    }
                                    else
                                    {
                                        // A parent with an empty id, such as a namespace, also
                                        // sends the element to the root, matching _BuildTree,
                                        // where namespaces get no node.
                                        collectionToAddTo = _items;
                                    }
                                }

                                if (collectionToAddTo != null)
                                {
                                    ITrackingPoint trackingPointOfAddedItem = null;
                                    try
                                    {
                                        trackingPointOfAddedItem = _TrackingPointAtCodeElementStart(ce);
                                    }
                                    catch (Exception ex)
                                    {
                                        Xout.LogExc(ex);
                                    }

                                    // Without a tracking point the element could not be found
                                    // again on the UI thread, so it is logged and skipped.
                                    if (trackingPointOfAddedItem != null)
                                    {
                                        _mt_addedItems.Add(new _AddedItem(
                                            trackingPointOfAddedItem,
                                            ce.Kind,
                                            collectionToAddTo,
                                            parentItemToAddTo,
                                            ceId));
                                    }
                                    else
                                    {
                                        Xout.LogInf("_Refresh_ExecuteInOtherThread: TrackingPoint is null");
                                    }
                                }
                            }

                            if (_mt_itemsByFullNameCopy.ContainsKey(ceId))
                            {
                                _mt_itemsByFullNameCopy.Remove(ceId);
                            }
                        }

                        int childrenCount = 0;
                        try
                        {
                            // Children of newly added elements are skipped, and a failure reading
                            // the children leaves the count at 0, so that subtree is not walked.
                            if (!addedItem && ce.Children != null && ce.Children.Count > 0)
                            {
                                childrenCount = ce.Children.Count;
                            }
                        }
                        catch
                        {
                        }

                        if (childrenCount > 0 && ce.Kind != vsCMElement.vsCMElementProperty && ce.Kind != vsCMElement.vsCMElementVariable)
                        {
                            // recursion
                            try
                            {
                                actionWalker(ce.Children);
                            }
                            catch (ThreadAbortException)
                            {
                                if (_mt_log)
                                {
                                    Xout.LogInf("Thread aborted (ThreadAbortException)");
                                }
                            }
                            catch (Exception e7)
                            {
                                Xout.LogExc("_Refresh_ExecuteInOtherThread, exception in recursion", e7);
                            }
                        }
                    }
                }
            };

            try
            {
                actionWalker(_fcm2.CodeElements);
            }
            catch (ThreadAbortException)
            {
                if (_mt_log)
                {
                    Xout.LogInf("Thread aborted (ThreadAbortException)");
                }
            }
            catch (Exception e)
            {
                Xout.LogExc("_Refresh_ExecuteInOtherThread, exception", e);
            }
        }

        /// <summary>
        /// Applies a finished walk on the UI thread. It removes the nodes of vanished ids and any
        /// region or interface group left empty, mounts each added element at its current position,
        /// records new members in history, refreshes sort keys where nodes were added, and re-adds
        /// named bookmarks.
        /// </summary>
        void _Refresh_ThreadEnded()
        {
            if (_mt_log)
            {
                Xout.LogInf("_Refresh_ThreadEnded");
            }

            if (_IsShutdownOrClosing_CrossThread_FlagSet("_Refresh_ThreadEnded"))
            {
                return;
            }

            Func<CodeMapItem, ObservableCollection<CodeMapItem>, bool> funcFindAndRemove = null;
            // Depth-first search that removes the first occurrence of the node. If that empties
            // its region, the region is removed from its enclosing region, its parent node or the
            // root; if it empties its interface group, the group is removed from the parent node.
            funcFindAndRemove = (item, uiCollection) =>
            {
                if (uiCollection.Contains(item))
                {
                    uiCollection.Remove(item);
                    if (item.RegionItem != null && item.RegionItem.Items.Count == 0)
                    {
                        if (item.RegionItem.RegionItem != null)
                        {
                            funcFindAndRemove(item.RegionItem, item.RegionItem.RegionItem.Items);
                        }
                        else if (item.ParentItem != null)
                        {
                            item.ParentItem.Items.Remove(item.RegionItem);
                        }
                        else
                        {
                            _items.Remove(item.RegionItem);
                        }
                    }

                    if (item.InterfaceItem != null && item.InterfaceItem.Items.Count == 0)
                    {
                        item.ParentItem.Items.Remove(item.InterfaceItem);
                    }

                    return true;
                }

                foreach (CodeMapItem cm in uiCollection)
                {
                    if (cm.Items.Count > 0)
                    {
                        if (funcFindAndRemove(item, cm.Items))
                        {
                            return true;
                        }
                    }
                }

                return false;
            };

            // Each leftover id belongs to an element the walk did not find again, so its node and
            // both lookup entries are removed.
            foreach (KeyValuePair<string, CodeMapItem> kvp in _mt_itemsByFullNameCopy)
            {
                funcFindAndRemove(kvp.Value, _items);
                if (kvp.Value.CodeElement != null)
                {
                    _dictCodeElementToCodeMapItem.Remove(kvp.Value.CodeElement);
                }
                _itemsByFullName.Remove(kvp.Key);
            }

			// add
            List<ObservableCollection<CodeMapItem>> collectionsToAddTo = new List<ObservableCollection<CodeMapItem>>();
            if (_isVB)
            {
                // VB regions are read again before mounting, as in _BuildTree, because VB region
                // changes are not tracked by events.
                _outlining.GetAllRegions();
            }

            foreach (_AddedItem ai in _mt_addedItems)
            {
                CodeMapItem last = null;
                CodeElement ce = null;

                try
                {
                    // The element is looked up again here rather than in the walk, at the tracking
                    // point's current position, which has moved along with edits made meanwhile.
                    ce = _CodeElementFromTrackingPoint(ai.TrackingPoint, ai.CodeElementKind);
                }
                catch (Exception ex)
                {
                    Xout.LogExc(ex);
                }

                if (ce != null)
                {
                    try
                    {
                        // Mounting into the recorded collection with the recorded parent node
                        // rebuilds the element's whole subtree, because the walk skipped its
                        // children.
                        last = _MountCodeElement(ce, ai.CollectionToAddTo, ai.Parent);
                        if (!collectionsToAddTo.Contains(ai.CollectionToAddTo))
                        {
                            collectionsToAddTo.Add(ai.CollectionToAddTo);
                        }
                    }
                    catch (Exception e)
                    {
                        Xout.LogExc("_Refresh_ThreadEnded: Exception mounting added item {0}", e, ai.Deco);
                    }
                }
                else
                {
                    Xout.LogInf("_Refresh_ThreadEnded: null code element");
                }

                if (last != null)
                {
                    // Only member-like nodes go into history, so types, regions, interface groups
                    // and bookmark items are left out.
                    if (!last.IsClassType && !last.IsRegion && !last.IsImplementedInterface && !last.IsNamedBookmark && !last.IsNamedBookmarksContainer)
                    {
                        _history.Add(last);
                    }
                }
            }

            if (collectionsToAddTo.Count > 0)
            {
                foreach(ObservableCollection<CodeMapItem> items in collectionsToAddTo)
                {
                    // Nodes are appended at the end of their collections, so every item in each
                    // collection that received a node gets its sort key refreshed.
                    foreach (CodeMapItem item in items)
                    {
                        item.UpdateSortKey();
                    }
                }
            }

            // Bookmarks are mounted again because added or removed classes change which container
            // each bookmark belongs to.
            _MountNamedBookmarkItems();
        }

        #endregion

        /// <summary>
        /// Returns true when shutdown has begun or this document is closing, logging the aborted
        /// step when multithread logging is on; it is called from both the UI thread and the worker
        /// thread.
        /// </summary>
        private bool _IsShutdownOrClosing_CrossThread_FlagSet(string currentProcname)
        {
            if (Object.Equals(_isInShutdown, 1))
            {
                if (_mt_log)
                {
                    Xout.LogInf("In shutdown, aborting {0}", currentProcname);
                }
                return true;
            }

            if (Object.Equals(_isDocClosing, 1))
            {
                if (_mt_log)
                {
                    Xout.LogInf("Doc closing, aborting {0}", currentProcname);
                }
                return true;
            }

            return false;
        }

        private ITrackingPoint _TrackingPointAtCodeElementStart(CodeElement ce)
        {
            if (ce == null)
            {
                Xout.LogExc("_TrackingPointAtCodeElementStart: null ce", null);
                return null;
            }

            ITextSnapshot textSnapshot = _textView.TextBuffer.CurrentSnapshot;
            ITextSnapshotLine textSnapshotLine = null;
            try
            {
                textSnapshotLine = textSnapshot.GetLineFromLineNumber(ce.StartPoint.Line - 1);
            }
            catch (Exception e)
            {
                Xout.LogExc("_TrackingPointAtCodeElementStart: Exception getting TextSnapshotLine", e);
            }

            if (textSnapshotLine != null)
            {
                ITrackingPoint retVal = null;
                try
                {
                    retVal = textSnapshot.CreateTrackingPoint(
                        textSnapshotLine.Start.Position + ce.StartPoint.LineCharOffset, 
                        PointTrackingMode.Positive);
                    return retVal;
                }
                catch (Exception e)
                {
                    Xout.LogExc("_TrackingPointAtCodeElementStart: Exception creating TrackingPoint", e);
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the element of the given kind at a tracking point's current position by moving an
        /// EditPoint to the same 1-based line and column offset that
        /// _TrackingPointAtCodeElementStart added; it returns null after logging when any step
        /// fails.
        /// </summary>
        private CodeElement _CodeElementFromTrackingPoint(ITrackingPoint trackingPoint, vsCMElement codeElementKind)
        {
            if (trackingPoint == null)
            {
                Xout.LogExc("_CodeElementFromTrackingPoint, _trackingPointCodeElementStart is null", null);
                return null;
            }

            TextDocument td = null;
            try
            {
                td = _fcm2.Parent.Document.Object("TextDocument") as TextDocument;
            }
            catch (Exception e)
            {
                Xout.LogExc("_CodeElementFromTrackingPoint: Exception getting TextDocument", e);
            }

            if (td != null)
            {
                EditPoint ep = null;
                try
                {
                    ep = td.CreateEditPoint(null);
                }
                catch (Exception e)
                {
                    Xout.LogExc("_CodeElementFromTrackingPoint: Exception getting EditPoint", e);
                }

                ITextSnapshot textSnapshot = _textView.TextBuffer.CurrentSnapshot;

                try
                {
                    SnapshotPoint snapshotPoint = new SnapshotPoint(textSnapshot, trackingPoint.GetPosition(textSnapshot));
                    ITextSnapshotLine snapshotLine = snapshotPoint.GetContainingLine();

                    int lineNr1Based = snapshotLine.LineNumber + 1;
                    int lineOffset0Based = snapshotPoint.Position - snapshotLine.Start.Position;

                    try
                    {
                        // Any failure here returns null, including a missing EditPoint.
                        ep.MoveToLineAndOffset(lineNr1Based, lineOffset0Based);
                    }
                    catch (Exception e)
                    {
                        Xout.LogExc("_CodeElementFromTrackingPoint, exc with MoveToLineAndOffset", e);
                        return null;
                    }

                    CodeElement ce = null;
                    try
                    {
                        ce = _fcm2.CodeElementFromPoint(ep, codeElementKind);
                    }
                    catch
                    {
                    }

                    return ce;
                }
                catch (Exception e)
                {
                    Xout.LogExc("_CodeElementFromTrackingPoint (1):", e);
                }
            }
            else
            {
                Xout.LogExc("_CodeElementFromTrackingPoint, td is null", null);
            }

            return null;
        }
    }
}
