using EnvDTE80;
using SyvoRix.VELSAZA.Common;

namespace SyvoRix.VELSAZA.MethodBlockMarker
{
    #region IMethodBlockMarkerAccessor
    /// <summary>
    /// Paints code element bodies in the editor; found in the text view's properties under "MethodBlockHighlighter72".
    /// </summary>
    internal interface IMethodBlockMarkerAccessor
    {
        void MarkMethod(CodeElement2 ce, HighlightColor color);

        void UnmarkMethod(CodeElement2 ce);

        void UnmarkMethod(CodeElement2 ce, HighlightColor color);

        void UnmarkMethodHistory(CodeElement2 ce);

        void MarkMethodTimed(CodeElement2 ce);

        void MarkMethodTimedSingleOne(CodeElement2 ce);
    }
    #endregion
}
