namespace SyvoRix.VELSAZA.CodeMap
{
    internal static class HistoryButton
    {
        /// <summary>
        /// History level of an item: 1 is the newest; items not in history have 100.
        /// </summary>
        public enum LevelOfHistoryOpacity
        {
            Level1 = 1,
            Level2,
            Level3,
            Level4,
            Level5,
            /// <summary>
            /// Same value as HistoryManager.HistoryLevelNotInHistory, which items get on leaving
            /// history.
            /// </summary>
            NotInHistory = 100
        }
    }
}
