/*
 * Stores the last reported code map width, an integer Background value and a FileCodeModel, and
 * raises three events: width changed, navigate to a code map item, and add an edited code element
 * to history. Each On… method wraps its argument in the matching nested EventArgs class and
 * invokes the event only when it has subscribers. Only the width method also keeps state,
 * recording its argument in LastWidth before raising.
 */
using System;
using EnvDTE;

namespace SyvoRix.VELSAZA.CodeMap
{
	public class CodeMapToGlobalHistory
	{
		public double LastWidth { get; set; }
		public int Background { get; set; }

		#region events

		public class CodeMapWidthChangedEventArgs : EventArgs
		{
			public double NewWidth { get; set; }

			public CodeMapWidthChangedEventArgs(double newWidth)
			{
				NewWidth = newWidth;
			}
		}

		public event EventHandler<CodeMapWidthChangedEventArgs> CodeMapWidthChanged;

		public void OnCodeMapWidthChanged(double newWidth)
		{
			// LastWidth is set before the subscriber check, so it holds the newest width even when
			// nobody listens to the event.
			LastWidth = newWidth;

			if (CodeMapWidthChanged != null)
				CodeMapWidthChanged(this, new CodeMapWidthChangedEventArgs(newWidth));
		}

		public class CodeMapNavigateEventArgs : EventArgs
		{
			public CodeMapItem Item { get; set; }

			public CodeMapNavigateEventArgs(CodeMapItem item)
			{
				Item = item;
			}
		}

		public event EventHandler<CodeMapNavigateEventArgs> CodeMapNavigate;

		public void OnCodeMapNavigate(CodeMapItem item)
		{
			if (CodeMapNavigate != null)
				CodeMapNavigate(this, new CodeMapNavigateEventArgs(item));
		}

		public class CodeMapAddEditToHistoryEventArgs : EventArgs
		{
			public CodeElement CodeElement { get; set; }

			public CodeMapAddEditToHistoryEventArgs(CodeElement codeElement)
			{
				CodeElement = codeElement;
			}
		}

		public event EventHandler<CodeMapAddEditToHistoryEventArgs> CodeMapAddEditToHistory;

		public void OnCodeMapAddEditToHistory(CodeElement codeElement)
		{
			if (CodeMapAddEditToHistory != null)
				CodeMapAddEditToHistory(this, new CodeMapAddEditToHistoryEventArgs(codeElement));
		}

		public FileCodeModel FileCodeModel { get; set; }

		#endregion
	}
}
