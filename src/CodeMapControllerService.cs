using System.ComponentModel.Design;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace SyvoRix.VELSAZA.CodeMap {
    /// <summary>
    /// Service class that defines a set of public methods on the code map controller service.
    /// </summary>
    internal class CodeMapControllerService : ICodeMapControllerService {

        /// <summary>
        /// ctor
        /// </summary>
        public CodeMapControllerService() { }

        #region ICodeMapControllerService members

        /// <summary>
        /// Show the code map scroll.
        /// </summary>
        /// <param name="textView"></param>
        public void Show(IWpfTextView textView) {
            CodeMapMargin codeMapMargin = null;
            // The margin is found only through this property key; when the view holds nothing
            // under it, Show does nothing and gives no message.
            if (textView.Properties.TryGetProperty<CodeMapMargin>("CodeMap877", out codeMapMargin))
                codeMapMargin.Show();
        } // Show

        /// <summary>
        /// Hide the code map scroll.
        /// </summary>
        /// <param name="textView"></param>
        public void Hide(IWpfTextView textView) {
            CodeMapMargin codeMapMargin = null;
            // Same key as Show; a view without a margin is ignored silently.
            if (textView.Properties.TryGetProperty<CodeMapMargin>("CodeMap877", out codeMapMargin))
                codeMapMargin.Hide();
        } // Hide

        /// <summary>
        /// Set focus to the code map.
        /// </summary>
        /// <param name="textView"></param>
        public void SetFocus(IWpfTextView textView) {
            // Get current line count
            int lineCount = 0;
            // If reading the snapshot throws, lineCount stays 0, so the limit check below passes
            // and the margin lookup alone decides what happens.
            try {
                lineCount = textView.TextBuffer.CurrentSnapshot.LineCount;
            }
            catch { }
            // Test line count vs configured maximum
            if ((int)new OptionsManager().LoadOption(OptionKind.MaxLineCount) < lineCount) {
                // Reached only when the limit is strictly below the line count: with a limit of
                // 10000, a 10000-line document passes and a 10001-line one gets this message. The
                // option is unboxed with an int cast, so a value stored under any other type
                // throws.
                System.Windows.MessageBox.Show(
                    "VelsaZa Code Map is not available in this document, because the document line count exceeds the configured maximum limit." +
                    "\n\nPlease open a smaller document, then open the Customize dialog and raise the maximum line count limit in the 'Exclusions' tab.",
                    "VelsaZa Code Map", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                // Returning here means an oversized document gets only this message, not the "not
                // available" one below.
                return;
            }

            // Standard control logic
            CodeMapMargin codeMapMargin = null;
            // Unlike Show and Hide, a missing margin here is reported to the user.
            if (textView.Properties.TryGetProperty<CodeMapMargin>("CodeMap877", out codeMapMargin))
                codeMapMargin.SetFocus();
            else
                System.Windows.MessageBox.Show(
                    "VelsaZa Code Map is not available in this document, so there is nothing to show and/or set focus to." +
                    "\n\nPlease open a supported document and try again.",
                    "VelsaZa Code Map", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        } // SetFocus

        /// <summary>
        /// Show Code Map settings.
        /// </summary>
        /// <param name="textView"></param>
        public void ShowOptions(IWpfTextView textView) {
            // Get current line count
            int lineCount = 0;
            // Same line-count guard as SetFocus; a failed read counts as 0 lines.
            try {
                lineCount = textView.TextBuffer.CurrentSnapshot.LineCount;
            }
            catch { }

            // Test line count vs configured maximum
            if ((int)new OptionsManager().LoadOption(OptionKind.MaxLineCount) < lineCount) {
                System.Windows.MessageBox.Show(
                    "VelsaZa Code Map is not available in this document, because the document line count exceeds the configured maximum limit." + 
                    "\n\nPlease open a smaller document, then open the Customize dialog and raise the maximum line count limit in the 'Exclusions' tab.", 
                    "VelsaZa Code Map", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return;
            }

            // Standard control logic
            CodeMapMargin codeMapMargin = null;
            if (textView.Properties.TryGetProperty<CodeMapMargin>("CodeMap877", out codeMapMargin))
                codeMapMargin.ShowOptions();
            else
                System.Windows.MessageBox.Show(
                    "VelsaZa Code Map is not available in this document, so it cannot bring up its 'Customize' dialog." + 
                    "\n\nPlease open a supported document and try again.", 
                    "VelsaZa Code Map", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        } // ShowOptions

        /// <summary>
        /// Show 'about' window.
        /// </summary>
        public void ShowInfo() {
            FInfo fInfo = new FInfo();
            // Modal; blocks the caller until the window is closed.
            fInfo.ShowDialog();
        } // ShowInfo
        #endregion // ICodeMapControllerService members
    } // class CodeMapControllerService
} // ns
