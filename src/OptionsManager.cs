/*
 * Stores the code map's user settings as named values under one registry key in the current user's
 * hive, and reads them back with defaults and range checks. The constructor makes sure the key
 * exists and picks a default font face. After that, each call to LoadOption, SaveOption,
 * LoadDebugOption or SaveDebugOption reopens the key, handles one OptionKind or DebugOptionKind in
 * a switch, and closes the key in a finally block. Reads fall back to per-option default constants
 * when a value is missing, has the wrong type or is out of range. Writes coerce bounded integers
 * and raise WidthChanged or MaxGlobalHistoryCountChanged for those two options. Exceptions raised
 * inside these four methods' switches are logged through Xout.LogExc rather than passed on.
 */
using System;
using System.Windows.Media;
using SyvoRix.VELSAZA.Common;
using SyvoRix.VELSAZA.CodeMap.Properties;
using Microsoft.Win32;


namespace SyvoRix.VELSAZA.CodeMap
{

    /// <summary>
    /// Keeps no option values in memory: each load reads the registry again, so a value written by
    /// SaveOption is seen by the next LoadOption call on any instance that uses the same key.
    /// </summary>
    public class OptionsManager
    {

        /// <summary>
        /// Each load and save method replaces this with a newly opened writable handle and closes
        /// it in its finally block. Between calls it holds a closed key, so a new method must
        /// reopen it before use.
        /// </summary>
        Microsoft.Win32.RegistryKey _regKeyOptions;
        
        /// <summary>
        /// Must run before any load or save, because those methods open the key with OpenSubKey and
        /// never create it.
        /// </summary>
        public OptionsManager()
        {
            // Opened with write access; OpenSubKey returns null when the key does not exist yet,
            // which the next line checks.
            _regKeyOptions = Registry.CurrentUser.OpenSubKey(Resources.regkey, true);
            // CreateSubKey makes the key on first run, so later OpenSubKey calls in the load and
            // save methods find it.
            if (_regKeyOptions == null) _regKeyOptions = Registry.CurrentUser.CreateSubKey(Resources.regkey);
            // The handle is closed right away; every load and save method opens its own.
            _regKeyOptions.Close();

            // Replaces the field initializer's "Segoe UI" with the first of Segoe UI, Tahoma or
            // Arial found among the system fonts. FontFace reads and _ValidateFontFace then fall
            // back to that face.
            _fontFaceDefault = _DefaultFont();
        }


        /// <summary>
        /// Stored in the registry as its int value; SaveOption replaces anything outside 0..1 with
        /// 0 (Left).
        /// </summary>
        public enum SideKind : int { Left = 0, Right = 1 }
        /// <summary>
        /// Stored as int; SaveOption replaces anything outside 0..1 with 1 (ByName), which equals
        /// _sortDefault.
        /// </summary>
        public enum SortKind : int { AsInCode = 0, ByName = 1 }

        #region [ EventArgs ]

        /// <summary>
        /// Carries the width that was actually written, after SaveOption coerced it, not the value
        /// the caller passed.
        /// </summary>
        internal class WidthChangedEventArgs : EventArgs
        {
            public int Width { get; set; }
            public WidthChangedEventArgs(int width)
            {
                this.Width = width;
            }
        }
        /// <summary>
        /// Carries the coerced history limit that SaveOption wrote, always within 1..20.
        /// </summary>
        internal class MaxGlobalHistoryCountChangedEventArgs : EventArgs
        {
            public int MaxGlobalHistoryCount { get; set; }
            public MaxGlobalHistoryCountChangedEventArgs(int max)
            {
                this.MaxGlobalHistoryCount = max;
            }
        }

        #endregion //[ EventArgs ]

        #region [ Options ]

        /// <summary>
        /// Each option below has a default, optional Min/Max bounds and a registry value name;
        /// LoadOption uses the default when the value is missing, unreadable or out of range. Theme
        /// has no Min/Max constants: LoadOption checks 0..6 inline.
        /// </summary>
        private const int _themeDefault = 5;
        /// <summary>
        /// Value names are how each setting is found in the registry. Renaming one leaves values
        /// already stored under the old name unread, and those users get the default instead.
        /// </summary>
        private const string _themeValueName = "Theme";

        /// <summary>
        /// On load only 0 or 1 is accepted for Background; VarsConstsAndEnumItems below accepts
        /// 0..2.
        /// </summary>
        private const int _backgroundDefault = 0;
        private const string _backgroundValueName = "Background";

        private const int _varsConstsAndEnumItemsDefault = 1;
        private const string _varsConstsAndEnumItemsValueName = "VarsConstsAndEnumItems";

        /// <summary>
        /// Stored as a DWord but loaded as a bool, where any non-zero value is true.
        /// </summary>
        private const int _minimizedDefault = 0;
        private const string _minimizedValueName = "Minimized";

        /// <summary>
        /// These bounds are used on load and by _CoerceValueBetweenMinAndMax on save. A value
        /// outside 6..1000 becomes 200 instead of being clamped: 1500 is both saved and loaded as
        /// 200.
        /// </summary>
        private const int _widthDefault = 200;
        private const int _widthMin = 6;
        private const int _widthMax = 1000;
        private const string _widthValueName = "Width";

        /// <summary>
        /// The upper bound equals the default, so the global history limit can be lowered from 20
        /// but not raised above it.
        /// </summary>
        private const int _maxGlobalHistoryCountDefault = 20;
        private const int _maxGlobalHistoryCountMin = 1;
        private const int _maxGlobalHistoryCountMax = 20;
        private const string _maxGlobalHistoryCountValueName = "MaxGlobalHistoryCount";

        /// <summary>
        /// Typed as the enum; LoadOption unboxes the stored int straight to SortKind.
        /// </summary>
        private const SortKind _sortDefault = SortKind.ByName;
        private const string _sortValueName = "Sort";

        private const int _groupByItemScopeDefault = 1;
        private const string _groupByItemScopeValueName = "GroupByItemScope";

        private const int _groupByItemKindDefault = 1;
        private const string _groupByItemKindValueName = "GroupByItemKind";

        private const int _placeRegionsAtTopDefault = 0;
        private const string _placeRegionsAtTopValueName = "PlaceRegionsAtTop";

        private const int _placeClassesAtTopDefault = 0;
        private const string _placeClassesAtTopValueName = "PlaceClassesAtTop";

        private const SideKind _sideDefault = SideKind.Left;
        private const string _sideValueName = "Side";

        /// <summary>
        /// Same 1..20 range as the global limit but a default of 10; unlike the global limit,
        /// saving this one raises no change event.
        /// </summary>
        private const int _maxLocalHistoryCountDefault = 10;
        private const int _maxLocalHistoryCountMin = 1;
        private const int _maxLocalHistoryCountMax = 20;
        private const string _maxLocalHistoryCountValueName = "MaxLocalHistoryCount";

        private const int _highlightFavoritesInCodeDefault = 1;
        private const string _highlightFavoritesInCodeValueName = "HighlightFavoritesInCode";

        private const int _highlightHistoryInCodeDefault = 1;
        private const string _highlightHistoryInCodeValueName = "HighlightHistoryInCode";

        private const int _addToScrollMapFavoritesDefault = 1;
        private const string _addToScrollMapFavoritesValueName = "AddToScrollMapFavorites";

        private const int _addToScrollMapHistoryDefault = 1;
        private const string _addToScrollMapHistoryValueName = "AddToScrollMapHistory";

        private const int _diezRegionsDefault = 1;
        private const string _diezRegionsValueName = "DiezRegions";

        private const int _showRegionsDefault = 1;
        private const string _showRegionsValueName = "ShowRegions";

        private const int _showInterfacesDefault = 1;
        private const string _showInterfacesValueName = "ShowInterfaces";

        /// <summary>
        /// On save it is coerced via _CoerceValueBetweenMinAndMax; on load an out-of-range value is
        /// replaced with the literal 2, which equals this default.
        /// </summary>
        private const int _colorIntensityDefault = 2;
        private const int _colorIntensityMin = 1;
        private const int _colorIntensityMax = 3;
        private const string _colorIntensityValueName = "ColorIntensity";

        private const int _useContainerImagesDefault = 0;
        private const string _useContainerImagesValueName = "UseContainerImages";

        /// <summary>
        /// Kept as an integer within 10..80; the parameter and region opacities below use their own
        /// integer ranges.
        /// </summary>
        private const int _opacityCodeBackgroundDefault = 16;
        private const int _opacityCodeBackgroundMin = 10;
        private const int _opacityCodeBackgroundMax = 80;
        private const string _opacityCodeBackgroundValueName = "OpacityCodeBackground";


        /// <summary>
        /// Accepts 1000..500000; an out-of-range value on read or save becomes 15000.
        /// </summary>
        private const int _maxLineCountDefault = 15000;
        private const int _maxLineCountMin = 1000;
        private const int _maxLineCountMax = 500000;
        private const string _maxLineCountValueName = "MaxLineCount";

        private const int _trackActiveItemDefault = 1;
        /// <summary>
        /// The stored name has a "2" suffix that the option name lacks, so a value stored under
        /// plain "TrackActiveItem" is not read.
        /// </summary>
        private const string _trackActiveItemValueName = "TrackActiveItem2";

        private const int _autoHideModeDefault = 0;
        private const string _autoHideModeValueName = "AutoHideMode";

        private const int _syncCollapsingEditorToCodeMapDefault = 1;
        private const string _syncCollapsingEditorToCodeMapValueName = "SyncCollapsingEditorToCodeMap";

        private const int _syncCollapsingCodeMapToEditorDefault = 1;
        private const string _syncCollapsingCodeMapToEditorValueName = "SyncCollapsingCodeMapToEditor";

        private const int _useSlightlyWiderFontsForTypesDefault = 1;
        private const string _useSlightlyWiderFontsForTypesValueName = "UseSlightlyWiderFontsForTypes";

        /// <summary>
        /// This setting, InterfaceImplTitlesWidenBy, CondenseFontBy and CondenseParameterListBy all
        /// use the range 1..30 and differ only in their defaults.
        /// </summary>
        private const int _typeTitlesWidenByDefault = 7;
        private const int _typeTitlesWidenByMin = 1;
        private const int _typeTitlesWidenByMax = 30;
        private const string _typeTitlesWidenByValueName = "TypeTitlesWidenBy";

        private const int _useSlightlyWiderFontsForInterfaceImplDefault = 1;
        private const string _useSlightlyWiderFontsForInterfaceImplValueName = "UseSlightlyWiderFontsForInterfaceImpl";

        private const int _interfaceImplTitlesWidenByDefault = 10;
        private const int _interfaceImplTitlesWidenByMin = 1;
        private const int _interfaceImplTitlesWidenByMax = 30;
        private const string _interfaceImplTitlesWidenByValueName = "InterfaceImplTitlesWidenBy";

        /// <summary>
        /// Not a constant: the constructor overwrites it with _DefaultFont's result, and both
        /// FontFace loading and _ValidateFontFace use the current value.
        /// </summary>
        private string _fontFaceDefault = "Segoe UI";
        private const string _fontFaceValueName = "FontFace";

        private const int _useGlobalHistoryDefault = 1;
        private const string _useGlobalHistoryValueName = "UseGlobalHistory";

        private const int _filterAlwaysVisibleDefault = 0;
        private const string _filterAlwaysVisibleValueName = "FilterAlwaysVisible";

        private const int _useAnimationsDefault = 1;
        private const string _useAnimationsValueName = "UseAnimations";

        private const int _showParametersDefault = 1;
        private const string _showParametersValueName = "ShowParameters";

        private const int _opacityParametersDefault = 25;
        private const int _opacityParametersMin = 10;
        private const int _opacityParametersMax = 80;
        private const string _opacityParametersValueName = "OpacityParameters";

        private const int _opacityRegionsDefault = 60;
        private const int _opacityRegionsMin = 30;
        private const int _opacityRegionsMax = 90;
        private const string _opacityRegionsValueName = "OpacityRegions";

        private const int _singleClickNavigationDefault = 1;
        private const string _singleClickNavigationValueName = "SingleClickNavigation";

        private const int _useChildScalingDefault = 0;
        private const string _useChildScalingValueName = "UseChildScaling";

        private const int _useCondensedFontDefault = 1;
        private const string _useCondensedFontValueName = "UseCondensedFont";

        private const int _condenseFontBy_Default = 8;
        private const int _condenseFontBy_Min = 1;
        private const int _condenseFontBy_Max = 30;
        private const string _condenseFontBy_ValueName = "CondenseFontBy";

        private const int _useCondensedParameterListDefault = 1;
        private const string _useCondensedParameterListValueName = "UseCondensedParameterList";

        private const int _condenseParameterListBy_Default = 20;
        private const int _condenseParameterListBy_Min = 1;
        private const int _condenseParameterListBy_Max = 30;
        private const string _condenseParameterListBy_ValueName = "CondenseParameterListBy";

        private const int _useNonDimmedImageForPublicMembersDefault = 1;
        private const string _useNonDimmedImageForPublicMembersValueName = "UseNonDimmedImageForPublicMembers";

        /// <summary>
        /// A string option; it is neither validated on save nor range-checked on load.
        /// </summary>
        private const string _whatsNewConsumedDefault = "1.0";
        private const string _whatsNewConsumedValueName = "WhatsNewConsumedForVersion";

        private const int _showSupertypeNameDefault = 1;
        private const string _showSupertypeNameValueName = "ShowSupertypeName";

        private const int _showImplementedInterfaceNamesDefault = 1;
        private const string _showImplementedInterfaceNamesValueName = "ShowImplementedInterfaceNames";

        private const int _noAutohideOnKeyboardFocusDefault = 1;
        private const string _noAutohideOnKeyboardFocusValueName = "NoAutohideOnKeyboardFocus";

        private const int _shiftClickMessageDoneDefault = 0;
        private const string _shiftClickMessageDoneValueName = "ShiftClickMessageDone";

        private const string _akFullTextDefault = "";
        private const string _akFullTextValueName = "AK";

        /// <summary>
        /// Applies only until an Exclusions value has been written; SaveOption stores whatever
        /// string the caller passes.
        /// </summary>
        private const string _exclusionsDefault = "T4MVC.*";
        private const string _exclusionsValueName = "Exclusions";

        private const int _workbenchVisibleDefault = 1;
        private const string _workbenchVisibleValueName = "WorkbenchVisible";

        /// <summary>
        /// Not bounds-checked on load or save; the stored int is returned as it is.
        /// </summary>
        private const int _warningForDaysDefault = 100;
        private const string _warningForDaysValueName = "WFD";

        private const int _scrollToSelectedDefault = 1;
        private const string _scrollToSelectedValueName = "ScrollToSelected";

        /// <summary>
        /// Neither interval is range-checked. Their value names differ from the option names, so
        /// changing either name loses the stored values.
        /// </summary>
        private const int _refreshIntervalShortDefault = 200;
        private const string _refreshIntervalShortValueName = "RefreshIntervalVBLang";
        private const int _refreshIntervalLongDefault = 3000;
        private const string _refreshIntervalLongValueName = "RefreshIntervalCSLang";

        private const int _showDocCommentsDefault = 0;
        private const string _showDocCommentsValueName = "ShowDocComments";



        /// <summary>
        /// Debug and troubleshooting flags, handled only by LoadDebugOption and SaveDebugOption;
        /// all of them default to 0 (off).
        /// </summary>
        private const int _troubleshootingDisableAutoRefreshDefault = 0;
        private const string _troubleshootingDisableAutoRefreshValueName = "TroubleshootingDisableAutoRefresh";

        private const int _isDebugModeDefault = 0;
        private const string _isDebugModeValueName = "IsDebugMode";
        private const int _isDebugMode1isOnDefault = 0;
        private const string _isDebugMode1isOnValueName = "IsDebugMode1isOn";
        private const int _isDebugMode2isOnDefault = 0;
        private const string _isDebugMode2isOnValueName = "IsDebugMode2isOn";
        private const int _isDebugMode3isOnDefault = 0;
        private const string _isDebugMode3isOnValueName = "IsDebugMode3isOn";
        private const int _isDebugMode4isOnDefault = 0;
        private const string _isDebugMode4isOnValueName = "IsDebugMode4isOn";



        internal string Version = "1.50";


        /// <summary>
        /// Raised by SaveOption after a Width value is written, carrying the coerced width.
        /// </summary>
        internal event EventHandler<WidthChangedEventArgs> WidthChanged;
        /// <summary>
        /// The null test skips raising when there are no subscribers. Handlers run synchronously
        /// inside SaveOption's try block, so an exception from a handler is logged there.
        /// </summary>
        internal void OnWidthChanged(int width)
        {
            if (WidthChanged != null)
                WidthChanged(this, new WidthChangedEventArgs(width));
        }


        /// <summary>
        /// Raised by SaveOption after MaxGlobalHistoryItems is written; MaxLocalHistoryItems has no
        /// matching event.
        /// </summary>
        internal event EventHandler<MaxGlobalHistoryCountChangedEventArgs> MaxGlobalHistoryCountChanged;
        /// <summary>
        /// Passes the coerced limit, so subscribers always receive a value in 1..20.
        /// </summary>
        internal void OnMaxGlobalHistoryCountChanged(int max)
        {
            if (MaxGlobalHistoryCountChanged != null)
                MaxGlobalHistoryCountChanged(this, new MaxGlobalHistoryCountChangedEventArgs(max));
        }

        #endregion //[ Options ]


        /// <summary>
        /// Returns the stored value boxed as int, bool, SortKind, SideKind or string, depending on
        /// the option. It returns null when the switch throws, for example for an OptionKind with
        /// no case; callers cast the result and must allow for null.
        /// </summary>
        internal object LoadOption(OptionKind option)
        {
            // Scratch variables shared by the cases; s starts empty and keeps that value in a
            // string case whose read fails.
            int i;
            string s = string.Empty;
            bool b;
            object o;

            // Two levels of try: each case's inner catch keeps the default when a stored value has
            // the wrong type, and this outer one logs other errors, such as the invalid-option
            // throw.
            try
            {
                // Reopened on each call because every load and save closes the handle at its end.
                _regKeyOptions = Registry.CurrentUser.OpenSubKey(Resources.regkey, true);
                switch (option)
                {

                    // Pattern for the integer cases: start from the default, let GetValue return
                    // the default when the name is missing, and let the inner catch keep the
                    // default when the stored value is not a DWord, because the unboxing cast then
                    // throws.
                    case OptionKind.Theme: //int
                        i = _themeDefault;
                        try { i = (int)_regKeyOptions.GetValue(_themeValueName, _themeDefault); }
                        catch { }
                        // Accepts 0..6; for example, a stored 9 loads as 5.
                        if ((i < 0) || (i > 6)) { i = _themeDefault; }
                        o = i;
                        break;
                    case OptionKind.Background: //int
                        i = _backgroundDefault;
                        try { i = (int)_regKeyOptions.GetValue(_backgroundValueName, _backgroundDefault); }
                        catch { }
                        // Only 0 and 1 pass; anything else loads as 0.
                        if ((i < 0) || (i > 1)) { i = _backgroundDefault; }
                        o = i;
                        break;
                    case OptionKind.VarsConstsAndEnumItems: //int
                        i = _varsConstsAndEnumItemsDefault;
                        try { i = (int)_regKeyOptions.GetValue(_varsConstsAndEnumItemsValueName, _varsConstsAndEnumItemsDefault); }
                        catch { }
                        // Accepts 0..2; for example, a stored 3 loads as 1.
                        if ((i < 0) || (i > 2)) { i = _varsConstsAndEnumItemsDefault; }
                        o = i;
                        break;
                    // Pattern for the bool cases: read the DWord and treat any non-zero value as
                    // true, so a stored 2 also loads as true.
                    case OptionKind.Minimized: //int, but convert to bool
                        // Starts at false directly rather than from _minimizedDefault, which is
                        // also 0.
                        b = false;
                        try { b = ((int)_regKeyOptions.GetValue(_minimizedValueName, _minimizedDefault) != 0); }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.Width:
                        i = _widthDefault;
                        try { i = (int)_regKeyOptions.GetValue(_widthValueName, _widthDefault); }
                        catch { }
                        // Out-of-range values reset to the default instead of being clamped: both
                        // 3 and 1500 load as 200.
                        if ((i < _widthMin) || (i > _widthMax)) { i = _widthDefault; }
                        o = i;
                        break;
                    case OptionKind.MaxGlobalHistoryItems:
                        i = _maxGlobalHistoryCountDefault;
                        try { i = (int)_regKeyOptions.GetValue(_maxGlobalHistoryCountValueName, _maxGlobalHistoryCountDefault); }
                        catch { }
                        // For example, a stored 0 or 25 loads as 20.
                        if ((i < _maxGlobalHistoryCountMin) || (i > _maxGlobalHistoryCountMax)) { i = _maxGlobalHistoryCountDefault; }
                        o = i;
                        break;
                    case OptionKind.MaxLocalHistoryItems:
                        i = _maxLocalHistoryCountDefault;
                        try { i = (int)_regKeyOptions.GetValue(_maxLocalHistoryCountValueName, _maxLocalHistoryCountDefault); }
                        catch { }
                        // For example, a stored 0 or 21 loads as 10.
                        if ((i < _maxLocalHistoryCountMin) || (i > _maxLocalHistoryCountMax)) { i = _maxLocalHistoryCountDefault; }
                        o = i;
                        break;
                    case OptionKind.Sort: //int, but convert to SortKind
                        SortKind sa = _sortDefault;
                        // The stored int is unboxed as SortKind with no range test here;
                        // SaveOption is where values outside 0..1 are replaced.
                        try { sa = (SortKind)_regKeyOptions.GetValue(_sortValueName, _sortDefault); }
                        catch { }
                        o = sa;
                        break;
                    case OptionKind.Side: //int, but convert to SideKind
                        SideKind sk = _sideDefault;
                        // Same unboxing as Sort, with Left as the default.
                        try { sk = (SideKind)_regKeyOptions.GetValue(_sideValueName, _sideDefault); }
                        catch { }
                        o = sk;
                        break;
                    case OptionKind.HighlightFavoritesInCode:
                        // The starting bool comes from the int default constant, so each default
                        // is set in one place for both GetValue and the fallback.
                        b = _highlightFavoritesInCodeDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_highlightFavoritesInCodeValueName, _highlightFavoritesInCodeDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.HighlightHistoryInCode:
                        b = _highlightHistoryInCodeDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_highlightHistoryInCodeValueName, _highlightHistoryInCodeDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.AddToScrollMapFavorites:
                        b = _addToScrollMapFavoritesDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_addToScrollMapFavoritesValueName, _addToScrollMapFavoritesDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.AddToScrollMapHistory:
                        b = _addToScrollMapHistoryDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_addToScrollMapHistoryValueName, _addToScrollMapHistoryDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.DiezRegions:
                        b = _diezRegionsDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_diezRegionsValueName, _diezRegionsDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.ShowRegions:
                        b = _showRegionsDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_showRegionsValueName, _showRegionsDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.ShowInterfaces:
                        b = _showInterfacesDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_showInterfacesValueName, _showInterfacesDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.ColorIntensity:
                        i = _colorIntensityDefault;
                        try { i = (int)_regKeyOptions.GetValue(_colorIntensityValueName, _colorIntensityDefault); }
                        catch { }
                        // For example, a stored 0 or 4 loads as 2.
                        if ((i < _colorIntensityMin) || (i > _colorIntensityMax)) { i = 2; }
                        o = i;
                        break;
                    case OptionKind.UseContainerImages:
                        b = _useContainerImagesDefault != 0;
                        try { b = ((int)_regKeyOptions.GetValue(_useContainerImagesValueName, _useContainerImagesDefault) != 0); }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.OpacityCodeBackground:
                        i = _opacityCodeBackgroundDefault;
                        try { i = (int)_regKeyOptions.GetValue(_opacityCodeBackgroundValueName, _opacityCodeBackgroundDefault); }
                        catch { }
                        // For example, a stored 5 or 90 loads as 16.
                        if ((i < _opacityCodeBackgroundMin) || (i > _opacityCodeBackgroundMax)) { i = _opacityCodeBackgroundDefault; }
                        o = i;
                        break;

                    case OptionKind.MaxLineCount:
                        i = _maxLineCountDefault;
                        try { i = (int)_regKeyOptions.GetValue(_maxLineCountValueName, _maxLineCountDefault); }
                        catch { }
                        // For example, a stored 999 loads as 15000.
                        if ((i < _maxLineCountMin) || (i > _maxLineCountMax)) { i = _maxLineCountDefault; }
                        o = i;
                        break;                    
                    case OptionKind.TrackActiveItem:
                        // Reads the value stored under "TrackActiveItem2".
                        b = _trackActiveItemDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_trackActiveItemValueName, _trackActiveItemDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.AutoHideMode:
                        b = _autoHideModeDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_autoHideModeValueName, _autoHideModeDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.SyncCollapsingCodeMapToEditor:
                        b = _syncCollapsingCodeMapToEditorDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_syncCollapsingCodeMapToEditorValueName, _syncCollapsingCodeMapToEditorDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.SyncCollapsingEditorToCodeMap:
                        b = _syncCollapsingEditorToCodeMapDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_syncCollapsingEditorToCodeMapValueName, _syncCollapsingEditorToCodeMapDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.UseSlightlyWiderFontsForTypes:
                        b = _useSlightlyWiderFontsForTypesDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_useSlightlyWiderFontsForTypesValueName, _useSlightlyWiderFontsForTypesDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.TypeTitlesWidenBy:
                        i = _typeTitlesWidenByDefault;
                        try { i = (int)_regKeyOptions.GetValue(_typeTitlesWidenByValueName, _typeTitlesWidenByDefault); }
                        catch { }
                        // For example, a stored 31 loads as 7.
                        if ((i < _typeTitlesWidenByMin) || (i > _typeTitlesWidenByMax)) { i = _typeTitlesWidenByDefault; }
                        o = i;
                        break;
                    case OptionKind.InterfaceImplTitlesWidenBy:
                        i = _interfaceImplTitlesWidenByDefault;
                        try { i = (int)_regKeyOptions.GetValue(_interfaceImplTitlesWidenByValueName, _interfaceImplTitlesWidenByDefault); }
                        catch { }
                        if ((i < _interfaceImplTitlesWidenByMin) || (i > _interfaceImplTitlesWidenByMax)) { i = _interfaceImplTitlesWidenByDefault; }
                        o = i;
                        break;
                    case OptionKind.UseSlightlyWiderFontsForInterfaceImpl:
                        b = _useSlightlyWiderFontsForInterfaceImplDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_useSlightlyWiderFontsForInterfaceImplValueName, _useSlightlyWiderFontsForInterfaceImplDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.FontFace:
                        s = _fontFaceDefault;
                        // A missing value yields the default face chosen at construction, not a
                        // fixed name.
                        try { s = (string)_regKeyOptions.GetValue(_fontFaceValueName, _fontFaceDefault); }
                        catch { }
                        // The loaded name is checked against installed fonts; a face that is not
                        // installed comes back as _fontFaceDefault.
                        o = _ValidateFontFace(s);
                        break;
                    case OptionKind.UseGlobalHistory:
                        b = _useGlobalHistoryDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_useGlobalHistoryValueName, _useGlobalHistoryDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.UseAnimations:
                        b = _useAnimationsDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_useAnimationsValueName, _useAnimationsDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.ShowParameters:
                        b = _showParametersDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_showParametersValueName, _showParametersDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.OpacityParameters:
                        i = _opacityParametersDefault;
                        try { i = (int)_regKeyOptions.GetValue(_opacityParametersValueName, _opacityParametersDefault); }
                        catch { }
                        if ((i < _opacityParametersMin) || (i > _opacityParametersMax)) { i = _opacityParametersDefault; }
                        o = i;
                        break;
                    case OptionKind.OpacityRegions:
                        i = _opacityRegionsDefault;
                        try { i = (int)_regKeyOptions.GetValue(_opacityRegionsValueName, _opacityRegionsDefault); }
                        catch { }
                        // Range 30..90; for example, a stored 95 loads as 60.
                        if ((i < _opacityRegionsMin) || (i > _opacityRegionsMax)) { i = _opacityRegionsDefault; }
                        o = i;
                        break;
                    case OptionKind.FilterAlwaysVisible:
                        b = _filterAlwaysVisibleDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_filterAlwaysVisibleValueName, _filterAlwaysVisibleDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.SingleClickNavigation:
                        b = _singleClickNavigationDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_singleClickNavigationValueName, _singleClickNavigationDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.UseChildScaling:
                        b = _useChildScalingDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_useChildScalingValueName, _useChildScalingDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.UseCondensedFont:
                        b = _useCondensedFontDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_useCondensedFontValueName, _useCondensedFontDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.CondenseFontBy:
                        i = _condenseFontBy_Default;
                        try { i = (int)_regKeyOptions.GetValue(_condenseFontBy_ValueName, _condenseFontBy_Default); }
                        catch { }
                        // For example, a stored 0 loads as 8.
                        if ((i < _condenseFontBy_Min) || (i > _condenseFontBy_Max)) { i = _condenseFontBy_Default; }
                        o = i;
                        break;
                    case OptionKind.UseCondensedParameterList:
                        b = _useCondensedParameterListDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_useCondensedParameterListValueName, _useCondensedParameterListDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.CondenseParameterListBy:
                        i = _condenseParameterListBy_Default;
                        try { i = (int)_regKeyOptions.GetValue(_condenseParameterListBy_ValueName, _condenseParameterListBy_Default); }
                        catch { }
                        // For example, a stored 40 loads as 20.
                        if ((i < _condenseParameterListBy_Min) || (i > _condenseParameterListBy_Max)) { i = _condenseParameterListBy_Default; }
                        o = i;
                        break;
                    case OptionKind.UseNonDimmedImageForPublicMembers:
                        b = _useNonDimmedImageForPublicMembersDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_useNonDimmedImageForPublicMembersValueName, _useNonDimmedImageForPublicMembersDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.WhatsNewConsumedForVersion:
                        // No default is assigned before this read. If the stored value is not a
                        // string, the cast throws and the case returns s as it was set at the top
                        // of the method.
                        try { s = (string)_regKeyOptions.GetValue(_whatsNewConsumedValueName, _whatsNewConsumedDefault); }
                        catch { }
                        o = s;
                        break;
                    case OptionKind.ShowSupertypeName:
                        b = _showSupertypeNameDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_showSupertypeNameValueName, _showSupertypeNameDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.ShowImplementedInterfaceNames:
                        b = _showImplementedInterfaceNamesDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_showImplementedInterfaceNamesValueName, _showImplementedInterfaceNamesDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.NoAutohideOnKeyboardFocus:
                        b = _noAutohideOnKeyboardFocusDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_noAutohideOnKeyboardFocusValueName, _noAutohideOnKeyboardFocusDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.AkFullText:
                        // A missing value gives _akFullTextDefault; a value of another type leaves
                        // s as initialised.
                        try { s = (string)_regKeyOptions.GetValue(_akFullTextValueName, _akFullTextDefault); }
                        catch { }
                        o = s;
                        break;
                    case OptionKind.Exclusions:
                        // A missing value gives the default exclusions string.
                        try { s = (string)_regKeyOptions.GetValue(_exclusionsValueName, _exclusionsDefault); }
                        catch { }
                        o = s;
                        break;
                    case OptionKind.GroupByItemScope:
                        b = _groupByItemScopeDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_groupByItemScopeValueName, _groupByItemScopeDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.GroupByItemKind:
                        b = _groupByItemKindDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_groupByItemKindValueName, _groupByItemKindDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.PlaceRegionsAtTop:
                        b = _placeRegionsAtTopDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_placeRegionsAtTopValueName, _placeRegionsAtTopDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.PlaceClassesAtTop:
                        b = _placeClassesAtTopDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_placeClassesAtTopValueName, _placeClassesAtTopDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.ShiftClickMessageDone:
                        b = _shiftClickMessageDoneDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_shiftClickMessageDoneValueName, _shiftClickMessageDoneDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.WorkbenchVisible:
                        b = _workbenchVisibleDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_workbenchVisibleValueName, _workbenchVisibleDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.WarningForDays:
                        i = _warningForDaysDefault;
                        // Returned with no range test; any stored DWord is used.
                        try { i = (int)_regKeyOptions.GetValue(_warningForDaysValueName, _warningForDaysDefault); }
                        catch { }
                        o = i;
                        break;
                    case OptionKind.ScrollToSelected:
                        b = _scrollToSelectedDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_scrollToSelectedValueName, _scrollToSelectedDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case OptionKind.RefreshIntervalShort:
                        i = _refreshIntervalShortDefault;
                        // Neither refresh interval is bounded on load.
                        try { i = (int)_regKeyOptions.GetValue(_refreshIntervalShortValueName, _refreshIntervalShortDefault); }
                        catch { }
                        o = i;
                        break;
                    case OptionKind.RefreshIntervalLong:
                        i = _refreshIntervalLongDefault;
                        try { i = (int)_regKeyOptions.GetValue(_refreshIntervalLongValueName, _refreshIntervalLongDefault); }
                        catch { }
                        o = i;
                        break;
                    case OptionKind.ShowDocComments:
                        b = _showDocCommentsDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_showDocCommentsValueName, _showDocCommentsDefault) != 0; }
                        catch { }
                        o = b;
                        break;

                    default:
                        // Reached for an OptionKind with no case here; the outer catch logs it and
                        // the method returns null.
                        throw new Exception("An invalid option was specified, in CodeMapOptions.LoadOption");
                }
            }
            catch (Exception e)
            {
                // Logged instead of rethrown, so a failed read never reaches the caller as an
                // exception.
                Xout.LogExc(e);
                // null is the only failure signal callers get.
                o = null;
            }
            finally { _regKeyOptions.Close(); }
            return o;
        }
        
        /// <summary>
        /// Returns fontFace unchanged if it equals the current default (a case-sensitive
        /// comparison, with no lookup) or if it matches an installed System.Drawing family
        /// case-insensitively; otherwise returns the default. The caller's spelling is kept, so
        /// "segoe ui" passes the lookup and is returned in lower case.
        /// </summary>
        private string _ValidateFontFace(string fontFace)
        {
            if (! fontFace.Equals(_fontFaceDefault))
            {
                FontFamily ff = null;
                // The WPF FontFamily is built only to mark success; any exception from listing the
                // families or building it leaves ff null.
                try { if (Array.Exists(System.Drawing.FontFamily.Families, f => string.Equals(f.Name, fontFace, StringComparison.OrdinalIgnoreCase))) ff = new FontFamily(fontFace);}
                catch { }
                // For example, a face that is not installed returns _fontFaceDefault, such as
                // "Tahoma" on a system that lacks Segoe UI.
                if (ff == null) return _fontFaceDefault;
            }
            return fontFace;
        }
        /// <summary>
        /// Writes one option under its value name. Bounded integers go through
        /// _CoerceValueBetweenMinAndMax, Sort and Side are range-tested inline, and the font face
        /// is validated; the rest are written as given. Exceptions, including an unconvertible
        /// value or an unknown OptionKind, are logged and not rethrown.
        /// </summary>
        internal void SaveOption(OptionKind option, object value)
        {
            int i;
            try
            {
                // Write access is needed for SetValue.
                _regKeyOptions = Registry.CurrentUser.OpenSubKey(Resources.regkey, true);

                switch (option)
                {
                    case OptionKind.Theme:
                        // Written as given with DWord kind. SetValue converts the object to a
                        // 32-bit integer, so an int or a bool both work, and unlike LoadOption no
                        // range check is made here.
                        _regKeyOptions.SetValue(_themeValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.Background:
                        _regKeyOptions.SetValue(_backgroundValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.VarsConstsAndEnumItems:
                        _regKeyOptions.SetValue(_varsConstsAndEnumItemsValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.Minimized:
                        // A bool from LoadOption can be passed back directly; the DWord conversion
                        // stores true as 1 and false as 0.
                        _regKeyOptions.SetValue(_minimizedValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.Width:
                        // For example, 1500 is outside 6..1000, so 200 is written and WidthChanged
                        // reports 200.
                        i = _CoerceValueBetweenMinAndMax(value, _widthMin, _widthMax, _widthDefault);
                        _regKeyOptions.SetValue(_widthValueName, i, RegistryValueKind.DWord);
                        // Raised only after SetValue succeeds; if the write throws, control jumps
                        // to the catch and the event is skipped.
                        OnWidthChanged(i);
                        break; 
                    case OptionKind.MaxGlobalHistoryItems:
                        i = _CoerceValueBetweenMinAndMax(value, _maxGlobalHistoryCountMin, _maxGlobalHistoryCountMax, _maxGlobalHistoryCountDefault);
                        _regKeyOptions.SetValue(_maxGlobalHistoryCountValueName, i, RegistryValueKind.DWord);
                        // For example, saving 50 writes 20 and notifies subscribers with 20.
                        OnMaxGlobalHistoryCountChanged(i);
                        break;
                    case OptionKind.MaxLocalHistoryItems:
                        i = _CoerceValueBetweenMinAndMax(value, _maxLocalHistoryCountMin, _maxLocalHistoryCountMax, _maxLocalHistoryCountDefault);
                        _regKeyOptions.SetValue(_maxLocalHistoryCountValueName, i, RegistryValueKind.DWord);
                        break;
                    case OptionKind.Sort:
                        // The unboxing cast needs a boxed int or SortKind; for example, 2 is
                        // replaced by 1 (ByName). A value of any other type makes the cast throw,
                        // and the throw is logged.
                        if (((int)value < 0) || ((int)value > 1)) { value = 1; }
                        _regKeyOptions.SetValue(_sortValueName, (int)value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.Side:
                        // For example, 3 becomes 0 (Left).
                        if (((int)value < 0) || ((int)value > 1)) { value = 0; }
                        _regKeyOptions.SetValue(_sideValueName, (int)value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.HighlightFavoritesInCode:
                        _regKeyOptions.SetValue(_highlightFavoritesInCodeValueName, value, RegistryValueKind.DWord);
                        break;     
                    case OptionKind.HighlightHistoryInCode:
                        _regKeyOptions.SetValue(_highlightHistoryInCodeValueName, value, RegistryValueKind.DWord);
                        break; 
                    case OptionKind.AddToScrollMapFavorites:
                        _regKeyOptions.SetValue(_addToScrollMapFavoritesValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.AddToScrollMapHistory:
                        _regKeyOptions.SetValue(_addToScrollMapHistoryValueName, value, RegistryValueKind.DWord);
                        break;                        
                    case OptionKind.DiezRegions:
                        _regKeyOptions.SetValue(_diezRegionsValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.ShowRegions:
                        _regKeyOptions.SetValue(_showRegionsValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.ShowInterfaces:
                        _regKeyOptions.SetValue(_showInterfacesValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.ColorIntensity:
                        i = _CoerceValueBetweenMinAndMax(value, _colorIntensityMin, _colorIntensityMax, _colorIntensityDefault);
                        _regKeyOptions.SetValue(_colorIntensityValueName, i, RegistryValueKind.DWord);
                        break;
                    case OptionKind.OpacityCodeBackground:
                        i = _CoerceValueBetweenMinAndMax(value, _opacityCodeBackgroundMin, _opacityCodeBackgroundMax, _opacityCodeBackgroundDefault);
                        _regKeyOptions.SetValue(_opacityCodeBackgroundValueName, i, RegistryValueKind.DWord);
                        break;
                    case OptionKind.MaxLineCount:
                        // For example, saving 600000 writes 15000.
                        i = _CoerceValueBetweenMinAndMax(value, _maxLineCountMin, _maxLineCountMax, _maxLineCountDefault);
                        _regKeyOptions.SetValue(_maxLineCountValueName, i, RegistryValueKind.DWord);
                        break;
                    case OptionKind.UseContainerImages:
                        _regKeyOptions.SetValue(_useContainerImagesValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.TrackActiveItem:
                        _regKeyOptions.SetValue(_trackActiveItemValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.AutoHideMode:
                        _regKeyOptions.SetValue(_autoHideModeValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.SyncCollapsingCodeMapToEditor:
                        _regKeyOptions.SetValue(_syncCollapsingCodeMapToEditorValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.SyncCollapsingEditorToCodeMap:
                        _regKeyOptions.SetValue(_syncCollapsingEditorToCodeMapValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.UseSlightlyWiderFontsForTypes:
                        _regKeyOptions.SetValue(_useSlightlyWiderFontsForTypesValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.UseSlightlyWiderFontsForInterfaceImpl:
                        _regKeyOptions.SetValue(_useSlightlyWiderFontsForInterfaceImplValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.TypeTitlesWidenBy:
                        i = _CoerceValueBetweenMinAndMax(value, _typeTitlesWidenByMin, _typeTitlesWidenByMax, _typeTitlesWidenByDefault);
                        _regKeyOptions.SetValue(_typeTitlesWidenByValueName, i, RegistryValueKind.DWord);
                        break;
                    case OptionKind.InterfaceImplTitlesWidenBy:
                        i = _CoerceValueBetweenMinAndMax(value, _interfaceImplTitlesWidenByMin, _interfaceImplTitlesWidenByMax, _interfaceImplTitlesWidenByDefault);
                        _regKeyOptions.SetValue(_interfaceImplTitlesWidenByValueName, i, RegistryValueKind.DWord);
                        break;
                    case OptionKind.FontFace:
                        // ToString accepts any object; the name is then validated again, so a face
                        // that is not installed is stored as the default.
                        string s = value.ToString();
                        _regKeyOptions.SetValue(_fontFaceValueName, _ValidateFontFace(s), RegistryValueKind.String);
                        break;
                    case OptionKind.UseGlobalHistory:
                        _regKeyOptions.SetValue(_useGlobalHistoryValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.UseAnimations:
                        _regKeyOptions.SetValue(_useAnimationsValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.ShowParameters:
                        _regKeyOptions.SetValue(_showParametersValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.OpacityParameters:
                        i = _CoerceValueBetweenMinAndMax(value, _opacityParametersMin, _opacityParametersMax, _opacityParametersDefault);
                        _regKeyOptions.SetValue(_opacityParametersValueName, i, RegistryValueKind.DWord);
                        break;
                    case OptionKind.OpacityRegions:
                        i = _CoerceValueBetweenMinAndMax(value, _opacityRegionsMin, _opacityRegionsMax, _opacityRegionsDefault);
                        _regKeyOptions.SetValue(_opacityRegionsValueName, i, RegistryValueKind.DWord);
                        break;
                    case OptionKind.FilterAlwaysVisible:
                        _regKeyOptions.SetValue(_filterAlwaysVisibleValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.SingleClickNavigation:
                        _regKeyOptions.SetValue(_singleClickNavigationValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.UseChildScaling:
                        _regKeyOptions.SetValue(_useChildScalingValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.UseCondensedFont:
                        _regKeyOptions.SetValue(_useCondensedFontValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.CondenseFontBy:
                        i = _CoerceValueBetweenMinAndMax(value, _condenseFontBy_Min, _condenseFontBy_Max, _condenseFontBy_Default);
                        _regKeyOptions.SetValue(_condenseFontBy_ValueName, i, RegistryValueKind.DWord);
                        break;
                    case OptionKind.UseCondensedParameterList:
                        _regKeyOptions.SetValue(_useCondensedParameterListValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.CondenseParameterListBy:
                        i = _CoerceValueBetweenMinAndMax(value, _condenseParameterListBy_Min, _condenseParameterListBy_Max, _condenseParameterListBy_Default);
                        _regKeyOptions.SetValue(_condenseParameterListBy_ValueName, i, RegistryValueKind.DWord);
                        break;
                    case OptionKind.UseNonDimmedImageForPublicMembers:
                        _regKeyOptions.SetValue(_useNonDimmedImageForPublicMembersValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.ShowSupertypeName:
                        _regKeyOptions.SetValue(_showSupertypeNameValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.ShowImplementedInterfaceNames:
                        _regKeyOptions.SetValue(_showImplementedInterfaceNamesValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.NoAutohideOnKeyboardFocus:
                        _regKeyOptions.SetValue(_noAutohideOnKeyboardFocusValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.AkFullText:
                        // String options use String kind, and the value is written exactly as
                        // passed.
                        _regKeyOptions.SetValue(_akFullTextValueName, value, RegistryValueKind.String);
                        break;
                    case OptionKind.Exclusions:
                        _regKeyOptions.SetValue(_exclusionsValueName, value, RegistryValueKind.String);
                        break;
                    case OptionKind.GroupByItemKind:
                        _regKeyOptions.SetValue(_groupByItemKindValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.GroupByItemScope:
                        _regKeyOptions.SetValue(_groupByItemScopeValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.PlaceRegionsAtTop:
                        _regKeyOptions.SetValue(_placeRegionsAtTopValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.PlaceClassesAtTop:
                        _regKeyOptions.SetValue(_placeClassesAtTopValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.WhatsNewConsumedForVersion:
                        _regKeyOptions.SetValue(_whatsNewConsumedValueName, value, RegistryValueKind.String);
                        break;
                    case OptionKind.ShiftClickMessageDone:
                        _regKeyOptions.SetValue(_shiftClickMessageDoneValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.WorkbenchVisible:
                        _regKeyOptions.SetValue(_workbenchVisibleValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.WarningForDays:
                        // Written without bounds, matching the unchecked load.
                        _regKeyOptions.SetValue(_warningForDaysValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.ScrollToSelected:
                        _regKeyOptions.SetValue(_scrollToSelectedValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.RefreshIntervalShort:
                        // Both refresh intervals are written without bounds.
                        _regKeyOptions.SetValue(_refreshIntervalShortValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.RefreshIntervalLong:
                        _regKeyOptions.SetValue(_refreshIntervalLongValueName, value, RegistryValueKind.DWord);
                        break;
                    case OptionKind.ShowDocComments:
                        _regKeyOptions.SetValue(_showDocCommentsValueName, value, RegistryValueKind.DWord);
                        break;

                    default:
                        // Logged by the catch below; no value is written for this call.
                        throw new Exception("An invalid option was specified, in CodeMapOptions.SaveOption");
                }

            }
            catch (Exception e) { Xout.LogExc(e); }
            finally { _regKeyOptions.Close(); }

        }


        /// <summary>
        /// Follows LoadOption's pattern for the debug flags, each loaded as a bool from a non-zero
        /// DWord. Returns null, after logging, for an unknown DebugOptionKind.
        /// </summary>
        internal object LoadDebugOption(DebugOptionKind option)
        {
            bool b;
            object o;
            try
            {
                // Reopened for this call and closed in the finally block.
                _regKeyOptions = Registry.CurrentUser.OpenSubKey(Resources.regkey, true);
                switch (option)
                {
                    case DebugOptionKind.TroubleshootingDisableAutoRefresh:
                        b = _troubleshootingDisableAutoRefreshDefault != 0;
                        // A missing or non-DWord value keeps the default false.
                        try { b = (int)_regKeyOptions.GetValue(_troubleshootingDisableAutoRefreshValueName, _troubleshootingDisableAutoRefreshDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case DebugOptionKind.IsDebugMode:
                        b = _isDebugModeDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_isDebugModeValueName, _isDebugModeDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case DebugOptionKind.IsDebugMode_1isOn:
                        b = _isDebugMode1isOnDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_isDebugMode1isOnValueName, _isDebugMode1isOnDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case DebugOptionKind.IsDebugMode_2isOn:
                        b = _isDebugMode2isOnDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_isDebugMode2isOnValueName, _isDebugMode2isOnDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case DebugOptionKind.IsDebugMode_3isOn:
                        b = _isDebugMode3isOnDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_isDebugMode3isOnValueName, _isDebugMode3isOnDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    case DebugOptionKind.IsDebugMode_4isOn:
                        b = _isDebugMode4isOnDefault != 0;
                        try { b = (int)_regKeyOptions.GetValue(_isDebugMode4isOnValueName, _isDebugMode4isOnDefault) != 0; }
                        catch { }
                        o = b;
                        break;
                    default:
                        // Caught below, logged, and turned into a null result.
                        throw new Exception("An invalid option was specified, in CodeMapOptions.LoadDebugOption");
                }

            }
            catch (Exception e)
            {
                Xout.LogExc(e);
                o = null;
            }
            finally { _regKeyOptions.Close(); }
            return o;
        }

        /// <summary>
        /// Writes one debug flag with DWord kind; the value is passed to SetValue with no coercion,
        /// so a bool or an int can be used.
        /// </summary>
        internal void SaveDebugOption(DebugOptionKind option, object value)
        {

            try
            {
                _regKeyOptions = Registry.CurrentUser.OpenSubKey(Resources.regkey, true);

                switch (option)
                {
                    case DebugOptionKind.IsDebugMode:
                        // No range check: any value convertible to a 32-bit integer is stored.
                        _regKeyOptions.SetValue(_isDebugModeValueName, value, RegistryValueKind.DWord);
                        break;
                    case DebugOptionKind.IsDebugMode_1isOn:
                        _regKeyOptions.SetValue(_isDebugMode1isOnValueName, value, RegistryValueKind.DWord);
                        break;
                    case DebugOptionKind.IsDebugMode_2isOn:
                        _regKeyOptions.SetValue(_isDebugMode2isOnValueName, value, RegistryValueKind.DWord);
                        break;
                    case DebugOptionKind.IsDebugMode_3isOn:
                        _regKeyOptions.SetValue(_isDebugMode3isOnValueName, value, RegistryValueKind.DWord);
                        break;
                    case DebugOptionKind.IsDebugMode_4isOn:
                        _regKeyOptions.SetValue(_isDebugMode4isOnValueName, value, RegistryValueKind.DWord);
                        break;
                    case DebugOptionKind.TroubleshootingDisableAutoRefresh:
                        _regKeyOptions.SetValue(_troubleshootingDisableAutoRefreshValueName, value, RegistryValueKind.DWord);
                        break;
                    default:
                        // Logged by the catch below; nothing is written.
                        throw new Exception("An invalid option was specified, in CodeMapOptions.SaveDebugOption");
                }

            }
            catch (Exception e) { Xout.LogExc(e); }
            finally { _regKeyOptions.Close(); }

        }

        /// <summary>
        /// Converts value with Convert.ToInt32 and returns it if it lies within minVal..maxVal
        /// inclusive, otherwise defaultVal. Doubles round to the nearest even integer and strings
        /// are parsed, so 7.5 becomes 8 and "12" becomes 12; null converts to 0. An object that
        /// cannot be converted throws into the caller's catch.
        /// </summary>
        private int _CoerceValueBetweenMinAndMax(object value, int minVal, int maxVal, int defaultVal)
        {
            Int32 i = Convert.ToInt32(value);
            // Both bounds are inclusive: with 6..1000 and a default of 200, 6 and 1000 pass, while
            // 5 and 1001 return 200.
            if ((i < minVal) || (i > maxVal)) return defaultVal;
            return i;
        }
        
        /// <summary>
        /// Prefers Segoe UI, then Tahoma, then Arial, matching each family's Source exactly; if
        /// none of them is present it still returns "Segoe UI".
        /// </summary>
        private string _DefaultFont()
        {
            bool isKnownFont_Tahoma = false;
            bool isKnownFont_Arial = false;

            // WPF's system font list, which may differ from the System.Drawing list that
            // _ValidateFontFace checks.
            foreach (var fontFamily in System.Windows.Media.Fonts.SystemFontFamilies)
            {
                switch (fontFamily.Source)
                {
                    // Returns at once, because Segoe UI wins whatever else has been seen.
                    case ("Segoe UI"): return "Segoe UI";
                    // Tahoma and Arial only set flags, because a Segoe UI found later in the list
                    // must still take priority.
                    case ("Tahoma"): isKnownFont_Tahoma = true; break;
                    case ("Arial"): isKnownFont_Arial = true; break;
                    // Other families are skipped.
                    default: continue;
                }
            }
            // For example, a system with Tahoma and Arial but no Segoe UI yields "Tahoma"; with
            // only Arial it yields "Arial".
            return isKnownFont_Tahoma ? "Tahoma" : isKnownFont_Arial ? "Arial" : "Segoe UI";           
        }
    }//end class
}//end namespace
