/*
 * Holds one scroll map mark: the tracking span it follows through edits, its kind, its tooltip,
 * and a history level that CMScrollMap sets only for history items.
 */
using Microsoft.VisualStudio.Text;

namespace SyvoRix.VELSAZA.CodeMap
{
    internal class CMScrollMapItem
    {
        private CMScrollMapItem() { }

        public CMScrollMapItem(ITrackingSpan trackingSpan, CMScrollMapItemKind kind, string toolTip, int historyLevel = 0)
        {
            this.TrackingSpan = trackingSpan;
            this.Kind = kind;
            this.HistoryLevel = historyLevel;
            this.ToolTip = toolTip;
        }

        public ITrackingSpan TrackingSpan;
        public CMScrollMapItemKind Kind;
        public int HistoryLevel;
        public string ToolTip;
    }
}
