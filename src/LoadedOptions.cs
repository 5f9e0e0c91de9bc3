/*
 * Plain container with one public field per setting, most with an explicit default.
 * TrackActiveItem, Side and SortOrder have no initializer, so they start as false or the enum's
 * zero value.
 */
namespace SyvoRix.VELSAZA.CodeMap
{
  public class LoadedOptions
  {
    public bool TrackActiveItem;
    public bool AutoHideMode = false;
    public bool ShowDocComments = false;
    public int VarsConstsAndEnumItems = 0;
    public bool UseContainerImages = false;
    public OptionsManager.SideKind Side;
    public bool UseChildScaling = false;
    public bool UseCondensedFont = false;
    public OptionsManager.SortKind SortOrder;
    /// <summary>
    /// Both region flags default to true, as do most display and grouping flags.
    /// </summary>
    public bool DiezRegions = true;
    public bool ShowRegions = true;
    public bool ShowParameters = true;
    public bool ShowInterfaces = true;
    public double TypeTitlesScaleX = 1;
    public double InterfaceImplsScaleX = 1;
    public int Theme = 5;
    public bool UseFullOpacityForPublicMembers = true;
    public bool TroubleshootingDisableAutoRefresh = false;
    public double CondensedFontScaleX = 1;
    public bool IsDebugMode = false;
    public string AkFullText = string.Empty;
    public bool ShowSupertypeName = true;
    public bool ShowImplementedInterfaceNames = true;
    public bool GroupByItemScope = true;
    public bool GroupByItemKind = true;
    public bool PlaceRegionsAtTop = true;
    public bool PlaceClassesAtTop = true;
    public bool UseAnimations = true;
    public bool WorkbenchVisible = true;
  }
}
