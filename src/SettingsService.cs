/*
 * Holds the font used by bound UI. Setting FontFace rebuilds FontFamily and raises the change
 * notification under "FontFamily", the property bindings actually read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SyvoRix.VELSAZA.CodeMap
{
  internal class SettingsService : Notifier
  {
    private const string _defaultFontFace = "Segoe UI";

    private string _fontFace = _defaultFontFace;
    public string FontFace { get { return _fontFace; } set { _fontFace = value; _fontFamily = new FontFamily(_fontFace); OnPropertyChanged("FontFamily"); } }

    private FontFamily _fontFamily = new FontFamily(_defaultFontFace);
    public FontFamily FontFamily { get { return _fontFamily; } }
  }
}
