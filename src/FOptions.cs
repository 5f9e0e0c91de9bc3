/*
 * Shows the add-in's settings dialog. At construction it copies every stored option from an
 * OptionsManager into the designer-built controls, and when OK is clicked it writes back only the
 * values that differ. A list view on the left stands in for the tab strip: its items are matched
 * by text to tab pages, and on load the tab control is moved up so its own button tabs are out of
 * sight. Several checkbox handlers enable dependent controls only while their parent option is on,
 * and the constructor repeats those rules itself. The About page is filled by _TTInit from a
 * per-user registry key and a license decoder, or refers the user elsewhere when a particular
 * connector assembly is loaded. A failure during construction is logged and leaves _initialized
 * false, which also stops the theme handler from changing the background choice.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;

using SyvoRix.VELSAZA.Common;

namespace SyvoRix.VELSAZA.CodeMap
{
    [SuppressMessage("Microsoft.Design", "CA1035:ICollectionImplementationsHaveStronglyTypedMembers", Justification = "too lazy ;)")]
    public partial class FOptions : Form
    {
        /// <summary>
        /// Source and target of all option values. When it is null the dialog shows designer
        /// defaults and OK saves nothing.
        /// </summary>
        private OptionsManager _optionsManager;
        /// <summary>
        /// Set only once the constructor has finished loading without an exception.
        /// cmbColorTheme_SelectedIndexChanged checks it so that loading the stored theme cannot
        /// overwrite the stored background.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Read once at construction. It decides both whether the four debug checkboxes are enabled
        /// and whether they are saved.
        /// </summary>
        private bool _isDebugMode;
        /// <summary>
        /// Index of the list view item selected in FOptions_Load. It stays 0, the "General
        /// Settings" item, when the one-argument constructor is used.
        /// </summary>
        private int _toSelect;
        /// <summary>
        /// The item repainted with highlight colors when the list lost focus. It is kept so those
        /// colors can be reset once another item, or none, is selected.
        /// </summary>
        private ListViewItem _itemWithChangedColors;
        /// <summary>
        /// The last non-empty selection, which lvwlistView1_MouseUp restores when a click clears
        /// the selection.
        /// </summary>
        private ListViewItem _lastSelectedItem;

        /// <summary>
        /// Fills the About page's license labels. If a loaded assembly whose name starts with a
        /// fixed connector prefix reports a specific product name, licensing is shown as handled
        /// elsewhere. Otherwise the values AK (key) and TL (trial days) are read from a per-user
        /// registry key, and a non-empty key is decoded to choose between licensed, expired and
        /// trial text.
        /// </summary>
        private void _TTInit()
        {
            bool isCS10 = false;
            // FirstOrDefault gives null when no such assembly is loaded, so isCS10 stays false and
            // the registry path runs.
            var cs10connectorAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.FullName.StartsWith("SyvoRix.CodeSMART10.Connector"));
            if (cs10connectorAssembly != null)
            {
                // The product name comes from the version resource of the assembly's file, found
                // through Assembly.Location.
                var connectorVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(cs10connectorAssembly.Location);
                isCS10 = connectorVersionInfo.ProductName.Equals("CodeSMART 10");
            }

            var v = isCS10;
            if (!v)
            {
                string key = String.Empty;
                // Trial days default to 35 when the registry key or its TL value is missing or
                // cannot be read.
                int tl = 35;
                RegistryKey rKey = null;
                try
                {
                    // The key is opened read-only. An exception here is logged and handled like a
                    // missing key, so the trial branch runs with the defaults.
                    rKey = Registry.CurrentUser.OpenSubKey(Properties.Resources.regkey, false);
                }
                catch (Exception exc)
                {
                    Xout.LogExc(exc);
                }
                if (rKey != null)
                {
                    try
                    {
                        // Each value is read in its own try, so an unreadable AK still lets TL be
                        // read and the other way round. A failed read keeps the default.
                        key = Convert.ToString(rKey.GetValue("AK", String.Empty));
                    }
                    catch { }
                    try
                    {
                        tl = Convert.ToInt32(rKey.GetValue("TL", 35));
                    }
                    catch { }
                    // The key is closed only when it was opened.
                    rKey.Close();
                }
                // If StrToAd returns null for a key it cannot use, the designer's trial text and
                // the Register button stay as they are.
                var ea = new CodeMapAdm(0);
                CodeMapAd ad = null;
                // An empty key means no license was stored and selects the trial branch below.
                if (key.Length > 0)
                {
                    ad = ea.StrToAd(key);
                    if (ad != null)
                    {
                        string s = String.Empty;
                        // Seat counts above one are appended: SCount 5 gives " (5 pcs)". A single
                        // seat adds nothing.
                        if (ad.SCount > 1)
                        {
                            s = ad.SCount.ToString() + " pc";
                            s = " (" + s + "s)";
                        }
                        lblLicensedTo2.Text = ad.LName + s;
                        int cpd = 0;
                        // The result is positive when the expiry date is still ahead of now. An
                        // equal or earlier date is treated as expired.
                        cpd = DateTime.Compare(ad.EDate, DateTime.Now);
                        lblEDate.Visible = true;
                        // Places the expiry line to the right of the "Licensed To:" caption, lined
                        // up with lblLicensedTo2, which gets the same Left at the end.
                        lblEDate.Left = lblLicensedTo.Left + lblLicensedTo.Width;
                        if (cpd > 0)
                        { //license is valid
                            // An expiry more than 3650 days ahead is shown as "Never". Either text
                            // is appended to the designer's "Expires on: " prefix.
                            if ((ad.EDate - DateTime.Now).TotalDays > 3650)
                                lblEDate.Text += "Never";
                            else
                                lblEDate.Text += ad.EDate.ToLongDateString();
                            // A valid license hides the Register button. An expired one keeps the
                            // button and relabels it Renew.
                            btnRegister.Visible = false;
                        }
                        else
                        {
                            lblEDate.Text += "License expired, please renew.";
                            lblEDate.ForeColor = Color.FromKnownColor(KnownColor.Red);
                            btnRegister.Text = "Renew";
                        }
                    }
                }
                else //no key, trial version
                {
                    // Replaces the last three characters of the designer text "NOT REGISTERED
                    // (Trial Days Left: 30)", which are "30)", with the day count and a closing
                    // parenthesis: TL 12 gives "...Left: 12)". This only works while the designer
                    // text ends in exactly two digits and ")".
                    lblLicensedTo2.Text = lblLicensedTo2.Text.Substring(0, lblLicensedTo2.Text.Length - 3) + tl.ToString().Trim() + ")";
                    // Four or fewer remaining trial days turn the text red.
                    if (tl <= 4)
                        lblLicensedTo2.ForeColor = Color.FromKnownColor(KnownColor.Red);
                }
            }
            else
            {
                // With the connector present, the registry and the decoder are not read at all.
                lblLicensedTo2.Text = "Please see the CodeSMART Control Panel";
                btnRegister.Visible = false;
            }
            // Keeps the value text just right of the caption, whichever branch ran.
            lblLicensedTo2.Left = lblLicensedTo.Left + lblLicensedTo.Width;

        }

        /// <summary>
        /// Adds one entry per installed font family name. cmbClassFonts autocompletes from these
        /// list items.
        /// </summary>
        private void _AddFontsToCombo(ComboBox combo)
        {
            foreach (FontFamily ff in FontFamily.Families)
                combo.Items.Add(ff.Name);
        }

        /// <summary>
        /// Chains to the main constructor, so _toSelect is set after all options have loaded and
        /// before FOptions_Load uses it to pick the first page.
        /// </summary>
        public FOptions(OptionsManager optionsManager, int toSelect)
            : this(optionsManager)
        {
            this._toSelect = toSelect;
        }

        /// <summary>
        /// Builds the controls, fills the About page and loads each option into its control. All of
        /// this runs in one try block. The first step that fails is logged, for example a stored
        /// number outside a NumericUpDown's Minimum–Maximum range, which throws on assignment.
        /// Later controls then keep designer defaults and _initialized stays false.
        /// </summary>
        public FOptions(OptionsManager optionsManager)
        {
            InitializeComponent();
            try
            {
                Version _ASMVERSION = (Assembly.GetExecutingAssembly()).GetName().Version;
                lblVersion.Text = String.Format("Version {0}.{1}", _ASMVERSION.Major, _ASMVERSION.Minor);
                _TTInit();
                _optionsManager = optionsManager;
                if (_optionsManager != null)
                {
                    updownLocalHistory.Value = (int)_optionsManager.LoadOption(OptionKind.MaxLocalHistoryItems);
                    updownGlobalHistory.Value = (int)_optionsManager.LoadOption(OptionKind.MaxGlobalHistoryItems);
                    // The stored sort kind checks one radio button. The other gets the opposite
                    // value, so exactly one is checked.
                    radSortAsInCode.Checked = (OptionsManager.SortKind)_optionsManager.LoadOption(OptionKind.Sort) == OptionsManager.SortKind.AsInCode;
                    radSortByName.Checked = !(radSortAsInCode.Checked);
                    chkGroupByItemKind.Checked = (bool)_optionsManager.LoadOption(OptionKind.GroupByItemKind);
                    chkGroupByItemScope.Checked = (bool)_optionsManager.LoadOption(OptionKind.GroupByItemScope);
                    chkPlaceRegionsAtTop.Checked = (bool)_optionsManager.LoadOption(OptionKind.PlaceRegionsAtTop);
                    chkPlaceClassesAtTop.Checked = (bool)_optionsManager.LoadOption(OptionKind.PlaceClassesAtTop);
                    // Grouping and placement options apply only to name sorting, so they are
                    // disabled here. Setting a radio button to its designer value raises no
                    // CheckedChanged, so radSort_CheckedChanged cannot be relied on at load.
                    if (!radSortByName.Checked)
                        chkGroupByItemKind.Enabled = chkGroupByItemScope.Enabled = chkPlaceRegionsAtTop.Enabled = chkPlaceClassesAtTop.Enabled = false;
                    chkHighlightFavorite.Checked = (bool)_optionsManager.LoadOption(OptionKind.HighlightFavoritesInCode);
                    chkHighlightLocalHistory.Checked = (bool)_optionsManager.LoadOption(OptionKind.HighlightHistoryInCode);
                    updownOpacityCodeBackground.Value = (int)_optionsManager.LoadOption(OptionKind.OpacityCodeBackground);
                    chkScrollMapFavorites.Checked = (bool)_optionsManager.LoadOption(OptionKind.AddToScrollMapFavorites);
                    chkScrollMapHistory.Checked = (bool)_optionsManager.LoadOption(OptionKind.AddToScrollMapHistory);
                    // Combo selections are stored as plain indexes, so the order of the designer's
                    // item lists must not change. A stored index outside the list throws.
                    cmbSide.SelectedIndex = (int)_optionsManager.LoadOption(OptionKind.Side);
                    cmbColorTheme.SelectedIndex = (int)_optionsManager.LoadOption(OptionKind.Theme);
                    // cmbBackground is hidden in the designer but is still loaded and saved like
                    // the visible combos.
                    cmbBackground.SelectedIndex = (int)_optionsManager.LoadOption(OptionKind.Background);
                    cmbVarsConstsAndEnumItems.SelectedIndex = (int)_optionsManager.LoadOption(OptionKind.VarsConstsAndEnumItems);
                    // The bar's Maximum is 3, and clicks and drags only ever set 1 to 3. A stored
                    // value outside 0–3 throws.
                    prgColorIntensity.Value = (int)_optionsManager.LoadOption(OptionKind.ColorIntensity);
                    chkDisplayContainerImages.Checked = (bool)_optionsManager.LoadOption(OptionKind.UseContainerImages);
                    chkProgressivelyScale.Checked = (bool)_optionsManager.LoadOption(OptionKind.UseChildScaling);
                    chkDistinguishPublic.Checked = (bool)_optionsManager.LoadOption(OptionKind.UseNonDimmedImageForPublicMembers);
                    updownMaxLineCount.Value = (int)_optionsManager.LoadOption(OptionKind.MaxLineCount);
                    chkShowRegions.Checked = (bool)_optionsManager.LoadOption(OptionKind.ShowRegions);
                    chkShowInterfaces.Checked = (bool)_optionsManager.LoadOption(OptionKind.ShowInterfaces);
                    chkPrefixRegions.Checked = (bool)_optionsManager.LoadOption(OptionKind.DiezRegions);
                    // This and each later Enabled assignment repeat the rule of the matching
                    // CheckedChanged handler. Assigning Checked a value equal to the designer
                    // default raises no event, so the handler alone would leave the dependent
                    // control enabled.
                    chkPrefixRegions.Enabled = chkShowRegions.Checked;
                    chkAutoHide.Checked = (bool)_optionsManager.LoadOption(OptionKind.AutoHideMode);
                    chkDoNotAutohide.Checked = (bool)_optionsManager.LoadOption(OptionKind.NoAutohideOnKeyboardFocus);
                    chkDoNotAutohide.Enabled = chkAutoHide.Checked;
                    chkSyncCollapsingCodeMapToEditor.Checked = (bool)_optionsManager.LoadOption(OptionKind.SyncCollapsingCodeMapToEditor);
                    chkSyncCollapsingEditorToCodeMap.Checked = (bool)_optionsManager.LoadOption(OptionKind.SyncCollapsingEditorToCodeMap);
                    chkTrackActiveItem.Checked = (bool)_optionsManager.LoadOption(OptionKind.TrackActiveItem);
                    chkScrollToSelected.Checked = (bool)_optionsManager.LoadOption(OptionKind.ScrollToSelected);
                    chkScrollToSelected.Enabled = chkTrackActiveItem.Checked;
                    chkShowSupertypeName.Checked = (bool)_optionsManager.LoadOption(OptionKind.ShowSupertypeName);
                    chkShowImplemInterfaceNames.Checked = (bool)_optionsManager.LoadOption(OptionKind.ShowImplementedInterfaceNames);
                    chkUseWiderFontsTypes.Checked = (bool)_optionsManager.LoadOption(OptionKind.UseSlightlyWiderFontsForTypes);
                    updownWidenTypeTitles.Value = (int)_optionsManager.LoadOption(OptionKind.TypeTitlesWidenBy);
                    updownWidenTypeTitles.Enabled = chkUseWiderFontsTypes.Checked;
                    chkUseWiderFontsInterfaceImpl.Checked = (bool)_optionsManager.LoadOption(OptionKind.UseSlightlyWiderFontsForInterfaceImpl);
                    updownWidenInterfaceImplTitles.Value = (int)_optionsManager.LoadOption(OptionKind.InterfaceImplTitlesWidenBy);
                    updownWidenInterfaceImplTitles.Enabled = chkUseWiderFontsInterfaceImpl.Checked;
                    chkUseCondensed.Checked = (bool)_optionsManager.LoadOption(OptionKind.UseCondensedFont);
                    updownCondensedFont.Value = (int)_optionsManager.LoadOption(OptionKind.CondenseFontBy);
                    updownCondensedFont.Enabled = chkUseCondensed.Checked;
                    chkCondensedParam.Checked = (bool)_optionsManager.LoadOption(OptionKind.UseCondensedParameterList);
                    updownCondensedParams.Value = (int)_optionsManager.LoadOption(OptionKind.CondenseParameterListBy);
                    updownCondensedParams.Enabled = chkCondensedParam.Checked;
                    chkShowGlobalHistory.Checked = (bool)_optionsManager.LoadOption(OptionKind.UseGlobalHistory);
                    updownGlobalHistory.Enabled = label1.Enabled = label5.Enabled = chkShowGlobalHistory.Checked;
                    chkSingleClickNavigation.Checked = (bool)_optionsManager.LoadOption(OptionKind.SingleClickNavigation);
                    chkUseAnimations.Checked = (bool)_optionsManager.LoadOption(OptionKind.UseAnimations);
                    chkAlwaysShowFilter.Checked = (bool)_optionsManager.LoadOption(OptionKind.FilterAlwaysVisible);
                    chkShowParameters.Checked = (bool)_optionsManager.LoadOption(OptionKind.ShowParameters);
                    chkShowDocComments.Checked = (bool)_optionsManager.LoadOption(OptionKind.ShowDocComments);
                    upDownParametersOpacity.Value = (int)_optionsManager.LoadOption(OptionKind.OpacityParameters);
                    upDownParametersOpacity.Enabled = chkShowParameters.Checked;
                    upDownRegionsOpacity.Value = (int)_optionsManager.LoadOption(OptionKind.OpacityRegions);
                    // The font list is filled before Text is set. A stored face that is not in the
                    // list still appears as typed text.
                    _AddFontsToCombo(cmbClassFonts);
                    cmbClassFonts.Text = (string)_optionsManager.LoadOption(OptionKind.FontFace);
                    // File name patterns separated by semicolons, kept as one string.
                    txtExclusions.Text = (string)_optionsManager.LoadOption(OptionKind.Exclusions);
                    chkEnableGlobalShortcuts.Checked = (bool)_optionsManager.LoadOption(OptionKind.WorkbenchVisible);
                    // Troubleshooting values are read through LoadDebugOption rather than
                    // LoadOption.
                    chkTroubleshootingDisableRefresh.Checked = (bool)_optionsManager.LoadDebugOption(DebugOptionKind.TroubleshootingDisableAutoRefresh);
                    _isDebugMode = (bool)_optionsManager.LoadDebugOption(DebugOptionKind.IsDebugMode);
                    chkDebugOption1.Enabled = _isDebugMode;
                    // Outside debug mode these boxes are disabled and unchecked whatever is
                    // stored. btnOK_Click also skips them, so the stored flags are kept.
                    chkDebugOption1.Checked = _isDebugMode && (bool)_optionsManager.LoadDebugOption(DebugOptionKind.IsDebugMode_1isOn);
                    chkDebugOption2.Enabled = _isDebugMode;
                    chkDebugOption2.Checked = _isDebugMode && (bool)_optionsManager.LoadDebugOption(DebugOptionKind.IsDebugMode_2isOn);
                    chkDebugOption3.Enabled = _isDebugMode;
                    chkDebugOption3.Checked = _isDebugMode && (bool)_optionsManager.LoadDebugOption(DebugOptionKind.IsDebugMode_3isOn);
                    chkDebugOption4.Enabled = _isDebugMode;
                    chkDebugOption4.Checked = _isDebugMode && (bool)_optionsManager.LoadDebugOption(DebugOptionKind.IsDebugMode_4isOn);
                }
                // Reached only when every load above succeeded, or when no options manager was
                // given.
                _initialized = true;
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }

        /// <summary>
        /// Writes back each control whose value differs from the stored one. It then hides the
        /// dialog and, if any changed option was flagged as needing re-initialization, tells the
        /// user to reopen code windows. The helper lambdas reload the stored value for every
        /// comparison, so unchanged options are not rewritten. An exception is logged and stops the
        /// remaining saves, while the ones already made stay written.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                if (_optionsManager != null)
                {
                    // Captured by the lambdas below and only ever set to true. Three changes
                    // flagged false, true and false end with true.
                    bool changesRequireRestart = false;
                    Action<DebugOptionKind, CheckBox> updateDebugOption = (DebugOptionKind optionKind, CheckBox checkBox) =>
                        {
                            // Debug options never affect the restart flag.
                            if (checkBox.Checked != (bool)_optionsManager.LoadDebugOption(optionKind))
                                _optionsManager.SaveDebugOption(optionKind, checkBox.Checked);
                        };
                    Action<OptionKind, CheckBox, bool> updateCheckOption = (OptionKind optionKind, CheckBox checkBox, bool requireRestart) =>
                        {
                            if (checkBox.Checked != (bool)_optionsManager.LoadOption(optionKind))
                            {
                                _optionsManager.SaveOption(optionKind, checkBox.Checked);
                                changesRequireRestart |= requireRestart;
                            }
                        };
                    Action<OptionKind, NumericUpDown, bool> updateNumberOption = (OptionKind optionKind, NumericUpDown numericUpDown, bool requireRestart) =>
                    {
                        // Compared and saved as int, dropping any fraction of the decimal Value.
                        // None of these boxes is set up with decimal places.
                        if ((int)numericUpDown.Value != (int)_optionsManager.LoadOption(optionKind))
                        {
                            _optionsManager.SaveOption(optionKind, (int)numericUpDown.Value);
                            changesRequireRestart |= requireRestart;
                        }
                    };
                    Action<OptionKind, ComboBox, bool> updateSelectOption = (OptionKind optionKind, ComboBox comboBox, bool requireRestart) =>
                    {
                        // Saves the index, not the item text, matching how the constructor loads
                        // it.
                        if (comboBox.SelectedIndex != (int)_optionsManager.LoadOption(optionKind))
                        {
                            _optionsManager.SaveOption(optionKind, comboBox.SelectedIndex);
                            changesRequireRestart |= requireRestart;
                        }
                    };

                    updateNumberOption(OptionKind.MaxLocalHistoryItems, updownLocalHistory, true);
                    updateNumberOption(OptionKind.MaxGlobalHistoryItems, updownGlobalHistory, true);
                    // Saves 0 for "As in code" and 1 for sorting by name, so the round trip holds
                    // only while SortKind.AsInCode equals 0. A sort change does not set the
                    // restart flag.
                    if (radSortAsInCode.Checked != ((OptionsManager.SortKind)_optionsManager.LoadOption(OptionKind.Sort) == OptionsManager.SortKind.AsInCode))
                        _optionsManager.SaveOption(OptionKind.Sort, (OptionsManager.SortKind)(radSortAsInCode.Checked ? 0 : 1));
                    updateCheckOption(OptionKind.NoAutohideOnKeyboardFocus, chkDoNotAutohide, true);
                    updateCheckOption(OptionKind.HighlightFavoritesInCode, chkHighlightFavorite, true);
                    updateCheckOption(OptionKind.HighlightHistoryInCode, chkHighlightLocalHistory, true);
                    updateNumberOption(OptionKind.OpacityCodeBackground, updownOpacityCodeBackground, true);
                    updateCheckOption(OptionKind.AddToScrollMapFavorites, chkScrollMapFavorites, true);
                    updateCheckOption(OptionKind.AddToScrollMapHistory, chkScrollMapHistory, true);
                    updateCheckOption(OptionKind.ShowSupertypeName, chkShowSupertypeName, false);
                    updateCheckOption(OptionKind.ShowImplementedInterfaceNames, chkShowImplemInterfaceNames, false);
                    updateSelectOption(OptionKind.Side, cmbSide, true);
                    updateSelectOption(OptionKind.Theme, cmbColorTheme, true);
                    updateSelectOption(OptionKind.VarsConstsAndEnumItems, cmbVarsConstsAndEnumItems, false);
                    // Handled here directly because the value comes from a ProgressBar rather than
                    // a helper-supported control. Any change needs re-initialization.
                    if (prgColorIntensity.Value != (int)_optionsManager.LoadOption(OptionKind.ColorIntensity))
                    {
                        _optionsManager.SaveOption(OptionKind.ColorIntensity, prgColorIntensity.Value);
                        changesRequireRestart = true;
                    }
                    updateSelectOption(OptionKind.Background, cmbBackground, true);
                    updateCheckOption(OptionKind.UseContainerImages, chkDisplayContainerImages, false);
                    updateCheckOption(OptionKind.UseChildScaling, chkProgressivelyScale, false);
                    updateCheckOption(OptionKind.UseNonDimmedImageForPublicMembers, chkDistinguishPublic, false);
                    updateNumberOption(OptionKind.MaxLineCount, updownMaxLineCount, true);
                    updateCheckOption(OptionKind.ShowRegions, chkShowRegions, false);
                    updateCheckOption(OptionKind.ShowInterfaces, chkShowInterfaces, false);
                    updateCheckOption(OptionKind.DiezRegions, chkPrefixRegions, false);
                    updateCheckOption(OptionKind.AutoHideMode, chkAutoHide, true);
                    updateCheckOption(OptionKind.SyncCollapsingCodeMapToEditor, chkSyncCollapsingCodeMapToEditor, true);
                    updateCheckOption(OptionKind.SyncCollapsingEditorToCodeMap, chkSyncCollapsingEditorToCodeMap, true);
                    updateCheckOption(OptionKind.TrackActiveItem, chkTrackActiveItem, true);
                    updateCheckOption(OptionKind.ScrollToSelected, chkScrollToSelected, true);
                    updateCheckOption(OptionKind.UseSlightlyWiderFontsForTypes, chkUseWiderFontsTypes, false);
                    updateNumberOption(OptionKind.TypeTitlesWidenBy, updownWidenTypeTitles, false);
                    updateCheckOption(OptionKind.UseSlightlyWiderFontsForInterfaceImpl, chkUseWiderFontsInterfaceImpl, false);
                    updateNumberOption(OptionKind.InterfaceImplTitlesWidenBy, updownWidenInterfaceImplTitles, false);
                    updateCheckOption(OptionKind.UseCondensedFont, chkUseCondensed, false);
                    updateNumberOption(OptionKind.CondenseFontBy, updownCondensedFont, false);
                    updateCheckOption(OptionKind.UseCondensedParameterList, chkCondensedParam, true);
                    updateNumberOption(OptionKind.CondenseParameterListBy, updownCondensedParams, true);
                    // The font face is compared and stored trimmed, and any change needs
                    // re-initialization.
                    if (cmbClassFonts.Text.Trim() != _optionsManager.LoadOption(OptionKind.FontFace).ToString())
                    {
                        _optionsManager.SaveOption(OptionKind.FontFace, cmbClassFonts.Text.Trim());
                        changesRequireRestart = true;
                    }
                    // Written on every OK, changed or not, and never sets the restart flag.
                    _optionsManager.SaveOption(OptionKind.Exclusions, txtExclusions.Text.Trim());
                    updateCheckOption(OptionKind.UseGlobalHistory, chkShowGlobalHistory, true);
                    updateCheckOption(OptionKind.UseAnimations, chkUseAnimations, false);
                    updateCheckOption(OptionKind.SingleClickNavigation, chkSingleClickNavigation, true);
                    updateCheckOption(OptionKind.FilterAlwaysVisible, chkAlwaysShowFilter, true);
                    updateCheckOption(OptionKind.ShowParameters, chkShowParameters, false);
                    updateNumberOption(OptionKind.OpacityParameters, upDownParametersOpacity, true);
                    updateNumberOption(OptionKind.OpacityRegions, upDownRegionsOpacity, true);
                    updateCheckOption(OptionKind.GroupByItemKind, chkGroupByItemKind, false);
                    updateCheckOption(OptionKind.GroupByItemScope, chkGroupByItemScope, false);
                    updateCheckOption(OptionKind.PlaceRegionsAtTop, chkPlaceRegionsAtTop, false);
                    updateCheckOption(OptionKind.PlaceClassesAtTop, chkPlaceClassesAtTop, false);
                    updateCheckOption(OptionKind.WorkbenchVisible, chkEnableGlobalShortcuts, false);
                    updateCheckOption(OptionKind.ShowDocComments, chkShowDocComments, false);
                    updateDebugOption(DebugOptionKind.TroubleshootingDisableAutoRefresh, chkTroubleshootingDisableRefresh);
                    // Debug checkboxes are written only in debug mode, matching how they were
                    // loaded.
                    if (_isDebugMode)
                    {
                        updateDebugOption(DebugOptionKind.IsDebugMode_1isOn, chkDebugOption1);
                        updateDebugOption(DebugOptionKind.IsDebugMode_2isOn, chkDebugOption2);
                        updateDebugOption(DebugOptionKind.IsDebugMode_3isOn, chkDebugOption3);
                        updateDebugOption(DebugOptionKind.IsDebugMode_4isOn, chkDebugOption4);
                    }
                    // The dialog is hidden first, and the message box still uses this form as its
                    // owner.
                    this.Hide();
                    if (changesRequireRestart)
                        MessageBox.Show(this, "The changes you have made require 'VelsaZa Code Map' to re-initialize. Please close and reopen all the code windows.", "VelsaZa Code Map", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }

        /// <summary>
        /// Opens a fixed web address through the shell's default handler.
        /// </summary>
        private void llbWwwSyvorix_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(@"http://www.toolvendor.example/codesmart-vsnet.htm");
        }

        /// <summary>
        /// Selecting a length longer than any value the box can hold (at most six digits)
        /// highlights the whole number, so typing replaces it.
        /// </summary>
        private void updownMaxLineCount_Enter(object sender, EventArgs e)
        {
            updownMaxLineCount.Select(0, 100);
        }

        /// <summary>
        /// Repeats the full selection on mouse down, so a click into the box also highlights the
        /// whole value.
        /// </summary>
        private void updownMaxLineCount_MouseDown(object sender, MouseEventArgs e)
        {
            updownMaxLineCount.Select(0, 100);
        }

        /// <summary>
        /// The same full selection for the highlight opacity box when it receives focus.
        /// </summary>
        private void updownOpacityCodeBackground_Enter(object sender, EventArgs e)
        {
            updownOpacityCodeBackground.Select(0, 100);
        }

        private void updownOpacityCodeBackground_Scroll(object sender, ScrollEventArgs e)
        {
            updownOpacityCodeBackground.Select(0, 100);
        }

        /// <summary>
        /// The region prefix option and region opacity are enabled only while regions are shown.
        /// </summary>
        private void chkShowRegions_CheckedChanged(object sender, EventArgs e)
        {
            chkPrefixRegions.Enabled = chkShowRegions.Checked;
            upDownRegionsOpacity.Enabled = chkShowRegions.Checked;
        }


        /// <summary>
        /// The count box and its two labels are enabled only while the global history combo is
        /// switched on.
        /// </summary>
        private void chkShowGlobalHistory_CheckedChanged(object sender, EventArgs e)
        {
            updownGlobalHistory.Enabled = label1.Enabled = label5.Enabled = chkShowGlobalHistory.Checked;
        }

        /// <summary>
        /// A single click sets the intensity from the click position.
        /// </summary>
        private void prgColorIntensity_MouseClick(object sender, MouseEventArgs e)
        {
            _SetColorIntensityProgressValue(e.Location.X);
        }

        /// <summary>
        /// Maps a horizontal mouse position on the bar to intensity 1, 2 or 3 by splitting its
        /// current width into three segments. Width / 3 is integer division before the conversion
        /// to double. With the designer width 85 each segment is 28, so X 0–28 gives 1, X 29–56
        /// gives 2 and X 57 or more gives 3.
        /// </summary>
        private void _SetColorIntensityProgressValue(int mouseX)
        {
            double mappedValue = mouseX;
            // Moving positive positions one pixel to the left keeps a boundary pixel, such as X
            // 28, in the segment to its left.
            if (mappedValue > 0)
                mappedValue--;
            double segmentWidth = prgColorIntensity.Width / 3;
            int val = (int)Math.Floor(mappedValue / segmentWidth) + 1;
            // Drags that leave the bar give negative or too-large results, which are clamped to 1
            // and 3.
            if (val < 1)
                val = 1;
            if (val > 3)
                val = 3;
            prgColorIntensity.Value = val;
        }

        /// <summary>
        /// Moving with the left button held updates the value continuously. Any other movement is
        /// ignored.
        /// </summary>
        private void prgColorIntensity_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            _SetColorIntensityProgressValue(e.Location.X);
        }

        /// <summary>
        /// The widen percentage is editable only while wider type fonts are on.
        /// </summary>
        private void chkUseWiderFontsTypes_CheckedChanged(object sender, EventArgs e)
        {
            updownWidenTypeTitles.Enabled = chkUseWiderFontsTypes.Checked;
        }

        /// <summary>
        /// The same enabling rule for implemented interface names.
        /// </summary>
        private void chkUseWiderFontsInterfaceImpl_CheckedChanged(object sender, EventArgs e)
        {
            updownWidenInterfaceImplTitles.Enabled = chkUseWiderFontsInterfaceImpl.Checked;
        }

        /// <summary>
        /// The condense percentage is editable only while the condensed font is on.
        /// </summary>
        private void chkUseCondensed_CheckedChanged(object sender, EventArgs e)
        {
            updownCondensedFont.Enabled = chkUseCondensed.Checked;
        }

        /// <summary>
        /// The same enabling rule for condensed parameter lists.
        /// </summary>
        private void chkCondensedParam_CheckedChanged(object sender, EventArgs e)
        {
            updownCondensedParams.Enabled = chkCondensedParam.Checked;
        }

        /// <summary>
        /// The focus exception applies only in auto-hide mode.
        /// </summary>
        private void chkAutoHide_CheckedChanged(object sender, EventArgs e)
        {
            chkDoNotAutohide.Enabled = chkAutoHide.Checked;
        }

        /// <summary>
        /// Scrolling to the item is offered only while active-item tracking is on.
        /// </summary>
        private void chkTrackActiveItem_CheckedChanged(object sender, EventArgs e)
        {
            chkScrollToSelected.Enabled = chkTrackActiveItem.Checked;
        }

        /// <summary>
        /// Both radio buttons share this handler. Grouping and placement options are enabled only
        /// when sorting by name.
        /// </summary>
        private void radSort_CheckedChanged(object sender, EventArgs e)
        {
            chkGroupByItemKind.Enabled = chkGroupByItemScope.Enabled =
                chkPlaceRegionsAtTop.Enabled = chkPlaceClassesAtTop.Enabled = radSortByName.Checked;
        }

        /// <summary>
        /// Choosing index 6, "Dark", switches the hidden background combo to "Dark" (1), and any
        /// other theme selects "Light" (0). This is skipped until construction has finished, so the
        /// stored background is loaded as saved.
        /// </summary>
        private void cmbColorTheme_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (_initialized)
                {
                    cmbBackground.SelectedIndex = (cmbColorTheme.SelectedIndex == 6) ? 1 : 0;
                }
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }

        /// <summary>
        /// Opens FAuth with the options manager. When Go returns 1, the caption is changed to ask
        /// for a restart rather than the license labels being refreshed in place.
        /// </summary>
        private void btnRegister_Click(object sender, EventArgs e)
        {
            try
            {
                var f = new FAuth(_optionsManager, true);
                if (f.Go() == 1)
                {
                    lblLicensedTo.Text = "Licensed To: (please restart Visual Studio)";
                }
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }

        /// <summary>
        /// Runs when the form is first shown, after either constructor.
        /// </summary>
        private void FOptions_Load(object sender, EventArgs e)
        {
            try
            {
                // Makes the single, headerless column as wide as the list less 8 pixels.
                columnHeader1.Width = lvwlistView1.Width - 8;
                // Selecting the item raises lvwlistView1_SelectedIndexChanged, which shows the
                // matching page. An out-of-range _toSelect throws, is logged, and the tab shift
                // below is then skipped too.
                lvwlistView1.Items[_toSelect].Selected = true;
                // Moves the tab control up by its tab header height so the button tabs sit outside
                // the client area and only the page shows. Pages are chosen through the list
                // instead.
                this.tabControl1.Top = tabControl1.Top - tabControl1.ItemSize.Height;
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }

        /// <summary>
        /// When focus leaves the list, the selected item is painted with system highlight colors so
        /// the current page stays marked.
        /// </summary>
        private void lvwlistView1_Leave(object sender, EventArgs e)
        {
            if (lvwlistView1.SelectedItems.Count > 0)
            {
                _itemWithChangedColors = lvwlistView1.SelectedItems[0];
                _itemWithChangedColors.BackColor = System.Drawing.SystemColors.Highlight;
                _itemWithChangedColors.ForeColor = System.Drawing.SystemColors.HighlightText;
            }
        }

        private void lvwlistView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // ListView raises this event for the deselection as well as for the new selection, so
            // an empty selection is normal here.
            ListViewItem selectedItem = null;
            if (lvwlistView1.SelectedItems.Count > 0)
                selectedItem = lvwlistView1.SelectedItems[0];
            // Reverts the colors painted in lvwlistView1_Leave once that item is no longer the
            // selection, including when the selection is momentarily empty.
            if (_itemWithChangedColors != null && _itemWithChangedColors != selectedItem)
            {
                _itemWithChangedColors.BackColor = System.Drawing.SystemColors.Window;
                _itemWithChangedColors.ForeColor = System.Drawing.SystemColors.WindowText;
            }

            if (selectedItem != null)
            {
                _lastSelectedItem = selectedItem;
                // The cases must match the designer's item texts exactly. An item whose text
                // matches no case leaves the current page shown.
                switch (selectedItem.Text)
                {
                    case "General Settings":
                        tabControl1.SelectedTab = tabPage1;
                        break;
                    case "Exclusions":
                        tabControl1.SelectedTab = tabPage7;
                        break;
                    case "Item Contents":
                        tabControl1.SelectedTab = tabPage4;
                        break;
                    case "Item Fonts":
                        tabControl1.SelectedTab = tabPage6;
                        break;
                    case "History, Favorites":
                        tabControl1.SelectedTab = tabPage2;
                        break;
                    case "Sorting, Syncing":
                        tabControl1.SelectedTab = tabPage3;
                        break;
                    case "Troubleshooting":
                        tabControl1.SelectedTab = tabPage8;
                        break;
                    case "About":
                        tabControl1.SelectedTab = tabPage5;
                        break;
                }
            }
            // Gives focus back to the list after the page switch.
            lvwlistView1.Select();
        }

        // hack to prevent deselection
        void lvwlistView1_MouseUp(object sender, MouseEventArgs e)
        {
            // A click on empty space clears the selection. Reselecting the last item raises
            // SelectedIndexChanged again, which keeps the same page shown.
            if (lvwlistView1.SelectedItems.Count == 0)
            {
                if (_lastSelectedItem != null)
                    _lastSelectedItem.Selected = true;
            }
        }

    }
}
