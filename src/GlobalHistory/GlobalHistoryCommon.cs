using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using SyvoRix.VELSAZA.Common;

namespace SyvoRix.VELSAZA.CodeMap.GlobalHistory
{
	/// <summary>
	/// Static helpers over the history collection that all margins share. Separator items take part
	/// in sorting but are left out of counts and trimming.
	/// </summary>
	internal static class Common
	{
		/// <summary>
		/// Simplifies the global history list by stripping out comminity namespaces if possible.
		/// </summary>
		/// <param name="items">The items.</param>
		internal static void SimplifyGlobalHistoryList(ObservableCollection<GlobalHistoryItem> items)
		{
			int pos;

			// First step (combine commuity namespaces)
			foreach (GlobalHistoryItem item in items)
			{
				// For each path, the prefix up to and including its first dot is stripped from
				// every item. Later items see already-stripped paths. Example: "A.B.C" and "B.D"
				// become "B.C" and "B.D", then "C" and "D".
				pos = item.DisplayItemPath.IndexOf('.');
				if (pos != -1)
				{
					// Only DisplayItemPath changes and the collection itself does not, so
					// stripping inside the outer foreach does not break the enumeration.
					TryStrip(items, item.DisplayItemPath.Substring(0, pos + 1));
				}
			}
		}

		/// <summary>
		/// Tries to strip.
		/// </summary>
		/// <param name="items">The items.</param>
		/// <param name="tostrip">The tostrip.</param>
		private static void TryStrip(ObservableCollection<GlobalHistoryItem> items, string tostrip)
		{
			foreach (GlobalHistoryItem item in items)
			{
				if (item.DisplayItemPath.StartsWith(tostrip))
				{
					item.DisplayItemPath = item.DisplayItemPath.Substring(tostrip.Length);
				}
			}
		}

		/// <summary>
		/// Sorts the global history items by size by first element in item.
		/// </summary>
		/// <param name="items">The items to sort.</param>
		internal static void SortGlobalHistory(ObservableCollection<GlobalHistoryItem> items)
		{
			List<GlobalHistoryItem> l = new List<GlobalHistoryItem>(items);
			// The sort is ascending by CompareTo: unpinned oldest to newest, then the separator,
			// then pinned.
			l.Sort();

			// Moving each sorted item to the front in turn reverses the order. Example: sorted [a,
			// b, c] ends as [c, b, a], so pinned items come newest first, then the separator, then
			// unpinned items newest first.
			foreach (GlobalHistoryItem item in l)
			{
				items.Remove(item);
				items.Insert(0, item);
			}
		}

		/// <summary>
		/// Trims the excess of what is allowed for the global history.
		/// </summary>
		/// <param name="items">The items.</param>
		/// <param name="max">The max allowed.</param>
		internal static void TrimExcessGlobalHistory(ObservableCollection<GlobalHistoryItem> items, int max)
		{
			int itemcount = GlobalHistoryCount(items);
			if (itemcount > max)
			{
				// Removes itemcount - max items from the end, skipping the separator. That is
				// never more than the non-separator count, so Last always finds one. Unpinned
				// items sit at the bottom and go first; pinned items go only once the unpinned
				// ones run out.
				for (int i = 1; i <= (itemcount - max); i++)
				{
					items.Remove(items.Last(x => !x.IsSeparator));
				}
			}
		}

		/// <summary>
		/// Checks if the current textview is filtered out by given filter.
		/// </summary>
		/// <param name="wpfTextViewHost">The WPF text view host.</param>
		/// <param name="filter">The filter.</param>
		/// <returns><c>true</c> if filtered out; otherwise, <c>false</c>.</returns>
		internal static bool IsFileFilteredOut(IWpfTextViewHost wpfTextViewHost, string filter)
		{
			bool isFilteredOut = false;

			try
			{
				// Get filename from textview
				string filename = Support.GetFileNameForTextBuffer(wpfTextViewHost.TextView.TextBuffer);

				if (filename.Length > 0 && filter != null && filter.Length > 0)
				{
					// Entries are ';'-separated regular expressions, matched unanchored and
					// case-insensitively. Example: "\.designer\.;^temp" excludes
					// "Form1.designer.cs" and "tempfile.cs". Blank entries are skipped.
					string[] filters = filter.Split(';');
					if (filters != null && filters.GetLength(0) > 0)
					{
						foreach (string item in filters)
						{
							if (item.Trim().Length > 0 && Regex.IsMatch(filename, item.Trim(), RegexOptions.IgnoreCase))
							{
								isFilteredOut = true;
								break;
							}
						}
					}
				}

				if (isFilteredOut == false)
				{
					// Always filtered out
					if (filename.Equals("assemblyinfo.cs", StringComparison.InvariantCultureIgnoreCase) ||
						filename.Equals("assemblyinfo.vb", StringComparison.InvariantCultureIgnoreCase))
					{
						isFilteredOut = true;
					}
				}
			}
			catch
			{
				// Same as CodeMap
			}

			return isFilteredOut;
		}


		/// <summary>
		/// Gets the global history item count (not counting separators).
		/// </summary>
		/// <param name="presenterItems">The presenter items.</param>
		/// <returns>Number int</returns>
		internal static int GlobalHistoryCount(ObservableCollection<GlobalHistoryItem> presenterItems)
		{
			int cnt = 0;
			foreach (GlobalHistoryItem item in presenterItems)
			{
				if (item.IsSeparator == false)
				{
					cnt++;
				}
			}
			return cnt;
		}
	}
}
