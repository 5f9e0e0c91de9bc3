namespace SyvoRix.VELSAZA.CodeMap
{
    internal static class OptionsDialogUI
    {
        /// <summary>
        /// Values of the Background option.
        /// </summary>
        public enum BackgroundKind
        {
            /// <summary>
            /// LoadOption accepts only these two numbers; any other reads back as Light.
            /// </summary>
            Light = 0,
            Dark_Black = 1
        }
    }
}
