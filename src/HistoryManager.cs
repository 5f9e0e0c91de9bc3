/*
 * Keeps a per-project-item queue of visited code map items, oldest first, loaded from DataAccessor
 * at construction and written back through CodeMapToDataStore after Add and Clear. Adding ignores
 * a repeat of the newest element, drops any earlier entry for the same CodeElement, trims the
 * oldest items to the configured maximum, then renumbers the queue with AssignLevels. Levels run
 * from the queue count down to 1 for the newest item; items leaving the queue get
 * HistoryLevelNotInHistory and lose their history highlight. Text highlights and scroll map
 * markers follow the levels when the matching options are on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using SyvoRix.VELSAZA.Common;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace SyvoRix.VELSAZA.CodeMap
{
	internal class HistoryManager
	{
		/// <summary>
		/// Level given to items when they are dropped from the queue or cleared.
		/// </summary>
		internal const int HistoryLevelNotInHistory = 100;

		private Queue<CodeMapItem> _historyQueue;
		private readonly DataAccessor _codeMapStorage;
		private readonly ProjectItem _projectItem;
		private readonly TreeView _tvw;
		private readonly ITextView _textView;
		private readonly int _maxHistory;
		private readonly bool _highlightInCode;
		private readonly bool _addToScrollMap;
		/// <summary>
		/// Filled lazily by _GetScrollMap from the text view's properties and cached once found.
		/// </summary>
		private CMScrollMap _scrollMap;

		public HistoryManager(DataAccessor codeMapStorage, ProjectItem projectItem, TreeView tvw, ITextView textView, OptionsManager optionsManager)
		{
			try
			{
				if (optionsManager != null)
					_maxHistory = (int) optionsManager.LoadOption(OptionKind.MaxLocalHistoryItems);

				_codeMapStorage = codeMapStorage;
				_projectItem = projectItem;
				_tvw = tvw;
				_textView = textView;

				// Both display flags stay false when no options manager is supplied.
				_highlightInCode = optionsManager != null && (bool) optionsManager.LoadOption(OptionKind.HighlightHistoryInCode);
				_addToScrollMap = optionsManager != null && (bool) optionsManager.LoadOption(OptionKind.AddToScrollMapHistory);

				// The queue can be null; every public member then returns without acting (Count
				// gives 0, CodeElements gives null).
				_historyQueue = _codeMapStorage.GetHistoryQueue(_projectItem, _tvw);
				if (_historyQueue == null)
					Xout.LogInf("History queue is null at history manager construction!");

				// Loaded items receive their levels, highlights and scroll map markers straight
				// away.
				AssignLevels();
			}
			catch (Exception ex)
			{
				Xout.LogExc(ex);
			}
		}

		public void Clear()
		{
			if (_historyQueue == null)
				return;

			try
			{
				// The count is taken first because each Dequeue shrinks the queue the loop walks.
				int cntA = _historyQueue.Count;
				for (int i = 0; i < cntA; i++)
				{
					CodeMapItem current = _historyQueue.Dequeue();
					current.HistoryLevel = HistoryLevelNotInHistory;
					CodeElementOperations.RemoveHighlightHistory(current, _textView as IWpfTextView);

					if (_GetScrollMap() != null)
						// CodeElement2 is here provider safe!
						_GetScrollMap().Remove(current.CodeElement as CodeElement2, CMScrollMapItemKind.HistoryItem, true);
				}

				_codeMapStorage.CodeMapToDataStore(_projectItem, _tvw);
			}
			catch (Exception ex)
			{
				Xout.LogExc(ex);
			}
		}

		public int Count
		{
			get
			{
				return _historyQueue == null ? 0 : _historyQueue.Count;
			}
		}

		/// <summary>
		/// Unlike Clear, leaves item levels, highlights and scroll map markers untouched and does
		/// not save.
		/// </summary>
		public void ClearQueueOnly()
		{
			if (_historyQueue == null)
				return;

			_historyQueue.Clear();
		}

		private CMScrollMap _GetScrollMap()
		{
			if (_scrollMap == null)
				_textView.Properties.TryGetProperty("CodeMapScrollMap72", out _scrollMap);

			return _scrollMap;
		}

		public void Add(CodeMapItem item)
		{
			try
			{
				if (_historyQueue == null)
				{
					Xout.LogInf(true, "Null history queue!");
					return;
				}

				_Add(item);

				AssignLevels();

				_codeMapStorage.CodeMapToDataStore(_projectItem, _tvw);
			}
			catch (Exception ex)
			{
				Xout.LogExc(ex);
			}
		}

		/// <summary>
		/// Enqueues as is: no duplicate check, trimming, level assignment or saving.
		/// </summary>
		public void AddFromStorage(CodeMapItem item)
		{
			try
			{
				if (_historyQueue == null)
					return;

				_historyQueue.Enqueue(item);
			}
			catch (Exception ex)
			{
				Xout.LogExc(ex);				
			}						
		}

		private void _Add(CodeMapItem item)
		{
			// CodeElement is compared by reference; visiting the newest element again leaves the
			// queue unchanged.
			if (_historyQueue.Count > 0 && _historyQueue.Last().CodeElement == item.CodeElement)
				return;

			// Dropping an older entry for the same element first makes a revisit move it to the
			// newest position instead of duplicating it.
			Remove(item);

			// Makes room for the new item: with a maximum of 10 and 10 queued, the oldest one is
			// dequeued so the queue ends at 10.
			while (_historyQueue.Count >= _maxHistory)
			{
				CodeMapItem itemToRemove = _historyQueue.Dequeue();
				itemToRemove.HistoryLevel = HistoryLevelNotInHistory;
				CodeElementOperations.RemoveHighlightHistory(itemToRemove, _textView as IWpfTextView);
			}

			_historyQueue.Enqueue(item);
		}

		/// <summary>
		/// Only elements found in the dictionary are added, in list order, each carrying its last
		/// line and character; levels and storage are updated once at the end.
		/// </summary>
		public void Add(Dictionary<CodeElement, CodeMapItem> codeMapItemsToAddToHistory, List<CodeMapPresenter.CodeElementWithPosInfo> codeElementItemsToAddToHistoryWithLineInfo)
		{
			if (_historyQueue == null)
				return;

			try
			{
				CodeMapItem item;
				foreach (CodeMapPresenter.CodeElementWithPosInfo cewl in codeElementItemsToAddToHistoryWithLineInfo)
				{
					item = null;
					if (codeMapItemsToAddToHistory.TryGetValue(cewl.CodeElement, out item))
					{
						item.LastVisitedLine = cewl.LastLine;
						item.LastVisitedChar = cewl.LastChar;

						_Add(item);
					}
				}

				AssignLevels();

				_codeMapStorage.CodeMapToDataStore(_projectItem, _tvw);
			}
			catch (Exception ex)
			{
				Xout.LogExc(ex);
			}
		}

		/// <summary>
		/// Dequeues every item into a new queue, giving level count − i: with 4 items the oldest
		/// gets 4 and the newest 1.
		/// </summary>
		public void AssignLevels()
		{
			if (_historyQueue == null)
				return;

			int count = _historyQueue.Count;
			Queue<CodeMapItem> newQueue = new Queue<CodeMapItem>(count);
			for (int i = 0; i < count; i++)
			{
				CodeMapItem current = _historyQueue.Dequeue();
				current.HistoryLevel = count - i;

				// Non-favorites at levels 1 to 5 get the history highlight, deeper ones lose it;
				// favorites are left as they are.
				if (_highlightInCode && current.IsFavorite == false)
				{ 
					switch (current.HistoryLevel)
					{
						case 1:
						case 2:
						case 3:			
						case 4:
						case 5:
							CodeElementOperations.HighlightInCode(current, _textView as IWpfTextView, HighlightColor.History);
							break;

						default:
							CodeElementOperations.RemoveHighlightHistory(current, _textView as IWpfTextView);
							break;
					}
				}

				newQueue.Enqueue(current);
			}

			_historyQueue = newQueue;

			// All history markers are replaced and the map redrawn once, instead of updating
			// markers one by one.
			if (_addToScrollMap == true && _GetScrollMap() != null)
			{
				_GetScrollMap().RemoveAllItemsOfAKind(CMScrollMapItemKind.HistoryItem);
				foreach (CodeMapItem current in _historyQueue)
					_GetScrollMap().Add(current.CodeElement as CodeElement2, CMScrollMapItemKind.HistoryItem, current.DisplayText, current.HistoryLevel, false);

				_GetScrollMap().Redraw();
			}
		}

		/// <summary>
		/// Returns elements oldest first, or null when there is no queue.
		/// </summary>
		public List<CodeElement> CodeElements()
		{
			if (_historyQueue == null)
				return null;

			List<CodeElement> toRet = null;

			try
			{
				toRet = new List<CodeElement>(_historyQueue.Count);

				foreach (CodeMapItem item in _historyQueue)
					toRet.Add(item.CodeElement);
			}
			catch (Exception ex)
			{
				Xout.LogExc(ex);
			}

			return toRet;
		}

		public void Walk(string description)
		{
			try
			{
				if (_historyQueue == null)
					return;

				Xout.LogInf("WALKING HISTORY " + description + " for project item " + _projectItem.Name);

				foreach (CodeMapItem current in _historyQueue)
				{
					Trace.Indent();
					// Logs text, two-digit level and hash code, e.g. "Foo [03] [12345]".
					Xout.LogInf(string.Format("{0} [{1:D2}] [{2}]", current.Text, current.HistoryLevel, current.GetHashCode()));
					Trace.Unindent();
				}
			}
			catch (Exception ex)
			{
				Xout.LogExc(ex);
			}
		}

		public void Remove(CodeMapItem node)
		{
			try
			{
				if (_historyQueue == null)
					return;

				int numOfElementsInQueue = _historyQueue.Count;

				if (numOfElementsInQueue == 0 || node == null)
					return;

				// try to find the element in the queue we want to remove, if there is
				CodeMapItem toRemove = null;
				try
				{
					// First throws when nothing matches; the empty catch leaves toRemove null,
					// meaning there is nothing to remove.
					toRemove = _historyQueue.First(x => x.CodeElement == node.CodeElement);
				}
				catch
				{
				}

				if (toRemove != null)
				{
					toRemove.HistoryLevel = HistoryLevelNotInHistory;
					CodeElementOperations.RemoveHighlightHistory(toRemove, _textView as IWpfTextView);

					if (_GetScrollMap() != null)
						// CodeElement2 is here provider safe!
						_GetScrollMap().Remove(toRemove.CodeElement as CodeElement2, CMScrollMapItemKind.HistoryItem, true);

					// Rebuilding skips every entry with that CodeElement, so duplicates added from
					// storage also go; remaining levels are not renumbered here.
					Queue<CodeMapItem> newQueue = new Queue<CodeMapItem>();
					for (int i = 0; i < numOfElementsInQueue; i++)
					{
						CodeMapItem current = _historyQueue.Dequeue();
						if (current.CodeElement != toRemove.CodeElement)
							newQueue.Enqueue(current);
					}

					_historyQueue.Clear();
					_historyQueue = newQueue;
				}
			}
			catch (Exception ex)
			{
				Xout.LogExc(ex);				
			}
		}
	}
}
