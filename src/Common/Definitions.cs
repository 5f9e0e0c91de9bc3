using System.Collections.Generic;
using EnvDTE;

namespace SyvoRix.VELSAZA.Common
{
    #region HighlightColor
    /// <summary>
    /// In-code highlight colors; Cyan and Blue are one color.
    /// </summary>
    public enum HighlightColor
    {
        None = 0,
        Yellow,
        Green,
        Blue,
        Cyan = Blue,
        Magenta,
        Olive,
        FavoriteGreen,
        History
    }
    #endregion

    #region MessageKind
    public enum MessageKind
    {
        Info
    }
    #endregion

    #region Definitions
    internal static class Definitions
    {
        /// <summary>
        /// Code element kinds that are mounted in the code map tree.
        /// </summary>
        public static readonly List<vsCMElement> MountableCodeElementKinds = new List<vsCMElement>
        {
            vsCMElement.vsCMElementNamespace,
            vsCMElement.vsCMElementClass,
            vsCMElement.vsCMElementStruct,
            vsCMElement.vsCMElementInterface,
            vsCMElement.vsCMElementEnum,
            vsCMElement.vsCMElementModule,
            vsCMElement.vsCMElementDelegate,
            vsCMElement.vsCMElementFunction,
            vsCMElement.vsCMElementProperty,
            vsCMElement.vsCMElementEvent,
            vsCMElement.vsCMElementVariable
        };

        /// <summary>
        /// Code element kinds drawn in the class color.
        /// </summary>
        public static readonly List<vsCMElement> ClassColoredCodeElementKinds = new List<vsCMElement>
        {
            vsCMElement.vsCMElementClass,
            vsCMElement.vsCMElementStruct,
            vsCMElement.vsCMElementInterface,
            vsCMElement.vsCMElementEnum,
            vsCMElement.vsCMElementModule,
            vsCMElement.vsCMElementDelegate
        };

        /// <summary>
        /// Banned activation keys (none are known).
        /// </summary>
        public static readonly List<string> BndKeys = new List<string>();
    }
    #endregion
}
